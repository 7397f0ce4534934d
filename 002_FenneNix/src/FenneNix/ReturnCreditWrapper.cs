/*
 * Wraps one customer return and the ledger links applied to it. Load finds the return's
 * customer-ledger row, reads the return's amount and exchange rate, and fills the order,
 * sales-document and refund link lists through LoadLinks. PaidOrRefundAmount and OpenAmount are
 * worked out from those lists, so they need one of the Load overloads to have run first. Save
 * writes the link list chosen by Focus and stores the recomputed refund amount on the return.
 * AddRefund builds an unsaved Refund for the open amount and reuses the connection held in _db,
 * which a prior Save may have left assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class ReturnCreditWrapper
    {
        private SessionInfo _session;
        /// <summary>
        /// Connection shared by Save and AddRefund; AddRefund opens a new context only while this
        /// is still null.
        /// </summary>
        private DBConn _db = null;
        /// <summary>
        /// The loaded return, needed by AddRefund for its customer, currency, exchange rate and doc
        /// number.
        /// </summary>
        private CustomerReturn _CR;

        public ReturnCreditWrapper(SessionInfo session)
        {
            _session = session;
        }

        public int CustomerLedgerId { get; set; }
        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get { return RecordTypeEnum.CustomerReturn; } }
        public PaymentFocusEnum Focus { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal ExchangeRate { get; set; }
        public List<CustomerLedgerOrderLinkSalesDoc> OrderLinks { get; set; }
        public List<CustomerLedgerAppliedSalesDoc> SalesDocLinks { get; set; }
        public List<CustomerLedgerAppliedRefundPayment> RefundLinks { get; set; }
        /// <summary>
        /// True when at least one of the three link lists is non-null and has an entry.
        /// </summary>
        public bool HasLinks
        {
            get
            {
                if (SalesDocLinks != null && SalesDocLinks.Count > 0 ||
                    OrderLinks != null && OrderLinks.Count > 0 ||
                    RefundLinks != null && RefundLinks.Count > 0)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Focus chooses the link list. The result is that list's summed AppliedAmount plus
        /// RefundAmount, minus the refund links' summed AppliedAmount. For example, order links of
        /// 30+10 and a refund link of 15 give 25. The double negation cancels out. The selected
        /// list and RefundLinks must both be non-null, as LoadLinks leaves them.
        /// </summary>
        public decimal PaidOrRefundAmount
        {
            get
            {
                decimal total = 0;
                if (Focus == PaymentFocusEnum.Payments)
                    total = -OrderLinks.Select(o => o).Sum(s => s.AppliedAmount + s.RefundAmount);
                else
                    total = -SalesDocLinks.Select(o => o).Sum(s => s.AppliedAmount + s.RefundAmount);

                return -total - RefundLinks.Select(o => o).Sum(s => s.AppliedAmount);
            }
        }
        /// <summary>
        /// Continuing the example above, an Amount of -100 with links totalling 25 gives an
        /// OpenAmount of -75.
        /// </summary>
        public decimal OpenAmount { get { return Amount + PaidOrRefundAmount; } }

        /// <summary>
        /// Resolves the return through the ledger row's DocNo. The same db is passed to every
        /// service, including LoadLinks.
        /// </summary>
        public void Load(int customerLedgerId, DBConn db = null)
        {
            CustomerLedger CL = new CustomerLedgerService(_session) { DB = db }.Load(customerLedgerId);
            // The return is loaded by the ledger row's DocNo, so DocNo below comes from the return
            // itself.
            _CR = new CustomerReturnService(_session) { DB = db }.Load(CL.DocNo);
            CustomerLedgerId = customerLedgerId;
            DocNo = _CR.DocNo;
            Amount = _CR.TotalAmount;
            ExchangeRate = _CR.ExchangeRate;
            LoadLinks(customerLedgerId, db);
        }

        /// <summary>
        /// Finds the ledger row by the return's DocNo and TranType together, since a DocNo alone
        /// may appear under other record types. No connection is passed, so LoadLinks runs with a
        /// null db.
        /// </summary>
        public void Load(CustomerReturn CR)
        {
            _CR = CR;
            List<FilterField> filter = new List<FilterField>();
            CustomerLedgerService CLS = new CustomerLedgerService(_session);
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "DocNo",
                FilterValueArray = CR.DocNo.ToString()
            });
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "TranType",
                FilterValueArray = ((int)CR.TranType).ToString()
            });
            CustomerLedger CL = CLS.Load(filter);
            CustomerLedgerId = CL.Id;
            DocNo = CR.DocNo;
            Amount = CR.TotalAmount;
            ExchangeRate = CR.ExchangeRate;
            LoadLinks(CL.Id);
        }

        /// <summary>
        /// Fills all three link lists for one ledger row. The refund lookup depends on the ledger
        /// ids gathered from the first two lists, so the order of these steps matters.
        /// </summary>
        private void LoadLinks(int customerLedgerId, DBConn db = null)
        {
            CustomerLedgerOrderLinkSalesDocService COLService = new CustomerLedgerOrderLinkSalesDocService(_session);
            COLService.DB = db;
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "CustomerLedgerRef.Id",
                FilterValueArray = customerLedgerId.ToString()
            });
            // Collects each distinct CustomerLedgerRef id, as a string, from the order and
            // sales-document links.
            List<string> relatedRepaymentLinkIds = new List<string>();
            OrderLinks = COLService.List(filter);
            foreach (CustomerLedgerOrderLinkSalesDoc cl in OrderLinks)
            {
                var linkCount = relatedRepaymentLinkIds.Where(c => c == cl.CustomerLedgerRef.Id.ToString()).Count();
                if (linkCount == 0)
                    relatedRepaymentLinkIds.Add(cl.CustomerLedgerRef.Id.ToString());
            }

            CustomerLedgerAppliedSalesDocService CASDService = new CustomerLedgerAppliedSalesDocService(_session);
            CASDService.DB = db;
            filter.Clear();
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "CustomerLedgerRef.Id",
                FilterValueArray = customerLedgerId.ToString()
            });
            SalesDocLinks = CASDService.List(filter);
            foreach (CustomerLedgerAppliedSalesDoc cl in SalesDocLinks)
            {
                var linkCount = relatedRepaymentLinkIds.Where(c => c == cl.CustomerLedgerRef.Id.ToString()).Count();
                if (linkCount == 0)
                    relatedRepaymentLinkIds.Add(cl.CustomerLedgerRef.Id.ToString());
            }

            CustomerLedgerAppliedRefundPaymentService CARRPService = new CustomerLedgerAppliedRefundPaymentService(_session);
            CARRPService.DB = db;
            // Builds the refund data once from the comma-joined ids and applies it to the order
            // links. The returned value is then reused for the sales-document links instead of
            // being looked up again.
            var relatedCLARPP = CARRPService.GetAndPopulatedRefundAmounts(string.Join(",", relatedRepaymentLinkIds),
                OrderLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList()
                );
            CARRPService.GetAndPopulatedRefundAmounts(relatedCLARPP, SalesDocLinks.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());

            filter.Clear();
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "CustomerLedgerToRef.Id",
                FilterValueArray = customerLedgerId.ToString()
            });
            // Refund links match on CustomerLedgerToRef, not CustomerLedgerRef, because they point
            // at this ledger row from the refund side.
            RefundLinks = CARRPService.List(filter);
        }

        /// <summary>
        /// Uses the passed connection if there is one, and otherwise a new session context. Either
        /// way, the finally block hands the connection to HandleCloseConnection.
        /// </summary>
        public void Save(DBConn dbPassed = null)
        {
            if (dbPassed == null)
                _db = _session.GetDBContext();
            else
                _db = dbPassed;

            CustomerReturnService CRService = new CustomerReturnService(_session) { DB = _db };
            PaymentBaseService PBService = new PaymentBaseService(_session);
            try
            {
                if (Focus == PaymentFocusEnum.Payments)
                    PBService.ProcessOrderLinks(TranType, DocNo, ExchangeRate, CustomerLedgerId, _db, OrderLinks);
                else
                    PBService.ProcessSalesDocLinks(TranType, DocNo, ExchangeRate, CustomerLedgerId, _db, SalesDocLinks);
                // Focus is switched to SalesDocs before the refund amount is computed.
                // PaidOrRefundAmount on the next line therefore always reads SalesDocLinks,
                // whichever list was processed above.
                Focus = PaymentFocusEnum.SalesDocs;

                decimal calculatedRefundAmount = Math.Abs(PaidOrRefundAmount);
                // The absolute refund total is converted with the return's exchange rate before it
                // is stored in the return's RefundAmount field.
                decimal calculatedAmount = ConversionsHelper.GetSaveFX(calculatedRefundAmount, ExchangeRate);

                CRService.UpdateSingle(DocNo, calculatedAmount, "RefundAmount"); //always need to update the source

            }
            catch { throw; }
            finally { DBFunc.HandleCloseConnection(_db); }
        }

        /// <summary>
        /// Prepares a Refund for the current OpenAmount but does not save it. The customer's
        /// default payment method, when set, supplies the tender type and deposit account. The
        /// customer's currency supplies the exchange rate, with a fallback of 1.
        /// </summary>
        public Refund AddRefund()
        {
            if (_db == null)
                _db = _session.GetDBContext();
            try
            {
                Refund refund = new Refund();
                refund.RefNumber = $"CR-{DocNo}";
                refund.Amount = OpenAmount;
                refund.DocNo = DocNo;
                refund.TranType = TranType;

                CustomerService CService = new CustomerService(_session) { DB = _db };
                PaymentGatewayService PGService = new PaymentGatewayService(_session) { DB = _db };
                Customer C = CService.Load(_CR.CustomerRef.Id);
                refund.CustomerRef = _CR.CustomerRef;
                refund.CurrencyRef = _CR.CurrencyRef;
                if (C.PaymentMethodRef != null && C.PaymentMethodRef.Id != 0)
                {
                    PaymentMethodService PMService = new PaymentMethodService(_session) { DB = _db };
                    PaymentMethod PM = PMService.Load(C.PaymentMethodRef.Id);

                    refund.PaymentMethodRef = new EntityRef() { Id = C.PaymentMethodRef.Id, Name = PM.Name };
                    refund.TenderType = PM.TenderType;
                    refund.AccountRef = PM.DepositAccountRef;
                }
                if (C.CurrencyRef != null && C.CurrencyRef.Id != 0)
                {
                    CurrencyService CService2 = new CurrencyService(_session) { DB = _db };
                    Currency Cu = CService2.Load(C.CurrencyRef.Id);
                    refund.ExchangeRate = Cu.ExchangeRate;
                }
                else
                    refund.ExchangeRate = 1;
                PaymentBaseService PBService = new PaymentBaseService(_session);
                PBService.PopulateCreditCardInfo(refund);

                CustomerLedgerService CLService = new CustomerLedgerService(_session);

                // Looks up the ledger row by the return's DocNo and TranType, so the applied entry
                // targets this specific return.
                CustomerLedger custRV = CLService.Load(_CR.DocNo, _CR.TranType); //user could have multiple returns from the invoice

                // The applied entry links the refund to the return's ledger row and carries both
                // exchange rates.
                CustomerLedgerAppliedRefundPaymentMultiple cARPM = new CustomerLedgerAppliedRefundPaymentMultiple();
                cARPM.PrepareForEdit(RecordTypeEnum.Refund);
                cARPM.RefundExchangeRate = refund.ExchangeRate;
                cARPM.PaymentExchangeRate = _CR.ExchangeRate;  // Making sure the "matched" currency have same exchange rate
                cARPM.PaymentRef = new EntityRef() { Id = _CR.DocNo, Name = _CR.DocNo.ToString() };
                cARPM.CustomerLedgerToRef = new EntityRef() { Id = custRV.Id };
                cARPM.AppliedToDoc = OpenAmount;
                cARPM.PaymentTranType = RecordTypeEnum.CustomerReturn;
                // AppliedAmount is read only after AppliedToDoc has been assigned, so that
                // assignment must stay above this line.
                cARPM.Amount = -cARPM.AppliedAmount;
                refund.AppliedTo.Add(cARPM);
                return refund;
            }
            catch { throw; }
            finally { DBFunc.HandleCloseConnection(_db); }
        }
    }
}
