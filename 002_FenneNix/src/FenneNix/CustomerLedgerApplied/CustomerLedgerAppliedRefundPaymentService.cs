/*
 * Loads refund links from the CustomerLedgerApplied table and uses them to set RefundAmount on a
 * list of applied links. The string overload lists the refund rows whose CustomerLedgerToRef.Id is
 * in a comma-separated id set, then passes them to the list overload. The list overload does the
 * per-link totals. Save follows the same SetForSave, base.Save, SetForDisplay(true) order as the
 * other services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace FenneNix
{
    public class CustomerLedgerAppliedRefundPaymentService : DataServiceAttributes<CustomerLedgerAppliedRefundPayment>
    {
        public CustomerLedgerAppliedRefundPaymentService(SessionInfo session)
            : base(session, "CustomerLedgerApplied", "ID", RecordTypeEnum.CustomerLedgerAppliedRefundPayment, true) { }

        public override CustomerLedgerAppliedRefundPayment Save(CustomerLedgerAppliedRefundPayment data)
        {
            data.SetForSave();
            data = base.Save(data);
            data.SetForDisplay(true);
            return data;
        }

        internal List<CustomerLedgerAppliedRefundPayment> GetAndPopulatedRefundAmounts(string clIds,
            List<ICustomerLedgerAppliedRefundAmount> links)
        {
            // A null or empty id list returns an empty list at once, and the links keep their
            // current RefundAmount.
            if (string.IsNullOrEmpty(clIds)) return new List<CustomerLedgerAppliedRefundPayment>();

            var filters = new List<FilterField>();
            filters.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "CustomerLedgerToRef.Id",
                FilterValueArray = clIds,
                Operator = FilterOpEnum.ncIn,
                FieldType = DataTypeEnum.ncInt
            });
            // Runs the base List with one hidden ncIn filter on CustomerLedgerToRef.Id.
            var refundLinks = List(filters);
            GetAndPopulatedRefundAmounts(refundLinks, links);
            return refundLinks;
        }

        internal void GetAndPopulatedRefundAmounts(List<CustomerLedgerAppliedRefundPayment> refundLinks,
            List<ICustomerLedgerAppliedRefundAmount> links)
        {
            foreach (var cl in links)
            {
                // Sums AppliedAmount over the refund rows pointing at this link's ledger row, then
                // takes the absolute value of the sum, so opposite signs cancel: 30 and -40 give
                // 10. With no matching rows, the total is 0.
                var totalCreditRefund = Math.Abs(refundLinks.Where(r => r.CustomerLedgerToRef.Id ==
                                                                    cl.CustomerLedgerRef.Id).Sum(z => z.AppliedAmount));

                var clAmount = Math.Abs(cl.AppliedAmount);

                // Caps the refund at the link's own absolute applied amount. For example, refunds
                // totalling 70 against AppliedAmount -50 give RefundAmount 50, while a total of 30
                // gives 30.
                if (totalCreditRefund > clAmount)
                {
                    cl.RefundAmount = clAmount;
                }
                else
                {
                    cl.RefundAmount = totalCreditRefund;
                }
            }
        }
    }
}
