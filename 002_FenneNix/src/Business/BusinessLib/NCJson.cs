using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace FenneNix
{
    /// <summary>
    /// Handles dynamic lists that will send only JSON
    /// </summary>
    public class NCListJson : INCList
    {
        /// <summary>
        /// SearchBy starts as an empty string rather than null; Paging, Filter, Sort and Columns
        /// stay null until Initialize runs.
        /// </summary>
        public NCListJson()
        {
            this.SearchBy = string.Empty;
        }
        

        /// <summary>
        /// Two step process, only want to return the paged data
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// The record type to display in the child grid at the bottom of the page
        /// </summary>
        public RecordTypeEnum ChildSelection { get; set; }

        /// <summary>
        /// Filter
        /// </summary>
        public Filter Filters { get; set; }

        /// <summary>
        /// Sorting options
        /// </summary>
        public Sort Sorts { get; set; }

        /// <summary>
        /// Paging for the entity
        /// </summary>
        public Paging Pagings { get; set; }

        /// <summary>
        /// Data type being returned
        /// </summary>
        public RecordTypeEnum Type { get; set; }

        /// <summary>
        /// Columns that the user has selected
        /// </summary>
        public List<ListColumn> Columns { get; set; }

        public void LoadListData()
        {

        }

        public void LoadProfileListParameters()
        {
        }


        public void LoadListParameters(bool modelOnly)
        {

        }

        /// <summary>
        /// Only used when passing along saved LayoutId in the database
        /// </summary>
        public int SavedLayoutId { get; set; }

        public string PageTitle { get; set; }

        /// <summary>
        /// ScriptIgnore keeps these lists out of JavaScriptSerializer output, so the definitions
        /// and units are not sent with the JSON list.
        /// </summary>
        [ScriptIgnore]
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }

        [ScriptIgnore]
        public List<PropertyUnit> PropertyUnits { get; set; }

        public void LoadSavedLayout(int id, bool modelOnly)
        {

            
        }

        /// <summary>
        /// List of detail info objects which dictates what links are created in a list
        /// </summary>
        [ScriptIgnore]
        public List<LinkInfo> Links { get; set; }

        /// <summary>
        /// HTML JSON for a link bar of custom links
        /// </summary>
        public string AditionalHTML { get; set; }

        /// <summary>
        /// HTML supplied by the user
        /// </summary>
        public string HTML { get; set; }


        public void ReloadListParameters()
        {
        }

        public LayoutTypeEnum LayoutType { get; set; }
        public LayoutSubTypeEnum LayoutSubType { get; set; }


        /// <summary>
        ///Id of the entity that is the parent to this one
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Type of record that the parent is
        /// </summary>
        public RecordTypeEnum ParentType { get; set; }

        public void ParsePassedFilter(string filter)
        {

        }

        public bool SaveLayout { get; set; }

        /// <summary>
        /// Need the last line of exported data returned in Ajax call, set this to true to get it
        /// </summary>
        public bool GetLastLine { get; set; }

        public bool ShowSortListInLayoutEditor { get; set; }
        public bool ShowSearchByListInLayoutEditor { get; set; }

        /// <summary>
        /// Initialize properties needed for all lists
        /// </summary>
        public void Initialize()
        {
            // This replaces any existing paging, filters, sorts and columns with new empty ones,
            // so calling it after they are loaded discards them.
            this.Pagings = new Paging();
            this.Filters = new Filter();
            this.Sorts = new Sort();
            this.Columns = new List<ListColumn>();
        }

        /// <summary>
        /// Stores what to search by
        /// </summary>
        public string SearchBy { get; set; }
        /// <summary>
        /// Initialize does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }

        public bool LoadTableDiv { get; set; }

        public void PrepareListForDisplay()
        {

        }

        public void SetListData(bool start)
        {

        }

        public bool HasInlineEditableColumns { get; set; }
    }
}
