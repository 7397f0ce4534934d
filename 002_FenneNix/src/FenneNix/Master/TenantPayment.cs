/*
 * Defines a tenant payment, with card or check details and transaction ids, and the rows that
 * apply parts of it to invoices. AppliedToInvoices is neither loaded nor saved with the payment;
 * TenantPaymentService fills and writes it separately.
 */
using System;
using System.Collections.Generic;



namespace FenneNix.Master
{
    public class TenantPayment : IAORecord
    {

        public TenantPayment()
        {
            // Starts the list empty, so services can add to it and iterate it without a null
            // check.
            this.AppliedToInvoices = new List<TenantPaymentApplied>();
        }
        public int Id { get; set; }
        public int TenantId { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }

        public string CardName { get; set; }
        public string CardXXXX { get; set; }
        public string CardAddress { get; set; }
        public string CardZip { get; set; }
        public short? CardExpMonth { get; set; }
        public short? CardExpYear { get; set; }

        public string CheckNo { get; set; }

        public string Email { get; set; }

        public string AccountingTxnId { get; set; }
        public string GatewayTxnId { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<TenantPaymentApplied> AppliedToInvoices { get; set; }
    }

    public class TenantPaymentApplied : IAORecord
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int PaymentId { get; set; }

        /// <summary>
        /// The part of the payment credited to InvoiceId.
        /// </summary>
        public decimal Applied { get; set; }

        public TenantPaymentApplied()
        {

        }
    }
}
