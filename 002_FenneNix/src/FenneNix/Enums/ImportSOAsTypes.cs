/*
 * Import target kinds: SalesOrder is 0, the default, and Quote is 1.
 */
namespace FenneNix
{
    public enum ImportSOAsTypes
    {
        SalesOrder=0,
        Quote =1
    }
}
