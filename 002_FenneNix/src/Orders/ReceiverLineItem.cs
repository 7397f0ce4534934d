/*
 * Defines a receiving line item stored in tblBillItem under the key BItemID, and a service that
 * counts the item-lot bin rows recorded for a line. ReceiverLineItem binds its properties to
 * BItem-prefixed columns and links each line to its purchase-order line through LinkedInfo. It
 * tracks whether Cost changed after loading through a private previous-value field that
 * CostIsDirty reads and clears. CostExt is computed on each read and never stored.
 * GetLineItemBinCount opens its own DB context and returns a COUNT from a join against tblItemLot.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenneNix.Resources;
using Newtonsoft.Json;
using NLog;
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using Convert = System.Convert;

namespace FenneNix
{
    public class ReceiverLineItem : OrderFillLineItem
    {
        #region Attributes

        /// <summary>
        /// The base class is not called here, unlike the ship-doc line, so this Id is stored in the
        /// auto-property declared on this type.
        /// </summary>
        [NCColumn("BItemID")]
        [NCReadOnly]
        public override int Id { get; set; }

        [NCExcludeFromLayout]
        [NCColumn("BItemBillID")]
        public override int DocNo { get; set; }

        /// <summary>
        /// Holds the transaction type of the parent bill and is bound to BItemBillTranID; it is one
        /// of the keys that GetLineItemBinCount matches in tblItemLot.
        /// </summary>
        [NCExcludeFromLayout]
        [NCColumn("BItemBillTranID")]
        public override RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "BitemItemID",
            PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName",
            ExternalIdCol = "ListID", Type = JoinTypeEnum.Inner,
            RecordType = RecordTypeEnum.Item)]
        public override EntityRef ItemRef
        {
            get { return base.ItemRef; }
            set { base.ItemRef = value; }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BItemSeqNo")]
        [NCReadOnly]
        public override short LineNo { get; set; }

        /// <summary>
        /// The lower bound of 0 rejects negative received quantities; the upper bound is
        /// effectively unlimited.
        /// </summary>
        [UIHint("Quantity")]        
        [NCColumn(Name = "BItemQuantity")]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        [Range(0d, double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Quantity
        {
            get
            {
                return base.Quantity;
            }
            set
            {
                base.Quantity = value;
            }
        }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "BItemUOMID",
            PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
            Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef UomRef { get; set; }

        [NCColumn("BItemConversionRate")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal UomConversionRate { get; set; }

        /// <summary>
        /// Maps the purchase-order line this receipt fills: PO transaction type, PO number, ship
        /// date and PO sequence number.
        /// </summary>
        [NCDocLineItemRef(TranType = "BItemPOTranID", DocNo = "BItemPOID",
            PromiseDate = "BItemShipDate", LineNo = "BItemPOSeqNo")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override LinkedLineItemInfo LinkedInfo { get; set; }

        /// <summary>
        /// Backing field for Cost, which the setter compares against to detect a change.
        /// </summary>
        private decimal _cost; 
        /// <summary>
        /// Null means no change has been seen since loading or since CostIsDirty was last set to
        /// false.
        /// </summary>
        private decimal? _oldCost;

        [UIHint("Cost")]
        [Display(ResourceType = typeof(PropertyNames))]
	    [NCColumn(Name = "BItemCostPer")]
        public decimal Cost
        {
            get
            {
                return _cost;
            }
            set
            {
                // Changes are recorded only after IsLoaded is true, so values assigned while the
                // record loads don't mark it dirty. The field is overwritten on each change: after
                // a load of 5, setting 6 then 7 leaves 6 here, and setting the value back to 5
                // still leaves the line dirty.
                if (IsLoaded && value != _cost)
                {
                    _oldCost = _cost;
                }
                
                _cost = value;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout] 
        internal bool CostIsDirty
        {
            // Excluded from save, load and layout, so the dirty state lives only on this object.
            get
            {
                return _oldCost != null;
            }
            set
            {
                // Assigning false clears the recorded previous cost; assigning true does nothing,
                // so only a change to Cost can make it true.
                if (value == false)
                {
                   _oldCost = null;   
                }
            }
        }

        [UIHint("Amount")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]        
        [NCReportField(Include = true, Formula = "{TA}.BItemCostPer *  {TA}.BItemQuantity")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal CostExt
        {
            get
            {
                return Cost * Quantity;
            }
            // The empty setter lets a binder assign CostExt without any effect.
            protected set
            {
            }
        }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BItemDescription")]
        public override string Description 
        {
            get
            {
                return base.Description;
            }
            set
            {
                base.Description = value;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            get
            {
                // Matches the table name passed to the service constructor, so custom fields are
                // kept with the bill line rows.
                return "tblBillItem"; 
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BItemVendorPartNo")]
	    public string VendorPartNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "BItemClass",
        PrimaryKey = "NCClassID", PrimaryName = "FullName", ExternalIdCol = "ListID",
        Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public override EntityRef ClassRef
        {
            get { return base.ClassRef; }
            set { base.ClassRef = value; }
        }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BItemComment")]
        public override string LineInstructions
        {
            get { return base.LineInstructions; }
            set { base.LineInstructions = value; }
        }

        #region StyleMatrix Fields

        // this is the identity of the record.. and not the actual matrix EntityRef.
        // to simulate is as such, we add the StyleRef as readonly, and the StyleSku to be editable at the order line        
        // this is the opid/row/col of the matrix cell clicked. see IndividualMatrixCellData.cs
        [NCExcludeFromLayout]
        [NCJoinField(TableName = "tblStyleMatrix", ForeignKey = "BItemMatrixID", PrimaryKey = "StyleMatrixID",
            PrimaryName = "StyleMatrixID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.StyleItem)]
        public EntityRef StyleMatrixRef { get; set; }

        /// <summary>
        /// Read-only and excluded from save, so it is filled only by joining tblStyle through the
        /// StyleMatrixRef value.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]        
        //We can still synthesize this property based on the RecordInfo of the TableDefinition from the child record (StyleItem)   
        [NCJoinedJoinField(TableName = "tblStyle", ForeignKey = "StyleID", PrimaryKey = "StyleID", 
            PrimaryName = "StyleName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Style,
            SourceProperty="StyleMatrixRef")]
        public EntityRef StyleRef { get; set; }

        [NCColumn("StyleSKU")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string StyleSku { get; set; }

        #endregion
        #endregion
    }


    public class ReceiverLineItemService : DataServiceAttributes<ReceiverLineItem>
    {
        public ReceiverLineItemService(SessionInfo session) : base(session, "tblBillItem", "BItemID",
            RecordTypeEnum.ReceiverLineItem, true)
        {
        }

        /// <summary>
        /// Counts the tblItemLot rows that belong to one receipt line. A lot matches only when its
        /// item, source document, transaction type, PO number, PO transaction type and PO sequence
        /// all equal the line's values. A line with no lots gives 0.
        /// </summary>
        public int GetLineItemBinCount(int id)
        {
            // A fresh context is fetched on each call, replacing any DB the service held before.
            DB = AppSession.GetDBContext();

            // The using block disposes the connection when the count returns, so DB can't be
            // reused on that connection afterwards.
            using (DB.Connection)
            {
                var strSql = "SELECT COUNT(tblItemLot.ItemLotID) AS Expr1" + 
                             " FROM tblBillItem INNER JOIN" + 
                             " tblItemLot ON tblBillItem.BitemItemID = tblItemLot.ItemLotItemID AND tblBillItem.BItemBillID = tblItemLot.ItemLotSourceID AND " + 
                             " tblBillItem.BItemBillTranID = tblItemLot.ItemLotTxnTypeID AND tblBillItem.BItemPOID = tblItemLot.ItemLotRefNo1 AND " + 
                             " tblBillItem.BItemPOTranID = tblItemLot.ItemLotRefNo2 AND tblBillItem.BItemSeqNo = tblItemLot.ItemLotRefNo3" +
                             $" WHERE tblBillItem.BItemID = {id}";

                return Convert.ToInt32(DB.ExecScalar(strSql));
            }
        }
    }

}
