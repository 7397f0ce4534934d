/*
 * Defines a lead status record with a required, non-empty name of at most 50 characters and a
 * default flag that the constructor sets to false; the record-info override maps the creator,
 * modifier and both timestamps to their column names.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class LeadStatus : AOEntity
    {
        public LeadStatus()
            : base()
        {
            this.IsDefault = false;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }
      
        /// <summary>
        /// Getter and setter pass straight through to the base, so only the column mapping differs
        /// from the inherited property.
        /// </summary>
        [NCRecordInfoColumns(CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy", CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set{ base.RecordInfo = value;}
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Name { get; set; }
    }
}
