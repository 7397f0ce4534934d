/*
 * A lighter header row for a transaction, read through a query that adds names to transaction
 * headers. It holds the number, type, date, location, related party, posting flag, sales rep and
 * status. Unlike Doc, both location and status are required here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "EntityId", TextProperty = "Name")]
    public class DocHeader : IAORecord
    {
        /// <summary>
        /// Id stays on the model as the key but is excluded from layouts.
        /// </summary>
        [NCExcludeFromLayout]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int DocNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        /// <summary>
        /// The related party's type is stored in RelatedToTypeId, which the paired join below uses
        /// as its source key together with RelatedToId.
        /// </summary>
        [NCColumn(Name = "RelatedToTypeId", SetEnumToNullIfZero = false, ConditionalName = "TranTypeID")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum RelatedToEntityType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCParedJoinField(TableName = "qryNames", ForeignKey = "RelatedToId", PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerOrVendor, SourceForeignKey = "RelatedToTypeId", SourcePrimaryKey = "TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public EntityRef RelatedToEntityRef { get; set; }

        /// <summary>
        /// The property name and the column name differ: IsPosting reads and writes the Posting
        /// column.
        /// </summary>
        [NCColumn("Posting")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsPosting { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "SalesRep", ForeignKey = "SalesRepId", PrimaryKey = "NCSalesRepID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef SalesRepRef { get; set; }

        /// <summary>
        /// Status is mandatory here, unlike in Doc, where StatusRef has no Required attribute.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public EntityRef StatusRef { get; set; }

        /// <summary>
        /// Filled from the StatusTypeId field of the StatusRef join.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }

    }
}
