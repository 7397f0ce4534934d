/*
 * Implements the INCList list contract as an AppPageModel whose methods all do nothing, so the
 * object carries only the values callers assign to its properties. The constructor gives the list
 * collections empty defaults, and the two ScriptIgnore attributes keep selected properties out of
 * JavaScriptSerializer output.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using FenneNix;
namespace ELVODEX
{
	public class NCListDummy : AppPageModel, INCList
	{


		/// <summary>
		/// Only these six properties get non-null defaults; Data, CustomFieldDefinitions, Links,
		/// LookupLists and ItemsList stay null until a caller assigns them.
		/// </summary>
		public NCListDummy()
		{
			PropertyUnits = new List<PropertyUnit>();
			Pagings = new Paging();
			Filters = new Filter();
			Sorts = new Sort();
			Columns = new List<ListColumn>();
			SearchBy = string.Empty;
		}


		public object Data { get; set; }
		public RecordTypeEnum ChildSelection { get; set; }
		public Filter Filters { get; set; }
		public Sort Sorts { get; set; }
		public Paging Pagings { get; set; }
		public RecordTypeEnum Type { get; set; }
		public List<ListColumn> Columns { get; set; }

		/// <summary>
		/// Calling any load method leaves every property as it was, so the list keeps its
		/// constructor defaults.
		/// </summary>
		public void LoadListData()
		{

		}

		public void LoadProfileListParameters()
		{

		}

		public void LoadListParameters(bool modelOnly)
		{

		}

		public void LoadSavedLayout(int id, bool modelOnly)
		{

		}

		public void ReloadListParameters()
		{

		}
		public int SavedLayoutId { get; set; }
		public bool IndentFirstColumn { get; set; }
		/// <summary>
		/// JavaScriptSerializer skips this property when serializing the model.
		/// </summary>
		[ScriptIgnore]
		public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
		public List<PropertyUnit> PropertyUnits { get; set; }
		[ScriptIgnore]
		public List<LinkInfo> Links { get; set; }
		public string AditionalHTML { get; set; }
		public string HTML { get; set; }
		public LayoutTypeEnum LayoutType { get; set; }
		public LayoutSubTypeEnum LayoutSubType { get; set; }
		public int ParentId { get; set; }
		public RecordTypeEnum ParentType { get; set; }
		public bool SaveLayout { get; set; }
		/// <summary>
		/// The filter argument is ignored and Filters keeps its current value.
		/// </summary>
		public void ParsePassedFilter(string filter)
		{

		}

		public bool GetLastLine { get; set; }
		public bool ShowSortListInLayoutEditor { get; set; }
		public bool ShowSearchByListInLayoutEditor { get; set; }
		public string SearchBy { get; set; }
		public Dictionary<string, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem>> LookupLists { get; set; }

		/// <summary>
		/// No display preparation happens, so HTML stays null unless a caller sets it.
		/// </summary>
		public void PrepareListForDisplay()
		{

		}
		public void SetListData(bool start)
		{

		}

		public List<LineItem> ItemsList { get; set; }

		public bool HasInlineEditableColumns { get; set; }

	}
}
