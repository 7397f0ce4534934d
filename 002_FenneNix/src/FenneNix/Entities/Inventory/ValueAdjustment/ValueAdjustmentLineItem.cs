/*
 * Represents one line of an inventory value adjustment, mapped onto the VAI columns of
 * tblValAdjItem. The line stores its item, display order, description and Amount. Its OldValue,
 * NewValue and Quantity are not stored; they are summed from the ValueAdjustmentTargets of each
 * entry in Entries. Entries is neither loaded nor saved, so those totals stay zero until a caller
 * fills it. The unit of measure, lot tracking flag and item type are all read through joins on the
 * item.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    public class ValueAdjustmentLineItem : FillLineItem
    {
        public ValueAdjustmentLineItem() : base()
        {
            // Entries starts as an empty list so the summing getters return 0 instead of failing
            // on null.
            this.Entries = new List<FillBinBase>();
        }

        [NCColumn(Name = "VAICntr")]
        public override int Id { get; set; }

        /// <summary>
        /// Holds the owning adjustment's id from VAIValAdjID;
        /// ValueAdjustmentLineItemService.GetDocNo reads the same column by line id.
        /// </summary>
        [NCColumn(Name = "VAIValAdjID")]
        [NCExcludeFromLayout]
        public override int DocNo
        {
            get;
            set;
        }

        /// <summary>
        /// Always reports ValueAdjustment, and the empty setter discards any value assigned during
        /// loading or copying.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCCalculatedField(Formula = "21")]
        public override RecordTypeEnum TranType
        {
            get
            {
                return RecordTypeEnum.ValueAdjustment;
            }
            set
            {
            }
        }

        /// <summary>
        /// The item is joined from ItemInventory on VAIItemID with an inner join.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "VAIItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef ItemRef
        {
            get;
            set;
        }

        [NCColumn(Name = "VAIDisplayOrder")]
        public override short LineNo
        {
            get;
            set;
        }

        /// <summary>
        /// The stored adjustment amount. The range permits negatives, so a line can lower inventory
        /// value. ValueAmount maps to the same VAIAmount column but is read-only and excluded from
        /// save.
        /// </summary>
        [NCColumn(Name = "VAIAmount")]
        [Range(double.MinValue, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// The unit of measure is not stored on the line; it is reached through the item's
        /// NCUnitOfMeasureID and is excluded from save.
        /// </summary>
        [NCJoinedJoinField(ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM, TableName = "tblUnitOfMeasure", SourceProperty = "ItemRef")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef UomRef
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from layout and kept out of load and save for value adjustment lines.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override string ManufacturerPartNo
        {
            get
            {
                return base.ManufacturerPartNo;
            }
            set
            {
                base.ManufacturerPartNo = value;
            }
        }

        /// <summary>
        /// Custom fields for this line live under the same table name the service uses.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            get
            {
                return "tblValAdjItem";
            }

        }


        public override List<CustomFieldData> CustomFields { get; set; }

        [NCColumn(Name = "VAIDescription")]
        [UIHint("TextArea")]
        public override string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Not persisted; callers fill this before reading OldValue, NewValue or Quantity.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<FillBinBase> Entries { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal OldValue
        {
            get
            {
                // Flattens the targets of every entry and sums their OldValue; targets worth 100
                // and 50 give 150.
                return this.Entries.SelectMany(fb => fb.ValueAdjustmentTargets).Sum(b => b.OldValue);
            }
        }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal NewValue
        {
            get
            {
                // Same flattening as OldValue, summing each target's NewValue instead.
                return this.Entries.SelectMany(fb => fb.ValueAdjustmentTargets).Sum(b => b.NewValue);
            }
        }

        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Quantity
        {
            // Quantity is the sum of target quantities, and the empty setter means assigning a
            // value has no effect.
            get { return this.Entries.SelectMany(fb => fb.ValueAdjustmentTargets).Sum(b => b.Quantity); }
            set
            {

            }
        }


        /// <summary>
        /// Taken from the item's HasLotSer through ItemRef.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "HasLotSer", PropertyName = "ItemRef")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override bool TrackLotOrSerial
        {
            get;
            set;
        }
        /// <summary>
        /// Taken from the item's NCItemTypeID through ItemRef.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "NCItemTypeID", PropertyName = "ItemRef")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override ItemTypeEnum ItemType
        {
            get;
            set;
        }



        /// <summary>
        /// A read-only view of VAIAmount that is excluded from save, so only Amount writes that
        /// column.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "VAIAmount")]
        [NCReadOnly]
        public override decimal ValueAmount
        {
            get
            {
                return base.ValueAmount;
            }
            set
            {
                base.ValueAmount = value;
            }
        }
    }
}
