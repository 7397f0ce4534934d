/*
 * Loads, saves, deletes and converts quotes kept in tblSalesOrder, a table that also holds sales
 * orders whose source columns point back at quotes. Save and the other members share the DB field:
 * when it is null, a method opens its own context, and a DB supplied by the caller marks a batch
 * save that skips after-save procedures. ConvertToSalesOrder copies a quote into a new SalesOrder
 * and resets its line records. It then saves the order with the quote as its source, moves
 * attachments when a company preference allows it, and copies selected RFQ rows. UpdateStatus
 * works out a closed-won, closed-lost or presented status from the stored closed flag and the
 * linked document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Web;
using System.Dynamic;

namespace FenneNix
{
	public class QuoteService : DataServiceAttributes<Quote>
	{
		public QuoteService(SessionInfo session) : base(session, "tblSalesOrder", "SOID", RecordTypeEnum.Quote) 
		{
			// The hidden TranType filter limits list queries to quote rows, because sales orders
			// share the same table.
			if(this.DefaultFilters == null)
			{
				this.DefaultFilters = new List<FilterField>();
			}
			this.DefaultFilters.Add(new FilterField{IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName="TranType", FilterValueArray = ((int)RecordTypeEnum.Quote).ToString(),FieldType = DataTypeEnum.ncInt});
		}
		
		/// <summary>
		/// Load returns the record alone; AppSession is set before LoadItems is called on the quote
		/// to fill its line items.
		/// </summary>
		public Quote LoadAll(int docNo)
		{
			var quote =	Load(docNo);
			quote.IsNew = false;
			quote.AppSession = this.AppSession;
			quote.LoadItems();
			return quote;
		}
		
		public override Quote Load(int docNo)
		{
			return base.Load(docNo); 
		}
		
		public override Quote Save(Quote data)
		{
			// IsNew is read before base.Save so that RunAfterSaveProcs gets the state the record
			// had when it came in.
			var isNew = data.IsNew;
			var isBatchProcess = false;
			
			// A DB set by the caller means the call is part of a larger batch, so the after-save
			// procedures at the end are skipped.
			if(this.DB == null) //if db passed in is null it means the calling function did not create the db connection
			{
				this.DB = AppSession.GetDBContext();
			}
			else isBatchProcess = true;

			data.AppSession = this.AppSession;

			// When the ship-to changed, items are loaded and their tax codes recalculated before
			// Calculate, so the totals use the new codes.
			if(data._shipToHasChanged)
			{
				data.LoadItems();
				this.SaveMode = SaveModeEnum.Normal;
				data.RecalcItemSalesTaxCodeIfNecessary();
			}

			// The same RunSaveSubFunc check gates the recalculation and the two stored procedures
			// run after the save.
			if(RunSaveSubFunc())
			{
				data.Calculate(this.DB);
			}

			try {
				// PrepareDocForSave is undone by PrepareDocForDisplay in the finally block, so the
				// caller gets a display-ready document even when the save throws.
				ConversionsHelper.PrepareDocForSave(data);
				data = base.Save(data);
				
				// Item tax codes are written only after base.Save, and the flag is cleared so a
				// later save does not repeat the work.
				if(data._shipToHasChanged)
				{
					data.UpdateItemSalesTaxCodeIfNecessary(this.DB);
					data._shipToHasChanged = false;
				}
				
				data.UpdateExhcnageRateIfNecessary(this.DB);
				data.UpdatePromiseDateOrShipToIfNecessary(this.DB);
				data.UpdateItemsIsClearedIfNecessary(this.DB);
				
				if(RunSaveSubFunc())
				{
					DB.ExecNonQuery(string.Format("EXEC sp_UpdateSOKitGroups {0},{1}", data.DocNo, (int)data.TranType));
					DB.ExecNonQuery(string.Format("EXEC sp_UpdateSOVariables {0},{1}", data.DocNo, (int)data.TranType));
				}
				
				if(!isBatchProcess)
				{
					data.RunAfterSaveProcs(isNew);
				}
				
            } catch { throw; }
			finally {
				DBFunc.HandleCloseConnection(DB);
				ConversionsHelper.PrepareDocForDisplay(data);
			}
			
			return data;
		}
		
		public SalesOrder ConvertToSalesOrder(Quote quote)
		{
			// The quote number is kept so SalesOrderSaveAll can record it as the new order's
			// source.
			var quoteDocNo =  quote.DocNo;
			SalesOrder resSalesOrder = new SalesOrder();
			var oldCustomer = new CustomerService(AppSession).Load(quote.CustomerRef.Id);
			try
			{
				//First we copy the data
				ReflectionHelper.CopyCommonProperties(quote, resSalesOrder);
				resSalesOrder.TranType = RecordTypeEnum.SalesOrder;
				// A converted order starts at revision 1 and takes a fresh sales order number
				// rather than the quote's.
				resSalesOrder.Revision = 1; 
				
				var retDocNo = new DocNoHelper(this.AppSession);
				resSalesOrder.DocNo =  retDocNo.GetDocNo(true, 0,  RecordTypeEnum.SalesOrder);

				var dateHelper = new DateIntervalInfo(AppSession);
				dateHelper.InitializeDates(resSalesOrder);
				
				resSalesOrder.ShippingInstructions = oldCustomer.ShippingInstructions;
				// The promise date is never earlier than the order date: a quote promising three
				// days before the new order's date gets the order date instead.
				if(quote.PromiseDate < resSalesOrder.Date)
				{
					resSalesOrder.PromiseDate = resSalesOrder.Date;
				}
				else resSalesOrder.PromiseDate = quote.PromiseDate;
				
				
				//Update the LineItems
				foreach(var lineItem in resSalesOrder.LineItems)
				{
					// The type checks run in order; any line that is not a style, kit or
					// configured BOM line is cast to RegularSalesOrderLineItem, and a line of
					// another type would throw here.
					if(lineItem is StyleSalesOrderLineItem) 
					{
						foreach(StyleSalesOrderSelection selection in ((StyleSalesOrderLineItem)lineItem).Selections)
						{
							FixLineBeforeConversionToSalesOrder(selection);
						}
					}
					else if(lineItem is KitSalesOrderLineItem) 
					{
						KitSalesOrderLineItem kitLine = (KitSalesOrderLineItem)lineItem;
						foreach(KitSalesOrderSelection selection in kitLine.Selections)
						{
							// Kit selections only have their cleared flags reset; only the link
							// ids under their dates and ship-tos are zeroed.
							selection.IsManuallyCleared = false;
							selection.IsCleared = false;
						}
						
						//Dates
						foreach(KitSalesOrderLineShipDate shipDate in kitLine.Dates) 
						{
							foreach(OrderLinkDate linkedDate in shipDate.OrderLinkDates)
							{
								linkedDate.Id = 0;
							}
							//Dates/ShipTos
							foreach(KitSalesOrderLineShipTo shipTo in shipDate.ShipTos) 
							{
								foreach(OrderLinkShipTo linkedShipTo in shipTo.OrderLinkShipTos)
								{
									linkedShipTo.Id = 0;
								}
							}
						}
					}
					else if(lineItem is ConfigBOMSalesOrderLineItem) 
					{
						//the configBOM parent itself is handled as regular line item
						ConfigBOMSalesOrderLineItem cbLine = (ConfigBOMSalesOrderLineItem)lineItem;
						// The configured BOM parent is handled as a regular line, and each of its
						// unlinked child selections goes through the same reset.
						FixLineBeforeConversionToSalesOrder(cbLine);
						
						//now the childern selections
						foreach(ConfigBOMKitSelection selection in cbLine.UnlinkedSelections)
						{
							FixLineBeforeConversionToSalesOrder(selection);
						}
					}
					else
					{
						FixLineBeforeConversionToSalesOrder((RegularSalesOrderLineItem)lineItem);
					}
				}
				//Reset the status back to default open
				var docService = new DocStatusService(AppSession);
				// The copied quote status is replaced with the default sales order status, and the
				// order is reopened and marked new.
				var defaultStatus = docService.LoadDefault(RecordTypeEnum.SalesOrder);
				resSalesOrder._statusRef = new EntityRef{Id = defaultStatus.Id, Name = defaultStatus.Name};
				resSalesOrder.StatusType = defaultStatus.StatusType;
				resSalesOrder.IsClosed = false;
                resSalesOrder.IsNew = true;
                resSalesOrder.AppSession = AppSession;

                resSalesOrder.SalesOrderSaveAll(RecordTypeEnum.Quote, quoteDocNo);


				//Move the Attachments to new DocNo
				var pref =  new CompanyPrefService(AppSession).GetPrefValue("MoveAttFromQOtoSO", typeof(bool), false);
				DB = AppSession.GetDBContext();
				// The using block disposes the connection of the context opened just above once
				// both statements have run.
				using(DB.Connection) {
					if( pref )
					{
						var upd = string.Format("UPDATE Attachment SET [EntityID] = {0} , [TranType] = {1}  WHERE [EntityID] = {2} and [TranType] = {3} ",
							resSalesOrder.DocNo, (int)resSalesOrder.TranType, quote.DocNo, (int)quote.TranType);
						DB.ExecNonQuery(upd);
					}
					// Only RFQ rows with RFQIsSelected = 1 are copied, re-keyed to the new order's
					// number and type.
					string rfqSQL = string.Concat( 
							"INSERT INTO [tblSaleOrderItemRFQ] ([RFQSOID] ,[RFQSOTranID]  ,[RFQSOItemID] ,[RFQSOItemDispOrder] ,[RFQVendorID] ,[RFQDisplayOrder] ,[RFQCost] ,[RFQIsSelected] ,[POID])",
							" SELECT {0} ,{1},[RFQSOItemID] ,[RFQSOItemDispOrder] ,[RFQVendorID] ,[RFQDisplayOrder] ,[RFQCost] ,[RFQIsSelected] ,[POID] FROM [tblSaleOrderItemRFQ] ",
							"  WHERE [RFQSOID] = {2} AND [RFQSOTranID]={3} AND [RFQIsSelected]= 1");
					var rfqARInserted = string.Format(rfqSQL, resSalesOrder.DocNo, (int)resSalesOrder.TranType, quote.DocNo, (int)quote.TranType);
					DB.ExecNonQuery(rfqARInserted);
				}
			} 
			catch  { throw; }

			return resSalesOrder;
		}
		
		/// <summary>
		/// Returns the number of the first record whose source is the given document and type, or 0
		/// when none exists. It uses the DB field as it is and opens no context of its own.
		/// </summary>
		internal int GetLinkedDocNo(int docNo, RecordTypeEnum rType = RecordTypeEnum.Quote)
		{
			var resNo = 0;
			
            try	{
				var sql = string.Format(" select TOP 1 {0} from {1} where SOSourceTranTypeID = {2} and SOSourceID = {3} ",IdCol, TableName, (int)rType, docNo);
				var iDocNo = this.DB.ExecScalar(sql);
				
				if(iDocNo != null) resNo = Convert.ToInt32(iDocNo);
                
            } catch { throw; }
			
			return resNo;
		}
		
		#region ----- Private Methods ------
		/// <summary>
		/// Clears the cleared flags and zeroes the line, date and ship-to ids, so the rows are no
		/// longer tied to the quote's records.
		/// </summary>
		private void FixLineBeforeConversionToSalesOrder(RegularSalesOrderLineItem line)
		{
			line.IsCleared = false;
			line.IsManuallyCleared = false;
			line.Id = 0;
			foreach(SalesOrderLineItemDate date in line.Dates)
			{
				date.Id = 0;
				foreach(SalesOrderLineItemShipTo shipTo in date.ShipTos)
				{
					shipTo.Id = 0;
				}
			}
		}
		#endregion ----------- Private Methods ------

		//Quote Inquiry
		public void UpdateStatus(Quote data)
		{
			try
			{
				// The status is worked out only when the quote has no status reference.
				if(data.StatusRef == null)
				{
					var docStatusService = new DocStatusService(AppSession);
					string whereCls = " SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=13 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
					DB = AppSession.GetDBContext();
					var isClosed = DB.ExecScalar(string.Format(" sp_IsSalesOrderClosed_ELVODEX {0}, {1} ", data.DocNo, (int)data.TranType));
					var isClosedVar = false;
					var status = StatusTypeEnum.Processing;
					// A null result counts as open; any nonzero value counts as closed.
					if(isClosed != null) isClosedVar = Convert.ToInt32(isClosed) != 0 ? true : false;
					// A closed quote with no linked document, or one numbered 0, is lost; a closed
					// quote that has one is won; an open quote is presented.
					if(isClosedVar) {
						if(data.LinkedDocRef == null || data.LinkedDocRef.DocNo == 0) {
							status = StatusTypeEnum.ClosedLost;
						} else {
							status = StatusTypeEnum.ClosedWon;
						}
					} else {
						status = StatusTypeEnum.Presented;
					}
					
					if(data.StatusRef.IsNullOrZero() == false && data.StatusType == status) return;
					whereCls = string.Format(whereCls, (int) status);
					
					// The status used is the first active one for that status type in display
					// order.
					var defaultStatus = docStatusService.List(whereCls).FirstOrDefault();
				
					data._statusRef = new EntityRef{Id = defaultStatus.Id, Name = defaultStatus.Name};
					data.StatusType = defaultStatus.StatusType;
					
					base.UpdateSingle(data.DocNo, defaultStatus.Id, "StatusRef");
				}
			}
			finally
			{
				DBFunc.HandleCloseConnection(DB);
			}
		}
		
		public override bool Delete(int id) 
		{
			// Delete always opens its own context, unlike Save and GetVersionNo, and closes it in
			// the finally block.
			this.DB = this.AppSession.GetDBContext();
			
			var data = this.Load(id);
			var ret = false;
			try 
			{
			
				//Remove sales order source info
				var updQuery = string.Format(" update {0} set SOSourceID = null, SOSourceTranTypeID = null where SOSourceID = {1} and SOSourceTranTypeID = {2} ",
					this.TableName, id, (int)RecordTypeEnum.Quote);
				// Sales orders created from this quote have their source columns cleared before
				// the quote is deleted.
				DB.ExecNonQuery(updQuery);
				
				//Delete the quote
				this.Delete(data, id, id);
					
				// The alert runs on a background task that may outlive this call, so it works on a
				// copied session.
				var sessionClone = ReflectionHelper.CopyCommonProperties(this.AppSession, new SessionInfo());
				Task.Factory.StartNew(() =>
				{
					var service = new AlertService(sessionClone);
					service.ProcessAlert<Quote>(data, this.RecordType, RunAlertAfterEnum.Delete);
				});
					
				ret = true;
			} catch { throw; }
			finally {
				DBFunc.HandleCloseConnection(this.DB);
			}
					
			return ret;
		}
		
		/// <summary>
		/// Reads the SORev revision of a quote. An ExecScalar result of null converts to 0, and any
		/// open transaction is rolled back before an error is rethrown.
		/// </summary>
		public int GetVersionNo(int docNo)
		{
			var retValue = 0;
			try 
			{
				if(this.DB == null)
				{
					this.DB = this.AppSession.GetDBContext();
				}
				var sql = string.Format("SELECT SORev FROM [{0}] WHERE SOID = {1} AND SOTranTypeID = {2}",this.TableName, docNo, (int)RecordTypeEnum.Quote);
				retValue = Convert.ToInt32(this.DB.ExecScalar(sql));
			} catch {
				if(this.DB.HasTransaction) this.DB.RollBackTransaction();
				throw;
			} finally {
				DBFunc.HandleCloseConnection(this.DB);
			}
			
			return retValue;
		}
	}
	
	/// <summary>
	/// Holds a taxable amount and a tax amount, both marked with the "Amount" UI hint.
	/// </summary>
	public class SalesTaxInfo
	{
		[UIHint("Amount")]
		public decimal TaxableAmount {get;set;}
		[UIHint("Amount")]
		public decimal TaxAmount {get;set;}
	}
}
