/*
 * Layout sub-kinds valued 0 to 4, with None as the default 0.
 */
namespace FenneNix
{
    public enum LayoutSubTypeEnum
    {
        None = 0,
        BomConfiguration = 1,
        To = 2,
        From = 3,
        Edit = 4
    }
}
