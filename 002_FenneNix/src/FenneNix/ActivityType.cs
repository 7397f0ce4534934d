/*
 * Defines an activity kind with a required name of at most 50 characters, an enum type stored in
 * the ActivityEnum column, a system-defined flag and a subject; validation messages come from the
 * ValidationErrors resources.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class ActivityType : AOEntity
    {
        /// <summary>
        /// The override only attaches the column mapping for created and modified times and users;
        /// get and set pass straight through to the base.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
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


        [NCColumn("ActivityEnum")]
        public ActivityTypeEnum Type { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        public bool IsSystemDefined { get; set; }

        public string Subject { get; set; }
    }
}
