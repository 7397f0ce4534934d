/*
 * Price pick rules numbered from 1, so a default 0 names no member.
 */
namespace FenneNix
{
    public enum FindByPriceEnum
    {
        LowestPrice = 1,
        HighestPrice = 2,
        LastFoundPrice = 3
    }
}
