/*
 * Models fill records for line items and for the bin and lot allocations behind them.
 * OrderFillLineItem keeps a linked order line's filled total and cleared flag in step whenever its
 * quantity is set. FillBinBase holds the shared allocation fields, and FillBin maps them to
 * item-lot columns and joined tables through attributes. FillBin's quantity comes from its lot or
 * serial entries when there are any, and adjustments may go below zero. Attributes mark which
 * properties are saved, loaded, laid out, or computed by a formula.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Data;
    using System.Data.SqlTypes;
    using System.Data.SqlClient;

    using System.ComponentModel.DataAnnotations;

    public partial class FillLineItem : LineItem
    {
    }

    public class OrderFillLineItem : FillLineItem
    {
        public OrderFillLineItem()
        {
            // Created up front because SetQuantityFilled reads LinkedInfo on every Quantity set.
            this.LinkedInfo = new LinkedLineItemInfo();
        }

        public virtual LinkedLineItemInfo LinkedInfo { get; set; }

        public override Decimal Quantity
        {
            get { return base.Quantity; }

            set
            {
                // Must run before base.Quantity changes, because SetQuantityFilled subtracts the
                // old quantity it reads through this.Quantity; swapping the two lines would make
                // the adjustment zero.
                this.SetQuantityFilled(value);
                
                base.Quantity = value;

                
            }

        }


        public virtual EntityRef ClassRef { get; set; }

        public virtual String LineInstructions { get; set; }

        internal void SetQuantityFilled(Decimal value)
        {
            // Only a nonzero DocNo in the linked info updates the totals; otherwise they are left
            // alone.
            if (this.LinkedInfo.DocNo != 0)
            {
                // Replaces the old contribution with the new one, e.g. filled 10, old quantity 4,
                // new value 6 gives 10 - 4 + 6 = 12.
                this.LinkedInfo.QuantityFilled = this.LinkedInfo.QuantityFilled - this.Quantity + value;

                // A manually cleared line keeps its flag. Otherwise, with 12 ordered, filling 12
                // sets cleared and dropping back to 11 unsets it.
                if (!this.LinkedInfo.IsManuallyCleared)
                {
                    this.LinkedInfo.IsCleared = this.LinkedInfo.QuantityFilled >= this.LinkedInfo.QuantityOrdered;
                }
            }
        }
    }


    public class FillBinBase
    {
        public FillBinBase()
        {
            this.ItemRef = new EntityRef();
            // Starts at one; the persisted value is computed by the database formula on the
            // property below.
            this.UomConversionRate = Decimal.One;
        }
        
        public virtual Int32 Id { get; set; }

        public virtual RecordTypeEnum TranType { get; set; }

        public virtual Int32 DocNo { get; set; }

        public virtual EntityRef ItemRef { get; set; }

        public virtual Int32 Ref1 { get; set; }
        public virtual Int32 Ref2 { get; set; }
        public virtual Int32 Ref3 { get; set; }

        public virtual EntityRef BinRef { get; set; }

        public virtual Decimal Quantity { get; set; }

        public virtual DateTime Date { get; set; }

         [NCExcludeFromSave]
         [NCExcludeFromLoad]
        public virtual EntityRef LocationRef { get; set; }


        /// <summary>
        /// Kept only in memory: excluded from save, load and layout.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual bool IsDirty { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCReportField(Include = false)]
        [NCExcludeFromLayout]
        public virtual bool IsFrom { get; set; }

        /// <summary>
        /// Computed by a database function from the six item-lot key columns and never written
        /// back.
        /// </summary>
        [NCCalculatedField(Formula = "dbo.fn_GetLineConversionForFillBin_ELVODEX(ItemLotTxnTypeID,ItemLotSourceID,ItemLotItemID,ItemLotRefNo1,ItemLotRefNo2,ItemLotRefNo3)")]
        [NCExcludeFromSave]

        public virtual Decimal UomConversionRate { get; set; }
         

        public virtual RecordTypeEnum RecordType { get; set; }
 



        [NCReportField(Include = false)]
        public virtual Decimal ValueAmount { get; set; }
         

        /// <summary>
        /// Not set by either constructor, so it is null until assigned.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public virtual List<ValueAdjustmentFillBinTarget> ValueAdjustmentTargets { get; set; }

    }


    public class FillBin : FillBinBase, IAORecord
    {
        private Decimal _quantity;

          public FillBin()
        {
            this.ItemRef = new EntityRef();
            // Starts empty, so Quantity returns the stored value until lot or serial entries are
            // added.
            this.LotOrSerials = new List<FillLotOrSerial>();
            this.RecordType = RecordTypeEnum.FillBin;
        }

        [NCColumn("ItemLotID")]
        public override Int32 Id { get; set; }

        [NCColumn("ItemLotTxnTypeID")]
        public override RecordTypeEnum TranType { get; set; }

        [NCColumn("ItemLotSourceID")]

        public override Int32 DocNo { get; set; }


        /// <summary>
        /// Inner join from ItemLotItemID to the item table, showing its full name and sales
        /// description.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemLotItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item, PrimaryDesc = "SalesDesc")]
        public override EntityRef ItemRef { get; set; }




        [NCColumn("ItemLotRefNo1")]
        public override Int32 Ref1 { get; set; }

        [NCColumn("ItemLotRefNo2")]
        public override Int32 Ref2 { get; set; }

        [NCColumn("ItemLotRefNo3")]
        public override Int32 Ref3 { get; set; }

        /// <summary>
        /// Required, and resolved by an inner join from ItemLotBinID to the bin table's name.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblBin", ForeignKey = "ItemLotBinID", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Bin)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public override EntityRef BinRef { get; set; }


        [NCColumn("ItemLotQty")]
        [UIHint("Quantity")]
        [CustomRange(Maximum = 2147483647, PropertyName = "MinQuantity")]
        public override Decimal Quantity {
            get
            {
                // With lot or serial entries present, the set value is ignored and their
                // quantities are summed, e.g. entries of 2 and 3.5 give 5.5.
                if (this.LotOrSerials == null || this.LotOrSerials.Count == 0) 
                {
                    return this._quantity;
                }
                   
                return this.LotOrSerials.Select(q => q.Quantity).Sum();

            }
            set { this._quantity = value; }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public Decimal MinQuantity
        {
            get
            {
                switch (this.TranType)
                { 
                    // Adjustments may reduce stock, so no lower limit applies; every other
                    // transaction type must be zero or more.
                    case RecordTypeEnum.AdjustmentLineItem:
                    case RecordTypeEnum.Adjustment:
                        return Decimal.MinValue;

                    default:
                        return 0m;
                }
            }
        }
        
        [NCColumn("ItemLotCreateDate")]

        
        public override DateTime Date { get => base.Date; set => base.Date = value; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<FillLotOrSerial> LotOrSerials { get; set; }


        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override EntityRef LocationRef { get; set; }

        /// <summary>
        /// Computed from a fixed formula and not saved; the constructor also sets it to FillBin in
        /// memory.
        /// </summary>
        [NCCalculatedField(Formula = "1120")]
        [NCExcludeFromSave]
        public override RecordTypeEnum RecordType { get => base.RecordType; set => base.RecordType = value; }
    }
}
