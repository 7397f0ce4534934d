/*
 * Holds the logo settings of a form: size, placement, visibility, and lookup lists for drop-downs.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FormLogo
    {
        public FormLogo()
        { }
        public SizeEnum Size { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public PositionEnum Placement { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsVisibleLogo { get; set; }
        /// <summary>
        /// These choices are marked to be skipped on load, save and layout.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public Dictionary<string, IEnumerable<System.Web.Mvc.SelectListItem>> LookupLists { get; set; }
    }
}
