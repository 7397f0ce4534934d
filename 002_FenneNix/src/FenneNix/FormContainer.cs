/*
 * Gathers the layout settings for a form of one record type: title, theme, logo, barcode, color,
 * font, margins and page extras.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FormContainer
    {
        /// <summary>
        /// Only the barcode settings are created here; FormLogo, Font and Margin stay null until
        /// assigned.
        /// </summary>
        public FormContainer()
        {
            this.FormBarcode = new FormBarcode();
        }

        public RecordTypeEnum RecordType { get; set; }
        public string Title { get; set; }
        public EntityRef ThemeRef { get; set; }//theme
       public FormLogo FormLogo { get; set; }
        public FormBarcode FormBarcode { get; set; }
        /// <summary>
        /// A null or empty color fails Required, and any other value must also pass IsHex.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [IsHex(ErrorMessage="This is not a valid hexagesimal color")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Color { get; set; }
        public FormFont Font { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IncludeDateAndTime { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IncludePageNumber { get; set; }
        public MarginObject Margin { get; set; }
     }
}
