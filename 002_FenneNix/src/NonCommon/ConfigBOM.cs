/*
 * BOM line carrying optional standard cost and price, a price, a quantity per unit, and links to a
 * BOM component, a kit component and a kit selection.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace FenneNix
{
    public class ConfigBOM : LineItem
    {
        /// <summary>
        /// Standard cost and price are nullable. Price and QuantityPer always hold a value.
        /// </summary>
        [UIHint("Cost")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? StdCost { get; set; }
        [UIHint("Price")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal? StdPrice { get; set; }

        [UIHint("Price")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Price { get; set; }
        public int BOMComponentId { get; set; }
        public EntityRef KitComponentRef { get; set; }
        [UIHint("Price")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal QuantityPer { get; set; }
        public int KitSelectionId { get; set; }
    }
}
