/*
 * One open order line for an item. It holds the document number and type, promise date, item,
 * location, amount, quantity, related party and status. Cost is derived per unit and is neither
 * loaded nor saved. The item is resolved by an inner join on ItemInventory, so lines without a
 * matching item are left out.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class OnOrderDetail : IAORecordBig
    {
        public long Id { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int DocNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        public DateTime PromiseDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }


        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public Decimal Amount { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]  
        public Decimal Quantity { get; set; }


        /// <summary>
        /// Cost is Amount / Quantity; for example, 120 over 4 gives 30. When Quantity is 0, the
        /// whole Amount is returned instead of dividing by zero, so the value is then a total
        /// rather than a unit cost.
        /// </summary>
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public Decimal Cost
        {
            get
            {
                if(this.Quantity == 0)
                {
                    return this.Amount;
                }
                return this.Amount / this.Quantity;
            }
        }



        /// <summary>
        /// RelatedToTypeId also serves as the source key of the paired join on RelatedToEntityRef
        /// below.
        /// </summary>
        [NCColumn(Name = "RelatedToTypeId", SetEnumToNullIfZero = false, ConditionalName = "TranTypeID")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum RelatedToEntityType { get; set; }

        /// <summary>
        /// The paired join matches RelatedToId to NameID and RelatedToTypeId to TranTypeID in
        /// qryNames, so the id and the type are used together.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCParedJoinField(TableName = "qryNames", ForeignKey = "RelatedToId", PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerOrVendor, SourceForeignKey = "RelatedToTypeId", SourcePrimaryKey = "TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public EntityRef RelatedToEntityRef { get; set; }

        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef StatusRef { get; set; }
    }
}
