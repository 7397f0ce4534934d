/*
 * Holds a form's font choice: a font name, a main font size, an item size and the item font color,
 * with both sizes stored as short integers.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FormFont
    {
        public FormFont()
        { }
        public string Font { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public short SizeFont { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public short ItemSize { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string ItemFontColor { get; set; }
    }
}
