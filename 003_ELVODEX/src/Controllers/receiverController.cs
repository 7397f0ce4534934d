using System;
using System.Web.Mvc;

using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    /// <summary>Receivers: the list's links (~/receiver/Edit, Details, AddFromVendor) and the receiver menu entries reach
    /// these pages; they are vendorreturnController's pages (ReceiverBaseEditModel/ReceiverBaseDisplayModel and
    /// ~/Views/receiver/) for RecordTypeEnum.Receiver.</summary>
    public class receiverController : vendorreturnController
    {
        protected override RecordTypeEnum DocType { get { return RecordTypeEnum.Receiver; } }

        /// <summary>A new receiver or vendor return (type) of a vendor, from the vendor's ReceiverOrVendorReturn list.</summary>
        [HttpGet]
        public ActionResult AddFromVendor(int vendId, int type)
        {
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
