using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// A reusable message kept in tblNote. Name is required, may not be empty, and holds at most 10
    /// characters; lists show Name and use Id as the value.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class CustomMessage : AOEntity
    {
        public CustomMessage() { }

        /// <summary>
        /// Maps to the "Id" column, which CustomMessageService also passes as the table key.
        /// </summary>
        [NCColumn(Name = "Id")]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Gets or sets the Name of the custom message
        /// </summary>
        [NCColumn(Name = "NCNoteAbbrev")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(10, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Create &amp; modified Dates of the custom message
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]

        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }
        /// <summary>
        /// Gets or sets the description of the custom message
        /// </summary>

        [NCColumn(Name = "Description")]
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the template of the custom message
        /// </summary>
        [NCColumn(Name = "Template")]
        public string Template { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the custom message is active
        /// </summary>

        [NCColumn(Name = "IsActive")]
        public override bool IsActive { get => base.IsActive; set => base.IsActive = value; }

        /// <summary>
        /// Gets or sets the module the custom message is used in
        /// </summary>
        [NCColumn(Name = "InModule")]
        public string InModule { get; set; }




    }
}
