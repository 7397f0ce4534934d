/*
 * Holds the barcode settings of a printed form: size, placement, visibility, and a width and
 * height kept as text.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FormBarcode
    {
        public FormBarcode()
        { }
        public string width { get; set; }
        public string heigth { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public PositionEnum BCPlacement { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsVisibleBarCode { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public SizeEnum BCSize { get; set; }
              
        /// <summary>
        /// Drop-down choices keyed by name, marked to be skipped on load, save and layout.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public Dictionary<string, IEnumerable<System.Web.Mvc.SelectListItem>> LookupLists { get; set; }

    }
}
