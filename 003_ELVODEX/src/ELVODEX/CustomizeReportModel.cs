/*
 * Edits a saved or in-progress report definition (an NCReport held in Data) against the static
 * catalog of tables, columns and joins in a ReportGrouping. The constructor gets the report in one
 * of three ways: a new report for a group, a stored report, or JSON kept in the web session under
 * a key. The public methods then add, remove and move tables, columns, filters, sorts and
 * sections, keeping them in step. Most changes end with ReorderColumnsAndSorts or with
 * ToggleTables plus a JSON copy of Data, so that the caller gets both the updated model and which
 * tables are selectable. FixReport validates pivot columns and filter values before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel.DataAnnotations;

using FenneNix;
using Newtonsoft.Json;

namespace ELVODEX
{
    /// <summary>
    /// Page model for the report customization screen; Data holds the report definition being
    /// edited and Grouping holds the catalog it is checked against.
    /// </summary>
    public class CustomizeReportModel : AppPageModel
    {
        /// <summary>
        /// Exactly one source is used, in this order: a non-zero groupId starts a new report,
        /// otherwise a non-zero reportId loads a stored report, otherwise key must name a session
        /// entry holding the report as JSON. Whatever the source, Identifier is then rewritten as
        /// [groupId, reportId, key] so later requests can rebuild the model from it.
        /// </summary>
        public CustomizeReportModel(int groupId = 0, int reportId = 0, string key = "", bool refresh = false, bool loadLookup = true)
        {
            Init();
            Refresh = refresh;
            if (groupId != 0)
            {
                Grouping = UIHelper.GetGrouping(AppSession, groupId);
                Data = new NCReport(AppSession, Grouping);
            }
            else if (reportId != 0)
            {
                var srvReport = new SavedReportService(AppSession);
                Report = srvReport.Load(reportId);
                Data = new NCReport(AppSession, Report);
                groupId = Data.GetGrouping().Id;
                Grouping = UIHelper.GetGrouping(AppSession, groupId);
            }
            else
            {
                // With neither id nor key there is nothing to load, so construction fails here.
                if (key.Length == 0) throw new Exception(FenneNix.Resources.ValidationErrors.IdCannotBeFound);
                // The session entry must already exist, since ToString is called on it directly.
                var json = System.Web.HttpContext.Current.Session[key].ToString();
                Data = JsonHelper.ToObjectAuto<NCReport>(json);
                // Session keys have the form "groupId_guid" (see the format built below), so the
                // part before the first underscore is the group id.
                var parts = key.Split('_');
                Grouping = UIHelper.GetGrouping(AppSession, Convert.ToInt32(Convert.ToInt32(parts[0])));
                groupId = Grouping.Id;
                Data.EnableProcessing(AppSession, Grouping);
                // The stored report id travels inside the serialized report as its second
                // identifier, so the saved report can be reloaded alongside the session copy.
                reportId = Convert.ToInt32(Data.Identifier[1]);
                if (reportId != 0)
                {
                    var srvReport = new SavedReportService(AppSession);
                    Report = srvReport.Load(reportId);
                }
            }

            // A fresh key such as "12_<guid>" is only made when none was passed in, so a
            // session-based model keeps its existing key.
            if (key.Length == 0)
                key = string.Format("{0}_{1}", groupId, Guid.NewGuid().ToString());

            // Index 0 is read back by the NCReport constructor and index 1 by the session path
            // above, so the order of these three slots must stay fixed.
            Data.Identifier[0] = groupId.ToString();
            Data.Identifier[1] = reportId.ToString();
            Data.Identifier[2] = key;

            // The dictionary is created before LoadLookupLists runs, because that method only adds
            // to it.
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            FixTableAliasDisplay();
            FixFilters();
            if (loadLookup)
                LoadLookupLists();
        }

        /// <summary>
        /// Rebuilds the model from a posted NCReport. Grouping is reloaded from Identifier[0]
        /// because it is excluded from JSON. This path does not run FixFilters or create
        /// LookupLists.
        /// </summary>
        public CustomizeReportModel(NCReport model)
        {
            Init();
            Data = model;
            Grouping = UIHelper.GetGrouping(AppSession, Convert.ToInt32(model.Identifier[0]));
            Data.EnableProcessing(AppSession, Grouping);
            FixTableAliasDisplay();
        }

        /// <summary>
        /// Shared setup for both constructors: fixes the menu and page title and hides the side
        /// menu.
        /// </summary>
        private void Init()
        {
            MenuId = MenuConst.REPORT_CUSTOMIZE;
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession);
            HideSideMenu = true;

            // Each notification is registered with a Title equal to its resource name, so the page
            // can find the message by that name.
            Messages.Add(new Notification { Message = Resources.UIMsgs.EnterNewReportName, Title = "EnterNewReportName" });
            Messages.Add(new Notification { Message = Resources.UIMsgs.NameCannotBeBlank, Title = "NameCannotBeBlank" });
            Messages.Add(new Notification { Message = Resources.UIMsgs.DragIntoTheBox, Title = "DragIntoTheBox" });

        }

        public NCReport Data { get; set; }
        /// <summary>
        /// Stays null unless a non-zero report id was found, either passed in or read from the
        /// session copy's identifier.
        /// </summary>
        public SavedReport Report { get; set; }

        /// <summary>
        /// Excluded from serialization. Any code that rebuilds the model from JSON must look the
        /// grouping up again, as the NCReport constructor does.
        /// </summary>
        [JsonIgnore]
        public ReportGrouping Grouping { get; set; }

        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }

        /// <summary>
        /// Fills the dropdown sources used by the editor, keyed by field name. Dictionary.Add
        /// rejects repeated keys, so calling this twice on one instance throws ArgumentException.
        /// </summary>
        public void LoadLookupLists()
        {
            LookupLists.Add("RenderType", EnumHelper<ReportRenderTypeEnum>.GetSelectList());
            LookupLists.Add("SummaryFunction", EnumHelper<ColumnSummaryTypeEnum>.GetSelectList());
            LookupLists.Add("SortDirection", EnumHelper<SortDirEnum>.GetSelectList());
            LookupLists.Add("DateDisplayInterval", EnumHelper<DisplayDateIntervalEnum>.GetSelectList());
            LookupLists.Add("Operator", UIHelper.GetStaticList("FilterOpEnum", SessionHelper.GetSessionInfo()));
            LookupLists.Add("DateMacro", UIHelper.GetStaticList("DateMacroEnum", SessionHelper.GetSessionInfo()));
            LookupLists.Add("PivotColumn", EnumHelper<PivotColumnEnum>.GetSelectList());

        }

        //AddTable user selects a table to join from the "add table" dialog
        public AddRemoveColumnsResults AddTable(string dataSource)
        {
            // Adds the grouping table dataSource to the report and picks a join for it. The first
            // table needs no join. A table not yet in the report uses the first of its joins that
            // points at any table already in the report. A table already present is added again
            // through a different join whose target is in the report and which is not yet used. If
            // no join fits, a UIException lists the tables it could join to.
            var joinedTo = new List<string>();
            var results = new AddRemoveColumnsResults();

            // Grouping.DataSources is the catalog; Data.DataSources holds the report's references
            // to it, and one catalog table can be referenced more than once through different
            // joins.
            var table = Grouping.DataSources.Where(s => s.Key == dataSource).FirstOrDefault();

            var rptTable = Data.DataSources.Where(d => d.SourceKey == table.Key).FirstOrDefault();
             

            //table has not been added to report columns yet
            if (rptTable == null)
            {
                //if it is the first table, add it 
                if(Data.DataSources.Count == 0)
                {
                    // An empty JoinKey marks the base table. ToggleTables treats the first
                    // reference as this base.
                    rptTable = new ReportDataSourceRef { JoinKey = string.Empty, SourceKey = table.Key };
                    Data.DataSources.Add(rptTable);
                }
                else
                {
                    // Outer order matters: report tables are tried in their list order, and for
                    // each one the new table's joins in catalog order, so the earliest match wins.
                    foreach(var srcRef in Data.DataSources)
                    {
                        var tableToJoin = srcRef.SourceKey;
                        //table joins are key="PropertyName|Source", where Source is the joined to table
                        foreach (var join in table.Joins)
                        {
                            // Join keys have the form "PropertyName|Source", so element 1 is the
                            // key of the table being joined to.
                            var key = join.Key;
                            var joinSource = key.Split('|')[1];
                            if (joinSource == tableToJoin)
                            {
                                //a valid join exists, add it to the report
                                rptTable = new ReportDataSourceRef { JoinKey = key, SourceKey = table.Key };
                                break;
                            }
                            else
                            {
                                //keep track of tables that this table can be joined to
                                var jointoTable = Grouping.DataSources.Where(g => g.Key == joinSource).FirstOrDefault();
                                // Collects each join target's display name once, for the error
                                // message when nothing matches.
                                if (joinedTo.Where(s => s == jointoTable.DisplayName).Count() == 0)
                                    joinedTo.Add(jointoTable.DisplayName);
                            }
                        }

                        // Stops scanning the other report tables once a join has been chosen.
                        if (rptTable != null)
                            break;
                    }
                    if (rptTable != null)
                        Data.DataSources.Add(rptTable);
                }
            }
            else  //table has already been added to report columns
            {
                // Second reference to a table already in the report: a join is usable only if its
                // target is in the report and no reference built from "tableKey?joinKey" exists
                // yet.
                foreach (var join in table.Joins)
                {
                    var joinkey = join.Key;
                    var joinSource = joinkey.Split('|')[1];

                    //if the joined to table is already added to report columns
                    if (Data.DataSources.Where(d => d.SourceKey == joinSource).FirstOrDefault() != null)
                    {
                        // Report reference keys are matched as "SourceKey?JoinKey", which is how
                        // an alternate join of the same table is recognized.
                        rptTable = Data.DataSources.Where(s => s.Key == string.Format("{0}?{1}", table.Key, joinkey)).FirstOrDefault();
                        if (rptTable != null)
                            continue;
                        rptTable = new ReportDataSourceRef { JoinKey = joinkey, SourceKey = table.Key };
                        Data.DataSources.Add(rptTable);
                        break;
                    }
                    else  //the joined to table is not already added to report columns
                    {
                        //keep track of tables that this table can be joined to
                        var jointoTable = Grouping.DataSources.Where(g => g.Key == joinSource).FirstOrDefault();
                        if (joinedTo.Where(s => s == jointoTable.DisplayName).Count() == 0)
                            joinedTo.Add(jointoTable.DisplayName);
                    }
                }

            }

            // For example, if the table could only join to "Orders" or "Customers", the message
            // gets "Orders or Customers" (with the localized Or) as its second argument.
            if (rptTable == null)
                throw new UIException(string.Format(Resources.MiscLabels.NoValidJoins, table.DisplayName, joinedTo.ToArray().Aggregate((c, n) => c + " " + Resources.MiscLabels.Or + " " + n)));

            //realign sourceToggle
            FixTableAliasDisplay();
            // Aliases are assigned first so that the new reference has a display name before the
            // results are built.
            ToggleTables(results);
            results.Model = JsonHelper.ToJSONAuto<NCReport>(Data);
            return results;
        }

        /// <summary>
        /// Removes one report table reference by its exact key and then drops every column, filter
        /// and sort that pointed at that key. First throws if the key is not present.
        /// </summary>
        public AddRemoveColumnsResults DeleteTable(string dataSourceKey)
        {
            var rptTable = Data.DataSources.Where(d => d.Key == dataSourceKey).First();
            Data.DataSources.Remove(rptTable);

            // Cleanup must run after the removal, and it matches only on this exact reference key.
            ReactToDeletedDataSource(dataSourceKey);
            var results = new AddRemoveColumnsResults();

            ToggleTables(results);
            results.Model = JsonHelper.ToJSONAuto<NCReport>(Data);
            return results;
        }

        /// <summary>
        /// Adds a column for propertyName from the report table reference dataSourcekey. The
        /// property is checked against the catalog table behind that reference, and the column gets
        /// a new GUID key.
        /// </summary>
        public AddRemoveColumnsResults AddColum(string propertyName, string dataSourcekey)
        {
            var results = new AddRemoveColumnsResults();

            var reportTable = Data.DataSources.Where(s => s.Key == dataSourcekey).FirstOrDefault();
            var grpTable = Grouping.DataSources.Where(s => s.Key == reportTable.SourceKey).FirstOrDefault();
            var column = grpTable.Columns.Where(p => p.Key == propertyName).FirstOrDefault();

            // The column refers to the report reference key rather than the catalog table, so two
            // references to one table give two distinct columns.
            var col = new ReportColumn { ReportDataSourceKey = reportTable.Key, PropertyName = column.Key };
            col.Key = Guid.NewGuid().ToString();
            Data.Columns.Add(col);
            ToggleTables(results);
            results.Model = JsonHelper.ToJSONAuto<NCReport>(Data);
            return results;
        }

        /// <summary>
        /// Removes a column and clears everything tied to it: columns grouped under it lose their
        /// section, and matching sorts lose IsRequired so DeleteSort will accept them later.
        /// </summary>
        public AddRemoveColumnsResults DeleteColum(string key)
        {
            var col = Data.Columns.Where(c => c.Key == key).FirstOrDefault();

            // If the removed column was a section, its members fall back to regular columns.
            foreach (var sec in Data.Columns.Where(d => d.SectionKey == key))
                sec.SectionKey = string.Empty;
            // Sorts are matched by property and reference key, since sorts do not store the column
            // key.
            foreach (var srt in Data.Sorts.Fields.Where(v => (v.PropertyName == col.PropertyName && v.ReportDataSourceKey == col.ReportDataSourceKey)))
                srt.IsRequired = false;
            Data.Columns.Remove(col);

            // Rebuilds column and sort order now that the section layout may have changed.
            ReorderColumnsAndSorts();
            var results = new AddRemoveColumnsResults();

            ToggleTables(results);
            results.Model = JsonHelper.ToJSONAuto<NCReport>(Data);
            return results;
        }

        /// <summary>
        /// Moves a column to a drop position measured in the list as it was before the move. With
        /// [A,B,C,D], moving A to 3 removes A to give [B,C,D], lowers the index to 2, and yields
        /// [B,C,A,D]. Sections are then regrouped, so the final position can differ.
        /// </summary>
        public void MoveColum(string key, int new_index)
        {
            var oldCol = Data.Columns.Where(c => c.Key == key).FirstOrDefault();
            int old_index = Data.Columns.IndexOf(oldCol);
            //no position changed return
            if (old_index == new_index) return;

            // The removal shifts later items down by one, which is why a forward target index is
            // lowered next.
            Data.Columns.RemoveAt(old_index);
            if (new_index > old_index) new_index--;
            Data.Columns.Insert(new_index, oldCol);
            ReorderColumnsAndSorts();
        }


        //addFilter filters on ReportDataSourceRef.Key and not the data source which would have been more convenient and backward compatable.
        public void AddFilter(string propertyName, string dataSource)
        {
            // dataSource is a report reference key of the form "SourceKey?JoinKey", and the
            // catalog table is the part before '?'. The filter stores the full reference key, so
            // filters on different joins of one table stay separate.
            var parts = dataSource.Split('?');
            var source = parts[0];

            var table = Grouping.DataSources.Where(s => s.Key == source).FirstOrDefault();
            var column = table.Columns.Where(p => p.Key == propertyName).FirstOrDefault();

            var refTable = Data.DataSources.Where(d => d.SourceKey == table.Key).FirstOrDefault();

            var fld = new FilterField { PropertyName = propertyName, ReportDataSourceKey = dataSource };

            fld.FieldType = DataServiceHelper.GetDataTypeByString(column.DataType);
            // Entity references and enums default to "is not null", which needs no value.
            if(column.DataType == "EntityRef" || column.IsEnum)
                fld.Operator = FilterOpEnum.ncNotIsNull;  
            if(fld.FieldType == DataTypeEnum.ncYesNo)
                fld.FilterValueArray = "1";

            // Each filter gets its own GUID key, which DeleteFilter looks it up by.
            fld.Key = Guid.NewGuid().ToString();
            fld.FilterValueArray = string.Empty;
            Data.Filters.Fields.Add(fld);
        }

        /// <summary>
        /// Removes a filter by key. Hidden filters are treated as required and cannot be removed.
        /// </summary>
        public void DeleteFilter(string key)
        {
            var fld = Data.Filters.Fields.Where(c => c.Key == key).FirstOrDefault();
            // Raises a Required message that names the filter label.
            if (fld.IsHidden)
                throw new UIException(string.Format(FenneNix.Resources.ValidationErrors.Required, Resources.MiscLabels.Filter));
            Data.Filters.Fields.Remove(fld);
        }

        /// <summary>
        /// Adds an ascending sort for a property of a report reference. Duplicates by property and
        /// reference are rejected, unless bypassdupcheck is set. In that case an existing sort is
        /// only marked required, or the new one is created as required. AddSection uses this so
        /// section sorts cannot be deleted.
        /// </summary>
        public void AddSort(string propertyName, string dataSource, bool bypassdupcheck = false)
        {
            var sort = new SortField { PropertyName = propertyName, ReportDataSourceKey = dataSource, Direction = SortDirEnum.Asc };
            if (Data.Sorts.Fields.Where(s => s.PropertyName == propertyName && s.ReportDataSourceKey == dataSource).Count() > 0)
            {
                // With the bypass, the existing sort is reused instead of adding a second one.
                if (bypassdupcheck)
                {    
                    Data.Sorts.Fields.Where(s => s.PropertyName == propertyName && s.ReportDataSourceKey == dataSource).FirstOrDefault().IsRequired = true;
                    return;
                }
                throw new UIException(Resources.UIMsgs.ReportSortAlreadyAdded);
            }

            // Required sorts are the ones DeleteSort refuses to remove.
            if (bypassdupcheck)
                sort.IsRequired = true;
            sort.Key = Guid.NewGuid().ToString();
            Data.Sorts.Fields.Add(sort);
        }

        /// <summary>
        /// Same drop-position rule as MoveColum. ReorderColumnsAndSorts then puts section sorts
        /// back in front, outside pivot mode.
        /// </summary>
        public void MoveSort(string key, int new_index)
        {
            var oldSort = Data.Sorts.Fields.Where(c => c.Key == key).FirstOrDefault();
            int old_index = Data.Sorts.Fields.IndexOf(oldSort);
            //no position changed return
            if (old_index == new_index) return;

            Data.Sorts.Fields.RemoveAt(old_index);
            if (new_index > old_index) new_index--;
            Data.Sorts.Fields.Insert(new_index, oldSort);
            ReorderColumnsAndSorts();
        }

        /// <summary>
        /// Removes a sort by key. Sorts marked required by a section cannot be removed until the
        /// section is undone.
        /// </summary>
        public void DeleteSort(string key)
        {
            var sort = Data.Sorts.Fields.Where(c => c.Key == key).FirstOrDefault();
            if (sort.IsRequired)
                throw new UIException(string.Format(FenneNix.Resources.ValidationErrors.Required, Resources.MiscLabels.Sort));
            Data.Sorts.Fields.Remove(sort);
        }

        #region
        /// <summary>
        /// Turns a column into a section heading. A section's SectionKey is its own key, which
        /// keeps it out of the unsectioned group during reordering.
        /// </summary>
        public void AddSection(string key)
        {
            var col = Data.Columns.Where(c => c.Key == key).FirstOrDefault();
            col.IsSection = true;
            col.SectionKey = col.Key;
            // Pivot reports do not use sorts (ChangeRenderType clears them), so no section sort is
            // added there.
            if(Data.RenderType != FenneNix.ReportRenderTypeEnum.Pivot)
                AddSort(col.PropertyName, col.ReportDataSourceKey, true);
            ReorderColumnsAndSorts();
        }

        /// <summary>
        /// Sets which section the target column belongs to. An empty source undoes the target's
        /// section, target equal to source makes it a section, and any other value puts it under
        /// that section.
        /// </summary>
        public void AssignSection(string target, string source)
        {
            var col = Data.Columns.Where(c => c.Key == target).FirstOrDefault();
            col.SectionKey = source;

            // Undoing a section releases its member columns and its required sort.
            if (string.IsNullOrEmpty(source))
            {
                col.IsSection = false;
                foreach (var sec in Data.Columns.Where(d => d.SectionKey == target))
                    sec.SectionKey = string.Empty;
                //turn off hidden
                foreach (var srt in Data.Sorts.Fields.Where(v=> (v.PropertyName == col.PropertyName && v.ReportDataSourceKey == col.ReportDataSourceKey)))
                    srt.IsRequired = false;
            }
            else if(target == source)
            {
                // AddSection already reorders, so this branch returns before the reorder below.
                col.IsSection = true;
                AddSection(target);
                return;
            }
            ReorderColumnsAndSorts();
        }

        /// <summary>
        /// Returns the join choices for a report reference "SourceKey?JoinKey": the current join
        /// first and selected, then every other join of that catalog table whose target is in the
        /// report and which no reference uses yet. Each entry is labeled "TargetTable-Property", or
        /// just the target name if the property is not a column of the target. The base table,
        /// which has an empty join, gets no entries.
        /// </summary>
        public List<SelectListItem> GetJoins(string dataSource)
        {
            var lst = new List<SelectListItem>();

            // A reference with no join part gives an empty key here, and the list stays empty.
            var parts = dataSource.Split('?');
            string key = parts[1];

            if (key != null && key.Length > 0)
            {
                // The current choice keeps the whole reference key as its value; the alternatives
                // are built in the same "SourceKey?JoinKey" form.
                lst.Add(new SelectListItem { Selected = true, Value = dataSource });

                var dataSrc = Grouping.DataSources.Where(s => s.Key == parts[0]).FirstOrDefault();
                foreach (var join in dataSrc.Joins)
                {
                    if (key == join.Key)
                        continue;

                    var joinKeyParts = join.Key.Split('|');

                    // A join is offered only if no reference already uses it and its target table
                    // is present in the report.
                    if (Data.DataSources.Where(d => d.JoinKey == join.Key).FirstOrDefault() == null && Data.DataSources.Where(d => d.SourceKey == joinKeyParts[1]).Count() > 0)
                        lst.Add(new SelectListItem { Selected = false, Value = string.Format("{0}?{1}", dataSrc.Key, join.Key) });
                }
            }

            // Labels are resolved through the report's own grouping, and First throws if a join
            // target is not in it.
            var grp = Data.GetGrouping();
            foreach (var l in lst)
            {
                //secondary join key table parts[1] is the related table of the property (secondary) or $self.
                var parts1 = l.Value.Split('?');
                var keys = parts1[1].Split('|');
                var propPart = keys[0];
                var sourcePart = keys[1];

                // The join's source part names the target table, and its property part is looked
                // up among that table's columns.
                var t = grp.DataSources.Where(s => s.Key == sourcePart).First();
                var c = t.Columns.Where(c1 => c1.Key == propPart).FirstOrDefault();
                // A property that is not a column of the target (for example the $self case) gets
                // the bare table name.
                if(c == null)
                    l.Text = t.DisplayName;
                else
                    l.Text = string.Format("{0}-{1}", t.DisplayName, c.DisplayName);
            }
            return lst;
        }

        /// <summary>
        /// Returns the label of the reference's current join, which GetJoins lists first with the
        /// reference key as its value. An empty joinKey, as on the base table, gives an empty
        /// string.
        /// </summary>
        public string GetJoinDisplayString(string dataSource, string joinKey)
        {
            if (string.IsNullOrEmpty(joinKey))
                return string.Empty;

            var joins = GetJoins(dataSource);
            // Matched on the reference key, so the result is the entry for the join that reference
            // already has.
            var join = joins.Where(v => v.Value == dataSource).FirstOrDefault();
            if (join == null)
                return string.Empty;

            return join.Text;
        }

        /// <summary>
        /// Switches a report table to another join. Columns, filters and sorts that pointed at
        /// oldJoin are repointed to newJoin, and the reference's JoinKey becomes the part of
        /// newJoin after '?'.
        /// </summary>
        public AddRemoveColumnsResults ChangeJoin(string oldJoin, string newJoin)
        {
            //re-assign the new join
            foreach (var c in Data.Columns.Where(c => c.ReportDataSourceKey == oldJoin))
            {
                c.ReportDataSourceKey = newJoin;
            }
            // The reference itself is still found under its old key, so this must match oldJoin
            // exactly.
            Data.DataSources.Where(d => d.Key == oldJoin).FirstOrDefault().JoinKey = newJoin.Split('?')[1];

            foreach (var f in Data.Filters.Fields.Where(g => g.ReportDataSourceKey == oldJoin))
            {
                f.ReportDataSourceKey = newJoin;
            }

            foreach (var s in Data.Sorts.Fields.Where(g => g.ReportDataSourceKey == oldJoin))
            {
                s.ReportDataSourceKey = newJoin;
            }

            var results = new AddRemoveColumnsResults();

            ToggleTables(results);
            results.Model = JsonHelper.ToJSONAuto<NCReport>(Data);
            return results;
        }

        /// <summary>
        /// Changing to or from Pivot rebuilds sorts. Entering pivot removes all sorts. Leaving
        /// pivot adds one sort per section column, with a new key and without IsRequired set. Any
        /// other change only sets the type and reorders.
        /// </summary>
        public void ChangeRenderType(ReportRenderTypeEnum renderType)
        {
            if (Data.RenderType == renderType)
                return;

            ReportRenderTypeEnum currentRType = Data.RenderType;

            // Pivot mode orders by its axis roles instead of sorts, so the sort list is dropped
            // entirely.
            if (renderType == ReportRenderTypeEnum.Pivot)
            {
                Data.Sorts.Fields.Clear();
            }
            else if (currentRType == ReportRenderTypeEnum.Pivot)
            {
                // Leaving pivot: section columns get sort fields again, because non-pivot sections
                // rely on them for grouping.
                foreach (var col in Data.Columns.Where(c => c.IsSection))
                {
                    Data.Sorts.Fields.Add(new SortField { ReportDataSourceKey = col.ReportDataSourceKey, PropertyName = col.PropertyName, Key = Guid.NewGuid().ToString() });
                }
            }

            Data.RenderType = renderType;
            ReorderColumnsAndSorts();
        }

        /// <summary>
        /// Fills results.SourceToggle with the catalog tables the UI should disable. The base table
        /// and any table with a lower DisplayOrder are disabled. So is any later table that has no
        /// join to the base. A disabled table is enabled again if it joins to a table that is still
        /// enabled. Last, a remaining table is disabled if it has no joins or all of its joins are
        /// already in the report.
        /// </summary>
        public void ToggleTables(AddRemoveColumnsResults results) 
        {
            if (Data.DataSources.Count == 0)
                return;

            //By Convention, first in DataSources is $self
            var firstone = Data.DataSources.FirstOrDefault();
            // The base table itself can never be added again from the toggle list.
            results.SourceToggle.Add(new SourceToggleUI { Key = firstone.SourceKey, IsDisabled = true });

            //Grouping.DataSources, the static list of sources, contains the order.
            var table = Grouping.DataSources.Where(d => d.Key == firstone.SourceKey).FirstOrDefault();

            //turn off any tables that are not directly joined to 
            if (table.DisplayOrder != 1)
            {
                // Tables that come before the base in catalog order are all disabled.
                foreach (var src in Grouping.DataSources.Where(f => f.DisplayOrder < table.DisplayOrder).OrderBy(t => t.DisplayOrder))
                {
                    results.SourceToggle.Add(new SourceToggleUI { Key = src.Key, IsDisabled = true });
                }
            }
            // A later table stays enabled only if one of its joins targets the base table itself.
            foreach (var src in Grouping.DataSources.Where(f => f.DisplayOrder > table.DisplayOrder).OrderBy(t => t.DisplayOrder))
            {
                //this filters out tables that are not joined from the table just added to the report
                var found = false;

                foreach (var join in src.Joins)
                {
                    //joins are Key = "PropertyName|Source" 
                    //          value=attribute, doesnt seem to matter for our purposes
                    var joinSource = join.Key.Split('|')[1];

                    if (joinSource == table.Key)  
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    results.SourceToggle.Add(new SourceToggleUI { Key = src.Key, IsDisabled = true });
            }

            //Now Toggle the report builder table builder UI
            //Join any remaining non related tables from sourceToggleUI
            var unrelatedTables = Grouping.DataSources.Where(src => !results.SourceToggle.Where(d => d.IsDisabled).Select(d => d.Key).Contains(src.Key));
            // connectingTables holds the catalog tables that currently have a toggle entry.
            // unrelatedTables is a deferred query, so each check below sees any entries already
            // re-enabled in this loop.
            var connectingTables = Grouping.DataSources.Join(results.SourceToggle, src => src.Key, t => t.Key, (src, t) => src);

            foreach (var src in connectingTables)
            {
                foreach (var join in src.Joins)
                {
                    var joinKey = join.Key;
                    var parts = joinKey.Split('|');
                    var joinSource = parts[1];

                    // A disabled table becomes enabled again once it joins to any table that is
                    // not disabled.
                    if (unrelatedTables.Where(s => s.Key == joinSource).FirstOrDefault() != null)
                    {
                        results.SourceToggle.Where(t => t.Key == src.Key).FirstOrDefault().IsDisabled = false;
                        break;
                    }
                }
                
            }

            //turn off  tables w/o joins
            unrelatedTables = Grouping.DataSources.Where(src => !results.SourceToggle.Where(d => d.IsDisabled).Select(d => d.Key).Contains(src.Key));
            // The query is rebuilt after re-enabling and now covers every table that is not
            // disabled, including those with no toggle entry at all.
            foreach (var tlb in unrelatedTables)
            {
                var colSource = Grouping.DataSources.Where(d => d.Key == tlb.Key).FirstOrDefault();

                // A table with no joins can never be linked, so it is disabled outright.
                bool colSourceCanBeDetached = colSource.Joins.Count < 1;
                if (!colSourceCanBeDetached)
                {
                    //to eligible even though there are joins in grouping check that it is not in the report builder.
                    int cnt = 0;
                    // Counts how many of this table's joins already exist as "Key?JoinKey"
                    // references. For example, with two joins both present the count reaches 2,
                    // and 2-2<1 marks the table as spent; with only one present it stays enabled.
                    foreach (var join in colSource.Joins)
                    {
                        var jk = join.Key;
                        var datasourcekey = string.Format("{0}?{1}", colSource.Key, jk);
                        if (Data.DataSources.Where(d => d.Key == datasourcekey).Count() > 0)
                            cnt++;

                        //we dont want to detach eligible tables that have fk joins from them to other eligible tables.  
                        //note: to preserve backward compatability, i am not checking pk joins coming to the eligible table.
                        if ((colSource.Joins.Count - cnt) < 1)
                            colSourceCanBeDetached = true;
                    }

                }
                // Updates an existing toggle entry or adds a new disabled one, so each table has
                // at most one entry.
                if (colSourceCanBeDetached)
                {
                    var unrlate = results.SourceToggle.Where(t => t.Key == colSource.Key).FirstOrDefault();
                    if (unrlate == null)
                    {
                        unrlate = new SourceToggleUI { IsDisabled = true, Key = colSource.Key };
                        results.SourceToggle.Add(unrlate);
                    }
                    else
                    {
                        unrlate.IsDisabled = true; ;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the checks before saving. Each one throws a UIException, so a pivot layout error is
        /// reported before any filter errors.
        /// </summary>
        public void FixReport()
        {
            ValidateColumns();
            ValidateFilters();
        }

        /// <summary>
        /// Fills in missing TableAliasDisplay and JoinLabel values. References to the same catalog
        /// table are numbered in list order: the first gets the table name, later ones "Name-2",
        /// "Name-3" and so on. Values that are already set are kept but still count toward the
        /// numbering.
        /// </summary>
        private void FixTableAliasDisplay()
        {
            var lstAliases = new List<string>();
            foreach (var source in Data.DataSources)
            {
                if (!lstAliases.Contains(source.SourceKey))
                {
                    // The counter starts over for each distinct SourceKey, and lstAliases makes
                    // sure each group is handled only once.
                    int loopnum = 1;
                    foreach (var sub in Data.DataSources.Where(r => r.SourceKey == source.SourceKey))
                    {
                        if (string.IsNullOrEmpty(sub.TableAliasDisplay))
                        {
                            // For example, a second reference to a catalog table shown as "Orders"
                            // becomes "Orders-2".
                            var table = Grouping.DataSources.Where(s => s.Key == sub.SourceKey).FirstOrDefault();
                            //only first key should have tablename
                            if (loopnum == 1)
                                sub.TableAliasDisplay = table.DisplayName;
                            else
                                sub.TableAliasDisplay = string.Format("{0}-{1}", table.DisplayName, loopnum);
                        }
                        // JoinLabel reads "JoinedTable-ThisTable"; the base table has no join and
                        // gets none.
                        if (string.IsNullOrEmpty(sub.JoinLabel) && !string.IsNullOrEmpty(sub.JoinKey))
                        {
                            var parts = sub.JoinKey.Split('|');
                            var joinsource = parts[1];
                            var joint = Grouping.DataSources.Where(d => d.Key == joinsource).FirstOrDefault();
                            var t = Grouping.DataSources.Where(s => s.Key == source.SourceKey).FirstOrDefault();
                            sub.JoinLabel = string.Format("{0}-{1}", joint.DisplayName, t.DisplayName);
                        }
                        loopnum++;
                    }
                    lstAliases.Add(source.SourceKey);
                }
            }
        }

        /// <summary>
        /// Checks every filter and collects all problems into one newline-separated message, then
        /// throws it as a single UIException. Date filters are only checked for the SpecificDate
        /// macro. Other filters, unless they are null checks, need a value, and that value must be
        /// numeric when the type is not string, entity reference or select.
        /// </summary>
        private void ValidateFilters()
        {
            string msg = string.Empty;
            foreach (var fld in Data.Filters.Fields)
            {
                var gTable = Grouping.DataSources.Where(d => d.Key == fld.ReportDataSourceKey.Split('?')[0]).FirstOrDefault();
                var col = gTable.Columns.Where(c => c.Key == fld.PropertyName).FirstOrDefault();

                // Date filters using other macros carry no typed value and pass unchecked.
                if (fld.FieldType == DataTypeEnum.ncDate || fld.FieldType == DataTypeEnum.ncDatetime)
                {
                    if (fld.DateMacro == DateMacroEnum.SpecificDate)
                    {
                        if (fld.FilterValueArray == null || fld.FilterValueArray.Length == 0)
                        {
                            if (msg.Length > 0)
                                msg += Environment.NewLine;
                            msg += string.Format(FenneNix.Resources.ValidationErrors.FilterNoValue, col.DisplayName);
                        }
                        else
                        {
                            // Date values are comma-separated; empty parts are skipped and every
                            // other part must parse as a date.
                            var values = fld.FilterValueArray.Split(',');
                            for (int j = 0; j < values.Length; j++)
                            { 
                                if (values[j].Length > 0 && !ReflectionHelper.IsDate(values[j]))
                                {
                                    if (msg.Length > 0)
                                        msg += Environment.NewLine;
                                    msg += string.Format(FenneNix.Resources.ValidationErrors.FilterNotADate, col.DisplayName);
                                }
                            }
                        }
                    } 
                }
                else if (fld.Operator != FilterOpEnum.ncIsNull && fld.Operator != FilterOpEnum.ncNotIsNull)
                {
                    // The null and not-null operators work without a value, so only other
                    // operators reach this check.
                    if (fld.FilterValueArray == null || fld.FilterValueArray.Length == 0)
                    {
                        if (msg.Length > 0)
                            msg += Environment.NewLine;
                        msg += string.Format(FenneNix.Resources.ValidationErrors.FilterNoValue, col.DisplayName);
                    }
                    else if (fld.FieldType != DataTypeEnum.ncString && fld.FieldType != DataTypeEnum.EntityRef
                            && fld.FieldType != DataTypeEnum.ncSelect &&  fld.Operator != FilterOpEnum.ncNotIsNull 
                            && fld.Operator != FilterOpEnum.ncIsNull && !ReflectionHelper.IsNumber(fld.FilterValueArray))
                    {
                        if (msg.Length > 0)
                            msg += Environment.NewLine;
                        msg += string.Format(FenneNix.Resources.ValidationErrors.FilterNotNumeric, col.DisplayName);
                    }
                }
            }

            // Thrown only after all filters are checked, so the user sees every problem at once.
            if (msg.Length > 0) { throw new UIException(msg); }
        }

        /// <summary>
        /// Pivot layouts need exactly one X column, exactly one total column and at least one Y
        /// column. Other render types pass.
        /// </summary>
        private void ValidateColumns()
        {
            //validate pivot table values
            if (Data.RenderType == ReportRenderTypeEnum.Pivot)
            {
                // A count of 0 or of 2 or more both fail here.
                if (Data.Columns.Where(c => c.PivotColumn == PivotColumnEnum.XCol).Count() != 1) { throw new UIException(Resources.MiscLabels.PivotPivotColumnRequired); }
                if (Data.Columns.Where(c => c.PivotColumn == PivotColumnEnum.TotalOfSums).Count() != 1) { throw new UIException(Resources.MiscLabels.PivotDataColumnRequired); }
                if (Data.Columns.Where(c => c.PivotColumn == PivotColumnEnum.YCol).Count() == 0) { throw new UIException(Resources.MiscLabels.PivotRowColumnRequired); }
            }
        }

        /// <summary>
        /// Removes references whose join targets have all left the report, then drops columns whose
        /// SourceKey no longer matches any reference, and filters whose reference key no longer
        /// exists. The first reference is made the base by clearing its JoinKey, and columns that
        /// used its key are pointed at its key again afterwards.
        /// </summary>
        private void ReactToDeletedDataSource_bak()
        {
            //ok, $self is the only item added when the grouping is selected.
            //when the table is remove, orphaned joins are removed as well.
            //when removed, any items linked to such joins are also removed and the results are communicated to the UI.

            var firstTable = Data.DataSources.FirstOrDefault();
            // JoinKey is read directly, so the first reference must exist and have a non-null
            // JoinKey.
            if (firstTable.JoinKey.Length > 0)
            {
                //update the table joins on self.
                string oldKey = firstTable.Key;
                firstTable.JoinKey = string.Empty;
                //update current reports where that table is being used.
                foreach (var col in Data.Columns.Where(c => c.ReportDataSourceKey == oldKey))
                {
                    col.ReportDataSourceKey = firstTable.Key;
                }
            }

            var sourcesToRemove = new List<string>();
            // Pairs each report reference with its catalog table so that the table's joins can be
            // checked.
            foreach (var src in Data.DataSources.Join(Grouping.DataSources,
                                    rRef => rRef.SourceKey,
                                    sRef => sRef.Key,
                                    (rRef, sRef) => new { sRef, rRef }))
            {
                if (src.rRef.JoinKey.Length > 0)
                {

                    var currentJoinSources = new List<string>();
                    foreach (var join in src.sRef.Joins)
                    {
                        var k = join.Key;
                        var joinSource = k.Split('|')[1];
                        if (joinSource != src.rRef.SourceKey)
                            currentJoinSources.Add(joinSource);
                    }

                    // If none of the other join targets is in the report, the reference is
                    // orphaned.
                    if (Data.DataSources.Where(d => currentJoinSources.Select(s => s).Contains(d.SourceKey)).Count() == 0)
                    {
                        sourcesToRemove.Add(src.sRef.Key);
                    }

                }
            }

            // Removal is by SourceKey, so every reference to an orphaned catalog table goes at
            // once.
            Data.DataSources.RemoveAll(d => sourcesToRemove.Select(c => c).Contains(d.SourceKey));

            //Filter columns
            var listOrphans = new List<ReportColumn>();
            // Columns are compared on SourceKey here, not on the reference key.
            foreach (var col in Data.Columns)
            {
                if (Data.DataSources.Where(d => d.SourceKey == col.SourceKey).Count() == 0)
                {
                    listOrphans.Add(col);
                }
            }

            foreach (var oc in listOrphans)
            {
                Data.Columns.Remove(oc);
            }

            var dataKeysToRemove = new List<string>();

            // Filters are compared on the full reference key.
            foreach (var fld in Data.Filters.Fields)
            {
                if (Data.DataSources.Where(s => s.Key == fld.ReportDataSourceKey).Count() == 0)
                {
                    dataKeysToRemove.Add(fld.ReportDataSourceKey);
                }
            }

            Data.Filters.Fields.RemoveAll(f => dataKeysToRemove.Select(c => c).Contains(f.ReportDataSourceKey));
        }

        /// <summary>
        /// Regroups columns so section headings come first, each followed by its members and then
        /// the unsectioned columns. Outside pivot, sorts are also reordered so each section's sort
        /// leads, in section order. In pivot, columns go X, total, Y sections with their Y members,
        /// then other Y columns, and sorts are left alone.
        /// </summary>
        private void ReorderColumnsAndSorts()
        {
            if (Data.RenderType != ReportRenderTypeEnum.Pivot)
            {
                // Only columns reached by the passes below go into the new list, which then
                // replaces Data.Columns.
                List<ReportColumn> newcols = new List<ReportColumn>();
                //First move Sections on top
                foreach (var sec in Data.Columns.Where(c => c.IsSection))
                {
                    newcols.Add(sec);
                    foreach (var c in Data.Columns.Where(c => c.Key != sec.Key && c.SectionKey == sec.Key))
                    {
                        newcols.Add(c);
                    }
                }

                //Now move regular columns
                foreach (var c in Data.Columns.Where(c => string.IsNullOrEmpty(c.SectionKey)))
                {
                    // A section column's SectionKey is its own key, so this pass never adds a
                    // section twice.
                    newcols.Add(c);
                }

                Data.Columns = newcols;

                //re-order sorts list.
                //This ensures that the coutning of sorts glyphs work better.
                //It also insures that sort fields are added before non sort fields on the database query
                //This will ensure that section fields cause sorting aggregate first.

                var newsorts = new List<SortField>();
                // Each section's sort is put first so that query sorting groups by sections before
                // any other sort field.
                foreach (var sec in Data.Columns.Where(c => c.IsSection))
                {
                    var fld = Data.Sorts.Fields.Where(s => s.PropertyName == sec.PropertyName && s.ReportDataSourceKey == sec.ReportDataSourceKey).FirstOrDefault();
                    if (fld != null)
                        newsorts.Add(fld);
                }

                // The remaining sorts keep their relative order after the section sorts.
                foreach (var fld in Data.Sorts.Fields.Where(s => !(newsorts.Select(o => o.Key).Contains(s.Key))))
                    newsorts.Add(fld);
                Data.Sorts.Fields = newsorts;
            }
            else
            {
                // Pivot ordering depends on PivotColumn roles; only columns whose role is X, total
                // or Y are placed.
                List<ReportColumn> newcols = new List<ReportColumn>();

                //Pivot X Axis
                var secs = Data.Columns.Where(c => c.PivotColumn == PivotColumnEnum.XCol).FirstOrDefault();
                // Only the first X column is kept here; ValidateColumns requires there to be
                // exactly one.
                if(secs != null)
                    newcols.Add(secs);

                //Pivot Aggregate
                secs = Data.Columns.Where(c => c.PivotColumn == PivotColumnEnum.TotalOfSums).FirstOrDefault();
                if (secs != null)
                    newcols.Add(secs);

                // Y sections come with their Y members, like the non-pivot grouping but limited to
                // Y columns.
                foreach (var sec in Data.Columns.Where(c => c.IsSection && c.PivotColumn == PivotColumnEnum.YCol))
                {
                    newcols.Add(sec);
                    foreach (var c in Data.Columns.Where(c => c.Key != sec.Key && c.SectionKey == sec.Key && c.PivotColumn == PivotColumnEnum.YCol))
                    {
                        newcols.Add(c);
                    }
                }

                //Now move regular columns
                foreach (var c in Data.Columns.Where(c => string.IsNullOrEmpty(c.SectionKey) && c.PivotColumn == PivotColumnEnum.YCol))
                {
                    // Y columns without a section come last.
                    newcols.Add(c);
                }

                Data.Columns = newcols;

            }
        }

        /// <summary>
        /// Deletes every column, filter and sort that refers to the exact reference key
        /// dataSourceKey. Other references, including ones joined through the removed table, are
        /// left alone.
        /// </summary>
        private void ReactToDeletedDataSource(string dataSourceKey)
        {
            var colRemovalList = new List<ReportColumn>();

            foreach (var col in Data.Columns)
            {
                if (col.ReportDataSourceKey == dataSourceKey)
                {
                    colRemovalList.Add(col);
                }
            }

            foreach (var oc in colRemovalList)
            {
                Data.Columns.Remove(oc);
            }

            // The collected list holds only copies of dataSourceKey, so RemoveAll removes exactly
            // the filters on that reference.
            var dataKeysToRemove = new List<string>();
            foreach (var fld in Data.Filters.Fields)
            {
                if(fld.ReportDataSourceKey == dataSourceKey)
                    dataKeysToRemove.Add(fld.ReportDataSourceKey);
            }
            Data.Filters.Fields.RemoveAll(f => dataKeysToRemove.Select(c => c).Contains(f.ReportDataSourceKey));

           
            dataKeysToRemove = new List<string>();
            foreach (var fld in Data.Sorts.Fields)
            {
                if (fld.ReportDataSourceKey == dataSourceKey)
                    dataKeysToRemove.Add(fld.ReportDataSourceKey);
            }

            Data.Sorts.Fields.RemoveAll(f => dataKeysToRemove.Select(c => c).Contains(f.ReportDataSourceKey));
            

        }
        /// <summary>
        /// Normalizes a loaded report: each filter gets display text built from its catalog column,
        /// and any filter, sort or column without a key gets a new GUID. The Move and Delete
        /// methods find items by these keys.
        /// </summary>
        private void FixFilters()
        {
            foreach (var f in Data.Filters.Fields)
            {
               f.FilterDisplayText = GetFilterDisplay(f);

               if (string.IsNullOrEmpty(f.Key))
                   f.Key = Guid.NewGuid().ToString();
            }

            foreach (var f in Data.Sorts.Fields)
            {
                if (string.IsNullOrEmpty(f.Key))
                    f.Key = Guid.NewGuid().ToString();
            }

            foreach (var f in Data.Columns)
            {
                if (string.IsNullOrEmpty(f.Key))
                    f.Key = Guid.NewGuid().ToString();
            }
        }

        public bool Refresh { get; set; }

        /// <summary>
        /// Returns [table alias, column display name] for a report reference key and property. Both
        /// must exist or a null dereference follows.
        /// </summary>
        public string[] GetTableAndPropDisplayName(string sourceKey, string propertyName)
        {
            string[] parts = { "", "" };

            var reporttable = Data.DataSources.Where(s => s.Key == sourceKey).FirstOrDefault();
            parts[0] = reporttable.TableAliasDisplay;
            var col = Grouping.DataSources.Where(d => d.Key == reporttable.SourceKey).FirstOrDefault().Columns.Where(c => c.Key == propertyName).FirstOrDefault();
            parts[1] = col.DisplayName;

            return parts;
        }

        /// <summary>
        /// Gives the "Alias-Column" label for a section key, based on the first column in list
        /// order whose SectionKey matches. After a non-pivot reorder that column is the section
        /// itself, because it sits ahead of its members. An empty or unmatched key gives an empty
        /// string.
        /// </summary>
        public string GetTableAndPropDisplayNameForSection(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            // Matches on SectionKey, which a section column shares with its members.
            var dcol = Data.Columns.Where(k => k.SectionKey == key).FirstOrDefault();
            if (dcol == null)
                return string.Empty;
            var reporttable = Data.DataSources.Where(s => s.Key == dcol.ReportDataSourceKey).FirstOrDefault();
            var col = Grouping.DataSources.Where(d => d.Key == reporttable.SourceKey).FirstOrDefault().Columns.Where(c => c.Key == dcol.PropertyName).FirstOrDefault();

            return string.Format("{0}-{1}", reporttable.TableAliasDisplay, col.DisplayName);
        }

        /// <summary>
        /// Builds a filter's display text from the catalog column behind the filter's reference key
        /// (the part before '?').
        /// </summary>
        private string GetFilterDisplay(FilterField fld)
        {
            var gTable = Grouping.DataSources.Where(d => d.Key == fld.ReportDataSourceKey.Split('?')[0]).FirstOrDefault();
            var col = gTable.Columns.Where(c => c.Key == fld.PropertyName).FirstOrDefault();
            return ListModelHelper.BuildFilterDisplayText(fld, new PropertyUnit { DisplayName = col.DisplayName, IsEnum = col.IsEnum, ParentDataType = col.DataType });
        }

        /// <summary>
        /// Dropdown of available sections. The blank first entry lets a column be taken out of a
        /// section through AssignSection with an empty source.
        /// </summary>
        public List<SelectListItem> GetSections()
        {
            var lst = new List<SelectListItem>();
            // An empty value is what AssignSection treats as "no section".
            lst.Add(new SelectListItem { Text = "", Value = ""});

            foreach (var srt in Data.Columns.Where(s => s.IsSection))
            {
                lst.Add(new SelectListItem() { Text = GetTableAndPropDisplayNameForSection(srt.Key), Value = srt.Key });
            }

            return lst;
        }

        /// <summary>
        /// Turns this report into a drill-down from a summary report. It first copies the summary's
        /// filters whose reference key exists here. Then, for each drilled value, it replaces any
        /// filter on that column with one matching the value. Each newFilters item's Key is a
        /// summary column key and its FilterValueArray is the clicked value.
        /// </summary>
        public void BuildDetailsReport(List<FilterField> newFilters, NCReport summaryRpt)
        {
            // Existing filters are discarded first, so the details report is filtered only by what
            // the summary supplies.
            Data.Filters.Fields.Clear();
            foreach (var fltr in summaryRpt.Filters.Fields)
            {
                if (Data.DataSources.Where(d => d.Key == fltr.ReportDataSourceKey).Count() > 0)
                {
                    Data.Filters.Fields.Add(fltr);
                }
            }

            foreach (var fld in newFilters)
            {
                // The summary column must exist for each key; its reference and property are used
                // to look up this report's reference.
                var col = summaryRpt.Columns.Where(f => f.Key == fld.Key).FirstOrDefault();
                if (Data.DataSources.Where(d => d.Key == col.ReportDataSourceKey).Count() > 0)
                {
                    //clean report
                    Data.Filters.Fields.RemoveAll(f => f.ReportDataSourceKey == col.ReportDataSourceKey && f.PropertyName == col.PropertyName);

                    // Catalog lookup uses the summary column's SourceKey to find the column's data
                    // type.
                    var lstTable = Grouping.DataSources.Where(s => s.Key == col.SourceKey).FirstOrDefault();
                    var cCol = lstTable.Columns.Where(c => c.Key == col.PropertyName).FirstOrDefault();

                    var filter = new FilterField { PropertyName = col.PropertyName, ReportDataSourceKey = col.ReportDataSourceKey, Key = fld.Key };
                    // A blank clicked value means the summary group was null, so the detail filter
                    // becomes "is null".
                    if (string.IsNullOrEmpty(fld.FilterValueArray))
                    {
                        filter.Operator = FilterOpEnum.ncIsNull;
                    }
                    else if (cCol.DataType.ToLower() == "datetime")
                    {
                        // The value must parse as a date. The filter covers the period from the
                        // start returned by GetBeginingOfPeriod for the column's display interval
                        // up to the clicked value.
                        var dt = Convert.ToDateTime(fld.FilterValueArray);
                        var interval = col.DateDisplayInterval;

                        filter.FieldType = DataTypeEnum.ncDatetime;
                        filter.DateMacro = DateMacroEnum.SpecificDate;
                        var s = DateTimeHelper.GetBeginingOfPeriod(dt, interval);

                        // Stored as "start,end" with SpecificDate, the same comma-separated form
                        // ValidateFilters checks.
                        filter.FilterValueArray = string.Format("{0},{1}", s, dt);
                    }
                    else
                    {
                        filter.Operator = FilterOpEnum.ncEqualTo;
                        filter.FilterValueArray = fld.FilterValueArray;
                    }
                    Data.Filters.Fields.Add(filter);

                }
            }


        }
    }
}
