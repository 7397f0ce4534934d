using System;
using System.Linq;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    /// <summary>The requests for quotes of a quote or sales order (the QuoteRFQ list's links, AppListModel): a request's own
    /// link (docno: the document, id: the request's DocNo, trantype: the document's type) and a new one (transId, pkgId 0,
    /// tranType), through QuoteRFQEditModel. A new request is for the vendor chosen among those the document allows.</summary>
    public class quoterfqController : Controller
    {
        [HttpGet]
        public ActionResult Edit(int docno = 0, int id = 0, int trantype = 0, int transId = 0, int pkgId = 0, int vendorRef = 0)
        {
            QuoteRFQEditModel m = null;
            Notification note = null;
            try
            {
                m = new QuoteRFQEditModel(docno != 0 ? docno : transId, DataServiceHelper.GetRecordType(trantype));
                m.LoadAll(id != 0 ? id : pkgId);
                int vendor = m.Data.DocNo != 0 ? m.Data.VendorRef.Id : vendorRef;
                if (vendor != 0)
                {
                    // the document's lines the vendor can quote on, with the request's own (QuoteRFQItemService.GetItemsList)
                    m.GetListItems(vendor, m.ParentId, m.ParentType);
                    if (m.Data.DocNo == 0)
                        m.Data.VendorRef = new EntityRef { Id = vendor, Name = m.LookupLists["VendorRef"].Where(v => v.Value == vendor.ToString()).Select(v => v.Text).FirstOrDefault() };
                }
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.QuoteRFQ) + (m.Data.DocNo == 0 ? "" : " - " + m.Data.DocNo);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(note) });
            return View(m);
        }

        /// <summary>Saves the request (QuoteRFQEditModel.SaveAll: ListItems, VendorRef, DocNo, StatusRef) and shows its document.</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification note = null;
            var parentType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["ParentType"]));
            int parentId = Convert.ToInt32(formCollection["ParentId"]);
            try
            {
                new QuoteRFQEditModel(parentId, parentType).SaveAll(formCollection);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(note) });
            return RedirectToAction("Details", parentType == RecordTypeEnum.Quote ? "quote" : "salesorder", new { id = parentId });
        }
    }
}
