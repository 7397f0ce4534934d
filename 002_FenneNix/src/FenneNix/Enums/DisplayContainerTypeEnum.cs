/*
 * Names the three kinds of display container, valued 0 to 2.
 */
namespace FenneNix
{
    public enum DisplayContainerTypeEnum
    {
        Properties = 0,
        Tabs = 1,
        Tab = 2
    }
}
