/*
 * Extends an applied customer-ledger payment with a separately validated amount applied to a
 * document, and derives the unapplied remainder from Amount and AppliedAmount. SetForDisplay
 * converts the stored amounts with the payment's exchange rate.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomerLedgerExistingPayment : CustomerLedgerAppliedPayment
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public override decimal AppliedAmount
        {
            get => base.AppliedAmount;
            set => base.AppliedAmount = value;
        }

        /// <summary>
        /// Computed on each read, so after SetForDisplay it uses the converted values.
        /// </summary>
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]

        public override decimal Unapplied => Amount - AppliedAmount;

        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0, 100000000, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        public decimal AppliedToDoc { get; set; }

        /// <summary>
        /// Converts Amount, AppliedAmount and ExchangeGainOrLoss in place with PaymentExchangeRate;
        /// aftersave is ignored and AppliedToDoc is left as is.
        /// </summary>
        public override void SetForDisplay(bool aftersave = false)
        {
            Amount = ConversionsHelper.GetDisplayFX(Amount, PaymentExchangeRate);
            AppliedAmount = ConversionsHelper.GetDisplayFX(AppliedAmount, PaymentExchangeRate);
            ExchangeGainOrLoss = ConversionsHelper.GetDisplayFX(ExchangeGainOrLoss, PaymentExchangeRate);
        }

    }
}
