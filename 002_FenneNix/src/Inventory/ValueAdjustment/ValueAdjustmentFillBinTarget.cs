/*
 * A value adjustment target on top of the inventory ledger base. It stores OldValue and the
 * adjustment Amount, and derives NewValue from them. Assigning NewValue works backwards to set
 * Amount, so NewValue itself is never stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id" , TextProperty = "Id")]
    public class ValueAdjustmentFillBinTarget : InventoryLedgerBase
    {
        [UIHint("Amount")]
        public decimal OldValue { get; set; }

        [UIHint("Amount")]
        [Range(double.MinValue, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Amount { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [Range(double.MinValue, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal NewValue
        {
            get
            {
                // For example, OldValue 100 with Amount -15 gives 85.
                return this.OldValue + this.Amount;
            }
            set
            {
                // Setting NewValue to 120 while OldValue is 100 stores Amount 20; OldValue must
                // already hold its final value, or Amount will be computed from the wrong base.
                this.Amount = value - this.OldValue;
            }
        }

        public int SourceUseId { get; set; }

        /// <summary>
        /// Makes LotOrSerialNo required for validation while keeping it out of load and save.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public override string LotOrSerialNo
        {
            get
            {
                return base.LotOrSerialNo;
            }
            set
            {
                base.LotOrSerialNo = value;
            }
        }
    }
}
