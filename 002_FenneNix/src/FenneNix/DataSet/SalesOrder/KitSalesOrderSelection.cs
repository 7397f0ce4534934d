/*
 * A component chosen inside a kit line. It is joined to its KitComponent record. It also tells how
 * many units of the component go into each kit.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace FenneNix
{
    public class KitSalesOrderSelection : SalesOrderLineItem
    {
        /// <summary>
        /// The join uses the default alias KitComponent_KitComponentID, and because it is an inner
        /// join, a selection without a matching component row is left out of the results.
        /// </summary>
        [NCJoinField(TableName = "KitComponent", ForeignKey = "KitComponentID", PrimaryKey = "KitComponentID", PrimaryName = "ComponentName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.KitComponent)]        
        public EntityRef KitComponentRef { get; set; }
		[NCColumn("KitSelectionID")]
		public int KitSelectionId { get; set; }
        [NCExcludeFromLayout, NCExcludeFromSave]
        public decimal KitQuantity { get; set; }

        /// <summary>
        /// A one-time component counts as 1 whatever its quantity. Otherwise the value is the
        /// component quantity divided by the kit quantity, for example 12 units over 4 kits gives
        /// 3. A KitQuantity of zero gives 0.
        /// </summary>
        [NCExcludeFromSave]
        [UIHint("Quantity")]
        public decimal QuantityPer
        {
            get
            {
                if (IsOneTime)
                    return 1;
                if (KitQuantity == 0)
                    return 0;
                return Quantity / KitQuantity;
            }
        }
        [NCExcludeFromLayout, NCColumn("KitGroupID")]
        public int KitGroupId { get; set; }
        [NCExcludeFromLayout, NCColumn("KitItemID")]
        public int KitItemId { get; set; }
        [NCExcludeFromLayout, NCExcludeFromSave]
        public bool IsOneTime { get; set; }
    }
}
