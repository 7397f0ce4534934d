/*
 * Loads, saves and deletes transfers together with their line items, default bins and filled bins.
 * LoadAll reads the header and then its lines, adding fill bins and lot or serial data on request.
 * Delete loads the full transfer first, deletes it, and then starts background tasks that run
 * delete alerts, recalculate availability and remove ledger entries. Save updates dates and
 * ledgers when an existing transfer's date has changed, then runs the after-save procedures.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenneNix;

namespace FenneNix
{
    public class TransferService : DataServiceAttributes<Transfer>
    {
        public TransferService(SessionInfo session)
            : base(session, "tblTransfer", "TfrID", RecordTypeEnum.Transfer, false)
        {
        }

        /// <summary>
        /// Lines are matched by the transfer's DocNo after Load, and bin data is attached only when
        /// withFillBins is true.
        /// </summary>
        public Transfer LoadAll(int docNo, bool withFillBins = false)
        {
            var packingList = Load(docNo);
            LoadLines(packingList, withFillBins);
            // Closes the connection left open by Load and LoadLines.
            DBFunc.HandleCloseConnection(DB);
            return packingList;
        }

        /// <summary>
        /// Fills tfr.LineItems, replacing any lines it already held.
        /// </summary>
        private void LoadLines(Transfer tfr, bool withFillBins = false)
        {
            var lineItemService = new TransferLineItemService(AppSession);
            var itemService = new ItemService(AppSession);
            var filters = new List<FilterField>
            {
                new FilterField
                {
                    IsHidden = true,
                    PropertyName = "DocNo",
                    FieldName = "TfrItemTfrID",
                    FilterValueArray = tfr.DocNo.ToString(),
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncInt
                }
            };
            // Lines are sorted by LineNo and stored as the base LineItem type. The loops below act
            // only on those that are TransferLineItem.
            tfr.LineItems = lineItemService.List(filters).OrderBy(o => o.LineNo).Cast<LineItem>().ToList();

            foreach (var li in tfr.LineItems.OfType<TransferLineItem>())
            {
                // Each item gets one default bin at the source location and one at the destination
                // location.
                li.DefaultBinId = itemService.GetDefaultBinId(li.ItemRef.Id, tfr.FromLocationRef.Id);
                li.DefaultToBinId = itemService.GetDefaultBinId(li.ItemRef.Id, tfr.ToLocationRef.Id);
            }

            if (withFillBins)
            {
                var fillBinService = new FillBinService(AppSession);
                var fillLotOrSerialService = new FillLotOrSerialService(AppSession);
                // Fill bins and lot or serial records are fetched once for the whole transfer, and
                // each line takes its own from those lists.
                var fillBins = fillBinService.List(RecordTypeEnum.Transfer, tfr.DocNo);
                var fillLotsOrSerials = fillLotOrSerialService.List(RecordTypeEnum.Transfer, tfr.DocNo);
                foreach (var li in tfr.LineItems.OfType<TransferLineItem>())
                {
                    li.PopulateLineItemFillBin(fillBins, fillLotsOrSerials);
                }
            }
        }

        /// <summary>
        /// Runs only for a transfer with no status. It gives the transfer the first active matching
        /// status by display order, sets it on the object and saves it to the database. If no
        /// status matches, the transfer is left unchanged.
        /// </summary>
        public void UpdateStatus(Transfer transfer)
        {
            if (transfer.StatusRef == null)
            {
                var dss = new DocStatusService(AppSession);
                string sql = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId= 5 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                // The query's {0} placeholder is filled with 100.
                sql = string.Format(sql, 100);
                var openStatus = dss.List(sql).FirstOrDefault();
                if (openStatus != null)
                {
                    // Sets the backing field directly instead of going through the StatusRef
                    // property.
                    transfer._statusRef = new EntityRef() { Id = openStatus.Id, Name = openStatus.Name };
                    transfer.StatusType = openStatus.StatusType;
                    UpdateSingle(transfer.DocNo, openStatus.Id, "StatusRef");
                }
            }
        }

        /// <summary>
        /// Counts tblItemLot rows with transaction type 5 whose source id is the given document
        /// number. The using block disposes the connection when the count returns.
        /// </summary>
        public int GetFillBinCount(int docNo)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                string sql = string.Format(" SELECT COUNT(*) FROM tblItemLot WHERE ItemLotTxnTypeID = 5 and ItemLotSourceID = {0}", docNo);
                return Convert.ToInt32(DB.ExecScalar(sql));
            }

        }

        public override bool Delete(int id)
        {
            // The whole transfer, with its lines, bins and lot or serial records, is loaded before
            // the delete, because the background tasks need this data after the rows are gone.
            var tfr = this.LoadAll(id, withFillBins: true);
            try
            {
                // A read-only transfer is refused with a UIException before anything is deleted,
                // and the connection is still closed in finally.
                if (tfr.IsReadOnly)
                {
                    throw new UIException(ValidationErrors.DocIsReadOnly);
                }

                var ret = base.Delete(id);

                // Each background task gets its own copy of the session. The tasks are not
                // awaited, so Delete returns before alerts and inventory updates finish.
                var tempSession = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    var service = new AlertService(tempSession);
                    service.ProcessAlert(tfr, RecordTypeEnum.Transfer, RunAlertAfterEnum.Delete);
                });


                // A transfer with no lines needs no availability or ledger changes.
                if (tfr.LineItems.Count > 0)
                {
                    var tempSession2 = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(tempSession2, tfr.LineItems.Select(l => l.ItemRef.Id).ToArray());

                        // Ledger entries are removed only when ledger tracking is on, and only for
                        // items of a quantity-tracked type. Lot or serial lines are removed per
                        // lot or serial record, and other lines per bin.
                        if (InventoryThreadHelper.DoLedger(tempSession2))
                        {
                            var tiSvc = new InventoryLedgerService(tempSession2);
                            foreach (var li in tfr.LineItems.OfType<TransferLineItem>())
                            {
                                if (ConversionsHelper.IsTrackQuantityType(li.ItemType))
                                {
                                    foreach (var tfrBin in li.Bins)
                                    {
                                        if (li.TrackLotOrSerial)
                                        {
                                            foreach (var lorSerial in tfrBin.LotOrSerials)
                                            {
                                                tiSvc.Delete(tfr, li, lorSerial);
                                            }
                                        }
                                        else
                                        {
                                            tiSvc.Delete(tfr, li, tfrBin);
                                        }
                                    }

                                    // The destination bins are processed the same way as the
                                    // source bins, so both sides of the move are removed from the
                                    // ledger.
                                    foreach (var tfrBin in li.ToBins)
                                    {
                                        if (li.TrackLotOrSerial)
                                        {
                                            foreach (var lorSerial in tfrBin.LotOrSerials)
                                            {
                                                tiSvc.Delete(tfr, li, lorSerial);
                                            }
                                        }
                                        else
                                        {
                                            tiSvc.Delete(tfr, li, tfrBin);
                                        }
                                    }
                                }
                            }
                        }
                    });

                }

                return ret;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Casting to Transfer means any other type throws before the base conversion runs.
        /// </summary>
        internal override void ApplyDataConversion(object data)
        {
            Transfer tfr = (Transfer)data;
            base.ApplyDataConversion(tfr);
        }

        public override Transfer Save(Transfer data)
        {
            // The new-record flag is read before base.Save so the after-save steps receive the
            // pre-save state.
            bool isNew = data.IsNew;
            data = base.Save(data);
            data.AppSession = AppSession;

            // Only an existing transfer whose date changed gets its dates adjusted, its lines and
            // bins reloaded, and all its ledgers updated. A new transfer skips this.
            if (!isNew && data.DateIsDirty)
            {
                data.ChangeDateIfNecessary();
                LoadLines(data, true);
                data.UpdateAllLedgers();
            }
            // Runs for both new and existing transfers, and is told which case applies.
            data.RunAfterSaveProcs(isNew);

            return data;
        }
    }
}
