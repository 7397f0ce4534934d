/*
 * Returns bin-editing data for one line item as JSON. The line is loaded through a service chosen
 * by its transaction type, then its document and line item are loaded and wrapped in a
 * FillBinEditModel (the lot variant when the line tracks lots or serials). The model's location
 * reference is then set from a source that depends on the record type, and the line finishes
 * preparing the bin data. Any exception is logged and returned as a notification instead of data.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
	public partial class lineitemController : RenderToStringController
	{
		public JsonResult GetBin(int nameId, int tranType, int id = 0, int subLayoutType = 0, int docNo = 0)
		{
			Notification notification = null;
			dynamic modelLine = null;
			try
			{
				var recType = DataServiceHelper.GetRecordType(tranType);
				dynamic lService = DataServiceHelper.GetService(recType, SessionHelper.GetSessionInfo());
				dynamic lLine = lService.Load(nameId);
				dynamic lDoc;
				if (recType == RecordTypeEnum.Workorder)
				{
					var info = WorkOrderHelper.GetDocNoFromLine(SessionHelper.GetSessionInfo(), nameId);
					// Work order lines take the transaction type and document number from
					// WorkOrderHelper, not from the loaded line.
					lDoc = GetDocAndLineItem((int)info.TranType, info.DocNo, nameId);
				}
				else if (recType == RecordTypeEnum.IwoPlan 
					|| recType == RecordTypeEnum.Mrp)
				{
					lDoc = GetDocAndLineItem((int)lLine.TranType, lLine.DocNo, -1);
				}
				else
				{
					lDoc = GetDocAndLineItem((int)lLine.TranType, lLine.DocNo, nameId);
				}
				// lDoc[0] is the document and lDoc[1] the line item.
				dynamic lItems = lDoc[0];
				if (lLine.TrackLotOrSerial)
				{
					modelLine = new FillBinEditModel(RecordTypeEnum.OutboundShipmentLot, (FillLineItem)lDoc[1], lDoc[0]);
				}
				else
				{
					modelLine = new FillBinEditModel(RecordTypeEnum.OutboundShipment, (FillLineItem)lDoc[1], lDoc[0]);
				}
				modelLine.LoadData(id);
				if (recType == RecordTypeEnum.Transfer)
				{
					// get bin from source
					Transfer trans = lItems;
					trans.SetLocationRef(modelLine.Data, subLayoutType);
				}
				else if (recType == RecordTypeEnum.Workorder)
				{
					WorkOrderBase woorder = lItems;
					WorkOrderComponent woComp = lLine;
					// If no step matches the component's WOPID, reading LocationRef throws and the
					// catch turns it into a notification.
					var woSteps = woorder.Steps.Where(s => s.Id == woComp.WOPID).FirstOrDefault();
					// get bin from operation locationref line operation
					modelLine.Data.LocationRef = woSteps.LocationRef;
					// Overrides the caller's subLayoutType so the preparation below always uses
					// the work order operation layout.
					subLayoutType = (int)FillBinSubLayoutEnum.WorkOrderLineOperation;
				}
				else if (recType == RecordTypeEnum.Repair)
				{
					RepairOrder roorder = lItems;
					RepairOrderItemComponent roComp = lLine;
					var roLine = roorder.LineItems.Where(l => l.Id == roComp.ParentId).FirstOrDefault();
					modelLine.Data.LocationRef = roLine.LocationRef;
				}
				else
				{
					modelLine.Data.LocationRef = lItems.LocationRef;
				}
				// Runs after LocationRef is assigned, so the preparation sees the chosen location.
				lLine.PrepareBinLotForEdit(((IDoc)lItems).TranType, modelLine.Data, subLayoutType);
			}
			catch (Exception ex)
			{
				ApplicationLogger.Error(ex, ex.Message);
				notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
			}
			if (notification != null)
				return Json(notification, JsonRequestBehavior.AllowGet);
			return Json(modelLine.Data, JsonRequestBehavior.AllowGet);
		}
	}
}
