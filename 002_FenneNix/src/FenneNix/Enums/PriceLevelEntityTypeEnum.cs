/*
 * No explicit values, so declaration order gives Customer 0, Item 1 and Vendor 2.
 */
namespace FenneNix
{
    public enum PriceLevelEntityTypeEnum
    {
        Customer,
        Item,
        Vendor
    }
}
