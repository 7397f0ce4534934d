/*
 * Defines two contracts. The base holds applied and refund amounts against a customer ledger
 * reference. ICustomerLedgerApplied adds an id, payment, amount and date, plus read-only Unapplied
 * and CanDelete that implementers compute.
 */
using System;

namespace FenneNix
{
    public interface ICustomerLedgerAppliedRefundAmount
    {
        Decimal AppliedAmount { get; set; }
        Decimal RefundAmount { get; set; }
        EntityRef CustomerLedgerRef { get; set; }
    }

    public interface ICustomerLedgerApplied : ICustomerLedgerAppliedRefundAmount
    {
        int Id { get; set; }
        EntityRef PaymentRef { get; set; }
        Decimal Amount { get; set; }
        DateTime Date { get; set; }
        Decimal Unapplied { get; }
        Boolean CanDelete { get; }
    }
}
