/*
 * A stored record holding a named stylesheet text under an integer id, with lookup lists for
 * drop-downs.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class Theme : IAORecord
    {
        public Theme()
        {

        }
   
        public string StyleSheetText { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Marked to be skipped on load, save and layout.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public Dictionary<string, IEnumerable<System.Web.Mvc.SelectListItem>> LookupLists { get; set; }


        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }
    }
}
