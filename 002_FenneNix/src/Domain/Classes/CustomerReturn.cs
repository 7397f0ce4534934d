/*
 * Manages customer return documents, which are stored as ship documents in the shared tblShipDoc
 * table and filtered to the customer-return transaction type. Return and CreateFromSD build a
 * return from an existing ship document: they save a header first, add line items in batch mode
 * from stored-procedure rows, then run a full Save. Save keeps the customer ledger entry in step
 * with the return total, applies date, location, exchange-rate and void changes, and may queue
 * inventory ledger work on a background task. Delete removes the ledger, linked repair-order and
 * inventory records. Background tasks always receive a copied SessionInfo rather than the
 * request's own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using System.Web.Mvc ;

using Newtonsoft.Json;
using System.Data;

using FenneNix.Resources;
using System.Data.SqlClient;

namespace FenneNix
{
    public class CustomerReturnService : DataServiceAttributes<CustomerReturn>
    {

        public CustomerReturnService(SessionInfo session)
            : base(session, "tblShipDoc", "SDID", RecordTypeEnum.CustomerReturn, false)
        {
            // DefaultFilters is created here when null, so the Add below cannot fail.
            if (DefaultFilters == null)
                DefaultFilters = new List<FilterField>();
            // This hidden filter, TranType equal to the CustomerReturn value, limits queries on
            // the shared table to return rows.
            DefaultFilters.Add(new FilterField
            {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "TranType",
                FilterValueArray = ((int)RecordTypeEnum.CustomerReturn).ToString(),
                FieldType = DataTypeEnum.ncInt
            });
        }
       
        public override CustomerReturn Load(int docNo)
        {
            return base.Load(docNo);
        }
        /// <summary>
        /// Delegates to ShipDocHelper, which blocks a switch away from accounts-receivable terms
        /// once payments are applied to this document.
        /// </summary>
        public bool CanChangeTerms(int docNo, int oldTermId, int newTermId)
        {
            return ShipDocHelper.CanChangeTerms(docNo, oldTermId, newTermId, AppSession, RecordType);
        }
        /// <summary>
        /// Loads the header and then its line items, with bin fills when withFillBins is true. The
        /// service's connection is released in the finally block, even when item loading throws.
        /// </summary>
        public CustomerReturn LoadAll(int docNo, bool withFillBins = false)
        {
            CustomerReturn CR = Load(docNo);
            CR.IsNew = false;
            CR.AppSession = AppSession;
            try
            {
                 CR.LoadItems(withFillBins);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return CR; 
        }
        public override CustomerReturn Save(CustomerReturn data)
        {
            // hasDB is true when a caller already set DB; otherwise this call opens its own
            // context and acts as the top-level save that runs the after-save procedures.
            bool hasDB = false;

            if(DB == null)
                DB = AppSession.GetDBContext();
            else
                hasDB = true ; 
            bool isNew = data.IsNew;
            data.AppSession = AppSession;
            // When the location changed or the document was voided, items are reloaded from the
            // database with bin fills and SaveMode is forced to Normal so the full document is
            // written. A ship-to change also recalculates item sales tax codes here.
            if (data.LocationIsDirty || data.WasVoided)
            {
                data.AppSession = AppSession;
                data.LineItems.Clear();
                data.LoadItems(true);
                SaveMode = SaveModeEnum.Normal;
                if (data._shipToHasChanged)
                    data.RecalcItemSalesTaxCodeIfNecessary();
            }
            else if (data._shipToHasChanged)
            {
                data.LoadItems(false);
                SaveMode = SaveModeEnum.Normal;
                data.RecalcItemSalesTaxCodeIfNecessary();
            }

            CustomerLedgerService CLService = new CustomerLedgerService(AppSession);
            CLService.DB = DB;
            CustomerLedger CL = null;
            // Non-AR terms carry a customer ledger entry for the return: the existing one is
            // loaded for saved documents, or a new one is created. Its Amount is the negated
            // total, so a TotalAmount of 150 gives -150. Under AccountsRec terms, any ledger entry
            // for this DocNo and TranType is deleted instead.
            if (data.TermType != TermPayTypeEnum.AccountsRec)
            {
                if (!data.IsNew)
                    CL = CLService.Load(data.DocNo, data.TranType);
                else CL = new CustomerLedger();
                CL.TranType = data.TranType;
                CL.DocNo = data.DocNo;
                CL.Date = data.Date;
                CL.CustomerRef = data.CustomerRef;
                CL.Amount = -data.TotalAmount;

            }
            else
                CLService.Delete(data.DocNo, data.TranType);

            try
            {
                // runInv decides whether inventory ledger entries are re-recorded in the
                // background after the save. It is set only for an existing, non-voided return
                // whose exchange rate, location or date changed, and is cleared again when the
                // location changed. A date-only change therefore yields true, and any location
                // change yields false.
                bool runInv = false;
                if (!isNew)
                {
                    if (data._docWasVoided)
                        data.VoidIfNecessary(DB, true);
                    else
                        runInv = data.ExchangeRateIsDirty || data.LocationIsDirty || data.DateIsDirty;
                    if (data.DateIsDirty)
                        data.ChangeDateIfNecessary();
                    data.UpdateExhcnageRateIfNecessary(DB);
                    if (runInv && data.LocationIsDirty)
                        runInv = false;
                    data.ChangeLocationIfNecessary(DB);
                }

                // Totals are recomputed only when RunSaveSubFunc allows it.
                if (RunSaveSubFunc())
                    data.Calculate(DB);

                // Values are converted to storage form before base.Save and back to display form
                // in the finally block, so the object shows display values even when the save
                // throws.
                ConversionsHelper.PrepareDocForSave(data);

                data = base.Save(data);
                // Item tax codes are written only after base.Save has stored the header. The flag
                // is then cleared so a later save does not repeat the update.
                if (data._shipToHasChanged)
                {
                    data.UpdateItemSalesTaxCodeIfNecessary(DB);
                    data._shipToHasChanged = false;
                }

                if (CL != null)
                {
                    // Amount is taken again from the total after Calculate and base.Save, because
                    // the earlier value was read before recalculation.
                    CL.Amount = -data.TotalAmount;
                    CLService.Save(CL);

                }

                if (!hasDB)//if a new connection was opened ,this is the top level service , run the alerts 
                {
                    data.RunAfterSaveProcs(isNew);
                }
                // The return is reloaded with bin fills and the session is copied on this thread,
                // so the background task works on its own snapshot. DoLedger decides whether
                // ledger entries are written at all.
                if (runInv)
                {
                    CustomerReturn CR = LoadAll(data.DocNo, true);
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            if (InventoryThreadHelper.DoLedger(sessionClone))
                            {
                                InventoryLedgerService ledgerService = new InventoryLedgerService(sessionClone);
                                ledgerService.RecordAll(CR);
                            }
                        });
                }
            }
            catch
            {
                throw;
            }
            finally 
            {
                DBFunc.HandleCloseConnection(DB);
                ConversionsHelper.PrepareDocForDisplay(data);
            }
            return  data;
        }
        /// <summary>
        /// Assigns a status only when the return has none. It picks Returned if IsReturned is set.
        /// Otherwise it picks Closed for paid-in-full-upon-ordering terms with a nonzero balance,
        /// or for payment-upon-ordering-paid-in-full-upon-shipping terms with a zero refund. Every
        /// other case gets Open.
        /// </summary>
        public void UpdateStatus(CustomerReturn data)
        {
            DocStatusService docStatusService = new DocStatusService(AppSession); 
            // The query takes the first active status of the chosen type in display order, with
            // TranTypeId fixed at 10 in the SQL.
            string sql = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=10 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder"; 
            if (data.StatusRef == null)
            {
                if (data.IsReturned)
                    sql = string.Format(sql, (int)DocStatusTypeEnum.Returned);
                else
                {
                    if ((data.TermType == TermPayTypeEnum.PaidInFullUponOrdering && data.BalanceAmount != 0)
                        || (data.TermType == TermPayTypeEnum.PaymentUponOrderingPaidInFullUponShipping && data.RefundAmount == 0))
                        sql = string.Format(sql, (int)DocStatusTypeEnum.Closed);
                    else
                        sql = string.Format(sql, (int)DocStatusTypeEnum.Open);
                }
                DocStatus status = (docStatusService.List(sql)).FirstOrDefault();
                // The in-memory status is set through _statusRef and StatusType, and only the
                // StatusRef column is written back through UpdateSingle rather than a full Save.
                data._statusRef = new EntityRef
                {
                    Id = status.Id,
                    Name = status.Name
                };
                data.StatusType = status.StatusType;


                UpdateSingle(data.DocNo, status.Id, "StatusRef");
            }
        }
        /// <summary>
        /// Counts stored line items for this document using the service's current DB context.
        /// </summary>
        private int GetLineCount(int docNo)
        {
            return ShipDocHelper.GetLineCount(docNo, DB, RecordType); 
        }
        /// <summary>
        /// Opens a fresh DB context and loads the full return with bin fills before anything is
        /// removed, because the background tasks below need the deleted line items and their fills.
        /// </summary>
        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            bool success = false;
            bool alertQueued = false;
            CustomerReturn CR = LoadAll(id, true);

            try 
            {
                CustomerLedgerService custLedgerService = new CustomerLedgerService(AppSession);
                custLedgerService.DB = DB;
                ReturnCreditWrapper RCW = new ReturnCreditWrapper(AppSession);
                RCW.Load(CR);
                // Deletion is refused with a formatted validation error when ReturnCreditWrapper
                // reports links, before any record is removed.
                if (RCW.HasLinks)
                {
                    throw new System.Exception(string.Format(ValidationErrors.Delete_SalesOrderHasPayment, id));
                }

                // Line items are captured before base.Delete so inventory can still be processed
                // from them afterward.
                List<ShipDocLineItem> lineItems = CR.GetShipDocLineItems();

                base.Delete(id);

                RepairOrderLineItemLinkedDocService ROLILService = new RepairOrderLineItemLinkedDocService(AppSession);
                ROLILService.DB = DB;

                // Removes the linked repair-order line item records for this document, then the
                // customer ledger entry identified by the wrapper.
                ROLILService.Delete(id, RecordTypeEnum.CustomerReturn);

                custLedgerService.Delete(RCW.CustomerLedgerId);

                // The delete alert runs on a background task with a copied session, and
                // alertQueued records that it was queued.
                SessionInfo sessionClone2 = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    AlertService alrtService2 = new AlertService(sessionClone2);
                    alrtService2.ProcessAlert<CustomerReturn>(CR, RecordTypeEnum.CustomerReturn, RunAlertAfterEnum.Delete);
                });
                alertQueued = true;


                // Inventory work is skipped for a return with no lines. Otherwise availability is
                // recalculated for every item on the return. If DoLedger allows, ledger entries
                // are deleted for quantity-tracked lines only: one per lot or serial on
                // lot/serial-tracked lines, otherwise one per bin fill.
                if (lineItems.Count > 0)
                {
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone, lineItems.Select(l => l.ItemRef.Id).ToArray());
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService ledgerService = new InventoryLedgerService(sessionClone);
                            foreach (ShipDocLineItem lineItem in lineItems)
                            {
                                if (lineItem.ItemType.IsTrackQuantityType())
                                {
                                    foreach (FillBin fb in lineItem.Bins)
                                    {
                                        if (lineItem.TrackLotOrSerial)
                                        {
                                            foreach (FillLotOrSerial lot in fb.LotOrSerials)
                                                ledgerService.Delete(CR, lineItem, lot);
                                        }
                                        else ledgerService.Delete(CR, lineItem, fb);
                                       
                                    }
                                }
                            }
                        }
                    });

                }


                success = true;
            }
            catch 
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB); 
            }

            if (!alertQueued)
            {
                SessionInfo alertSessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    AlertService alrtService = new AlertService(alertSessionClone);
                    alrtService.ProcessAlert<CustomerReturn>(CR, RecordType, RunAlertAfterEnum.Delete);
                });
            }
            // Any failure propagates out of the try block, so reaching this line means success is
            // true.
            return success;
        }
        /// <summary>
        /// Creates and saves a new return from shipped document SD. It copies header fields except
        /// LineItems and sets the default return status. Refund, shipping amount and ship method
        /// are cleared, and an amount discount is zeroed while any other discount stays as copied.
        /// </summary>
        public CustomerReturn Return(ShipDoc SD)
        {
            DocStatusService statusService = new DocStatusService(AppSession);
            DocStatus defaultStatus = statusService.LoadDefault(RecordTypeEnum.CustomerReturn);
            CustomerReturn CR = new CustomerReturn();
            ReflectionHelper.CopyCommonProperties<ShipDoc, CustomerReturn>(SD, CR, new string[] { "LineItems" });
            
            CR.StatusRef = new EntityRef { Id = defaultStatus.Id };
            CR.RefundAmount = 0;
            CR.TranType = RecordTypeEnum.CustomerReturn;
            if (SD.DiscountIsByAmount)
                CR.DiscountAmount = 0;
            CR.ShipAmount = 0;
            CR.ShipMethodRef = null; 
            CreateFromSD(CR, SD);
            return CR;
        }
        /// <summary>
        /// Fills and persists CR's lines from the returnable quantities of SD. The header must be
        /// saved before lines are added, so the method runs a header-only save, a batch of line
        /// saves and a final normal save, in that order.
        /// </summary>
        private void CreateFromSD(CustomerReturn CR, ShipDoc SD)
        {

            int lineNo = 0;
            DBConn db = AppSession.GetDBContext();
            DataTable dt = null;
            using (db.Connection)
            {
                // Rows from sp_GetShipDocReturnInfo carry the source line's display order, a line
                // quantity (SumLine) and, for lots, a lot number and lot quantity. With no rows
                // there is nothing to return, and a UIException is thrown before anything is
                // saved.
                dt = db.GetDataSet(string.Format(" exec sp_GetShipDocReturnInfo {0},{1}", SD.DocNo, (int)SD.TranType)).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    throw new UIException(ValidationErrors.NoItemsToReturn);
                }
            }
           
            DocNoHelper docHelper = new DocNoHelper(AppSession);
            // The return gets a new document number and initialised dates before the header-only
            // save creates its row.
            CR.DocNo = docHelper.GetDocNo(true,0,RecordTypeEnum.CustomerReturn);
            DateIntervalInfo dateInfo = new DateIntervalInfo(AppSession);
            dateInfo.InitializeDates(CR);
            CompanyPrefService compPrefService = new CompanyPrefService(AppSession);
            // AutoFillOnReturning defaults to true. When it is false, lines are only added to CR,
            // with no SaveShipDocLineItem call, quantity or fill.
            bool autoFillPref = (bool)compPrefService.GetPrefValue("AutoFillOnReturning", typeof(bool), true);
           
            CR.IsNew = true;
            CR.IntegrationRef = new DocExternalRef(); 
            SaveMode = SaveModeEnum.HeaderOnly;
            Save(CR);
            CR.IsNew = false;
            List<ShipDocLineItem> lineItems = SD.GetShipDocLineItems();
            ShipDocLineItem shippedLineItem = null;
            // Batch mode is set on both the service and the session while lines are written, and
            // both are restored to Normal before the final Save.
            SaveMode = SaveModeEnum.Batch;
            AppSession.SaveMode = SaveModeEnum.Batch; 
            InventoryService invService = new InventoryService(AppSession);

            foreach (DataRow dr in dt.Rows)
            {
                // Rows are grouped by consecutive SDIDisplayOrder values, and a new return line is
                // created only when the order changes. Rows with orders 1, 1, 2 give two lines,
                // the first receiving two fills. This depends on a line's rows arriving together.
                int currentLine = Convert.ToInt32(dr["SDIDisplayOrder"]);
                if (currentLine != lineNo)
                {
                    ShipDocLineItem lineItem = lineItems.Where(l => l.LineNo == currentLine).FirstOrDefault();
                    shippedLineItem = new ShipDocLineItem();
                    // Copies the source line except Bins and clears Id. It then links the copy
                    // back to the source document line, with the ship date as PromiseDate.
                    ReflectionHelper.CopyCommonProperties<ShipDocLineItem, ShipDocLineItem>(lineItem, shippedLineItem, new string[] { "Bins" });
                    shippedLineItem.Id = 0;
                    shippedLineItem.Bins = null ; 
                    shippedLineItem.DocNo = CR.DocNo;
                    shippedLineItem.TranType = CR.TranType;
                    shippedLineItem.LinkedInfo = new LinkedLineItemInfo()
                    {
                        DocNo = SD.DocNo, 
                        LineNo = lineItem.LineNo, 
                        TranType = SD.TranType, 
                        PromiseDate= SD.Date
                    }; 

                    CR.AddShipDocLineItem(shippedLineItem);
                    lineNo = currentLine; 
                }

                // Non-tracked items get SumLine converted to display units with UomConversionRate.
                // Tracked items are saved with a null quantity and then get a lot/serial fill or a
                // bin fill in the line's default bin. The returned line replaces the local
                // reference, so later rows add fills to it.
                if (autoFillPref)
                {
                    decimal? tmp = null;
                    if (!shippedLineItem.ItemType.IsTrackQuantityType())
                        tmp = ConversionsHelper.GetDisplayQty(shippedLineItem.UomConversionRate, Convert.ToDecimal(dr["SumLine"]));
                    shippedLineItem = CR.SaveShipDocLineItem(shippedLineItem, tmp, null);
                    if (shippedLineItem.ItemType.IsTrackQuantityType())
                    {
                        if (shippedLineItem.TrackLotOrSerial)
                        {
                            string lotNo = Convert.ToString(dr["ILNoNumber"]);
                            DocFillLotOrSerial newLot = new DocFillLotOrSerial()
                            {
                                BinRef = new EntityRef() { Id = shippedLineItem.DefaultBinId },
                                LotOrSerialNo = lotNo,
                                Quantity = ConversionsHelper.GetDisplayQty(shippedLineItem.UomConversionRate, Convert.ToDecimal(dr["SumLot"])),
                            };
                            shippedLineItem.SaveFillLotOrSerial(AppSession, CR, newLot);
                        }
                        else
                        {
                            FillBin newFillBin = new FillBin()
                            {
                                BinRef = new EntityRef() { Id = shippedLineItem.DefaultBinId },
                                Quantity = ConversionsHelper.GetDisplayQty(shippedLineItem.UomConversionRate, Convert.ToDecimal(dr["SumLine"])),
                            };
                            shippedLineItem.SaveFillBin(AppSession, CR, newFillBin);
                        }
                    }
                }
            }

            SaveMode = SaveModeEnum.Normal;
            AppSession.SaveMode = SaveModeEnum.Normal;
            Save(CR);
          
        }
    }
}
