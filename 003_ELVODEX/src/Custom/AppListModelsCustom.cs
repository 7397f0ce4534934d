/*
 * Builds the default list layout for many record kinds on a shared generic list page model: how
 * many rows a page holds, which properties appear as columns, how rows are sorted and, for some
 * kinds, a starting filter. Each private method fills the same inherited collections (Pagings,
 * Columns, Sorts.Fields and Filters.Fields) and stores nothing else. None of them clears those
 * collections first, so each one adds to whatever entries are already there. Column and sort
 * entries name properties by string, and dotted paths such as "ItemRef.Name" reach a property on a
 * nested reference. Only the item vendor defaults look at any other state, reading ParentType to
 * choose between two layouts.
 */
using FenneNix;


namespace ELVODEX
{
    public partial class NCListModel<T> : AppPageModel, INCList
        where T : new()
    {
        /// <summary>
        /// Sets up the batch ship list at ten rows a page, with an Id column and three more, two of
        /// them marked editable, sorted ascending by location name. The finished time column sets
        /// IfChanges and shares DisplayOrder 3 with the created date column, so DisplayOrder alone
        /// does not set their relative order.
        /// </summary>
        private void SetDefaultFulfillmentBatchShip()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Id" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "LocationRef.Name", IsEditable = true });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "RecordInfo.CreatedDate", IsEditable = true });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "FinishedDateTime", IfChanges = true });
            

            Sorts.Fields.Add(new SortField {  PropertyName = "LocationRef.Name", Direction= SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the item list at ten rows a page, sorted by FullName ascending. It also adds a
        /// filter so the list starts with only the rows whose IsActive field equals the yes/no
        /// value given as the string "1".
        /// </summary>
        private void SetDefaultItemParameters()
        {            
            // The page size is assigned, not added, so it replaces any earlier value. Methods that
            // skip this line keep whatever page size the model already had.
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "FullName" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Type" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "ItemGroupRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" });
            
            Sorts.Fields.Add(new SortField { PropertyName = "FullName", Direction = SortDirEnum.Asc });
            // The filter value is a string even though the field type is yes/no. The same IsActive
            // filter appears in the role, user, address, location and bin defaults.
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });
        }

        /// <summary>
        /// Sets up the role list. The columns are not added in DisplayOrder sequence: Description
        /// is added second but carries 4, while IsActive and IsCustom carry 2 and 3. Whatever reads
        /// Columns therefore has to order by DisplayOrder to show Name, IsActive, IsCustom,
        /// Description.
        /// </summary>
        private void SetDefaultRoleParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "IsActive" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "IsCustom" });
            


            Sorts.Fields.Add(new SortField
            {
                PropertyName = "Name",
                Direction = SortDirEnum.Asc
            });

            // Adds the same active-only starting filter used for items, so roles with IsActive
            // unset start out hidden until the filter is changed.
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });
        }

        private void SetDefaultOrderSourceParameters()
        {            
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Sets up the integration job list at ten rows a page, newest first: it sorts descending
        /// on Date, so the most recent job is at the top. The finished time column sets IfChanges,
        /// as in the batch ship and import job lists.
        /// </summary>
        private void SetDefaultEcomIntgrJobParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "OrderSourceRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Date" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "FinishedDateTime", IfChanges = true });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "ErrorCount" });

            Sorts.Fields.Add(new SortField
            {
                PropertyName = "Date",
                Direction = SortDirEnum.Desc
            });
        }

        /// <summary>
        /// Sets up the sync job list with four columns, sorted by Id descending. It does not set
        /// the page size, so Pagings keeps its existing value.
        /// </summary>
        private void SetDefaultSyncJobParameters()
        {
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Id" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Date" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "IsFinished" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "Errors" });

            Sorts.Fields.Add(new SortField
            {
                PropertyName = "Id",
                Direction = SortDirEnum.Desc
            });
        }

        /// <summary>
        /// Sets up the sync queue list with four columns and no page size. It sorts ascending on
        /// Id, a property that is not one of the columns it adds.
        /// </summary>
        private void SetDefaultSyncQueueParameters()
        {
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "RecordType" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "RecordText" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "IsForDelete" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "RecordInfo.CreatedDate" });

            Sorts.Fields.Add(new SortField{ PropertyName = "Id", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the list used to fill a sales order line from bin and lot stock. Only
        /// QuantityAllocated is editable, and EditableContentType is set to Number for it. Bin, lot
        /// or serial number and Available stay read-only. The sort is added before the columns
        /// here, unlike most methods, which add columns first.
        /// </summary>
        private void SetDefaultFulfillmentFillSOLine()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "BinRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "LotOrSerialNo" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "QuantityAllocated", IsEditable = true, EditableContentType = UIElementsEnum.Number });
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "Available" });
        }

        /// <summary>
        /// Sets up a read-only bin and lot or serial list with a Quantity column, sorted by Id, and
        /// no page size.
        /// </summary>
        private void SetDefaultDocFillLotOrSerial()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "BinRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "LotOrSerialNo" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Quantity" });
        }

        /// <summary>
        /// Sets up sales order lines in line order. It adds exactly the same sort and six columns
        /// as SetDefaultFulfillmentSOLine below, so changing one does not change the other.
        /// </summary>
        private void SetDefaultFulfillmentSOLineFillSOLine()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "LineNo", Direction = SortDirEnum.Asc });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "LineNo" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Description" });
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "QuantityUnfilled" });
            Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "QuantityAllocated" });
            Columns.Add(new ListColumn { DisplayOrder = 6, PropertyName = "UomRef.Name" });
        }

        /// <summary>
        /// Same line-number sort and the same six columns, from line number through unit of measure
        /// name, as the method above, and no page size.
        /// </summary>
        private void SetDefaultFulfillmentSOLine()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "LineNo", Direction = SortDirEnum.Asc });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "LineNo" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Description" });
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "QuantityUnfilled" });
            Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "QuantityAllocated" });
            Columns.Add(new ListColumn { DisplayOrder = 6, PropertyName = "UomRef.Name" });
        }

        /// <summary>
        /// Sets up the fulfillment sales order list sorted by DocNo ascending, with customer, order
        /// and promise dates and FilledStatus columns.
        /// </summary>
        private void SetDefaultFulfillmentSalesOrder()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "DocNo", Direction = SortDirEnum.Asc });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "DocNo" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "CustomerRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "OrderDate" });
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "PromiseDate" });
            Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "FilledStatus" });
        }

        /// <summary>
        /// Sets up the user list sorted by Name, with the active-only filter. An IsActive column is
        /// also shown, although with the starting filter every row listed shows the same value
        /// there.
        /// </summary>
        private void SetDefaultUserParameters()
        {
            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });
            Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "RoleRef.Name" });
            Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Email" });
            Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "IsActive" });
        }

        /// <summary>
        /// Sets up the address list at ten rows a page with seven columns, sorted by Name, with the
        /// active-only filter. The street column used here is Addr2, while the location list below
        /// uses Addr1.
        /// </summary>
        private void SetDefaultAddressParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Addr2" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "City" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "State" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Contact" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "Email" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "Phone" });

            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });
        }

        /// <summary>
        /// Sets up the location list at ten rows a page: name, Addr1, city, state, zip and country
        /// columns, sorted by Name, with the active-only filter.
        /// </summary>
        private void SetDefaultLocationParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Addr1" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "City" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "State" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Zip" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "Country" });


            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });
        }

        /// <summary>
        /// Sets up the bin list at ten rows a page with IsActive, IsDefault and IsAvailable
        /// columns, sorted by Name, with the active-only filter.
        /// </summary>
        private void SetDefaultBinParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "IsActive" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "IsDefault" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "IsAvailable" });

            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
            Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" });

        }

        /// <summary>
        /// Chooses between two layouts for item vendor rows by reading ParentType, which must be
        /// set before this runs. When the parent is VendorNameEntity, each row is identified by its
        /// item. Otherwise each row is identified by its vendor.
        /// </summary>
        private void SetDefaultItemVendorParameters()
        {
            Pagings.RecordsPerPage = 10;
            // Example: with ParentType equal to VendorNameEntity, the list gets seven columns,
            // starting with ItemRef.Name and ending with IsDefault, and sorts by ItemRef.Name. Any
            // other ParentType falls through to the vendor layout below.
            if (ParentType == RecordTypeEnum.VendorNameEntity)
            {
                Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
                Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "VendorPartNo" });
                Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Cost" });
                Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "MinOrder" });
                Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "OrderIncrement" });
                Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "Leadtime" });
                Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "IsDefault" });
                Sorts.Fields.Add(new SortField { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc });
                // This early return keeps the vendor branch from also running. Without it the item
                // branch would gain the seven vendor columns and a second sort on VendorRef.Name.
                return;
            }
            // In the vendor layout, VendorUPC is shown and IsDefault is not. MinOrder,
            // OrderIncrement and Leadtime all carry DisplayOrder 5, so their relative order is not
            // fixed by DisplayOrder.
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "VendorRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "VendorPartNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "VendorUPC" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "Cost" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "MinOrder" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "OrderIncrement" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Leadtime" });

            Sorts.Fields.Add(new SortField { PropertyName = "VendorRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the item customer list at ten rows a page, with the customer name, customer part
        /// number and note columns, sorted by customer name.
        /// </summary>
        private void SetDefaultItemCustomerParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "CustomerRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "CustomerPartNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Note" });


            Sorts.Fields.Add(new SortField { PropertyName = "CustomerRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the item relation list at ten rows a page, sorted by the related item's name,
        /// with a column for its type.
        /// </summary>
        private void SetDefaultItemRelationParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "RelatedItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "RelatedItemType" });


            Sorts.Fields.Add(new SortField { PropertyName = "RelatedItemRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up value adjustment lines at ten rows a page, sorted by LineNo. The columns show
        /// OldValue, Amount and NewValue side by side, with Quantity, unit of measure and Action
        /// after them.
        /// </summary>
        private void SetDefaultValueAdjustmentLineItem()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "LineNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "OldValue" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Amount" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "NewValue" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 8, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 9, PropertyName = "Action" });
            Sorts.Fields.Add(new SortField { PropertyName = "LineNo", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the value adjustment bin target list at ten rows a page. It shows TranType and
        /// Id first and sorts ascending by Id.
        /// </summary>
        private void SetDefaultValueAdjustmentFillBinTarget()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "TranType" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Id" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "LocationRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "OldValue" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Amount" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "NewValue" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 8, PropertyName = "Action" });
            Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the purchase order list at ten rows a page with document number, vendor, date
        /// and promise date columns, sorted by DocNo ascending.
        /// </summary>
        private void SetDefaultPurchaseOrderBaseParameters()
        {
            Pagings.RecordsPerPage = 10; 
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "VendorRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Date" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "PromiseDate" });

            Sorts.Fields.Add(new SortField { PropertyName = "DocNo", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up purchase order lines at ten rows a page, sorted by LineNo, a property that is
        /// not shown as a column. The cost columns are Cost and CostExt.
        /// </summary>
        private void SetDefaultPurchaseOrderLineParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" });

            Sorts.Fields.Add(new SortField { PropertyName = "LineNo", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the import job list at ten rows a page with eight columns, sorted by
        /// CreatedDateTime descending so the latest import comes first. The Inserts, Updates and
        /// Errors columns show each job's counts, and the finished time column sets IfChanges.
        /// </summary>
        private void SetDefaultImportJobParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "FileName" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "RecordType" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "CreatedDateTime" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "StartedDateTime" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "FinishedDateTime", IfChanges = true });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "Inserts" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "Updates" });
            Columns.Add(new ListColumn() { DisplayOrder = 8, PropertyName = "Errors" });

            Sorts.Fields.Add(new SortField { PropertyName = "CreatedDateTime", Direction = SortDirEnum.Desc });
        }

        /// <summary>
        /// Sets up the alert list at ten rows a page. The DisplayOrder values run 1, 2, 4 with no
        /// 3, and the Name sort is descending, unlike most Name sorts in this class.
        /// </summary>
        private void SetDefaultAlertParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "RecordType" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "RunAfter" });
            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Desc });
        }

        /// <summary>
        /// Sets up the attachment list at ten rows a page with the name and created date and
        /// created by columns, sorted by Name ascending.
        /// </summary>
        private void SetDefaultAttachmentParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "RecordInfo.CreatedDate" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "RecordInfo.CreatedBy" });

            Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up work order components at ten rows a page, sorted by LineNo. QuantityRequired and
        /// Quantity both carry DisplayOrder 4, and the numbering then continues from 5 through 7.
        /// </summary>
        private void SetDefaultWorkOrderComponentParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "QuantityPer" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "QuantityRequired" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "StdCost" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "StdCostExt" });

            Sorts.Fields.Add(new SortField { PropertyName = "LineNo", Direction = SortDirEnum.Asc });

        }

        /// <summary>
        /// Sets up shipping document lines at ten rows a page, with price, extended price and sales
        /// tax code columns, sorted by item name.
        /// </summary>
        private void SetDefaultShipDocLineItem()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Price" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "PriceExt" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "SalesTaxCodeRef.Name" });

            Sorts.Fields.Add(new SortField { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up receiver lines at ten rows a page, sorted by item name. The last column reads
        /// DocNo through LinkedInfo, which shows the document each line is linked to.
        /// </summary>
        private void SetDefaultReceiverLineItem()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" });
            Columns.Add(new ListColumn() { DisplayOrder = 7, PropertyName = "LinkedInfo.DocNo" });


            Sorts.Fields.Add(new SortField { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up adjustment lines at ten rows a page. The six columns match the first six of the
        /// receiver layout, without the linked document column.
        /// </summary>
        private void SetDefaultAdjustmentLineItem()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" });
            Columns.Add(new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" });

            Sorts.Fields.Add(new SortField { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the orders-to-fill list at ten rows a page, sorted by DocNo. DisplayOrder starts
        /// at 2 here, so no column carries 1.
        /// </summary>
        private void SetDefaultOrderToFill()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "DocNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Date" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "PromiseDate" });

            Sorts.Fields.Add(new SortField { PropertyName = "DocNo", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the alternate unit of measure list at ten rows a page. It sorts by UomSetId,
        /// which is not one of its three columns.
        /// </summary>
        private void SetDefaultUOMAlternate()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "UomRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "PriceCost" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" });
            Sorts.Fields.Add(new SortField { PropertyName = "UomSetId", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the bin move list at ten rows a page, showing the item, from bin, to bin, lot or
        /// serial number and quantity. The sort uses ItemRef.Id rather than the ItemRef.Name column
        /// shown, so rows group by item id, not alphabetically.
        /// </summary>
        private void SetDefaultBinMoveParameters()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "FromBinRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "ToBinRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 4, PropertyName = "LotOrSerialNo" });
            Columns.Add(new ListColumn() { DisplayOrder = 5, PropertyName = "Quantity" });
            
            Sorts.Fields.Add(new SortField { PropertyName = "ItemRef.Id", Direction = SortDirEnum.Asc });
        }

        /// <summary>
        /// Sets up the activity attachment list at ten rows a page, with the attachment name and
        /// description columns, sorted by attachment name.
        /// </summary>
        private void SetDefaultActivityAttachemnt()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "AttachmentRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "Description" });
            Sorts.Fields.Add(new SortField { PropertyName = "AttachmentRef.Name", Direction = SortDirEnum.Asc });
        }
        /// <summary>
        /// Sets up the price level item list at ten rows a page with the item name, item group and
        /// description columns, sorted by FullName. It sets no filter, unlike the item list default
        /// above.
        /// </summary>
        private void SetPriceLevelItemList()
        {
            Pagings.RecordsPerPage = 10;
            Columns.Add(new ListColumn() { DisplayOrder = 1, PropertyName = "FullName" });
            Columns.Add(new ListColumn() { DisplayOrder = 2, PropertyName = "ItemGroupRef.Name" });
            Columns.Add(new ListColumn() { DisplayOrder = 3, PropertyName = "Description" });
            Sorts.Fields.Add(new SortField { PropertyName = "FullName", Direction = SortDirEnum.Asc });
        }
    }

    
}
