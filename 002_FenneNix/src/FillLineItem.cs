/*
 * Keeps the quantity of an inventory document line together with the bins and lot or serial rows
 * it is filled from. AttemptToFill decides from the fill direction and company preferences whether
 * to draw from current inventory, add bins directly, or ask for manual entry. The save and delete
 * methods write or remove one bin or lot row, recompute the line's quantity from the remaining
 * rows, and run recalculation and after-save procedures. They then start an unawaited background
 * task that recalculates availability and writes ledger entries on a copied session. In every save
 * path, a row that moved to another bin or lot is deleted and inserted again as new.
 */
#pragma warning disable CS1591

using System;
using System.Threading.Tasks;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
namespace FenneNix
{
public partial class FillLineItem : LineItem
{
    /// <summary>
    /// Backing value for Quantity. Each read while Bins holds entries overwrites it with the bin
    /// total, so it keeps the last total after Bins is cleared.
    /// </summary>
    private decimal _quantity;

    public FillLineItem()
    {
        // An empty list makes Quantity return the value last set until bins are added.
        Bins = new List<FillBin>();
    }

    [NCExcludeFromSave, NCReadOnly, NCExcludeFromLoad]
    public virtual int DocNo { get; set; }

    [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly]
    public virtual RecordTypeEnum TranType { get; set; }

