/*
 * Manages receiver documents stored in the shared bill table, limited by a hidden default filter
 * to one transaction type. Saving or deleting a receiver also reruns a stored procedure over the
 * purchase orders linked through its bill lines and refreshes each of those orders' status.
 * Inventory availability, ledger entries and alerts are handed to background tasks that run on a
 * copied session. Receivers can also be built from purchase orders: the header is copied from the
 * first order and saved once, then one line is added per matched unfilled promise date. Most
 * methods share the DB field and close its connection in finally blocks.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class ReceiverService : DataServiceAttributes<Receiver>
    {
        /// <summary>
        /// The base constructor binds the service to tblBill keyed by BillID; the hidden filter
        /// added below keeps list queries to rows whose TranType equals 2, so rows of other
        /// transaction types in the same table are excluded.
        /// </summary>
        public ReceiverService(SessionInfo session)
            : base(session, "tblBill", "BillID", RecordTypeEnum.Receiver, false)
        {
            // The base may leave DefaultFilters null, and calling Add on null would throw, so a
            // list is created first.
            if (DefaultFilters == null) DefaultFilters = new List<FilterField>();
            DefaultFilters.Add(new FilterField { IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName = "TranType", FilterValueArray = 2.ToString(), FieldType = DataTypeEnum.ncInt });
        }

        /// <summary>
        /// Everything later steps need is read before anything is deleted: the full receiver with
        /// bins, its linked purchase orders and its line items, so they reflect the receiver as it
        /// existed.
        /// </summary>
        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();

            var RD = LoadAll(id, true);
            var POService = new PurchaseOrderService(AppSession);
            // The PO service shares this context, so its status updates run on the same connection
            // as the delete.
            POService.DB = DB;
            var pos = GetPOs(id);
            var items = RD.GetReceiverLineItems();

            try
            {
                Delete(RD, id, id);
                if (pos != null && pos.Count > 0)
                {
                    // For example, linked orders 101 and 105 become "101,105", which FixString
                    // prepares as one argument to the stored procedure.
                    var idsAsString = string.Join(",", pos.Select(a => a.DocNo));
                    DB.ExecNonQuery(string.Format("exec sp_UpdatePOShipped {0}, {1}", DBFunc.FixString(idsAsString), 6));
                    foreach (var po in pos)
                        POService.UpdateStatus(po, true);
                }

                // Each background task gets its own SessionInfo filled from AppSession instead of
                // the service's session, whose connection the finally block closes.
                var tranClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    var alertService = new AlertService(tranClone);
                    // The alert runs with the receiver loaded before deletion; it is
                    // fire-and-forget, so a failure inside it does not reach this method's caller.
                    alertService.ProcessAlert<Receiver>(RD, RecordTypeEnum.Receiver, RunAlertAfterEnum.Delete);
                });

                // With no line items there is nothing to recalculate or unwind, so no inventory
                // task starts.
                if (items.Count > 0)
                {
                    var invClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Availability is recalculated for the item id of every line, and ledger
                        // removal follows only when DoLedger allows it for the copied session.
                        InventoryThreadHelper.RecalcAvailWithParam(invClone, items.Select(l => l.ItemRef.Id).ToArray());
                        if (InventoryThreadHelper.DoLedger(invClone))
                        {
                            var invRe = new InventoryLedgerService(invClone);
                            foreach (var item in items)
                            {
                                // Only quantity-tracked item types have ledger rows; lot- or
                                // serial-tracked lines are removed per lot or serial inside each
                                // bin, other lines once per bin.
                                if (ConversionsHelper.IsTrackQuantityType(item.ItemType))
                                {
                                    foreach (var bin in item.Bins)
                                    {
                                        if (item.TrackLotOrSerial)
                                        {
                                            foreach (var lotOrSerial in bin.LotOrSerials)
                                            {
                                                invRe.Delete(RD, item, lotOrSerial);
                                            }
                                        }
                                        else
                                            invRe.Delete(RD, item, bin);
                                    }
                                }
                            }
                        }
                    });
                }

                return true;
            }
            catch
            {
                // The rethrow keeps the original stack trace, and the finally block still closes
                // the connection.
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Marks the loaded header as existing and attaches the session before LoadItems runs; the
        /// connection is closed even when loading items throws.
        /// </summary>
        public Receiver LoadAll(int docNo, bool withFillBins = false)
        {
            var model = Load(docNo);
            model.IsNew = false;
            model.AppSession = AppSession;
            try
            {
                model.LoadItems(withFillBins);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return model;
        }

        /// <summary>
        /// Does the same line-loading for a receiver the caller already has, without reloading its
        /// header.
        /// </summary>
        public void LoadLineItems(ReceiverBase receiver, bool withFillBins = false)
        {
            receiver.IsNew = false;
            receiver.AppSession = AppSession;
            try
            {
                receiver.LoadItems(withFillBins);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override Receiver Save(Receiver data)
        {
            // When a caller has already set DB, the save joins that context and the after-save
            // procedures are skipped further down.
            bool externalDb = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                externalDb = true;

            bool isNew = data.IsNew;
            var pos = GetPOs(data.DocNo);
            var posvc = new PurchaseOrderService(AppSession);
            posvc.DB = DB;
            data.AppSession = AppSession;
            // The charges flag is captured now because it is cleared at the end of the save, while
            // the ledger reload still needs its original value.
            bool chargesAreDirty = data._ChargesChanged;

            // A changed location discards the current lines and reloads them with bins before
            // anything is saved.
            if (data.LocationIsDirty)
            {
                data.LineItems.Clear();
                data.LoadItems(true);
            }

            try
            {
                bool updateExchangeRate = false;
                if (!isNew)
                {
                    // Ledger re-recording is requested when the rate, the charges or the date
                    // changed; the date is applied before the exchange-rate step runs, and a
                    // location change cancels the request.
                    updateExchangeRate = data.ExchangeRateIsDirty || data._ChargesChanged || data.DateIsDirty;
                    if (data.DateIsDirty)
                        data.ChangeDateIfNecessary();
                    data.UpdateExhcnageRateIfNecessary(DB);
                    if (updateExchangeRate && data.LocationIsDirty)
                        updateExchangeRate = false;

                    data.ChangeLocationIfNecessary(DB);
                }

                // The same RunSaveSubFunc check gates both recalculating totals and the
                // purchase-order update after the base save.
                if (RunSaveSubFunc(""))
                    data.Calculate();

                ConversionsHelper.PrepareDocForSave(data);

                data = base.Save(data);

                if (pos != null && pos.Count > 0 && RunSaveSubFunc(""))
                {
                    var idsAsString = string.Join(",", pos.Select(a => a.DocNo));
                    DB.ExecNonQuery(string.Format("exec sp_UpdatePOShipped {0}, {1}", DBFunc.FixString(idsAsString), 6));
                    foreach (var po in pos)
                        posvc.UpdateStatus(po, true);
                }

                // After-save procedures run only on a context this method opened itself, and isNew
                // tells them whether the document was just created.
                if (!externalDb)
                    data.RunAfterSaveProcs(isNew);

                // The receiver is reloaded with bins after the save, and its charges flag is
                // restored, so the background ledger task records the saved state.
                if (updateExchangeRate)
                {
                    var RD = LoadAll(data.DocNo, true);
                    RD.SetChargesHaveChanged(chargesAreDirty);

                    var invClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (InventoryThreadHelper.DoLedger(invClone))
                        {
                            var invRe = new InventoryLedgerService(invClone);
                            invRe.RecordAll(RD);
                        }
                    });
                }

                // Once persisted, the charges are no longer pending, so the flag is cleared.
                data.SetChargesHaveChanged(false);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                // The caller's object is put back into display form whether or not the save
                // succeeded, undoing PrepareDocForSave.
                ConversionsHelper.PrepareDocForDisplay(data);
            }

            return data;
        }

        /// <summary>
        /// Acts only when the receiver has no status. It picks the first active status by display
        /// order, with type 100 for a receiver that has no lines or is not received and 550 for one
        /// that is; for example, three lines and IsReceived true select 550. The choice is stored
        /// on the object and written with UpdateSingle.
        /// </summary>
        public void UpdateStatus(Receiver data)
        {
            if (data.StatusRef == null)
            {
                var dsService = new DocStatusService(AppSession);

                var sql = @"SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId= 2 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                if (data.LineItems.Count == 0)
                    sql = string.Format(sql, 100);
                else if (data.IsReceived)
                    sql = string.Format(sql, 550);
                else
                    sql = string.Format(sql, 100);

                var newStatus = dsService.List(sql).FirstOrDefault();

                data._statusRef = new EntityRef { Id = newStatus.Id, Name = newStatus.Name };
                data.StatusType = newStatus.StatusType;

                UpdateSingle(data.DocNo, newStatus.Id, "StatusRef");
            }
        }

        /// <summary>
        /// Finds the purchase orders behind a receiver's lines. GROUP BY returns each BItemPOID
        /// once, so three lines from order 12 and one from order 15 cause two loads, and DB is
        /// created here if no caller has set it.
        /// </summary>
        private List<PurchaseOrder> GetPOs(int docNo)
        {
            var pos = new List<PurchaseOrder>();

            if (DB == null)
                DB = AppSession.GetDBContext();
            var poService = new PurchaseOrderService(AppSession);
            poService.DB = DB;

            try
            {
                DB.OpenConnection();
                var dt = DB.GetDataSet(string.Format("SELECT [BItemPOID] FROM [tblBillItem] where BItemBillID = {0} and BItemBillTranID = {1} and BItemPOTranID = {2}\tGROUP BY [BItemPOID]", docNo, 2, 6)).Tables[0];
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    pos.Add(poService.Load(Convert.ToInt32(row[0])));
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return pos;
        }

        /// <summary>
        /// Groups the requested entries by DocNo so each purchase order is loaded once, copies the
        /// vendor, location, terms, address, currency, class and custom fields from the first order
        /// only, and gathers candidate lines from every order.
        /// </summary>
        public Receiver ReceiveFromPOs(List<OrderToFill> poReceiveList)
        {
            var RD = new Receiver();
            var docNoHelper = new DocNoHelper(AppSession);
            RD.DocNo = docNoHelper.GetDocNo(true, 0, RD.TranType);
            var dates = new DateIntervalInfo(AppSession);
            dates.InitializeDates(RD);
            var dsService = new DocStatusService(AppSession);
            var defStatus = dsService.LoadDefault(RD.TranType);
            RD.StatusRef = new EntityRef { Id = defStatus.Id, Name = defStatus.Name };
            RD.StatusType = defStatus.StatusType;
            RD.AppSession = AppSession;

            var poService = new PurchaseOrderService(AppSession);
            var icfService = new CustomFieldDataService(AppSession);

            PurchaseOrder PO = null;
            List<dynamic> itemsList = new List<dynamic>();

            var docNos = (from p in poReceiveList
                          group p by p.DocNo into g
                          select g.Key);

            var first = true;
            var dropShips = new List<PurchaseOrder>();
            foreach (var docNo in docNos)
            {
                PO = poService.LoadAll(docNo);
                if (PO.IsDropShip)
                    dropShips.Add(PO);
                if (first)
                {
                    RD.VendorRef = PO.VendorRef;
                    RD.LocationRef = PO.LocationRef;
                    RD.TermRef = PO.TermRef;
                    RD.BillAddressRef = PO.BillAddressRef;
                    RD.CurrencyRef = PO.CurrencyRef;
                    RD.ClassRef = PO.ClassRef;

                    if (RD.CurrencyRef != null)
                    {
                        var currService = new CurrencyService(AppSession);
                        var currency = currService.Load(RD.CurrencyRef.Id);
                        RD.ExchangeRate = currency.ExchangeRate;
                    }

                    RD.CustomFields = icfService.ObjectCopyCustomFields(PO.CustomFields, RD.CustomFields, PO.CustomFieldTable, RD.CustomFieldTable, false);
                    first = false;
                }

                // Pairs each plain PO line with its dates and joins on DocNo and PromiseDate, so
                // only requested dates are kept, then drops cleared lines and dates with nothing
                // unfilled.
                itemsList.AddRange(PO.LineItems.OfType<PurchaseOrderLineItem>().SelectMany(i => i.Dates, (i, d) => new { i, d })
                    .Join(poReceiveList, a => new { a.i.DocNo, d = a.d.PromiseDate }, ls => new { ls.DocNo, d = ls.PromiseDate }, (a, ls) => new { a, ls })
                    .Where(a1 => !a1.a.i.IsCleared && a1.a.d.QuantityUnfilled > 0).Select(a => new { i = a.a.i, d = a.a.d }));

                // Style lines are flattened through their selections first, and each selection is
                // then matched exactly like a plain line.
                itemsList.AddRange(PO.LineItems.OfType<StylePurchaseOrderLineItem>()
                    .SelectMany(s => s.Selections, (s, i) => new { s, i })
                    .SelectMany(a => a.i.Dates, (a, d) => new { a, d })
                    .Join(poReceiveList, a => new { a.a.i.DocNo, d = a.d.PromiseDate }, ls => new { ls.DocNo, d = ls.PromiseDate }, (a, ls) => new { a, ls })
                    .Where(a1 => !a1.a.a.i.IsCleared && a1.a.d.QuantityUnfilled > 0).Select(a => new { i = a.a.a.i, d = a.a.d }));
            }

            // Check that there are elements in list
            if (itemsList.Count == 0)
                throw new UIException(ValidationErrors.NoItemsToFill);

            // Save once to set the docno
            RD.IsNew = true;
            // The header must exist before its lines are saved, so it is saved as new, then marked
            // as existing for the line saves.
            RD = this.Save(RD);
            RD.IsNew = false;
            foreach (var l in itemsList.OrderBy(o => o.i.DocNo).ThenBy(o => o.i.LineNo).ThenBy(z => z.d.PromiseDate))
            {
                var POI = (PurchaseOrderLineItem)l.i;
                var POID = (PurchaseOrderLineItemDate)l.d;

                // Every line uses the location taken from the first purchase order.
                var RDLine = PopulateRDLineFromPOLine(RD.LocationRef.Id, POI, POID);

                if (l.i is StylePurchaseOrderSelection)
                {
                    var POSP = (StylePurchaseOrderSelection)l.i;
                    RDLine.StyleMatrixRef = new EntityRef { Id = POSP.StyleMatrixId };
                    RDLine.StyleSku = POSP.ItemRef.Name;
                }

                RD.AddReceiverLineItem(RDLine);

                // Each line is saved to receive the full quantity still unfilled on its promise
                // date.
                RD.SaveReceiverLineItem(RDLine, POID.QuantityUnfilled);
            }

            if (dropShips.Count > 0)
            {
                var compService = new CompanyPrefService(AppSession);
                // Drop-ship orders get a shipping document only when this company preference is
                // set; it defaults to false, and the document is created in the background.
                dynamic ddsPref = compService.GetPrefValue("CreateShipDocForDropShipPO", typeof(bool), false);
                if (ddsPref)
                {
                    var tranClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        var ship = new ShipDocService(tranClone);
                        ship.CreateShipDocForDropShipPO(dropShips, RD.DocNo);
                    });
                }
            }

            return RD;
        }

        /// <summary>
        /// Builds the same header as ReceiveFromPOs from a single order, with a fresh number, dates
        /// and default status, but leaves it unsaved, marked new and without lines.
        /// </summary>
        public Receiver PopulateReceiverFromPO(PurchaseOrder PO)
        {
            var icfService = new CustomFieldDataService(AppSession);

            var RD = new Receiver();
            var docNoHelper = new DocNoHelper(AppSession);
            RD.DocNo = docNoHelper.GetDocNo(true, 0, RD.TranType);
            var dates = new DateIntervalInfo(AppSession);
            dates.InitializeDates(RD);
            var dsService = new DocStatusService(AppSession);
            var defStatus = dsService.LoadDefault(RD.TranType);
            RD.StatusRef = new EntityRef { Id = defStatus.Id, Name = defStatus.Name };
            RD.StatusType = defStatus.StatusType;
            RD.VendorRef = PO.VendorRef;
            RD.LocationRef = PO.LocationRef;
            RD.TermRef = PO.TermRef;
            RD.BillAddressRef = PO.BillAddressRef;
            RD.CurrencyRef = PO.CurrencyRef;
            RD.ClassRef = PO.ClassRef;

            if (RD.CurrencyRef != null)
            {
                var currService = new CurrencyService(AppSession);
                var currency = currService.Load(RD.CurrencyRef.Id);
                RD.ExchangeRate = currency.ExchangeRate;
            }
            RD.CustomFields = icfService.ObjectCopyCustomFields(PO.CustomFields, RD.CustomFields, PO.CustomFieldTable, RD.CustomFieldTable, false);
            RD.IsNew = true;

            return RD;
        }

        public ReceiverLineItem PopulateRDLineFromPOLine(int locid, PurchaseOrderLineItem POI, PurchaseOrderLineItemDate POID)
        {
            var RDLine = new ReceiverLineItem();

            // The item is loaded at the receiving location, so type, lot or serial tracking,
            // default bin and class come from the item record, while cost, description and unit of
            // measure come from the PO line.
            var item = new ItemForPurchase(AppSession, 0, 1, locid, 1);
            item.Load(POI.ItemRef.Id);
            RDLine.Cost = POI.Cost;
            RDLine.ItemRef = POI.ItemRef;
            RDLine.Description = POI.Description;
            RDLine.UomRef = POI.UomRef;
            RDLine.UomConversionRate = POI.UomConversionRate;
            RDLine.VendorPartNo = POI.VendorPartNo;
            RDLine.ItemType = item.Type;
            RDLine.TrackLotOrSerial = item.TrackLotOrSerial;
            RDLine.DefaultBinId = item.DefaultBinId;
            RDLine.LineInstructions = POI.LineInstructions;
            RDLine.ClassRef = item.ClassRef;

            var customFieldsService = new CustomFieldDataService(AppSession);
            // Custom fields are set up empty for the receiver line first, and the PO line's values
            // are then copied into them.
            RDLine.CustomFields = customFieldsService.SetupCustomFields(RDLine.CustomFieldTable, null, true);
            customFieldsService.ObjectCopyCustomFields(POI.CustomFields, RDLine.CustomFields, POI.CustomFieldTable, RDLine.CustomFieldTable, true);
            // LinkedInfo ties the new line back to the exact purchase order line and promise date
            // it receives against.
            RDLine.LinkedInfo = new LinkedLineItemInfo
            {
                DocNo = POI.DocNo,
                TranType = POI.TranType,
                LineNo = POI.LineNo,
                PromiseDate = POID.PromiseDate
            };

            return RDLine;
        }
    }
}
