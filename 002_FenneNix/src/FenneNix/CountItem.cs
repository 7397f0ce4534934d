/*
 * Represents one line of a physical count: an item in a bin, optionally with a lot or serial
 * number, plus the quantity the system holds and the quantity counted. QuantityCounted is
 * nullable, and null means not yet counted. IsCounted and Difference are derived from it, are
 * never loaded or saved, and ClearCount puts a line back into the uncounted state. Item and bin
 * are resolved through joins, and the unit of measure comes through the item row. PropertyMetaData
 * gives typed handles to the property names callers use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using System.Data.SqlClient;

namespace FenneNix
{
    /// <summary>
    /// Rows are listed by the item's name with Id as the value; updates need the Id, and the
    /// name-uniqueness check is skipped.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Name", RequiresIdForUpdate = true, ByPassNameUniquenessCheck = true)]
    public class CountItem : IAORecord
    {

        /// <summary>
        /// RecordInfo is created up front so the modified date and user can be filled without a
        /// null check.
        /// </summary>
        public CountItem()
        {
            this.RecordInfo = new RecordInfoDetail();
        }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn("CIID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public int Id { get; set; }

        /// <summary>
        /// Links the line to its count document through CntICntID; it is kept out of imports along
        /// with the other identity fields.
        /// </summary>
        [Required]
        [NCColumn("CntICntID")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        public int DocNo { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "CntIItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        public EntityRef ItemRef { get; set; }

        /// <summary>
        /// The bin is resolved by an inner join on tblBin, showing BinName.
        /// </summary>
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblBin", ForeignKey = "CntIBinID", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Bin)]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef BinRef { get; set; }

        /// <summary>
        /// AllowEmptyString lets the column hold an empty string, while Required reports its own
        /// LotOrSerialRequired message.
        /// </summary>
        [NCColumn(Name = "CntILotSer", AllowEmptyString = true)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        [Required(ErrorMessageResourceName = "LotOrSerialRequired", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string LotOrSerialNo { get; set; }

        /// <summary>
        /// The system quantity loaded from CntICurrentQty is read-only here and is the baseline for
        /// Difference.
        /// </summary>
        [NCReadOnly]
        [NCColumn("CntICurrentQty")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        [NCExcludeFromImport]
        public decimal QuantityInSystem { get; set; }

        /// <summary>
        /// Null means the line has not been counted, which is different from a count of zero; this
        /// is the only quantity accepted on import.
        /// </summary>
        [NCColumn("CntINewQty")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        [Range(Double.MinValue, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? QuantityCounted { get; set; }


        /// <summary>
        /// Counted minus system quantity; e.g. system 12 and counted 9 give -3, while an uncounted
        /// line gives null rather than 0.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        [NCExcludeFromImport]
        public Decimal? Difference 
        { 
            get 
            {
                decimal? count = this.QuantityCounted;
                if (count != null)
                {
                    count = this.QuantityCounted;
                    return count.Value - this.QuantityInSystem;
                }
                return null;
            } 
        }

        /// <summary>
        /// Maps the record's modified date and modifying user onto the count table's columns.
        /// </summary>
        [NCRecordInfoColumns(ModifiedDate = "CntModifiedDate", ModifiedBy = "CntIUserLastModified")]
        [NCExcludeFromImport]
        public virtual RecordInfoDetail RecordInfo { get; set; }

        /// <summary>
        /// The unit is joined through the item row's NCUnitOfMeasureID, so it is read-only and
        /// never saved.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        [NCReadOnly]
        [NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
        public EntityRef UomRef { get; set; }

        /// <summary>
        /// Taken from the joined item's HasLotSer flag; it is loaded but never saved or imported.
        /// </summary>
        [NCJoinFieldExtension(FieldName = "HasLotSer", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        public bool TrackLotOrSerial { get; set; }

        /// <summary>
        /// After this call IsCounted is false and Difference is null until a new count is entered.
        /// </summary>
        public void ClearCount()
        {
            this.QuantityCounted = null;
        }
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCExcludeFromSave]
        public bool IsCounted {get {return this.QuantityCounted.HasValue;}  }

        /// <summary>The properties callers name in code (PropertyMetaData.X.PropertyName).</summary>
        public static class PropertyMetaData
        {
            /// <summary>
            /// Using nameof keeps these handles in step with the property names if the properties
            /// are renamed.
            /// </summary>
            public static readonly EntityPropertyMetaData ItemRef = new EntityPropertyMetaData(nameof(CountItem.ItemRef));
            public static readonly EntityPropertyMetaData BinRef = new EntityPropertyMetaData(nameof(CountItem.BinRef));
            public static readonly EntityPropertyMetaData LotOrSerialNo = new EntityPropertyMetaData(nameof(CountItem.LotOrSerialNo));
            public static readonly EntityPropertyMetaData QuantityCounted = new EntityPropertyMetaData(nameof(CountItem.QuantityCounted));
            public static readonly EntityPropertyMetaData QuantityInSystem = new EntityPropertyMetaData(nameof(CountItem.QuantityInSystem));
            public static readonly EntityPropertyMetaData UomRef = new EntityPropertyMetaData(nameof(CountItem.UomRef));
        }
    }
}
