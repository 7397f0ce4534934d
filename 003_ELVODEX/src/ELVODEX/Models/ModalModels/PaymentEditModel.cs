/*
 * Backs the editor for a payment or refund tied to a sales document held in session state. LoadAll
 * fills the drop-down lookups and then LoadData builds Data. LoadData picks Refund or Payment from
 * the document type or the stored record. On post, SaveData and GetUnappliedDocs first rebuild
 * Data from the form through GetDataFromForm, which also resets InternalRecordType from the posted
 * RecordType. SaveData takes the customer and currency from the session document, saves through
 * the service for the record type, refreshes the session document and returns the id of the link
 * joining the saved record to it, or -1.
 */
using FenneNix;
using FenneNix.Resources;
using ELVODEX;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
    public class PaymentEditModel : GenericEditorModel<PaymentBase>
    {
        private RecordTypeEnum _type;
        /// <summary>
        /// Decides whether Data is a Refund or a Payment and which data service handles it.
        /// LoadData sets it from TranType or the stored record, and GetDataFromForm sets it from
        /// the posted RecordType.
        /// </summary>
        private RecordTypeEnum InternalRecordType { get; set; }

        public PaymentEditModel(RecordTypeEnum type) : base(type, true)
        {
            this._type = type;
        }

        public bool IsSolo { get; set; }
        /// <summary>
        /// DocNo together with TranType locates the sales document in session state that the
        /// payment or refund belongs to.
        /// </summary>
        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Set only when a new refund is started, from the return's open amount.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public decimal AmountDue { get; set; }

        /// <summary>
        /// Must be at least 0.01, while ChangeAmount below may be zero but not negative.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [System.ComponentModel.DataAnnotations.Range(0.01, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal TenderedAmount { get; set; }

        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [System.ComponentModel.DataAnnotations.Range(0d, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal ChangeAmount { get; set; }


        public List<PaymentMethod> PaymentMethods { get; set; }
        /// <summary>
        /// Accounts and gateways are limited to active records by the IsActive equals 1 filter.
        /// Payment methods are listed without that filter and kept in PaymentMethods rather than in
        /// LookupLists.
        /// </summary>
        public override void LoadLookupLists()
        {
            // Declared dynamic so one variable can hold the three different services, with List
            // resolved at run time.
            dynamic svc = new PaymentMethodService(AppSession);
            List<FilterField> DefaultFilter = new List<FilterField> {
                new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo }
            };

            PaymentMethods = (List<PaymentMethod>)svc.List();

            svc = new AccountService(AppSession);
            // Keeps bank accounts plus the single account whose full name is Undeposited Funds.
            var test = ((List<Account>)svc.List(DefaultFilter)).Where(a => a.AccountType == "Bank" || a.FullName == "Undeposited Funds");
            var acctList = test.Select(a => new System.Web.Mvc.SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.FullName
            });

            LookupLists.Add("AccountRef", acctList);

            svc = new PaymentGatewayService(AppSession);
            acctList = ((List<FenneNix.PaymentGateway>)svc.List(DefaultFilter)).Select(a => new System.Web.Mvc.SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            LookupLists.Add("PaymentGatewayRef", acctList);

            // The key is a dotted path, matching the CreditCard sub-object's property rather than
            // a top-level one.
            LookupLists.Add("CreditCard.GatewayRequestType", EnumHelper<GatewayTranTypeEnum>.GetSelectList(null));

        }

        /// <summary>
        /// Chooses the record class first, then either creates a new record through the session
        /// document (id 0) or loads a stored one.
        /// </summary>
        public override void LoadData(int id)
        {
            // get the type
            PaymentBaseService service = new PaymentBaseService(AppSession);
            if (TranType == RecordTypeEnum.CustomerReturn) // a customer return's money is a refund (SaveData: ReturnCreditWrapper)
                InternalRecordType = RecordTypeEnum.Refund;
            else
                InternalRecordType = service.GetPaymentType(id);

            if (InternalRecordType == RecordTypeEnum.Refund)
                Data = new Refund(); // special case
            else
                Data = new Payment();

            // Resolved from InternalRecordType, and used only when an existing record is loaded.
            dynamic svc = FenneNix.DataServiceHelper.GetService(InternalRecordType, AppSession);

            // A new record is created through the session document's wrapper, so it starts out
            // tied to that document.
            if (id == 0)
            {
                if (InternalRecordType == RecordTypeEnum.Payment)
                {
                    var doc = (SalesDoc)SessionHelper.GetDocFromSessionState(DocNo, TranType);
                    var docSvc = FenneNix.DataServiceHelper.GetService(TranType, AppSession);
                    // Reuses the payments wrapper already in session for this document, or builds
                    // a new one.
                    var dp = SessionHelper.GetSalesDocPaymentsFromSessionState(doc) ?? new SalesDocPayments(AppSession, doc);
                    Data = dp.AddPayment();
                }
                else
                {
                    // Any new record that is not a Payment is handled as a refund on a customer
                    // return, so the session document is cast to CustomerReturn.
                    var cr = (CustomerReturn)SessionHelper.GetDocFromSessionState(DocNo, TranType);
                    var rc = new ReturnCreditWrapper(AppSession);
                    rc.Load(cr);
                    Data = rc.AddRefund();
                    AmountDue = rc.OpenAmount;
                }
            }
            else
            {
                Data = svc.Load(id);
                if (Data.RecordType == RecordTypeEnum.Refund)
                    Data.Amount = Math.Abs(Data.Amount);    // had to save as negative value for filtering purposes when searching the database
                // Stamps the loaded record with the document this editor was opened from.
                Data.TranType = TranType;
                Data.DocNo = DocNo;
            }

            // Example: a payment opened from a SalesInvoice gets Customer focus, while one opened
            // from a SalesOrder or any other type gets Transaction focus.
            if (InternalRecordType != RecordTypeEnum.Refund)
            {
                var tempData = (Payment)Data;
                if (TranType == RecordTypeEnum.SalesInvoice)
                    tempData.Focus = PaymentFocusEnum.Customer;
                else
                    tempData.Focus = PaymentFocusEnum.Transaction;
            }
        }

        /// <summary>
        /// Everything is read back from the form, so InternalRecordType here is the posted value
        /// and not the one set by LoadData.
        /// </summary>
        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            // get the return
            GetDataFromForm(formCollection);

            // Get Custoemr and Currency
            SalesDoc doc = SessionHelper.GetDocFromSessionState(Data.DocNo, Data.TranType);
            // The payer and currency always come from the session document, not from the form.
            Data.CustomerRef = doc.CustomerRef;
            Data.CurrencyRef = doc.CurrencyRef;

            dynamic svc = DataServiceHelper.GetService(InternalRecordType, AppSession);
            if (InternalRecordType == RecordTypeEnum.Refund)
                Data = svc.Save((Refund)Data);
            else
                Data = svc.Save((Payment)Data);

            // For a return, the saved refund is looked up by its id among the refreshed document's
            // RefundLinks.
            if (doc.TranType == RecordTypeEnum.CustomerReturn)
            {
                var rr = new ReturnCreditWrapper(AppSession);
                rr.Load((CustomerReturn)doc); // we need to reload it from the database becase ther could have been changes in customer credits
                var doc2 = PaymentModelHelper.UpdateDocInSessionState(rr);
                var link = doc2.RefundLinks.Where(p => p.RefundRef.Id == Data.Id).FirstOrDefault();
                if (link == null) // if we didn't happen to fully apply the document ... we don't have the ID
                    return -1;
                else
                    return link.Id;
            }
            else
            {
                // Other documents are refreshed in session by number and type. Every type except a
                // sales order searches SalesDocLinks.
                var doc3 = PaymentModelHelper.UpdateDocInSessionState(doc.DocNo, doc.TranType, AppSession);
                if (doc.TranType == RecordTypeEnum.SalesOrder) // SalesDocPayments keeps an order's links in OrderLinks
                {
                    var link = doc3.OrderLinks.Where(p => p.PaymentRef.Id == Data.Id).FirstOrDefault();
                    if (link == null) // if we didn't happen to fully apply the document ... we don't have the ID
                        return -1;
                    else
                        return link.Id;
                }
                else
                {
                    var link = doc3.SalesDocLinks.Where(p => p.PaymentRef.Id == Data.Id).FirstOrDefault();
                    if (link == null) // if we didn't happen to fully apply the document ... we don't have the ID
                        return -1;
                    else
                        return link.Id;
                }
            }
        }

        /// <summary>
        /// Entry point for opening the editor: lookup lists first, then the record for id, where 0
        /// means a new one.
        /// </summary>
        public void LoadAll(int id)
        {
            LoadLookupLists();
            LoadData(id);
        }

        /// <summary>
        /// Replaces Data with what the service returns: open payments a refund can go against, or
        /// open documents a payment can be applied to. A missing CustomerRefId converts to customer
        /// 0.
        /// </summary>
        public void GetUnappliedDocs(System.Web.Mvc.FormCollection formCollection)
        {
            GetDataFromForm(formCollection);
            int custId = Convert.ToInt32(formCollection["CustomerRefId"]);

            if (InternalRecordType == RecordTypeEnum.Refund)
            {
                RefundService servicea = new RefundService(AppSession);
                Data.CustomerRef = new EntityRef { Id = custId };
                Data = servicea.GetUnappliedPayments((Refund)Data);
            }
            else
            {
                PaymentService service = new PaymentService(AppSession);
                Data.CustomerRef = new EntityRef { Id = custId };
                Data = service.GetUnappliedDocs((Payment)Data);
            }
        }

        private void GetDataFromForm(System.Web.Mvc.FormCollection formCollection)
        {
            // Convert.ToInt16 turns an absent RecordType into 0.
            InternalRecordType = (RecordTypeEnum)Convert.ToInt16(formCollection["RecordType"]);
            int focusId = Convert.ToInt32(formCollection["FocusId"]);
            var formLinks = formCollection["sopmtLinks"]; // ledger apps
            var formSDMemo = formCollection["sdpmtLinks"];

            // A fresh object is built on each call, so nothing from an earlier load or post
            // survives into the parsed data.
            if (InternalRecordType == RecordTypeEnum.Refund)
                Data = new Refund();
            else
                Data = new Payment();

            // The card sub-object is attached before parsing, so it exists whatever card fields
            // the form posts.
            if (InternalRecordType == RecordTypeEnum.Payment)
                ((Payment)Data).CreditCard = new FenneNix.CreditCardInfo();
            else
                ((Refund)Data).CreditCard = new FenneNix.CreditCardInfo();

            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, null);

            if (InternalRecordType == RecordTypeEnum.Payment)
            {
                ((Payment)Data).Focus = (PaymentFocusEnum)focusId;
                // sopmtLinks feeds OrderLinks for a payment but AppliedTo for a refund, and
                // sdpmtLinks is read for payments only. An empty or absent value leaves that list
                // as the parser set it.
                if (!String.IsNullOrEmpty(formLinks))
                    ((Payment)Data).OrderLinks = FromFormJson<List<FenneNix.CustomerLedgerOrderLinkSalesDoc>>(formLinks);
                if (!String.IsNullOrEmpty(formSDMemo))
                {
                    ((Payment)Data).SalesDocLinks = FromFormJson<List<FenneNix.CustomerLedgerAppliedSalesDoc>>(formSDMemo);
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(formLinks))
                    ((Refund)Data).AppliedTo = FromFormJson<List<CustomerLedgerAppliedRefundPaymentMultiple>>(formLinks);
            }

        }

        /// <summary>
        /// With TypeNameHandling.None, the declared T alone decides which classes are created, and
        /// any $type entry in the posted JSON is not used to pick one.
        /// </summary>
        private static T FromFormJson<T>(string json)
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
