/*
 * Defines the shared data and rules for activity records: assignee, type, subject, due date,
 * status, contact, related entity and document, closing state and custom fields. Each property
 * carries standard DataAnnotations validation and display settings, plus NC attributes that give
 * its column name, its join target and whether it takes part in save, load, import and layout. The
 * constructor calls the virtual Initialize, which creates RecordInfo. ApplyTypeRef copies a chosen
 * ActivityType onto the record. IsNew is worked out from Id rather than stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public abstract class ActivityBase : IAORecord
    {
        /// <summary>
        /// Initialize is virtual, so a derived override runs before that derived class's own
        /// constructor body and must not depend on fields set there.
        /// </summary>
        public ActivityBase()
        {
            this.Initialize();
        }

        public int Id { get; set; }

        /// <summary>
        /// BaseType is not entered directly; ApplyTypeRef sets it from the activity type's Type.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        [NCJoinFieldExtension(PropertyName="TypeRef", FieldName="ActivityEnum")]
        public ActivityTypeEnum BaseType { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ActivityType", ForeignKey = "ActivityTypeRefId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ActivityType)]
        [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(Resources.ValidationErrors))]
        public EntityRef TypeRef { get; set; }

        /// <summary>
        /// This is the only join on this class declared Inner; the others are Left. The User table
        /// is keyed by NCUserID.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "User", ForeignKey = "AssignedToId", PrimaryKey = "NCUserID", PrimaryName = "Username", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.User)]
        public EntityRef AssignedToRef { get; set; }

        /// <summary>
        /// Required with AllowEmptyStrings=false rejects empty and whitespace-only text, and
        /// StringLength caps the subject at 255 characters.
        /// </summary>
        [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(Resources.ValidationErrors))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Subject { get; set; }

        /// <summary>
        /// The property name differs from its column, DueDateTime. It is virtual, so derived
        /// activities may override it.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(Resources.ValidationErrors))]
		
		[NCColumn("DueDateTime")]
        public virtual DateTime DueDate { get; set; }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Description { get; set; }

        /// <summary>
        /// Initialize creates this, so it is non-null after construction unless a caller replaces
        /// it. The attribute maps the four audit columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate="CreatedDateTime", ModifiedDate="ModifiedDateTime", CreatedBy="UserCreated", ModifiedBy="UserLastModified")]
        [NCExcludeFromImport]
        public virtual RecordInfoDetail RecordInfo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Contact", ForeignKey = "ContactId", PrimaryKey = "ID", PrimaryName = "Title", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Contact)]
        public EntityRef ContactRef { get; set; }

        /// <summary>
        /// Unlike RelatedToDocType, this column is declared with SetEnumToNullIfZero = false and is
        /// also mapped to the name TranTypeID.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]		
		[NCColumn(Name="RelatedToTypeId", SetEnumToNullIfZero = false, ConditionalName="TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public RecordTypeEnum RelatedToEntityType { get; set; }


        /// <summary>
        /// The paired join matches qryNames on two keys: RelatedToId against NameID, and
        /// RelatedToTypeId against TranTypeID.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCParedJoinField(TableName = "qryNames", ForeignKey = "RelatedToId", PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerOrVendor,
            SourceForeignKey="RelatedToTypeId", SourcePrimaryKey="TranTypeID")]
        [NCRequiredConditional("RelatedToEntityRef")]
        public EntityRef RelatedToEntityRef { get; set; }

        
        /// <summary>
        /// This is conditionally required together with RelatedToDocId, which is the column behind
        /// RelatedToDocNo.
        /// </summary>
        [NCColumn(Name = "RelatedToDocTypeId", SetEnumToNullIfZero=true)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCRequiredConditional(PropertyName = "RelatedToDocId", PropertyIsEntityId=true)] 
        public RecordTypeEnum RelatedToDocType { get; set; }

        /// <summary>
        /// Nullable, so a record with no related document has no number. The property name differs
        /// from its column, RelatedToDocId.
        /// </summary>
        [NCColumn("RelatedToDocId")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int? RelatedToDocNo { get; set; }

        [NCExcludeFromImport]
        public bool IsClosed { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromImport]
        [NCReadOnly]
        public DateTime? ClosedDateTime { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ActivityStatus", ForeignKey = "StatusId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(Resources.ValidationErrors))] 
        public virtual EntityRef StatusRef { get; set; }

        /// <summary>
        /// Not created by Initialize, so it stays null until a caller assigns a list.
        /// </summary>
        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// True only while Id is 0, meaning the record has not yet been given a key.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        public bool IsNew
        {
            get { return this.Id == 0; }
            set { value = this.Id == 0; }
        }

        internal virtual void Initialize()
        {
            RecordInfo = new RecordInfoDetail();

        }

        /// <summary>
        /// Overwrites TypeRef, Subject and BaseType from actType. For example, a type with Id 3 and
        /// Subject "Call" replaces any subject the user typed. A null actType throws
        /// NullReferenceException.
        /// </summary>
        public void ApplyTypeRef(ActivityType actType)
        {
            this.TypeRef = new EntityRef() { Id = actType.Id, Name = actType.Name };
            this.Subject = actType.Subject;
            this.BaseType = actType.Type;
        }
    }
}
