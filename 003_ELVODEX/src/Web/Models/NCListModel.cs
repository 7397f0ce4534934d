/*
 * Fills in a list page's defaults and supporting data: paging size, visible columns and sort order
 * for activity and item-image lists; the menu entry and page title for the record type; and the
 * custom field schema and property units. The setup methods append to the shared Columns and Sorts
 * collections rather than replacing them. BuildPropertyUnits reads CustomFieldDefinitions, so
 * GetCustomFieldSchema must run first for custom fields to be included.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public partial class NCListModel<T> : AppPageModel, INCList where T : new()
    {
        //for query
        public string SearchBy { get; set; }
        /// <summary>
        /// Each key maps to the dropdown items offered for it.
        /// </summary>
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }


        /// <summary>
        /// Columns and sort depend on Type and LayoutType. A Task in FullList gets 7 columns
        /// (through Phone and Email) sorted by DueDate ascending. Any other type in the calendar
        /// layout gets 5 columns, ClosedDateTime descending, hidden paging and 50 rows per page.
        /// </summary>
        private void SetDefaultActivityParameters()
        {
            if (LayoutType == LayoutTypeEnum.GoogleMailCalendar)
            {
                Pagings.IsVisible = false;
                Pagings.RecordsPerPage = 50;
            }
            else
            {
                Pagings.RecordsPerPage = 10;
            }
            // Columns are only added, never cleared, so calling this twice duplicates them.
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "BaseType" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "Subject" });

            if (Type == RecordTypeEnum.Task)
            {
                Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "DueDate" });
            }
            else
            {
                Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "ClosedDateTime" });
            }
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "Description" });
            Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "AssignedToRef.Name" });
            if (Type == RecordTypeEnum.Task)
            {
                if (LayoutType == LayoutTypeEnum.FullList)
                {
                    Columns.Add(new ListColumn { DisplayOrder = 6, PropertyName = "Phone" });
                    Columns.Add(new ListColumn { DisplayOrder = 7, PropertyName = "Email" });
                }
                Sorts.Fields.Add(new SortField { PropertyName = "DueDate", Direction = SortDirEnum.Asc });
            }
            else
            {
                Sorts.Fields.Add(new SortField { PropertyName = "ClosedDateTime", Direction = SortDirEnum.Desc });
            }
        }

        /// <summary>
        /// Item-image lists always get 10 rows per page, three columns and an ascending sort on
        /// Name.
        /// </summary>
        private void SetDefaultItemImage()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "RecordInfo.DateTimeCreated" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "RecordInfo.CreatedBy" });
            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
        }

        private void SetMenu()
        {
            // First looks for an "OpenList" menu entry registered for this record type.
            IEnumerable<Menu> myMenu = UIHelper.GetMenu(AppSession).Where(m => m.RecordTypeId == (int)Type && m.SubGrouping == "OpenList");
            // With no match, a fixed menu id is chosen per record type and looked up by Id
            // instead. A type not listed here keeps its current MenuId.
            if (myMenu.Count() == 0)
            {
                //Default menuId if not found
                if (Type == RecordTypeEnum.Opp)
                {
                    MenuId = MenuConst.ROLE;
                }
                else if (Type == RecordTypeEnum.Quote)
                {
                    MenuId = MenuConst.USER;
                }
                else if (Type == RecordTypeEnum.Payment)
                {
                    MenuId = MenuConst.IMPORT;
                }
                else if (Type == RecordTypeEnum.Invoice)
                {
                    MenuId = MenuConst.FROMTEMPLATE;
                }
                else if (Type == RecordTypeEnum.PurchaseOrder)
                {
                    MenuId = MenuConst.EMAILTEMPALTE;
                }
                else if (Type == RecordTypeEnum.Receipt)
                {
                    MenuId = MenuConst.LABELTEMPLATE;
                }
                else if (Type == RecordTypeEnum.Activity)
                {
                    MenuId = MenuConst.ECOMMERCEINTEGRATION;
                }
                else if (Type == RecordTypeEnum.SQ)
                {
                    MenuId = MenuConst.ALERT;
                }
                else if (Type == RecordTypeEnum.FA)
                {
                    MenuId = MenuConst.SYNCJOB;
                }
                else if (Type == RecordTypeEnum.ATax)
                {
                    MenuId = MenuConst.SYNCQUEUE;
                }
                else if (Type == RecordTypeEnum.Problem)
                {
                    MenuId = MenuConst.ECOMMERCEINTEGRATION_JOBS;
                }
                else if (Type == RecordTypeEnum.Ticket)
                {
                    MenuId = MenuConst.REORDERANALYSIS;
                }
                else if (Type == RecordTypeEnum.Product)
                {
                    MenuId = MenuConst.FULFILLMENTBATCH;
                }
                // The menu is fetched again because the first lookup was already filtered by
                // record type.
                myMenu = UIHelper.GetMenu(AppSession).Where(m => m.Id == MenuId);
            }

            // If neither lookup finds a menu, MenuId and PageTitle are left as they were.
            if (myMenu.Count() != 0)
            {
                Menu resultMenu = myMenu.First();
                MenuId = resultMenu.Id;
                // The title comes from the "C_" + menu id key in AppMenuLabels, with the menu's
                // Caption passed as the fallback.
                PageTitle = UIHelper.GetResourceString("C_" + resultMenu.Id.ToString(), typeof(Resources.AppMenuLabels), resultMenu.Caption);
            }
        }

        public void BuildPropertyUnits()
        {
            // Uses the currently loaded CustomFieldDefinitions, so load the schema before calling
            // this.
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutType, CustomFieldDefinitions, false, false);
        }

        private void GetCustomFieldSchema()
        {
            // Replaces any previously loaded definitions with the schema for the current Type.
            CustomFieldDefinitions = DataServiceHelper.GetCustomFieldSchema(AppSession, Type);
        }
    }
}
