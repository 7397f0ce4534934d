using System.Collections.Generic;
using System.Web.Mvc;

namespace FenneNix
{
    /// <summary>A list page's model (NCListJson here, the web app's list models): what to list, filters, sorts, paging and layout.</summary>
    public interface INCList
    {
        RecordTypeEnum Type { get; set; }
        int ParentId { get; set; }
        RecordTypeEnum ParentType { get; set; }
        RecordTypeEnum ChildSelection { get; set; }
        LayoutTypeEnum LayoutType { get; set; }
        LayoutSubTypeEnum LayoutSubType { get; set; }
        Filter Filters { get; set; }
        Sort Sorts { get; set; }
        Paging Pagings { get; set; }
        List<ListColumn> Columns { get; set; }
        List<PropertyUnit> PropertyUnits { get; set; }
        List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
        List<LinkInfo> Links { get; set; }
        Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
        object Data { get; set; }
        string HTML { get; set; }
        string AditionalHTML { get; set; }

        void LoadListParameters(bool modelOnly);
        void LoadProfileListParameters();
        void ReloadListParameters();
        void LoadListData();
        void LoadSavedLayout(int id, bool modelOnly = false);
        void ParsePassedFilter(string filter);
        void PrepareListForDisplay();
    }
}
