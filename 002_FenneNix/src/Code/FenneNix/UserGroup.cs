/*
 * Defines a user group: a required name of at most 50 characters, and a member list of user ids.
 * In memory the members are kept as UserList, but they are persisted as the JSON text
 * UserListJson. UserList is excluded from load, save and layout, so UserGroupService converts
 * between the two forms.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class UserGroup : AOEntity
    {
        public UserGroup() : base()
        {
            // Empty by default, so Save can check Count without a null test.
            UserList = new List<int>();
        }

        // Name
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public List<int> UserList { get; set; }

        /// <summary>
        /// Passes through to the base property and adds the NCRecordInfoColumns mapping for the
        /// creator, modifier and timestamp columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedBy = "UserCreated", ModifiedBy = "UserLastModified", ModifiedDate = "DateTimeModified", CreatedDate = "DateTimeCreated")]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }
            set
            {
                base.RecordInfo = value;
            }
        }

        [NCExcludeFromLayout]
        public string UserListJson { get; set; }
    }
}
