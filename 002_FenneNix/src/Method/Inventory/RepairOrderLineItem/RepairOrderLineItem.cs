/*
 * Maps a repair order line to tblRepairOrderItem and provides the service that loads it along with
 * its components, its problem codes, and the fill, shipment or receipt records behind a lot or
 * serial number. RepairOrderLineItemService loads the line first. LoadAll then fills
 * ComponentItems and RepairCodes by filtering child services on the line's Id, so Id must be set
 * before those calls. The lookup methods build TOP 1 queries over the lot-number tables, ordered
 * newest first, and pass the key they find to another service's Load on the same DB context.
 * RepairOrderLineItemLinkedDoc records which target document a line is linked to. Deleting that
 * link clears dates on the line and, for some types, refreshes inventory on a background task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Web;
using FenneNix.Resources;

namespace FenneNix
{
	[NCDisplayHint(ValueProperty = "Id", TextProperty = "Id")]

	public class RepairOrderLineItem : LineItem
	{
		#region constructors
		/// <summary>
		/// Starts ComponentItems and LinkedDocs as empty lists. RepairCodes gets no list here and
		/// stays null until LoadRepairCodes assigns one.
		/// </summary>
		public RepairOrderLineItem()
		{
			ComponentItems = new List<RepairOrderItemComponent>();
			LinkedDocs = new List<RepairOrderLineItemLinkedDoc>();
		}
		#endregion

		#region data properties

		[NCExcludeFromSave, NCExcludeFromLoad]
		public string CustomFieldTable { get { return "tblRepairOrderItem"; } }

		public override List<CustomFieldData> CustomFields { get; set; }

		[NCColumn("ROIID")]
		[Display(ResourceType =typeof(PropertyNames))]
		public override int Id { get { return base.Id; } set { base.Id = value; } }

		[NCExcludeFromLayout, NCColumn("ROIROID")]
		public int DocNo { get; set; }

		[NCExcludeFromLayout, NCColumn("ROIROTranTypeID")]
		public RecordTypeEnum TranType { get; set; }
		 
		[NCExcludeFromLayout]
		[NCColumn("ROIDisplayOrder")]
		public override short LineNo { get { return base.LineNo; } set { base.LineNo = value; } }

		[NCJoinField(TableName = "ItemInventory", ForeignKey = "ROIItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
		[Required(ErrorMessageResourceName = "Required",ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public override EntityRef ItemRef { get { return base.ItemRef; } set { base.ItemRef = value; } }

		/// <summary>
		/// Paired join: a tblItem_LotSer row matches only when both the item id and the lot/serial
		/// text agree with this line. It is read-only here and is not saved.
		/// </summary>
		[NCParedJoinField(TableName = "tblItem_LotSer", ForeignKey = "ROIItemID", PrimaryKey = "ItemID", PrimaryName = "LotSer", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.LotOrSerial, SourceForeignKey = "ROILotSer", SourcePrimaryKey = "LotSer")]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[NCExcludeFromSave]
		public EntityRef LotOrSerialRef { get; set; }

		[NCColumn("ROILotSer")]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[StringLength(100, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public string LotOrSerialNo { get; set; }

		/// <summary>
		/// The lower bound of 0.0001 means a quantity of zero, or any negative quantity, fails
		/// validation.
		/// </summary>
		[NCColumn("ROIQty")]
		[Range(0.0001, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public override decimal Quantity { get { return base.Quantity; } set { base.Quantity = value; } }

		[NCJoinField(TableName = "tblRMAType", ForeignKey = "ROIRMATypeID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.RMAType)]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public EntityRef RMATypeRef { get; set; }

		[NCJoinField(TableName = "tblWarrantyType", ForeignKey = "ROIWarrantyID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.WarrantyType)]
		[Display(ResourceType = typeof(PropertyNames))]
		public EntityRef WarrantyTypeRef { get; set; }

		[NCColumn("ROIWarrantyExpDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(PropertyNames))]
		public DateTime? WarrantyExpDate { get; set; }

		[NCJoinField(TableName = "Employee", ForeignKey = "ROIAssignedToEmployeeID", PrimaryKey = "NCEmployeeID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.EmployeeOrOtherName)]
		[Display(ResourceType = typeof(PropertyNames))]
		public EntityRef EmployeeRef { get; set; }

		[NCColumn("ROITechNotes")]
		[UIHint("TextArea")]
		[Display(ResourceType = typeof(PropertyNames))]
		public string TechNote { get; set; }

		[NCColumn("ROIDesc")]
		[UIHint("TextArea")]
		[Display(ResourceType = typeof(PropertyNames))]
		[StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
		public override string Description { get { return base.Description; } set { base.Description = value; } }

		[NCJoinField(TableName = "tblLocations", ForeignKey = "ROIShipFromID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public EntityRef LocationRef { get; set; }

		[NCJoinField(TableName = "tblBin", ForeignKey = "ROIBinID", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Bin)]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		public EntityRef BinRef { get; set; }

		[NCColumn("ROICloseDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(PropertyNames))]
		public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// The formula gives 1 when ROICloseDate is set and 0 otherwise, which mirrors the getter
        /// for queries and filters.
        /// </summary>
        [NCExcludeFromSave]
		[NCCalculatedField(Formula = "case when tblRepairOrderItem.ROICloseDate is null then 0 else 1 end ")]
		public bool IsClosed
		{
			get
			{
				return this.ClosedDate.HasValue;
			}
			// Assignments are discarded, so the value always follows ClosedDate, including when a
			// loaded column value is assigned.
			set
			{
				//do nothing
			}
		}

		[NCColumn("ROIReceivedDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(PropertyNames))]
		public DateTime? ReceivedDate { get; set; }

		[NCColumn("ROIReturnDate")]
		[UIHint("Date")]
		[Display(ResourceType = typeof(PropertyNames))]
		public DateTime? ReturnDate { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
		public List<RepairOrderItemComponent> ComponentItems { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
		public List<RepairOrderItemProblemCode> RepairCodes { get; set; }

		/// <summary>
		/// Read from the HasLotSer field of the item joined through ItemRef; it is not stored on
		/// the line.
		/// </summary>
		[NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "HasLotSer")]
		[NCExcludeFromSave]
		public virtual bool TrackLotOrSerial { get; set; }

		/// <summary>
		/// Taken from the RepairTypeID field of the joined RMA type row, so it changes only when
		/// RMATypeRef changes.
		/// </summary>
		[NCJoinFieldExtension(PropertyName = "RMATypeRef", FieldName = "RepairTypeID")]
		[NCExcludeFromSave]
		public virtual RepairTypeEnum RepairType { get; set; }

		/// <summary>
		/// True for a saved line (Id not 0) whose LotOrSerialRef is null, meaning the paired join
		/// found no lot/serial row for it. For example, Id 12 with no match gives true, while an
		/// unsaved line with Id 0 always gives false.
		/// </summary>
		[NCExcludeFromSave, NCExcludeFromLoad]
		public bool IsNewLotOrSerialNo
		{
			get
			{
				return LotOrSerialRef == null && Id != 0;
			}
			set
			{
				//do nothing
			}
		}

		[NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
		public List<RepairOrderLineItemLinkedDoc> LinkedDocs { get; set; }
		
		#endregion
	}

	public class RepairOrderLineItemService : DataServiceAttributes<RepairOrderLineItem>
	{
		public RepairOrderLineItemService(SessionInfo session)
			: base(session, "tblRepairOrderItem", "ROIID", RecordTypeEnum.RepairOrderLineItem, true)
		{
		}

		public override RepairOrderLineItem Load(int id)
		{
			return base.Load(id);
		}

		/// <summary>
		/// Loads the line by key and then fills its child collections. LinkedDocs is not filled
		/// here; RepairOrderLineItemLinkedDocService.List(roiid) returns those rows.
		/// </summary>
		public RepairOrderLineItem LoadAll(int id)
		{
			RepairOrderLineItem lineItem = Load(id);
			LoadAll(lineItem);
			return lineItem;
		}

		public void LoadAll(RepairOrderLineItem lineItem)
		{
			LoadComponents(lineItem);
			LoadRepairCodes(lineItem);
		}
		
		/// <summary>
		/// Returns the repair order number (ROIROID) of a line. When the scalar comes back null,
		/// Convert.ToInt32 turns it into 0.
		/// </summary>
		public int GetDocNo(int Id)
		{
			DB = AppSession.GetDBContext();
			using (DB.Connection)
			{
				return Convert.ToInt32(DB.ExecScalar("select top 1 ROIROID from [tblRepairOrderItem] where ROIID = " + Id));
			}
		}

		/// <summary>
		/// Selects the component rows whose ROICROIID equals the line's Id. The same filter is also
		/// set as the service's DefaultFilters.
		/// </summary>
		public void LoadComponents(RepairOrderLineItem lineItem)
		{
			RepairOrderItemComponentService itemService = new RepairOrderItemComponentService(AppSession);
			List<FilterField> filters = new List<FilterField>();
			filters.Add(new FilterField() { IsHidden = true, FieldName = "ROICROIID", FilterValueArray = lineItem.Id.ToString() });
			itemService.DefaultFilters = filters;
			lineItem.ComponentItems = itemService.List(filters, null, "");
		}

		/// <summary>
		/// Relies on DefaultFilters alone, because List() is called without arguments. The
		/// ROIPCROIID filter therefore has to be assigned before the call.
		/// </summary>
		public void LoadRepairCodes(RepairOrderLineItem lineItem)
		{
			RepairOrderItemProblemCodeService codeService = new RepairOrderItemProblemCodeService(AppSession);
			List<FilterField> filters = new List<FilterField>();
			filters.Add(new FilterField() { IsHidden = true, FieldName = "ROIPCROIID", FilterValueArray = lineItem.Id.ToString() });
			codeService.DefaultFilters = filters;
			lineItem.RepairCodes = codeService.List();
		}

		/// <summary>
		/// Gets the latest Date from fills for that customer/item/lotorserial
		/// </summary>
		/// <param name="customerId"></param>
		/// <param name="itemId"></param>
		/// <param name="lotOrSerial"></param>
		/// <returns></returns>
		public FillLotOrSerial GetWarrantyTypeAndDate(int customerId, int itemId, string lotOrSerial)
		{
			DB = AppSession.GetDBContext();
			using (DB.Connection)
			{

				string sql = getFindLotSerSQL(RecordTypeEnum.FillLotOrSerial);
				// Fills the placeholders in getFindLotSerSQL in order: customer, item, the
				// lot/serial text passed through DBFunc.FixString, and the literal 4 compared
				// against SDISDTranTypeID.
				sql = String.Format(sql, customerId, itemId, DBFunc.FixString(lotOrSerial, false), 4);
				Object result = DB.ExecScalar(sql);
				if (result == null) return null;
				// The loader shares this method's DB context, so it runs on the connection the
				// using block controls.
				FillLotOrSerial est = new FillLotOrSerialService(AppSession) { DB = DB }.Load(Convert.ToInt32(result));
				// Date is moved forward by WarrantyDays, so the caller gets the end of warranty
				// rather than the fill date. For example, a fill with WarrantyDays 90 comes back
				// dated 90 days after it was filled.
				est.Date = est.Date.AddDays(est.WarrantyDays);
				return est;
			}
		}

		/// <summary>
		/// Same search as GetWarrantyTypeAndDate, but it selects SDICntr and loads the matching
		/// shipment line. Returns null when nothing matches.
		/// </summary>
		public ShipDocLineItem GetShipDocLineItem(int customerId, int itemId, string lotOrSerial)
		{
			DB = AppSession.GetDBContext();
			using (DB.Connection)
			{

				string sql = getFindLotSerSQL(RecordTypeEnum.ShipDocLineItem);
				sql = String.Format(sql, customerId, itemId, DBFunc.FixString(lotOrSerial, false), 4);

				Object result = DB.ExecScalar(sql);
				if (result == null) return null;

				return new ShipDocLineItemService(AppSession) { DB = DB }.Load(Convert.ToInt32(result));
			}
		}

		/// <summary>
		/// Searches bill lines instead of shipments. It joins lot numbers to lot rows to bill items
		/// on source, transaction type, the three reference numbers and the item. Because of ORDER
		/// BY BillReceivedDate DESC, TOP 1 gives the most recently received bill line.
		/// </summary>
		public ReceiverLineItem GetReceiverLineItem(int itemId, string lotOrSerial)
		{
			DB = AppSession.GetDBContext();
			using (DB.Connection)
			{

				string sql = "SELECT TOP 1  tblBillItem.BItemID " +
				" FROM tblItemLotNumbers INNER JOIN " +
				"  tblItemLot ON tblItemLotNumbers.ILNoItemID = tblItemLot.ItemLotItemID AND tblItemLotNumbers.ILNoTxnTypeID = tblItemLot.ItemLotTxnTypeID AND " +
				" tblItemLotNumbers.ILNoSourceID = tblItemLot.ItemLotSourceID AND tblItemLotNumbers.ILNoRefNo1 = tblItemLot.ItemLotRefNo1 AND " +
				"  tblItemLotNumbers.ILNoRefNo2 = tblItemLot.ItemLotRefNo2 AND tblItemLotNumbers.ILNoRefNo3 = tblItemLot.ItemLotRefNo3 AND " +
				"  tblItemLotNumbers.ILNoBinID = tblItemLot.ItemLotBinID INNER JOIN " +
				"    tblBill INNER JOIN " +
				"  tblBillItem ON tblBill.BillID = tblBillItem.BItemBillID AND tblBill.BillTranID = tblBillItem.BItemBillTranID ON tblItemLot.ItemLotSourceID = tblBillItem.BItemBillID AND " +
				" tblItemLot.ItemLotTxnTypeID = tblBillItem.BItemBillTranID AND tblItemLot.ItemLotRefNo1 = tblBillItem.BItemPOID AND " +
				"  tblItemLot.ItemLotRefNo2 = tblBillItem.BItemPOTranID AND tblItemLot.ItemLotRefNo3 = tblBillItem.BItemSeqNo AND tblItemLot.ItemLotItemID = tblBillItem.BitemItemID " +
				" WHERE tblBillItem.BitemItemID = {0} AND tblItemLotNumbers.ILNoNumber ={1} AND  tblBillItem.BItemBillTranID ={2} ORDER BY " +
				" tblBill.BillReceivedDate DESC";
				// Placeholders in order are the item, the lot/serial text passed through
				// DBFunc.FixString, and the literal 2 compared against BItemBillTranID. There is
				// no customer filter.
				sql = String.Format(sql, itemId, DBFunc.FixString(lotOrSerial, false), 2);

				Object result = DB.ExecScalar(sql);
				if (result == null) return null;

				return new ReceiverLineItemService(AppSession) { DB = DB }.Load(Convert.ToInt32(result));
			}
		}

		/// <summary>
		/// Builds the shared lot/serial lookup. ShipDocLineItem selects SDICntr, and any other type
		/// selects ILNoID. The joins match lot numbers to lot rows on every key column and then to
		/// shipment items on document, type, item, order and display order. Placeholders {0} to {3}
		/// are customer, item, lot text and transaction type, and SDDate DESC makes TOP 1 the
		/// newest shipment.
		/// </summary>
		private string getFindLotSerSQL(RecordTypeEnum typeToGet)
		{

			return "SELECT TOP 1  " +
				(typeToGet == RecordTypeEnum.ShipDocLineItem ? " tblShipDocItem.SDICntr " : " tblItemLotNumbers.ILNoID ") +
				" FROM tblItemLotNumbers INNER JOIN " +
"  tblItemLot ON " +
"tblItemLotNumbers.ILNoItemID = tblItemLot.ItemLotItemID AND tblItemLotNumbers.ILNoTxnTypeID = tblItemLot.ItemLotTxnTypeID AND " +
" tblItemLotNumbers.ILNoSourceID = tblItemLot.ItemLotSourceID AND tblItemLotNumbers.ILNoRefNo1 = tblItemLot.ItemLotRefNo1 AND " +
"  tblItemLotNumbers.ILNoRefNo2 = tblItemLot.ItemLotRefNo2 AND tblItemLotNumbers.ILNoRefNo3 = tblItemLot.ItemLotRefNo3 AND " +
"  tblItemLotNumbers.ILNoBinID = tblItemLot.ItemLotBinID INNER JOIN " +
"  tblShipDoc INNER JOIN " +
" tblShipDocItem ON tblShipDoc.SDID = tblShipDocItem.SDISDID AND tblShipDoc.SDTranType = tblShipDocItem.SDISDTranTypeID ON " +
"  tblItemLot.ItemLotSourceID = tblShipDocItem.SDISDID AND tblItemLot.ItemLotTxnTypeID = tblShipDocItem.SDISDTranTypeID AND " +
"  tblItemLot.ItemLotItemID = tblShipDocItem.SDISOILItemID AND tblItemLot.ItemLotRefNo1 = tblShipDocItem.SDISOILSOID AND " +
"  tblItemLot.ItemLotRefNo2 = tblShipDocItem.SDISOILSOTranTypeID AND tblItemLot.ItemLotRefNo3 = tblShipDocItem.SDIDisplayOrder " +
" WHERE tblShipDoc.SDCustomerID = {0} AND tblShipDocItem.SDISOILItemID = {1} AND tblItemLotNumbers.ILNoNumber ={2} AND  tblShipDocItem.SDISDTranTypeID={3} ORDER BY tblShipDoc.SDDate DESC";


		}
	}



	#region Linked Doc

	/// <summary>
	/// One link from a repair order line (ROLTROIID) to a target document identified by id and
	/// transaction type. The join's display name is ROIROID.
	/// </summary>
	public class RepairOrderLineItemLinkedDoc : IAORecord
	{
		[NCColumn("ID")]
		public int Id { get; set; }

		[NCJoinField(TableName = "tblRepairOrderItem", ForeignKey = "ROLTROIID", PrimaryKey = "ROIID", PrimaryName = "ROIROID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.RepairOrderLineItem)]
		public EntityRef RepairOrderLineRef { get; set; }

		[NCColumn("ROLTTargetID")]
		public int DocNo { get; set; }

		[NCColumn("ROLTTargetTranType")]
		public RecordTypeEnum RecordType { get; set; }

	}

	public class RepairOrderLineItemLinkedDocService : DataServiceAttributes<RepairOrderLineItemLinkedDoc>
	{
		public RepairOrderLineItemLinkedDocService(SessionInfo session)
			: base(session, "tblRepairOrderLinkedTransactions", "ID", RecordTypeEnum.RepairOrderLineItemLinkedDoc, true)
		{
		}
		/// <summary>
		/// Finds the link for the given target document and type. A loaded Id of 0 counts as no
		/// link and nothing changes. The method returns true whenever no exception is thrown.
		/// </summary>
		public bool Delete(int docNo, RecordTypeEnum recordType)
		{
			if (this.DB == null)
			{
				this.DB = AppSession.GetDBContext();
			}
			try
			{
				List<FilterField> filters = new List<FilterField>();
				filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString() });
				filters.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = string.Format("{0}", (int)recordType) });
				RepairOrderLineItemLinkedDoc link = this.Load(filters);

				if (link.Id != 0)
				{
					base.Delete(link.Id);

					 string setValues=string.Empty;

					// Unlinking a customer return clears the received, close and return dates.
					// Unlinking an adjustment clears only close and return. Other types leave the
					// dates as they are.
					if(recordType==RecordTypeEnum.CustomerReturn)
					{
						setValues="[ROIReceivedDate]=null,[ROICloseDate]=null,[ROIReturnDate]=null";
					}
					else if(recordType==RecordTypeEnum.Adjustment )
					{
						setValues="[ROICloseDate]=null,[ROIReturnDate]=null";
					}

					if(!string.IsNullOrEmpty(setValues))
					{
						DB.ExecNonQuery(string.Format(" update tblRepairOrderItem SET {0} where [ROIID]={1}",setValues,link.RepairOrderLineRef.Id));
					}

					// This work runs on a separate task that is not awaited, so Delete can return,
					// and the finally block can close DB, before the inventory refresh finishes.
					if(recordType==RecordTypeEnum.Adjustment || recordType==RecordTypeEnum.VendorReturn)
					{
				
					// The task gets its own SessionInfo, built from AppSession by
					// ReflectionHelper.CopyCommonProperties, so it does not share the service's
					// session object.
					SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
						Task.Factory.StartNew(() =>
						{
							RepairOrderLineItem roi = new RepairOrderLineItemService(sessionClone).Load(link.RepairOrderLineRef.Id);
							RepairOrder repairOrder = new RepairOrderService(sessionClone).Load(roi.DocNo);

							RepairOrderItemComponentService componentSvc = new RepairOrderItemComponentService(sessionClone);
							// Reuses the outer filters list, clearing it first, to select
							// components whose ParentId is the reloaded line's Id.
							filters.Clear();
							filters.Add(new FilterField() { IsHidden = true, PropertyName = "ParentId", FilterValueArray = roi.Id.ToString() });
							roi.ComponentItems = componentSvc.List(filters, null, "");

							if (InventoryThreadHelper.DoLedger(sessionClone))
							{
								InventoryLedgerService invLedSrv = new InventoryLedgerService(sessionClone);
								invLedSrv.UpdateStatus(repairOrder, roi, false);
							}

							// Recalculates availability only for items whose type tracks quantity.
							// The ids are collected from the reloaded components.
							InventoryThreadHelper.RecalcAvailWithParam(sessionClone, roi.ComponentItems.Where(l => l.ItemType.IsTrackQuantityType()).Select(l => l.ItemRef.Id).ToArray());
						});
				   }



				}
				return true;
			}
			catch
			{
				throw;
			}
			finally
			{
				// Runs on success and on rethrow alike, so a context created at the top of the
				// method is always handed to HandleCloseConnection.
				DBFunc.HandleCloseConnection(DB);
			}

		}

		/// <summary>
		/// Lists the links whose joined repair order line has the given ROIID.
		/// </summary>
		public List<RepairOrderLineItemLinkedDoc> List(int roiid)
		{
			List<FilterField> filters = new List<FilterField>();
			filters.Add(new FilterField() { IsHidden = true, PropertyName = "RepairOrderLineRef.Id", FilterValueArray = roiid.ToString() });
			return this.List(filters, null, "");
		}
	}
	 #endregion


}
