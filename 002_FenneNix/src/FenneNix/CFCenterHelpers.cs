/*
 * Converts the amount fields on customer ledger application records between saved and displayed
 * currency values, and computes exchange gain or loss. GetSaveAmounts converts with
 * ConversionsHelper.GetSaveFX and then derives gain or loss from the converted amount.
 * GetDisplayAmounts converts back with GetDisplayFX. Records are matched by runtime type, and any
 * other type is left unchanged.
 */
using Newtonsoft.Json;
using System;

namespace FenneNix
{
    internal class CFHelper
    {
        #region calc amounts
        internal static decimal CalculateExchangeGainLoss(RecordTypeEnum payCreditType, decimal appliedAmount, decimal fromExchangeRate, decimal toExchangeRate)
        {
            decimal ret = 0;
            // Equal rates give zero. For example, an applied amount of 100 with rates 1.2 and 1.0
            // gives 100 * 0.2 / 1.0 = 20.
            if (fromExchangeRate != toExchangeRate)
            {
                // A zero target rate is replaced by 1 so the division below cannot divide by zero.
                if (toExchangeRate == 0)
                    toExchangeRate = 1;

                ret = appliedAmount * (fromExchangeRate - toExchangeRate) / toExchangeRate;
            }
            return ret;
        }

        internal static void GetSaveAmounts<T>(T data)
        {
            if (data is CustomerLedgerApplied || data is CustomerLedgerOrderLink)
            {
                // Members are resolved at runtime, so a missing property fails only when this
                // branch runs.
                dynamic d = data;
                // The input sign is dropped by Math.Abs. The result is negative unless the payment
                // is a refund.
                d.AppliedAmount = ((d.PaymentTranType != RecordTypeEnum.Refund) ? -1 : 1) * ConversionsHelper.GetSaveFX(Math.Abs(d.AppliedAmount), d.SalesDocExchangeRate);
                // This must follow the conversion above, because gain or loss is computed from the
                // already converted, signed amount.
                d.ExchangeGainOrLoss = CFHelper.CalculateExchangeGainLoss(d.PaymentTranType, d.AppliedAmount, d.PaymentExchangeRate, d.SalesDocExchangeRate);
            }
            else if (data is CustomerLedgerAppliedRefundPayment)
            {
                CustomerLedgerAppliedRefundPayment d = (CustomerLedgerAppliedRefundPayment)((object)data);
                d.AppliedAmount = ConversionsHelper.GetSaveFX(Math.Abs(d.AppliedAmount), d.PaymentExchangeRate);
                // Gain or loss is computed between the refund and payment rates, then converted
                // again with the payment rate.
                d.ExchangeGainOrLoss = ConversionsHelper.GetSaveFX(CFHelper.CalculateExchangeGainLoss(d.PaymentTranType, d.AppliedAmount, d.RefundExchangeRate, d.PaymentExchangeRate), d.PaymentExchangeRate);
            }
        }

        internal static void GetDisplayAmounts<T>(T data, bool aftersave)
        {
            if (data is CustomerLedgerApplied || data is CustomerLedgerOrderLink)
            {
                dynamic d = data;
                d.AppliedAmount = ((d.PaymentTranType != RecordTypeEnum.Refund) ? -1 : 1) * ConversionsHelper.GetDisplayFX(Math.Abs(d.AppliedAmount), d.SalesDocExchangeRate);
                d.ExchangeGainOrLoss = ConversionsHelper.GetDisplayFX(d.ExchangeGainOrLoss, d.SalesDocExchangeRate);
                // After a save only the applied and gain-or-loss fields are reconverted, and the
                // amounts and totals are left as they are.
                if (!aftersave)
                {

                    // The payment Amount sign is the opposite of the AppliedAmount sign.
                    if (data is CustomerLedgerAppliedPayment || data is CustomerLedgerOrderLinkPayment)
                        d.Amount = ((d.PaymentTranType != RecordTypeEnum.Refund) ? 1 : -1) * ConversionsHelper.GetDisplayFX(Math.Abs(d.Amount), d.PaymentExchangeRate);
                    else if (data is CustomerLedgerAppliedSalesDoc || data is CustomerLedgerOrderLinkSalesDoc)
                    {
                        d.TotalAmount = Math.Abs(ConversionsHelper.GetDisplayFX(d.TotalAmount, d.SalesDocExchangeRate));

                        d.PaidOrRefundAmount = Math.Abs(ConversionsHelper.GetDisplayFX(d.PaidOrRefundAmount, d.SalesDocExchangeRate));
                        d.RefundAmount = ConversionsHelper.GetDisplayFX(d.RefundAmount, d.SalesDocExchangeRate);
                    }
                }
            }
            else if (data is CustomerLedgerAppliedRefundPayment)
            {
                CustomerLedgerAppliedRefundPayment d = (CustomerLedgerAppliedRefundPayment)((object)data);
                d.AppliedAmount = Math.Abs(d.AppliedAmount);
                d.AppliedAmount = ConversionsHelper.GetDisplayFX(d.AppliedAmount, d.PaymentExchangeRate);
                d.ExchangeGainOrLoss = ConversionsHelper.GetDisplayFX(d.ExchangeGainOrLoss, d.PaymentExchangeRate);
                if (!aftersave)
                    d.Amount = Math.Abs(ConversionsHelper.GetDisplayFX(d.Amount, d.RefundExchangeRate)) * -1;
            }
        }
        #endregion
    }
}
