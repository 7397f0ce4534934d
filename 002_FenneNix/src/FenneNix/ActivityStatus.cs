/*
 * Activity status lookup entity, shown in pickers by Id and Name, with its audit columns mapped
 * onto the status table. IsSystemDefined is what ActivityStatusService.Delete checks before it
 * lets a status be removed.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty="Id",TextProperty="Name")]
    public class ActivityStatus : AOEntity
    {
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsClosed { get; set; }
        /// <summary>
        /// An empty string fails the Required check, and anything over 50 characters fails the
        /// length check.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }
        public bool IsSystemDefined { get; set; }
    }
}
