/*
 * Maps property paths from filters, list columns and sort fields to bare property names, and
 * rebuilds a document's line items from a supplied list. The four GetPropertyNameOnly overloads
 * share one rule: a RecordType of 0 keeps the path as is, and any other value drops the leading
 * dot segment through StripTypeFromPropertyName. CloneService clears the document's line items,
 * then adds and saves a fresh line for each source item, using runtime (dynamic) binding. SetDates
 * spreads a promise date across a line's date entries one day apart and saves each.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public static class DataServiceHelperExtenstions
    {
        /// <summary>
        /// The dynamic overload casts RecordType to int at runtime, so any object with RecordType
        /// and PropertyName members works; missing members throw at runtime.
        /// </summary>
        public static string GetPropertyNameOnly(dynamic field)
        {
            return (int)field.RecordType == 0 ? field.PropertyName : StripTypeFromPropertyName(field.PropertyName);
        }

        public static string GetPropertyNameOnly(this FilterField field)
        {
            return field.RecordType == 0 ? field.PropertyName : StripTypeFromPropertyName(field.PropertyName);
        }

        public static string GetPropertyNameOnly(this ListColumn col)
        {
            return col.RecordType == 0 ? col.PropertyName : StripTypeFromPropertyName(col.PropertyName);
        }

        public static string GetPropertyNameOnly(this SortField sort)
        {
            return sort.RecordType == 0 ? sort.PropertyName : StripTypeFromPropertyName(sort.PropertyName);
        }

        private static string StripTypeFromPropertyName(string name)
        {
            // Example: "Order.Customer.Name" splits into three parts, and the loop rejoins parts 1
            // and 2 as "Customer.Name". A name with no dot yields an empty string.
            string[] nameParts = name.Split('.');
            string propertyName = string.Empty;
            for (int i = 1; i < nameParts.Length; i++)
            {
                propertyName += (propertyName.Length==0 ? "" : ".") + nameParts[i];
            }
            return propertyName;
        }

        #region Clone Service

        // AppSession used for KIT and BTO Only !HACKY!
        public static void CloneService(this IDoc doc, List<LineItem> LineItems, SessionInfo AppSession)
        {
            // newDocRef and data are dynamic, so the Add and Save calls below bind to whatever the
            // concrete document type provides, and a method it lacks fails only at runtime.
            dynamic newDocRef = null;
            dynamic data = null;
            // Any doc that is neither SalesOrderBase nor Quote is cast to PurchaseOrder, and that
            // cast throws if it is not one.
            if (doc is SalesOrderBase)
                data = (SalesOrderBase)doc;
            else if (doc is Quote)
                data = (Quote)doc;
            else
                data = (PurchaseOrder)doc;
            // The list is replaced before copying, so a null or empty LineItems argument leaves
            // the document with no lines.
            data.LineItems = new List<LineItem>();
            if (LineItems != null && LineItems.Count > 0)
            {
                foreach (var li in LineItems)
                {
                    // The first matching type check wins; items matching none of these types are
                    // skipped without error.
                    if (li is RegularSalesOrderLineItem)
                    {
                        RegularSalesOrderLineItem rslItem = (RegularSalesOrderLineItem)li;
                        newDocRef = data.AddRegularSalesOrderLineItem(rslItem.ItemRef.Id, rslItem.Quantity, rslItem.Price);
                        // Regular, configured BOM and purchase lines have their cleared flags
                        // reset before saving; kit and style lines are saved without this reset.
                        newDocRef.IsCleared = false;
                        newDocRef.IsManuallyCleared = false;
                        data.SaveRegularSalesOrderLineItem(newDocRef);
                    }
                    else if (li is ConfigBOMSalesOrderLineItem)
                    {
                        ConfigBOMSalesOrderLineItem rslItem = (ConfigBOMSalesOrderLineItem)li;
                        // BTO and kit lines are rebuilt by loading the item by id and replaying
                        // the source line's selections, so they need AppSession.
                        ConfigBOMForSale btoItem = new ConfigBOMForSale(AppSession, data);
                        btoItem.Load(rslItem.ItemRef.Id);
                        btoItem.MakeSelections(li);
                        newDocRef = data.AddConfigBOMSalesOrderLineItem(btoItem);
                        newDocRef.IsCleared = false;
                        newDocRef.IsManuallyCleared = false;
                        data.SaveConfigBOMSalesOrderLineItem(newDocRef);
                    }
                    else if (li is KitSalesOrderLineItem)
                    {
                        KitSalesOrderLineItem rslItem = (KitSalesOrderLineItem)li;
                        KitItemForSale kitItem = new KitItemForSale(AppSession, data);
                        kitItem.Load(rslItem.ItemRef.Id);
                        kitItem.MakeSelections(li);
                        newDocRef = data.AddKitSalesOrderLineItem(kitItem);
                        data.SaveKitSalesOrderLineItem(newDocRef);
                    }
                    else if (li is StyleSalesOrderLineItem)
                    {
                        StyleSalesOrderLineItem rslItem = (StyleSalesOrderLineItem)li;
                        var styleItem = data.GetStyle(rslItem);
                        newDocRef = data.AddStyleSalesOrderLineItem(styleItem);
                        data.SaveStyleSalesOrderLineItem(newDocRef);
                    }
                    else if (li is PurchaseOrderLineItem)
                    {
                        PurchaseOrderLineItem rslItem = (PurchaseOrderLineItem)li;
                        newDocRef = data.AddPurchaseOrderLineItem(rslItem.ItemRef.Id, rslItem.Quantity, rslItem.Cost);
                        newDocRef.IsCleared = false;
                        newDocRef.IsManuallyCleared = false;
                        data.SavePurchaseOrderLineItem(newDocRef);
                    }
                    else if (li is StylePurchaseOrderLineItem)
                    {
                        StylePurchaseOrderLineItem rslItem = (StylePurchaseOrderLineItem)li;
                        var styleItem = data.GetStyle(rslItem);
                        newDocRef = data.AddStylePurchaseOrderLineItem(styleItem);
                        data.SaveStylePurchaseOrderLineItem(newDocRef);
                    }
                }
            }
        }

        #endregion Clone Service

        private static void SetDates(dynamic dates, DateTime promiseDateDOC, SalesOrder data, OrderLineItem oli)
        {
            // With one date it simply gets the document promise date. With three dates and promise
            // date D they become D, D+1 and D+2. With zero dates nothing is saved.
            if (dates.Count == 1)
            {
                dates[0].PromiseDate = promiseDateDOC;
                data.SaveSalesOrderLineItemDate(dates[0], oli);
            }
            else
                for (int i = 0; i < dates.Count; i++)
                {
                    if (i == 0)
                        dates[i].PromiseDate = promiseDateDOC;
                    else
                        dates[i].PromiseDate = promiseDateDOC.AddDays(i);
                    // Each date is saved right after it is set, against the same order line item.
                    data.SaveSalesOrderLineItemDate(dates[i], oli);
                }
        }
    }
}
