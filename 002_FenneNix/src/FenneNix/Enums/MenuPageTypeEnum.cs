/*
 * Menu page kinds: None is 0, and the rest count up implicitly to Other at 6.
 */
namespace FenneNix
{
    public enum MenuPageTypeEnum
    {
        None = 0,
        MainMenu,
        FullList,
        EditorPage,
        DetailsPage,
        ChildList,
        Other
    }
}