    [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
    public virtual EntityRef UomRef { get; set; }

    [NCExcludeFromSave, NCExcludeFromLoad]
    public virtual string CustomFieldTable { get { return ""; } }

    /// <summary>
    /// Set to null after each save in this class, so anything reading it must allow null as well as
    /// empty.
    /// </summary>
    [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
    public List<FillBin> Bins { get; set; }

    [NCJoinFieldExtension(FieldName = "HasLotSer", PropertyName = "ItemRef"), NCExcludeFromSave, NCReadOnly]
    public virtual bool TrackLotOrSerial { get; set; }

    [NCJoinFieldExtension(FieldName = "NCItemTypeID", PropertyName = "ItemRef"), NCExcludeFromSave, NCReadOnly]
    public virtual ItemTypeEnum ItemType { get; set; }

    [NCJoinFieldExtension(FieldName = "Weight", PropertyName = "ItemRef"), NCExcludeFromSave, NCReadOnly]
    public decimal Weight { get; set; }

    [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromImport, NCReadOnly, Display(ResourceType = typeof(PropertyNames))]
    public decimal WeightExt
    {
        get
        {
            // Weight is per unit, so it is multiplied by the quantity passed through GetSaveQty.
            // In this class the conversion rate is always 1 unless a subclass overrides it.
            return ConversionsHelper.GetSaveQty(UomConversionRate, Quantity) * Weight;
        }
    }

    [NCJoinFieldExtension(FieldName = "Volume", PropertyName = "ItemRef"), NCExcludeFromSave, NCReadOnly]
    public decimal? Volume { get; set; }

    [NCJoinFieldExtension(FieldName = "MftgPartNumber", PropertyName = "ItemRef"), NCExcludeFromSave, Display(ResourceType = typeof(PropertyNames)), NCReadOnly]
    public virtual string ManufacturerPartNo { get; set; }

    [NCJoinFieldExtension(FieldName = "PurchaseCost", PropertyName = "ItemRef"), NCExcludeFromSave, NCReadOnly, Display(ResourceType = typeof(PropertyNames))]
    public virtual decimal StdCost { get; set; }

    [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
    public int DefaultBinId { get; set; }
    [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
    internal bool SuppressValidation { get; set; }

    [NCExcludeFromSave, NCExcludeFromLayout, NCJoinedJoinField(TableName = "ItemInventory", PrimaryKey = "NCItemInventoryID", ForeignKey = "Proxy", PrimaryName = "FullName", ExternalIdCol = "ListID", SourceProperty = "ItemRef", Type = JoinTypeEnum.Left)]
    public EntityRef ProxyRef { get; set; }

    [Display(ResourceType = typeof(PropertyNames))]
    public override decimal Quantity
    {
        get
        {
            // The null and count checks let a line with no bins report the quantity that was set
            // directly. For example, bins of 3 and 2 give 5. If Bins is then set to null, the
            // value stays 5 until the setter changes it.
            if (Bins != null && Bins.Count > 0)
            {
                _quantity = Bins.Select(q => q.Quantity).Sum();
            }
            return _quantity;
        }

        set
        {
            // While Bins has entries, the next read replaces this value with the bin sum, so the
            // setter only shows through on a line with no bins.
            _quantity = value;
        }
    }

    [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly, Display(ResourceType = typeof(PropertyNames))]
    public virtual decimal UomConversionRate { get { return 1; } set { } }

    [Display(ResourceType = typeof(PropertyNames)), NCReadOnly, UIHint("Amount")]
    public virtual decimal ValueAmount { get; set; }

    [NCExcludeFromSave, NCExcludeFromLayout, JsonIgnore, NCJoinedJoinField(TableName = "Account", PrimaryKey = "NCAccountID", ForeignKey = "AssetAccountRef", PrimaryName = "FullName", ExternalIdCol = "ListID", SourceProperty = "ItemRef", Type = JoinTypeEnum.Left)]
    public virtual EntityRef AssetAccountRef { get; set; }

    [NCExcludeFromSave, NCExcludeFromLayout, JsonIgnore, NCJoinedJoinField(TableName = "Account", PrimaryKey = "NCAccountID", ForeignKey = "COGSAccountRef", PrimaryName = "FullName", ExternalIdCol = "ListID", SourceProperty = "ItemRef", Type = JoinTypeEnum.Left)]
    public virtual EntityRef COGSAccountRef { get; set; }

    [NCExcludeFromSave, NCExcludeFromLayout, JsonIgnore, NCJoinedJoinField(TableName = "Account", PrimaryKey = "NCAccountID", ForeignKey = "ExpenseAccountRef", PrimaryName = "FullName", ExternalIdCol = "ListID", SourceProperty = "ItemRef", Type = JoinTypeEnum.Left)]
    public virtual EntityRef ExpenseAccountRef { get; set; }

    [NCExcludeFromSave, NCExcludeFromRole, NCReadOnly, UIHint("Image"), NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "ImageFile"), Display(ResourceType = typeof(PropertyNames))]
    public virtual string ImageFile { get; set; }

    public ErrorCodeEnum AttemptToFill(SessionInfo session, IDoc doc, int locationId, decimal qty, bool isComponentOrTransferFrom = false, bool byPassAutoFillPref = false, IEnumerable<Inventory> inventoryUsed = null)
    {
        // A zero request returns None before any lookup, so DefaultBinId and TrackLotOrSerial stay
        // unchanged.
        if (qty == 0)
        {
            return ErrorCodeEnum.None;
        }

        // The default bin is looked up only while none is set and the item type tracks quantity.
        // Later calls reuse it. Only the bypass path also refreshes TrackLotOrSerial from the
        // item.
        if (this.DefaultBinId == 0 && ConversionsHelper.IsTrackQuantityType(this.ItemType))
        {
            ItemHasQuantityService ihqs = new ItemHasQuantityService(session);
            this.DefaultBinId = ihqs.GetDefaultBinId(this.ItemRef.Id, locationId);
            if (byPassAutoFillPref)
            {
                this.TrackLotOrSerial = ihqs.IsTrackLotOrSerial(this.ItemRef.Id);
            }
        }

        ErrorCodeEnum retVal = ErrorCodeEnum.None;
        CompanyPrefService cps = new CompanyPrefService(session);
        bool autoFill = true;

        // A factor of -1 selects the branch that draws from existing inventory. Any other value
        // selects the branch that puts quantity into bins. A negative adjustment is forced to -1
        // whatever the helper returned.
        decimal fillBinFactor = ConversionsHelper.GetFillBinFactor(doc.TranType, isComponentOrTransferFrom);
        if (doc.TranType == RecordTypeEnum.Adjustment && qty < 0)
        {
            fillBinFactor = -1;
        }
        if (fillBinFactor == -1)
        {
            // Only shipping documents consult this preference (default true). The bypass flag
            // skips it so the caller can force auto-fill.
            if (doc.TranType == RecordTypeEnum.ShipDoc && !byPassAutoFillPref)
            {
                autoFill = cps.GetPrefValue("AutoFillBOShip", typeof(bool), true); 
            }
            if (!autoFill)
            {
                retVal = ErrorCodeEnum.ManualEntryRequired;
            }
            else
            {
                InventoryService invSvc = new InventoryService(session);
                // The cutoff is midnight at the start of the day after the document date, so stock
                // from any time on the document's own day is included.
                List<Inventory> inv = this.GetInventory(session, null, doc.TranType, this.ItemRef.Id, locationId, null, "", doc.Date.Date.AddDays(1).Date);
                // Each used entry is added back to Available on the first row with the same bin.
                // When that row tracks lots or serials, the lot number must also match. Entries
                // with no matching row are ignored.
                if (inventoryUsed != null)
                {
                    foreach (var used in inventoryUsed)
                    {
                        var x = inv
                            .Where(i => i.BinRef.Id == used.BinRef.Id && (!i.TrackLotOrSerial || i.LotOrSerialNo == used.LotOrSerialNo))
                            .FirstOrDefault();
                        if (x != null)
                        {
                            x.Available += used.Available;
                        }
                    }
                }
                bool negInv = cps.GetPrefValue("AllowNegInv", typeof(bool), false);
                // Reached only when no row has a positive quantity by GetInventoryQuantity. If
                // negative stock is not allowed, the result is ZeroInventory. A lot-tracked item
                // needs manual entry. Otherwise bins are added for the whole quantity and a
                // negative-inventory warning is returned. A null list skips this test and goes to
                // Allocate.
                if (inv != null && inv.Where(a => this.GetInventoryQuantity(doc, a, session) > 0).Count() == 0)
                {
                    if (!negInv)
                    {
                        retVal = ErrorCodeEnum.ZeroInventory;
                    }
                    else if (this.TrackLotOrSerial)
                    {
                        retVal = ErrorCodeEnum.ManualEntryRequired;
                    }
                    else
                    {
                        retVal = ErrorCodeEnum.WarningNegativeInventory;
                        AddBinsToLineItem(qty, isComponentOrTransferFrom, doc.TranType == RecordTypeEnum.Adjustment);
                    }
                }
                else if (this.Allocate(doc, qty, inv, session) != qty)
                {
                    retVal = ErrorCodeEnum.InsufficientInventory;
                }
            }
        }
        else
        {
            // Lot or serial items always need manual entry in this direction. Quantity-tracked
            // items get bins added automatically unless the POAutoFillOnReceive preference
            // (default true) is off. Other item types return None without bins.
            if (this.TrackLotOrSerial)
            {
                retVal = ErrorCodeEnum.ManualEntryRequired;
            }
            else if (ConversionsHelper.IsTrackQuantityType(this.ItemType))
            {
                if (cps.GetPrefValue("POAutoFillOnReceive", typeof(bool), true))
                {
                    AddBinsToLineItem(qty, isComponentOrTransferFrom, false);
                }
                else
                {
                    retVal = ErrorCodeEnum.ManualEntryRequired;
                }
            }
        }
        return retVal;
    }

    [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout, JsonIgnore]
    public bool IsSource
    {
        get
        {
            // Uses the line's own TranType rather than a document's, with GetIsComponent deciding
            // the component flag. An adjustment line with negative quantity is forced to -1 as in
            // AttemptToFill. A factor of zero or less gives false.
            decimal FillBinFactor = ConversionsHelper.GetFillBinFactor(TranType, this.GetIsComponent(TranType, false));
            if (this is AdjustmentLineItem)
            {
                if (this.Quantity < 0)
                {
                    FillBinFactor = -1;
                }
            }
            return FillBinFactor > 0M;
        }
    }

    [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout, JsonIgnore]
    public bool IsLoaded { get; set; }

    public void PrepareBinLotForEdit(RecordTypeEnum tranType, FillBinBase fb, int subLayoutType)
    {
        // The quantity is rewritten for editing by FixFillBinQuantity. The last argument tells it
        // whether the sublayout is the From side.
        fb.Quantity = ConversionsHelper.FixFillBinQuantity(fb, tranType, subLayoutType == (int)LayoutSubTypeEnum.From);
    }

    public FillBin SaveFillBin(SessionInfo session, IDoc doc, FillBin fb, string[] excludedProperties = null)
    {
        // The connection opened here is handed to every service and to the nested DeleteFillBin
        // call, and is released in the finally block even when a step throws.
        DBConn db = session.GetDBContext();
        var recordType = GetRecordType(doc);
        FillBinService fbSvc = new FillBinService(session);
        fbSvc.ExcludeProperties = excludedProperties;
        fbSvc.DB = db;
        fbSvc.PopulateStructure(doc, this, fb);
        FillBin deletedBin = null;
        try
        {
            // The row must be unique by item, document type and number, the three refs and bin,
            // excluding its own Id. A duplicate throws before anything is written.
            if (!fbSvc.IsUniqueFillBin(this.ItemRef.Id, doc.TranType, doc.DocNo, fb.Ref1, fb.Ref2, fb.Ref3, fb.BinRef.Id, fb.Id))
            {
                throw new Exception(ValidationErrors.DuplicateItem);
            }
            VerififyQuantityIfNecessary(doc, db, session, fb, recordType);
            // When an existing row is moved to another bin, the old row is deleted and the new one
            // is inserted with Id 0. Because db is passed in, DeleteFillBin skips recalculation,
            // after-save procedures and its own background task, and this method runs them
            // afterwards. The deleted row is kept for the ledger.
            if(fb.Id != 0)
            {
                FillBin currentBin = fbSvc.Load(fb.Id);
                if(currentBin.BinRef.Id != fb.BinRef.Id)
                {
                    DeleteFillBin(session, doc, currentBin.Id, db);
                    deletedBin = currentBin;
                    fb.Id = 0;
                }
            }
            fb = SaveFillBin(session, db, doc, fb, excludedProperties, false, true);
            UpdateDependencyIfNecessary(doc, db, session, recordType);
            // The in-memory list no longer matches the saved rows, so it is dropped. The next
            // Quantity read then falls back to the cached value.
            this.Bins = null;
            CalculateAndSaveIfNecessary(session, db, doc);
            RunAfterSaveProcs(session, doc);

            // The background work gets its own copy of the session's common properties instead of
            // the caller's object. The task is not awaited, so the method returns before
            // availability and ledger updates finish, and exceptions inside it never reach the
            // caller.
            var sessionClone = ReflectionHelper.CopyCommonProperties(session, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                InventoryThreadHelper.RecalcAvailWithParam(this.ItemRef.Id, sessionClone);
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    InventoryLedgerService ledgerSvc = new InventoryLedgerService(sessionClone);
                    // The ledger removes the moved-from bin before recording the saved one.
                    if (deletedBin != null)
                    {
                        ledgerSvc.Delete(doc, this, deletedBin);
                    }
                    ledgerSvc.Record(doc, this, fb);
                }
            });
        }
        catch (Exception ex)
        {
            throw;
        }
        finally
        {
            DBFunc.HandleCloseConnection(db);
        }
        return fb;
    }

    public void DeleteFillBin(SessionInfo session, IDoc doc, int fbId, DBConn db = null)
    {
        // A read-only document throws before any connection is opened or row changed.
        if (doc.IsReadOnly)
        {
            throw new Exception(ValidationErrors.DocIsReadOnly);
        }
        var recordType = GetRecordType(doc);
        // The caller owns the connection when it passes one in. In that case only the database
        // update and SetInternalQuantity run here, and the caller does recalculation, after-save
        // procedures and background work.
        bool closeCon = db == null;
        if (closeCon)
        {
            db = session.GetDBContext();
        }
        FillBinService fbSvc = new FillBinService(session);
        dynamic svc = DataServiceHelper.GetService(recordType, session);
        fbSvc.DB = db;
        svc.DB = db;
        // The row is loaded before the delete so its item, document and ref keys are still
        // available for the rollup and the ledger afterwards.
        FillBin fb = fbSvc.Load(fbId);
        try
        {
            db.ExecNonQuery(string.Format("DELETE FROM tblItemLot WHERE ItemLotID={0}", fbId));
            decimal qty = fbSvc.GetFillLineItemRollup(fb.ItemRef.Id, fb.TranType, fb.DocNo, fb.Ref1, fb.Ref2, fb.Ref3);
            // The remaining bins' signed total is stored as its absolute value times the line
            // factor, so the stored sign comes only from the factor. For example, a rollup of -4
            // is stored as 4 times the factor. The component flag here is derived from the record
            // type.
            decimal saveQty = Math.Abs(qty) * ConversionsHelper.GetFillItemLineFactor(doc.TranType, recordType == RecordTypeEnum.WorkOrderComponent);
            svc.UpdateSingle(this.Id, saveQty, "Quantity");
            // The in-memory quantity is the same rollup converted for display and signed by the
            // bin factor for the removed row's direction.
            this.SetInternalQuantity(ConversionsHelper.GetDisplayQty(this.UomConversionRate, qty) * ConversionsHelper.GetFillBinFactor(doc.TranType, this.GetIsComponent(doc.TranType, fb.IsFrom)), true);
            if (closeCon)
            {
                CalculateAndSaveIfNecessary(session, db, doc);
            }
            if (closeCon)
            {
                RunAfterSaveProcs(session, doc);
            }
            if (closeCon)
            {
                var sessionClone = ReflectionHelper.CopyCommonProperties(session, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(this.ItemRef.Id, sessionClone);
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService ledgerSvc = new InventoryLedgerService(sessionClone);
                        ledgerSvc.Delete(doc, this, fb);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            throw;
        }
        finally
        {
            DBFunc.HandleCloseConnection(db);
        }
    }

    /// <summary>
    /// Removes one lot or serial row and keeps its bin and the line consistent: the bin is deleted
    /// when no lot rows remain, or reset to the lot total otherwise. The line quantity is then
    /// recomputed as in DeleteFillBin. It returns true whenever no exception is thrown.
    /// </summary>
    public bool DeleteFillLotOrSerial(SessionInfo session, IDoc doc, int fillLotId, DBConn db = null)
    {
        if (doc.IsReadOnly)
        {
            throw new Exception(ValidationErrors.DocIsReadOnly);
        }
        var recordType = GetRecordType(doc);
        bool closeCon = db == null;
        if (closeCon)
        {
            db = session.GetDBContext();
        }
        FillBinService fbSvc = new FillBinService(session);
        dynamic svc = DataServiceHelper.GetService(recordType, session);
        FillLotOrSerialService fbLotSvc = new FillLotOrSerialService(session);
        fbLotSvc.DB = db;
        svc.DB = db;
        fbSvc.DB = db;
        // Loaded before the delete so the bin and ref keys survive the removal of the row.
        FillLotOrSerial filot = fbLotSvc.Load(fillLotId);
        try
        {
            db.ExecNonQuery(string.Format("DELETE FROM tblItemLotNumbers WHERE ILNoID={0}", fillLotId));
            decimal binQty = 0;
            // The count is taken after the delete, so zero means the removed lot was the bin's
            // last. The bin row and its in-memory entry then go too.
            if (fbLotSvc.GetCountOfFillLotOrSerial(filot.ItemRef.Id, filot.TranType, filot.DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id) == 0)
            {
                fbSvc.Delete(filot.ItemRef.Id, doc.TranType, doc.DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id);
                if (Bins != null)
                {
                    Bins.RemoveAll(i => i.BinRef.Id == filot.BinRef.Id);
                }
            }
            else
            {
                FillBin fb = fbSvc.Load(filot.ItemRef.Id, doc.TranType, doc.DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id);
                // The bin's quantity becomes the total of its remaining lots. The in-memory bin,
                // if present, gets the same total and loses the deleted lot.
                binQty = fbLotSvc.GetFillBinRollup(filot.ItemRef.Id, doc.TranType, doc.DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id);
                fbSvc.UpdateSingle(fb.Id, binQty, "Quantity");
                if (Bins != null)
                {
                    FillBin fl = Bins.FirstOrDefault(i => i.Id == fb.Id);
                    if (fl != null)
                    {
                        fl.Quantity = binQty;
                        fl.LotOrSerials.RemoveAll(i => i.Id == fillLotId);
                    }
                }
            }
            decimal qty = fbSvc.GetFillLineItemRollup(filot.ItemRef.Id, doc.TranType, doc.DocNo, filot.Ref1, filot.Ref2, filot.Ref3);
            // Unlike DeleteFillBin, the component flag comes from GetIsComponent using the lot's
            // IsFrom flag.
            decimal saveQty = Math.Abs(qty) * ConversionsHelper.GetFillItemLineFactor(doc.TranType, this.GetIsComponent(doc.TranType, filot.IsFrom));
            svc.UpdateSingle(this.Id, saveQty, "Quantity");
            this.SetInternalQuantity(ConversionsHelper.GetDisplayQty(this.UomConversionRate, qty) * ConversionsHelper.GetFillBinFactor(doc.TranType, this.GetIsComponent(doc.TranType, filot.IsFrom)), true);
            if (closeCon)
            {
                CalculateAndSaveIfNecessary(session, db, doc);
            }
            if (closeCon)
            {
                RunAfterSaveProcs(session, doc);
            }
            if (closeCon)
            {
                var sessionClone = ReflectionHelper.CopyCommonProperties(session, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(this.ItemRef.Id, sessionClone);
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService ledgerSvc = new InventoryLedgerService(sessionClone);
                        ledgerSvc.Delete(doc, this, filot);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            throw;
        }
        finally
        {
            DBFunc.HandleCloseConnection(db);
        }
        return true;
    }

    /// <summary>
    /// Saves one lot or serial row and follows the same order as SaveFillBin: uniqueness, quantity
    /// check, replacement of a moved row, save, dependency update, recalculation, after-save
    /// procedures, then background work.
    /// </summary>
    public FillLotOrSerial SaveFillLotOrSerial(SessionInfo session, IDoc doc, DocFillLotOrSerial fblot, string[] excludedProperties = null)
    {
        var recordType = GetRecordType(doc);
        DBConn db = session.GetDBContext();
        FillLotOrSerialService fblotSvc = new FillLotOrSerialService(session);
        fblotSvc.DB = db;
        List<FillBinBase> deletedFBs = new List<FillBinBase>();
        fblotSvc.PopulateStructure(doc, this, fblot);
        try
        {
            // Uniqueness here also includes the lot or serial number, so the same bin may hold
            // several rows with different numbers.
            if (!fblotSvc.IsUniqueFillLotOrSerial(this.ItemRef.Id, doc.TranType, doc.DocNo, fblot.Ref1, fblot.Ref2, fblot.Ref3, fblot.BinRef.Id, fblot.LotOrSerialNo, fblot.Id))
            {
                throw new Exception(ValidationErrors.DuplicateItem);
            }
            VerififyQuantityIfNecessary(doc, db, session, fblot, recordType);
            if(fblot.Id != 0)
            {
                FillLotOrSerial currentFillLot = fblotSvc.Load(fblot.Id);
                // A change of bin deletes the whole old bin through DeleteFillBin. A change of lot
                // number within the same bin deletes only the old lot row. In both cases the row
                // is inserted again as new, and the removed record is queued for ledger deletion.
                if(currentFillLot.BinRef.Id != fblot.BinRef.Id)
                {
                    FillBinService fbs = new FillBinService(session) { DB = db };
                    FillBin currentBin = fbs.Load(currentFillLot.ItemRef.Id, doc.TranType, doc.DocNo, currentFillLot.Ref1, currentFillLot.Ref2, currentFillLot.Ref3, currentFillLot.BinRef.Id);
                    DeleteFillBin(session, doc, currentBin.Id, db);
                    deletedFBs.Add(currentBin);
                    fblot.Id = 0;
                }
                else if(fblot.LotOrSerialNo != currentFillLot.LotOrSerialNo)
                {
                    DeleteFillLotOrSerial(session, doc, currentFillLot.Id, db);
                    deletedFBs.Add(currentFillLot);
                    fblot.Id = 0;
                }
            }
            SaveFillLotOrSerial(session, db, doc, fblot, excludedProperties, false, true);
            UpdateDependencyIfNecessary(doc, db, session, recordType);
            this.Bins = null;
            CalculateAndSaveIfNecessary(session, db, doc);
            RunAfterSaveProcs(session, doc);

            var sessionClone = ReflectionHelper.CopyCommonProperties(session, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                InventoryThreadHelper.RecalcAvailWithParam(this.ItemRef.Id, sessionClone);
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    InventoryLedgerService ledgerSvc = new InventoryLedgerService(sessionClone);
                    FillLotOrSerial ffills = new FillLotOrSerial();
                    // The ledger receives a FillLotOrSerial built from the common properties of
                    // the document row. The new record is written before the removed records are
                    // deleted, the opposite order to SaveFillBin.
                    ReflectionHelper.CopyCommonProperties(fblot, ffills);
                    ledgerSvc.Record(doc, this, ffills);
                    foreach(FillBinBase deletedFB in deletedFBs)
                    {
                        ledgerSvc.Delete(doc, this, deletedFB);
                    }
                }
            });
        }
        catch
        {
            throw;
        }
        finally
        {
            DBFunc.HandleCloseConnection(db);
        }
        // Returns the same object that was passed in. The inner save call's return value is not
        // used.
        return fblot;
    }
}
}
