using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;

namespace ELVODEX
{
    public partial class LayoutEditorModel
    {
        /// <summary>
        /// The layout used when the user has saved none: customer and vendor addresses get their address layout
        /// (GetDisplayContainerVA_CA); any other record one properties container holding its property units in order, two columns,
        /// and the tabs container that LayoutEditor adds a document's tabs to (AddFillBinStructure, HideTab), holding a details
        /// page's related lists (DetailTabs).
        /// </summary>
        private List<DisplayContainer> GetDefaultDisplayContainer(RecordTypeEnum type, LayoutTypeEnum layout, List<PropertyUnit> propertyUnits,
            object data, bool isForCRMCenter, bool isOnlyForLayout, bool disableQty, object helperObject)
        {
            if (type == RecordTypeEnum.CustomerAddress || type == RecordTypeEnum.VendorAddress)
            {
                GetDisplayContainerVA_CA(type, propertyUnits);
                return DisplayContainers;
            }

            var container = new PropertiesContainer { DisplayOrder = 1, DisplayUnits = new List<DisplayUnit>() };
            int i = 0;
            foreach (PropertyUnit unit in propertyUnits ?? new List<PropertyUnit>())
            {
                container.DisplayUnits.Add(new DisplayProperty { Column = i % 2 + 1, Row = i / 2 + 1, PropertyName = unit.Key });
                i++;
            }
            // an item's page shows its stats (ItemStats) in a row of their own; ItemDisplayModel removes them for kits and styles (the
            // layout editor, isOnlyForLayout, places the widgets of properties only: LayoutEditor.DetermineDisplayUnitsUsed)
            if (type == RecordTypeEnum.Item && layout == LayoutTypeEnum.Details && !isOnlyForLayout)
                container.DisplayUnits.Add(new DisplayWidgetItemStats { Column = 1, Row = (i + 1) / 2 + 1 });
            var tabs = new TabsContainer { DisplayOrder = 2, Tabs = new List<ITabContainer>() };
            // the details pages' layouts (a vendor's, a purchase order's as their display models ask them)
            if (layout == LayoutTypeEnum.Details || layout == LayoutTypeEnum.VendorNewDisplay || layout == LayoutTypeEnum.FullList)
            {
                foreach (var tab in DetailTabs(type, helperObject))
                {
                    var grid = new PropertiesContainer { DisplayUnits = new List<DisplayUnit> { new DisplayGrid { RecordType = tab.Value } } };
                    tabs.Tabs.Add(new PropTabContainer { Id = type + tab.Key, Caption = tab.Key, DisplayOrder = tabs.Tabs.Count + 1, PropertiesContainers = new List<PropertiesContainer> { grid } });
                }
            }
            DisplayContainers = new List<DisplayContainer> { container, tabs };
            return DisplayContainers;
        }

        /// <summary>
        /// The related lists a record's details page shows, one tab each (id: the record type and the key, as the display models
        /// hide them: ItemVendors, SalesOrderPayments, ShipDocPackage ...): the list's record type, whose controller's ChildList
        /// the page opens for the record.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, RecordTypeEnum>> DetailTabs(RecordTypeEnum type, object helperObject)
        {
            var tabs = new List<KeyValuePair<string, RecordTypeEnum>>();
            Action<string, RecordTypeEnum> add = (key, list) => tabs.Add(new KeyValuePair<string, RecordTypeEnum>(key, list));
            switch (type)
            {
                case RecordTypeEnum.Customer:
                case RecordTypeEnum.Lead:
                    add("Contacts", RecordTypeEnum.Contact);
                    add("Addresses", RecordTypeEnum.CustomerAddress);
                    add("Activities", RecordTypeEnum.Activity);
                    if (type == RecordTypeEnum.Customer)
                    {
                        add("SalesOrders", RecordTypeEnum.SalesOrder);
                        add("ShipDoc", RecordTypeEnum.ShipDoc);
                    }
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.Vendor:
                    // no Contacts: a contact is a customer's (Contact.CustomerRef), contact/ChildList lists a customer's
                    add("Addresses", RecordTypeEnum.VendorAddress);
                    add("Items", RecordTypeEnum.ItemVendor);
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.Item:
                    if (helperObject is ItemStruct && ((ItemStruct)helperObject)._itemType == ItemTypeEnum.Kit)
                        add("KitComponents", RecordTypeEnum.KitComponent);
                    add("Inventory", RecordTypeEnum.Inventory);
                    add("Vendors", RecordTypeEnum.ItemVendor);
                    add("CustomerAliases", RecordTypeEnum.ItemCustomer);
                    add("Images", RecordTypeEnum.ItemImage);
                    add("RelatedItems", RecordTypeEnum.ItemRelation);
                    add("LotOrSerials", RecordTypeEnum.LotOrSerial);
                    break;
                case RecordTypeEnum.Location:
                    add("Bins", RecordTypeEnum.Bin);
                    break;
                case RecordTypeEnum.SalesOrder:
                    add("ShipDocs", RecordTypeEnum.ShipDoc);
                    add("Payments", RecordTypeEnum.Payment);
                    add("RFQ", RecordTypeEnum.QuoteRFQ);
                    add("Activities", RecordTypeEnum.Activity);
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.PurchaseOrder:
                    add("Receivers", RecordTypeEnum.Receiver);
                    add("Activities", RecordTypeEnum.Activity);
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.Quote:
                case RecordTypeEnum.WorkOrder:
                    if (type == RecordTypeEnum.Quote)
                        add("RFQ", RecordTypeEnum.QuoteRFQ);
                    else
                        add("TimeEntries", RecordTypeEnum.TimeEntry);
                    add("Activities", RecordTypeEnum.Activity);
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.ShipDoc:
                    add("Package", RecordTypeEnum.Package);
                    add("Payments", RecordTypeEnum.Payment);
                    add("Attachments", RecordTypeEnum.Attachment);
                    break;
                case RecordTypeEnum.Count:
                    add("Items", RecordTypeEnum.CountItem);
                    break;
                case RecordTypeEnum.RepairOrder:
                    add("Items", RecordTypeEnum.RepairOrderLineItemBaseList);
                    add("ProblemCodes", RecordTypeEnum.RepairOrderItemProblemCodeBaseList);
                    add("History", RecordTypeEnum.RepairOrderHistoryBaseList);
                    break;
            }
            return tabs;
        }
    }
}
