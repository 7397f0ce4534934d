/*
 * Serves work-order pages and the AJAX endpoints behind them: adding, showing and editing a work
 * order, listing child work orders, editing components and steps, changing status and allocating.
 * Every action builds its model inside a try block. Any exception is logged and turned into a
 * Notification, which full-page actions show by redirecting to the notification page and partial
 * or JSON actions return directly. Details stores the loaded document in session state. The step,
 * delete, status, allocation and warning endpoints read that session copy by document number and
 * record type, change it, and, where they change it, save it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class workorderController : Controller
    {
        // GET: workorder
        public ActionResult Index()
        {
            // There is no separate list page here: the request is sent to the shared lists
            // controller's "fl" action, with the WorkOrder record type's integer value as its id.
            return RedirectToAction("fl", "lists", new { id = (int)RecordTypeEnum.WorkOrder });
        }

        [HttpGet]
        public ActionResult Add()
        {
            // notice stays null on success, and that is what the code after the try block uses to
            // choose between the view and the error redirect.
            Notification notice = null;
            WorkOrderBaseEditModel m = null; 
            try
            {
                m = new WorkOrderBaseEditModel(RecordTypeEnum.WorkOrder);
                // Runs before anything is loaded, so if it throws, nothing else is built and the
                // user lands on the notification page.
                m.CheckRole(true);

                m.DisplayContainers = new List<DisplayContainer>();
                m.LoadQuickLinks();

                // The add form starts with one container holding only the ItemRef field,
                // unlabelled, at row 1 column 1; the posted value comes back to the Add(int docNo)
                // overload as Request.Form["ItemRef"].
                PropertiesContainer pc = new PropertiesContainer();
                pc.DisplayOrder = 1;
                pc.DisplayUnits = new List<DisplayUnit>();
                pc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "ItemRef", ShowLabel = false });
                m.DisplayContainers.Add(pc);

                m.LoadPropertyUnits(LayoutTypeEnum.DocData);
                m.LoadData(0); //load blank

            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                // GetNotification is asked for the Public layout and the layout is then
                // overwritten with None; every catch block in this controller repeats this pair.
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                // The notification is parked in session and only its key travels in the redirect,
                // so the notification controller reads it back from session.
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            else
            {
                return View(m);
            }
        }

        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification notice = null;
            WorkOrderBaseEditModel m = null; 
            try
            {
                m = new WorkOrderBaseEditModel(RecordTypeEnum.WorkOrder);
                // int.Parse throws when ItemRef is missing or not numeric; that lands in the catch
                // block and becomes an error redirect.
                int itemRef = int.Parse(Request.Form["ItemRef"]);
                // The new WorkOrder shares the model's AppSession, and the lookup lists, property
                // units and display containers are loaded before the dates are set and the item is
                // applied.
                m.Data = new WorkOrder() { AppSession = m.AppSession };
                m.LoadLookupLists();
                m.LoadPropertyUnits(LayoutTypeEnum.DocData);
                m.DisableQuantity = true;
                m.LoadDisplayContainers();

                DateIntervalInfo dateIntervalInfo = new DateIntervalInfo(m.AppSession);
                dateIntervalInfo.InitializeDates(m.Data);

                // DocNo is assigned after ApplyItem, so the docNo from the request is what the
                // data ends up with, whatever ApplyItem does.
                m.Data.ApplyItem(itemRef);
                m.Data.DocNo = docNo;
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            else
            {
                // Renders the Edit view, so the form posts to Edit(FormCollection) from here on.
                return View("Edit", m);
            }
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null; 
            WorkOrderBaseDisplayModel m = null;
            // An id of 0 is rejected before any model is built, and the error redirect happens
            // straight away.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            try
            {
                m = new WorkOrderBaseDisplayModel(RecordTypeEnum.WorkOrder);
                m.LoadAll(id);

                // The loaded document is kept in session; gWOStep, deleteStep, changeStatus,
                // allocate and warnComponentsNotAllocated later fetch it by document number and
                // record type.
                SessionHelper.SaveDocInSessionState(m.Data);
                // For DocNo 42 the title is the WorkOrder display name followed by " - 42".
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.WorkOrder) + " - " + m.Data.DocNo;
                
                Menu menu = UIHelper.GetMenu((int)MenuEnum.WorkOrderBase);
                // The menu's settings decide whether the edit action is shown on the details page.
                m.SetShowEdit(menu);

            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            else
            {
                return View(m);
            }
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notice = null; 
            WorkOrderBaseEditModel m = null; 
            try
            {
                m = new WorkOrderBaseEditModel(RecordTypeEnum.WorkOrder);
                // Unlike Details, this action has no id check, and an id of 0 goes straight to
                // LoadAll.
                m.LoadAll(id);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            else
            {
                return View(m);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            WorkOrderBaseEditModel m = null; 
            Notification notice = null;
            int newDocNo = 0;
            try
            {
                // Convert.ToInt32 turns a missing (null) form value into 0, but a non-numeric
                // value throws FormatException and is reported through the catch block.
                int recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                int id = Convert.ToInt32(formCollection["Id"]);
                // The record type comes from the posted form, not from RecordTypeEnum.WorkOrder,
                // so the same action can save other work-order types.
                m = new WorkOrderBaseEditModel(DataServiceHelper.GetRecordType(recordTypeId));
                // Any Id above 0 goes to SaveData; 0 or a negative Id goes to SaveDocData.
                if (id > 0)
                {
                    m.SaveData(formCollection);
                }
                else
                {
                    m.SaveDocData(formCollection);
                }
                // DocNo is read after saving, so it holds whatever number the save left on the
                // data.
                newDocNo = m.Data.DocNo;
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                // Failures come back as notification markup in a partial view, not as a redirect.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }
            else
            {
                // Details takes this number as its id, so a DocNo of 0 would be reported there as
                // an invalid id.
                return RedirectToAction("Details", "workorder", new { id = newDocNo });
            }
        }

        public PartialViewResult ChildList(int parentType, int nameId)
        {
            Notification notice = null;
            INCList m = null; 
            try
            {
                RecordTypeEnum tranType = DataServiceHelper.GetRecordType(parentType);
                // The child list is always built for WorkOrderBase, whatever parentType names.
                RecordTypeEnum m_enm = RecordTypeEnum.WorkOrderBase; ;

                // The inner catch reports the list-loading exception itself. The outer one only
                // sees a failure from GetRecordType and reports it as an invalid record type
                // instead.
                try
                {
                    m = ListModelHelper.GetListModel(m_enm);
                    m.ParentId = nameId;
                    m.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(parentType);
                    m.LayoutType = LayoutTypeEnum.ChildList;
                    // List parameters are loaded before the list data.
                    m.LoadListParameters(false);
                    m.LoadListData();
                }
                catch (Exception exc)
                {
                    Loggers.ApplicationLogger.Error(exc, exc.Message);
                    notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                    notice.Layout = LayoutEnum.None;
                }
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }
            else
            {
                return PartialView("~/Views/Shared/_ChildList.cshtml", m);
            }
        }

        public PartialViewResult EditWorkOrderStep(int id, int nameId, int tranType)
        {
            WorkOrderStepEditModel m = null; 
            Notification notice = null;
            try
            {
                m = new WorkOrderStepEditModel();
                // Parent id and type are set before LoadAll(0), so loading runs with the parent
                // already in place.
                m.ParentId = nameId;
                m.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);
                m.LoadAll(0);
                m.PageTitle = Resources.MiscLabels.StepEditor;
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }
            else
            {
                return PartialView(m);
            }
        }

        public ActionResult EditWorkOrderComponent(int tranType, int docNo, int lineId)
        {
            Notification notice = null;
            WorkOrderComponentEditModel m = null; 
            try
            {
                // The model is built from the record type, docNo and lineId, and then loaded for
                // lineId.
                m = new WorkOrderComponentEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId, false);
                m.LoadAll(lineId);
                // For a work order with DocNo 42, the two format arguments are the WOComponent
                // display name and the work-order display name followed by " 42".
                m.PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.WOComponent), EnumHelper<RecordTypeEnum>.GetDisplayValue(m.TranType) + " " + m.DocNo.ToString()); 
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            else
            {
                return View(m);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditWorkOrderComponent(FormCollection formCollection)
        {
            Notification notice = null;
            int newDocNo = 0;
            RecordTypeEnum tranType = RecordTypeEnum.WorkOrder; 
            try
            {
                // Type, line id and document number all come from the posted form. A missing field
                // converts to 0, and non-numeric text throws into the catch block.
                tranType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["tranType"]));
                int lineId = Convert.ToInt32(formCollection["Id"]);
                newDocNo = Convert.ToInt32(formCollection["docNo"]);

                WorkOrderComponentEditModel m = new WorkOrderComponentEditModel(tranType, newDocNo, lineId, false);
                m.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }
            else
            {
                // The target controller is the lower-cased enum name, so RecordTypeEnum.WorkOrder
                // with docNo 42 redirects to workorder/details/42.
                return RedirectToAction("details", tranType.ToString().ToLower(), new { id = newDocNo });
            }
        }

        public JsonResult gWOStep(int nameId, int id = 0, int tranType = 0)
        {
            WorkOrderStepEditModel m = null; 
            Notification notice = null;
            try
            {
                m = new WorkOrderStepEditModel();
                m.ParentId = nameId;
                m.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);

                // nameId is the document number used for the session lookup. If the session object
                // is not a WorkOrderBase, the cast throws into the catch block.
                dynamic doc = SessionHelper.GetDocFromSessionState(nameId, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                WorkOrderBase wo = (WorkOrderBase)doc;

                if (id != 0)
                {
                    // FirstOrDefault gives null when no step in the session document has this id.
                    m.Data = wo.Steps.Where(s => s.Id == id).FirstOrDefault();
                }
                else
                {
                    // With id 0, a new step is returned, tied to the session work order's Id.
                    m.Data = new WorkOrderStep() { WOID = wo.Id };
                }

                WorkOrderHelper.UpdateStepStatusIfNecessary(m.Data, m.AppSession, m.ParentType);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // On success the step itself is serialized. JsonRequestBehavior.AllowGet lets GET
                // requests receive the JSON.
                return Json(m.Data, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult sWOStep(FormCollection formCollection)
        {
            WorkOrderStepEditModel m = null; 
            Notification notice = null;
            int stepId = 0;
            try
            {
                m = new WorkOrderStepEditModel();
                // SaveData's return value is the step id sent back as NewId.
                stepId = m.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice == null)
            {
                // The success message goes through the same GetNotification path as errors,
                // wrapped in an Exception.
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = stepId;
                // For current step 17 with ReloadComponents true, the message is "17,True",
                // because bool formats as True or False.
                notice.AdditionalMessage = string.Format("{0},{1}", m.CurrentWorkOrderStepId, m.ReloadComponents);
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult deleteStep(int id, int docNo, int tranType)
        {
            Notification notice = null;
            AppPageModel model = null;
            try
            {
                // The page model is used here only for its AppSession.
                model = new AppPageModel(true, false); 

                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                WorkOrderBase wo = (WorkOrderBase)doc;
                // The session copy gets the current AppSession before DeleteStep runs.
                wo.AppSession = model.AppSession;

                wo.DeleteStep(id);

                // Saving back means later step, status and allocation calls see the document
                // without the deleted step.
                SessionHelper.SaveDocInSessionState(doc); 

                notice = new Notification()
                {
                    Message = Resources.UIMsgs.RecordDeleted,
                    Type = NotificationTypeEnum.SaveResult,
                    Layout = LayoutEnum.None
                };
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                // Unlike the other catch blocks, this one builds the notification directly from
                // the raw exception message, without GetNotification.
                notice = new Notification { Message = exc.Message, Layout = LayoutEnum.None };
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        public JsonResult changeStatus(int docNo, int tranType, int statusId, int stepId, int statusTypeId)
        {
            Notification notice = null;
            WorkOrderBase wo = null; 
            bool reloadComponents = false;
            bool reloadSteps = false;
            int currentStepId = 0;

            try
            {
                AppPageModel model = new AppPageModel(true, false);
                StatusTypeEnum statusType = EnumHelper<StatusTypeEnum>.ParseInt(statusTypeId);
                RecordTypeEnum m_tranType = DataServiceHelper.GetRecordType(tranType);

                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, m_tranType);
                wo = (WorkOrderBase)doc;
                wo.AppSession = model.AppSession;

                // The enum comparisons use StatusTypeEnum's numeric order. A work order at Open or
                // later, asked to move below Open, is restarted. Otherwise, if it has steps and
                // the target is Open or later, all steps are finished. Every other case changes a
                // single step.
                if (wo.StatusType >= StatusTypeEnum.Open && statusType < StatusTypeEnum.Open)
                {
                    wo.Restart(statusId);
                }
                else if (wo.Steps.Count > 0 && statusType >= StatusTypeEnum.Open)
                {
                    wo.FinishAll(statusId);
                }
                else
                {
                    // A stepId of 0, or one not found among the steps, falls back to the current
                    // step.
                    WorkOrderStep step = wo.Steps.Where(s => s.Id == stepId).FirstOrDefault() ?? wo.GetCurrentStep(); // no step named (0): the current one, as allocate
                    WorkOrderHelper.UpdateStepStatusIfNecessary(step, model.AppSession, m_tranType);
                    // The step's present status is recorded as its previous one before
                    // ChangeStatus replaces it.
                    step.SetPreviousStatusId(step.StatusRef.Id, true);
                    wo.ChangeStatus(step, statusId, true);
                }

                // The reload flags and the current step are read after the change, then the
                // document is saved back to session for the next call.
                reloadComponents = wo.ReloadComponents;
                reloadSteps = wo.ReloadSteps;
                currentStepId = wo.GetCurrentStep().Id;
                SessionHelper.SaveDocInSessionState(wo); 
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The anonymous object's member names become the JSON property names the caller
                // reads: reloadComponents, reloadSteps and currentStepId.
                return Json(new { reloadComponents, reloadSteps, currentStepId }, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult allocate(int docNo, int tranType, int stepId)
        {
            Notification notice = null;
            WorkOrderBase wo = null;
            bool reloadComponents = false;
            bool reloadSteps = false;
            int currentStepId = 0;

            try
            {
                AppPageModel model = new AppPageModel(true, false);
                RecordTypeEnum m_tranType = DataServiceHelper.GetRecordType(tranType);

                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, m_tranType);
                wo = (WorkOrderBase)doc;
                wo.AppSession = model.AppSession;

                // Allocation works on the session copy; only the save below makes the result
                // visible to later requests.
                wo.Allocate(stepId, true); 

                reloadComponents = wo.ReloadComponents;
                reloadSteps = wo.ReloadSteps;
                // With stepId 0, the reported step is whichever step is current after allocation;
                // otherwise the requested id is echoed back.
                if (stepId == 0)
                {
                    currentStepId = wo.GetCurrentStep().Id;
                }
                else
                {
                    currentStepId = stepId;
                }
                SessionHelper.SaveDocInSessionState(wo); 
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { reloadComponents, reloadSteps, currentStepId }, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult warnComponentsNotAllocated(int docNo, int tranType)
        {
            Notification notice = null;
            string warn = string.Empty;
            try
            {
                // Archive documents are skipped, so warn stays empty and the response is
                // {notAllocated: ""}.
                if (EnumHelper<RecordTypeEnum>.ParseInt(tranType) != RecordTypeEnum.WorkOrderBaseArchive)
                {
                    AppPageModel model = new AppPageModel(true, false);
                    RecordTypeEnum m_tranType = DataServiceHelper.GetRecordType(tranType);

                    dynamic doc = SessionHelper.GetDocFromSessionState(docNo, m_tranType);
                    // The cast is to WorkOrder, not WorkOrderBase, so any other session document
                    // throws here and comes back as a notification.
                    WorkOrder wo = (WorkOrder)doc;

                    // The service builds the warning text from the session document, with the
                    // page's AppSession.
                    warn = new WorkOrderService(model.AppSession).WarnComponentsNotAllocated(wo);
                }
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { notAllocated = warn }, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
