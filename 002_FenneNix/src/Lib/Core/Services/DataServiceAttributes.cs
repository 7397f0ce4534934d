
/*
 * Converts a loaded object in place for display, choosing the conversion by its runtime type:
 * documents, bill-of-materials components, customer ledger entries, payments and fill records each
 * get their own branch, and any other type is left unchanged. The whole step is skipped when
 * IgnoreDataConversion is set.
 */
namespace FenneNix
{
    public partial class DataServiceAttributes<T>
        where T : new()
    {

        internal virtual void ApplyDataConversion(object data)
        {
            if (IgnoreDataConversion)
            {
                return;
            }

            // The IDoc check comes first, so an object that is both a document and one of the
            // later types only takes the document branch.
            if (data is IDoc)
            {
                var doc = (IDoc)data;
                ConversionsHelper.PrepareDocForDisplay(doc);

                if (data is SalesDoc)
                {
                    var salesDoc = (SalesDoc)data;
                    // A sales document with no term reference gets the AccountsRec term type; one
                    // with a reference keeps its own.
                    if (salesDoc.TermRef == null)
                    {
                        salesDoc.TermType = TermPayTypeEnum.AccountsRec;
                    }
                }
            }
            else
            {
                if (data is BOMComponent)
                {
                    var bomItem = (BOMComponent)data;
                    // Quantity and cost are both overwritten with values converted using the
                    // component's own unit-of-measure rate.
                    bomItem.QuantityPer = ConversionsHelper.GetDisplayQty(bomItem.UomConversionRate, bomItem.QuantityPer);
                    bomItem.StdCost = ConversionsHelper.GetDisplayAmount(bomItem.UomConversionRate, bomItem.StdCost, 1);
                }
                else
                {
                    if (data is CustomerLedgerOrderLinkPayment ||
                        data is CustomerLedgerAppliedRefundPayment ||
                        data is CustomerLedgerAppliedPayment ||
                        data is CustomerLedgerOrderLinkSalesDoc ||
                        data is CustomerLedgerAppliedSalesDoc)
                    {
                        // The call is bound at run time, so each of these ledger types must expose
                        // a parameterless SetForDisplay.
                        dynamic pmt = data;
                        pmt.SetForDisplay();
                    }
                    else if (data is PaymentBase)
                    {
                        var pmt = (PaymentBase)data;
                        // Amount is replaced by its display value, computed from the payment's
                        // exchange rate.
                        pmt.Amount = ConversionsHelper.GetDisplayFX(pmt.Amount, pmt.ExchangeRate);
                    }
                    else if (data is FillBin ||
                             data is FillLotOrSerial ||
                             data is DocFillLotOrSerial ||
                             data is DocFillLotOrSerialCustom)
                    {
                        // Through dynamic, the four fill types share one branch; each needs
                        // Quantity, UomConversionRate, Ref1 and IsFrom members.
                        dynamic fillLotOrSerial = data;
                        fillLotOrSerial.Quantity = ConversionsHelper.GetDisplayQty(fillLotOrSerial.UomConversionRate, fillLotOrSerial.Quantity);

                        // IsFrom is set only when Ref1 is exactly -1; otherwise it keeps its
                        // current value.
                        if (fillLotOrSerial.Ref1 == -1)
                        {
                            fillLotOrSerial.IsFrom = true;
                        }
                    }
                }
            }
        }
    }
}
