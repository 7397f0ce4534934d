/*
 * Extends a kit selection with sale-time state: visibility, a selected flag, unit of measure,
 * conversion rate, and costs and prices. KitComponent counts only these entries as selected.
 */
namespace FenneNix
{
    public class KitSelectionForSale : KitSelection
    {
        public KitSelectionForSale() : base()
        {
        }

        public bool IsVisible { get; set; }

        public bool IsSelected { get; set; }

        public EntityRef UomRef { get; set; }
        
        public decimal UomConversionRate { get; set; }
        
        public decimal StdCost { get; set; }
        
        public decimal StdPrice { get; set; }
       
        public decimal KitQtyPer { get; set; }
        
        public decimal KitPricePer { get; set; }
    }
}
