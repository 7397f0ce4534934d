/*
 * Backs the BOM component style-alternate screens: two small JSON checks, a configuration partial,
 * an AJAX call that renders two partial views to HTML strings, and a bulk save. It derives from
 * RenderToStringController, whose RenderPartialViewToString lets GetHtml return rendered markup
 * inside a JSON object. Both config and GetHtml build a BOMStyleAlternateConfigModel, call
 * GetStyleModel, and copy ListOfComponentsStyleToCompare onto its _styleModel before rendering, so
 * the style view works from the model's comparison list. Failures are logged and returned as
 * no-layout notices, except in config, which stores the notice in session and redirects.
 */
using FenneNix;

using Microsoft.CSharp.RuntimeBinder;

using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class bomcomponentstylealternateController : RenderToStringController
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Returns true when the loaded item's ItemGroupRef.Id equals 1; if the item or its group
        /// reference cannot be read, the exception becomes a notice instead of false.
        /// </summary>
        public JsonResult CheckIfItemIsStyleGroup(int id)
        {
            Notification notice = null;
            var result = false;
            try
            {
                var itm = new ItemService(SessionHelper.GetSessionInfo()).Load(id);
                result = itm.ItemGroupRef.Id == 1;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns as JSON whether styleType equals 2.
        /// </summary>
        public JsonResult compareType(int styleType)
        {
            bool result = false;
            Notification notice = null;

            try
            {
                result = (styleType == 2);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return Json(notice, JsonRequestBehavior.AllowGet);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the model and its style model from the same id, then renders the shared BOM
        /// style-alternate partial.
        /// </summary>
        public ActionResult config(int id)
        {
            BOMStyleAlternateConfigModel model = null;
            Notification notice = null;
            try
            {
                model = new BOMStyleAlternateConfigModel();

                model.LoadAll(id);
                model.GetStyleModel(id);
                model._styleModel.ListOfComponentsStyleToCompare = model.ListOfComponentsStyleToCompare;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });

            return PartialView("~/Views/bom/_bomstylesalternate.cshtml", model);
        }

        public JsonResult GetHtml(int ncid, int bomcomp, int itemid)
        {
            Notification notice = null;
            string result = string.Empty;
            string dropdown = string.Empty;
            BOMStyleAlternateConfigModel model = null;
            try
            {
                model = new BOMStyleAlternateConfigModel();

                model.LoadAll(bomcomp);
                // The BOM component is loaded only for its item id, whose lookup lists are loaded
                // into the model before GetStyleModel and then copied to the style model.
                var bomComponent = new BOMComponentService(model.AppSession).Load(bomcomp);
                model.LoadLookupLists(bomComponent.ItemRef.Id);

                model.GetStyleModel(ncid);
                model._styleModel.ListOfComponentsStyleToCompare = model.ListOfComponentsStyleToCompare;
                model._styleModel.LookupLists = model.LookupLists;

                // Column definitions are adjusted after both lists are copied onto the style model
                // and before it is rendered.
                model.FixColumDefinitions(model._styleModel);
                
                result = base.RenderPartialViewToString("~/Views/bom/_bomstylesalternateitems.cshtml", model._styleModel);

                // A second model, loaded for itemid, feeds the dropdown and reuses the first
                // model's lookup lists instead of loading its own. The reply carries the items
                // table HTML as return1 and the dropdown HTML as return2.
                BOMStyleAlternateConfigModel tom = null;
                tom = new BOMStyleAlternateConfigModel();
                tom.LoadAll(itemid);
                tom.LookupLists = model.LookupLists;
                dropdown = base.RenderPartialViewToString("~/Views/bom/_bomstylealternateSelect.cshtml", tom);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;

            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return Json(new { return1 = result, return2 = dropdown }, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Deserializes the posted JSON into BOMComponentStyleAlternate records and saves them one
        /// at a time in list order. An exception stops the loop, so records after the failing one
        /// are not saved, and this method does not undo the earlier saves.
        /// </summary>
        [HttpPost]
        public JsonResult s(string jsontoSave)
        {


            Notification notice = null;
            BOMStyleAlternateConfigModel model = null;
            try
            {
                model = new BOMStyleAlternateConfigModel();

                JsonHelper.ToObject<List<BOMComponentStyleAlternate>>(jsontoSave).ForEach(e =>
                { 
                    model.Save(e); 
                }
                );

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);

            return base.Json("for now", JsonRequestBehavior.AllowGet);
        }
    }
}
