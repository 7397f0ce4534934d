/*
 * Models a transaction document as read from a docs query. It holds the document's number, type,
 * date, memo, posting and closed dates, revision and posted flag, plus references to the related
 * customer or vendor, status, location and sales rep. Attributes map properties to columns and
 * joined tables. The properties excluded from layout and load are runtime state that is not read
 * from the source. The related party is resolved through a paired join that uses both the related
 * type and the related id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class Doc : IAORecordBig, IDoc, IPostingDoc
    {
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public RecordInfoDetail RecordInfo { get; set; }

        public long Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int DocNo { get; set; }

        /// <summary>
        /// Stored in column RelatedToTypeId, which is also the SourceForeignKey of the paired join
        /// on RelatedToEntityRef below, so these two properties must stay consistent.
        /// </summary>
        [NCColumn(Name = "RelatedToTypeId", SetEnumToNullIfZero = false, ConditionalName = "TranTypeID")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum RelatedToEntityType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCParedJoinField(TableName = "qryNames", ForeignKey = "RelatedToId", PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerOrVendor, SourceForeignKey = "RelatedToTypeId", SourcePrimaryKey = "TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public EntityRef RelatedToEntityRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Memo { get; set; }

        /// <summary>
        /// Always reports true, since the getter returns a constant and there is no setter.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public bool IsLoaded
        {
            get
            {
                return true;
            }
        }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public bool IsNew { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public bool IsReadOnly { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public List<CustomFieldData> CustomFields { get; set; }



        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get; set; }


        /// <summary>
        /// The attribute ties this value to the StatusRef join and its StatusTypeId field, so it
        /// follows the joined status row rather than a column of its own.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }



        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public short Revision { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public DateTime? PostingDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public DateTime? ClosedDate { get; set; }


        /// <summary>
        /// Location is required. StatusRef and SalesRepRef carry no Required attribute.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "SalesRep", ForeignKey = "SalesRepId", PrimaryKey = "NCSalesRepID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef SalesRepRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsPosted { get; set; }
    }
}
