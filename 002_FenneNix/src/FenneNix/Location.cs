/*
 * Maps a location record onto columns with a Loc prefix, such as LocID, LocLocation and the
 * address fields. The constructor marks the location available and fixes its record type, which is
 * kept out of save and load. Name is required, each address field is capped at 50 characters and
 * the note at 4000.
 */
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Location : AOEntity
    {
        public Location()
            : base()
        {
            // RecordType is excluded from save and load, so this constructor value is the only one
            // it gets unless code sets it later.
            RecordType = RecordTypeEnum.Location;
            IsAvailable = true;
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public RecordTypeEnum RecordType { get; set; }

        /// <summary>
        /// Overrides the base Id to map it to the LocID column and mark it read-only; get and set
        /// pass through to the base.
        /// </summary>
        [NCColumn(Name = "LocID")]
        [NCReadOnly]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// The name is stored in LocLocation and an empty string fails validation.
        /// </summary>
        [NCColumn(Name = "LocLocation")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// Only creation and modification dates are mapped here; no user columns are named.
        /// </summary>
        [NCRecordInfoColumns(ModifiedDate = "LocModifiedDate", CreatedDate = "LocCreateDate")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        [NCColumn(Name = "LocAddr1")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Addr1 { get; set; }

        [NCColumn(Name = "LocAddr2")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Addr2 { get; set; }

        [NCColumn(Name = "LocAddr3")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Addr3 { get; set; }

        [NCColumn(Name = "LocCity")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string City { get; set; }

        [NCColumn(Name = "LocState")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string State { get; set; }

        [NCColumn(Name = "LocZip")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Zip { get; set; }

        [NCColumn(Name = "LocCountry")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Country { get; set; }

        /// <summary>
        /// Maps the inherited active flag to LocActive while its value stays in the base property.
        /// </summary>
        [NCColumn(Name = "LocActive")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override bool IsActive
        {
            get { return base.IsActive; }
            set { base.IsActive = value; }
        }

        /// <summary>
        /// Availability is a separate flag from IsActive and starts true from the constructor.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn(Name = "LocAvailable")]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The Note property maps to the Notes column and is edited as a text area, up to 4000
        /// characters.
        /// </summary>
        [StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("TextArea")]
        [NCColumn(Name = "Notes")]
        public string Note { get; set; }

        /// <summary>
        /// Has no column attribute and is not set by the constructor, so it stays null until
        /// assigned.
        /// </summary>
        public System.Collections.Generic.List<CustomFieldData> CustomFields { get; set; }

    }
}
