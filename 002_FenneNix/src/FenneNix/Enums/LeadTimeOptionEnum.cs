/*
 * Lead-time sources valued 0 to 3, with Item as the default 0 and None at 3.
 */
namespace FenneNix
{
    public enum LeadTimeOptionEnum
    {
        Item = 0,
        Recent = 1,
        Average = 2,
        None = 3
    }
}
