/*
 * Operations numbered 0 to 6, with ImportSalesOrders at 0 as the default value.
 */
namespace FenneNix
{
    public enum Operations
    {
        ImportSalesOrders = 0,
        UpdateOrderStatus = 1,
        UpdateInventory = 2,
        ExportItems = 3,
        UpdatePrices = 4,
        UpdatePriceLevelMembership = 5,
        GetEAAFFLData = 6
    }
}
