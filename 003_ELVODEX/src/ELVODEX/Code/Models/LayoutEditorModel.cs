/*
 * Builds the default list-layout query for one record type shown under one layout, optionally
 * scoped to a parent record. The method copies its arguments into a fresh NCListJson and calls
 * Initialize on it. A single switch on the record type then sets the page size and appends display
 * columns, sort fields and, for some types, filters. A few branches also depend on the layout
 * type, the layout subtype, the parent type, a session preference, or an InventoryService built
 * from the model's AppSession. The filled query goes back to the caller, and nothing is stored on
 * the model.
 */
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public partial class LayoutEditorModel : GenericEditorModel<SavedLayout>
	{
		/// <summary>
		/// Returns a new query on every call, built only from the arguments and the rules below; no
		/// saved layout is read here. Each column gets its DisplayOrder either from the running
		/// counter lc or from a literal number. A record type with no label of its own gets the
		/// default branch: one Name column, sorted by Name ascending, with a hidden IsActive = 1
		/// filter. User, ListAccount, PaymentTerm, Role, Employee and the default branch never
		/// assign RecordsPerPage, so their page size is whatever the query held after Initialize.
		/// </summary>
		public NCListJson GetDefaultListLayout ( RecordTypeEnum type, LayoutTypeEnum layout, LayoutSubTypeEnum layoutSubType
																					 , RecordTypeEnum parentType, int parentId )
		{
			// A brand-new query object per call, so no state carries over from one default layout
			// to the next.
			NCListJson query = new NCListJson();
			// The five arguments are stored before Initialize runs, so whatever Initialize does
			// already sees the type, layout, subtype and parent. Some branches below read these
			// copies (query.Type, query.LayoutType, query.ParentType). Others read the parameters
			// type, layout and parentType directly.
			query.LayoutType = layout;
			query.LayoutSubType = layoutSubType;
			query.Type = type;
			query.ParentType = parentType;
			query.ParentId = parentId;
			// Must run before the switch. Every branch appends to query.Columns,
			// query.Sorts.Fields and query.Filters.Fields or assigns query.Pagings members, so
			// those must exist once Initialize returns. Some branches later strip sort entries
			// whose PropertyName is empty. That step only has an effect if entries are already in
			// the list when the branch starts.
			query.Initialize();
			// Running column number for the lc-based branches. DisplayOrder = lc++ takes the
			// current value and then increments it, so the first column gets 1, the second 2, and
			// so on. When a branch adds a column only under some condition, lc advances only if
			// the column is actually added, so the numbers stay consecutive without manual
			// renumbering.
			int lc = 1;
			// Exactly one section runs per call. C# matches case labels no matter where the
			// default section appears, so the default placed mid-switch still handles only record
			// types without their own label. All sections share one variable scope. That is why
			// locals declared in one section (c, service, qtyColumn, c2) can be named in later
			// sections, though each section must assign them before reading.
			switch ( type )
			{
				// Purchase order items show nine columns numbered 1 to 9, up to 1000 rows per
				// page. QuantityAssociated (9) is the only editable column;
				// QuantityPreviouslyAssociated and Quantity sit beside it read-only. Rows sort by
				// PromiseDate ascending, so the earliest promised lines come first.
				case RecordTypeEnum.PurchaseOrderItem:
					query.Pagings.RecordsPerPage = 1000;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PromiseDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LineNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityPreviouslyAssociated" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityAssociated", IsEditable = true } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "PromiseDate", Direction = SortDirEnum.Asc } );
					break;
				// Serial-number bins and lot bins share one layout: bin name, lot or serial
				// number, quantity and description at 1 to 4, with 1000 rows per page. Their sort
				// is the only one in this method that sets a FieldName ("ILNoNumber") alongside
				// PropertyName, and it runs descending.
				case RecordTypeEnum.ItemSNBin:
				case RecordTypeEnum.ItemLotBin:
					query.Pagings.RecordsPerPage = 1000;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LotOrSerialNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
					query.Sorts.Fields.Add( new SortField() { FieldName = "ILNoNumber", PropertyName = "LotOrSerialNo", Direction = SortDirEnum.Desc } );
					break;
				// Item-location history shows ten rows per page with four read-only columns
				// (TranType, DocNo, Date, MovementQuantity). It sorts by Date ascending, so the
				// oldest movement is listed first.
				case RecordTypeEnum.ItemLocation:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "MovementQuantity" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Asc } );
					break;
				// Deposit, bill and customer payments share a page size of 10000 and a descending
				// Id sort, so the newest Id is at the top. Only the column set differs, and the
				// test inside picks it from query.Type.
				case RecordTypeEnum.DepositPayment:
				case RecordTypeEnum.BillPayment:
				case RecordTypeEnum.CustomerPayment:
					query.Pagings.RecordsPerPage = 10000;
					lc = 1;
					// Customer payments get six columns, ending with an editable AppliedToDoc at 6
					// after Amount (4) and Unapplied (5). Deposit and bill payments get four
					// read-only columns instead: Date 1, TenderType 2, Amount 3, AppliedAmount 4.
					if ( query.Type == RecordTypeEnum.CustomerPayment )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PaymentRef.Id" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PaymentTranType" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Amount" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Unapplied" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AppliedToDoc", IsEditable = true } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TenderType" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Amount" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AppliedAmount" } );
					}
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Desc } );
					break;
				// Refunds follow the payment pattern: 10000 rows per page and Id descending. This
				// test uses the type parameter rather than query.Type.
				case RecordTypeEnum.DepositRefund:
				case RecordTypeEnum.CustomerRefund:
					query.Pagings.RecordsPerPage = 10000;
					lc = 1;
					// Customer refunds use the same six columns as customer payments, with
					// AppliedToDoc editable. Deposit refunds show RefundRef.Id, Date, Amount,
					// AppliedAmount and Unapplied at 1 to 5, with nothing editable.
					if ( type == RecordTypeEnum.CustomerRefund )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PaymentRef.Id" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PaymentTranType" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Amount" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Unapplied" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AppliedToDoc", IsEditable = true } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "RefundRef.Id" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Amount" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AppliedAmount" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Unapplied" } );
					}
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Desc } );
					break;
				// Item-vendor rows show eleven columns, up to 100000 rows on one page, sorted by
				// item name ascending. The first four columns are read-only. VendorRef.Name,
				// PORef.Name and LocationRef.Name are editable autocomplete boxes, and Quantity
				// and Cost are editable masked-decimal boxes. IsDropShip is an editable checkbox,
				// and ETA (11) is read-only.
				case RecordTypeEnum.ItemVendor:
					query.Pagings.RecordsPerPage = 100000;
					lc = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityRequired" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UOMRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "VendorRef.Name", EditableContentType = UIElementsEnum.TextBoxAutoComplete, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity", EditableContentType = UIElementsEnum.TextBoxMaskedDecimal, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Cost", EditableContentType = UIElementsEnum.TextBoxMaskedDecimal, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "IsDropShip", EditableContentType = UIElementsEnum.Checkbox, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PORef.Name", EditableContentType = UIElementsEnum.TextBoxAutoComplete, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LocationRef.Name", EditableContentType = UIElementsEnum.TextBoxAutoComplete, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ETA" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// A narrower version of the item-vendor layout with seven columns and the same
				// page size and sort. Only Quantity (5, masked decimal) and WORef.Name (6,
				// autocomplete) are editable. ETA closes the row at 7.
				case RecordTypeEnum.ItemLocationWO:
					query.Pagings.RecordsPerPage = 100000;
					lc = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityRequired" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UOMRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity", EditableContentType = UIElementsEnum.TextBoxMaskedDecimal, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "WORef.Name", EditableContentType = UIElementsEnum.TextBoxAutoComplete, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ETA" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Credit and debit memos show six columns numbered 1 to 6, with 10000 rows per
				// page and the newest Date first. AppliedAmount (5) is the only editable column.
				// OpenAmount (4) and Unapplied (6) sit on either side of it read-only.
				case RecordTypeEnum.CreditMemo:
				case RecordTypeEnum.DebitMemo:
					query.Pagings.RecordsPerPage = 10000;
					lc = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "OpenAmount" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AppliedAmount", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Unapplied" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					break;
				// Invoices and sales credits share this branch, and lc keeps the numbering
				// consecutive as columns drop in and out. For example, an Invoice outside
				// TreeViewFromLineSales gets DocNo 1, CustomerRef.Name 2, Date 3, PromiseDate 4,
				// CustomerPO 5, TotalAmount 6, StatusRef.Name 7. A SalesCredit in
				// TreeViewFromLineSales gets DocNo 1, Date 2, PromiseDate 3, TotalAmount 4,
				// StatusRef.Name 5.
				case RecordTypeEnum.Invoice:
				case RecordTypeEnum.SalesCredit:
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					// The customer name column is left out of the TreeViewFromLineSales layout
					// only.
					if ( layout != LayoutTypeEnum.TreeViewFromLineSales )
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CustomerRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PromiseDate" } );
					// CustomerPO is added for invoices only; sales credits never get it.
					if ( type == RecordTypeEnum.Invoice )
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CustomerPO" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TotalAmount" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					// The tree layout shows 5 rows with the newest Date first. Any other layout
					// shows 10 rows sorted by DocNo descending. This is the same split the order
					// branch applies further down.
					if ( layout == LayoutTypeEnum.TreeViewFromLineSales )
					{
						query.Pagings.RecordsPerPage = 5;
						query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					}
					else
					{
						query.Pagings.RecordsPerPage = 10;
						query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					}
					break;
				// Vendor returns use literal DisplayOrder values 1 to 5, so inserting a column
				// here means renumbering by hand. The view shows 10 rows sorted by DocNo
				// ascending, and the last column is Action.
				case RecordTypeEnum.VendorReturn:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "VendorRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "StatusRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Action" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Asc } );
					break;
				// Bill lines show ten lc-numbered columns, 10 per page, with Id ascending. Price,
				// MarginPercent and Cost are editable without an EditableContentType, so they keep
				// ListColumn's default editor. IsIncluded and IsSelected are editable checkboxes.
				case RecordTypeEnum.Bill:
					lc = 1;
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LineNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UomRef" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Price", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "MarginPercent", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Cost", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "IsIncluded", EditableContentType = UIElementsEnum.Checkbox, IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "IsSelected", EditableContentType = UIElementsEnum.Checkbox, IsEditable = true } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// The purchase-order log shows seven read-only columns, 5 rows per page, newest Id
				// first. RecordsPerPage is assigned after the columns here. Nothing in this method
				// reads it, so the order of these statements has no effect.
				case RecordTypeEnum.PurchaseOrderLog:
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Price" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "UomRef.Name" } );
					query.Pagings.RecordsPerPage = 5;
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Desc } );
					break;
				// Password schemas show 10 rows sorted by Name ascending. FinishedDateTime is the
				// only column anywhere in this method that sets IfChanges.
				case RecordTypeEnum.PasswordSchema:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RecordType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "LastResultsDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "FinishedDateTime", IfChanges = true } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					break;
				// The read-only reorder view has eleven columns numbered 1 to 11. They run from
				// item name, description and unit through Available, OnOrder, Required,
				// HistoricalUsage, vendor and Cost to SuggestedOrderQuantity and ETA. It shows 10
				// rows with Id ascending.
				case RecordTypeEnum.ItemReOrder:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Available" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "OnOrder" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Required" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "HistoricalUsage" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "VendorRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "Cost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 10, PropertyName = "SuggestedOrderQuantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 11, PropertyName = "ETA" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// Same columns as ItemReOrder, with edits added. VendorRef.Name becomes an
				// editable autocomplete box and Cost is editable. Two extra columns follow: an
				// editable OrderQuantity and a DocNo column.
				case RecordTypeEnum.ReOrderPO:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Available" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "OnOrder" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Required" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "HistoricalUsage" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "VendorRef.Name", IsEditable = true, EditableContentType = UIElementsEnum.TextBoxAutoComplete } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "Cost", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 10, PropertyName = "SuggestedOrderQuantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 11, PropertyName = "OrderQuantity", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 12, PropertyName = "ETA" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 12, PropertyName = "DocNo" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// Per-location reorder settings. AvgDailyUsage, Leadtime, SafetyStockDays and
				// MaxQtyDays are the editable inputs. ReorderPointComputed and MaxQtyComputed next
				// to them are read-only. The view shows 10 rows sorted by Id ascending.
				case RecordTypeEnum.ItemLocationReOrder:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "HistoricalUsage" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "AvgDailyUsage", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Leadtime", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "SafetyStockDays", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "ReorderPointComputed" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "MaxQtyDays", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 10, PropertyName = "MaxQtyComputed" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// These four types show a single FullName column sorted ascending, plus a hidden
				// yes/no filter keeping IsActive equal to 1. They leave the page size as
				// Initialize set it.
				case RecordTypeEnum.User:
				case RecordTypeEnum.ListAccount:
				case RecordTypeEnum.PaymentTerm:
				case RecordTypeEnum.Role:
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "FullName" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "FullName", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { IsHidden = true, PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Reached by any record type without its own label, wherever this section sits in
				// the switch. It adds one Name column sorted ascending and a hidden IsActive = 1
				// filter, and it leaves the page size alone.
				default:
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { IsHidden = true, PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Field and task options share this branch. In SummaryLine the pager is hidden and
				// 50 rows are shown. Any other layout shows 10 rows and leaves the pager's
				// visibility as it was.
				case RecordTypeEnum.FieldOption:
				case RecordTypeEnum.TaskOption:
					if ( query.LayoutType == LayoutTypeEnum.SummaryLine )
					{
						query.Pagings.IsVisible = false;
						query.Pagings.RecordsPerPage = 50;
					}
					else
					{
						query.Pagings.RecordsPerPage = 10;
					}
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "TypeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Subject" } );
					// Column 3 is DueDate for task options and ClosedDateTime for field options.
					// The sort chosen further down follows the same split.
					if ( query.Type == RecordTypeEnum.TaskOption )
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "DueDate" } );
					else
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "ClosedDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "AssignedToRef.Name" } );
					// Only task options get extra columns: Phone (6) and Email (7) in TopNav,
					// Priority (6) in SummaryLine, and nothing in other layouts. Task options sort
					// by DueDate ascending, field options by ClosedDateTime descending.
					if ( query.Type == RecordTypeEnum.TaskOption )
					{
						if ( query.LayoutType == LayoutTypeEnum.TopNav )
						{
							query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Phone" } );
							query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Email" } );
						}
						else if ( query.LayoutType == LayoutTypeEnum.SummaryLine )
						{
							query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Priority" } );
						}
						query.Sorts.Fields.Add( new SortField() { PropertyName = "DueDate", Direction = SortDirEnum.Asc } );
					}
					else
					{
						query.Sorts.Fields.Add( new SortField() { PropertyName = "ClosedDateTime", Direction = SortDirEnum.Desc } );
					}
					break;
				// Serial-number records show 10 rows of item, lot or serial number, expiration
				// date and last-modified date. The most recently modified record comes first.
				case RecordTypeEnum.ItemSN:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "LotOrSerialNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "ExpirationDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "RecordInfo.ModifiedDate" } );
					// Removes any sort entry already in the list whose PropertyName equals the
					// empty string, before the real sort is appended. An entry whose PropertyName
					// is null does not match and stays. Only the ItemSN, OverShortActivityLog,
					// ItemLocationBinLotSN, Document and ChangeForm branches run this removal.
					query.Sorts.Fields.RemoveAll( p => p.PropertyName == string.Empty );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "RecordInfo.ModifiedDate", Direction = SortDirEnum.Desc } );
					break;
				// Over/short activity shows five columns with 10 rows and the newest Date first.
				// It goes through the same empty-name sort removal as ItemSN.
				case RecordTypeEnum.OverShortActivityLog:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Id" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RecordType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "TenderType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Amount" } );
					query.Sorts.Fields.RemoveAll( p => p.PropertyName == string.Empty );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					break;
				// A new InventoryService is built from the model's AppSession each time this
				// branch runs. It is used only to pick the quantity column below. The branch shows
				// 10 rows, sorted by bin name ascending after the empty-name sort removal.
				case RecordTypeEnum.ItemLocationBinLotSN:
					InventoryService service = new InventoryService( AppSession );
					query.Pagings.RecordsPerPage = 10;
					// Item name and description are added when the layout is TopNav or the parent
					// is a Location, but not when the parent is a SalesReceiptLine. A
					// SalesReceiptLine parent is never a Location, so that exclusion only matters
					// in TopNav.
					if ( query.LayoutType == LayoutTypeEnum.TopNav || query.ParentType == RecordTypeEnum.Location )
					{
						if ( query.ParentType != RecordTypeEnum.SalesReceiptLine )
						{
							query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
							query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
						}
					}
					// Location name is added for TopNav or an Item parent. Example: an Item parent
					// outside TopNav gives LocationRef.Name 1, BinRef.Name 2, LotOrSerialNo 3, the
					// quantity column 4, UomRef.Name 5. A Location parent in TopNav gives
					// ItemRef.Name 1, Description 2, and then the rest at 3 to 7.
					if ( query.LayoutType == LayoutTypeEnum.TopNav || query.ParentType == RecordTypeEnum.Item )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LocationRef.Name" } );
					}
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LotOrSerialNo" } );
					// The quantity column's property name is the text form of whatever
					// GetQtyTypeEnum returns for the parent type. Which quantity field appears
					// therefore depends on the parent and is not fixed in this method.
					String qtyColumn = service.GetQtyTypeEnum( query.ParentType ).ToString();
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = qtyColumn } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UomRef.Name" } );
					query.Sorts.Fields.RemoveAll( p => p.PropertyName == string.Empty );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "BinRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// c is declared here and numbers the columns from 1. ItemRef.Name is always 1.
				// Both branches below add exactly three columns, so Quantity is always 5 and
				// UomRef.Name always 6. The view shows 10 rows, after the empty-name sort removal.
				case RecordTypeEnum.Document:
					query.Sorts.Fields.RemoveAll( p => p.PropertyName == string.Empty );
					query.Pagings.RecordsPerPage = 10;
					int c = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "ItemRef.Name" } );
					// For an Invoice or PurchaseOrder parent, the columns and the sort come from
					// SourceInfo. For any other parent they come from TargetInfo. Either way the
					// rows sort by that PromiseDate ascending.
					if ( query.ParentType == RecordTypeEnum.Invoice || query.ParentType == RecordTypeEnum.PurchaseOrder )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "SourceInfo.TranType" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "SourceInfo.DocNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "SourceInfo.PromiseDate" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "SourceInfo.PromiseDate", Direction = SortDirEnum.Asc } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "TargetInfo.TranType" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "TargetInfo.DocNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "TargetInfo.PromiseDate" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "TargetInfo.PromiseDate", Direction = SortDirEnum.Asc } );
					}
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "UomRef.Name" } );
					break;
				// c was declared in the Document section, and switch sections share one scope, so
				// the name is available here. It must still be assigned 1 before use, because an
				// assignment in another section does not make it definitely assigned here. The
				// branch adds seven columns with the newest Date first.
				case RecordTypeEnum.CreditRequest:
					query.Pagings.RecordsPerPage = 10;
					c = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "RelatedToEntityRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "RelatedToEntityType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "Memo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c++, PropertyName = "Status" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					break;
				// Change forms show eight columns numbered 1 to 8, with 10 rows and the earliest
				// PromiseDate first. The same empty-name sort removal runs here.
				case RecordTypeEnum.ChangeForm:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RelatedToEntityRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "PromiseDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Cost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "Amount" } );
					query.Sorts.Fields.RemoveAll( p => p.PropertyName == string.Empty );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "PromiseDate", Direction = SortDirEnum.Asc } );
					break;
				// Bill matching shows seven lc-numbered columns sorted by item name.
				// QuantityCounted (5) is the only editable column, placed next to the read-only
				// QuantityInSystem (6).
				case RecordTypeEnum.BillMatch:
					lc = 1;
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LotOrSerialNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityCounted", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityInSystem" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UomRef" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Works show five literal-numbered columns with 10 rows and the highest DocNo
				// first.
				case RecordTypeEnum.Works:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "AccountRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "ClassRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Cycle counts show item, description, quantity, unit, Cost and CostExt at 1 to 6,
				// with 10 rows sorted by item name.
				case RecordTypeEnum.CycleCount:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Checks show five lc-numbered columns (1 to 5) with the highest DocNo first.
				case RecordTypeEnum.Check:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AccountRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ClassRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Same six columns, page size and item-name sort as CycleCount.
				case RecordTypeEnum.InventoryTransfer:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Receipts and bill credits drop the vendor column in TreeViewFromLineSales, as
				// the invoice branch does with the customer column. They sort by DocNo descending.
				case RecordTypeEnum.ReceiveInventory:
				case RecordTypeEnum.BillCredit:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					if ( query.LayoutType != LayoutTypeEnum.TreeViewFromLineSales )
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "VendorRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TotalAmount" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					// The hidden filter compares TranType with the integer value of the model's
					// own Type member (this.Type), written as decimal text. FieldType is not set
					// here, so FilterField's default applies.
					query.Filters.Fields.Add( new FilterField() { IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName = "TranType", FilterValueArray = ( ( int )this.Type ).ToString() } );
					break;
				// Assembly-by-item shows six literal-numbered document columns with 10 rows and
				// the highest DocNo first.
				case RecordTypeEnum.ItemAssemblyByItem:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "TotalAmount" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Sales receipt lines show seven read-only columns from item through PriceExt and
				// tax code, sorted by item name ascending.
				case RecordTypeEnum.SalesReceiptLine:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Price" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "PriceExt" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "SalesTaxCodeRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Orders, sales and ReOrderSO share this branch. Its own counter c2 starts at 0,
				// so these three types number their columns from 0, not from 1 as the lc-based
				// branches do.
				case RecordTypeEnum.Order:
				case RecordTypeEnum.Sale:
				case RecordTypeEnum.ReOrderSO:
					// The tree layout shows 5 rows; every other layout shows 10.
					if ( query.LayoutType == LayoutTypeEnum.TreeViewFromLineSales )
						query.Pagings.RecordsPerPage = 5;
					else
						query.Pagings.RecordsPerPage = 10;
					int c2 = 0;
					// Example, ReOrderSO outside the tree layout: DocNo 0, CustomerRef.Name 1,
					// TranType 2, CustomerPO 3, TotalAmount 4, StatusRef.Name 5. It gets neither
					// IsShipped nor IsReturned.
					query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "DocNo" } );
					if ( query.LayoutType != LayoutTypeEnum.TreeViewFromLineSales )
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "CustomerRef.Name" } );
					if ( query.Type == RecordTypeEnum.ReOrderSO )
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "TranType" } );
					// The tree layout adds Date, ShipToRef.Name, LocationRef.Name, TrackingNo and
					// Amount. Example, an Order in TreeViewFromLineSales: DocNo 0, Date 1,
					// ShipToRef.Name 2, LocationRef.Name 3, TrackingNo 4, Amount 5, CustomerPO 6,
					// TotalAmount 7, IsShipped 8, StatusRef.Name 9.
					if ( query.LayoutType == LayoutTypeEnum.TreeViewFromLineSales )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "ShipToRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "LocationRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "TrackingNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "Amount" } );
					}
					query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "CustomerPO" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "TotalAmount" } );
					// Orders add IsShipped and sales add IsReturned. Example, a Sale outside the
					// tree layout: DocNo 0, CustomerRef.Name 1, CustomerPO 2, TotalAmount 3,
					// IsReturned 4, StatusRef.Name 5.
					if ( query.Type == RecordTypeEnum.Order )
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "IsShipped" } );
					else if ( query.Type == RecordTypeEnum.Sale )
						query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "IsReturned" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = c2++, PropertyName = "StatusRef.Name" } );
					// Outside the tree layout the highest DocNo comes first; inside it, the newest
					// Date.
					if ( query.LayoutType != LayoutTypeEnum.TreeViewFromLineSales )
						query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					else
						query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					break;
				// The sort and filter are added before the columns. Each goes into its own list,
				// so this order does not change the result. This IsActive filter does not set
				// IsHidden, so FilterField's default applies, and the page size is left as
				// Initialize set it.
				case RecordTypeEnum.Employee:
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RoleRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Email" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "IsActive" } );
					break;
				// The parentType parameter picks the view. Under a Vendor parent the rows are
				// listed by item, with IsDefault shown and sorted by item name. Under any other
				// parent they are listed by vendor, with VendorUPC added, no IsDefault, and sorted
				// by vendor name.
				case RecordTypeEnum.Account:
					query.Pagings.RecordsPerPage = 10;
					if ( parentType == RecordTypeEnum.Vendor )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "VendorPartNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Cost" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "MinOrder" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "OrderIncrement" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Leadtime" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "IsDefault" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "ItemRef.Name", Direction = SortDirEnum.Asc } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "VendorRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "VendorPartNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "VendorUPC" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Cost" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "MinOrder" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "OrderIncrement" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Leadtime" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "VendorRef.Name", Direction = SortDirEnum.Asc } );
					}
					break;
				// Cross-sell rows show customer name, customer number and note, 10 per page,
				// sorted by customer name.
				case RecordTypeEnum.ItemCrossSell:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "CustomerRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "CustomerNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Note" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "CustomerRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Substitutes show the related item, its description and RelatedItemType, sorted
				// by the related item's name.
				case RecordTypeEnum.ItemSubstitute:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "RelatedItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RelatedItemType" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "RelatedItemRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// The Edit subtype shows five columns with QuantityPer before PricePer. Every
				// other subtype shows eight, with PricePer first and IsOneTime, IsDefault and
				// IsOptional added. Both sort by Id ascending.
				case RecordTypeEnum.ItemAssembly:
					query.Pagings.RecordsPerPage = 10;
					if ( query.LayoutSubType == LayoutSubTypeEnum.Edit )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "QuantityPer" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "PricePer" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "IsActive" } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "PricePer" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "QuantityPer" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "IsOneTime" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "IsActive" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "IsDefault" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "IsOptional" } );
					}
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// Kits sort by DisplayOrder, a property not among the four displayed columns. A
				// sort field need not match a column.
				case RecordTypeEnum.Kit:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Type" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "IsActive" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DisplayOrder", Direction = SortDirEnum.Asc } );
					break;
				// Default project tasks show ten columns from item through StdCost, StdCostExt and
				// the IsOneTime, IsCosted and IsActive flags. They are ordered by DisplayOrder
				// ascending.
				case RecordTypeEnum.ProjectDefaultTask:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "LineInstructions" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "QuantityPer" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "StdCost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "StdCostExt" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "IsOneTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "IsCosted" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 10, PropertyName = "IsActive" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DisplayOrder", Direction = SortDirEnum.Asc } );
					break;
				// Default project steps show nine columns including PartsCost, NonPartsCost and
				// TotalCost. They are ordered by DisplayOrder ascending.
				case RecordTypeEnum.ProjectDefaultStep:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "StepRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "TimeToComplete" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "PartsCost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "NonPartsCost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "TotalCost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "IsActive" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DisplayOrder", Direction = SortDirEnum.Asc } );
					break;
				// Import files show eight columns: file name, record type, three timestamps, and
				// the Inserts, Updates and Errors counts. The newest CreatedDateTime is listed
				// first.
				case RecordTypeEnum.ImportFile:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "FileName" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RecordType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "CreatedDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "StartedDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "FinishedDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Inserts" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Updates" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "Errors" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "CreatedDateTime", Direction = SortDirEnum.Desc } );
					break;
				// The tree layout shows DocNo, Date, PromiseDate and TotalAmount. Other layouts
				// show DocNo, VendorRef.Name, Date and PromiseDate. StatusRef.Name is 5 in both,
				// and both sort by DocNo descending.
				case RecordTypeEnum.PurchaseRequest:
					query.Pagings.RecordsPerPage = 10;
					if ( query.LayoutType == LayoutTypeEnum.TreeViewFromLineSales )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PromiseDate" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TotalAmount" } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "VendorRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PromiseDate" } );
					}
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Work orders show six columns sorted by LineNo, a property that is not displayed.
				case RecordTypeEnum.WorkOrder:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Cost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "CostExt" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// The braces give enabled its own scope inside the switch. Example, Invoice
				// parent: LineNo 1, ItemRef.Name 2, Description 3, Quantity 4, QuantityFilled 5,
				// UomRef.Name 6, Price 7, PriceExt 8, SalesTaxCodeRef.Name 9, IsCleared 10, all
				// read-only.
				case RecordTypeEnum.SalesLine:
					{
						bool enabled = false;
						lc = 1;
						// enabled can become true only under a SalesCredit parent, from the
						// SORFQEnabled preference read through SessionHelper. Any other parent
						// leaves Quantity and Price read-only.
						if ( parentType == RecordTypeEnum.SalesCredit )
							enabled = SessionHelper.GetPrefValue( "SORFQEnabled", typeof( bool ), false, null );
						query.Pagings.RecordsPerPage = 10;
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LineNo" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity", IsEditable = enabled } );
						if ( parentType == RecordTypeEnum.Invoice )
							query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityFilled" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UomRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Price", IsEditable = enabled } );
						// With enabled set, Quantity and Price are editable and an editable
						// MarginPercent is inserted at 7. PriceExt then moves to 8 and the tax
						// code to 9.
						if ( enabled )
							query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "MarginPercent", IsEditable = enabled } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PriceExt" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "SalesTaxCodeRef.Name" } );
						if ( parentType == RecordTypeEnum.Invoice )
							query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "IsCleared" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					}
					break;
				// Adjustment lines show eight lc-numbered columns: OldValue, Amount and NewValue
				// in that order, then Quantity and unit. They sort by LineNo ascending.
				case RecordTypeEnum.AdjustmentLine:
					lc = 1;
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "LineNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "OldValue" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Amount" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "NewValue" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "UomRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// Cross-references show name, creation date and creator, sorted by Name ascending.
				case RecordTypeEnum.ItemCrossReference:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RecordInfo.CreatedDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RecordInfo.CreatedBy" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					break;
				// Time entries show who, start, end and hours, 10 rows, Id ascending.
				case RecordTypeEnum.TimeEntry:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "EmployeeOrVendorRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "StartDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "EndDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Hours" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// Shipping packages show PackageNo, TrackingNo, Weight and Action at 1 to 4,
				// sorted by PackageNo ascending.
				case RecordTypeEnum.ShippingPackage:
					lc = 1;
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PackageNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TrackingNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Weight" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Action" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "PackageNo", Direction = SortDirEnum.Asc } );
					break;
				case RecordTypeEnum.ShippingPackageItem:
				case RecordTypeEnum.ShippingPackageItemSN:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "LotOrSerialNo" } );
					// Quantity is editable for ShippingPackageItem rows and read-only for
					// ShippingPackageItemSN rows, because IsEditable takes the result of the type
					// comparison.
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity", IsEditable = type == RecordTypeEnum.ShippingPackageItem } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// Purchase orders and credits sort by DocNo descending. A hidden integer filter
				// excludes rows whose StatusType equals StatusTypeEnum.Installed, with the value
				// written as decimal text.
				case RecordTypeEnum.PurchaseOrder:
				case RecordTypeEnum.Credit:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "PromiseDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "QuantityOrdered" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "StatusType" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					query.Filters.Fields.Add( new FilterField() { IsHidden = true, PropertyName = "StatusType", Operator = FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncInt, FilterValueArray = ( ( int )StatusTypeEnum.Installed ).ToString() } );
					break;
				// Task labor shows seven literal-numbered columns from item through StdCostExt,
				// ordered by LineNo ascending.
				case RecordTypeEnum.TaskLabor:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "QuantityPer" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "StdCost" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "StdCostExt" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// Task steps show eight columns from step name through status, ordered by StepNo,
				// which is not a displayed column.
				case RecordTypeEnum.TaskStep:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "StepRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "StepRef.Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "BudgetedTimeToComplete" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "ActualTimeToComplete" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "StartDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "FinishedDateTime" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "StepNo", Direction = SortDirEnum.Asc } );
					break;
				// Tasks show 5 rows, the only branch here besides the tree and log views with that
				// size. The latest DueDate comes first.
				case RecordTypeEnum.Task:
					query.Pagings.RecordsPerPage = 5;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "TypeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Subject" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "RelatedToEntityRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "DueDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Reminder" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DueDate", Direction = SortDirEnum.Desc } );
					break;
				// Document templates show name, creation timestamp and creator, sorted by Name.
				case RecordTypeEnum.DocTemplate:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RecordInfo.DateTimeCreated" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RecordInfo.CreatedBy" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					break;
				// Rate results show four lc-numbered columns sorted by ServiceTypeDescription
				// ascending.
				case RecordTypeEnum.FedExRateInfo:
					query.Pagings.RecordsPerPage = 10;
					lc = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ServiceTypeDescription" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ServiceDeliveryDateOrTransitDays" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PublishedListRate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AccountNegotiatedRate" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "ServiceTypeDescription", Direction = SortDirEnum.Asc } );
					break;
				// Purchase and sales order line items show 10000 rows per page. Their four columns
				// track Quantity, QuantityFilled and QuantityUnfilled by PromiseDate, earliest
				// first.
				case RecordTypeEnum.PurchaseOrderLineItem:
				case RecordTypeEnum.SalesOrderLineItem:
					query.Pagings.RecordsPerPage = 10000;
					lc = 1;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PromiseDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityFilled" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "QuantityUnfilled" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "PromiseDate", Direction = SortDirEnum.Asc } );
					break;
				// This IsActive filter sets only PropertyName and FilterValueArray. Its Operator,
				// FieldType and IsHidden keep FilterField's defaults.
				case RecordTypeEnum.ProjectCategory:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "IsCustom" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "RecordInfo.ModifiedDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "RecordInfo.ModifiedBy" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Subject", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", FilterValueArray = "1" } );
					break;
				// Task types sort by RecordType ascending. The IsActive filter sets FieldType to
				// yes/no but leaves Operator at its default.
				case RecordTypeEnum.ProjectTaskType:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "RecordType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "IsCustom" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "IsDefault" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "RecordInfo.ModifiedDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "RecordInfo.ModifiedBy" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "RecordType", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" } );
					break;
				// Option types use the same sort and filter as task types, over six columns.
				case RecordTypeEnum.ProjectOptionType:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "RecordType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "IsCustom" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "IsDefault" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "RecordInfo.ModifiedDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "RecordInfo.ModifiedBy" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "RecordType", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" } );
					break;
				// Transfers in show five lc-numbered columns, from and to locations included, with
				// the highest DocNo first.
				case RecordTypeEnum.TransferIn:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "FromLocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "ToLocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Transfer lines show four columns ordered by LineNo ascending.
				case RecordTypeEnum.TransferLineItem:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "UomRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// Equipment sorts by DocNo descending. A hidden integer filter excludes rows whose
				// StatusRef.Id equals StatusEnum.Completed, cast to long and written as text.
				case RecordTypeEnum.Equipment:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CustomerRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "EstCompletionDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					query.Filters.Fields.Add( new FilterField() { IsHidden = true, PropertyName = "StatusRef.Id", Operator = FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncInt, FilterValueArray = ( ( long )StatusEnum.Completed ).ToString() } );
					break;
				// RMA items show EstQuantity beside Quantity, six columns by LineNo.
				case RecordTypeEnum.RMAItem:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "EstQuantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Price" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// Serialized RMA items show twelve literal-numbered columns, from item and
				// technician note through warranty type, expiry and employee. They are ordered by
				// LineNo.
				case RecordTypeEnum.RMAItemSN:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ItemRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "TechNote" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "LotOrSerial" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Quantity" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "ClosedDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 9, PropertyName = "RMATypeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 10, PropertyName = "WarrantyTypeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 11, PropertyName = "WarrentyExpDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 12, PropertyName = "EmployeeRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "LineNo", Direction = SortDirEnum.Asc } );
					break;
				// RMA comments show problem code, description and comments by Id ascending.
				case RecordTypeEnum.RMAComment:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "ProblemCodeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Comments" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Id", Direction = SortDirEnum.Asc } );
					break;
				// RMAs show the same five lc-numbered columns as Equipment, sorted by DocNo
				// descending, but without its status filter.
				case RecordTypeEnum.RMA:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CustomerRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "EstCompletionDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// The change log shows five columns, newest Date first.
				case RecordTypeEnum.ChangeLog:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "RelatedToEntityRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Quantity" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc } );
					break;
				// Credit request items show six columns, earliest PromiseDate first.
				case RecordTypeEnum.CreditRequestItem:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "RelatedToEntityRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "PromiseDate" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Quantity" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "PromiseDate", Direction = SortDirEnum.Asc } );
					break;
				// Expenses show six lc-numbered columns, from DocNo through VendorRefNo and
				// status, with the highest DocNo first.
				case RecordTypeEnum.Expense:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Date" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "AccountRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "VendorRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "VendorRefNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "StatusRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Desc } );
					break;
				// Under an ItemGroup parent, the view shows three columns with no Type column and
				// filters out items whose Type is ItemTypeEnum.Group, with no IsActive filter. Any
				// other parent gets five columns and an IsActive = 1 filter. Neither filter sets
				// IsHidden.
				case RecordTypeEnum.Item:
					query.Pagings.RecordsPerPage = 10;
					if ( query.ParentType == RecordTypeEnum.ItemGroup )
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "FullName" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "ItemGroupRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Description" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "FullName", Direction = SortDirEnum.Asc } );
						query.Filters.Fields.Add( new FilterField() { PropertyName = "Type", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = ( ( int )ItemTypeEnum.Group ).ToString() } );
					}
					else
					{
						query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "FullName" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Type" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "ItemGroupRef.Name" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Description" } );
						query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "UomRef.Name" } );
						query.Sorts.Fields.Add( new SortField() { PropertyName = "FullName", Direction = SortDirEnum.Asc } );
						query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					}
					break;
				// Ship-to and vendor addresses share seven columns sorted by Name, with an
				// IsActive = 1 filter.
				case RecordTypeEnum.ShipToAddress:
				case RecordTypeEnum.VendorAddress:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Addr2" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "City" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "State" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Contact" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Email" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Phone" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				case RecordTypeEnum.Contact:
					// The SideList layout shows 3 contacts per page; every other layout shows 10.
					query.Pagings.RecordsPerPage = query.LayoutType == LayoutTypeEnum.SideList ? 3 : 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					// Only TopNav adds the customer column at 2. Without it the numbers run 1, 3,
					// 4, 5.
					if ( query.LayoutType == LayoutTypeEnum.TopNav )
						query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "CustomerRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "Email" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Phone" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "AddressRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Locations show name and address parts at 1 to 6, sorted by Name, with an
				// IsActive = 1 filter.
				case RecordTypeEnum.Location:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "Addr1" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "City" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "State" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "Zip" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "Country" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Bin locations show 100 rows of bin name and quantity, numbered 1 and 4, sorted
				// by bin name.
				case RecordTypeEnum.BinLocation:
					query.Pagings.RecordsPerPage = 100;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Quantity" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "BinRef.Name", Direction = SortDirEnum.Asc } );
					break;
				// Adjustments show 100 rows per page. Amount (7) is the only editable column,
				// between OldValue (6) and NewValue (8), and rows sort by DocNo ascending.
				case RecordTypeEnum.Adjustment:
					query.Pagings.RecordsPerPage = 100;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "TranType" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "DocNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "LocationRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "BinRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 5, PropertyName = "LotOrSerialNo" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 6, PropertyName = "OldValue" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 7, PropertyName = "Amount", IsEditable = true } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 8, PropertyName = "NewValue" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "DocNo", Direction = SortDirEnum.Asc } );
					break;
				// Bins show name and the IsActive, IsDefault and IsAvailable flags, sorted by
				// Name, with an IsActive = 1 filter.
				case RecordTypeEnum.Bin:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "IsActive" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "IsDefault" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "IsAvailable" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Columns are added in a different order from their DisplayOrder: Description is
				// added second but numbered 4, and IsActive and IsCustom take 2 and 3.
				case RecordTypeEnum.CustomList:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = 1, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 4, PropertyName = "Description" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 2, PropertyName = "IsActive" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = 3, PropertyName = "IsCustom" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Vendors show address parts taken from PrimaryBillAddress, six lc-numbered
				// columns, sorted by Name.
				case RecordTypeEnum.Vendor:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CompanyName" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PrimaryBillAddress.Addr2" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PrimaryBillAddress.City" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "PrimaryBillAddress.State" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TypeRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "Name", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
				// Customers and leads show address parts from BillAddress plus the sales rep,
				// seven lc-numbered columns, sorted by FullName.
				case RecordTypeEnum.Customer:
				case RecordTypeEnum.Lead:
					query.Pagings.RecordsPerPage = 10;
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "FullName" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "CompanyName" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BillAddress.Addr2" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BillAddress.City" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "BillAddress.State" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "TypeRef.Name" } );
					query.Columns.Add( new ListColumn() { DisplayOrder = lc++, PropertyName = "SalesRepRef.Name" } );
					query.Sorts.Fields.Add( new SortField() { PropertyName = "FullName", Direction = SortDirEnum.Asc } );
					query.Filters.Fields.Add( new FilterField() { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo, FilterValueArray = "1" } );
					break;
			}
			// The caller gets the same object that was built above, with no copy made.
			return query;
		}
	}
}
