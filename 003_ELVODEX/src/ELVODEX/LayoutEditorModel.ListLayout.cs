/*
 * Prepares list layouts for the layout editor and reads editor data posted back from a form.
 * SetDashBoardOpenTasksFilters appends hidden filters that limit a list to open items assigned to
 * the session's AO id. It also adds a due-date range chosen from the task-list mode kept in a
 * cookie. PrepareListLayout loads property units for the record and layout type, strips hidden
 * filters from NCListModel while flagging their units, then builds the editor's column and filter
 * select options from what remains. The two form readers deserialize JSON posted in the "model"
 * and "dc" fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELVODEX
{
    public partial class LayoutEditorModel : GenericEditorModel<SavedLayout>
    {
        // Set filters for dashboard open items model 
        private void SetDashBoardOpenTasksFilters(INCList nclistInfo)
        {
            nclistInfo.Filters.Fields.Add(new FilterField { PropertyName = "IsClosed", FilterValueArray = "0", FieldType = DataTypeEnum.ncYesNo, IsHidden = true });
            nclistInfo.Filters.Fields.Add(new FilterField { PropertyName = "AssignedToRef.Id", FilterValueArray = AppSession.AOId.ToString(), FieldType = DataTypeEnum.ncInt, IsHidden = true });

            // Also limit to activities
            if (nclistInfo.LayoutType == LayoutTypeEnum.GridInlineActivitiesAll)
                nclistInfo.Filters.Fields.Add(new FilterField { PropertyName = "BaseType", FilterValueArray = ((int)BaseTypeEnum.Activity).ToString(), FieldType = DataTypeEnum.ncInt, IsHidden = true });

            // The mode comes from a cookie, so it follows the user's last home task-list choice;
            // any value not matched below falls into the default case.
            ActivityListModeEnum mode = CookieHelper.GetCookiedHomeTaskListMode();

            var dateFilter = new FilterField { PropertyName = "DueDate", FieldType = DataTypeEnum.ncDate, IsHidden = true };
            nclistInfo.Filters.Fields.Add(dateFilter);
            DateTime now = AppSession.GetServerDateTime();
            switch (mode)
            {
                case ActivityListModeEnum.Overdue:
                    dateFilter.DateMacro = DateMacroEnum.Between;
                    // The leading comma leaves the lower bound empty, so Between becomes
                    // open-ended: everything due up to yesterday. On the 10th this gives ",9th".
                    dateFilter.FilterValueArray = "," + now.Date.AddDays(-1).ToShortDateString();
                    break;
                case ActivityListModeEnum.Next7Days:
                    dateFilter.DateMacro = DateMacroEnum.Between;
                    // On the 10th the range runs from the 10th to the 17th.
                    dateFilter.FilterValueArray = now.Date.ToShortDateString() + "," + now.Date.AddDays(7).ToShortDateString();
                    break;
                case ActivityListModeEnum.Next7DaysPlusOverdue:
                    dateFilter.DateMacro = DateMacroEnum.Between;
                    // Same upper bound as Next7Days but with an open lower bound, so overdue items
                    // are included as well.
                    dateFilter.FilterValueArray = "," + now.Date.AddDays(7).ToShortDateString();
                    break;
                case ActivityListModeEnum.ThisMonth:
                    dateFilter.DateMacro = DateMacroEnum.month;
                    dateFilter.FilterValueArray = string.Empty;
                    break;
                case ActivityListModeEnum.Today:
                    dateFilter.DateMacro = DateMacroEnum.today;
                    dateFilter.FilterValueArray = string.Empty;
                    break;
                case ActivityListModeEnum.Tomorrow:
                    dateFilter.DateMacro = DateMacroEnum.Between;
                    // The same date on both ends narrows the range to tomorrow alone.
                    dateFilter.FilterValueArray = now.Date.AddDays(1).ToShortDateString() + "," + now.Date.AddDays(1).ToShortDateString();
                    break;
                default:
                    dateFilter.DateMacro = DateMacroEnum.Between;
                    // Open lower bound up to today, so overdue items and items due today;
                    // AddDays(0) keeps today's date.
                    dateFilter.FilterValueArray = "," + now.Date.AddDays(0).ToShortDateString();
                    break;
            }
        }
           

        public void ApplyParentsToList(NCListJson nclistInfo, int parentId, RecordTypeEnum parentType) 
        {
            nclistInfo.ParentId = parentId;
            nclistInfo.ParentType = parentType;
        }

        // prepare a list layout for editing
        public void PrepareListLayout(RecordTypeEnum type, LayoutTypeEnum layout)
        {
            // Property units are loaded before the hidden filters are matched against them by Key.
            NCListModel.PropertyUnits = SessionHelper.GetPropertyUnits(type, layout, null, false, false);

            var hiddenFilters = NCListModel.Filters.Fields.Where(f => f.IsHidden);
            // Clean up hidden filters (don't need to show them; just spins Javascript)
            List<FilterField> moveList = new List<FilterField>();
            // Copied into a separate list because hiddenFilters is a lazy query over
            // Filters.Fields; removing items while enumerating that query directly would change
            // the collection mid-enumeration.
            moveList.AddRange(hiddenFilters);
            foreach (var hf in moveList)
            {
                // A hidden filter with no matching unit is still removed; only matched units are
                // flagged.
                PropertyUnit foundUnit = NCListModel.PropertyUnits.Where(k => k.Key == hf.PropertyName).FirstOrDefault();
                if (foundUnit != null)
                    foundUnit.IsHiddenFilter = true;

                NCListModel.Filters.Fields.Remove(hf);
            }

            UIElements = new LayoutEditorUIElements();
            // Runs after hidden filters are removed, so the select options built from NCListModel
            // leave them out.
            UIElements.AvailableSelects = UIHelper.BuildListAvailableColumnsSelectOptions(NCListModel).ToString();
            UIElements.SelectedColumns = UIHelper.BuildSelectedColumnsSelectOptions(NCListModel).ToString();
            UIElements.FilterSelects = UIHelper.BuildListFilterSelectOptions(NCListModel).ToString();
            UIElements.RecordTypeName = type.ToString();
        }

        public LayoutEditor GetModelFromForm(FormCollection form) 
        {
            return JsonHelper.ToObjectAuto<LayoutEditor>(form["model"]);
        }

        public DisplayContainer GetDisplayContainer(FormCollection form)
        {
            // The "dc" field is deserialized as the concrete PropertiesContainer type and returned
            // as a DisplayContainer.
            return JsonHelper.ToObjectAuto<PropertiesContainer>(form["dc"]);
        }
    }
}
