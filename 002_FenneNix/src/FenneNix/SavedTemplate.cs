/*
 * Defines the shared fields of a saved template and their validation and display rules, with
 * labels and messages taken from the PropertyNames and ValidationErrors resources.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class SavedTemplateBase : AOEntity
    {
        public TemplateTypeEnum TemplateType { get; set; }

        
        /// <summary>
        /// Required and capped at 50 characters; AllowEmptyStrings false makes an empty string fail
        /// just like null.
        /// </summary>
        [Display(ResourceType = typeof (PropertyNames))]
        [StringLength(50,
            ErrorMessageResourceName = "MaxStringLen",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// Optional and only capped at 255 characters, so null or empty passes.
        /// </summary>
        [Display(ResourceType = typeof (PropertyNames))]
        [StringLength(255,
        ErrorMessageResourceName = "MaxStringLen",
        ErrorMessageResourceType = typeof (ValidationErrors))]
        public String Description { get; set; }

        public bool IsCustom { get; set; }

        public TemplateFormatTypeEmun FormatType { get; set; }

        /// <summary>
        /// Required body text; the TextArea hint asks the UI for a multi-line editor.
        /// </summary>
        [Display(ResourceType = typeof (PropertyNames))]
        [UIHint("TextArea")]
        [Required(AllowEmptyStrings = false,
        ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof (ValidationErrors))]
        public string TemplateText { get; set; }

        /// <summary>
        /// Maps the audit fields to the CreatedDateTime, ModifiedDateTime, UserCreated and
        /// UserLastModified columns.
        /// </summary>
        [NCRecordInfoColumns(
            CreatedDate = "CreatedDateTime",
            ModifiedDate = "ModifiedDateTime",
            CreatedBy = "UserCreated",
            ModifiedBy = "UserLastModified"
            )]
        public override RecordInfoDetail RecordInfo { get; set; }
    }
}
