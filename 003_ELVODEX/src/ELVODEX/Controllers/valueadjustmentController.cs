/*
 * Serves the value adjustment pages and the AJAX calls behind their fill-bin-target entries. Edit
 * and Details build a ValueAdjustmentBase model, refuse to run while the session is recording, and
 * load the document; failures become a notification that is saved in session before redirecting.
 * The entry actions work on one line of a document. Each one builds a
 * ValueAdjustmentFillBinTargetModel from a document number and a line id, then saves, loads or
 * deletes an entry. After a save or delete it reports the line's entry count and amount as
 * "count_amount" text. The list actions flatten the line's targets into a child list model, either
 * rendered as a partial view or sent as JSON with its column HTML attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using RazorEngine;
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;


namespace ELVODEX.Controllers
{
    public class valueadjustmentController : RenderToStringController
    {
        public ActionResult Index()
        {
            // Has no page of its own; it sends the user to the generic list action, keyed by the
            // record type name.
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.ValueAdjustment.ToString() });
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            // A non-null note at the end means something failed, and the user is redirected to the
            // notification page instead of the editor.
            Notification note = null;
            ValueAdjustmentBaseEditModel model = null;
            try
            {
                model = new ValueAdjustmentBaseEditModel(RecordTypeEnum.ValueAdjustment);
                // The recording check runs before any data is loaded, so nothing is read while the
                // session is recording.
                if (model.AppSession.IsRecording)
                    throw new UIException(ValidationErrors.IsReRecording);

                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ValueAdjustment) + " - " + model.Data.DocNo;
            }
            catch (UIException e)
            {
                // UIException messages go straight into the notice without being logged; any other
                // exception is logged first by the next handler.
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (note != null)
            {
                // The notice is stored in session and only its key travels in the redirect as nid.
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }

            return View(model);
        }

        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification note = null;
            ValueAdjustmentBaseEditModel m = null;
            try
            {
                // No [HttpPost] here; the anti-forgery check applies, and the form is told apart
                // from the GET overload by its FormCollection parameter.
                m = new ValueAdjustmentBaseEditModel(RecordTypeEnum.ValueAdjustment);
                m.SaveData(formCollection);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
            {
                // On failure the notification partial is rendered directly in the response instead
                // of redirecting through session.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = note });
            }
            // On success it goes to Details, using the DocNo held in m.Data after SaveData.
            return RedirectToAction("Details", "valueadjustment", new { id = m.Data.DocNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification note = null;
            // An id of 0 is rejected before any model is built.
            if (id == 0)
            {
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            ValueAdjustmentBaseDisplayModel m = null;
            try
            {
                m = new ValueAdjustmentBaseDisplayModel(RecordTypeEnum.ValueAdjustment);
                if (m.AppSession.IsRecording)
                    throw new UIException(ValidationErrors.IsReRecording);

                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ValueAdjustment) + " - " + m.Data.DocNo;
                // A load that leaves DocNo at 0 is treated as a deleted record, and the message
                // names the record type and the requested id.
                if (m.Data.DocNo == 0)
                    throw new Exception(String.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ValueAdjustment), id));

                Menu menuItem = UIHelper.GetMenu(198);
                // The edit link's visibility is decided from the fetched menu item.
                m.SetShowEdit(menuItem, false);
            }
            catch (UIException e)
            {
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            return View(m);
        }

        [ValidateAntiForgeryToken]
        public JsonResult saveEntry(FormCollection formCollection)
        {
            Notification note = null;

            try
            {
                // FormCollection gives strings, and Convert.ToInt32 turns a missing field (null)
                // into 0 instead of throwing.
                int docNo = System.Convert.ToInt32(formCollection["DocNo"]);
                int lineId = System.Convert.ToInt32(formCollection["LineId"]);

                ValueAdjustmentFillBinTargetModel m = new ValueAdjustmentFillBinTargetModel(docNo, lineId);
                
                int idEntry = m.SaveData(formCollection);

                int entriesCount = m.GetEntriesCount();
                decimal amountToAdj = m.GetAmount();

                // Message carries the new entry id and AdditionalMessage carries count and amount
                // joined by an underscore; for example 3 entries and an amount of 12.5 give
                // "3_12.5", with the decimal formatted in the current culture.
                note = new Notification() { Message = idEntry.ToString(), AdditionalMessage = String.Format("{0}_{1}", entriesCount, amountToAdj), Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                // Any failure goes back as a JSON notice with LayoutEnum.None, so the caller
                // receives a notice object either way.
                note = SessionHelper.GetNotification(e, LayoutEnum.None);
            }
            return Json(note, JsonRequestBehavior.AllowGet);
        }

        public PartialViewResult getEntries(int docNo, int lineId)
        {
            INCList m = null;
            Notification note = null;
            try
            {
                try
                {
                    m = ListModelHelper.GetListModel(RecordTypeEnum.ValueAdjustmentFillBinTarget);
                    // The list is a child list: ParentId holds the line id and Data holds the
                    // document number.
                    m.ParentId = lineId;
                    m.LayoutType = LayoutTypeEnum.ChildList;
                    m.Data = docNo;

                    m.LoadListParameters(false);

                    // The helper returns the document and the line together; index 1 is the line
                    // item used below.
                    object[] docAndLine = ListModelHelper.GetDocAndLineItem((int)RecordTypeEnum.ValueAdjustment, docNo, lineId);
                    ValueAdjustmentLineItem line = (ValueAdjustmentLineItem)docAndLine[1];

                    ((NCListModel<ValueAdjustmentFillBinTarget>)m).List = line.Entries.SelectMany(e => e.ValueAdjustmentTargets, (e, v) => new { e, v }).OrderBy(a => a.v.Id).Select(a => a.v).ToList();
                }
                catch (Exception e)
                {
                    ApplicationLogger.Error(e, e.Message);
                    note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                    // GetNotification is called with Public, and the notice's Layout is then
                    // switched to None so it renders without the page layout.
                    note.Layout = LayoutEnum.None;
                }

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = note });
            }
            return PartialView("~/Views/Shared/_ChildList.cshtml", m);
        }

        public JsonResult reloadEntries(NCListJson info)
        {
            INCList m = null;
            Notification note = null;
            try
            {
                try
                {
                    // Same steps as getEntries, but paging and sorting come from the posted list
                    // JSON, and the document and line come from info.Data and info.ParentId.
                    m = ListModelHelper.GetListModel(RecordTypeEnum.ValueAdjustmentFillBinTarget, info);
                    m.ParentId = info.ParentId;
                    m.LayoutType = LayoutTypeEnum.ChildList;
                    m.Data = info.Data;

                    m.LoadListParameters(false);

                    object[] docAndLine = ListModelHelper.GetDocAndLineItem((int)RecordTypeEnum.ValueAdjustment, (int)m.Data, m.ParentId);
                    ValueAdjustmentLineItem line = (ValueAdjustmentLineItem)docAndLine[1];

                    ((NCListModel<ValueAdjustmentFillBinTarget>)m).List = line.Entries.SelectMany(e => e.ValueAdjustmentTargets, (e, v) => new { e, v }).OrderBy(a => a.v.Id).Select(a => a.v).ToList();
                }
                catch (Exception e)
                {
                    ApplicationLogger.Error(e, e.Message);
                    note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                    note.Layout = LayoutEnum.None;
                }

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            // The columns partial is rendered to a string and sent inside the JSON, so the caller
            // gets data and markup in one reply.
            m.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", m);
            return Json(m, JsonRequestBehavior.AllowGet);

        }

        public JsonResult getEntry(int docNo, int lineId, int id)
        {
            Notification note = null;
            ValueAdjustmentFillBinTargetModel m = null;

            try
            {
                m = new ValueAdjustmentFillBinTargetModel(docNo, lineId);
                // The entry is looked up by its id within the given document and line; the JSON is
                // the entry data itself, or a notice with the raw exception message.
                m.LoadData(id);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = new Notification() { Message = e.Message, Layout = LayoutEnum.None };
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            return Json(m.Data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult deleteEntry(int docNo, int lineId, int id)
        {
            Notification note = null;
            ValueAdjustmentFillBinTargetModel m = null;

            try
            {
                m = new ValueAdjustmentFillBinTargetModel(docNo, lineId);
                // After the delete, count and amount are read again so the caller can refresh its
                // totals; the reply is this notice, with Message left empty, or the error notice.
                m.DeleteEntry(id);

                int entriesCount = m.GetEntriesCount();
                decimal amountToAdj = m.GetAmount();

                note = new Notification() { AdditionalMessage = String.Format("{0}_{1}", entriesCount, amountToAdj), Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = new Notification() { Message = e.Message, Layout = LayoutEnum.None };
            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }
            return Json(m.Data, JsonRequestBehavior.AllowGet);
        }

        [ValidateAntiForgeryToken]
        public JsonResult editEntryRow(FormCollection formCollection)
        {
            ValueAdjustmentFillBinTargetModel m = null;
            Notification note = null;

            int result = 0;
            try
            {
                // The form names the line as doctran; the document number is not posted and is
                // looked up from the line through the service.
                int doctran = System.Convert.ToInt32(formCollection["doctran"]);
                
                ValueAdjustmentLineItemService svc = new ValueAdjustmentLineItemService(SessionHelper.GetSessionInfo());
                int curDocNo = svc.GetDocNo(doctran);
                m = new ValueAdjustmentFillBinTargetModel(curDocNo, doctran);

                int Id = System.Convert.ToInt32(formCollection["Id"]);

                try
                {
                    // The inner handler catches save failures and reports the exception text; the
                    // outer one catches failures in parsing or in the document lookup and reports
                    // InvalidRecordType.
                    result = m.SaveData(formCollection);
                }
                catch (Exception e)
                {
                    ApplicationLogger.Error(e, e.Message);
                    note = new Notification() { Message = e.Message, Layout = LayoutEnum.Public };

                }
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = new Notification() { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };

            }
            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            // On success the reply is just the integer returned by SaveData.
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getAmountEditable(int lineId, int id)
        {
            ValueAdjustmentFillBinTargetModel m = null;
            // The note starts out non-null, so this action always replies with a notification: the
            // counts on success, or the error text.
            Notification note = new Notification();

            try
            {
                ValueAdjustmentLineItemService svc = new ValueAdjustmentLineItemService(SessionHelper.GetSessionInfo());
                int curDocNo = svc.GetDocNo(lineId);
                m = new ValueAdjustmentFillBinTargetModel(curDocNo, lineId);

                try
                {
                    m.LoadData(id);
                    // LoadData runs before the counts are read; if it throws, the counts are not
                    // reported.
                    note.AdditionalMessage = String.Format("{0}_{1}", m.GetEntriesCount(), m.GetAmount());
                    note.Type = NotificationTypeEnum.SaveResult;

                }
                catch (Exception e)
                {
                    ApplicationLogger.Error(e, e.Message);
                    note = new Notification() { Message = e.Message, Layout = LayoutEnum.Public };
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = new Notification() { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };

            }
            return Json(note, JsonRequestBehavior.AllowGet);
        }
    }
}
