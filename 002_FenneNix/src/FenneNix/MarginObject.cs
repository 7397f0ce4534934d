/*
 * Holds a form's four page margins as short values, each validated to lie between 0 and 50
 * inclusive.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class MarginObject
    {
        public MarginObject()
        { }
        /// <summary>
        /// With no Display attribute the property name fills {0}, so the message reads "Value for
        /// Top must be between 0 and 50."; Bottom, Left and Right follow the same pattern.
        /// </summary>
        [Range(0, 50, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short Top { get; set; }
        [Range(0, 50, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short Bottom { get; set; }
        [Range(0, 50, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short Left { get; set; }

        /// <summary>
        /// As on the other sides, -1 or 51 fails while 0 or 50 passes.
        /// </summary>
        [Range(0, 50, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short Right { get; set; }
    }
}
