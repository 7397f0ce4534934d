using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum LayoutTypeEnum
    {

        FullList = 0,
        SideList = 1,
        SearchResults = 2,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Details = 3,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Editor = 4,
        Report = 5,
        ChildList = 6,
        Roles = 7,
        DocItems = 8,
        CardList = 9,
        DashBoardList = 10,
        Import = 11
    }
}
