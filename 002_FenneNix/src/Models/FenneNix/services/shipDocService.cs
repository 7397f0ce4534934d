/*
 * Saves, loads, deletes and builds ship documents stored in tblShipDoc, keeping the customer
 * ledger, payment links, sales order shipped status, inventory ledger and alerts in step with each
 * change. Ship docs are built from a list of orders to fill, from one fulfillment sales order, or
 * from received drop-ship purchase orders; the single-sales-order path only finds or populates a
 * doc. Most methods share the DB context field; those that find it null open their own, while a
 * caller-set DB counts as an already open connection. The creation paths switch SaveMode to Batch
 * while lines are added and filled, then set Normal and null DB before their final Save. Inventory
 * ledger work and alerts run on background tasks that get a copied SessionInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Binds the generic data service to tblShipDoc with key column SDID and the ShipDoc record
    /// type; the inherited Load, List, Save, Delete and UpdateSingle are what the methods below
    /// build on.
    /// </summary>
    public class ShipDocService : DataServiceAttributes<ShipDoc>
    {
        public ShipDocService(SessionInfo session) 
            : base(session, "tblShipDoc", "SDID", RecordTypeEnum.ShipDoc, false)
        {
            // The base constructor may leave DefaultFilters null, so the list is created before
            // the hidden filter is appended.
            if (this.DefaultFilters == null)
            {
                this.DefaultFilters = new List<FilterField>();
            }

            // Hidden filter on TranType equal to the ShipDoc record type number, so
            // default-filtered queries through this service only match ship doc rows.
            this.DefaultFilters.Add(new FilterField()
            {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "TranType",
                FilterValueArray = ((int)RecordTypeEnum.ShipDoc).ToString(),
                FieldType = DataTypeEnum.ncInt
            });
        }

        public override ShipDoc Load(int docNo)
        {
            return base.Load(docNo);
        }

        public bool CanChangeTerms(int docNo, int oldTermId, int newTermId)
        {
            // Hands the check to ShipDocHelper along with this service's session and record type,
            // so every caller gets the same rule.
            return ShipDocHelper.CanChangeTerms(docNo, oldTermId, newTermId, AppSession, RecordType);
        }

        public ShipDoc LoadAll(int docNo, bool withFillBins=false)
        {
            // Reads the header first, marks it as an existing doc and attaches the session,
            // because LoadItems needs the session to query the lines; withFillBins is passed
            // straight to LoadItems.
            ShipDoc SD = this.Load(docNo);
            SD.IsNew = false;
            SD.AppSession = AppSession;
            try
            {
                SD.LoadItems(withFillBins);
            }
            finally
            {
                // Runs even when LoadItems throws, so the connection used for the header and lines
                // is handed to HandleCloseConnection on every path.
                DBFunc.HandleCloseConnection(this.DB);
            }
            return SD;
        }

        /// <summary>
        /// Runs the whole save in a fixed order. It notes whether this call owns the connection and
        /// captures the linked sales orders before anything changes. Lines are reloaded when
        /// location, void state or ship-to changed, and the ledger row is prepared. Inside the try,
        /// void, date, exchange-rate and location changes are applied before Calculate and
        /// base.Save. Then come tax codes, last sale date, ledger amount and payments, sales order
        /// shipped status, after-save procedures and an optional inventory ledger rebuild. The
        /// finally closes the connection, and a last background task raises the Create or Modify
        /// alert.
        /// </summary>
        public override ShipDoc Save(ShipDoc data)
        {
            // isCreate looks only at DocNo, while eventIsNew below reads IsNew. A doc numbered by
            // PopulateFromSO before its first Save has a nonzero DocNo, so its alert at the end
            // runs as Modify.
            bool isCreate = data.DocNo == 0; 

            // thisConnOpen becomes true when a caller had already set DB; that case skips
            // RunAfterSaveProcs further down.
            bool thisConnOpen = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                thisConnOpen = true;
            }
            
            DocNoHelper dnh = new DocNoHelper(AppSession);
            // Captured before any step here can change IsNew, so the existing-doc branch in the
            // try follows the state the doc arrived with.
            bool eventIsNew = data.IsNew;

            //capture old so nums for Shipping hist records
            List<SalesOrder> soNums = GetSOs(data.DocNo);

            // Shares this service's DB so the sales order status updates after the save use the
            // same context.
            SalesOrderService soSvc = new SalesOrderService(AppSession);
            soSvc.DB = this.DB;

            // When location changed or the doc was voided, the lines are rebuilt with their fill
            // bins and SaveMode is forced to Normal. If the ship-to changed as well, item tax
            // codes are recalculated against the reloaded lines.
            if (data.LocationIsDirty || data.WasVoided)
            {
                //not necessary to recalc here for now because if it's changed then all the bins are removed
                //helpful though because we are also loading line items
                data.AppSession = AppSession;
                // Emptied so the collection holds only what LoadItems(true) rebuilds from stored
                // data, fill bins included.
                data.LineItems.Clear();
                data.LoadItems(true);
                SaveMode = SaveModeEnum.Normal;

                if (data._shipToHasChanged)
                {
                    data.RecalcItemSalesTaxCodeIfNecessary();
                }
            }
            else if (data._shipToHasChanged)
            {
                // Ship-to change alone: lines are loaded without fill bins, which is enough for
                // the tax code recalculation that follows.
                data.LoadItems(false);
                SaveMode = SaveModeEnum.Normal;
                data.RecalcItemSalesTaxCodeIfNecessary();
            }

            //CUSTOMER LEDGER
            CustomerLedgerService custLedgerSvc = new CustomerLedgerService(AppSession);
            custLedgerSvc.DB = DB;
            CustomerLedger custLedger = null;

            // Only non-AR term docs get a customer ledger row here. AR-term docs have theirs
            // deleted and custLedger stays null, which skips every ledger and payment step after
            // the save.
            if (data.TermType != TermPayTypeEnum.AccountsRec)
            {
                //non AR docs show as paid
                if (!data.IsNew)
                {
                    // The existence check below treats an Id of 0 on the loaded row as meaning no
                    // row is stored yet.
                    custLedger = custLedgerSvc.Load(data.DocNo, data.TranType);
                }
                else
                {
                    custLedger = new CustomerLedger();
                }

                // Header values are copied onto the ledger object on every save, so a changed
                // date, customer or total is carried over.
                custLedger.TranType = data.TranType;
                custLedger.DocNo = data.DocNo;
                custLedger.Date = data.Date;
                custLedger.CustomerRef = data.CustomerRef;
                custLedger.Amount = data.TotalAmount;

                // An existing doc with no stored ledger row gets one inserted before the doc
                // itself is saved. Its Amount is still the pre-Calculate total and is rewritten
                // after the save.
                if (!data.IsNew && custLedger.Id == 0)
                {
                    custLedgerSvc.Save(custLedger);
                }
            }
            else
            {
                //likely shipped then changed to AR terms
                custLedgerSvc.Delete(data.DocNo, data.TranType);
            }

            //SAVE DOC

            //Must assign session info to shipdoc every time; protect against session differences
            data.AppSession = AppSession;

            //TRY
            try
            {
                // Set only for existing, non-voided docs whose exchange rate, location or date
                // changed. It decides whether the inventory ledger is rebuilt in the background
                // after the save.
                bool invCacheIsDirty = false;
                if (!eventIsNew)
                {
                    // A voided existing doc goes through VoidIfNecessary. Because the flag stays
                    // false, no ledger rebuild task starts for it.
                    if (data._docWasVoided)
                    {
                        data.VoidIfNecessary(DB, true);
                    }
                    else
                    {
                        invCacheIsDirty = data.ExchangeRateIsDirty || data.LocationIsDirty || data.DateIsDirty;
                    }

                    // Date, exchange rate and location changes are applied in this order before
                    // Calculate and base.Save, so the saved totals reflect them.
                    if (data.DateIsDirty)
                    {
                        data.ChangeDateIfNecessary();
                    }

                    data.UpdateExhcnageRateIfNecessary(DB);

                    // Trace: DateIsDirty true with LocationIsDirty false keeps the flag true and
                    // starts the rebuild task. Any location change clears it, so only
                    // exchange-rate or date changes without a move lead to the rebuild.
                    if (invCacheIsDirty && data.LocationIsDirty)
                    {
                        invCacheIsDirty = false;
                    }

                    data.ChangeLocationIfNecessary(DB);
                }

                // The same RunSaveSubFunc gate guards the last-sale-date update, the payment work
                // and the sales order shipped update. When it is false, the finally block converts
                // the doc back for display instead.
                if (RunSaveSubFunc())
                {
                    data.Calculate(DB);
                }

                // Keeps any exclusions set before this call and adds PaymentMethodRef. The merged
                // array is stored back on the service, so PaymentMethodRef is excluded when
                // base.Save runs.
                List<string> excProps = new List<string>();
                if (ExcludeProperties != null)
                {
                    excProps.AddRange(ExcludeProperties);
                }

                excProps.Add("PaymentMethodRef");

                ExcludeProperties = excProps.ToArray();

                //Convert sales contents from selected sales language to company language
                ConversionsHelper.PrepareDocForSave(data);

                // From PrepareDocForSave until PrepareDocForDisplay, data holds company-language
                // values; base.Save's return replaces the local reference.
                data = base.Save(data);

                if (data._shipToHasChanged)
                {
                    //need to update items AFTER save
                    data.UpdateItemSalesTaxCodeIfNecessary(DB);
                    // Cleared once the stored line tax codes are updated, so a later Save of the
                    // same object does not reload and recalculate again.
                    data._shipToHasChanged = false;
                }

                // Calls the stored procedure with the customer's Id, which is concatenated into
                // the command text.
                if (RunSaveSubFunc())
                {
                    //update customer last sale date
                    DB.ExecNonQuery("EXEC sp_UpdateCustomerLastSaleDate " + data.CustomerRef.Id.ToString());
                }


                //WITH CUSTOMER LEDGER ENTRY
                if (custLedger != null)
                {
                    //recalc for shipping, taxes, discounts
                    custLedger.Amount = data.TotalAmount;
                    // Amount is taken again from TotalAmount after Calculate and base.Save. This
                    // is also the first save of the ledger row for a doc that was new on entry.
                    custLedgerSvc.Save(custLedger);

                    //update payment only if this is not a VOID process
                    if (RunSaveSubFunc())
                    {
                        // On this path this is the only conversion back to display values; the
                        // finally block converts only when RunSaveSubFunc is false.
                        ConversionsHelper.PrepareDocForDisplay(data);
                        //before converting back to custom language
                        //get the sales doc payment details (in company language)
                        //and calculate and save any necessary changes
                        SalesDocPayments sdPmt = new SalesDocPayments(AppSession, data, DB);
                        //update apply amounts starting with soPay; then sdPay; then sdLink; then soLink
                        sdPmt.AdjustSalesDocLinksAppliedAmountsIfNecessary();

                        // soNums was read before the save. Only a doc that was linked to sales
                        // orders at that point recalculates its sales order to ship doc payment
                        // links.
                        if (soNums.Count > 0)
                        {
                            sdPmt.CalculateAndSaveSOToSDPaymentLinks();
                        }

                        // Trace: PaidAmount 0 and PaidOrRefundAmount 50 sets PaidAmount to 50 and
                        // calls the status update. When both are 50, the update is skipped.
                        decimal prev = data.PaidAmount;
                        data.PaidAmount = sdPmt.PaidOrRefundAmount;

                        if (prev != data.PaidAmount)
                        {
                            sdPmt.UpdateSalesDocPaidAmountAndStatus(false, true);
                        }
                    }
                }

                //PART II of So SHIP HIST
                //update SO shipped status after the SD has been updated so it recalcs using new stuff
                if (RunSaveSubFunc() && soNums != null && soNums.Count > 0)
                {
                    // Sales order numbers become one comma-separated string, for example
                    // "101,102", passed through FixString to sp_UpdateSOShipped with the
                    // SalesOrder record type. Each order's status is then refreshed through soSvc
                    // with the after-save flag.
                    string soNumsStr = string.Join(",", soNums.Select(a => a.DocNo));
                    DB.ExecNonQuery(string.Format("exec sp_UpdateSOShipped {0}, {1}",
                        DBFunc.FixString(soNumsStr),
                        (int)RecordTypeEnum.SalesOrder));

                    foreach (SalesOrder so in soNums)
                    {
                        soSvc.UpdateStatus(so, true);
                    }
                }

                // Save leaves DB assigned, so a later Save on the same instance sees thisConnOpen
                // true and skips these procedures. The creation paths set DB to null before their
                // final Save, so that final Save runs them.
                if (!thisConnOpen)
                {
                    data.RunAfterSaveProcs(eventIsNew);
                }

                // The doc is reloaded with fill bins so the ledger sees the stored fills. The
                // background task gets a SessionInfo copied from the current one and records every
                // entry only when DoLedger allows it. The task is not awaited.
                if (invCacheIsDirty)
                {
                    ShipDoc SD = LoadAll(data.DocNo, true);
                    var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService ils = new InventoryLedgerService(sessionClone);
                            ils.RecordAll(SD);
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
                // Called whether or not this call opened DB, and on both the success and exception
                // paths.
                DBFunc.HandleCloseConnection(this.DB);

                //if not in the middle of a process then convert back to custom values
                //for call back to calling process back to interface
                //i.e. a void ship doc is being rebuilt in VIEW mode when voided
                //otherwise delete creates the process of a new SD with unconverted custom data...
                if (!RunSaveSubFunc())
                {
                    ConversionsHelper.PrepareDocForDisplay(data);
                }
            }

            // Reached only when no exception left the try, so failed saves raise no alert. The
            // task uses its own session copy and picks Create or Modify from isCreate.
            var alertSessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                AlertService alertSvc = new AlertService(alertSessionClone);
                RunAlertAfterEnum alertAfter = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alertSvc.ProcessAlert(data, RecordType, alertAfter);
            });

            return data;
        }

        /// <summary>
        /// Picks a target status type, reads the first active status row of that type and writes it
        /// only when its Id differs from the current one. A DB already set by the caller is left
        /// open here.
        /// </summary>
        public void UpdateStatus(ShipDoc data, bool updateAfterDocSaveOrDelete = false)
        {
            bool thisConnOpen = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                thisConnOpen = true;
            }
            try
            {
                DocStatusService dsSvc = new DocStatusService(AppSession);
                dsSvc.DB = this.DB;

                // The in-memory line count is used by default. After a save or delete, the count
                // is read from the database through GetLineCount instead.
                int lineCount = data.LineItems.Count;
                if (updateAfterDocSaveOrDelete)
                {
                    lineCount = GetLineCount(data.DocNo);
                }

                // The status logic runs when the doc has no status, when forced after a save or
                // delete, or when the shipped flag is on while the current status type ranks below
                // Shipped.
                if (data.StatusRef == null | updateAfterDocSaveOrDelete ||
                    
                    (data.StatusRef != null && data.IsShipped && (int)data.StatusType < (int)StatusTypeEnum.Shipped))
                    //current status is not shipped at or above overwrite with shipped if ship dropdown is checked
                {
                    // The status type goes into {0}. TOP 1 with ORDER BY displayorder picks the
                    // first active status of that type in display order.
                    string sql =
                        "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=4 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                    // With no current status, an empty EntityRef stands in so the Id comparison
                    // below still has a value.
                    EntityRef prevStatus = data.StatusRef ?? new EntityRef();

                    // The first matching branch wins. No status gives Shipped or Processing by the
                    // shipped flag; no lines gives Processing; then shipped-flag upgrade,
                    // integration Ready, PaymentPending, Picked, and Processing below
                    // PaymentPending; anything else keeps the status.
                    if (data.StatusRef == null)
                    {
                        //if ship checkbox is on then override new status as well!
                        if (data.IsShipped)
                        {
                            sql = string.Format(sql, (int)StatusTypeEnum.Shipped);
                        }
                        else
                        {
                            sql = string.Format(sql, (int)StatusTypeEnum.Processing);
                        }
                    }
                    else if (lineCount == 0)
                    {
                        sql = string.Format(sql, (int)StatusTypeEnum.Processing);
                    }
                    else if (data.StatusRef != null && data.IsShipped && (int)data.StatusType < (int)StatusTypeEnum.Shipped)
                    {
                        //if changing an existing order from not shipped to shipped then update the multi picklist
                        sql = string.Format(sql, (int)StatusTypeEnum.Shipped);
                    }
                    else if (data.IntegrationRef.IsSyncedOrInQueue)
                    {
                        sql = string.Format(sql, (int)StatusTypeEnum.Ready);
                    }
                    else if (data.IsPaymentPending)
                    {
                        sql = string.Format(sql, (int)StatusTypeEnum.PaymentPending); //now uses FinishedProcessingID
                    }
                    else if (lineCount > 0 && data.StatusType == StatusTypeEnum.PaymentPending && !data.IsPaymentPending)
                    {
                        // Example: a doc with 3 lines, StatusType PaymentPending, IsPaymentPending
                        // false, not shipped and not synced falls through to this branch and moves
                        // to Picked.
                        sql = string.Format(sql, (int)StatusTypeEnum.Picked);
                    }
                    else if ((int)data.StatusType < (int)StatusTypeEnum.PaymentPending)
                    {
                        sql = string.Format(sql, (int)StatusTypeEnum.Processing);
                    }
                    else
                    {
                        // An empty query means the current status is kept and no lookup runs.
                        sql = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(sql))
                    {
                        DocStatus item = dsSvc.List(sql).FirstOrDefault();

                        // When the Id differs, the backing field _statusRef and StatusType are set
                        // on the object, and only the StatusRef column is written through
                        // UpdateSingle, without a full save.
                        if (item.Id != prevStatus.Id)
                        {
                            //update the properties on the doc

                            //this is the ONLY STATUS UPDATE USED
                            data._statusRef = new EntityRef() { Id = item.Id, Name = item.Name };
                            data.StatusType = item.StatusType;
                            base.UpdateSingle(data.DocNo, item.Id, "StatusRef");

                        }
                    }

                }
            }
            finally
            {
                if (!thisConnOpen)
                {
                    // Closed only when this call opened the context.
                    DBFunc.HandleCloseConnection(this.DB);
                }
            }
        }

        /// <summary>
        /// Adds a result entry for every order to fill before any work, so skipped and failed
        /// entries keep their copied properties plus a message. Per entry it finds or creates a
        /// ship doc, adds the sales order's line and ship-to pairs, fills bins and saves. The
        /// UIException thrown when nothing was saved ends the whole call, and the result list is
        /// not returned.
        /// </summary>
        public List<OrderToFillResult> CreateFromSO(List<OrderToFill> soFillList)
        {
            List<OrderToFillResult> result = new List<OrderToFillResult>();


            // Set on both the service and the session; the switch back to Normal happens just
            // before the final Save of a processed doc.
            SaveMode = SaveModeEnum.Batch;
            AppSession.SaveMode = SaveMode;

            CompanyPrefService cpSvc = new CompanyPrefService(AppSession);
            // The preference is read as an int with 1 as its default and cast to
            // SalesOrderToShipDocPrefEnum; GetExistingSD interprets it.
            SalesOrderToShipDocPrefEnum pref =
                (SalesOrderToShipDocPrefEnum)cpSvc.GetPrefValue("DontAddToExistingShipDocs", typeof(int), 1);

            ShipDoc SD4Items = null;
            SalesOrderService svc = new SalesOrderService(AppSession);

            /*
             START LOOP
             */
            foreach (OrderToFill fill in soFillList)
            {
                OrderToFillResult fillRes = new OrderToFillResult();
                ReflectionHelper.CopyCommonProperties(fill, fillRes);
                result.Add(fillRes);

                SalesOrder SO = svc.LoadAll(fill.DocNo);

                // Either an open ship doc chosen by the preference or a blank new one. Only a new
                // one is filled from the sales order header.
                SD4Items = GetExistingSD(pref, SO.DocNo, SO.CustomerRef, SO.LocationRef);
                SD4Items.AppSession = AppSession;

                if (SD4Items.IsNew)
                {
                    SD4Items = PopulateFromSO(SO, SD4Items);
                }

                SO.AppSession = AppSession;
                // The line and ship-to pairs still to fill for this request, evaluated against the
                // ship doc's location.
                List<LineItemShipToCombo> items = SO.GetItemShipToCombos(fill, SD4Items.LocationRef);

                if (items.Count() == 0)
                {
                    fillRes.Message = Resources.ValidationErrors.NoItemsToFill;
                    // With nothing to fill, the entry only gets a message and no doc is saved or
                    // deleted.
                    continue;
                }
                else
                {
                    bool doSave = false;
                    bool sdWasNew = SD4Items.IsNew;
                    try
                    {
                        
                        // A new doc is saved first so it exists in storage before lines are saved
                        // against it. Marking it not new makes the later Save take the
                        // existing-doc path.
                        if(SD4Items.IsNew)
                        {
                            Save(SD4Items);
                            SD4Items.IsNew = false;
                        }

                        // Maps a saved line Id to its requested quantity for items whose type
                        // tracks quantity. These are filled only after all lines are saved.
                        Dictionary<int, decimal> trackQuantities = new Dictionary<int, decimal>();

                        // Ordering by sales order number, then line number, adds the ship doc
                        // lines in sales order sequence.
                        foreach (LineItemShipToCombo line in items.OrderBy(o=>o.DocNo).ThenBy(n=>n.LineNo))
                        {
                            SalesOrderLineItem SOI = line.Line;

                            // Returns the doc's existing line linked to the same sales order line,
                            // promise date and ship-to, or a new line that is not yet added.
                            ShipDocLineItem SDI = PopulateSDLineFromSOLine(SD4Items,
                                SOI, line.ShipTo.PromiseDate, line.ShipTo.ShipToRef.Id);

                            //style line 
                            if(line.Line is StyleSalesOrderSelection)
                            {
                                // Style selections also carry a matrix Id and an item name, copied
                                // as the line's style matrix and SKU.
                                StyleSalesOrderSelection sl = (StyleSalesOrderSelection)(object)line.Line;
                                SDI.StyleMatrixRef = new EntityRef() { Id = sl.StyleMatrixId };
                                SDI.StyleSku = sl.ItemRef.Name;
                            }

                            SD4Items.AddShipDocLineItem(SDI);

                            // Lines of types that do not track quantity get the ship-to quantity
                            // directly on save. Track-quantity lines are saved with null and
                            // receive their quantity through AttemptFill below.
                            decimal? dispQty = null;

                            if (!ConversionsHelper.IsTrackQuantityType(SDI.ItemType))
                            {
                                dispQty = line.ShipTo.Quantity;
                            }

                            //save with qty which will auto calculate into bins and that fill is then saved in the save routine
                            SDI = SD4Items.SaveShipDocLineItem(SDI, dispQty);

                            // The returned line carries the saved Id used as the key.
                            // Dictionary.Add throws if the same Id comes back twice, and the catch
                            // turns that into the entry's message.
                            if (ConversionsHelper.IsTrackQuantityType(SDI.ItemType))
                            {
                                trackQuantities.Add(SDI.Id, line.ShipTo.Quantity);
                            }
                        }


                        //RECREATE LIST JUST IN CASE! IMPORTANT
                        List<ShipDocLineItem> sdlist = SD4Items.GetShipDocLineItems();

                        //NOW THAT THE ITEMS ARE SAVED NOW AUTO FILL BINS: someitems, fifo version
                        //IF NOT A TEMP SAVE
                        foreach (var kvp in trackQuantities)
                        {
                            // Looked up in the freshly read line list by Id, so AttemptFill works
                            // on the stored line rather than the object built above.
                            ShipDocLineItem line = sdlist.Where(i => i.Id == kvp.Key).FirstOrDefault();
                            SD4Items.AttemptFill(line, kvp.Value);
                        }

                        // Normal mode plus a closed and nulled DB make the final Save open its own
                        // context, run Calculate and the after-save procedures.
                        SaveMode = SaveModeEnum.Normal;
                        AppSession.SaveMode = SaveMode;
                        DBFunc.HandleCloseConnection(DB);
                        DB = null;

                        Save(SD4Items);

                        // Filled only when the final Save returns without throwing.
                        fillRes.ResultDocNo = SD4Items.DocNo;
                        fillRes.ResultTranType = SD4Items.TranType;

                        doSave = true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while saving lines or filling is recorded on this entry, and
                        // doSave stays false.
                        fillRes.Message = ex.Message;
                    }

                    //if auto fill is on and nothing was filled, then we need to not save it

                    List<ShipDocLineItem> sdlines = SD4Items.GetShipDocLineItems();

                    CompanyPrefService prefSvc = new CompanyPrefService(AppSession);

                    var autofillPref = prefSvc.GetPrefValue("AutoFillBOShip", typeof(bool), true);

                    // With AutoFillBOShip on (default true), a doc whose lines all have Quantity 0
                    // is treated as not saved. Example: two lines left at 0 by AttemptFill give
                    // doSave false.
                    if (autofillPref && sdlines.Where(q => q.Quantity != 0).Count() == 0)
                    {
                        doSave = false;
                    }

                    if (!doSave)
                    {
                        //restart flow because didnt save!
                        if (sdWasNew)
                        {
                            // A doc created in this iteration is deleted and the counter is set to
                            // DocNo - 1, for example 1049 after deleting 1050. Docs that existed
                            // before are left as they are.
                            Delete(SD4Items.DocNo);

                            DocNoHelper dnh = new DocNoHelper(AppSession);
                            dnh.SetNextDocNo(RecordTypeEnum.ShipDoc, SD4Items.DocNo - 1);
                        }

                        //SU 127; don't save an empty SD
                        throw new UIException(Resources.ValidationErrors.SDCreateFromSONothing);

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives the doc a new number straight away, sets its dates and the default ship doc
        /// status, then copies the sales order header onto it. The copied header covers customer,
        /// ship-to, order source, addresses, terms, class, custom fields, currency, FOB, location,
        /// item tax, shipping and discount. Nothing is saved here.
        /// </summary>
        private ShipDoc PopulateFromSO(SalesOrder SO, ShipDoc SD)
        {
            DocNoHelper dnh = new DocNoHelper(AppSession);
            SD.DocNo = dnh.GetDocNo(true, 0, RecordTypeEnum.ShipDoc);

            DateIntervalInfo iDateSvc = new DateIntervalInfo(AppSession);
            iDateSvc.InitializeDates(SD);

            DocStatusService dsSvc = new DocStatusService(AppSession);

            DocStatus docStatus = dsSvc.LoadDefault(RecordTypeEnum.ShipDoc);

            SD.StatusRef = new EntityRef() { Id = docStatus.Id, Name = docStatus.Name };
            SD.StatusType = docStatus.StatusType;

            SD.CustomerRef = SO.CustomerRef;
            SD.ShipToRef = SO.ShipToRef;
            SD.OrderSourceRef = SO.OrderSourceRef;
            ReflectionHelper.CopyCommonProperties(SO.ShipAddress, SD.ShipAddress);
            ReflectionHelper.CopyCommonProperties(SO.BillAddress, SD.BillAddress);
            SD.TermRef = SO.TermRef;
            SD.ClassRef = SO.ClassRef;

            CustomFieldDataService cfSvc = new CustomFieldDataService(AppSession);
            SD.CustomFields = cfSvc.ObjectCopyCustomFields(SO.CustomFields, SD.CustomFields, SO.CustomFieldTable, SD.CustomFieldTable, false);

            SD.CurrencyRef = SO.CurrencyRef;
            if (SD.CurrencyRef != null)
            {
                CurrencyService curSvc = new CurrencyService(AppSession);
                Currency cur = curSvc.Load(SD.CurrencyRef.Id);
                // The rate comes from the current currency record, not from the sales order.
                SD.ExchangeRate = cur.ExchangeRate;
            }

            SD.FOB = SO.FOB;

            // A null or zero sales order location falls back to SystemConsts.DefaultLocation.
            if (!SO.LocationRef.IsNullOrZero())
            {
                SD.LocationRef = SO.LocationRef;
            }
            else
            {
                SD.LocationRef = new EntityRef() { Id = SystemConsts.DefaultLocation };
            }

            SD.ItemSalesTaxRef = SO.ItemSalesTaxRef;
            // The item tax rate is only copied along with a tax reference.
            if (SD.ItemSalesTaxRef != null)
            {
                SD.ItemSalesTaxRate = SO.ItemSalesTaxRate;
            }

            //if shipref is null then just ignore ship amount etc!
            SD.ShipMethodRef = SO.ShipMethodRef;
            // Shipping amount and tax code stay at their defaults when the sales order has no ship
            // method.
            if (SD.ShipMethodRef != null)
            {
                SD.ShipAmount = SO.ShipAmount;
                SD.ShipSalesTaxCodeRef = SO.ShipSalesTaxCodeRef;
                SD.ShipSalesTaxCode = SO.ShipSalesTaxCode;
            }

            SD.DiscountRef = SO.DiscountRef;
            if (SD.DiscountRef != null)
            {
                //if SOP prefs uses disc sales tax then this will evaluate to true
                SD.DiscountSalesTaxCodeRef = SO.DiscountSalesTaxCodeRef;
                SD.DiscountSalesTaxCode = SO.DiscountSalesTaxCode;
                SD.DiscountIsByAmount = SO.DiscountIsByAmount;
                // Example: DiscountAmount 10 and SubTotalAmount 200 give a rate of 0.05. A zero
                // subtotal skips the division, which would throw for decimals, and leaves
                // DiscountRate unset.
                if (SO.SubTotalAmount != 0)
                {
                    //don't back out distax for consistency with other sales docs calc!
                    SD.DiscountRate = SO.DiscountAmount / SO.SubTotalAmount;
                }

                SD.DiscountAmount = SO.DiscountAmount;
            }

            SD.CustomerPO = SO.CustomerPO;

            return SD;
        }

        /// <summary>
        /// Builds or extends a ship doc for one fulfillment sales order at the batch's location.
        /// Non-track lines are saved with the unfilled quantity in a first pass. Track lines are
        /// saved in a second pass and get fills taken directly from the fulfillment fill lines,
        /// without AttemptFill. On success the doc gets the default Picked status and a final Save.
        /// </summary>
        public ShipDoc CreateFromFulfillmentSO(FulfillmentBatch batch, FulfillmentSalesOrder fso)
        {
            SaveMode = SaveModeEnum.Batch;
            AppSession.SaveMode = SaveMode;


            CompanyPrefService cpSvc = new CompanyPrefService(AppSession);
            SalesOrderToShipDocPrefEnum pref =
                (SalesOrderToShipDocPrefEnum)cpSvc.GetPrefValue("DontAddToExistingShipDocs", typeof(int), 1);

            ShipDoc SD = null;
            SalesOrderService svc = new SalesOrderService(AppSession);

            /*
             START LOOP
             */
            SalesOrder SO = svc.LoadAll(fso.DocNo);

            // The batch location is used for matching and for any new doc's lines, instead of the
            // sales order's location.
            SD = GetExistingSD(pref, SO.DocNo, SO.CustomerRef, batch.LocationRef);
            SD.AppSession = AppSession;

            if (SD.IsNew)
            {
                SD = PopulateFromSO(SO, SD);
            }

            string errMess = string.Empty;
            bool doSave = true;
            bool sdWasNew = SD.IsNew;
            try
            {
                // Saved first so the doc exists before lines are saved against it; from then on it
                // takes the existing-doc path in Save.
                if (SD.IsNew)
                {
                    Save(SD);
                    SD.IsNew = false;
                }

                List<SalesOrderLineItem> SOLines = SO.GetSalesOrderLineItems();

                foreach (FulfillmentSOLine line in fso.Lines)
                {
                    // Matched on both line number and item Id; the first match is taken.
                    SalesOrderLineItem SOI = SOLines.Where(s => s.LineNo == line.LineNo && s.ItemRef.Id == line.ItemRef.Id).FirstOrDefault();

                    ShipDocLineItem SDI = PopulateSDLineFromSOLine(SD,
                        SOI, fso.PromiseDate, SO.ShipToRef.Id);

                    //is a styles line object 
                    StyleSalesOrderSelection sl = SO.LineItems.OfType<StyleSalesOrderLineItem>()
                        .SelectMany(x => x.Selections.Where(s => s.LineNo == line.LineNo && s.ItemRef.Id == line.ItemRef.Id)).FirstOrDefault();

                    if (sl != null)
                    {
                        SDI.StyleMatrixRef = new EntityRef() { Id = sl.StyleMatrixId };
                        SDI.StyleSku = sl.ItemRef.Name;
                    }

                    // Every line built on this path is flagged with SuppressValidation before it
                    // is added.
                    SDI.SuppressValidation = true;

                    SD.AddShipDocLineItem(SDI);

                    decimal? dispQty = null;

                    // Only non-track lines are saved in this pass, with the fulfillment line's
                    // unfilled quantity. Track lines are added but saved in the pass below.
                    if (!ConversionsHelper.IsTrackQuantityType(SDI.ItemType))
                    {
                        dispQty = line.QuantityUnfilled;

                        SD.SaveShipDocLineItem(SDI, dispQty);
                    }
                }


                //RECREATE LIST JUST IN CASE! IMPORTANT
                List<ShipDocLineItem> sdllist = SD.GetShipDocLineItems();

                // Each line is found again in the reread list by item, promise date, sales order
                // number, line number and ship-to Id. These are the same keys
                // PopulateSDLineFromSOLine wrote into LinkedInfo.
                foreach (FulfillmentSOLine line in fso.Lines)
                {
                    ShipDocLineItem SDI = sdllist.Where(
                        s => s.ItemRef.Id == line.ItemRef.Id &&
                        s.LinkedInfo.PromiseDate == fso.PromiseDate &&
                        s.LinkedInfo.DocNo == SO.DocNo &&
                        s.LinkedInfo.LineNo == line.LineNo &&
                        s.LinkedInfo.ShipToId == SO.ShipToRef.Id)
                        .FirstOrDefault();

                    // The track line is saved first, then each fill line becomes a lot/serial fill
                    // or a bin fill according to TrackLotOrSerial, with QuantityAllocated as its
                    // quantity.
                    if (ConversionsHelper.IsTrackQuantityType(SDI.ItemType))
                    {
                        SD.SaveShipDocLineItem(SDI);

                        foreach (FulfillmentFillSOLine fillLine in line.FillLines)
                        {
                            if (SDI.TrackLotOrSerial)
                            {
                                DocFillLotOrSerial fillObj = new DocFillLotOrSerial()
                                {
                                    BinRef = fillLine.BinRef,
                                    LotOrSerialNo = fillLine.LotOrSerialNo,
                                    Quantity = fillLine.QuantityAllocated
                                };

                                SDI.SaveFillLotOrSerial(AppSession, SD, fillObj);
                            }
                            else
                            {
                                FillBin fillObj = new FillBin()
                                {
                                    BinRef = fillLine.BinRef,
                                    Quantity = fillLine.QuantityAllocated
                                };

                                SDI.SaveFillBin(AppSession, SD, fillObj);
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Unlike the list path there is no zero-quantity check; only an exception stops
                // the doc from being saved.
                errMess = ex.Message;
                doSave = false;
            }

            // A doc created here is deleted and the counter rolled back as in the list path. A new
            // Exception then carries the captured message, without the original exception type.
            if (!doSave)
            {
                //restart flow because didnt save!
                if (sdWasNew)
                {
                    Delete(SD.DocNo);

                    DocNoHelper dnh = new DocNoHelper(AppSession);
                    dnh.SetNextDocNo(RecordTypeEnum.ShipDoc, SD.DocNo - 1);
                }

                //SU 127; don't save an empty SD
                throw new Exception(errMess);
            }

            // Normal mode is restored only on the success path; the rollback throw above leaves
            // Batch set.
            AppSession.SaveMode = SaveModeEnum.Normal;

            SaveMode = SaveModeEnum.Normal;

            DocStatusService dsSvc = new DocStatusService(AppSession);
            DocStatus packedStatus = dsSvc.LoadDefault(RecordTypeEnum.ShipDoc, StatusTypeEnum.Picked);

            // Save sets AppSession on the doc again before saving, so clearing it here does not
            // leave the final save without a session.
            SD.AppSession = null;
            SD.StatusRef = new EntityRef() { Id = packedStatus.Id, Name = packedStatus.Name };
            // DB is closed and nulled so the final Save opens its own context and runs the
            // after-save procedures.
            DBFunc.HandleCloseConnection(DB);
            DB = null;



            Save(SD);

            return SD;
        }

        /// <summary>
        /// Finds or builds the ship doc only. A new doc comes back with IsNew true and a DocNo
        /// already assigned by PopulateFromSO, and nothing is saved here.
        /// </summary>
        public ShipDoc CreateFromSO(SalesOrder SO)
        {

            CompanyPrefService cpSvc = new CompanyPrefService(AppSession);
            SalesOrderToShipDocPrefEnum pref =
                (SalesOrderToShipDocPrefEnum)cpSvc.GetPrefValue("DontAddToExistingShipDocs", typeof(int), 1);

            ShipDoc SD = null;

            SD = GetExistingSD(pref, SO.DocNo, SO.CustomerRef, SO.LocationRef);
            SD.AppSession = AppSession;

            if (SD.IsNew)
            {
                SD = PopulateFromSO(SO, SD);
            }

            return SD;
        }

        //Utility method

        internal List<SalesOrder> GetSOs(int docNo)
        {
            // Returns each distinct sales order linked through this doc's stored lines, each
            // loaded through a SalesOrderService that shares DB. Opens DB only when it is null.
            List<SalesOrder> sdPmt = new List<SalesOrder>();

            if (DB == null)
            {
                DB = AppSession.GetDBContext();
                DB.OpenConnection();
            }

            SalesOrderService soSvc = new SalesOrderService(AppSession);
            soSvc.DB = DB;

            // GROUP BY on the sales order Id column lists each sales order once, however many ship
            // doc lines point to it.
            string sql = string.Format("SELECT [SDISOILSOID] " +
                "FROM [tblShipDocItem] where SDISDID = {0} " +
                "and SDISDTranTypeID = {1} and SDISOILSOTranTypeID = {2} " +
                "GROUP BY [SDISOILSOID]", 
                docNo, (int)RecordTypeEnum.ShipDoc, (int)RecordTypeEnum.SalesOrder);

            try
            {
                DataSet localDS = DB.GetDataSet(sql);
                foreach (DataRow row in localDS.Tables[0].Rows)
                {
                    sdPmt.Add(soSvc.Load(Convert.ToInt32(row[0])));
                }
            }
            finally
            {
                // Called on both success and failure paths, even when the caller had already
                // opened DB.
                DBFunc.HandleCloseConnection(this.DB);
            }
            return sdPmt;
        }

        /// <summary>
        /// Returns a blank doc with IsNew true, or an open existing doc for the customer.
        /// Candidates have status type below Shipped, are not InTransit, and come newest DocNo
        /// first. With no candidates the blank doc is returned. AskPreference picks the first
        /// candidate at the location. Other preferences, apart from AllwaysNew, pick the doc of the
        /// first candidate line linked to this sales order.
        /// </summary>
        private ShipDoc GetExistingSD(SalesOrderToShipDocPrefEnum pref, int soNo, EntityRef customer, EntityRef location)
        {
            ShipDoc result = new ShipDoc();
            result.IsNew = true;

            if (pref == SalesOrderToShipDocPrefEnum.AllwaysNew)
            {
                return result;
            }

            //Get all sds from the customer that aren't finalized (shipped, expected or repair) ordered by date desc
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "CustomerRef.Id",
                FilterValueArray = customer.Id.ToString(),
                FieldType = DataTypeEnum.ncInt
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "StatusType",
                FilterValueArray = string.Format("{0}", (int)StatusTypeEnum.Shipped),
                Operator = FilterOpEnum.ncLessThan,
                FieldType = DataTypeEnum.ncInt
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "StatusType",
                FilterValueArray = string.Format("{0}", (int)StatusTypeEnum.InTransit),
                Operator = FilterOpEnum.ncNotEqualTo,
                FieldType = DataTypeEnum.ncInt
            });

            Sort sort = new Sort();
            sort.Fields.Add(new SortField() { Direction = SortDirEnum.Desc, PropertyName = "DocNo" });
            List<ShipDoc> sdList = List(filters, sort);


            if (sdList.Count == 0)
            {
                //no sales doc available so save a new one
                return result;
            }
            else
            {
                //pref
                if ((int)pref == (int)SalesOrderToShipDocPrefEnum.AskPreference)
                {
                    //see if the location is the same as the current sodoc if it is
                    //look for an existing line for the so
                    //and return it, leave the user decide which one to use
                    ShipDoc fsd = sdList.Where(s => location.IsNullOrZero() || s.LocationRef.Id == location.Id).FirstOrDefault();

                    if (fsd != null)
                    {
                        fsd.IsNew = false;
                        fsd.AppSession = AppSession;
                        fsd.LoadItems(false);
                        return fsd;
                    }
                    else
                    {
                        //create a new one
                        return result;
                    }
                }


                //THIS IS PAINFUL, BUT FOR NOW IT IS THE ONLY WAY TO DO IT
                //GET THE SD LINES FOR ANY OF THESE RESULTS AND GET THE FIRFST ONE ORDERED BY SDID AS WELL.
                var sdService = new ShipDocLineItemService(AppSession);
                // The filter list is reused for the line item service with raw column names. These
                // are the sales order Id and tran type, ship doc tran type, and ship doc Id in the
                // candidate numbers, for example "1200,1180".
                filters.Clear();

                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    FieldName = "SDISOILSOID",
                    FilterValueArray = soNo.ToString(),
                    FieldType = DataTypeEnum.ncInt
                });

                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    FieldName = "SDISOILSOTranTypeID",
                    FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder),
                    FieldType = DataTypeEnum.ncInt
                });

                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    FieldName = "SDISDID",
                    Operator = FilterOpEnum.ncIn,
                    FilterValueArray = string.Join(",", sdList.Select(s => s.DocNo.ToString())),
                    FieldType = DataTypeEnum.ncInt
                });

                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    FieldName = "SDISDTranTypeID",
                    FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.ShipDoc),
                    FieldType = DataTypeEnum.ncInt
                });

                // No sort is passed, so the first line returned decides the doc, which LoadAll
                // then reads without fill bins.
                var sdline = sdService.List(filters).FirstOrDefault();

                if (sdline == null)
                {
                    return result;
                }
                else
                {
                    return LoadAll(sdline.DocNo);
                }

            }

        }

        /// <summary>
        /// Reuses a doc line already linked to the same sales order line, promise date and ship-to,
        /// so repeated fills update one line. Otherwise it builds a new unattached line with the
        /// sales order's prices, the item's type and tracking data, custom fields and LinkedInfo
        /// keys. Callers add the line to the doc.
        /// </summary>
        public ShipDocLineItem PopulateSDLineFromSOLine(ShipDoc SD, SalesOrderLineItem SOI, DateTime promiseDate, int shipToId)
        {
            ShipDocLineItem SDI = null;

            //EXISTING ??
            var existing = SD.GetShipDocLineItems().Where(d => d.LinkedInfo != null).Where(
                    i => i.ItemRef.Id == SOI.ItemRef.Id &&
                    i.LinkedInfo.DocNo == SOI.DocNo &&
                    i.LinkedInfo.TranType == SOI.TranType &&
                    i.LinkedInfo.LineNo == SOI.LineNo &&
                    i.LinkedInfo.PromiseDate == promiseDate &&
                    i.LinkedInfo.ShipToId == shipToId)
                .FirstOrDefault();


            if (existing != null)
            {
                SDI = existing;
            }
            else
            {

                SDI = new ShipDocLineItem();

                int locId = SD.LocationRef.Id;
                // A doc without currency loads the item with exchange rate 1 and currency Id 0.
                decimal exchRate = 1;
                int custId = SD.CustomerRef.Id;


                int curId = 0;
                if (SD.CurrencyRef != null)
                {
                    curId = SD.CurrencyRef.Id;
                    exchRate = SD.ExchangeRate;
                }

                // Loaded for the doc's customer, currency and location; only its type, lot/serial
                // tracking, default bin and class are taken onto the line.
                RegularItemForSale item = new RegularItemForSale(AppSession, custId, exchRate, curId, locId, false);
                item.Load(SOI.ItemRef.Id);

                //attach prices to doc line

                //From SO - already calc with uom and exchange rate
                SDI.StdCost = SOI.StdCost;
                SDI.StdPrice = SOI.StdPrice;
                SDI.Price = SOI.Price;

                SDI.ItemRef = SOI.ItemRef;
                SDI.Description = SOI.Description;
                SDI.UomRef = SOI.UomRef;
                SDI.UomConversionRate = SOI.UomConversionRate;
                SDI.CustomerPartNo = SOI.CustomerPartNo;
                SDI.ItemType = item.Type;
                SDI.TrackLotOrSerial = item.TrackLotOrSerial;
                SDI.DefaultBinId = item.DefaultBinId;
                SDI.ClassRef = item.ClassRef;
                SDI.LineInstructions = SOI.LineInstructions;
                SDI.SalesTaxCodeRef = SOI.SalesTaxCodeRef;

                //New implementation of custom fields and line item collection - establish rows for doc line
                CustomFieldDataService cfSvc = new CustomFieldDataService(AppSession);
                // Custom field rows are set up for the line first so the sales order values have
                // rows to be copied into.
                SDI.CustomFields = cfSvc.SetupCustomFields(SDI.CustomFieldTable, null, true);
                cfSvc.ObjectCopyCustomFields(SOI.CustomFields, SDI.CustomFields, SOI.CustomFieldTable, SDI.CustomFieldTable, true);

                SDI.LinkedInfo = new LinkedLineItemInfo()
                {
                    DocNo = SOI.DocNo,
                    TranType = SOI.TranType,
                    LineNo = SOI.LineNo,
                    PromiseDate = promiseDate,
                    ShipToId = shipToId
                };
            }

            return SDI;
        }


        /// <summary>
        /// Replaces DB with a new context and refuses the delete when payment links are not covered
        /// by the linked sales orders. It then deletes the doc and its ledger row and refreshes
        /// sales order shipped status. Background tasks raise alerts, recalculate availability and
        /// remove inventory ledger entries.
        /// </summary>
        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();

            //capture old so nums for Shipping hist records
            List<SalesOrder> soNums = GetSOs(id);

            SalesOrderService soSvc = new SalesOrderService(AppSession);
            soSvc.DB = this.DB;

            CustomerLedgerService custLedgerSvc = new CustomerLedgerService(AppSession);
            custLedgerSvc.DB = DB;

            //SU40927
            ShipDoc SD = LoadAll(id, true);

            // The doc is loaded with fill bins before deletion, so its lines, bins and lot/serials
            // are still in memory for the background ledger work.
            SalesDocPayments sdPmt = new SalesDocPayments(AppSession, SD);

            // Collects the order links of every linked sales order and walks the doc's payment
            // links, stopping at the first one with no order link on the same ledger entry.
            // Example: links A and B with only A covered stops at B and throws.
            if (sdPmt.SalesDocLinks.Count > 0)
            {

                List<CustomerLedgerOrderLinkPayment> soLinks = new List<CustomerLedgerOrderLinkPayment>();

                foreach (SalesOrder soNum in soNums)
                {
                    SalesDocPayments sdPmtSO = new SalesDocPayments(AppSession, soNum);
                    soLinks.AddRange(sdPmtSO.OrderLinks);
                }

                bool exists = false;
                foreach (CustomerLedgerAppliedPayment link in sdPmt.SalesDocLinks)
                {
                    exists = soLinks.Where(s => s.CustomerLedgerRef.Id == link.CustomerLedgerRef.Id).Count() > 0;
                    if (!exists)
                    {
                        break;
                    }
                }

                if (!exists)
                {
                    throw new Exception(string.Format(Resources.ValidationErrors.Delete_SalesOrderHasPayment, id));
                    //variables are the same and shoudl be okay for this call a well                  
                }
            }



            // Taken before the base delete, since the stored rows are gone afterwards.
            List<ShipDocLineItem> items = SD.GetShipDocLineItems();

            bool successDelete = false;
            try
            {
                // The doc, its ledger row and the sales order shipped update follow in that order
                // within one try.
                base.Delete(id);

                // Delete the customer ledger record
                custLedgerSvc.Delete(id, RecordTypeEnum.ShipDoc);

                //PART II of SHIPPING HIST
                if (soNums != null && soNums.Count > 0)
                {
                    // Same shipped-status refresh as in Save, using the sales orders captured
                    // before the delete.
                    string soNumsStr = string.Join(",", soNums.Select(a => a.DocNo));
                    DB.ExecNonQuery(string.Format("exec sp_UpdateSOShipped {0}, {1}", 
                        DBFunc.FixString(soNumsStr), (int)RecordTypeEnum.SalesOrder));

                    foreach (SalesOrder so in soNums)
                    {
                        soSvc.UpdateStatus(so, true);
                    }
                }

                var sessionCloneV = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    AlertService alertSvc = new AlertService(sessionCloneV);
                    alertSvc.ProcessAlert(SD, RecordTypeEnum.ShipDoc, RunAlertAfterEnum.Delete);
                });

                //if there are any items recalc availability and remove their inventory ledger records
                if (items.Count > 0)
                {
                    // Recalculates availability for every deleted line's item. When DoLedger
                    // allows, it removes ledger entries per bin, or per lot/serial for tracked
                    // lines. Lines of non-track types are skipped.
                    var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone, items.Select(l => l.ItemRef.Id).ToArray()); 

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService ils = new InventoryLedgerService(sessionClone);

                            foreach (ShipDocLineItem line in items)
                            {
                                if (ConversionsHelper.IsTrackQuantityType(line.ItemType))
                                {
                                    foreach (FillBin bin in line.Bins)
                                    {
                                        if (line.TrackLotOrSerial)
                                        {
                                            foreach (FillLotOrSerial fillObject in bin.LotOrSerials)
                                            {
                                                ils.Delete(SD, line, fillObject);
                                            }
                                        }
                                        else
                                        {
                                            ils.Delete(SD, line, bin);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }

                successDelete = true;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

            // Reached only when no exception left the try block.
            var alertSessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                AlertService alertSvc = new AlertService(alertSessionClone);
                alertSvc.ProcessAlert(SD, RecordType, RunAlertAfterEnum.Delete);
            });

            return successDelete;
        }

        private int GetLineCount(int docNo)
        {
            // Counts stored lines through ShipDocHelper using the current DB.
            return ShipDocHelper.GetLineCount(docNo, DB, RecordType);
        }

        /// <summary>
        /// Marks the receiver with its default Received status, then builds one ship doc per
        /// drop-ship purchase order that has lines on this receipt. Header data comes from a linked
        /// sales order when a dependency points to one, otherwise from the order's drop-ship
        /// address. Each doc is filled from the allocated quantities, set to the default Shipped
        /// status and saved. Errors for one order are logged and the next order is processed.
        /// </summary>
        internal void CreateShipDocForDropShipPO(List<PurchaseOrder> dropShipPO, int rdNo)
        {
            //load Recd updated with Received status
            ReceiverService RDsvc = new ReceiverService(AppSession);
            Receiver RD = RDsvc.LoadAll(rdNo);

            DocStatusService sSvc = new DocStatusService(AppSession);

            DocStatus docStatus = null;

            docStatus = sSvc.LoadDefault(RD.TranType, StatusTypeEnum.Received);

            RD.AppSession = AppSession;
            RD.StatusRef = new EntityRef() { Id = docStatus.Id, Name = docStatus.Name };

            // Saved before any ship doc is built, so a later failure does not undo the Received
            // status.
            RDsvc.Save(RD);


            //now create a children SO line from allocations per PO
            DependencyAllocationService dAllocSvc = new DependencyAllocationService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            // Allocations are read for this receiver's DocNo and TranType, and later summed per
            // dependency.
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FieldType = DataTypeEnum.ncInt, FilterValueArray = RD.DocNo.ToString() });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FieldType = DataTypeEnum.ncInt, FilterValueArray = ((int)RD.TranType).ToString() });
            List<DependencyAllocation> allocList = dAllocSvc.List(filters);

            DependencyService depSvc = new DependencyService(AppSession);
            SalesOrderService soSvc = new SalesOrderService(AppSession);

            filters.Clear();

            //EXPENSIVE LOOP TO SEE WHICH LINE ITEM GOES WITH THE PO
            //match the receiver lines to the allocations to see which order the item belongs to
            foreach (PurchaseOrder po in dropShipPO)
            {
                //GET ITEMS BELONGING TO THIS POS
                var RDlist = RD.GetReceiverLineItems().Where(l => l.LinkedInfo.DocNo == po.DocNo
                            && l.LinkedInfo.TranType == po.TranType);

                // Orders with no lines on this receipt are skipped. The line query is deferred
                // LINQ, evaluated again at each use below.
                if (RDlist.Count() == 0)
                {
                    continue;
                }


                filters.Clear();
                filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceID", FieldType = DataTypeEnum.ncInt, FilterValueArray = po.DocNo.ToString() });
                filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceTranType", FieldType = DataTypeEnum.ncInt, FilterValueArray = ((int)po.TranType).ToString() });
                // The dependencies sourced from this order are joined to its receiver lines on
                // item, doc number, tran type, promise date and line. Both line values are turned
                // into strings so the two key types match, for example 3 and 3 give "3".
                var depList = depSvc.List(filters);
                
                //dep list needs promise date though receiver item doesn't store it; instead it stores the so promise date 
                //so I have to manually check the promise date (which I have to copy into the PO marked up version too...)       

                //now join the lists on sotranid sonumber so and item -- i can do this because I know an allocation object will alwys have the so id and line and promisedate
                //used to link up 
                var deps = depList.Join(RDlist,
                    d => new { id = d.ItemRef.Id, num = d.SourceInfo.DocNo, tranType = d.SourceInfo.TranType, pd = d.SourceInfo.PromiseDate, line = d.SourceInfo.LineNoOrStepId.ToString() },
                    r => new { id = r.ItemRef.Id, num = r.LinkedInfo.DocNo, tranType = r.LinkedInfo.TranType, pd = r.LinkedInfo.PromiseDate, line = r.LinkedInfo.LineNo.ToString() },
                    (d, r) => d);

                //now a shipdoc for the specific po

                //get target count before going into loop, may  not be a sales order associated with the shipment allocation; in which case we should just get the po line

                //the end result is that the DocNo and TranType values are copied into the ShipDocLine

                //******** START OF SHIP DOC CREATION ******

                ShipDoc SD = new ShipDoc() { IsNew = true };
                // Only the session's SaveMode is set to Batch here; both are set to Normal after
                // the lines are filled.
                AppSession.SaveMode = SaveModeEnum.Batch;
                SD.AppSession = AppSession;


                DocNoHelper dnh = new DocNoHelper(AppSession);
                // Numbered the same way as PopulateFromSO, then given the drop-ship customer,
                // address and customer PO and the receiver's location.
                SD.DocNo = dnh.GetDocNo(true, 0, RecordTypeEnum.ShipDoc);

                DateIntervalInfo iDateSvc = new DateIntervalInfo(AppSession);
                iDateSvc.InitializeDates(SD);

                docStatus = sSvc.LoadDefault(RecordTypeEnum.ShipDoc);

                SD.StatusRef = new EntityRef() { Id = docStatus.Id, Name = docStatus.Name };
                SD.StatusType = docStatus.StatusType;
                SD.CustomerRef = po.DropShipCustomerRef;
                SD.ShipToRef = po.DropShipAddressRef;
                SD.CustomerPO = po.DropShipCustomerPO;
                SD.LocationRef = RD.LocationRef;

                //get SOs based on allocations
                //we are just assuming there ISNT going to be multiple sales orders feeding the same purchase order line, just a single line
                var depSO = deps.Where(d => d.TargetInfo.TranType == RecordTypeEnum.SalesOrder).FirstOrDefault();

                

                // Without a sales order dependency, only the order's drop-ship address is copied.
                // Otherwise the sales order header is copied much as PopulateFromSO does, and its
                // line and ship-to pairs are read for the dependency's promise date.
                SalesOrder SO = null;
                List<LineItemShipToCombo> soItems = null;
                if (depSO == null)
                {
                    ReflectionHelper.CopyCommonProperties(po.DropShipAddress, SD.ShipAddress);
                }
                else
                {
                    SO = soSvc.LoadAll(depSO.TargetInfo.DocNo);
                    SO.AppSession = AppSession;
                    soItems = SO.GetItemShipToCombos(new OrderToFill() { PromiseDate = depSO.TargetInfo.PromiseDate, DocNo = depSO.TargetInfo.DocNo, TranType = depSO.TargetInfo.TranType }, SD.LocationRef);
                    SD.OrderSourceRef = SO.OrderSourceRef;
                    ReflectionHelper.CopyCommonProperties(SO.ShipAddress, SD.ShipAddress);
                    ReflectionHelper.CopyCommonProperties(SO.BillAddress, SD.BillAddress);
                    SD.TermRef = SO.TermRef;
                    SD.ClassRef = SO.ClassRef;

                    CustomFieldDataService cfSvc = new CustomFieldDataService(AppSession);
                    SD.CustomFields = cfSvc.ObjectCopyCustomFields(SO.CustomFields, SD.CustomFields, SO.CustomFieldTable, SD.CustomFieldTable, false);

                    SD.CurrencyRef = SO.CurrencyRef;
                    if (SD.CurrencyRef != null)
                    {
                        CurrencyService curSvc = new CurrencyService(AppSession);
                        Currency cur = curSvc.Load(SD.CurrencyRef.Id);
                        SD.ExchangeRate = cur.ExchangeRate;
                    }

                    SD.FOB = SO.FOB;

                    SD.ItemSalesTaxRef = SO.ItemSalesTaxRef;
                    if (SD.ItemSalesTaxRef != null)
                    {
                        SD.ItemSalesTaxRate = SO.ItemSalesTaxRate;
                    }

                    //if shipref is null then just ignore ship amount etc!
                    SD.ShipMethodRef = SO.ShipMethodRef;
                    if (SD.ShipMethodRef != null)
                    {
                        SD.ShipAmount = SO.ShipAmount;
                        SD.ShipSalesTaxCodeRef = SO.ShipSalesTaxCodeRef;
                        SD.ShipSalesTaxCode = SO.ShipSalesTaxCode;
                    }

                    SD.DiscountRef = SO.DiscountRef;
                    if (SD.DiscountRef != null)
                    {
                        //if SOP prefs uses disc sales tax then this will evaluate to true
                        SD.DiscountSalesTaxCodeRef = SO.DiscountSalesTaxCodeRef;
                        SD.DiscountSalesTaxCode = SO.DiscountSalesTaxCode;
                        SD.DiscountIsByAmount = SO.DiscountIsByAmount;
                        if (SO.SubTotalAmount != 0)
                        {
                            //don't back out distax for consistency with other sales docs calc!
                            SD.DiscountRate = SO.DiscountAmount / SO.SubTotalAmount;
                        }

                        SD.DiscountAmount = SO.DiscountAmount;
                    }                  
                }

                try
                {
                    // Saved before lines are added so they are saved against a stored doc; the
                    // returned object replaces the local one.
                    SD = Save(SD);
                    SD.IsNew = false;

                    Dictionary<int, decimal> trackQuantities = new Dictionary<int, decimal>();

                    foreach (ReceiverLineItem line in RDlist)
                    {
                        ShipDocLineItem SDI = null;
                        decimal allocatedShipQty = 0;

                        if (SO != null)
                        {
                            // Finds the dependency for this receiver line by sales order, item,
                            // promise date and line; with none, the first sales order dependency
                            // is used instead. Its target line number and item then select the
                            // sales order line.
                            var lineDep = deps.Where(d => d.TargetInfo.TranType == RecordTypeEnum.SalesOrder
                                && d.TargetInfo.DocNo == depSO.TargetInfo.DocNo
                                && d.ItemRef.Id == line.ItemRef.Id
                                && d.SourceInfo.PromiseDate == line.LinkedInfo.PromiseDate
                                && d.SourceInfo.LineNoOrStepId.ToString() == line.LinkedInfo.LineNo.ToString()).FirstOrDefault() ?? depSO;
                            var item = soItems.Where(c => c.Line.LineNo == lineDep.TargetInfo.LineNoOrStepId && c.Line.ItemRef.Id == lineDep.ItemRef.Id).FirstOrDefault();
                            var soLine = item.Line;

                            SDI = this.PopulateSDLineFromSOLine(SD, soLine, item.ShipTo.PromiseDate, item.ShipTo.ShipToRef.Id);

                            SD.AddShipDocLineItem(SDI);

                            // Example: allocations of 4 and 6 on the dependency give a total of
                            // 10, converted with the ship doc line's UomConversionRate into the
                            // quantity to ship.
                            decimal allocaTotal = allocList.Where(dq => dq.DependencyId == lineDep.Id).Sum(v => v.QuantityAllocated);

                            allocatedShipQty = ConversionsHelper.GetDisplayQty(SDI.UomConversionRate, allocaTotal);

                            //at this point none of these lines may have the same conversion rate even if the allocated quantity uom and receiver uom are the same,
                            //this could happen if the SO and PO line were different at a file, then were changed to be the same item.  The SO line could have a different factor.
                        }
                        else
                        {
                            //Drop ship directly from PO to customer. We're going to associate both the DropShipCustomerRef, as well as the po address
                            SDI = SD.AddShipDocLineItem(line.ItemRef.Id, 1);
                            // Without a sales order, the line is added by item Id. The receiver
                            // quantity is converted out of the receiver's unit and into the new
                            // line's unit.
                            allocatedShipQty = ConversionsHelper.GetDisplayQty(SDI.UomConversionRate, ConversionsHelper.GetSaveQty(line.UomConversionRate, line.Quantity));
                        }


                        // Style data always comes from the receiver line, whichever way the line
                        // was built.
                        SDI.StyleMatrixRef = line.StyleMatrixRef;
                        SDI.StyleSku = line.StyleSku;
                        SDI.StyleRef = line.StyleRef;

                        // Track-quantity lines are saved first and filled later through
                        // AttemptFill; other lines are saved with the quantity directly.
                        if (ConversionsHelper.IsTrackQuantityType(SDI.ItemType))
                        {
                            SDI = SD.SaveShipDocLineItem(SDI);
                            trackQuantities.Add(SDI.Id, allocatedShipQty);
                        }
                        else
                        {
                            SD.SaveShipDocLineItem(SDI, allocatedShipQty);
                        }
                        
                    }


                    //RECREATE LIST JUST IN CASE! IMPORTANT
                    List<ShipDocLineItem> sdIs = SD.GetShipDocLineItems();

                    //NOW THAT THE ITEMS ARE SAVED NOW AUTO FILL BINS: someitems, fifo version
                    //IF NOT A TEMP SAVE
                    foreach (var kvp in trackQuantities)
                    {
                        // Looked up in the reread list by saved Id before filling.
                        ShipDocLineItem line = sdIs.Where(i => i.Id == kvp.Key).FirstOrDefault();
                        SD.AttemptFill(line, kvp.Value);
                    }


                    SaveMode = SaveModeEnum.Normal;
                    AppSession.SaveMode = SaveMode;

                    // Default Shipped status for this tran type. DB is then closed and nulled so
                    // the final Save opens its own context.
                    docStatus = sSvc.LoadDefault(SD.TranType, StatusTypeEnum.Shipped);

                    SD.StatusRef = new EntityRef() { Id = docStatus.Id, Name = docStatus.Name };
                    DBFunc.HandleCloseConnection(DB);
                    DB = null;

                    Save(SD);
                }
                catch (Exception ex)
                {
                    // The error is only logged and the loop continues; a doc already saved for
                    // this order is kept.
                    Loggers.ApplicationLogger.Error(ex);
                }
                //******** END OF SHIP DOC CREATION ******
            }
        }
    }
}
