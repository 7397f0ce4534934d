/*
 * Holds an alert rule. It names the record type and the event (RunAfter) that fire it, and can
 * narrow it to one record (RelatedTo) or to one document status. It also names the activity type
 * to create and the recipient, which is either one user or one user group. Join attributes fetch
 * the names of the referenced group, user, status and activity type along with their ids, and
 * RecordInfo maps the audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Alert : AOEntity
    {
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Name { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(1000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("TextArea")]
        public string Description { get; set; }

        
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public RecordTypeEnum RecordType { get; set; }

        
        /// <summary>
        /// Left join, so an alert assigned to a single user loads with this reference empty, and
        /// AssignedToType reads that as a user assignment.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "UserGroup", ForeignKey = "UserGroupId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UserGroup)]
        public EntityRef UserGroupRef { get; set; }


        /// <summary>
        /// Not saved, loaded or role-checked. It is worked out from which recipient reference is
        /// filled, and setting it clears the other reference rather than storing the value.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromRole]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum AssignedToType { 
            // A new alert (Id 0) defaults to UserGroup. A saved alert reports User when
            // UserGroupRef is null and UserGroup otherwise. For example, Id 5 with UserGroupRef
            // null gives User.
            get
            {
                if (this.Id == 0)
                {
                    return RecordTypeEnum.UserGroup;
                }
                else
                {
                    if(this.UserGroupRef == null)
                    {
                        return RecordTypeEnum.User;
                    }
                    return RecordTypeEnum.UserGroup;
                }
            }
            // Only UserGroup is tested: assigning UserGroup clears UserRef, and any other value,
            // not just User, clears UserGroupRef.
            set
            {
                if(value == RecordTypeEnum.UserGroup)
                {
                    this.UserRef = null;
                }
                else
                {
                    this.UserGroupRef = null;
                }
            }
        }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "User", ForeignKey = "UserId", PrimaryKey = "NCUserID", PrimaryName = "Username", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.User)]
        public EntityRef UserRef { get; set; }


        /// <summary>
        /// Maps the inherited audit info to the Alert table's created and modified user and date
        /// columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedBy = "UserCreated", CreatedDate = "CreatedDateTime", ModifiedBy = "UserLastModified", ModifiedDate = "ModifiedDateTime")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }


        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RunAlertAfterEnum RunAfter { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int? RelatedTo { get; set; }

        /// <summary>
        /// Joins tblRMAStatus. AlertService uses this status only for ChangeStatus alerts, and only
        /// when its Id is non-zero.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get; set; }

        [NCJoinField(TableName = "ActivityType", ForeignKey = "ActivityTypeId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ActivityType)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public EntityRef ActivityTypeRef { get; set; }

    }
    
}
