/*
 * Holds a cost price and quantity result, with a Warning that starts as an empty string instead of
 * null.
 */
using System.Web;
using FenneNix;
 


namespace ELVODEX
{
    public class CostPriceQueryResult
    {
        public CostPriceQueryResult()
        {
            Warning = string.Empty;
        }
        public decimal CostPrice { get; set; }

        public decimal Quantity { get; set; }

        public string Warning { get; set; }
    }
}
