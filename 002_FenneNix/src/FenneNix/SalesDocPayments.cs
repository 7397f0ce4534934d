using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;

namespace FenneNix
{
    public class SalesDocPayments
    {
        DBConn _db;
        SalesDoc _doc;
        SessionInfo _session;

        public SalesDocPayments() { }
        public SalesDocPayments(SessionInfo session, SalesDoc doc, DBConn db = null, bool loadLinks = true, bool refreshStatus = false)
        {
            _db = db;
            _doc = doc;
            TotalAmount = _doc.TotalAmount;
            _session = session;
            
            Init(doc, session, db, loadLinks);
            if (refreshStatus)
                RefreshStatus();
        }

        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }

        public void PrepareForEdit(SessionInfo session, SalesDoc doc)
        {
            _session = session;
            _doc = doc;
        }

        [Newtonsoft.Json.JsonIgnore]
        public SessionInfo AppSession { get; set; }

        public SalesDocPayments(SessionInfo session, RecordTypeEnum tranType, int docNo, DBConn db = null)
        {
            dynamic service = DataServiceHelper.GetService(tranType, session);
            service.DB = db;
            SalesDoc doc = service.Load(docNo);
            Init(doc, session, db, true);
        }

        void Init(SalesDoc doc, SessionInfo session, DBConn db = null, bool loadLinks = true)
        {
            _db = db;
            _doc = doc;
            DocNo = _doc.DocNo;
            TranType = _doc.TranType;
            TotalAmount = _doc.TotalAmount;
            _session = session;
            var refundService = new CustomerLedgerAppliedRefundPaymentService(_session) { DB = _db };
            List<FilterField> filters = new List<FilterField>();
            string customerLedgerIds = string.Empty;

            if (loadLinks == false)
                return;

            if (_doc.TranType == RecordTypeEnum.SalesOrder)
            {
                var service = new CustomerLedgerOrderLinkPaymentService(_session) { DB = _db };
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = doc.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder), FieldType = DataTypeEnum.ncInt });

                OrderLinks = service.List(filters);

                customerLedgerIds = string.Join(",", OrderLinks.Select(cl => cl.CustomerLedgerRef.Id));
                RefundLinks = refundService.GetAndPopulatedRefundAmounts(customerLedgerIds, OrderLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
            }
            else
            {
                var service = new CustomerLedgerAppliedPaymentService(_session) { DB = _db };
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = doc.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)doc.TranType), FieldType = DataTypeEnum.ncInt });
                
                SalesDocLinks = service.List(filters);

                customerLedgerIds = string.Join(",", SalesDocLinks.Select(cl => cl.CustomerLedgerRef.Id));
                RefundLinks = refundService.GetAndPopulatedRefundAmounts(customerLedgerIds, SalesDocLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
            }
        }

        internal SalesDoc Doc
        {
            get { return _doc; }
        }

        private void RefreshStatus()
        {
            string SDIDColumnName = "SOID";
            string tableName = "tblSalesOrder";
            string TranTypeColumnName = "SOTranTypeID";
            if (_doc.TranType != RecordTypeEnum.SalesOrder)
            {
                SDIDColumnName = "SDID";
                tableName = "tblShipDoc";
                TranTypeColumnName = "SDTranType";
            }
            string sql = String.Format(@"SELECT DocStatusId, StatusTypeId
                                FROM {0} 
                                INNER JOIN tblRMAStatus on {0}.DocStatusId = tblRMAStatus.ID
                                WHERE {1} = {3} AND {2} = {4}",
                                tableName, SDIDColumnName, TranTypeColumnName, _doc.DocNo, (int)_doc.TranType);

            if (_db == null)
                _db = _session.GetDBContext();

            try
            {
                SqlDataReader reader = _db.ExecReader(sql);

                while (reader.Read())
                {
                    StatusRef = new EntityRef { Id = DBFunc.DBInt32Value(reader, "DocStatusId", 0) };
                    StatusType = ((StatusTypeEnum)DBFunc.DBInt32Value(reader, "StatusTypeId", 0));
                }
                reader.Close();
            }
            finally
            {
                DBFunc.HandleCloseConnection(_db);
            }
        }

        /// <summary>
        /// Amount of Sales Doc
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Status ref in sales doc
        /// </summary>
        public EntityRef StatusRef { get; set; }

        /// <summary>
        /// Status type in sales doc
        /// If sales order that is completed?.
        /// </summary>
        public StatusTypeEnum StatusType { get; set; }

        /// <summary>
        /// Refers to the amount user has pay from open amount
        /// If customer return then it means refund amount, otherwise is paid amount.
        /// </summary>
        public decimal PaidOrRefundAmount
        {
            get
            {
                decimal amount = default(decimal);
                if (_doc.TranType == RecordTypeEnum.SalesOrder)
                {
                    amount = -(OrderLinks.Select(o => o).Sum(s => s.AppliedAmount + s.RefundAmount));
                }
                else
                {
                    amount = -(SalesDocLinks.Select(o => o).Sum(s => s.AppliedAmount + s.RefundAmount));
                }
                return amount;
            }
        }

        /// <summary>
        /// Amount Due = TotalAmount (of Sales Doc) - PaidAmount (of Payment)
        /// </summary>
        public decimal OpenAmount
        {
            get
            {
                return TotalAmount - PaidOrRefundAmount;
            }
        }

        /// <summary>
        /// Get amount due on specific payment.
        /// Along with the amount on the payment, it includes
        /// other amounts of same sales doc which had user paid or refunded.
        /// Refers to the amount user can paid.
        /// </summary>
        public decimal GetAmountDueOrRefundable(int pmtId, RecordTypeEnum paymentType)
        {
            decimal pmtAmount = default(decimal), pmtRefundAmount = default(decimal);

            if (_doc.TranType == RecordTypeEnum.SalesOrder && pmtId != 0)
            {
                var orderLink = OrderLinks.Where(p => p.PaymentRef.Id == pmtId).FirstOrDefault();
                if (orderLink == null)
                    pmtAmount = default(decimal);
                else
                {
                    pmtAmount = orderLink.AppliedAmount;
                    pmtRefundAmount = orderLink.RefundAmount;
                }
            }
            else if (pmtId != 0)
            {
                var Link = SalesDocLinks.Where(p => p.PaymentRef.Id == pmtId).FirstOrDefault();
                if (Link == null)
                    pmtAmount = default(decimal);
                else
                {
                    pmtAmount = Link.AppliedAmount;
                    pmtRefundAmount = Link.RefundAmount;
                }
            }

            return OpenAmount - pmtAmount - pmtRefundAmount;
        }

        /// <summary>
        /// List of records of paid Orders (i.e. Payment links) by Payment docs
        /// </summary>
        public List<CustomerLedgerOrderLinkPayment> OrderLinks { get; set; }

        /// <summary>
        /// List of records of paid SDs (i.e. Payment links) by Payment or Pre-pay doc
        /// </summary>
        public List<CustomerLedgerAppliedPayment> SalesDocLinks { get; set; }

        /// <summary>
        /// List of records of refund (from SD or RMA) by the Payment or Pre-pay docs
        /// </summary>
        public List<CustomerLedgerAppliedRefundPayment> RefundLinks { get; set; }

        /// <summary>
        /// Create a new payment based on sales doc
        /// </summary>
        /// <returns>New payment object</returns>
        public Payment AddPayment()
        {
            try
            {
                Payment saveNewPayment = new Payment();

                string prefix = _doc is SalesOrder ? "SO" : "SD";
                saveNewPayment.RefNumber = string.Format("{0}-{1}", prefix, _doc.DocNo);
                saveNewPayment.Amount = OpenAmount;
                
                if (_db == null)
                    _db = _session.GetDBContext();

                saveNewPayment.DocNo = _doc.DocNo;
                saveNewPayment.TranType = _doc.TranType;

                var customerService = new CustomerService(_session) { DB = _db };
                var gatewayService = new PaymentGatewayService(_session) { DB = _db };
                var customer = customerService.Load(_doc.CustomerRef.Id);

                //customer fields should not be loaded from sales doc.
                saveNewPayment.CustomerRef = _doc.CustomerRef;
                saveNewPayment.CurrencyRef = _doc.CurrencyRef;

                if (customer.PaymentMethodRef != null && customer.PaymentMethodRef.Id != 0)
                {
                    PaymentMethod pmt = new PaymentMethodService(_session) { DB = _db }.Load(customer.PaymentMethodRef.Id);
                    saveNewPayment.PaymentMethodRef = new EntityRef { Id = customer.PaymentMethodRef.Id, Name = pmt.Name };
                    saveNewPayment.TenderType = pmt.TenderType;
                    saveNewPayment.AccountRef = pmt.DepositAccountRef;                    
                }

                if (customer.CurrencyRef != null && customer.CurrencyRef.Id != 0)
                {
                    Currency currency = new CurrencyService(_session) { DB = _db }.Load(customer.CurrencyRef.Id);
                    saveNewPayment.ExchangeRate = currency.ExchangeRate;
                }
                else
                    saveNewPayment.ExchangeRate = 1;

                PaymentBaseService pmtService = new PaymentBaseService(_session);
                pmtService.PopulateCreditCardInfo(saveNewPayment);

                if (_doc.TranType != RecordTypeEnum.SalesOrder)
                {
                    CustomerLedgerService CLService = new CustomerLedgerService(_session);
                    CustomerLedger CL = CLService.Load(_doc.DocNo, _doc.TranType);
                    saveNewPayment.SalesDocLinks.Add(new CustomerLedgerAppliedSalesDoc
                    {
                        Date = _doc.Date,
                        SalesDocExchangeRate = _doc.ExchangeRate,
                        DocNo = _doc.DocNo,
                        TranType = _doc.TranType,
                        CustomerLedgerToRef = new EntityRef { Id = CL.Id },
                        AppliedAmount = -(OpenAmount),
                        OriginatingTranType = _doc.TranType,
                        PaymentExchangeRate = saveNewPayment.ExchangeRate
                    });
                    saveNewPayment.Focus = PaymentFocusEnum.SalesDocs;
                }
                else
                {
                    CustomerLedgerOrderLinkSalesDoc orderLink = new CustomerLedgerOrderLinkSalesDoc
                    {
                        Date = _doc.Date,
                        SalesDocExchangeRate = _doc.ExchangeRate,
                        DocNo = _doc.DocNo,
                        TranType = _doc.TranType,
                        TotalAmount = TotalAmount,
                        AppliedAmount = -(OpenAmount),
                        OriginatingTranType = _doc.TranType,
                        PaymentExchangeRate = saveNewPayment.ExchangeRate
                    };
                    saveNewPayment.OrderLinks.Add(orderLink);
                    saveNewPayment.Focus = PaymentFocusEnum.OrderLinks;
                }

                return saveNewPayment;
            }
            finally
            {
                DBFunc.HandleCloseConnection(_db);
            }
        }

        /// <summary>
        /// Calculate and save in the database the payments of all SOs linked
        /// to the SD being saved, applied to that SD.
        /// </summary>
        internal void CalculateAndSaveSOToSDPaymentLinks()
        {
            if (_db == null)
                _db = _session.GetDBContext();

            try
            {
                var fromCustomerLedger = new CustomerLedgerService(_session) { DB = _db }.Load(_doc.DocNo, _doc.TranType);
                var SD = (ShipDoc)_doc;
                var shipDocLines = SD.GetShipDocLineItems();
                var shipDocService = new ShipDocService(_session) { DB = _db };
                foreach (SalesOrder so in shipDocService.GetSOs(_doc.DocNo))
                {
                    var soWrapper = new SalesDocPayments(_session, so, _db, true, false);
                    ApplySOPaymentToSD(so, SD, fromCustomerLedger.Id, 0, RecordTypeEnum.None, soWrapper.OrderLinks, this, shipDocLines);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(_db);
            }
        }

        internal void CalculateAndSaveSDPFromSOPaymentLinks(int paymentId, RecordTypeEnum paymentTranType)
        {
            if (_db == null)
                _db = _session.GetDBContext();

            try
            {
                var customerService = new CustomerLedgerService(_session) { DB = _db };
                var salesOrderService = new SalesOrderService(_session) { DB = _db };
                var sds = salesOrderService.GetSDs(_doc.DocNo);

                foreach (ShipDoc sd in sds)
                {
                    var payDocWrapper = new SalesDocPayments(_session, sd, _db, true, false);
                    CustomerLedger CL = customerService.Load(sd.DocNo, sd.TranType);
                    ApplySOPaymentToSD((SalesOrder)_doc, sd, CL.Id, paymentId, paymentTranType, OrderLinks, payDocWrapper); 
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(_db);
            }

        }

        internal void CalculateAndSaveSDToSOPaymentLinks(int paymentId, RecordTypeEnum paymentTranType)
        {
            List<Payment> foundPmts = new List<Payment>();

            if (_db == null)
                _db = _session.GetDBContext();

            try
            {
                var shipDocService = new ShipDocService(_session) { DB = _db };
                var sos = shipDocService.GetSOs(_doc.DocNo);
                var customerService = new CustomerLedgerOrderLinkPaymentService(_session) { DB = _db };
                var SD = (ShipDoc)_doc;
                var shipDocLines = SD.GetShipDocLineItems();
                var pmtOnly = SalesDocLinks.Where(o => o.PaymentRef.Id == paymentId && o.PaymentTranType == paymentTranType).FirstOrDefault();

                if (pmtOnly == null)
                    return; //payment has been deleted

                foreach (SalesOrder SO in sos)
                {
                    decimal SDWithByProps = shipDocLines.Where(i => i.LinkedInfo.DocNo == SO.DocNo && i.LinkedInfo.TranType == SO.TranType).Sum(f => f.PriceExt);
                    if (SDWithByProps == 0)
                        continue;

                    SDWithByProps = getSOShippedWithOtherProps(SD.SubTotalAmount, SDWithByProps, shipDocLines.Sum(f => f.PriceExt));

                    SDWithByProps = SDWithByProps + SO.ShipAmount + SO.TaxAmount - SO.DiscountAmount;

                    var pmtWrapper = new SalesDocPayments(_session, SO, _db, true, false);
                    CustomerLedgerOrderLinkPayment ol = pmtWrapper.OrderLinks
                                .Where(p => p.PaymentRef.Id == pmtOnly.PaymentRef.Id).FirstOrDefault();

                    if (ol == null)
                    {
                        ol = new CustomerLedgerOrderLinkPayment();
                        ol.PrepareForEdit(pmtOnly.PaymentTranType);
                        ol.DocNo = SO.DocNo; //SO ref but this data won't be uses when saving. Just a reference of the SO
                        ol.TranType = SO.TranType;
                        ol.PaymentExchangeRate = pmtOnly.PaymentExchangeRate;
                        ol.SalesDocExchangeRate = SO.ExchangeRate; //SO, not SD will be updated on the table, just for this in memory use.
                        ol.CustomerLedgerRef = pmtOnly.CustomerLedgerRef;
                        ol.PaymentRef = pmtOnly.PaymentRef;
                        ol.OriginatingTranType = RecordTypeEnum.ShipDoc;
                        ol.Amount = pmtOnly.Amount;
                        pmtWrapper.OrderLinks.Add(ol);
                    }

                    decimal appliedAmount = SDWithByProps;
                    decimal totalAmountWeCanApply = Math.Abs(pmtOnly.AppliedAmount + pmtOnly.RefundAmount);
                    if (totalAmountWeCanApply < SDWithByProps)
                        appliedAmount = totalAmountWeCanApply;
                    
                    ol.AppliedAmount = -appliedAmount;

                    //Calculating again because of the change to this SO's applied amount we just did.
                    if (pmtWrapper.OpenAmount < 0)
                    {
                        ol.AppliedAmount = ol.AppliedAmount - pmtWrapper.OpenAmount;
                        if (ol.AppliedAmount > 0)
                            ol.AppliedAmount = 0;
                    }

                    if(ol.AppliedAmount == 0 && ol.RefundAmount == 0)
                        customerService.Delete(ol.Id);
                    else
                        customerService.Save(ol);

                    //this will update the payment too.
                    pmtWrapper.UpdateSalesDocPaidAmountAndStatus();
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(_db);
            }

        }

        /// <summary>
        /// Apply SO payment links to all SD payment links trasnferring amounts for the SO which are the same 
        /// on all related sds.
        /// </summary>
        /// <param name="SO">SO we're making SD pmt --> pmt links for.</param>
        /// <param name="SD">SD we're saving pmt links for.</param>
        /// <param name="ledgerId">ledger we're making payment links for.</param>
        /// <param name="pmtId">If 0 then all, set if one payment to use only, like after deleting one</param>
        /// <param name="paymentTranType">payment type, like payment, not specified if all to be used, like when saving SO</param>
        /// <param name="orderLinks">so payment links</param>
        /// <param name="payDocWrapper">wrapper of sd to save links for</param>
        /// <param name="shipdocLines">to be retrieved if not passed</param>
        private void ApplySOPaymentToSD(SalesOrder SO, ShipDoc SD, int ledgerId, int pmtId, RecordTypeEnum paymentTranType, 
            List<CustomerLedgerOrderLinkPayment> orderLinks, SalesDocPayments payDocWrapper, List<ShipDocLineItem> shipdocLines = null)
        {
            var payLinkService = new CustomerLedgerAppliedPaymentService(_session) { DB = _db };
            if (shipdocLines == null)
                shipdocLines = SD.GetShipDocLineItems();

            decimal SDWithByProps = shipdocLines.Where(i => i.LinkedInfo.DocNo == SO.DocNo && i.LinkedInfo.TranType == SO.TranType).Sum(f => f.PriceExt);
            if (SDWithByProps == 0)
                return;

            SDWithByProps = getSOShippedWithOtherProps(SD.SubTotalAmount, SDWithByProps, shipdocLines.Sum(f => f.PriceExt));

            SDWithByProps = SDWithByProps + SO.ShipAmount + SO.TaxAmount - SO.DiscountAmount;

            //There may be more than one payment from the SO associated with this, don't
            //assume we're only dealing with one.
            foreach (var ol in orderLinks.Where(p => pmtId == 0 || (p.PaymentRef.Id == pmtId && p.PaymentTranType == paymentTranType)))
            {
                //copy over to sales docs payment links
                CustomerLedgerAppliedPayment link = payDocWrapper.SalesDocLinks.Where(p => p.PaymentRef.Id == ol.PaymentRef.Id).FirstOrDefault();
                if (link == null)
                {
                    link = new CustomerLedgerAppliedPayment();
                    link.PrepareForEdit(ol.PaymentTranType);
                    link.CustomerLedgerRef = new EntityRef { Id = ol.CustomerLedgerRef.Id };
                    link.CustomerLedgerToRef = new EntityRef { Id = ledgerId };
                    link.PaymentRef = new EntityRef { Id = ol.PaymentRef.Id };
                    link.PaymentExchangeRate = ol.PaymentExchangeRate;
                    link.SalesDocExchangeRate = SD.ExchangeRate;

                    payDocWrapper.SalesDocLinks.Add(link);
                }

                decimal appliedAmount = SDWithByProps;            
                decimal totalAmountWeCanApply = Math.Abs(ol.AppliedAmount + ol.RefundAmount);
                if (totalAmountWeCanApply < SDWithByProps)
                    appliedAmount = totalAmountWeCanApply;
                    
                link.AppliedAmount = -appliedAmount;

                //Calculating again because of the change to this SDs applied amount we just did.
                if (payDocWrapper.OpenAmount < 0)
                {
                    link.AppliedAmount = link.AppliedAmount - payDocWrapper.OpenAmount;
                    if (link.AppliedAmount > 0)
                        link.AppliedAmount = 0;
                }

                if(link.CanDelete)
                    payLinkService.Delete(link.Id);
                else
                    payLinkService.Save(link);

                //this will update the payment too
                payDocWrapper.UpdateSalesDocPaidAmountAndStatus(true, true);
            }
        }

        /// <summary>
        /// Find out because or round and flt usage the numbers don't add up exactly. If a few cents 
        /// aren't enough to increase thepercentage then there's prob an issue with the values.
        /// </summary>
        /// <param name="sdTotal">Total amount all the shipdocs of all the sales orders</param>
        /// <param name="soShippedAmount">Amount fo the sd this batch is for</param>
        /// <param name="allShipped">Total of all sds for all sos</param>
        /// <returns>amount adjusted for taxes etc for the balance, hopefully it's not off a huge amount</returns>
        private decimal getSOShippedWithOtherProps(decimal sdTotal, decimal soShippedAmount, decimal allShipped)
        {
            return Math.Round((sdTotal / allShipped) * soShippedAmount, 4);
        }

        /// <summary>
        /// Remove amount update applied amounts if necessary if a payment was deleted for example, we may need to reapply the
        /// remaining payments after adjustment. We don't want to reapply over a payment on a sales doc if a previous one was over applied for example.
        /// </summary>
        internal void AdjustSalesDocLinksAppliedAmountsIfNecessary()
        {
            dynamic service = null;
            List<ICustomerLedgerApplied> linkedList;

            if (_doc.TranType == RecordTypeEnum.SalesOrder)
            {
                service = new CustomerLedgerOrderLinkPaymentService(_session);
                linkedList = OrderLinks.Cast<ICustomerLedgerApplied>().ToList();
            }
            else
            {
                service = new CustomerLedgerAppliedPaymentService(_session);
                linkedList = SalesDocLinks.Cast<ICustomerLedgerApplied>().ToList();
            }

            service.DB = _db;

            foreach (ICustomerLedgerApplied iCL in linkedList.OrderByDescending(o => o.Date))
                AdjustSalesDocLinkAppliedAmount(iCL, service);
        }

        /// <summary>
        /// Adjust sds/sos amount we're about to save
        /// to their linked payments.
        /// After a deletion of a payment and recalculated we want to make sure
        /// not to apply more than the OpenAmount and not over apply another link
        /// to a previous payment - there may have been more than one if sds/sos
        /// are linked to multiple payments and some were too small to pay off
        /// a sos entire amount.
        /// </summary>
        /// <param name="iCL">Linked document</param>
        private void AdjustSalesDocLinkAppliedAmount(ICustomerLedgerApplied iCL, dynamic service)
        {
            decimal amountThatNeedsApplied = default(decimal);
            decimal linksAppliedAmount = default(decimal);

            //positive amount
            amountThatNeedsApplied = OpenAmount - iCL.AppliedAmount - iCL.RefundAmount;
            
            //negative number
            linksAppliedAmount = iCL.Unapplied;

            if (amountThatNeedsApplied > 0)
            {
                if (amountThatNeedsApplied > linksAppliedAmount)
                    iCL.AppliedAmount -= linksAppliedAmount;
                else
                    iCL.AppliedAmount -= amountThatNeedsApplied;
            }
            else if (amountThatNeedsApplied < linksAppliedAmount)//(-5, -10)
                iCL.AppliedAmount -= amountThatNeedsApplied;
            else
                iCL.AppliedAmount -= linksAppliedAmount;

            if (iCL.CanDelete)
                service.Delete(iCL.Id);
            else
            {
                if (service.RecordType == RecordTypeEnum.CustomerLedgerAppliedPayment)
                    service.Save((CustomerLedgerAppliedPayment)iCL);
                else
                    service.Save((CustomerLedgerOrderLinkPayment)iCL);
            }
        }
        
        public void UpdateSalesDocPaidAmountAndStatus(bool updatePaidAmount = true, bool updateStatus = true)
        { 
            if (updatePaidAmount)
                UpdatePaidAmount(); 
            if (updateStatus)
                UpdateStutus(); 
            if (TranType == RecordTypeEnum.ShipDoc) 
            {
                if (_db == null)
                    _db = _session.GetDBContext();
                
                CustomerLedgerAppliedPayment clp = this.SalesDocLinks.FirstOrDefault(p => p.PaymentTranType == RecordTypeEnum.Payment);
                string paymentMethodId = "null";
                if (this.SalesDocLinks.Count == 1 && clp != null) {
                    paymentMethodId = string.Format("(select top 1 PaymentMethod from Payment where ID = {0} and PaymentMethod <> 0)", clp.PaymentRef.Id);
                }

                string sql = string.Format(" update tblShipDoc set SDPaymentMethodID = {0} where sdid = {1} and SDTranType = {2} ", paymentMethodId, DocNo, (int)TranType);
                _db.ExecNonQuery(sql);
            }
            
        }

        /// <summary>
        /// Update the Sales Doc pmt amount or refund amount based on this wrapped object
        /// </summary>
        private void UpdatePaidAmount()
        {
            dynamic service = DataServiceHelper.GetService(_doc.TranType, _session);
            if (_db == null)
                _db = _session.GetDBContext();
            service.DB = _db;

            string fieldToSave = "PaidAmount";
            if (_doc.TranType == RecordTypeEnum.CustomerReturn)
                fieldToSave = "RefundAmount";

            PropertyInfo paidAmountInfo = _doc.GetType().GetProperty(fieldToSave);

            paidAmountInfo.SetValue(_doc, PaidOrRefundAmount, null);

            service.UpdateSingle(_doc.DocNo, ConversionsHelper.GetSaveFX(PaidOrRefundAmount, _doc.ExchangeRate), fieldToSave);
        }

        /// <summary>
        /// Update the sales doc's status if it's an SO and sets to complete or not.
        /// Checks to see if there are any SD type payments in the payment doc.
        /// </summary>
        private void UpdateStutus()
        {
            if (_doc.TermType != TermPayTypeEnum.AccountsRec)
            {
                dynamic service = DataServiceHelper.GetService(_doc.TranType, _session);
                if (_db == null)
                    _db = _session.GetDBContext();

                service.DB = _db;

                if (_doc.TranType == RecordTypeEnum.SalesOrder)
                    service.UpdateStatus((SalesOrder)_doc, true);
                else
                    service.UpdateStatus((ShipDoc)_doc, true);
            }
        }

    }
}
