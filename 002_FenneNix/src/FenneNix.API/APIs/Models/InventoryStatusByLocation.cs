/*
 * Inventory status per item and location. The location is resolved by an inner join on
 * tblLocations, so rows without a matching location drop out of results. It adds on-order and
 * required quantities and two derived figures, each kept in both C# and report SQL form; the two
 * forms must agree.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class InventoryStatusByLocation : InventoryBase, IInventoryStatusExtension
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal OnOrder { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Required { get; set; }


        /// <summary>
        /// Available 8 with Required 3 gives 5. The report formula computes the same difference in
        /// SQL.
        /// </summary>
        [NCReportField(Include = true, Formula = " {TA}.Available - {TA}.Required ")]
        [UIHint("Quantity")]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal AvailableNetRequired
        {
            get
            {
                return this.Available - this.Required;
            }
        }

        [NCReportField(Include = true, Formula = "case when {TA}.Available - {TA}.Required + {TA}.OnOrder < 0 then  ABS({TA}.Available - {TA}.Required + {TA}.OnOrder) ELSE 0 END  ")]
        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Deficiency
        {
            get
            {
                // Available 2 + OnOrder 1 - Required 6 is -3, so 3 is returned. A shortage of 0 or
                // more returns 0.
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
