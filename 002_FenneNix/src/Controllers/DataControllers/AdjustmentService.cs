/*
 * Manages inventory adjustment documents: loading them with line items, deleting them, saving
 * them, and creating bin-to-bin move adjustments. Save and Delete borrow the base service's DB
 * context and close it in finally blocks. Delete queues alert processing on a background task and,
 * when the document has lines, also queues availability recalculation and ledger removal. MoveBins
 * opens one adjustment per location and one line per item within it. For each move it writes a
 * negative entry on the source bin and a positive one on the target bin, then sets each created
 * adjustment to the default closed status.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web;

namespace FenneNix
{
    public class AdjustmentService : DataServiceAttributes<Adjustment>
    {
        /// <summary>
        /// The base service is bound to table "tblAdj" with key column "AdjID" and record type
        /// Adjustment.
        /// </summary>
        public AdjustmentService(SessionInfo session) : base(session, "tblAdj", "AdjID", RecordTypeEnum.Adjustment, false)
        {
        }

        /// <summary>
        /// When set, Delete clears CountDocNo on the loaded document, so the count-origin check
        /// below does not block deletion.
        /// </summary>
        internal bool ByPassCountCheck { get; set; }

        /// <summary>
        /// Hides the base LoadAll. It loads the header, attaches this session, then loads line
        /// items, with fill bins when requested. The connection is closed even if loading the items
        /// throws.
        /// </summary>
        public new  Adjustment LoadAll(int docNo, bool withFillBins = false)
        {
            Adjustment adjustment = this.Load(docNo);
            adjustment.AppSession = this.AppSession;
            try
            {
                adjustment.LoadItems(withFillBins);
            }
            finally { DBFunc.HandleCloseConnection(this.DB); }
            return adjustment;
        }

        public override bool Delete(int id)
        {
            // Fill bins are loaded here because the ledger cleanup below walks each line's Bins
            // and their LotOrSerials.
            Adjustment Adj = LoadAll(id,true);
            if (this.ByPassCountCheck)
            {
                Adj.CountDocNo = 0;
            }
            try
            {
                // A nonzero CountDocNo marks an adjustment produced by a count, and such documents
                // are refused. Null and 0 both pass.
                if (Adj.CountDocNo.HasValue && Adj.CountDocNo != 0)
                {
                    throw new UIException(ValidationErrors.CannotEditAdjustmentFromCount);
                }
                bool result = base.Delete(Adj, Adj.DocNo, Adj.DocNo);

                RepairOrderLineItemLinkedDocService linkedDocService = new RepairOrderLineItemLinkedDocService(this.AppSession);
                linkedDocService.Delete(id, RecordTypeEnum.Adjustment);
                // The background task gets its own SessionInfo, filled by CopyCommonProperties,
                // rather than this service's AppSession.
                SessionInfo sessionClone2 = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
                // This task is started and not awaited, so Delete can return before alerts finish,
                // and exceptions inside it do not reach the caller.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    var so = new AlertService(sessionClone2);
                    so.ProcessAlert(Adj, this.RecordType, RunAlertAfterEnum.Delete);
                });

                // Uses the Adj object loaded before deletion, so its lines and bins are still
                // available after the rows are deleted.
                if (Adj.LineItems.Count > 0)
                {
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Availability is recalculated for the item id of every line. An item on
                        // two lines appears twice in the array.
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone, Adj.LineItems.Select(l => l.ItemRef.Id).ToArray());

                        // Ledger rows are removed only when DoLedger allows it for this session.
                        // Only AdjustmentLineItem lines with a quantity-tracked item type are
                        // touched. Lot or serial tracked lines remove one entry per lot or serial
                        // in each bin, and other lines remove one entry per bin.
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);

                            foreach (AdjustmentLineItem item in Adj.LineItems.OfType<AdjustmentLineItem>())
                            {
                                if (ConversionsHelper.IsTrackQuantityType(item.ItemType))
                                {
                                    foreach (FillBin bin in item.Bins)
                                    {
                                        if (item.TrackLotOrSerial)
                                        {
                                            foreach (FillLotOrSerial ls in bin.LotOrSerials)
                                            {
                                                inventoryLedgerService.Delete(Adj, item, ls);
                                            }
                                        }
                                        else
                                        {
                                            inventoryLedgerService.Delete(Adj, item, bin);
                                        }
                                    }
                                }
                            }
                        }
                    });
                }

                return result;
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(this.DB); }
        }

        /// <summary>
        /// Acts only when the document has no status yet. It takes the first active row in display
        /// order with TranTypeId 1 and StatusTypeId 100. It sets the backing field _statusRef and
        /// StatusType in memory, then persists just the StatusRef column.
        /// </summary>
        public void UpdateStatus(Adjustment data)
        {
            if (data.StatusRef == null)
            {
                DocStatusService dss = new DocStatusService(this.AppSession);
                string strQueryAccount = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId= 1 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                strQueryAccount = string.Format(strQueryAccount, 100);
                DocStatus ds = dss.List(strQueryAccount).FirstOrDefault();
                data._statusRef = new EntityRef { Id = ds.Id, Name = ds.Name };
                data.StatusType = ds.StatusType;
                this.UpdateSingle(data.DocNo, ds.Id, "StatusRef");
            }
        }

        public override Adjustment Save(Adjustment data)
        {
            bool isNew = data.IsNew;
            Adjustment result = null;
            // Save can run without a context opened by the caller; the finally block below closes
            // whichever context is in use.
            if (this.DB == null)
            {
                this.DB = this.AppSession.GetDBContext();
            }
            // A change of location or date discards the in-memory lines and reloads them with fill
            // bins. The ledger change methods below then work on complete bin data. The reload
            // happens for new documents too.
            if (data.LocationIsDirty || data.DateIsDirty)
            {
                data.LineItems.Clear();
                data.LoadItems(true);
            }
            try
            {
                data.AppSession = this.AppSession;
                #region Update Ledger
                if (!isNew)
                {
                    // Only existing documents adjust ledgers. When both location and date changed,
                    // the date is changed first, then the location. Only the date-only branch
                    // calls UpdateAllLedgers explicitly.
                    if (data.LocationIsDirty && data.DateIsDirty)
                    {
                        data.ChangeDateIfNecessary();
                        data.ChangeLocationIfNecessary(this.DB, true);
                    }
                    else if (data.LocationIsDirty)
                    {
                        data.ChangeLocationIfNecessary(this.DB, true);
                    }
                    else if (data.DateIsDirty)
                    {
                        data.ChangeDateIfNecessary();
                        data.UpdateAllLedgers();
                    }
                }
                #endregion
                // The instance returned by base.Save replaces data. RunAfterSaveProcs receives
                // isNew as captured before saving.
                data = base.Save(data);
                data.RunAfterSaveProcs(isNew);
                result = data;
                return result;
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(this.DB); }
        }

        public List<int> MoveBins(List<BinMoveDetail> details)
        {
            List<int> DocNos = new List<int>();
            int LocatinId = 0;
            int ItemId = 0;
            Adjustment adj = null;
            AdjustmentLineItem AdjLi = null;
            List<Adjustment> Adjs = new List<Adjustment>();

            BinService bs = new BinService(this.AppSession);
            // The join keeps only details whose FromBinRef.Id matches a bin from bs.List(); other
            // details are dropped silently. Grouping uses every field of the move, including
            // quantity. Details identical in all those fields therefore collapse into a single
            // move of that quantity, not a sum.
            var bini = bs.List();
            var groups = details.Join(bini, e => e.FromBinRef.Id, b => b.Id,
                    (e, b) => new { e, b })
                .GroupBy(a => new
                {
                    location = a.e.LocationRef.Id,
                    item = a.e.ItemRef.Id,
                    qty = a.e.Quantity,
                    loS = a.e.LotOrSerialNo,
                    Frombinref = a.e.FromBinRef.Id,
                    TobinRef = a.e.ToBinRef.Id,
                    Date = a.e.Date
                }, a => a.e, (key, g) => new
                {
                    location = key.location,
                    item = key.item,
                    qty = key.qty,
                    loS = key.loS,
                    Frombinref = key.Frombinref,
                    TobinRef = key.TobinRef,
                    Date = key.Date
                });
            // Ordering by location and then item lets the loop detect boundaries by comparing with
            // the previous group. For example, moves (L1,I5), (L1,I7) and (L2,I5) give two
            // adjustments and three lines. LocatinId starts at 0, so the first group opens an
            // adjustment for any nonzero location id.
            foreach (var i in groups.OrderBy(o => o.location).ThenBy(i => i.item))
            {
                if (LocatinId != i.location)
                {
                    // The adjustment takes Date and PostingDate from the first group seen for its
                    // location. It is saved at once to obtain a DocNo, and IsNew is then cleared
                    // so line saves treat it as existing. Save runs on a separate
                    // AdjustmentService instance, which closes its own connection.
                    adj = new Adjustment { LocationRef = new EntityRef { Id = i.location }, IsNew = true , Date = i.Date };
                    adj.PostingDate = i.Date;
                    new AdjustmentService(this.AppSession).Save(adj);
                    adj.IsNew = false;
                    LocatinId = i.location;
                    // Resetting ItemId makes the same item in the next location get a fresh line
                    // on the new adjustment.
                    ItemId = 0;
                    Adjs.Add(adj);
                    DocNos.Add(adj.DocNo);
                }
                if (ItemId != i.item)
                {

                    AdjLi = adj.AddAdjustmentLineItem(i.item);
                    AdjLi = adj.SaveAdjustmentLineItem(AdjLi);

                    ItemId = i.item;
                }
                // Lot or serial tracked lines get two lot entries that net to zero. With qty 3
                // from bin A to bin B, the entries are -3 in A and then +3 in B, both carrying the
                // move's lot number and date.
                if (AdjLi.TrackLotOrSerial)
                {
                    DocFillLotOrSerial dfi = new DocFillLotOrSerial
                    {
                        LotOrSerialRef = new EntityRef(),
                        Quantity = -i.qty,
                        LotOrSerialNo = i.loS,
                        ItemRef = new EntityRef { Id = i.item },
                        LocationRef = new EntityRef { Id = i.location },
                        BinRef = new EntityRef { Id = i.Frombinref },
                        Date = i.Date
                    };
                    AdjLi.SaveFillLotOrSerial(this.AppSession, adj, dfi);
                    dfi = new DocFillLotOrSerial
                    {
                        LotOrSerialRef = new EntityRef(),
                        Quantity = i.qty,
                        LotOrSerialNo = i.loS,
                        ItemRef = new EntityRef { Id = i.item },
                        LocationRef = new EntityRef { Id = i.location },
                        BinRef = new EntityRef { Id = i.TobinRef },
                        Date = i.Date
                    };
                    AdjLi.SaveFillLotOrSerial(this.AppSession, adj, dfi);
                }
                else
                {
                    // Other lines go through SaveBins with an anonymous object. Its member names
                    // FromBin, ToBin, qty and Date must match what SaveBins reads dynamically, or
                    // binding fails at runtime.
                    SaveBins(adj, AdjLi, new { FromBin = i.Frombinref, ToBin = i.TobinRef, i.qty, i.Date });
                }
            }
            // After all moves are written, each created adjustment gets the default closed status.
            // It is set on the object and persisted through UpdateSingle.
            DocStatusService dss = new DocStatusService(this.AppSession);
            var ds = dss.LoadDefault(RecordTypeEnum.Adjustment, StatusTypeEnum.Closed);
            foreach (Adjustment a in Adjs)
            {
                a.AppSession = this.AppSession;
                a.StatusRef = new EntityRef { Id = ds.Id };
                this.UpdateSingle(a.DocNo, ds.Id, "StatusRef");
            }
            return DocNos;
        }
        /// <summary>
        /// Writes the +qty entry on the target bin first, then the -qty entry on the source bin,
        /// both stamped with the document number and Adjustment type. It returns the Id of the
        /// second, source-bin entry.
        /// </summary>
        private int SaveBins(Adjustment _doc, AdjustmentLineItem FI, dynamic obj)
        {
            #region Update
            _doc.AppSession = this.AppSession;

            FillBin fb = null;
            try
            {
                FillBin FB1 = new FillBin
                {
                    Date = obj.Date,
                    Quantity = obj.qty
                };
                FB1.DocNo = _doc.DocNo;
                FB1.BinRef = new EntityRef { Id = obj.ToBin };
                FB1.IsDirty = false;

                FB1.TranType = RecordTypeEnum.Adjustment;
                fb = FB1;
                FI.SaveFillBin(this.AppSession, _doc, fb);

                FillBin FB = new FillBin
                {
                    Date = obj.Date,
                    Quantity = -obj.qty
                };
                FB.DocNo = _doc.DocNo;
                FB.BinRef = new EntityRef { Id = obj.FromBin };
                FB.IsDirty = false;

                FB.TranType = RecordTypeEnum.Adjustment;
                fb = FB;
                FI.SaveFillBin(this.AppSession, _doc, fb);

            }
            catch
            {
                throw;
            }
            #endregion
            #region Return
            return fb.Id;
            #endregion
        }

        /// <summary>
        /// The cast throws for anything other than an Adjustment; conversion itself is left to the
        /// base class.
        /// </summary>
        internal override void ApplyDataConversion(object data)
        {
            var op = (Adjustment)data;
            base.ApplyDataConversion(op);
        }
    }

    /// <summary>
    /// One requested move of a quantity of an item between two bins at a location, used as input to
    /// MoveBins.
    /// </summary>
    public class BinMoveDetail
    {
        public int Id { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime Date { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef FromBinRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ToBinRef { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual string LotOrSerialNo { get; set; }

        /// <summary>
        /// Quantity must lie between 0.01 and int.MaxValue. MoveBins negates it for the source
        /// side.
        /// </summary>
        [Range(0.01, int.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Quantity { get; set; }

    }
}
