/*
 * Static helpers behind list and grid screens. autocompleteCollections runs a filtered, sorted,
 * one-page query through a record type's data service and turns each row into a label/value pair,
 * reading both from the entity's NCDisplayHint attribute. The two lookup helpers translate between
 * text and value inside a named SelectListItem list. GetDocAndLineItem takes a document out of
 * session state and finds one of its lines, with the search chosen by record type.
 * ApplyInlineEditTypeToListColumn pairs each grid column with a line-editor property unit through
 * GetEditPropertyUnitFromColumn and picks the editor control from the column's data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Filter = FenneNix.Filter;
using ELVODEX.Resources;
using FenneNix;
using System.Data.SqlClient;
using System.Collections;

namespace ELVODEX
{
    public static class ListsHelper
    {
        /// <summary>
        /// Returns at most recordsPerPage entries from the first page, sorted by propertyName,
        /// where propertyName is like searchTerm. Labels and values are read with
        /// GetNestedPropertyValue, so dotted paths in the display hint resolve through related
        /// objects.
        /// </summary>
        public static List<AutoComplete> autocompleteCollections(RecordTypeEnum rType, string propertyName, string searchTerm, int recordsPerPage)
        {
            List<AutoComplete> results = new List<AutoComplete>();

            // svc is dynamic, so PagedList is bound at runtime, and a service without a matching
            // overload fails only when it is called.
            dynamic svc = DataServiceHelper.GetService(rType, SessionHelper.GetSessionInfo());
            Filter f = new Filter();

            f.Fields.Add(new FilterField { PropertyName = propertyName, FilterValueArray = searchTerm, FieldType = DataTypeEnum.ncString, Operator = FilterOpEnum.ncLike });
            if (rType == RecordTypeEnum.Item)
            {
                // Item lookups add a second condition on ItemInventory.StyleMatrixId, flagged
                // hidden, next to the visible search field.
                f.Fields.Add(new FilterField { IsHidden = true, TableName = "ItemInventory", FieldName = "StyleMatrixId", Operator = FilterOpEnum.ncEqualTo });
            }
            Paging pg = new Paging() { RecordsPerPage = recordsPerPage, PageNumber = 1 };
            Sort sort = new Sort();
            sort.Fields.Add(new SortField { PropertyName = propertyName });

            // The instance exists only to be inspected, by the AOEntity type test and by reading
            // its class attributes. Activator needs a public parameterless constructor for the
            // mapped type, or it throws.
            object boolCheck = Activator.CreateInstance(DataServiceHelper.GetType(rType));

            // if the loaded grid type inherits from AOEntity, return IsActive as well
            bool isActiveCheck = false;
            if (boolCheck is AOEntity)
            {
                isActiveCheck = true;
            }

            // get the value and text properties from the display hint
            string ncDisplayHintValue = "";
            string ncDisplayHintText = "";
            // Passing true also finds a hint declared on a base class; if there are several, only
            // the first is used.
            var attr = boolCheck.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
            if (attr.Any())
            {
                NCDisplayHint dh = (NCDisplayHint)attr.FirstOrDefault();
                ncDisplayHintValue = dh.ValueProperty;
                ncDisplayHintText = dh.TextProperty;
            }

            // With no value property there is nothing to key the entries on, so the call fails
            // before any query is run.
            if (ncDisplayHintValue == String.Empty)
            {
                throw new NotSupportedException();
            }
            else
            {
                foreach (var item in svc.PagedList(f, sort, pg))
                {
                    AutoComplete ac = new AutoComplete { label = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(item, ncDisplayHintText)), value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(item, ncDisplayHintValue)) };  // ADDED GetNestedPropertyValue FOR TAXCLASS
                    // ADDED NEW CODE TO CONTROL  INACTIVE DATA GO INTO THE POST AUTOS.

                    if (isActiveCheck)
                    {
                        // Inactive rows are kept but marked: if MiscLabels.InActive is "Inactive",
                        // the label "Widget" becomes "Widget [INACTIVE]".
                        if (!Convert.ToBoolean(DataServiceHelper.GetNestedPropertyValue(item, "IsActive")))
                        {
                            ac.label += " [" + MiscLabels.InActive.ToUpper() + "]";
                        }
                    }
                    // END OF IsActive CODE
                    results.Add(ac);
                }
            }
            return results;
        }

        /**
         * Search lookupLists for a specific lookupList by its listName, then search
         * that lookup list for a selectListItem and return its text
         */
        public static string GetSelectListItemTextByValue(Dictionary<string, IEnumerable<SelectListItem>> lookupLists, string listName, string selectListItemValue)
        {
            string value = null;
            // A null or empty value returns null without searching; a missing list or an unmatched
            // value also returns null. Matching uses string.Equals, so it is case-sensitive.
            if (!string.IsNullOrEmpty(selectListItemValue))
            {
                // Scanning the pairs rather than using the indexer makes a missing list name give
                // null instead of KeyNotFoundException.
                IEnumerable<SelectListItem> lookupList = lookupLists.Where(l => l.Key == listName).Select(l => l.Value).FirstOrDefault();

                if (lookupList != null)
                {
                    value = lookupList.FirstOrDefault(x => x.Value.Equals(selectListItemValue))?.Text;
                }
            }

            return value;
        }

        /**
         * Search lookupLists for a specific lookupList by its listName, then search
         * that lookup list for a selectListItem and return its value
         */
        public static int GetSelectListItemId(Dictionary<string, IEnumerable<SelectListItem>> lookupLists, string listName, string selectListItemText)
        {
            string value = null;
            // The text must equal an item's Text exactly, including case, and the first match
            // wins.
            List<SelectListItem> lookupList = lookupLists.Where(l => l.Key == listName).Select(l => l.Value).FirstOrDefault()?.ToList();

            if (lookupList != null)
            {
                SelectListItem item = lookupList.FirstOrDefault(x => x.Text.Equals(selectListItemText));
                if (item != null)
                {
                    value = item.Value;
                }
            }
            int id;
            // TryParse leaves id at 0 when value is null or not an integer, so "12" gives 12,
            // while "A1", a missing list or unmatched text all give 0, which callers cannot tell
            // apart from a real id of 0.
            int.TryParse(value, out id);
            return id;
        }

        /// <summary>
        /// Returns a two-slot array: slot 0 holds the session document for docNo, and slot 1 holds
        /// the line found for lineId. Slot 1 stays null for record types not listed below, and also
        /// when a FirstOrDefault search finds nothing.
        /// </summary>
        public static object[] GetDocAndLineItem(int tranType, int docNo, int lineId)
        {
            RecordTypeEnum t = DataServiceHelper.GetRecordType(tranType);
            dynamic doc = SessionHelper.GetDocFromSessionState(docNo, t);
            object[] res = new object[2];
            res[0] = doc;

            if ((t == RecordTypeEnum.PackingSlip) || (t == RecordTypeEnum.ShipReceipt) || (t == RecordTypeEnum.TransferOrder) || (t == RecordTypeEnum.Invoice)
                || (t == RecordTypeEnum.ShipDoc) || (t == RecordTypeEnum.CustomerReturn) || (t == RecordTypeEnum.SalesOrder) || (t == RecordTypeEnum.Quote)) // 002's numbers of them
            {
                if (doc is ShipDocBase)
                {
                    ((ShipDocBase)doc).AppSession = SessionHelper.GetSessionInfo(); // its line's fills are loaded with it
                    res[1] = ((ShipDocBase)doc).GetEditableLineById(lineId);
                }
                else
                {
                    // Documents in this group that are not ShipDocBase are treated as
                    // SalesOrderBase, and First throws InvalidOperationException when no line has
                    // the id, unlike the FirstOrDefault branches.
                    res[1] = (SalesOrderLineItem)((SalesOrderBase)doc).LineItems.Where(i => i.Id == lineId).First();
                }
            }
            else if ((t == RecordTypeEnum.Receipt) || (t == RecordTypeEnum.PurchaseReturn) || (t == RecordTypeEnum.Receiver) || (t == RecordTypeEnum.VendorReturn))
            {
                // Receiving-type documents delegate the lookup to the document's own by-line-id
                // method.
                ReceiverLineItem item = ((ReceiverBase)doc).GetReceiverLineItemByLineId(lineId);
                res[1] = item;
            }
            else if (t == RecordTypeEnum.Adjustment)
            {
                AdjustmentLineItem item = (AdjustmentLineItem)((Adjustment)doc).LineItems.FirstOrDefault(i => i.Id == lineId);
                res[1] = item;
            }
            else if (t == RecordTypeEnum.ValueAdjustment)
            {
                ValueAdjustmentLineItem item = (ValueAdjustmentLineItem)((ValueAdjustment)doc).LineItems.FirstOrDefault(i => i.Id == lineId);
                res[1] = item;
            }
            else if (t == RecordTypeEnum.Transfer)
            {
                TransferLineItem item = (TransferLineItem)((Transfer)doc).LineItems.FirstOrDefault(i => i.Id == lineId);
                res[1] = item;
            }
            else if ((t == RecordTypeEnum.WorkOrder) || (t == RecordTypeEnum.WorkOrderCompletion))
            {
                WorkOrderBase o = (WorkOrderBase)doc;
                // A positive lineId searches the components of every step. Zero or a negative id
                // puts the document itself in slot 1, so both slots point to the same object.
                if (lineId > 0)
                {
                    WorkOrderComponent item = o.Steps.SelectMany(i => i.Components).FirstOrDefault(i => i.Id == lineId);
                    res[1] = item;
                }
                else
                {
                    res[1] = doc;
                }
            }
            else if (t == RecordTypeEnum.RepairOrder)            
            {
                RepairOrder o = (RepairOrder)doc;
                if (lineId > 0)
                {
                    // Repair orders are searched through each line item's ComponentItems, not the
                    // line items themselves.
                    RepairOrderItemComponent item = o.LineItems.SelectMany(i => i.ComponentItems).FirstOrDefault(i => i.Id == lineId);
                    res[1] = item;
                }
                else
                {
                    res[1] = doc;
                }
            }

            else if (t == RecordTypeEnum.PurchaseOrder)
            {
                PurchaseOrder o = (PurchaseOrder)doc;
                // When lineId is zero or negative, slot 1 is left null here, unlike the work and
                // repair order branches.
                if (lineId > 0)
                {
                    LineItem item = o.LineItems.Where(l => l.Id == lineId).FirstOrDefault();
                    res[1] = item;
                }
                res[0] = o;
            }
            return res;
        }

        /**
         * Applies the in line editable type and if the editable is a select list, 
         * go and figure out the properties for the rowEditPropertyUnits.
         */
        public static void ApplyInlineEditTypeToListColumn(INCList gridModel)
        {
            // this creates the line editor (EditPropertyUnits).
            IGenericEditor editModel = UIHelper.GetLineEditor(gridModel.Type);

            // Columns with no matching property unit are skipped and keep whatever IsEditable and
            // EditableContentType they already had.
            foreach (ListColumn col in gridModel.Columns)
            {
                // loop through the list of the NCList (the inline grid).

                PropertyUnit prop = gridModel.PropertyUnits.Where(p => p.Key == col.PropertyName).FirstOrDefault();
                if(prop != null)
                {
                    PropertyUnit editPropUnit = GetEditPropertyUnitFromColumn(prop, editModel, gridModel);
                    // A column is editable only when the line editor has a matching unit flagged
                    // IsInLineEditable.
                    col.IsEditable = editPropUnit != null && editPropUnit.IsInLineEditable;

                    if (col.IsEditable)
                    {
                        DataTypeEnum propType = prop.DateType;
                        if (prop.ParentProperty == "CustomFields")
                        {
                            // the database ahs no idea this is a datetime, go find out
                            propType = gridModel.CustomFieldDefinitions.Where(c => c.Name == prop.Key.Split('.')[1]).FirstOrDefault().DataType;
                        }
                        // Only datetime, time and yes/no get dedicated controls; every other type,
                        // including numbers and lists, gets a plain input.
                        switch (propType)
                        {
                            case DataTypeEnum.ncDatetime:
                                col.EditableContentType = UIElementsEnum.DateTimePicker;
                                break;
                            case DataTypeEnum.Time:
                                col.EditableContentType = UIElementsEnum.TimePicker;
                                break;
                            case DataTypeEnum.ncYesNo:
                                col.EditableContentType = UIElementsEnum.Checkbox;
                                break;
                            default:
                                col.EditableContentType = UIElementsEnum.Input;
                                break;
                        }
                    }
                }
            }
        }

        /**
         * Takes in a PropertyUnit with ParentProperty and trys to find it in the generic edit model.
         * Generic Edit Model contais all the Quick Edit information for that line item.
         */
        public static PropertyUnit GetEditPropertyUnitFromColumn(PropertyUnit listPropUnit, IGenericEditor editModel, INCList gridModel)
        {
            PropertyUnit prop = null;
            // Nested entity references such as BinDefinition match any editor unit under the same
            // parent, nested plain values such as BinDefinition.Abbreviation need an exact key
            // match, and non-nested keys match on ParentProperty. The first match wins, and null
            // means no match.
            if (DataServiceHelper.IsNestedProperty(listPropUnit.Key))
            {
                if (listPropUnit.IsEntityRef)
                {
                    // These are things like BinDefinition or ItemDefinition
                    prop = editModel.PropertyUnits.Where(p => p.ParentProperty == listPropUnit.ParentProperty)
                        .FirstOrDefault();
                }
                else
                {
                    // these are things like BinDefinition.Abbreviation
                    prop = editModel.PropertyUnits.Where(p => p.Key == listPropUnit.Key)
                        .FirstOrDefault();
                }
            }
            else
            {
                prop = editModel.PropertyUnits.Where(p => p.ParentProperty == listPropUnit.ParentProperty)
                        .FirstOrDefault();
            }
            return prop;
        }

        /**
         * Simple extension for adding something to a collection. There was no way to add something to a collection.
         * This is on the list helper static so its global.
         */
        public static IEnumerable<T> Add<T>(this IEnumerable<T> e, T value)
        {
            // The result is lazy and leaves the source untouched: {1,2}.Add(3) enumerates nothing
            // until iterated, then yields 1, 2, 3. Chained calls stack one iterator per call.
            foreach (T t in e)
                yield return t;
            yield return value;
        }
    }
}
