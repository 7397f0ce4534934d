/*
 * Serves location records through the shared record pages. Index sends the browser to the generic
 * list for the Location record type. Details and the editor GET load a model by id, and the editor
 * POST saves the posted form and answers with JSON. Any exception is logged and turned into a
 * notification. Page actions save that notification in session and redirect to the notification
 * controller with the returned key.
 */
namespace ELVODEX.Controllers
{
    using FenneNix;
    using Resources;
    using System;
    using System.Web.Mvc;
    using static FenneNix.Loggers;

    public class locationController : Controller
    {

        [HttpGet]
        public ActionResult Index()
        {
            // The record type goes out as the enum's integer converted to a string, so the list
            // controller receives a numeric route value rather than the enum name.
            return RedirectToAction("fl", "lists", new { recType = Convert.ToInt32(RecordTypeEnum.Location ).ToString() });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;
            // Zero is rejected before any loading, and an invalid-id message goes through the same
            // session-and-redirect path as a load failure.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            LocationDisplayModel model = null;
            
            try
            {
                model = new LocationDisplayModel();
                model.LoadAll(id);
                // model.Data is read straight after LoadAll, so a load that leaves Data null
                // throws here and is handled by the catch like any other failure.
                model.PageTitle = FenneNix.Resources.ClassNames.Location + " - " + model.Data.Name;
                Menu menu = UIHelper.GetMenu(MenuList.MenuOrderEnum.LOCATION);
                model.SetShowEdit(menu, false);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // notice is only assigned in the catch, so any failure in building, loading or titling
            // the model replaces the view with the notification page.
            if (notice != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification notice = null;
            LocationEditorModel model = null;

            try
            {
                model = new LocationEditorModel();
                model.LoadAll(id);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
                return  RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }

        [HttpPost]
        public ActionResult Edit(int id, FormCollection form)
        {
            Notification notice = null;
            try
            {
                LocationEditorModel model = new LocationEditorModel();
                // The route id is overwritten with what SaveData returns, so the Details URL built
                // below uses the saved record's id rather than the posted one.
                id = (model.SaveData(form));
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
            {
                // The returned session key is discarded; the client gets the notification itself
                // as JSON.
                SessionHelper.SaveNotificationInSession(notice);
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            // On success the JSON body is only the Details URL string, so navigating there is left
            // to the calling script.
            return Json(Url.Action("Details", new {id = id}), JsonRequestBehavior.AllowGet);
        }
    }
}
