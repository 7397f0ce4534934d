/*
 * Defines the record models for batch-ship fulfillment: sales order lines to fill, the fill rows
 * that allocate quantity to a lot or serial number and a bin, a batch result row, and one type
 * that implements both the line and fill interfaces. Attributes map properties to columns, joins
 * and calculated SQL, and mark properties to skip on load, save, layout or import. A
 * FulfillmentSOLine keeps its fill rows in FillLines. Once IsLoaded is set, its QuantityAllocated
 * is summed from those rows instead of the stored value.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FenneNix
{
    public class FulfillmentSOLine : IFulfillmentSOLine, IAORecord
    {
        /// <summary>
        /// FillLines starts as an empty list, so a loaded line with no fill rows reports zero
        /// allocated.
        /// </summary>
        public FulfillmentSOLine()
        {
            FillLines = new List<FulfillmentFillSOLine>();
        }

        public int Id { get; set; }

        [NCExcludeFromLayout]
        public int BatchShipSalesOrdersId { get; set; }

        /// <summary>
        /// The inner join on ItemInventory resolves ItemId to the item's FullName, and the
        /// Description and TrackLotOrSerial extensions read their values through this join.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory",
                 ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName",
                 Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblUnitOfMeasure",
                     ForeignKey = "UomId", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
                     Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        public EntityRef UomRef { get; set; }

        /// <summary>
        /// The text comes from the joined item's SalesDesc field and is never written back.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
        [NCExcludeFromSave]
        public string Description { get; set; }

        /// <summary>
        /// This comes from the joined item's HasLotSer field, so it reflects the item, not this
        /// line.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(FieldName = "HasLotSer", PropertyName = "ItemRef")]
        [NCExcludeFromSave]        
        public virtual bool TrackLotOrSerial { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOLineNo")]
        public short LineNo { get; set; }

        /// <summary>
        /// Stored in the QuantityOpen column.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("QuantityOpen")]
        [UIHint("Quantity")]
        public decimal QuantityUnfilled { get; set; }

        /// <summary>
        /// When read from storage, the SQL sums the Quantity of every fill row pointing at this
        /// line. The getter then uses the in-memory fills once IsLoaded is true. For example, with
        /// fills of 2 and 3 it returns 5, even if the stored sum was 4.
        /// </summary>
        [NCCalculatedField("(select sum ([BacthShipFillSOLine].[Quantity]) from [BacthShipFillSOLine] where [BacthShipSOLineId]=BatchShipSOLines.Id)")]
        [NCExcludeFromSave]
        [UIHint("Quantity")]
        public decimal QuantityAllocated
        {
            get
            {
                if (IsLoaded)
                {
                    return FillLines.Sum(a => a.QuantityAllocated);
                }
                return _quantityAllocated;
            }
            // The setter always writes the backing field, so a value assigned while IsLoaded is
            // true is hidden until IsLoaded becomes false.
            set
            {
                _quantityAllocated = value;
            }
        }
        private decimal _quantityAllocated;

        /// <summary>
        /// Never loaded, saved or shown; code must set it to switch QuantityAllocated over to
        /// summing FillLines.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The rate is not imported and is marked read-only.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        [NCReadOnly]
        public decimal UomConversionRate { get; set; }


        /// <summary>
        /// Neither loaded nor saved through the mapping, so the fill rows must be filled and
        /// persisted separately.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public List<FulfillmentFillSOLine> FillLines { get; set; }

    }

    /// <summary>
    /// Each fill row is identified and labelled by its Id.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Id")]
    public class FulfillmentFillSOLine : IFulfillmentFillSOLine, IAORecord
    {
        public int Id { get; set; }

        /// <summary>
        /// The inner join on BatchShipSOLines through the BacthShipSOLineId column links each fill
        /// row to its sales order line.
        /// </summary>
        [NCExcludeFromLayout]
        [NCJoinField(TableName = "BatchShipSOLines",
             ForeignKey = "BacthShipSOLineId", PrimaryKey = "Id", PrimaryName = "Id",
             Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.FulfillmentSOLine)]
        public EntityRef LineRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("LotSer")]
        public string LotOrSerialNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblBin",
                     ForeignKey = "BinId", PrimaryKey = "BinID", PrimaryName = "BinName",
                     Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Bin)]
        public EntityRef BinRef { get; set; }

        /// <summary>
        /// The Range check rejects negative allocations, with its message taken from the
        /// ValidationErrors resources.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("Quantity")]
        [UIHint("Quantity")]
        [Range(0, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public decimal QuantityAllocated { get; set; }

        /// <summary>
        /// Available and IsNew are neither loaded nor saved, so they exist only while the object is
        /// in memory.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        public decimal Available { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsNew { get; set; }

        /// <summary>
        /// Read from the UomConversionRate of the line joined through LineRef, and not saved.
        /// </summary>
        [NCJoinFieldExtension(FieldName = "UomConversionRate", PropertyName = "LineRef")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public decimal UomConversionRate { get; set; }
    }

    /// <summary>
    /// DocNo and TranType map to the SDID and SDTranType columns.
    /// </summary>
    public class FulfillmentBatchResult : IAORecord
    {
        public int Id { get; set; }

        [NCColumn("SDID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public int DocNo { get; set; }

        [NCColumn("SDTranType")]
        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public BatchStatusEnum BatchStatus { get; set; }
    }

    /// <summary>
    /// Implements both line and fill interfaces with plain properties and no column or join
    /// mappings. Layout hides the ids, TrackLotOrSerial, Available and IsNew.
    /// </summary>
    public class FulfillmentSOLineFillSOLine : IFulfillmentSOLine, IAORecord, IFulfillmentFillSOLine
    {
        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public int BatchShipSalesOrdersId { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef UomRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool TrackLotOrSerial { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public short LineNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal QuantityUnfilled { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal QuantityAllocated { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal UomConversionRate { get; set; }

        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public int Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef LineRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string LotOrSerialNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef BinRef { get; set; }

        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Available { get; set; }

        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsNew { get; set; }
    }
}
