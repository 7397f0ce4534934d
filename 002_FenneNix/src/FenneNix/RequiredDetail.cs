/*
 * Row shape for required-detail lines, largely matching ItemTransaction's layout. It differs in a
 * few ways: PromiseDate is not nullable, there is a line number read from DisplayOrder, and
 * StatusType is read alongside the status join. It has no value, posting or quantity-bucket
 * fields. Labels, editors, joins and validation are declared through the same attribute sets, and
 * RequiredDetailAssociation inherits all of them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// When the record is shown as a pick value, DocNo serves as both the stored value and the
    /// shown text.
    /// </summary>
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]
    public class RequiredDetail : IAORecordBig
    {
        public long Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public int DocNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Non-nullable here, unlike ItemTransaction.PromiseDate, so every row carries a promise
        /// date.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
        public DateTime PromiseDate { get; set; }

        /// <summary>
        /// Inner join to ItemInventory, here through the ItemId column.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Type half of the related-party pair. The paired join below matches it against
        /// TranTypeID.
        /// </summary>
        [NCColumn(Name = "RelatedToTypeId", SetEnumToNullIfZero = false, ConditionalName = "TranTypeID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum RelatedToEntityType { get; set; }

        /// <summary>
        /// Looks up the customer or vendor name in qryNames using both RelatedToId and
        /// RelatedToTypeId.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "qryNames", ForeignKey = "RelatedToId", PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerOrVendor, SourceForeignKey = "RelatedToTypeId", SourcePrimaryKey = "TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public EntityRef RelatedToEntityRef { get; set; }

        /// <summary>
        /// The sales rep comes from SOSalesRepID, not the SalesRepId column that ItemTransaction
        /// uses.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesRep", ForeignKey = "SOSalesRepID", PrimaryKey = "NCSalesRepID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef SalesRepRef { get; set; }

        /// <summary>
        /// Line order is read from the DisplayOrder column as a short.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("DisplayOrder")]
        public short LineNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get; set; }

        /// <summary>
        /// Read as an extra StatusTypeId field of the StatusRef join, not as a column of its own.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }
    }
}
