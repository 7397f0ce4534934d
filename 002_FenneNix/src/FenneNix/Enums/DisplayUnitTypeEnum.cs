/*
 * Names the nine kinds of display unit, valued 0 through 8.
 */
namespace FenneNix
{
    public enum DisplayUnitTypeEnum
    {
        Data = 0,
        Composite = 1,
        Widget = 2,
        RelatedList = 3,  
        Placeholder = 4,
        Label = 5,
        Report = 6,
        Image = 7,
        Barcode = 8
    }
}
