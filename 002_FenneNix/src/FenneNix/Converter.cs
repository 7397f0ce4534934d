/*
 * Converts the money fields of a loaded document into display currency using the document's own
 * exchange rate, and changes the document in place. The constructor reads decimal-place settings
 * from company preferences through a CompanyPrefService. PrepareDocForDisplay and RoundAmount then
 * round with the stored amount precision.
 */
using System;

namespace FenneNix
{
    public class Converter
    {
        private SessionInfo _session;
        /// <summary>
        /// Quantity, cost and price precision start at 2. The constructor replaces them with the
        /// QtyDecimal, CostDecimal and PriceDecimal preferences, each of which falls back to 2.
        /// </summary>
        private int _qtyDec = 2;
        private int _costDec = 2;
        private int _priceDec = 2;
        /// <summary>
        /// Amount precision is not read from preferences, so sales amounts and RoundAmount always
        /// use 2 places.
        /// </summary>
        private int _amountDec = 2;

        public Converter(SessionInfo session)
        {
            _session = session;
            CompanyPrefService prefService = new CompanyPrefService(_session);
            _qtyDec = prefService.GetPrefValue("QtyDecimal", typeof(int), 2);
            _costDec = prefService.GetPrefValue("CostDecimal", typeof(int), 2);
            _priceDec = prefService.GetPrefValue("PriceDecimal", typeof(int), 2);
        }

        /// <summary>
        /// Works in place, so each call converts the current field values again. Sales documents
        /// have every converted amount rounded to the amount precision. Purchase documents are
        /// converted without rounding, and only when their rate is not 1. Any other IDoc is left
        /// unchanged.
        /// </summary>
        public void PrepareDocForDisplay(IDoc doc) {
            if (doc is SalesDoc) {
                SalesDoc salesDoc = (SalesDoc)doc;

                Decimal origTotal = salesDoc.TotalAmount;

                // Math.Round uses banker's rounding by default, so with 2 places a converted 2.345
                // becomes 2.34 and 2.355 becomes 2.36.
                salesDoc.DiscountAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.DiscountAmount, salesDoc.ExchangeRate), _amountDec);
                salesDoc.ShipAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.ShipAmount, salesDoc.ExchangeRate), _amountDec);

                salesDoc.FedSalesTaxInfo.TaxableAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.FedSalesTaxInfo.TaxableAmount, salesDoc.ExchangeRate), _amountDec);
                salesDoc.FedSalesTaxInfo.TaxAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.FedSalesTaxInfo.TaxAmount, salesDoc.ExchangeRate), _amountDec);

                salesDoc.StateSalesTaxInfo.TaxableAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.StateSalesTaxInfo.TaxableAmount, salesDoc.ExchangeRate), _amountDec);
                salesDoc.StateSalesTaxInfo.TaxAmount = Math.Round(ConversionsHelper.GetDisplayFX(salesDoc.StateSalesTaxInfo.TaxAmount, salesDoc.ExchangeRate), _amountDec);

                salesDoc.TotalAmount = Math.Round(ConversionsHelper.GetDisplayFX(origTotal, salesDoc.ExchangeRate), _amountDec);

                // Paid amount is handled only for sales orders, after the shared sales fields have
                // been converted.
                if (doc is SalesOrder) {
                    SalesOrder so = (SalesOrder)doc;
                    so.PaidAmount = Math.Round(ConversionsHelper.GetDisplayFX(so.PaidAmount, salesDoc.ExchangeRate), _amountDec);
                }
            }
            else if (doc is PurchaseDoc) {
                // Receivers convert their four charge amounts before the total. When the rate is
                // 1, this block is skipped.
                if (doc is ReceiverBase) {
                    ReceiverBase receiver = (ReceiverBase)doc;
                    if (receiver.ExchangeRate != 1) {
                        receiver.ChargesShippingAmount = ConversionsHelper.GetDisplayFX(receiver.ChargesShippingAmount, receiver.ExchangeRate);
                        receiver.ChargesDutyAmount = ConversionsHelper.GetDisplayFX(receiver.ChargesDutyAmount, receiver.ExchangeRate);
                        receiver.ChargesInsuranceAmount = ConversionsHelper.GetDisplayFX(receiver.ChargesInsuranceAmount, receiver.ExchangeRate);
                        receiver.ChargesOtherAmount = ConversionsHelper.GetDisplayFX(receiver.ChargesOtherAmount, receiver.ExchangeRate);
                    }
                }

                // Every purchase document, whether or not it is a receiver, reaches this total
                // conversion.
                PurchaseDoc po = (PurchaseDoc)doc;
                if (po.ExchangeRate != 1) {
                    po.TotalAmount = ConversionsHelper.GetDisplayFX(po.TotalAmount, po.ExchangeRate);
                }
            }
        }

        /// <summary>
        /// Rounds with the same precision and midpoint rule used for sales amounts.
        /// </summary>
        public Decimal RoundAmount(Decimal value) {
            return Math.Round(value, _amountDec);
        }
    }
}
