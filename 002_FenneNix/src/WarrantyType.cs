/*
 * Defines a warranty type with a name, a description and a length in days, stored in
 * tblWarrantyType with created and modified audit columns, and supplies a service keyed on the ID
 * column.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class WarrantyType : AOEntity
    {
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        /// <summary>
        /// All four audit fields map to columns: both times and both user fields.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Days must lie between 0 and 10000 inclusive; for example, 365 passes, while -1 and 10001
        /// fail.
        /// </summary>
        [NCColumn(Name = "Days")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Range(0, 10000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public int Days { get; set; }
    }
    public class WarrantyTypeService : DataServiceAttributes<WarrantyType>
    {
        public WarrantyTypeService(SessionInfo session) : base(session, "tblWarrantyType", "ID", RecordTypeEnum.WarrantyType){}
    }
}
