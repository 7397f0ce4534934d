using System;
using System.Linq;
using System.Web.Mvc;

using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// The receiver pages the menu (lists/fl/Receiver) and the receiver list's rows lead to, which no controller served: a
    /// receiver made from a vendor's open purchase orders (PurchaseOrderService.GetPOsToReceive, ReceiverBaseEditModel.ReceiveFromPOs),
    /// its details and its editor, as vendorreturnController serves the other ReceiverBase document on the same views.
    /// </summary>
    public class receiverController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Receiver.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification note = null;
            ReceiverBaseEditModel m = null;
            try
            {
                m = new ReceiverBaseEditModel(RecordTypeEnum.Receiver);
                m.CheckRole(true);
                var pc = new PropertiesContainer { DisplayOrder = 1, DisplayUnits = new System.Collections.Generic.List<DisplayUnit>() };
                pc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "VendorRef", ShowLabel = false });
                m.DisplayContainers = new System.Collections.Generic.List<DisplayContainer> { pc };
                m.LoadPropertyUnits(LayoutTypeEnum.Editor);
                m.Data = new Receiver();
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            return View("~/Views/receiver/Add.cshtml", m);
        }

        /// <summary>Receives the open lines of the vendor's purchase orders (those named in "POs" when it is given) into a
        /// new receiver and opens it in its editor.</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo, FormCollection form)
        {
            Notification note = null;
            Receiver receiver = null;
            try
            {
                var m = new ReceiverBaseEditModel(RecordTypeEnum.Receiver) { VendorId = Convert.ToInt32(form["VendorRef"]), receiverFromPO = true };
                int[] pos = string.IsNullOrEmpty(form["POs"]) ? null : form["POs"].Split(',').Select(p => Convert.ToInt32(p)).ToArray();
                receiver = m.ReceiveFromPOs(new PurchaseOrderService(m.AppSession).GetPOsToReceive(m.VendorId, pos));
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            return RedirectToAction("Edit", new { id = receiver.DocNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification note = null;
            ReceiverBaseDisplayModel m = null;
            try
            {
                if (id == 0) throw new Exception(Resources.UIMsgs.InvalidId);
                m = new ReceiverBaseDisplayModel(RecordTypeEnum.Receiver);
                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Receiver) + " - " + m.Data.DocNo;
                if (m.Data.DocNo == 0)
                    throw new Exception(String.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Receiver), id));
                m.SetShowEdit(UIHelper.GetMenu(97), false);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            return View("~/Views/receiver/Details.cshtml", m);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification note = null;
            ReceiverBaseEditModel m = null;
            try
            {
                m = new ReceiverBaseEditModel(RecordTypeEnum.Receiver);
                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Receiver) + " - " + m.Data.DocNo;
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            return View("~/Views/receiver/Edit.cshtml", m);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification note = null;
            int docNo = 0;
            try
            {
                docNo = new ReceiverBaseEditModel(RecordTypeEnum.Receiver).SaveData(formCollection);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
                return RedirectToAction("index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            return RedirectToAction("Details", new { id = docNo });
        }
    }
}
