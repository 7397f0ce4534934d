/*
 * Models an inventory adjustment document: attribute-mapped header columns, its adjustment lines,
 * and the side effects of changing status, location, date or lines. A non-null session marks the
 * document as loaded. Until then, the LocationRef, Date and StatusRef setters only store values;
 * after it, they record dirtiness in private fields or run status logic. ChangeLocationIfNecessary
 * and ChangeDateIfNecessary consume and reset that dirtiness. Line saves, deletes and location
 * changes persist on a DBConn, then start an unawaited task that uses a copied session to
 * recalculate availability and record or delete inventory ledger entries for the affected bins or
 * lots.
 */
using FenneNix.Resources; using System; using System.Collections.Generic; using System.ComponentModel.DataAnnotations; using System.Configuration; using System.Data; using System.Linq; using System.Threading.Tasks; using System.Web;
namespace FenneNix
{
    /// <summary>
    /// Pickers show and submit the document by DocNo for both value and text.
    /// </summary>
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]
    public class Adjustment : IDoc, ISyncedDoc, IPostingDoc
    {
        /// <summary>
        /// Backs AppSession and decides IsLoaded; assignments made while it is null skip change
        /// tracking and status side effects.
        /// </summary>
        private SessionInfo _session;

        /// <summary>
        /// Creating these objects up front keeps getters such as IsReadOnly (reads IntegrationRef)
        /// and IsBinMove (reads LineItems) from hitting null on a new document; Revision starts at
        /// 1.
        /// </summary>
        public Adjustment()
        {
            RecordInfo = new RecordInfoDetail();
            LineItems = new List<LineItem>();
            Revision = 1;
            IntegrationRef = new DocExternalRef();
            this.Address = new Address();
        }

        #region Master table columns
        /// <summary>
        /// Audit timestamps and users map to the four Adj* columns and are read-only to the UI.
        /// </summary>
        [NCRecordInfoColumns(
            CreatedDate = "AdjDateCreated",
            ModifiedDate = "AdjLastModified",
            CreatedBy = "AdjCreatedByUser",
            ModifiedBy = "AdjModifiedBy")]
        [NCReadOnly]
        public RecordInfoDetail RecordInfo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("AdjID")] public int DocNo { get; set; }

        /// <summary>
        /// The getter always returns Adjustment and the setter discards its value, so binders or
        /// loaders writing this column cannot change the record type.
        /// </summary>
        [NCColumn("AdjTranID")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public RecordTypeEnum TranType { get { return RecordTypeEnum.Adjustment; } set { } }

        [NCColumn("AdjComment")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("TextArea")]
        public string Memo { get; set; }

        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsLoaded { get { return (_session != null); } }

        /// <summary>
        /// When true, the StatusRef setter temporarily clears CountDocNo so a count-derived
        /// adjustment can still change status; the number is put back at the end of the setter.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        internal bool ByPassCountCheck { get; set; }

        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsNew { get; set; }

        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// Custom field definitions for the header are looked up under this fixed table name.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string CustomFieldTable { get { return "tblAdj"; } }

        /// <summary>
        /// Required, inner-joined to tblLocations; the setter below remembers the prior location so
        /// bins can be moved later.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationErrors.Required), ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "AdjLocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef
        {
            get { return _locationRef; }
            set
            {
                // Only a real change on a loaded document is tracked. Each differing assignment
                // overwrites _oldLocId with the current id: loaded at 5, set to 7 gives 5, then
                // set to 9 gives 7. A null on either side is stored without tracking.
                if (IsLoaded && value != null && _locationRef != null && value.Id != _locationRef.Id)
                {
                    this._oldLocId = this._locationRef.Id;
                }
                _locationRef = value;
            }
        }
        /// <summary>
        /// Non-null means the location changed since load; ChangeLocationIfNecessary acts on it and
        /// resets it to null.
        /// </summary>
        protected Int32? _oldLocId;
        private EntityRef _locationRef;

        /// <summary>
        /// Filled from the joined Location of LocationRef and never written back.
        /// </summary>
        [NCExcludeFromSave]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinAddressExt(PropertyName = "LocationRef", ObjectType = typeof(Location))]
        public PhysicalAddress Address { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool LocationIsDirty { get { return this._oldLocId.HasValue; } }

        /// <summary>
        /// Left join, so a missing account row still loads the adjustment; ListID is the external
        /// id column for the account.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "AdjAccountID", PrimaryKey = "NCAccountID", ExternalIdCol="ListID", PrimaryName = "FullName", PrimaryDesc = "AccountType", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationErrors.Required), ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef AccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "AdjClassID", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        [NCColumn("AdjDate")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationErrors.Required), ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime Date
        {
            get { return this._date; }
            set
            {
                // Before the session is set (during load) the value is stored without marking
                // dirty or touching ClosedDate.
                if (IsLoaded)
                {
                    if (_date != value)
                    {
                        // The new value is stored here; only whether it has a value matters,
                        // through DateIsDirty.
                        _oldDate = value; // the properties is dirty
                    }
                    // ClosedDate is only ever pushed later, never earlier: closed on day 1 and
                    // moved to day 10 gives ClosedDate day 10, while moving the date back to an
                    // earlier day leaves ClosedDate as it is.
                    if (this.ClosedDate.HasValue)
                    {
                        if (this.ClosedDate < value)
                            this.ClosedDate = value;
                    }
                }
                _date = value;
            }
        }
        private DateTime? _oldDate;
        /// <summary>
        /// A new document defaults to the current local date and time.
        /// </summary>
        private DateTime _date = DateTime.Now;

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool DateIsDirty { get { return this._oldDate.HasValue; } }

        #region Doc Status
        /// <summary>
        /// Not saved; its value comes from the StatusTypeId of the status joined through StatusRef,
        /// and the setter below keeps it in step.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave] 
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }

        /// <summary>
        /// Internal so code in this assembly can set the status without going through the setter's
        /// checks and sync logic.
        /// </summary>
        internal EntityRef _statusRef;
        /// <summary>
        /// Where the SaveSync happens whenever a doc is closed or opened
        /// </summary>
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name",
                    Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef
        {
            get { return _statusRef; }
            set
            {
                // Captures the count number so it can be restored after ByPassCountCheck clears
                // it. Null becomes 0, so a null or 0 count number is never written back.
                int? currentCountDocNo = 0;
                if (CountDocNo.HasValue)
                {
                    currentCountDocNo = CountDocNo.Value;
                }
                if (ByPassCountCheck)
                {
                    CountDocNo = null;
                }
                // These checks run even before the document is loaded. A count number other than
                // null or 0 throws unless ByPassCountCheck cleared it above. With 12 and no bypass
                // it throws; with bypass it passes and 12 is restored at the end.
                if (CountDocNo.HasValue && (CountDocNo == 0) != true) // count doc no is written on adj from cout (0 if created from count)
                {
                    throw new UIException(ValidationErrors.CannotEditAdjustmentFromCount);
                }
                // With the count number cleared by the bypass, IsReadOnly here depends only on the
                // integration sync state.
                if (IsReadOnly)
                {
                    throw new UIException(ValidationErrors.DocIsReadOnly);
                }

                var isDirty = false;

                // Not loaded: the reference is stored as given, with no lookup, validation or
                // sync.
                if (!IsLoaded) // _session is set in the load, so if we are not loaded yet, we shouldn't go through the rest of the code
                {
                    _statusRef = value;
                }
                else
                {
                    // When loaded, value must be non-null; the status is reloaded so its type and
                    // name come from the stored status, not from the passed reference.
                    DocStatus rm = new DocStatusService(AppSession).Load(value.Id);

                    // Relies on the enum order: any status type ranked above Processing is refused
                    // while the document has no lines.
                    if (rm.StatusType > StatusTypeEnum.Processing && LineItems.Count == 0)
                    {
                        throw new Exception(string.Format(ValidationErrors.ChangeStatus_NoLines, rm.Name));
                    }

                    // Dirty only when the status type changes; switching between two statuses of
                    // the same type just updates the id and name below, with no sync, ledger or
                    // alert work.
                    if (StatusType != rm.StatusType)
                    {
                        StatusType = rm.StatusType;
                        isDirty = true;
                    }
                    // The reference is updated in place (created if null), so other holders of the
                    // same EntityRef see the new id and name.
                    if (_statusRef == null) _statusRef = new EntityRef();
                    _statusRef.Id = rm.Id;
                    _statusRef.Name = rm.Name;
                    if (isDirty)
                    {
                        StatusType = rm.StatusType;

                        var syncQService = new Synchronization.SyncQueueService(AppSession);
                        // Closing stamps ClosedDate with the posting date computed by
                        // DateIntervalInfo. It queues an accounting sync only when inventory
                        // posting is on, the integration ref does not prevent sync, and some line
                        // has a non-zero quantity.
                        if (StatusType == StatusTypeEnum.Closed)
                        {
                            var intHelper = new DateIntervalInfo(AppSession);
                            ClosedDate = intHelper.GetPostingDate(this);

                            if (AppSession.PostInventoryToAccounting && !this.IntegrationRef.PreventSync && !this.IsBinMove)
                                syncQService.AddToSyncQ(this);
                        }
                        else
                        {
                            // Reopening clears ClosedDate and, whenever inventory posting is on,
                            // queues a deletion, without the PreventSync or bin-move checks used
                            // on close.
                            ClosedDate = null;
                            //must always add to deletionsychq so that it creates the deletion luid function
                            if (AppSession.PostInventoryToAccounting) syncQService.AddToSyncQForDeletion(this);
                        }

                        // The ledger movement end date is updated only in SaaS or debug mode and
                        // not while the session is recording.
                        if (SystemVariables.IsSaaS || SystemVariables.IsDebug)
                        {
                            if(!AppSession.IsRecording)
                            {
                                var ledgerService = new InventoryLedgerService(AppSession);
                                ledgerService.UpdateMovementEndDateOnly(this);
                            }
                        }
                        // Passing false sets IsNew to false and raises Modify alerts in the
                        // background.
                        RunAfterSaveProcs(false);
                    }
                }
                // Restores the count number cleared by the bypass; a captured 0 is not written
                // back.
                if (currentCountDocNo != 0) // if this is not zero i save it back
                    CountDocNo = currentCountDocNo;
            }
        }

        /// <summary>
        /// Read-only while synced or queued for sync, or when the count number is neither null nor
        /// 0; the setter ignores assignments so binders cannot unlock the document.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public bool IsReadOnly
        {
            get {
                if (IntegrationRef.IsSyncedOrInQueue) return true;
                else if (CountDocNo.HasValue)
                {
                    return (CountDocNo.Value != 0);
                }
                else return false;
            }
            set { }
        }

        #endregion Doc Status

        /// <summary>
        /// Virtual and false here; subclasses may override it.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout] public virtual bool ReloadItems { get { return false; } }
        #endregion Master table columns

        #region Detail table
        /// <summary>
        /// Excluded from load and save; LoadItems fills it and each line is persisted through its
        /// own service.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<LineItem> LineItems { get; set; }

        /// <summary>
        /// Setting this to non-null switches the document into loaded mode for the tracking
        /// setters.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public SessionInfo AppSession { get { return this._session; } set { this._session = value; } }
        #endregion Detail table

        #region Quickbooks extended properties
        /// <summary>
        /// Sync state comes from the AdjQBTxnID, AdjQBRef and AdjSyncQB columns; IsReadOnly and the
        /// close logic both read it.
        /// </summary>
        [NCDocExternalRefColumns("AdjQBTxnID", "AdjQBRef", "AdjSyncQB")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DocExternalRef IntegrationRef { get; set; }
        #endregion

        /// <summary>
        /// Reads the same AdjDate column as Date but is excluded from save, giving a read-only copy
        /// of the stored date.
        /// </summary>
        [UIHint("Date")]
        [NCColumn("AdjDate")]
        [NCExcludeFromSave]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? PostingDate { get; set; }

        /// <summary>
        /// Set by the StatusRef setter when the status type becomes Closed, cleared on reopen, and
        /// pushed later by the Date setter.
        /// </summary>
        [UIHint("Date")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// True when no adjustment line has a non-zero quantity: lines with 0 and 0 give true, one
        /// line with 5 gives false, and no lines gives true. Lines of other LineItem types are
        /// ignored.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool IsBinMove { get { return LineItems.OfType<AdjustmentLineItem>().Where(f => f.Quantity != 0).Count() <= 0; } }

        /// <summary>
        /// Each item id may appear only once; the line is built and added in memory only and is not
        /// saved here.
        /// </summary>
        public AdjustmentLineItem AddAdjustmentLineItem(int itemId)
        {
            if (LineItems.Where(i => i.ItemRef.Id == itemId).Count() != 0)
                throw new Exception(ValidationErrors.DuplicateItem);

            AdjustmentLineItem ali = new AdjustmentLineItem();
            // Populate runs before Add, so the new line's LineNo is the current count plus one:
            // the first line gets 1.
            PopulateAdjustmentLineItem(ali, itemId);

            LineItems.Add(ali);
            return ali;
        }

        /// <summary>
        /// The generalQuantity argument decides bin handling for items without lot or serial
        /// tracking. Null leaves bins alone. A non-zero value sets the line's single bin to that
        /// quantity. Zero deletes every fill bin of the item. The connection is opened if not given
        /// and closed in the finally either way.
        /// </summary>
        public AdjustmentLineItem SaveAdjustmentLineItem(AdjustmentLineItem adjustmentlineitem, decimal? generalQuantity = null, DBConn db = null)
        {
            if (db == null) db = AppSession.GetDBContext();
            AdjustmentLineItemService AdjustmentLineItemSvc = new AdjustmentLineItemService(AppSession) { DB = db };
            var fbSvc = new FillBinService(AppSession) { DB = db };
            var flSvc = new FillLotOrSerialService(AppSession) { DB = db };

            var binCount = 0;

            List<FillBin> newList = new List<FillBin>();
            List<FillBin> deletedList = new List<FillBin>();

            try
            {
                if (!adjustmentlineitem.TrackLotOrSerial)
                {
                    if (generalQuantity.HasValue && generalQuantity.Value != 0)
                    {
                        // One quantity cannot be split over bins, so a line spread over two or
                        // more bins must be edited bin by bin.
                        binCount = fbSvc.GetListCount(this, adjustmentlineitem);
                        if (binCount > 1)
                            throw new UIException(ValidationErrors.MoreThanOneBinToEdit);

                        // Exactly one bin: it is reloaded by document, type and item, given the
                        // new quantity, and saved.
                        if (binCount == 1)
                        {
                            var filter = new List<FilterField>();
                            filter.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = adjustmentlineitem.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                            filter.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)adjustmentlineitem.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                            filter.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = adjustmentlineitem.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            var fillBin = fbSvc.Load(filter);
                            fillBin.Quantity = generalQuantity.Value;
                            // Negative quantities remove stock, so they are checked with
                            // VerifyQuantity before the bin is saved.
                            if (fillBin.Quantity < 0)
                            {
                                adjustmentlineitem.VerifyQuantity(AppSession, this, fillBin, db);
                            }
                            fillBin = adjustmentlineitem.SaveFillBin(AppSession, db, this, fillBin);
                            newList.Add(fillBin);
                        }
                        else if (binCount == 0)
                        {
                            // No bin yet: a fill bin is created at the line's default bin for the
                            // document's location.
                            binCount = 1;
                            FillBin fillbin = new FillBin() { BinRef = new EntityRef() { Id = adjustmentlineitem.DefaultBinId } };
                            fbSvc.PopulateStructure(this, adjustmentlineitem, fillbin);

                            fillbin.Quantity = generalQuantity ?? 0;
                            if (fillbin.Quantity < 0)
                            {
                                adjustmentlineitem.VerifyQuantity(AppSession, this, fillbin, db);
                            }

                            fillbin = adjustmentlineitem.SaveFillBin(AppSession, db, this, fillbin);
                            newList.Add(fillbin);
                        }
                    }
                    else if (generalQuantity.HasValue && generalQuantity.Value == 0)
                    {
                        // The existing bins are listed before the delete so the background task
                        // can remove their ledger entries afterwards.
                        var filter = new List<FilterField>();
                        filter.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = this.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                        filter.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)this.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                        filter.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = adjustmentlineitem.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        deletedList.AddRange(fbSvc.List(filter));
                        fbSvc.Delete(adjustmentlineitem.ItemRef.Id, this.TranType, this.DocNo);
                    }
                }
                // Bins are cleared before saving the line. The stored quantity is the displayed
                // quantity times the factor for this transaction type; LoadItems applies the same
                // factor when reading lines back.
                adjustmentlineitem.Bins = null;
                adjustmentlineitem.Quantity = ConversionsHelper.GetFillItemLineFactor(this.TranType) * adjustmentlineitem.Quantity;
                adjustmentlineitem = AdjustmentLineItemSvc.Save(adjustmentlineitem);

                // Read before the dirty flag is reset below. It drives the ledger re-record only
                // when no quantity was given and the line's quantity is positive.
                bool costChanged = adjustmentlineitem.CostIsDirty && adjustmentlineitem.Quantity > 0;

                adjustmentlineitem.CostIsDirty = false;

                // The task gets its own SessionInfo, filled by CopyCommonProperties, instead of
                // the request's AppSession.
                var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

                // Not awaited: the method returns before availability and ledger updates run, and
                // exceptions thrown inside the task do not reach the caller.
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(adjustmentlineitem.ItemRef.Id, sessionClone);
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        var InventoryLedgerSvc = new InventoryLedgerService(sessionClone);
                        foreach (var fb in newList)
                        {
                            if (adjustmentlineitem.TrackLotOrSerial)
                            {
                                foreach (var fl in fb.LotOrSerials)
                                {
                                    InventoryLedgerSvc.Record(this, adjustmentlineitem, fl);
                                }
                            }
                            else
                            {
                                InventoryLedgerSvc.Record(this, adjustmentlineitem, fb);
                            }
                        }
                        foreach (var fb in deletedList)
                        {
                            if (adjustmentlineitem.TrackLotOrSerial)
                            {
                                foreach (var fl in fb.LotOrSerials)
                                {
                                    InventoryLedgerSvc.Delete(this, adjustmentlineitem, fl);
                                }
                            }
                            else
                            {
                                InventoryLedgerSvc.Delete(this, adjustmentlineitem, fb);
                            }
                        }
                        // A cost change with no quantity edit re-records every current bin or lot
                        // of the line so the ledger carries the new cost.
                        if (!generalQuantity.HasValue && costChanged)
                        {
                            adjustmentlineitem.GetAndPopulateFillBin(this, 0, 0, 0, this.AppSession);
                            foreach (var fb in adjustmentlineitem.Bins)
                            {
                                if (adjustmentlineitem.TrackLotOrSerial)
                                {
                                    foreach (var fl in fb.LotOrSerials)
                                    {
                                        InventoryLedgerSvc.Record(this, adjustmentlineitem, fl);
                                    }
                                }
                                else
                                {
                                    InventoryLedgerSvc.Record(this, adjustmentlineitem, fb);
                                }
                            }
                        }
                    }
                });
                return adjustmentlineitem;
            }
            catch { throw; }
            finally { DBFunc.HandleCloseConnection(db); }
        }

        /// <summary>
        /// lineId must match a loaded line that is an AdjustmentLineItem. Bins are loaded before
        /// the delete so the task can remove their ledger entries.
        /// </summary>
        public bool DeleteLine(int lineId)
        {
            if (IsReadOnly) throw new Exception(ValidationErrors.DocIsReadOnly);
            var fbSvc = new FillBinService(AppSession);
            LineItem linetodelete = LineItems.Where(i => i.Id == lineId).FirstOrDefault();
            short deletedIndex = linetodelete.LineNo;

            DBConn db = AppSession.GetDBContext();
            AdjustmentLineItemService adjSvc = new AdjustmentLineItemService(AppSession) { DB = db };
            try
            {
                AdjustmentLineItem fi = (AdjustmentLineItem)linetodelete;
                fi.GetAndPopulateFillBin(this, 0, 0, 0, this.AppSession, db);

                adjSvc.Delete(lineId);

                LineItems.Remove(linetodelete);
                foreach (var item in LineItems)
                {
                    if (item.LineNo > deletedIndex)
                    {
                        int currInx = Convert.ToInt32(item.LineNo);
                        item.LineNo = Convert.ToInt16(currInx - 1);
                        db.ExecNonQuery(string.Format("update {0} set {1} = {2} where {3} = {4}", adjSvc.TableName, "AdjItemDisplayOrder", item.LineNo, adjSvc.IdCol, item.Id));
                    }
                }

                var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(linetodelete.ItemRef.Id, sessionClone);
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        var InventoryLedgerSvc = new InventoryLedgerService(sessionClone);
                        // The task uses the bins captured on fi before the delete, because the
                        // rows no longer exist when it runs.
                        foreach (var fb in fi.Bins)
                        {
                            if (fi.TrackLotOrSerial)
                            {
                                foreach (var fl in fb.LotOrSerials)
                                {
                                    InventoryLedgerSvc.Delete(this, fi, fl);
                                }
                            }
                            else
                            {
                                InventoryLedgerSvc.Delete(this, fi, fb);
                            }
                        }
                    }
                });
            }
            catch { throw; } finally { DBFunc.HandleCloseConnection(db); }
            return true;
        }

        /// <summary>
        /// Lot or serial lines return ManualEntryRequired untouched. For other lines, any bins
        /// already attached are saved and then cleared; a line without bins returns None and
        /// nothing is saved.
        /// </summary>
        public ErrorCodeEnum SaveFillBinsAndLotsAOM(AdjustmentLineItem adjustmentlineitem, decimal displayqty)
        {
            if (adjustmentlineitem.TrackLotOrSerial) return ErrorCodeEnum.ManualEntryRequired;
            if (adjustmentlineitem.Bins != null && adjustmentlineitem.Bins.Count > 0)
            {
                SaveFillBinsAndLots(adjustmentlineitem);
                adjustmentlineitem.Bins = null;
            }
            return ErrorCodeEnum.None;
        }

        /// <summary>
        /// Lot or serial lines return ManualEntryRequired without filling. Otherwise the line is
        /// asked to fill displayqty at the document's location, and any bins it produced are saved
        /// whatever code it returns.
        /// </summary>
        public ErrorCodeEnum AttemptFill(AdjustmentLineItem adjustmentlineitem, decimal displayqty)
        {
            if (adjustmentlineitem.TrackLotOrSerial) return ErrorCodeEnum.ManualEntryRequired;

            var retcode = adjustmentlineitem.AttemptToFill(AppSession, this, LocationRef.Id, displayqty);

            if (adjustmentlineitem.Bins != null && adjustmentlineitem.Bins.Count > 0)
            {
                SaveFillBinsAndLots(adjustmentlineitem);
                adjustmentlineitem.Bins = null;
            }
            return retcode;
        }

        /// <summary>
        /// New documents advance the stored next document number from this DocNo; existing ones
        /// only get IsNew set to false. Alerts then run in the background as Create or Modify.
        /// </summary>
        internal void RunAfterSaveProcs(bool isNew)
        {
            if (isNew)
            {
                var docSvc = new DocNoHelper(AppSession);
                docSvc.SetNextDocNo(this.TranType, this.DocNo);
            }
            else { IsNew = false; }

            var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                var alertSvc = new AlertService(sessionClone);
                var afterSave = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alertSvc.ProcessAlert(this, this.TranType, afterSave);
            });
        }

        /// <summary>
        /// Bins must be non-null. Each bin and its lots are saved on one connection. The bins are
        /// deep-cloned before Bins is cleared, because the background ledger task still needs them.
        /// </summary>
        private void SaveFillBinsAndLots(AdjustmentLineItem adjustmentlineitem)
        {
            DBConn db = AppSession.GetDBContext();
            try
            {
                foreach (FillBin fb in adjustmentlineitem.Bins)
                {
                    adjustmentlineitem.SaveFillBin(AppSession, db, this, fb);
                    if (fb.LotOrSerials != null)
                    {
                        foreach (FillLotOrSerial fl in fb.LotOrSerials)
                        {
                            adjustmentlineitem.SaveFillLotOrSerial(AppSession, db, this, (DocFillLotOrSerial)(object)fl);
                        }
                    }
                }
                var clones = adjustmentlineitem.DeepCloneFillBins();
                adjustmentlineitem.Bins = null;

                var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(adjustmentlineitem.ItemRef.Id, sessionClone);
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        var InventoryLedgerSvc = new InventoryLedgerService(sessionClone);
                        foreach (var fb in clones)
                        {
                            if (adjustmentlineitem.TrackLotOrSerial)
                            {
                                foreach (var fl in fb.LotOrSerials)
                                {
                                    var df = new DocFillLotOrSerial();
                                    ReflectionHelper.CopyCommonProperties(fl, df);
                                    InventoryLedgerSvc.Record(this, adjustmentlineitem, fl);
                                }
                            }
                            else
                            {
                                InventoryLedgerSvc.Record(this, adjustmentlineitem, fb);
                            }
                        }
                    }
                });
            }
            catch { throw; }
            finally { DBFunc.HandleCloseConnection(db); }
        }

        /// <summary>
        /// Adds one bin at the line's default bin holding displayquantity, creating the Bins list
        /// on first use.
        /// </summary>
        private void AddBinsToLineItem(AdjustmentLineItem adjustmentlineitem, decimal displayquantity)
        {
            FillBin fb = new FillBin()
            { BinRef = new EntityRef() { Id = adjustmentlineitem.DefaultBinId }, Quantity = displayquantity, ItemRef = adjustmentlineitem.ItemRef };

            if (adjustmentlineitem.Bins == null)
                adjustmentlineitem.Bins = new List<FillBin>();

            adjustmentlineitem.Bins.Add(fb);
        }

        /// <summary>
        /// LocationRef must be set, because the default bin is looked up for this item at the
        /// document's location. Item data comes from reg, which is loaded here when not passed.
        /// </summary>
        private void PopulateAdjustmentLineItem(AdjustmentLineItem ali, int itemId, ItemHasQuantity reg = null)
        {
            try
            {
                var itemSvc = new ItemService(AppSession);

                if (reg == null)
                {
                    reg = new ItemHasQuantity(AppSession);
                    reg.Load(itemId);
                }

                ali.DocNo = this.DocNo;
                ali.TranType = this.TranType;
                ali.ItemRef = new EntityRef { Id = itemId, Name = reg.FullName };
                ali.Description = reg.Description;
                ali.UomRef = reg.UomRef;
                ali.Cost = reg.StdCost;
                ali.ItemType = reg.Type;
                ali.TrackLotOrSerial = reg.TrackLotOrSerial;
                ali.DefaultBinId = itemSvc.GetDefaultBinId(ali.ItemRef.Id, LocationRef.Id);
                ali.ImageFile = reg.ImageFile;
                ali.ManufacturerPartNo = reg.ManufacturerPartNo;
                var cfkSvc = new CustomFieldDataService(AppSession);
                // Custom fields are first set up for the line's own table, then values are copied
                // across from the item's custom field table.
                ali.CustomFields = cfkSvc.SetupCustomFields(ali.CustomFieldTable);
                cfkSvc.ObjectCopyCustomFields(reg.CustomFields, ali.CustomFields, reg.CustomFieldTable, ali.CustomFieldTable);

                // Must run before the line is added to LineItems, or numbering would skip one.
                ali.LineNo = Convert.ToInt16(LineItems.Count + 1);
            }
            catch { throw; }
        }

        /// <summary>
        /// Appends to LineItems, so the list should be empty first or lines repeat. Lines are
        /// ordered by LineNo, quantities are turned back to display sign with the same factor used
        /// on save, and default bins are set only for quantity-tracked item types.
        /// </summary>
        internal void LoadItems(bool withFillBins = false)
        {
            var invAvailServ = new ItemHasQuantityService(AppSession);
            var service = new AdjustmentLineItemService(AppSession);

            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField { IsHidden = true, FieldName = "AdjItemAdjID", FilterValueArray = this.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
            LineItems.AddRange(service.List(filter).OrderBy(o => o.LineNo));

            foreach (AdjustmentLineItem i in LineItems.OfType<AdjustmentLineItem>())
            {
                if (ConversionsHelper.IsTrackQuantityType(i.ItemType))
                {
                    i.DefaultBinId = invAvailServ.GetDefaultBinId(i.ItemRef.Id, LocationRef.Id);
                }
                i.Quantity = i.Quantity * ConversionsHelper.GetFillItemLineFactor(this.TranType);
            }

            // All bins and lots of the document are fetched in two queries, then each line picks
            // out its own.
            if (withFillBins)
            {
                DBConn dbsvc = AppSession.GetDBContext();
                try
                {
                    var fillBinSvc = new FillBinService(AppSession) { DB = dbsvc };
                    var fillLotSvc = new FillLotOrSerialService(AppSession) { DB = dbsvc };

                    List<FillBin> bins = fillBinSvc.List(TranType, DocNo);
                    List<FillLotOrSerial> locs = fillLotSvc.List(TranType, DocNo);

                    foreach (AdjustmentLineItem line in LineItems.OfType<AdjustmentLineItem>())
                    {
                        line.PopulateLineItemFillBin(bins, locs);
                    }
                }
                finally { DBFunc.HandleCloseConnection(dbsvc); }
            }
        }

        /// <summary>
        /// Acts only if the location changed since load. For each line, it snapshots the current
        /// bins (or their lots for lot or serial items) as old, moves the line to the bins of the
        /// new location, and collects the result as new. The caller owns db.
        /// </summary>
        internal void ChangeLocationIfNecessary(DBConn db, bool updateLedger = true)
        {
            if (this._oldLocId.HasValue)
            {
                List<FillBinBase> oldBins = new List<FillBinBase>();
                List<FillBinBase> newBins = new List<FillBinBase>();

                var BinSvc = new BinService(AppSession) { DB = db };
                var itemSvc = new ItemService(AppSession) { DB = db };

                List<FilterField> filter = new List<FilterField>();
                filter.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = this.LocationRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                // Bins of the new location are listed once and shared by every line's
                // ChangeLocation.
                List<Bin> listOBinsToLoadBy = BinSvc.List(filter);
                var lines = LineItems.OfType<AdjustmentLineItem>();
                foreach (AdjustmentLineItem li in lines)
                {
                    //Don't forget the oldBins have bin AND LotOrSerial
                    var clones = li.DeepCloneFillBins();

                    if (li.TrackLotOrSerial)
                        oldBins.AddRange(clones.SelectMany(l => l.LotOrSerials));
                    else
                        oldBins.AddRange(clones);

                    li.ChangeLocation(db, AppSession, this.LocationRef.Id, this, BinSvc, itemSvc, listOBinsToLoadBy);

                    if (li.TrackLotOrSerial)
                        newBins.AddRange(li.Bins.SelectMany(l => l.LotOrSerials));
                    else
                        newBins.AddRange(li.Bins);
                }
                // Reset before the ledger update so a later call does not move the lines again.
                this._oldLocId = null;
                // With updateLedger false, the caller must update availability and the ledger
                // itself.
                if (updateLedger) UpdateAllLedgers(lines, oldBins, newBins);
            }
        }

        /// <summary>
        /// Always resets the date dirtiness, whether or not the ledger is touched.
        /// </summary>
        internal void ChangeDateIfNecessary()
        {
            //don't hit tmp ledger table since it doesn't take back dated changes
            if (SystemVariables.IsSaaS && !AppSession.IsRecording)
            {
                var ledgerService = new InventoryLedgerService(AppSession);
                ledgerService.UpdateMovementStartDateOnly(this);
            }
            this._oldDate = null;
        }

        /// <summary>
        /// Every line's Bins must be populated, for example by LoadItems(true). Their current bins,
        /// or lots for lot or serial lines, are recorded as new with nothing deleted.
        /// </summary>
        internal void UpdateAllLedgers()
        {
            var lines = LineItems.OfType<AdjustmentLineItem>();
            List<FillBinBase> newBins = new List<FillBinBase>();
            foreach (AdjustmentLineItem ari in lines)
            {
                var clones = ari.DeepCloneFillBins();
                if (ari.TrackLotOrSerial)
                    newBins.AddRange(ari.Bins.SelectMany(l => l.LotOrSerials));
                else
                    newBins.AddRange(ari.Bins);
            }
            UpdateAllLedgers(lines, null, newBins);
        }

        /// <summary>
        /// Runs in the background with a copied session: availability is recalculated for every
        /// line's item, then the deleted bins are removed from the ledger before the new bins are
        /// recorded.
        /// </summary>
        private void UpdateAllLedgers(IEnumerable<AdjustmentLineItem> lines, List<FillBinBase> deletedBins, List<FillBinBase> newBins)
        {
            var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                InventoryThreadHelper.RecalcAvailWithParam(sessionClone, lines.Select(s => s.ItemRef.Id).ToArray());
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    var InventoryLedgerSvc = new InventoryLedgerService(sessionClone);
                    if (deletedBins != null)
                    {
                        foreach (var fb in deletedBins)
                        {
                            // Bins are matched to the first line with the same item id, which
                            // relies on one line per item as enforced by AddAdjustmentLineItem; a
                            // bin with no matching line is skipped.
                            AdjustmentLineItem li = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id).FirstOrDefault();
                            if (li != null) InventoryLedgerSvc.Delete(this, li, fb);
                        }
                    }

                    if (newBins != null)
                    {
                        foreach (var fb in newBins)
                        {
                            AdjustmentLineItem li = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id).FirstOrDefault();
                            if (li != null) InventoryLedgerSvc.Record(this, li, fb);
                        }
                    }
                }
                
            });
        }

        #region Helpers
        [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal TotalAmount
        {
            // Sum of the adjustment lines' extended cost; 0 with no lines.
            get { return LineItems.OfType<AdjustmentLineItem>().Sum(i => i.CostExt); }
        }
        #endregion

        /// <summary>
        /// Null or 0 leaves the document editable. Any other value makes IsReadOnly true and blocks
        /// status changes unless ByPassCountCheck is set.
        /// </summary>
        [NCColumn("AdjCntID")]
        [NCReadOnly]
        public int? CountDocNo { get; set; }

        /// <summary>
        /// Starts at 1 from the constructor and is read-only to the UI.
        /// </summary>
        [NCReadOnly]
        public Int16 Revision { get; set; }
    }
}
