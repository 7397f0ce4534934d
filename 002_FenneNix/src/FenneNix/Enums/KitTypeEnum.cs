/*
 * Kit kinds: None 0, Simple 1, Complex 2, so an unset value is None.
 */
namespace FenneNix
{
    public enum KitTypeEnum
    {
        None = 0,
        Simple = 1,
        Complex = 2
    }
}
