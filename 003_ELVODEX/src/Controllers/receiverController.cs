using System;
using System.Linq;
using System.Web.Mvc;

using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    /// <summary>Receivers: the list's links (~/receiver/Edit, Details, AddFromVendor) and the receiver menu entries reach
    /// these pages; they are vendorreturnController's pages (ReceiverBaseEditModel/ReceiverBaseDisplayModel and
    /// ~/Views/receiver/) for RecordTypeEnum.Receiver, a new receiver taking the vendor's open purchase order lines.</summary>
    public class receiverController : vendorreturnController
    {
        protected override RecordTypeEnum DocType { get { return RecordTypeEnum.Receiver; } }

        /// <summary>Receives the open lines of the vendor's purchase orders (those named in "POs" when it is given) into a
        /// new receiver (PurchaseOrderService.GetPOsToReceive, ReceiverBaseEditModel.ReceiveFromPOs) and opens it in its editor.</summary>
        [ValidateAntiForgeryToken]
        public override ActionResult Add(int docNo)
        {
            int[] pos = string.IsNullOrEmpty(Request.Form["POs"]) ? null : Request.Form["POs"].Split(',').Select(p => Convert.ToInt32(p)).ToArray();
            return Receive(Convert.ToInt32(Request.Form["VendorRef"]), pos);
        }

        /// <summary>A new receiver of the vendor's open purchase order lines (of the orders given, else all), opened in its editor.</summary>
        private ActionResult Receive(int vendorId, int[] pos)
        {
            Notification note = null;
            Receiver receiver = null;
            try
            {
                var m = new ReceiverBaseEditModel(RecordTypeEnum.Receiver) { VendorId = vendorId, receiverFromPO = true };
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

        /// <summary>A new receiver or vendor return (type) of a vendor, from the vendor's ReceiverOrVendorReturn list: a receiver
        /// takes the vendor's open purchase order lines.</summary>
        [HttpGet]
        public ActionResult AddFromVendor(int vendId, int type)
        {
            if (DataServiceHelper.GetRecordType(type) == RecordTypeEnum.Receiver)
                return Receive(vendId, null);
            Notification note = null;
            ReceiverBaseEditModel m = null;
            try
            {
                m = new ReceiverBaseEditModel(DataServiceHelper.GetRecordType(type)) { AddedVendorId = vendId };
                m.LoadAll(0);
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
            return View("~/Views/receiver/Edit.cshtml", m);
        }
    }
}
