/*
 * Data service for value adjustment documents kept in tblValAdj under the ValAdjID key. Loading
 * fills in a default status when none is stored and then loads the line items. Saving runs the
 * document's after-save procedures. Deleting first removes the fill-bin targets of each entry and
 * the matching item lot rows, then the record, then starts a background alert and updates the
 * source ledgers. AddCosts builds and saves a new adjustment linked to a receiver or transfer,
 * spreads an amount over its items, and deletes the adjustment again if no line results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;

namespace FenneNix
{

	public class ValueAdjustmentService : DataServiceAttributes<ValueAdjustment>
	{
		public ValueAdjustmentService(SessionInfo session) : base(session, "tblValAdj", "ValAdjID", RecordTypeEnum.ValueAdjustment, false)
		{
		}
		public ValueAdjustment LoadAll(int docNo)
		{
			ValueAdjustment valueAdjustment = base.Load(docNo);
			valueAdjustment.AppSession = AppSession;
			// The default status is set here only in memory; UpdateStatus is the path that also
			// writes it to the record.
			if (valueAdjustment.StatusRef == null)
			{
				DocStatusService statusService = new DocStatusService(AppSession);
				DocStatus defStatus = statusService.LoadDefault(RecordTypeEnum.ValueAdjustment);
				valueAdjustment.StatusRef = new EntityRef { Id = defStatus.Id, Name = defStatus.Name };
				valueAdjustment.StatusType = defStatus.StatusType;
			}
			valueAdjustment.LoadItems();
			return valueAdjustment;
		}
		public void UpdateStatus(ValueAdjustment data)
		{
			if (data.StatusRef == null)
			{
				DocStatusService statusService = new DocStatusService(AppSession);
				// Picks the first active status row in display order for a fixed transaction type
				// and status type.
				string lfilter = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId= 1 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
				lfilter = string.Format(lfilter, 100);
				DocStatus defstatus = statusService.List(lfilter).FirstOrDefault();
				data._statusRef = new EntityRef { Id = defstatus.Id, Name = defstatus.Name };
				data.StatusType = defstatus.StatusType;
				UpdateSingle(data.DocNo, defstatus.Id, "StatusRef");
			}
		}
		public override ValueAdjustment Save(ValueAdjustment data)
		{
			// IsNew is read before base.Save so RunAfterSaveProcs learns whether this call created
			// the record.
			var docSaved = data.IsNew;
			data = base.Save(data);
			data.AppSession = AppSession;
			data.RunAfterSaveProcs(docSaved);
			return data;
		}
		public override bool Delete(int id)
		{
			// The full document is loaded first so its targets, and the document itself for the
			// alert, are still available after its rows are deleted.
			ValueAdjustment valAdj = LoadAll(id);
			bool retval = false;
			try
			{
				// Every removed target is collected so UpdateSourceLedgers can update the ledgers
				// they drew from once the delete is done.
				var allfbctargets = new List<ValueAdjustmentFillBinTarget>();
				foreach (ValueAdjustmentLineItem lineitem in valAdj.LineItems.OfType<ValueAdjustmentLineItem>())
				{
					var fbctargets = new List<ValueAdjustmentFillBinTarget>();
					fbctargets.AddRange(lineitem.Entries.SelectMany(e => e.ValueAdjustmentTargets));
					allfbctargets.AddRange(fbctargets);
					foreach (ValueAdjustmentFillBinTarget fbctarget in fbctargets)
					{
						valAdj.DeleteEntry(lineitem, fbctarget, DB, false);
					}
				}
				DB.ExecNonQuery(string.Format(" Delete from tblItemLot where ItemLotTxnTypeID={0} and ItemLotSourceID={1}", (int)RecordTypeEnum.ValueAdjustment, id));
				base.Delete(id);

				//run alert in separate thread
				var appsession = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
				// The task is not awaited, so Delete returns without waiting for the alert, and
				// exceptions from the alert do not reach this method.
				Task.Factory.StartNew(() =>
				{
					AlertService alrtService = new AlertService(appsession);
					alrtService.ProcessAlert(valAdj, RecordTypeEnum.ValueAdjustment, RunAlertAfterEnum.Delete);
				});

				valAdj.UpdateSourceLedgers(allfbctargets);
				retval = true;
			}
			catch
			{
				throw;
			}
			finally
			{
				// The connection is closed whether the delete succeeds or the exception is
				// rethrown.
				DBFunc.HandleCloseConnection(DB);
			}
			return retval;
		}
		public ValueAdjustment AddCosts(AddCostsContainer container)
		{
			// The source service is chosen by transaction type and called dynamically, so
			// LoadAll(docNo, false) must exist on it.
			object unknown = DataServiceHelper.GetService(container.TranType, AppSession);
			dynamic srcDoc = ((dynamic)unknown).LoadAll(container.DocNo, false);
			DocNoHelper docNoHelper = new DocNoHelper(AppSession);
			var valadj = new ValueAdjustment() { Date = srcDoc.Date, AccountRef = container.AccountRef, VendorRef = container.VendorRef, VendorRefNo = container.VendorRefNo, Memo = container.Memo, IsNew = true, LinkedDocRef = new LinkedDocInfo { DocNo = container.DocNo, TranType = container.TranType } };
			valadj.DocNo = docNoHelper.GetDocNo(true, 0, RecordTypeEnum.ValueAdjustment);


			DocStatusService statusService = new DocStatusService(AppSession);
			DocStatus defStatus = statusService.LoadDefault(RecordTypeEnum.ValueAdjustment);
			valadj.StatusRef = new EntityRef { Id = defStatus.Id, Name = defStatus.Name };
			valadj.StatusType = defStatus.StatusType;
			valadj.AppSession = AppSession;
			valadj.IsNew = true;
			// The adjustment is saved before any lines are added; clearing IsNew afterwards makes
			// later saves treat it as an existing record.
			this.Save(valadj);
			valadj.IsNew = false;

			List<FillLineItem> fillLineItems = new List<FillLineItem>();

			// Any transaction type other than Receiver is cast to Transfer. Receiver lines are
			// limited to item types that track quantity.
			if (container.TranType == RecordTypeEnum.Receiver)
			{
				Receiver rcvr = (Receiver)srcDoc;
				fillLineItems.AddRange(rcvr.GetReceiverLineItems().Where(r => r.ItemType.IsTrackQuantityType()));
			}
			else
			{
				Transfer xfr = (Transfer)srcDoc;
				fillLineItems.AddRange(xfr.LineItems.OfType<TransferLineItem>());
			}
			// Sum of the chosen basis over all lines; it is the divisor of each item's share.
			decimal totAddCostBase = 0;

			switch (container.AddCostType)
			{
				case AddCostTypeEnum.Cost:
					if (container.TranType == RecordTypeEnum.Receiver)
					{
						totAddCostBase = fillLineItems.OfType<ReceiverLineItem>().Sum(f => f.CostExt);
					}
					else
					{
						totAddCostBase = fillLineItems.OfType<TransferLineItem>().Sum(f => f.StdCost * f.Quantity);
					}
					break;
				case AddCostTypeEnum.Quantity:
					totAddCostBase = fillLineItems.Sum(f => f.Quantity);
					break;
				case AddCostTypeEnum.Volume:
					totAddCostBase = fillLineItems.Where(z=>z.Volume.HasValue).Sum(f => f.Quantity * f.Volume.Value);
					break;
				default: // AddCostTypeEnum.Weight:
					totAddCostBase = fillLineItems.Where(z => z.Weight!=0).Sum(f => f.Quantity * f.Weight);
					break;
			}



			// A zero total skips the allocation, which avoids dividing by zero. It leaves no
			// lines, so the adjustment is deleted below.
			if (totAddCostBase != 0)
			{
				foreach (FillLineItem lineItem in fillLineItems)
				{
					// Each item is handled once, at its first line; the inner loop adds up the
					// basis of all its lines.
					int countItemExists = valadj.LineItems.Where(v => v.ItemRef.Id == lineItem.ItemRef.Id).Count();
					if (countItemExists == 0)
					{
						decimal costBase = 0;
						foreach (FillLineItem sameItem in fillLineItems.Where(f => f.ItemRef.Id == lineItem.ItemRef.Id))
						switch (container.AddCostType)
						{
							case AddCostTypeEnum.Cost:
								if (sameItem is ReceiverLineItem)
								{
									costBase += ((ReceiverLineItem)sameItem).CostExt;
								}
								else
								{
									costBase += sameItem.Quantity * sameItem.StdCost;
								}
								break;
							case AddCostTypeEnum.Quantity:
								costBase += sameItem.Quantity;
								break;
							case AddCostTypeEnum.Volume:
								costBase += sameItem.Quantity * sameItem.Volume.GetValueOrDefault();
								break;
							default: // AddCostTypeEnum.Weight:
								costBase += sameItem.Quantity * sameItem.Weight;
								break;
						}
						if (costBase > 0)
						{
							// Share proportional to the basis: with an amount of 300 and item
							// bases of 2 and 4 (total 6), the first item gets 300*2/6 = 100 and
							// the second gets 200.
							decimal thisCostBase = (container.Amount * costBase) / totAddCostBase;
							valadj.AddLineItem(lineItem.ItemRef.Id, thisCostBase, null, null, new LinkedDocInfo { DocNo = container.DocNo, TranType = container.TranType });
						}
					}
				}
			}
			// If no item had a positive basis, the already saved adjustment is deleted and the
			// resource message is raised as an exception.
			if (valadj.LineItems.Count == 0)
			{
				this.Delete(valadj.DocNo);
				throw (new Exception(ValidationErrors.AddCostFailedDueToNoLines));
			}
			return valadj;
		}
	}
}
