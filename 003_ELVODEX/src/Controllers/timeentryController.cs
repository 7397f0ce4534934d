/*
 * Serves time entries over MVC: an edit partial view, JSON loading of one entry, saving a posted
 * form, and two lookups (an entity's record type and costing, and a work order step's referenced
 * step). Each action does its work inside a try block. Any exception is logged, turned into a
 * Notification by SessionHelper, and returned in place of the normal result, so callers must tell
 * an error from data by the response's shape. Saving always answers with a notification, which on
 * success carries the new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using FenneNix;
using static FenneNix.Loggers;
using Newtonsoft.Json;

namespace ELVODEX.Controllers
{
    class MessageInfo
    {
        public Notification note { get; set; }
        public string attachment { get; set; }
    }
    public class timeentryController : Controller
    {
        // GET: timeentry
        public ActionResult Index()
        {
            return View();
        }

        public PartialViewResult Edit(int docNo, int id, int trantype)
        {
            TimeEntryEditModel model = null;
            Notification note = null;
            try
            {

                model = new TimeEntryEditModel();
                model.ParentId = docNo;
                model.LoadAll(id);

                // A zero id marks a new entry, so the parent document number and the record type
                // derived from trantype are stamped onto the loaded data.
                if (id == 0)
                {
                    model.Data.DocNo = docNo;
                    model.Data.TranType= FenneNix.DataServiceHelper.GetRecordType(trantype);
                }
                // ParentType follows Data.TranType, so for an existing entry it comes from the
                // stored record, not from the trantype argument.
                model.ParentType = model.Data.TranType;
                model.PageTitle = ELVODEX.Resources.MiscLabels.TimeEntries;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                note = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                // The layout is set to None before the notification is rendered as a partial in
                // place of the edit form.
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = note });
            return PartialView(model);
        }

        /// <summary>
        /// Unlike Edit, ParentType is derived from trantype before LoadAll, and a new entry copies
        /// that type rather than the reverse.
        /// </summary>
        public JsonResult g(int id = 0, int docNo = 0, int trantype = 0)
        {
            TimeEntryEditModel model = null;
            Notification note = null;
            try
            {

                model = new TimeEntryEditModel();
                model.ParentId = docNo;

                model.ParentType = DataServiceHelper.GetRecordType(trantype);

                model.LoadAll(id);
                if (id == 0)
                {
                    model.Data.DocNo = docNo;
                    model.Data.TranType = model.ParentType;
                }

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                note = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            // On success only model.Data is serialised, not the surrounding edit model.
            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult s(FormCollection formCollection, HttpPostedFileBase file)
        {
            Notification note = null;
            int newId = 0;
            try
            {

                // A missing TranType field converts to 0, while non-numeric text throws and is
                // reported through the catch block.
                var recordType = Convert.ToInt32(formCollection["TranType"]);
                var employeeOrVendorType = formCollection["EmployeeOrVendorType"];
               
                var id = Convert.ToInt32(formCollection["Id"]);


                TimeEntryEditModel entryModel = new TimeEntryEditModel();
                entryModel.ParentType = DataServiceHelper.GetRecordType(recordType);

                // SaveData reads the whole form; ParentType must be set first because it is the
                // only value this action supplies besides the form.
                newId = entryModel.SaveData(formCollection);

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                note = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (note == null)
            {
                // The success message is wrapped in an Exception so GetNotification formats it the
                // same way as errors; NewId then carries the saved record's id back to the client.
                note = SessionHelper.GetNotification(new Exception(ELVODEX.Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                note.NewId = newId;
            }
            return Json(note, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getTheEmployeeOrVendorType(int id, string name)
        {
            TimeEntryEditModel currEntryModel = new TimeEntryEditModel();
            List<EmployeeOrVendor> EntityList = currEntryModel.GetList();

            EntityRef entityReference = null;

            EOVEntity entity = null;
            Notification note = null;
            try
            {
                // This query is deferred and is re-run by each later enumeration, FirstOrDefault
                // and Where.
                var res = EntityList.Where(x => x.EntityId == id);

                foreach (EmployeeOrVendor empRecord in res)
                {
                    if ((int)empRecord.RecordType == (int)RecordTypeEnum.EmployeeOrOtherName)
                    {
                        // Every match has EntityId equal to id, so the costing is looked up for id
                        // whenever any match is an employee or other-name record.
                        entityReference = currEntryModel.GetCosting(res.FirstOrDefault().EntityId);
                    }
                }

                // If no match has both the id and the name, FirstOrDefault is null and reading
                // RecordType throws, which the catch turns into a notification.
                var name_res = res.Where(x => x.Name == name);
                entity = new EOVEntity()
                {
                    RecordType = ((int)name_res.FirstOrDefault().RecordType),
                    Costing = (entityReference == null ? 0 : entityReference.Id)
                };
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                note = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            return Json(entity, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the id of the step that the given work order step references, or 0 when the step
        /// does not load, has id 0 or has no StepRef.
        /// </summary>
        public JsonResult getStepId(int stepid)
        {
            Notification note = null;
            int refStepId = 0;
            try
            {
                AppPageModel appModel = new AppPageModel(true, false);
                WorkOrderStepService woStepService = new WorkOrderStepService(appModel.AppSession);
                WorkOrderStep workOrderStep = woStepService.Load(stepid);

                if (workOrderStep != null && workOrderStep.Id != 0)
                {
                    if (workOrderStep.StepRef != null)
                    {
                        refStepId = workOrderStep.StepRef.Id;
                    }
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                note = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            return Json(refStepId, JsonRequestBehavior.AllowGet);
        }
    }

    /// <summary>
    /// JSON result of the entity lookup: the record type as an int and the costing reference id, 0
    /// when there is none.
    /// </summary>
    public class EOVEntity
    {
        public int RecordType { get; set; }
        public int Costing { get; set; }
    }
}
