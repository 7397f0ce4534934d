/*
 * Serves the vendor pages. Index forwards to the generic vendor list, Details and Edit load a
 * vendor model, and the form post saves through VendorEditorModel. The post replies with JSON,
 * while the GET actions redirect to the notification page when they fail.
 */
using System;
using System.Web.Mvc;

using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;

namespace ELVODEX.Controllers
{
    public class vendorController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Vendor.ToString() });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification note = null;
            // An id of 0 is refused up front with an InvalidId notice.
            if (id == 0)
            {
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            VendorDisplayModel m = null;
            try
            {
                m = new VendorDisplayModel();
                m.LoadAll(id);
                // The title uses the vendor's Name, read after LoadAll.
                m.PageTitle = ClassNames.Vendor + " - " + m.Data.Name;

                Menu menuItem = UIHelper.GetMenu(19);
                // The edit link's visibility is decided from the fetched menu item.
                m.SetShowEdit(menuItem, false);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            return View(m);
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification note = null;
            VendorEditorModel m = null;
            try
            {
                m = new VendorEditorModel();
                // The id defaults to 0 when none is given in the route, and that 0 is passed to
                // LoadAll unchanged.
                m.LoadAll(id);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = (SessionHelper.SaveNotificationInSession(note)) });
            }


            return View(m);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(int id, FormCollection form)
        {
            Notification note = null;
            try
            {
                VendorEditorModel m = new VendorEditorModel();
                // The posted id is replaced by the value SaveData returns, and that value builds
                // the Details link.
                id = m.SaveData(form);

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                // On failure the notice is both stored in session and returned as JSON; on success
                // the JSON is just the Details URL string.
                SessionHelper.SaveNotificationInSession(note);
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            else
                return Json(Url.Action("Details", new { id = id }), JsonRequestBehavior.AllowGet);
        }
    }
}
