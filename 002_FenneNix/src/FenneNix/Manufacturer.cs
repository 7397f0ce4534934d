/*
 * Manufacturer entity: an id and a required name of at most 50 characters stored in the
 * Manufacturer column. RecordInfo maps the audit values to the created and modified columns named
 * on it.
 */
namespace FenneNix
{
    using System.ComponentModel.DataAnnotations;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Manufacturer : AOEntity
    {
        /// <summary>
        /// Id maps to ManufacturerID, the same key column that ManufacturerService passes to its
        /// base.
        /// </summary>
        [NCColumn(Name = "ManufacturerID")]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        [NCColumn(Name = "Manufacturer")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))] 
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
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
    }
}
