/*
 * Inventory status summed per item. It extends the shared inventory base with on-order and
 * required quantities and two derived figures. Each derived figure is computed twice: in C# for a
 * loaded object, and as an SQL formula for reports. The two versions must give the same result.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class InventoryStatusByItem : InventoryBase, IInventoryStatusExtension
    {
        /// <summary>
        /// Maps the inherited Id to the ItemId column, so each row is keyed by its item.
        /// </summary>
        [NCColumn("ItemId")]
        public override long Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal OnOrder { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Required { get; set; }


        [UIHint("Quantity")]
        [NCReportField(Include = true, Formula = " {TA}.Available - {TA}.Required ")]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal AvailableNetRequired
        {
            get
            {
                return this.Available - this.Required;
            }
        }
        
        /// <summary>
        /// Shortage is Available + OnOrder - Required. For example, Available 5, OnOrder 2 and
        /// Required 10 give -3, so Deficiency is 3. Any result of zero or more gives 0.
        /// </summary>
        [NCReportField(Include =true, Formula = "case when {TA}.Available - {TA}.Required + {TA}.OnOrder < 0 then  ABS({TA}.Available - {TA}.Required + {TA}.OnOrder) ELSE 0 END  ")]
        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Deficiency
        {
            get
            {
                decimal shortage = this.Available + this.OnOrder - this.Required;
                if (shortage < 0)
                {
                    return Math.Abs(shortage);
                }
                return 0;
            }
        }


    }
}
