/*
 * Data service for payment records stored in the Payment table and keyed by ID. It fills credit
 * card details on payments and refunds, looks up a payment's stored transaction type, queues
 * entries for accounting sync, and saves or deletes the links between a payment and sales orders
 * or sales documents. After each link change it recalculates the linked document's paid amount and
 * status. Methods hand the service's shared DB connection to every helper service they create. The
 * two link-processing methods first replace that connection with the one the caller passes in, so
 * all their work runs on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix.Synchronization;

namespace FenneNix
{
    public class PaymentBaseService : DataServiceAttributes<PaymentBase>
    {
        public PaymentBaseService(SessionInfo session)
            : base(session, "Payment", "ID", RecordTypeEnum.PaymentBase, true)
        { }

        /// <summary>
        /// Payment and Refund both go through the same dynamic-typed routine, so each type only
        /// needs the members that routine reads.
        /// </summary>
        public void PopulateCreditCardInfo(Payment data)
        {
            IPopulateCreditCardInfo(data);
        }

        public void PopulateCreditCardInfo(Refund data)
        {
            IPopulateCreditCardInfo(data);
        }

        public RecordTypeEnum GetPaymentType(int id)
        {
            // An id of 0 means the record has not been saved, so Payment is returned without
            // querying.
            if (id == 0)
                return RecordTypeEnum.Payment;

            // This replaces the shared DB field with a fresh context; the finally block closes it
            // even when the query throws.
            DB = AppSession.GetDBContext();
            try
            {
                // The stored PaymentTranType number is converted to a short and cast straight to
                // the enum, so a stored 5 becomes (RecordTypeEnum)5.
                return (RecordTypeEnum)Convert.ToInt16(DB.ExecScalar("Select top 1 [PaymentTranType] from Payment WHERE ID=" + id));
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Fills the credit card info of the payment from its active approved gateway transaction, or,
        /// when there is none and the tender is a credit card, from the customer's card on file.
        /// </summary>
        /// <param name="data"></param>
        private void IPopulateCreditCardInfo(dynamic data)
        {
            GatewayTransactionService gatS = new GatewayTransactionService(AppSession) { DB = DB };
            CompanyPrefService compPlrefService = new CompanyPrefService(AppSession) { DB = DB };
            PaymentGatewayService pgATs = new PaymentGatewayService(AppSession) { DB = DB };
            // The CCXXXX company preference, which defaults to false, decides whether decrypted
            // card numbers are passed through MaskInput(4) before being stored on the record.
            bool ccXXXX = compPlrefService.GetPrefValue("CCXXXX", typeof(bool), false);
            List<FilterField> filter = new List<FilterField>();
            // This loads every gateway transaction whose PaymentRef.Id matches this record, so
            // GetActiveGatewayTransaction can pick from them.
            filter.Add(new FilterField() { PropertyName = "PaymentRef.Id", IsHidden = true, FilterValueArray = data.Id.ToString() });
            data.GatewayTransactions = gatS.List(filter);
            dynamic gatewayTransaction = data.GetActiveGatewayTransaction();
            // The gateway branch runs only for a saved, approved transaction that is not a void.
            // Otherwise the customer's card on file is used, but only for credit card tenders. Any
            // other tender leaves CreditCard as it was.
            if ((gatewayTransaction.Id != 0) && (gatewayTransaction.RequestType != GatewayTranTypeEnum.Void) &&
                ((gatewayTransaction.ResponseApproved == true)))
            {
                data.CreditCard = new CreditCardInfo();
                data.CreditCard.CreditCardAddress = gatewayTransaction.CardAddress;
                data.CreditCard.CreditCardName = gatewayTransaction.CardName;
                // The gateway keeps a two-digit year, so adding 2000 expands it: "27" becomes
                // 2027.
                data.CreditCard.ExpYear = Convert.ToInt16(Convert.ToInt16(gatewayTransaction.ExpYear) + 2000);
                data.CreditCard.ExpMonth = Convert.ToInt16(gatewayTransaction.ExpMonth);
                data.CreditCard.CreditCardZip = gatewayTransaction.Zip;
                // DKey keeps the encrypted number while CreditCardNo receives the decrypted and
                // possibly masked form.
                data.CreditCard.DKey = gatewayTransaction.CardNumberEncr;
                data.CreditCard.CreditCardNo = CryptoHelper.DecryptAOData(gatewayTransaction.CardNumberEncr);
                data.CreditCard.Email = gatewayTransaction.Email;
                // These record which gateway transaction the card details came from.
                data.CreditCard.PrevGatewayTransactionId = gatewayTransaction.ResponseTransactionId;
                data.CreditCard.PrevGatewayAOId = gatewayTransaction.Id;
                data.CreditCard.PrevGatewayRequestType = gatewayTransaction.RequestType;
                if (ccXXXX)
                    data.CreditCard.CreditCardNo = ((string)data.CreditCard.CreditCardNo).MaskInput(4);
            }
            else
            {
                if (data.TenderType == TenderTypeEnum.CreditCard)
                {
                    Customer cust = new CustomerService(AppSession) { DB = DB }.Load(data.CustomerRef.Id);
                    data.CreditCard = new CreditCardInfo();
                    data.CreditCard.CreditCardAddress = cust.CreditCardAddress;
                    data.CreditCard.CreditCardName = cust.CreditCardName;
                    data.CreditCard.Email = cust.BillAddress.Email;
                    // PaymentGatewayRef is set only when a default gateway exists; otherwise it
                    // keeps its previous value.
                    PaymentGateway defGateway = pgATs.GetDefault();
                    if (defGateway != null)
                    {
                        data.PaymentGatewayRef = new EntityRef() { Id = defGateway.Id, Name = defGateway.Name };
                    }
                    data.CreditCard.CreditCardZip = cust.CreditCardZip;
                    // The nullable expiry fields are copied only when present, leaving the new
                    // CreditCardInfo's defaults otherwise.
                    if (cust.ExpMonth != null)
                        data.CreditCard.ExpMonth = (short)cust.ExpMonth;
                    if (cust.ExpYear != null)
                    {
                        data.CreditCard.ExpYear = (short)cust.ExpYear;
                    }
                    // Decryption and DKey are skipped when the customer has no stored card number.
                    if ((cust.CreditCardNo != null) && (cust.CreditCardNo.Length > 0))
                    {
                        string encDrCreditCard = cust.CreditCardNo;
                        data.CreditCard.DKey = encDrCreditCard;
                        string decrCreditCard = CryptoHelper.DecryptAOData(encDrCreditCard);
                        if (ccXXXX)
                            decrCreditCard = decrCreditCard.MaskInput(4);
                        data.CreditCard.CreditCardNo = decrCreditCard;
                    }
                }
            }
        }

        /// <summary>
        /// This does nothing without accounting settings. A live payment is queued for sync unless
        /// BlockPaymentsFromQB is set. A voided or deleted one is queued for deletion whatever that
        /// preference says.
        /// </summary>
        internal void SyncQProcess(dynamic data, bool wasVoided, bool wasDeleted)
        {
            AccountingIntegrationContainer accContainer = AppSession.GetAccountingSettings();
            if (accContainer != null)
            {
                SyncQueueService syncQServ = new SyncQueueService(AppSession) { DB = DB };
                dynamic blckFromQBooks = accContainer.GetPrefValue("BlockPaymentsFromQB", typeof(bool), false);
                if ((!blckFromQBooks) && !wasVoided && !wasDeleted)
                    syncQServ.AddToSyncQ(new GenericDoc() { DocNo = data.Id, TranType = data.RecordType, IntegrationRef = data.IntegrationRef });
                else
                {
                    if (wasVoided || wasDeleted)
                    {
                        // The deletion memo is "ARRefundCreditCard" for refunds and
                        // "ReceivePayment" for every other record type.
                        string memo = "ReceivePayment";
                        if (data.RecordType == RecordTypeEnum.Refund)
                            memo = "ARRefundCreditCard";
                        syncQServ.AddToSyncQForDeletion(new GenericDoc() { DocNo = data.Id, TranType = data.RecordType, Memo = memo, IntegrationRef = data.IntegrationRef });
                    }
                }
            }

        }

        /// <summary>
        /// Each order link is stamped with the payment's type, exchange rate and ledger. Links
        /// marked CanDelete are deleted if they were saved; all others are saved. Each saved link's
        /// sales order is then reloaded and its payments recalculated.
        /// </summary>
        internal void ProcessOrderLinks(RecordTypeEnum paymentTranType, int paymentId, decimal paymentExchangeRate, int paymentCustomerLedgerId, DBConn dbPassedIn, List<CustomerLedgerOrderLinkSalesDoc> orderLinks)
        {
            DB = dbPassedIn;
            CustomerLedgerOrderLinkSalesDocService srv = new CustomerLedgerOrderLinkSalesDocService(AppSession) { DB = DB };
            foreach (CustomerLedgerOrderLinkSalesDoc orderLink in orderLinks)
            {
                orderLink.PaymentTranType = paymentTranType;
                orderLink.PaymentExchangeRate = paymentExchangeRate;
                orderLink.CustomerLedgerRef = new EntityRef() { Id = paymentCustomerLedgerId };
                if (orderLink.CanDelete)
                {
                    // An unsaved link marked for deletion is simply skipped.
                    if (orderLink.Id != 0)
                        srv.Delete(orderLink.Id);
                }
                else
                {
                    srv.Save(orderLink);
                }
                // Delete takes only the id and cannot clear orderLink.Id. A deleted link that had
                // an id therefore still triggers recalculation, so the order reflects its removal.
                if (orderLink.Id != 0)
                {
                    SalesOrder so = new SalesOrderService(AppSession) { DB = DB }.Load(orderLink.DocNo);
                    SalesDocPayments sdp = new SalesDocPayments(AppSession, so, DB);
                    // A missing PaymentRef is filled with paymentId before the recalculation,
                    // which reads PaymentRef.Id.
                    if (orderLink.PaymentRef == null)
                        orderLink.PaymentRef = new EntityRef() { Id = paymentId };
                    sdp.CalculateAndSaveSDPFromSOPaymentLinks(orderLink.PaymentRef.Id, orderLink.PaymentTranType);
                    sdp.UpdateSalesDocPaidAmountAndStatus(true, true);
                }
            }
        }

        internal void ProcessSalesDocLinks(RecordTypeEnum paymentTranType, int paymentId, decimal paymentExchangeRate, int paymentCustomerLedgerId, DBConn dbPassedIn, List<CustomerLedgerAppliedSalesDoc> salesDocLinks)
        {
            DB = dbPassedIn;
            CustomerLedgerAppliedSalesDocService srv = new CustomerLedgerAppliedSalesDocService(AppSession) { DB = DB };
            foreach (CustomerLedgerAppliedSalesDoc salesDocLink in salesDocLinks)
            {
                salesDocLink.PaymentTranType = paymentTranType;
                // The data service is chosen per link from its TranType and given the same
                // connection, so loads join the caller's work.
                dynamic service = DataServiceHelper.GetService(salesDocLink.TranType, AppSession);
                service.DB = DB;
                salesDocLink.CustomerLedgerRef = new EntityRef() { Id = paymentCustomerLedgerId };
                salesDocLink.PaymentExchangeRate = paymentExchangeRate;
                // An applied amount of zero means the link is removed. A zero link that was never
                // saved is neither saved nor deleted.
                if (salesDocLink.AppliedAmount != 0.0M)
                    srv.Save(salesDocLink);
                else
                {
                    if (salesDocLink.Id != 0)
                        srv.Delete(salesDocLink.Id);
                }
                if (salesDocLink.Id != 0)
                {
                    // The document is loaded by DocRef.Id, falling back to DocNo when DocRef is
                    // null or zero.
                    dynamic sd = service.LoadAll(EntityRefExtensions.IsNullOrZero(salesDocLink.DocRef) ? salesDocLink.DocNo : salesDocLink.DocRef.Id);
                    SalesDocPayments sdp = new SalesDocPayments(AppSession, sd, DB);
                    // Only links that originate from a ShipDoc trigger the recalculation. That
                    // recalculation uses the paymentId argument rather than the link's PaymentRef.
                    if (salesDocLink.OriginatingTranType == RecordTypeEnum.ShipDoc)
                    {
                        if (salesDocLink.PaymentRef == null)
                            salesDocLink.PaymentRef = new EntityRef() { Id = paymentId };
                        sdp.CalculateAndSaveSDToSOPaymentLinks(paymentId, paymentTranType);
                        sdp.UpdateSalesDocPaidAmountAndStatus(true, true);
                    }
                }
            }

        }
    }
}
