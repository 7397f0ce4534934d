/*
 * Drives the style wizard used to edit a line item of a sales document through a matrix of style
 * selections. The doc action loads the wizard for a document line or item and renders the page.
 * The save and getSingleItem actions are called with the wizard's state posted back as JSON. Each
 * of those requests rebuilds a StyleWizardModel from the posted "model" field through GetModel.
 * save persists the model and sends its JSON form back through GetJson. getSingleItem resolves one
 * selection array to an item id. Errors in the JSON actions are returned as a plain message
 * notification and are not logged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Services;
using ELVODEX;

namespace ELVODEX.Controllers
{
    public class stylewizardController : Controller
    {
        public ActionResult doc(int tranType, int docNo,int lineId, int itemId = 0)
        {
            Notification notice = null;
            // At least one of lineId and itemId must be non-zero. itemId defaults to 0 when it is
            // not supplied.
            if (lineId == 0 && itemId == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(ELVODEX.Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification",
                    new
                    {
                        ntf = SessionHelper.SaveNotificationInSession(notice)
                    });
            }
            StyleWizardModel styleWizardModel = null;
            try
            {
                // Load and then InitializeMatrix are called in this order on the newly built model
                // before the title is set.
                styleWizardModel = new StyleWizardModel(tranType, docNo, lineId, itemId);
                styleWizardModel.Load();
                styleWizardModel.InitializeMatrix();
                // The second format argument is the document type name followed by the number. For
                // example, DocNo 1042 yields the display name of TranType plus " 1042".
                styleWizardModel.PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.SalesDoc), EnumHelper<RecordTypeEnum>.GetDisplayValue(styleWizardModel.TranType) + " " + styleWizardModel.DocNo.ToString());
            }
            catch (System.Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.Public);
                // The notification is built with the Public layout and then switched to None. The
                // invalid-id notification above keeps Public.
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                return RedirectToAction("Index", "notification",
                    new
                    {
                        ntf = SessionHelper.SaveNotificationInSession(notice)
                    });
            }
            else
            {
                return View(styleWizardModel);
            }
        }
        public JsonResult save(FormCollection formCollection)
        {
            Notification notice = null;
            StyleWizardModel styleWizardModel = null;
            string json = string.Empty;
            try
            {
                styleWizardModel = GetModel(formCollection);
                styleWizardModel.Save();
                json = GetJson(styleWizardModel);
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, and nothing is logged here.
                notice = new Notification() { Message = ex.Message };
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            // json already holds serialized text, so Json() wraps it as a string value and the
            // client must parse it a second time.
            return Json(json, JsonRequestBehavior.AllowGet);
        }
        public JsonResult getSingleItem(FormCollection formCollection)
        {
            Notification notice = null;
            string result=string.Empty;
            try
            {
                var styleWizardModel = GetModel(formCollection);
                //get the param array from json string
                result = formCollection["arr"];
                // "arr" holds a JSON array of integers, which GetItem uses to pick a single item.
                var arr = JsonHelper.ToObject<int[]>(result);

                var doc = styleWizardModel.GetItem(arr);
                // A missing item and an inactive item produce the same NoStyleSelection message.
                if (doc == null || !doc.IsActive)
                {
                    //build notification
                    notice = new Notification() { Message = Resources.UIMsgs.NoStyleSelection };
                }
                else
                {
                    // result is reused. It held the raw "arr" text and now holds the item id
                    // serialized as JSON.
                    result = JsonHelper.ToJSONAuto<int>(doc.Id);
                }
            }
            catch (Exception ex)
            {
                notice = new Notification() { Message = ex.Message };
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #region Helper Functions
        /// <summary>
        /// Nothing is kept on this controller between requests, so the model is rebuilt on every
        /// call from the JSON the client posts.
        /// </summary>
        private StyleWizardModel GetModel(FormCollection formCollection)
        {
            var jsonModel = JsonHelper.ToObject<JsonStyleWizardModel>(formCollection["model"]);
            return new StyleWizardModel(jsonModel);
        }
        private string GetJson(StyleWizardModel model)
        {
            // JsonModel is the same JsonStyleWizardModel type that GetModel reads, so the client
            // can post this output back unchanged.
            var jsonModel = model.JsonModel;
            return JsonHelper.ToJSONAuto<JsonStyleWizardModel>(jsonModel);
        }

        #endregion
    }
}
