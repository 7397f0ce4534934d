/*
 * Models a stock transfer document that moves items from one location to another, mapped to its
 * table and joins through attributes, and keeps each line's from-side and to-side fills (bins, and
 * lots or serials) matched in the database. The public save and delete methods write the fill that
 * changed. They then use GetAndComputeOppositeBins or GetAndComputeOppositeLots to work out how
 * the fills on the other side must grow, shrink or be removed, save or delete those, and recompute
 * the line quantity from the from-side rollup. Most of them then start an unawaited task on a
 * copied session that recalculates availability and, when ledgers are enabled, deletes and records
 * inventory ledger entries. The session set through AppSession is shared state: IsLoaded depends
 * on it, and the Date and StatusRef setters only run their side effects once it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace FenneNix
{
	/// <summary>
	/// Transfer transactional object
	/// </summary>
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]
	public class Transfer : IDoc, IPostingDoc
	{
        /// <summary>
        /// Backing field for AppSession; IsLoaded is true exactly when this is non-null, which
        /// gates the side effects in the Date and StatusRef setters.
        /// </summary>
        SessionInfo _session;

        /// <summary>
        /// Defaults to the current local time, so a new transfer is dated at construction.
        /// </summary>
        private DateTime _date = DateTime.Now;
        /// <summary>
        /// Null until Date is changed while loaded; it then holds the newly assigned date, and only
        /// whether it is null is read, through DateIsDirty.
        /// </summary>
        private DateTime? _oldDate = null;

        public Transfer()
        {
            // Gives the line list, record info, references and addresses non-null defaults so
            // later code can read them without null checks.
            InitializeTransfer();
        }

        /// <summary>
        /// Maps the created and modified date and user columns of the transfer table into
        /// RecordInfo; it is read-only in layouts.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TfrDateCreated", ModifiedDate = "TfrLastModified", CreatedBy = "TfrPreparedBy", ModifiedBy = "TfrModifiedBy")]
        [NCReadOnly]
        public RecordInfoDetail RecordInfo { get; set; }
        /// <summary>
        /// Doc No which is Transfer Id
        /// </summary>
        [NCColumn("TfrID")]
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        public int DocNo { get; set; }

        /// <summary>
        /// Transaction type
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly]
        public RecordTypeEnum TranType { get { return RecordTypeEnum.Transfer; } set { } }

        [NCColumn("TfrMemo"), UIHint("TextArea")]
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        public string Memo { get; set; }

        /// <summary>
        /// True once a session is attached, not necessarily when a record has been read from the
        /// database.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsLoaded{ get { return _session != null; } }
        /// <summary>
        /// Set by callers; RunAfterSaveProcs clears it after saving an existing transfer.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsNew { get; set; }
        /// <summary>
        /// Always reports false and ignores assignments, so the DocIsReadOnly guards in the delete
        /// methods do not throw.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsReadOnly { get { return false; } set { } }

        /// <summary>
        /// Used to maintain custom field information for saving and retrieving
        /// </summary>
        public List<CustomFieldData> CustomFields { get; set; }
        /// <summary>
        /// Table name the custom field service uses to look up this document's custom fields.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave]
        public string CustomFieldTable { get { return "tblTransfer"; } }




        /// <summary>
        /// EntityRef for From Location
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "TfrFromLocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType= RecordTypeEnum.Location)]
        public EntityRef FromLocationRef { get; set; }

        /// <summary>
        /// EntityRef for To Location
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "TfrToLocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType= RecordTypeEnum.Location)]
        public EntityRef ToLocationRef { get; set; }


        /// <summary>
        /// The from address for the transfer, taken from the from location
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCExcludeFromSave, NCJoinAddressExt(PropertyName = "FromLocationRef", ObjectType = typeof(Location)), NCReadOnly]
        public PhysicalAddress FromAddress { get; set; }

        /// <summary>
        /// The to address for the transfer, taken from the to location
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCExcludeFromSave, NCJoinAddressExt(PropertyName = "ToLocationRef", ObjectType = typeof(Location)), NCReadOnly]

        public PhysicalAddress ToAddress { get; set; }

	
		#region Properties

        /// <summary>
        /// Stored in TfrDate; PostingDate maps the same column but is excluded from save, so this
        /// is the value written.
        /// </summary>
        [NCColumn("TfrDate"), UIHint("Date")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public DateTime Date 
        {
            get
            {
                return _date;
            }
            set
            {
                // While no session is attached (for example during load) the value is simply
                // stored; the dirty mark and the date adjustments only run when loaded and the
                // date actually changes.
                if (IsLoaded && _date != value)
                {
                    // Marks the date as changed so ChangeDateIfNecessary can later update ledger
                    // movement start dates.
                    _oldDate = value;

                    // Raises ClosedDate to the new date when it was earlier: ClosedDate 3rd with
                    // new Date 5th becomes the 5th, while a ClosedDate of the 10th stays.
                    if (ClosedDate.HasValue && ClosedDate.Value < value)
                        ClosedDate = value;

                    // Same rule for PostingDate, which is never left earlier than the transfer
                    // date.
                    if (PostingDate.HasValue && PostingDate.Value < value)
                        PostingDate = value;

                }
                // Stored in every case, whether or not the side effects above ran.
                _date = value;

            }
        }
        /// <summary>
        /// Whether the date was changed after the transfer was loaded
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool DateIsDirty { get {return _oldDate != null;} }
		/// <summary>
		/// List of transfer line item objects
		/// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout,NCReadOnly]
		public List<LineItem> LineItems { get; set; }

        /// <summary>
        /// Setting this attaches the session that every service created here is built from, and
        /// switches IsLoaded on.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public SessionInfo AppSession
        {
            get { return _session; }
            set { _session = value; }
        }

		/// <summary>
		/// Shipping Tracking No
		/// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[NCColumn(Name = "TfrShipDocRef")]
		public string TrackingNo { get; set; }
		/// <summary>
		/// The total weight of all items being transferred.
		/// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
		[NCColumn(Name = "TfrTotalWeight")]
		public decimal? TotalWeight { get; set; }
		/// <summary>
		/// Total number of packages.
		/// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
		[NCColumn(Name = "TfrNumOfPackages")]
		public int? TotalPackages { get; set; }

        /// <summary>
        /// EntityRef for ShipMethod
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCJoinField(TableName = "ShipMethod", ForeignKey = "TfrShipMethodID", PrimaryKey = "NCShipMethodID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ShipMethodRef { get; set; }

        /// <summary>
        /// used to determine if the filofill and qtys should be deducted of available.  Available is fixed at transaction.  Assigned and on hand is fixed at close
        /// </summary>        
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCColumn(Name = "TfrIsShipped"), NCReadOnly]
        public bool IsReceived { get; set; }

        /// <summary>
        /// Loaded from the same TfrDate column as Date and not saved; the StatusRef setter resets
        /// it to Date on each loaded status change.
        /// </summary>
        [UIHint("Date"), NCColumn("TfrDate"), NCExcludeFromSave, NCReadOnly]
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        public DateTime? PostingDate { get; set; }

        /// <summary>
        /// ClosedDate - set when the transfer is received.
        /// </summary>
        [UIHint("Date"), NCReadOnly]
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Filled on load from the StatusTypeId field of the StatusRef join and not saved; the
        /// StatusRef setter keeps it in step with the chosen status.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }

        /// <summary>
        /// Backing field for StatusRef; internal so other code in the assembly can set it directly
        /// without running the setter's side effects.
        /// </summary>
        internal EntityRef _statusRef;
        /// <summary>
        /// EntityRef for status
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCReadOnly]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType= RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef
        {
            // Never returns null: an empty reference is created on first read.
            get { if (_statusRef == null) { _statusRef=new EntityRef(); } return _statusRef; }
            set
            {
                bool changed = false;
                // Before a session is attached the value is stored as is, with no status lookup,
                // line check, alert or database write.
                if (!IsLoaded){_statusRef=value;return;}
                // Captured before any change so the comparison further down can tell whether the
                // status type moved.
                var oldStatusType = StatusType;
                // Looks up the full status definition by id, which needs a non-null value with a
                // valid Id.
                var newStatus = new DocStatusService(AppSession).Load(value.Id);
                // Status types ordered after Waiting need at least one line item; with an empty
                // list the change is rejected before any field is modified.
                if (newStatus.StatusType > StatusTypeEnum.Waiting && LineItems.Count == 0)
                {
                    throw new Exception(String.Format(Resources.ValidationErrors.ChangeStatus_NoLines, newStatus.Name));
                }
                // A change counts when either the type or the status id differs, so switching
                // between two statuses of the same type still updates the reference and raises the
                // alert.
                if (StatusType != newStatus.StatusType || StatusRef.Id != newStatus.Id)
                {
                    StatusType = newStatus.StatusType;
                    changed = true;
                }
                if (changed)
                {
                    // Writes into the backing field directly, so the getter's lazy creation is not
                    // needed and the setter is not re-entered.
                    if(_statusRef==null){_statusRef=new EntityRef();}
                    _statusRef.Id = newStatus.Id;
                    _statusRef.Name = newStatus.Name;
                    StatusType = newStatus.StatusType;

                    // Alerts run on a separate task with a copied session and are not awaited, so
                    // the setter returns before alert processing finishes.
                    var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    var tsk = Task.Factory.StartNew(() =>
                    {
                        AlertService svc = new AlertService(clone);
                        svc.ProcessAlert(this, RecordTypeEnum.Transfer, RunAlertAfterEnum.ChangeStatus);
                    });

                }
                bool closeTransfer = false;
                // Any status type ordered after PartiallyReceived counts as received; this is
                // recomputed on every loaded set, even when the status did not change.
                IsReceived = StatusType > StatusTypeEnum.PartiallyReceived;
                // Only a change of status type triggers the direct database update and inventory
                // recalculation below; a new status of the same type does not.
                if (oldStatusType != StatusType)
                    closeTransfer = true;
                // Posting date follows the transfer date on every loaded status set.
                PostingDate = Date;

                // Received transfers take their closed date from the posting date calculated for
                // this document; other statuses clear it.
                var ds = new DateIntervalInfo(AppSession);
                if (IsReceived)
                {
                    ClosedDate = ds.GetPostingDate(this);
                }
                else
                {
                    ClosedDate = null;
                }
                if (closeTransfer)
                {//can't assume that if the status changed closed date changed... partial to committed these are the same types
                    // The received flag and closed date are written straight to the transfer row
                    // for this DocNo, so they persist as soon as the status type changes,
                    // independently of a full save.
                    var db = AppSession.GetDBContext();
                    using (db.Connection)
                    {
                        // Placeholders: {0} is the received flag, {1} the transfer id and {2} the
                        // nullable closed date, formatted by the DBFunc helpers.
                        String sql = String.Format("update tblTransfer set TfrIsShipped={0}, ClosedDate={2} where TfrID={1}", DBFunc.FixBool(IsReceived), DocNo, DBFunc.FixDateN(ClosedDate));
                        db.ExecNonQuery(sql);
                    }
                    // A deferred query over LineItems; it is turned into an array inside the task,
                    // so it reflects the lines present when the task runs.
                    var itemids = LineItems.Select(l => l.ItemRef.Id);
                    var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    var tsk = Task.Factory.StartNew(() =>
                    {
                        // Recalculates availability for every item on the transfer, then updates
                        // ledger status if ledgers are enabled for the session.
                        InventoryThreadHelper.RecalcAvailWithParam(clone, itemids.ToArray());
                        if (InventoryThreadHelper.DoLedger(clone))
                        {
                            var ledger = new InventoryLedgerService(AppSession);
                            ledger.UpdateStatus(this);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Revision number used for optimistic concurrency.
        /// </summary>
        [Display(ResourceType = (typeof(Resources.PropertyNames)))]
        [NCReadOnly]
        public short Revision { get; set; }

        /// <summary>
        /// Always false and has no setter.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public bool ReloadItems { get { return false; } }

        private void InitializeTransfer()
        {
            LineItems = new List<LineItem>();
            RecordInfo = new RecordInfoDetail();
            ShipMethodRef = new EntityRef();
            FromLocationRef = new EntityRef();
            ToLocationRef = new EntityRef();
            // A new transfer starts at revision 1.
            Revision = 1;
            ToAddress = new Address();
            FromAddress = new Address();
        }


		#endregion

		#region Methods

        /// <summary>
        /// Sum of the quantities in the line item's from bins
        /// </summary>
        /// <param name="transferlineitem"></param>
        /// <returns></returns>
        public decimal GetQuantity(TransferLineItem transferlineitem)
        {
            // Sum of the quantities of the line's from bins, as held in memory; 0 when the line or
            // its Bins list is null. Bins of 2 and 3 give 5.
            decimal qty = 0;
            if (transferlineitem != null && transferlineitem.Bins != null)
            {
                qty = transferlineitem.Bins.Sum(i => i.Quantity);
            }
            return qty;
        }


        public TransferLineItem AddTransferLineItem(int itemId, decimal qty = 1)
        {
            // An item may appear on only one line; adding an item that is already present throws
            // DuplicateItem.
            var lis = LineItems.Where(i => i.ItemRef.Id == itemId);
            if (lis.Count() != 0)
            {
                throw new Exception(Resources.ValidationErrors.DuplicateItem);
            }
            var transferLI = new TransferLineItem();
            // Fills in item details, default bins and the line number; the line is only added in
            // memory here and is saved elsewhere.
            PopulateTransferLineItem(transferLI, itemId);
            LineItems.Add(transferLI);
            return transferLI;
        }

        public TransferLineItem SaveTransferLineItem(TransferLineItem tli, decimal? generalQuantity = null)
        {
            // One connection is shared by both services for the whole method and is handed to
            // HandleCloseConnection in the finally block.
            var db = AppSession.GetDBContext();
            var transferService = new TransferLineItemService(AppSession);
            transferService.DB = db;
            var fbService = new FillBinService(AppSession);
            fbService.DB = db;

            var newList = new List<FillBin>();
            var deletedList = new List<FillBin>();
            try
            {
                var count = 0;
                var filters = new List<FilterField>();
                // The three filters select every fill of this line's item on this document and
                // transaction type, from and to sides together.
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = tli.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)tli.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = tli.ItemRef.Id.ToString(), Operator=FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                var existingFBs = fbService.List(filters);
                count = existingFBs.Count();


                // The single-quantity path applies only to items without lot or serial tracking
                // and only when a quantity is passed; otherwise fills are left as they are and
                // only the rollup and line are saved.
                if (!tli.TrackLotOrSerial && generalQuantity != null)
                {
                    if (generalQuantity > 0)
                    {
                        // More than one from/to pair cannot be set from a single quantity, so the
                        // edit is refused with a UI error.
                        if (count > 2)
                        {
                            throw new UIException(Resources.ValidationErrors.MoreThanOneBinToEdit);
                        }

                        // With exactly one pair, both sides get the new quantity; only the from
                        // side is checked against available stock.
                        if (count == 2)
                        {
                            //add the fromfillbin
                            FillBin fbfrom = existingFBs.Where(i => i.IsFrom == true).FirstOrDefault();
                            // FirstOrDefault assumes the pair contains one from fill and one to
                            // fill.
                            fbfrom.Quantity = generalQuantity.Value;
                            tli.VerifyQuantity(AppSession, this, fbfrom, db);
                            fbfrom = SaveFillBin(tli, fbfrom, db, null);
                            newList.Add(fbfrom);
                            //add the tofillbin
                            FillBin fbto = existingFBs.Where(i => i.IsFrom == false).FirstOrDefault();
                            fbto.Quantity = generalQuantity.Value;
                            fbto = SaveFillBin(tli, fbto, db, null);
                            newList.Add(fbto);
                        }
                        //add new fillbins (to and from) with the given quantity
                        else if (count == 0)
                        {
                            count = 2;//force the recalculation
                            // With no fills yet, a new pair is built on the line's default from
                            // bin and default to bin.
                            FillBin fbfrom = new FillBin() { BinRef = new EntityRef() { Id = tli.DefaultBinId }, IsFrom = true };
                            fbService.PopulateStructure(this, tli, fbfrom);
                            fbfrom.Quantity = generalQuantity.Value;
                            // The from fill is checked against stock before either fill is saved,
                            // so a failed check leaves no new rows.
                            tli.VerifyQuantity(AppSession, this, fbfrom, db);
                            fbfrom = SaveFillBin(tli, fbfrom, db, null);
                            newList.Add(fbfrom);
                            FillBin fbto = new FillBin() { BinRef = new EntityRef() { Id = tli.DefaultToBinId }, IsFrom = false };
                            fbService.PopulateStructure(this, tli, fbto);
                            fbto.Quantity = generalQuantity.Value;
                            fbto = SaveFillBin(tli, fbto, db, null);
                            newList.Add(fbto);
                        }

                    }
                    //remove instead, or remove and remove ledgers
                    else
                    {
                        // Zero or a negative quantity removes all fills for the item; they are
                        // kept in deletedList so the task can delete their ledger entries.
                        deletedList.AddRange(existingFBs);
                        // The two deletes pass Ref1 values 1 and -1, the signs that tell the two
                        // sides apart, since opposite fills are always looked up with a negated
                        // Ref1.
                        fbService.Delete(tli.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                        fbService.Delete(tli.ItemRef.Id, TranType, DocNo, -1, 0, 0);
                    }
                }
                // Cached bin lists are dropped after the database changes so they are not reused
                // in their old state.
                tli.Bins = null;
                tli.ToBins = null;

                // The line quantity is the rollup of the fills with Ref1 = 1, the from side, for
                // this item and document.
                var newQty = fbService.GetFillLineItemRollup(tli.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                tli.SetInternalQuantity(newQty, true);

                // The line is saved only after its quantity has been set from the rollup.
                tli = transferService.Save(tli);
                var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                var tsk = Task.Factory.StartNew(() =>
                {

                    // Runs on a copied session: availability is recalculated, then ledger entries
                    // of removed fills are deleted before the new fills are recorded.
                    InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);

                    if (InventoryThreadHelper.DoLedger(clone))
                    {
                        var ledg = new InventoryLedgerService(clone);
                        foreach (var fb in deletedList)
                        {
                            // Lot or serial tracked items keep their ledger per lot or serial, so
                            // each of a fill's LotOrSerials is handled instead of the fill itself.
                            if (tli.TrackLotOrSerial)
                            {
                                //if refered from multiple transfer lines with separate fills. trouble
                                foreach (var fbl in fb.LotOrSerials)
                                {
                                    ledg.Delete(this, tli, fbl);
                                }
                            }
                            else
                                ledg.Delete(this, tli, fb);
                        }
                        foreach (var fb in newList)
                        {
                            if (tli.TrackLotOrSerial)
                            {
                                foreach (var fbl in fb.LotOrSerials)
                                {
                                    ledg.Record(this, tli, fbl);
                                }
                            }
                            else
                                ledg.Record(this, tli, fb);
                        }
                    }
                });
                return tli;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        public ErrorCodeEnum AttemptFill(TransferLineItem tli, decimal displayqty)
        {
            // Lot or serial tracked lines cannot be filled automatically; the caller gets
            // ManualEntryRequired and nothing is saved.
            if(tli.TrackLotOrSerial)
            return ErrorCodeEnum.ManualEntryRequired;

            // Fills from the from location; the result code is returned even when bins were
            // produced and saved.
            var retVal = tli.AttemptToFill(AppSession, this, FromLocationRef.Id, displayqty, true,false);
            //loc is used for default bins only.
            if (tli.Bins != null && tli.Bins.Count > 0)
            {
                // Each bin that was filled is saved as a from fill together with a matching to
                // fill.
                SaveFillBinsAndLots(tli);
            }

            return retVal;
        }

        public void SetLocationRef(FillBinBase fb, int subType)
        {
            // Only the From subtype gets the from location; any other subtype value is given the
            // to location.
            if (subType == (int)LayoutSubTypeEnum.From)
                fb.LocationRef = FromLocationRef;
            else
                fb.LocationRef = ToLocationRef;
        }

		#endregion

       

        /// <summary>
        /// After the date was changed the movement start date of the inventory ledgers is updated and the date change is cleared
        /// </summary>
        internal void ChangeDateIfNecessary()
        {
            // Ledger movement start dates are only updated in SaaS mode and when the session is
            // not recording; the dirty mark is cleared in every case.
            if (SystemVariables.IsSaaS && !AppSession.IsRecording)
            {
                var invsvc = new InventoryLedgerService(this.AppSession);
                invsvc.UpdateMovementStartDateOnly(this);
            }
            _oldDate = null;
        }

        internal void UpdateAllLedgers()
        {
            // Only lines that are TransferLineItem instances take part.
            var lines = LineItems.OfType<TransferLineItem>();
            var newBins = new List<FillBinBase>();
            foreach (var tli in lines)
            {
                // Both sides are deep-cloned before Bins and ToBins are read below.
                tli.DeepCloneFillBins(false);
                tli.DeepCloneFillBins(true);
                if (tli.TrackLotOrSerial)
                {
                    // For tracked lines the ledger works per lot or serial, so the lots of every
                    // from and to bin are collected; otherwise the bins themselves.
                    newBins.AddRange(tli.Bins.SelectMany(l => l.LotOrSerials));
                    newBins.AddRange(tli.ToBins.SelectMany(l => l.LotOrSerials));
                }
                else
                {
                    newBins.AddRange(tli.Bins);
                    newBins.AddRange(tli.ToBins);
                }
            }

            // Records every collected fill; nothing is passed for deletion.
            UpdateAllLedgers(lines, null, newBins);
        }

        

        private void UpdateAllLedgers(IEnumerable<TransferLineItem> lines, List<FillBinBase> deletedBins, List<FillBinBase> newBins)
        {
            var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            var tsk = Task.Factory.StartNew(() =>
            {
                // Availability is recalculated for every item on the given lines before any ledger
                // change.
                InventoryThreadHelper.RecalcAvailWithParam(clone, lines.Select(s => s.ItemRef.Id).ToArray());

                if (InventoryThreadHelper.DoLedger(clone))
                {
                    var invsvc = new InventoryLedgerService(clone);
                    if (deletedBins != null)
                    {
                        foreach (var fb in deletedBins)
                        {

                            // Each fill is matched to its line by item id; since an item appears
                            // on only one line, the first match is that line, and fills whose item
                            // has no line are skipped.
                            var tli = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id).FirstOrDefault();
                            if (tli != null)
                                invsvc.Delete(this, tli, fb);
                        }
                    }
                    if (newBins != null)
                    {
                        foreach (var fb in newBins)
                        {
                            var tli = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id).FirstOrDefault();
                            if (tli != null)
                                invsvc.Record(this, tli, fb);
                        }
                    }
                }
            });

        }

        public void DeleteFillBin(TransferLineItem tli, int fbId, DBConn db = null, bool deleteOpposites = true)
        {
            if (IsReadOnly)
            {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }
            // When the caller passes a connection it is reused, and the background recalculation
            // is left to that caller; newdb records which case applies.
            bool newdb = db == null;
            if (newdb) db = AppSession.GetDBContext();
            var fbService = new FillBinService(AppSession);
            var tliService = new TransferLineItemService(AppSession);
            fbService.DB = db;
            tliService.DB = db;
            // The fill is loaded before its row is deleted so its data can seed the opposite
            // search and the ledger deletion.
            var fillBin = fbService.Load(fbId);
            try
            {
                // Removes the fill row itself by id.
                db.ExecNonQuery(String.Format("DELETE FROM tblItemLot WHERE ItemLotID={0}", fbId));


                var deletedFBs = new List<FillBin>();
                List<FillBin> opposites = null;
                // The opposite side is only cleared when asked; the save methods pass false
                // because they rebalance the opposite side themselves afterwards.
                if (deleteOpposites)
                {
                    var fb = new FillBin();
                    ReflectionHelper.CopyCommonProperties(fillBin, fb);
                    fb.BinRef = new EntityRef() { Id = fillBin.Id }; ;
                    // A zero quantity makes GetAndComputeOppositeBins take its zero branch, which
                    // puts every opposite fill into deletedFBs and returns an empty list.
                    fb.Quantity = 0;
                    opposites = GetAndComputeOppositeBins(tli, fb, db, deletedFBs);
                }
                // Removes the opposite fills collected above.
                foreach (var f in deletedFBs)
                {
                    db.ExecNonQuery(String.Format("DELETE FROM tblItemLot WHERE ItemLotID={0}", f.Id));
                }
                if (opposites != null)
                {
                    foreach (var f in opposites)
                    {
                        SaveFillBin(tli, f, db);
                    }
                }

                //Items Available
                decimal sum = fbService.GetFillLineItemRollup(tli.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                // The from-side rollup after the deletes becomes the line quantity, both in memory
                // and in the line row.
                tli.SetInternalQuantity( sum, true);
                tliService.UpdateSingle(tli.Id, sum, "Quantity");


                // Cached bin lists are dropped because they no longer match the database.
                tli.ToBins = null;
                tli.Bins = null;
                
                // Only a call that opened its own connection starts the availability and ledger
                // task; nested calls rely on their caller's task.
                if (newdb)
                {
                    var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    var tsk = Task.Factory.StartNew(() =>
                    {
                        //availtoqty form QA.  commitqty here.
                        InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);
                        if (InventoryThreadHelper.DoLedger(clone))
                        {
                            var ledgerService = new InventoryLedgerService(clone);
                            // The deleted fill and its deleted opposites lose their ledger
                            // entries; any opposites that were re-saved are recorded again.
                            ledgerService.Delete(this, tli, fillBin);
                            foreach (var f in deletedFBs)
                            {
                                ledgerService.Delete(this, tli, f);
                            }
                            if (opposites != null)
                            {
                                foreach (var f in opposites)
                                {
                                    ledgerService.Record(this, tli, f);
                                }
                            }
                        }
                    });
                }
            }
            catch
            {
                // Rollback only happens on a connection this call opened and only when a
                // transaction is active.
                if (db.HasTransaction && newdb) { db.RollBackTransaction(); }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        public bool DeleteFillLotOrSerial(TransferLineItem tli, int fillLotId, DBConn dbpassed = null, bool deleteOpposites = true)
        {
            if (IsReadOnly)
            {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }
            // Same ownership rule as DeleteFillBin: a passed connection is reused, and no
            // background task is started for it.
            bool newdb = dbpassed == null;
            DBConn db;
            if (newdb) db = AppSession.GetDBContext(); else db = dbpassed;
            var binService = new FillBinService(AppSession);
            var tliService = new TransferLineItemService(AppSession);
            var lotOrSerSvc = new DocFillLotOrSerialService(this.AppSession);
            lotOrSerSvc.DB = db;
            tliService.DB = db;
            binService.DB = db;
            var fLotService = new FillLotOrSerialService(this.AppSession);
            fLotService.DB = db;
            // Loaded before deletion so its item, bin, refs and lot number are still known
            // afterwards.
            var filot = lotOrSerSvc.Load(fillLotId);

            try
            {
                // Removes the lot or serial fill row itself by id.
                db.ExecNonQuery(String.Format("DELETE FROM tblItemLotNumbers WHERE ILNoID={0}", fillLotId));

                var deletedLotsSers = new List<FillLotOrSerial>();
                List<DocFillLotOrSerial> opposites = null;
                // A zero-quantity copy makes GetAndComputeOppositeLots mark every opposite fill
                // with the same lot number and negated Ref1 for deletion.
                if (deleteOpposites)
                {
                    var fLos = new DocFillLotOrSerial();
                    ReflectionHelper.CopyCommonProperties(filot, fLos);
                    // The bin id is carried over explicitly; the existing comment notes it is not
                    // stored in the lot number table.
                    fLos.BinRef = new EntityRef() { Id = filot.BinRef.Id }; //not in tblItemLotNumber              
                    fLos.Quantity = 0;
                    opposites = GetAndComputeOppositeLots(tli, fLos, db, deletedLotsSers);
                }
                foreach (var d in deletedLotsSers)
                {
                    db.ExecNonQuery(String.Format("DELETE FROM tblItemLotNumbers WHERE ILNoID={0}", d.Id));
                }
                if (opposites != null)
                {
                    foreach (var f in opposites)
                    {
                        SaveFillLotOrSerial(tli, f, db);
                    }
                }

                //Recalc for the fill-out form
                decimal sum = 0;

                // When no lot rows remain in this bin for the item, the bin fill is deleted too;
                // otherwise its quantity is reset to the sum of its remaining lots.
                if (GetCountOfFillLotOrSerial(filot.ItemRef.Id, filot.BinRef.Id, db) == 0)
                {
                    binService.Delete(filot.ItemRef.Id, TranType, DocNo, filot.BinRef.Id);
                    if (tli.Bins != null)
                    {
                        foreach (var i in tli.Bins)
                        {
                            // Removes the deleted lot from the in-memory from bins so they match
                            // the database.
                            i.LotOrSerials.RemoveAll(l => l.Id == fillLotId);
                        }
                    }
                }
                else
                {
                    var fBinRoll = binService.Load(filot.ItemRef.Id, TranType, DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id);
                    //for display purposes
                    sum = fLotService.GetFillBinRollup(filot.ItemRef.Id, TranType, DocNo, filot.Ref1, filot.Ref2, filot.Ref3, filot.BinRef.Id);
                    // A bin that held lots of 4 and 6 and lost the 6 is updated to 4.
                    binService.UpdateSingle(fBinRoll.Id, sum, "Quantity");
                }
                // The bins of the deleted opposite lots get the same treatment: deleted when
                // empty, otherwise re-totalled from their lots.
                foreach (var lot in deletedLotsSers)
                {
                    if (GetCountOfFillLotOrSerial(filot.ItemRef.Id, lot.BinRef.Id, db) == 0)
                    {
                        binService.Delete(filot.ItemRef.Id, TranType, DocNo, lot.BinRef.Id);

                        if (tli.Bins != null)
                        {
                            foreach (var fb in tli.Bins)
                            {
                                fb.LotOrSerials.RemoveAll(l => l.Id == fillLotId);
                            }
                        }
                    }
                    else
                    {
                        var fBinRoll = binService.Load(lot.ItemRef.Id, TranType, DocNo, lot.Ref1, lot.Ref2, lot.Ref3, lot.BinRef.Id);
                        //for display purposes
                        sum = fLotService.GetFillBinRollup(lot.ItemRef.Id, TranType, DocNo, lot.Ref1, lot.Ref2, lot.Ref3, lot.BinRef.Id);
                        binService.UpdateSingle(fBinRoll.Id, sum, "Quantity");
                    }
                }
                // Line quantity is rebuilt from the from-side rollup after all lot and bin
                // changes.
                sum = binService.GetFillLineItemRollup(tli.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                // The stored line quantity is the rollup's absolute value times the factor for
                // this transaction type.
                var itemLineSum = Math.Abs(sum) * ConversionsHelper.GetFillItemLineFactor(TranType);
                tliService.UpdateSingle(tli.Id, itemLineSum, "Quantity");

                // The in-memory line quantity is converted to display units with the line's unit
                // conversion rate before the same factor is applied.
                tli.SetInternalQuantity( ConversionsHelper.GetDisplayQty(tli.UomConversionRate, sum) * ConversionsHelper.GetFillItemLineFactor(TranType), true);

                tli.ToBins = null;
                tli.Bins = null;
                
                // The background task runs only for a call that owns its connection and only for
                // item types that track quantity.
                if (newdb && ConversionsHelper.IsTrackQuantityType(tli.ItemType))
                {
                    var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    var tsk = Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);
                        if (InventoryThreadHelper.DoLedger(clone))
                        {
                            var ledgerService = new InventoryLedgerService(clone);
                            // Deletes ledger entries for the removed lot and its removed
                            // opposites, then records any opposites that were re-saved.
                            ledgerService.Delete(this, tli, filot);
                            foreach (var l in deletedLotsSers)
                            {
                                ledgerService.Delete(this, tli, l);
                            }
                            if (opposites != null)
                            {
                                foreach (var f in opposites)
                                {
                                    ledgerService.Record(this, tli, f);
                                }
                            }
                        }
                    });
                }
            }
            catch
            {
                if (db.HasTransaction && newdb) { db.RollBackTransaction(); }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            // Returns true whenever no exception was thrown.
            return true;
        }
        private int GetCountOfFillLotOrSerial(int itemId, int binId, DBConn db)
        {
            int count = 0;
            try
            {
                // Counts lot or serial rows for one item and bin within this transfer's type and
                // document number.
                var sql = String.Format("SELECT  count(*) FROM tblItemLotNumbers  WHERE ILNoItemID={0} AND ILNoTxnTypeID={1} AND ILNoSourceID={2} AND ILNoBinID={3}", itemId, (int)TranType, DocNo, binId);
                //if tracking might be empty so hard coded so it won't fail on the query
                count = Convert.ToInt32(db.ExecScalar(sql));

            }
            catch
            {
                throw;
            }
            return count;
        }

        public bool DeleteLine(int lineId)
        {
            if (IsReadOnly)
            {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }

            var db = AppSession.GetDBContext();
            // The id must match a line on this transfer; the cast assumes it is a
            // TransferLineItem.
            var linetodelete = (TransferLineItem)LineItems.Where(i => i.Id == lineId).FirstOrDefault();

            // Kept so the lines after the deleted one can be renumbered.
            var lno = linetodelete.LineNo;
            // Fills are loaded before the line row is deleted so the background task can still
            // remove their ledger entries.
            linetodelete.GetAndPopulateFillBin(this, 0, 0, 0, AppSession, db);
            try
            {
                // Only the line row is deleted here; fill rows are not touched by this method.
                db.ExecNonQuery(String.Format("delete from tblTransferItem where TfrItemID = {0}", linetodelete.Id));
                LineItems.Remove(linetodelete);
                foreach (var li in LineItems)
                {
                    if (li.LineNo > lno)
                    {
                        li.LineNo--;
                        db.ExecNonQuery(String.Format("update tblTransferItem set TfrItemSeqNo={0} where TfrItemID={1}", li.LineNo, li.Id));
                    }
                }

                var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                var tsk = Task.Factory.StartNew(() =>
                {
                    // Availability for the removed item is recalculated, then ledger entries of
                    // all its from and to fills are deleted.
                    InventoryThreadHelper.RecalcAvailWithParam(linetodelete.ItemRef.Id, clone);
                    if (InventoryThreadHelper.DoLedger(clone))
                    {
                        var service = new InventoryLedgerService(clone);
                        foreach (var fb in linetodelete.Bins)
                        {
                            if (linetodelete.TrackLotOrSerial)
                            {
                                foreach (var fbl in fb.LotOrSerials)
                                {
                                    service.Delete(this, linetodelete, fbl);
                                }
                            }
                            else
                                service.Delete(this, linetodelete, fb);
                        }
                        foreach (var fb in linetodelete.ToBins)
                        {
                            if (linetodelete.TrackLotOrSerial)
                            {
                                foreach (var fbl in fb.LotOrSerials)
                                {
                                    service.Delete(this, linetodelete, fbl);
                                }
                            }
                            else
                                service.Delete(this, linetodelete, fb);
                        }
                    }
                });
                
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }
        /// <summary>
        /// Saves a lot or serial fill; if the bin or number was changed the existing one is removed and applied again
        /// </summary>
        /// <param name="excludedProperties"></param>
        /// <returns></returns>
        public DocFillLotOrSerial SaveFillLotOrSerial(TransferLineItem tli, DocFillLotOrSerial fblot, string[] excludedProperties = null)
        {
            // This public overload opens its own connection and closes it in the finally block;
            // nested saves and deletes receive it.
            var db = AppSession.GetDBContext();
            var fLotService = new FillLotOrSerialService(AppSession);
            fLotService.DB = db;
            //duplicating for the lots because they need gone too.
            var deletedFBs = new List<FillBinBase>();
            try
            {
                // The same lot number may appear only once per item, document, refs and bin; the
                // fill's own id is excluded so re-saving it passes.
                if (!fLotService.IsUniqueFillLotOrSerial(tli.ItemRef.Id, tli.TranType, tli.DocNo, fblot.Ref1, fblot.Ref2, fblot.Ref3, fblot.BinRef.Id, fblot.LotOrSerialNo, fblot.Id))
                {
                    throw new Exception(Resources.ValidationErrors.DuplicateItem);
                }
                if (fblot.IsFrom)
                    tli.VerifyQuantity(AppSession, this, fblot, db);//don't verify the second one

                //edit existing lotorserial
                if (fblot.Id != 0)
                {
                    // The stored version is compared with the incoming values to find out whether
                    // the bin or the lot number was changed.
                    var lot = fLotService.Load(fblot.Id);
                    if (lot.BinRef.Id != fblot.BinRef.Id)//bin was changed
                    {
                        var fbService = new FillBinService(AppSession) { DB = db };
                        // The bin fill that holds the stored lot, found by item, document, refs
                        // and old bin id.
                        var deletedFB = fbService.Load(lot.ItemRef.Id, TranType, DocNo, lot.Ref1, lot.Ref2, lot.Ref3, lot.BinRef.Id);

                        //delete this bin and opposite bin
                        DeleteFillBin(tli, deletedFB.Id, db, false);
                        // Recorded so the background task deletes its ledger entries.
                        deletedFBs.Add(deletedFB);
                        fblot.Id = 0;//we deleted it so we need to add it again

                    }
                    else if (fblot.LotOrSerialNo != lot.LotOrSerialNo)//bin was not changed but the number was, ie. some lot.. oops bad. just don't change once created
                    {
                        //delete from item and from oppoiste bin
                        DeleteFillLotOrSerial(tli, lot.Id, db, false);
                        // The old lot and every opposite lot with the same number and negated Ref1
                        // are removed, since the lot number itself changed.
                        deletedFBs.Add(lot);
                        var oppositelots = fLotService.List(GetFilterForOppositeBinOrLots(tli.ItemRef.Id, TranType, DocNo, -lot.Ref1, lot.LotOrSerialNo));
                        foreach (var oLot in oppositelots)
                        {
                            DeleteFillLotOrSerial(tli, oLot.Id, db, false);
                            deletedFBs.Add(oLot);
                        }
                        fblot.Id = 0;
                    }
                }

                // Saves the fill through the private overload on the shared connection.
                SaveFillLotOrSerial(tli, fblot, db);
                //each time we save a bin we need to check and see how much we saved compared to how much we should of saved

                var deletedLotsSers = new List<FillLotOrSerial>();
                // The opposite side is balanced only after this fill has been saved; the method
                // may also adjust this fill's quantity and mark it dirty.
                var opposites = GetAndComputeOppositeLots(tli, fblot, db, deletedLotsSers);
                if (fblot.IsDirty)
                {
                    //qty was changed by the oppisite bin method
                    SaveFillLotOrSerial(tli, fblot, db);
                }
                //deleting opposites bins
                foreach (var f in deletedLotsSers)
                {
                    // Opposite lots whose quantity fell to zero are deleted without touching their
                    // own opposites.
                    DeleteFillLotOrSerial(tli, f.Id, db, false);
                }
                // Added to the ledger deletion list together with any lots removed by a bin or
                // number change above.
                deletedFBs.AddRange(deletedLotsSers);
                //save the fillbins that the opposite method set the qty for
                foreach (var f in opposites)
                {
                    SaveFillLotOrSerial(tli, f, db);
                }
                // Cached bin lists are dropped because they no longer match the database.
                tli.Bins = null;
                tli.ToBins = null;

                // Ledger work runs on a copied session: deleted fills first, then the saved fill
                // and its rebalanced opposites are recorded.
                var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                var tsk = Task.Factory.StartNew(() =>
                {

                    InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);
                    if (InventoryThreadHelper.DoLedger(clone))
                    {
                        //delete the ledgers of the removed fills, record the saved one and the opposites the opposite method set the qty for
                        List<FillLotOrSerial> ledgersToSave = new List<FillLotOrSerial>();
                        ledgersToSave.Add(fblot);
                        ledgersToSave.AddRange(opposites);
                        var ledgerService = new InventoryLedgerService(clone);
                        foreach (var fb in deletedFBs)
                        {

                            ledgerService.Delete(this, tli, fb);

                        }
                        foreach (var fb in ledgersToSave)
                        {

                            ledgerService.Record(this, tli, fb);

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
            return fblot;
        }
        public FillBin SaveFillBin(TransferLineItem tli, FillBin fb, string[] excludedProperties = null)
        {
            var db = AppSession.GetDBContext();

            var binService = new FillBinService(AppSession);
            binService.DB = db;
            FillBin deletedBin = null;
            try
            {
                // Rejects a second fill with the same item, document, refs and bin; the fill's own
                // id is excluded.
                if (!binService.IsUniqueFillBin(tli.ItemRef.Id, tli.TranType, tli.DocNo, fb.Ref1, fb.Ref2, fb.Ref3, fb.BinRef.Id, fb.Id))
                {
                    throw new Exception(Resources.ValidationErrors.DuplicateItem);
                }

                // For an existing fill, the stored row shows whether the bin was moved.
                if (fb.Id != 0)
                {
                    var ofb = binService.Load(fb.Id);
                    if (ofb.BinRef.Id != fb.BinRef.Id)//bin was changed
                    {
                        // The old fill is deleted without its opposites, since
                        // GetAndComputeOppositeBins rebalances the other side below.
                        DeleteFillBin(tli, ofb.Id, db, false);
                        //when changing the bin the user no longer intends to modify the lot or from fill bin... they want it to be new
                        //this may cause issues with updating the ledger
                        deletedBin = ofb;
                        // Id 0 makes the next save insert a new row for the new bin.
                        fb.Id = 0;
                    }
                }

                // Saves on the shared connection; the returned fill holds the quantity as
                // converted after the save.
                fb = SaveFillBin(tli, fb, db, excludedProperties);

                var deletedFBins = new List<FillBin>();
                // A new from fill of 5 with no opposite gives a surplus of 5, so a new to fill of
                // 5 is built on the line's default to bin and returned for saving.
                var opposites = GetAndComputeOppositeBins(tli, fb, db, deletedFBins);
                // IsDirty is set only when the opposite computation changed this fill's quantity
                // after a stock check.
                if (fb.IsDirty)
                {
                    //qty was changed by the oppisite bin method
                    fb = SaveFillBin(tli, fb, db, excludedProperties);
                }
                //deleting opposites bins
                foreach (var f in deletedFBins)
                {
                    // Opposite fills reduced to zero are deleted without cascading to their own
                    // opposites.
                    DeleteFillBin(tli, f.Id, db, false);
                }
                //save the fillbins that the opposite method set the qty for
                foreach (var f in opposites)
                {
                    // Opposites that were created or resized are saved.
                    SaveFillBin(tli, f, db, excludedProperties);
                }



                // Cached bin lists are dropped because they no longer match the database.
                tli.ToBins = null;
                tli.Bins = null;

                var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                var tsk = Task.Factory.StartNew(() =>
                {

                    InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);
                    if (InventoryThreadHelper.DoLedger(clone))
                    {
                        var invsvc = new InventoryLedgerService(clone);
                        // A fill that was moved to another bin has its old ledger entry deleted
                        // before the new one is recorded.
                        if (deletedBin != null)
                        {
                            invsvc.Delete(this, tli, deletedBin);
                        }
                        // The saved fill is recorded first, then deleted opposites are removed and
                        // updated opposites recorded.
                        invsvc.Record(this, tli, fb);
                        foreach (var f in deletedFBins)
                        {
                            invsvc.Delete(this, tli, f);
                        }
                        foreach (var f in opposites)
                        {
                            invsvc.Record(this, tli, f);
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
            return fb;
        }

        internal void RunAfterSaveProcs(bool isNew)
        {
            if (isNew)
            {
                // For a new transfer the document number sequence is advanced past this DocNo.
                var dh = new DocNoHelper(AppSession);
                dh.SetNextDocNo(TranType, DocNo);
            }
            else
            {
                // IsNew is cleared only in the branch for existing transfers.
                IsNew = false;
            }

            var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            var tsk = Task.Factory.StartNew(() =>
            {
                AlertService svc = new AlertService(clone);
                // The alert trigger is Create for new transfers and Modify otherwise; the task is
                // not awaited.
                RunAlertAfterEnum when = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                svc.ProcessAlert(this, TranType, when);
            });

        }

        /// <summary>
        /// given the quantity of this object it will add to or subtract from the quantity of this item at the opposite location and sets back into the object for you
        /// </summary>
        /// <param name="tli"></param>
        /// <param name="fbLot"></param>
        /// <param name="db"></param>
        /// <param name="deletedBins"></param>
        /// <returns></returns>
        private List<DocFillLotOrSerial> GetAndComputeOppositeLots(TransferLineItem tli, DocFillLotOrSerial fbLot, DBConn db, List<FillLotOrSerial> deletedBins)
        {
            List<DocFillLotOrSerial> _DocFillLotOrSerials = new List<DocFillLotOrSerial>();
            var service = new DocFillLotOrSerialService(AppSession);
            service.DB = db;
            // Opposite lots share the item, transaction type, document and lot number, and carry
            // the negated Ref1.
            var fLotList = service.List(GetFilterForOppositeBinOrLots(fbLot.ItemRef.Id, TranType, DocNo, -fbLot.Ref1, fbLot.LotOrSerialNo));

            // Surplus = this fill's magnitude minus the sum of opposite magnitudes: 10 against
            // opposites of 4 and 3 gives 3, which must be added to the other side.
            decimal qtyDeFacto = Math.Abs(fbLot.Quantity);
            foreach (var existingFBin in fLotList)
            {
                qtyDeFacto -= Math.Abs(existingFBin.Quantity);
            }
            if (fbLot.Quantity == 0)//editted a fill item to be zero but has already been applied
            {
                deletedBins.AddRange(fLotList);
            }
            else if (qtyDeFacto > 0)//new trxn with no oppositbins, or new item but still contains both to and from bins after edittingthe qty, ie. adding to SI's and PO's
            {
                // The last listed opposite takes the whole surplus; when there is none, a new one
                // is built from this fill.
                var lastFB = fLotList.LastOrDefault();
                if (lastFB == null)
                {
                    lastFB = new DocFillLotOrSerial();
                    ReflectionHelper.CopyCommonProperties(fbLot, lastFB);
                    lastFB.BinRef = new EntityRef() { Id = fbLot.Id }; //not in tblItemLotNumber
                    lastFB.Id = 0;
                    lastFB.Quantity = 0;
                    // The new opposite mirrors the side, negates Ref1 and goes to the line's
                    // default bin on its side.
                    lastFB.IsFrom = !fbLot.IsFrom;

                    lastFB.Ref1 = -fbLot.Ref1;
                    if (lastFB.IsFrom)
                    {
                        lastFB.BinRef.Id = tli.DefaultBinId;
                    }
                    else
                    {
                        lastFB.BinRef.Id = tli.DefaultToBinId;
                    }
                }

                // Kept before adjustment so it can be restored if the stock check below moves
                // quantity.
                decimal oppositeQty = Math.Abs(lastFB.Quantity);
                // The surplus moves the opposite away from zero: subtracted on a from fill, added
                // on a to fill, so a from fill of -4 with surplus 3 becomes -7.
                if (lastFB.IsFrom)
                    lastFB.Quantity = lastFB.Quantity - qtyDeFacto;
                else
                    lastFB.Quantity = lastFB.Quantity + qtyDeFacto;

                // Only when this fill is on the to side is the opposite, a from fill, checked
                // against stock.
                if (!fbLot.IsFrom)
                {
                    var movedQty = tli.VerifyQuantity(AppSession, this, lastFB, oppositeQty,lastFB.LotOrSerialNo, lastFB.BinRef.Id, db);
                    if (movedQty > 0)
                    {

                        // When the check moves quantity, the opposite is set back to its earlier
                        // magnitude, this fill's quantity is shifted by the difference, and
                        // IsDirty tells the caller to save it again.
                        decimal diff = (Math.Abs(fbLot.Quantity) - oppositeQty);
                        lastFB.Quantity = (oppositeQty);
                        fbLot.Quantity = fbLot.Quantity + diff;
                        fbLot.IsDirty = true;
                    }
                }

                // The adjusted or new opposite is returned for saving.
                _DocFillLotOrSerials.Add(lastFB);
                
            }
            else if (qtyDeFacto < 0)//now we are back to negative for toitem
            {//don't need to check verify on the otherside because we are only recording -- to delete.
                // The other side holds too much, so opposites are shrunk starting from the highest
                // Id. This fill at 5 against Ids 1 (4) and 2 (3) gives -2; Id 2 shrinks from 3 to
                // 1 and the loop stops.
                foreach (var eFbin in fLotList.OrderBy(o => o.Id).Reverse())
                {

                    var qtyNeeded = Math.Abs(qtyDeFacto);
                    decimal qtyfound = 0;
                    // A larger opposite is reduced by the needed amount only; one equal to or
                    // smaller than the need is zeroed.
                    if (qtyNeeded < Math.Abs(eFbin.Quantity))
                    {
                        qtyfound = qtyNeeded;
                        if (eFbin.IsFrom)
                            eFbin.Quantity = eFbin.Quantity + qtyNeeded;
                        else
                            eFbin.Quantity = eFbin.Quantity - qtyNeeded;
                    }
                    else if (qtyNeeded > Math.Abs(eFbin.Quantity))
                    {
                        qtyfound = Math.Abs(eFbin.Quantity);
                        eFbin.Quantity = 0;
                    }
                    else
                    {
                        qtyfound = Math.Abs(eFbin.Quantity);
                        eFbin.Quantity = 0;
                    }
                    // Zeroed opposites are handed back for deletion; partly reduced ones are
                    // returned for saving.
                    if (eFbin.Quantity == 0)
                    {
                        deletedBins.Add(eFbin);
                    }
                    else
                    {
                        _DocFillLotOrSerials.Add(eFbin);
                    }
                    qtyDeFacto += qtyfound;
                    // Stops once the excess has been used up, leaving older opposites untouched.
                    if (qtyDeFacto >= 0)
                        break;
                }

            }
            else//found two bins that we need to combine.
            {
                // Totals already match, so the opposites are returned unchanged to be saved again.
                _DocFillLotOrSerials.AddRange(fLotList);
            }
            return _DocFillLotOrSerials;
        }

        private List<FillBin> GetAndComputeOppositeBins(TransferLineItem tli, FillBin fb, DBConn db, List<FillBin> deletedBins)
        {
            List<FillBin> opposites = new List<FillBin>();
            var fbService = new FillBinService(AppSession);
            fbService.DB = db;
            var filters = new List<FilterField>();
            // An empty lot number adds no lot filter, so every opposite bin fill of the item with
            // the negated Ref1 is found.
            var fbList = fbService.List(GetFilterForOppositeBinOrLots(fb.ItemRef.Id, TranType, DocNo, -fb.Ref1, ""));

            // Same balance as for lots: a fill of 6 against opposites of 2 and 2 gives a surplus
            // of 2.
            decimal qtyDeFacto = Math.Abs(fb.Quantity);
            foreach (var existingFBin in fbList)
            {
                qtyDeFacto -= Math.Abs(existingFBin.Quantity);
            }
            // A zero quantity marks every opposite for deletion and returns no opposites;
            // DeleteFillBin relies on this.
            if (fb.Quantity == 0)//editted a fill item to be zero but has already been applied
            {
                deletedBins.AddRange(fbList);
            }
            else if (qtyDeFacto > 0)//new trxn with no oppositbins, or new item but still contains both to and from bins after edittingthe qty, ie. adding to SI's and PO's
            {
                // The last listed opposite absorbs the surplus; without one, a mirrored fill on
                // the line's default bin for the other side is built.
                var lastFB = fbList.LastOrDefault();
                if (lastFB == null)
                {
                    lastFB = new FillBin();
                    ReflectionHelper.CopyCommonProperties(fb, lastFB);
                    lastFB.BinRef = new EntityRef() { Id = fb.Id }; //not in tblItemLotNumber
                    lastFB.Id = 0;
                    lastFB.Quantity = 0;
                    lastFB.IsFrom = !fb.IsFrom;
                    lastFB.Ref1 = -fb.Ref1;
                    if (lastFB.IsFrom)
                    {
                        lastFB.BinRef.Id = tli.DefaultBinId;
                    }
                    else
                    {
                        lastFB.BinRef.Id = tli.DefaultToBinId;
                    }
                }

                // Kept before adjustment so it can be restored if the stock check moves quantity.
                decimal oppositeQty = Math.Abs(lastFB.Quantity);
                // From fills grow by subtraction and to fills by addition, moving each away from
                // zero by the surplus.
                if (lastFB.IsFrom)
                    lastFB.Quantity = lastFB.Quantity - qtyDeFacto;
                else
                    lastFB.Quantity = lastFB.Quantity + qtyDeFacto;

                // Only a change on the to side triggers the stock check on the from-side opposite.
                if (!fb.IsFrom)
                {
                    var movedQty = tli.VerifyQuantity(AppSession, this, lastFB, oppositeQty, "", lastFB.BinRef.Id, db);
                    if (movedQty > 0)
                    {

                        decimal diff = (Math.Abs(fb.Quantity) - oppositeQty);
                        lastFB.Quantity = (oppositeQty);
                        fb.Quantity = fb.Quantity + diff;
                        fb.IsDirty = true;
                    }
                }

                opposites.Add(lastFB);

            }
            else if (qtyDeFacto < 0)//now we are back to negative for toitem
            {//don't need to check verify on the otherside because we are only recording -- to delete.
                // Excess on the other side is removed starting with the highest Id, shrinking or
                // zeroing each opposite until the excess is covered.
                foreach (var eFbin in fbList.OrderBy(o => o.Id).Reverse())
                {

                    var qtyNeeded = Math.Abs(qtyDeFacto);
                    decimal qtyfound = 0;
                    if (qtyNeeded < Math.Abs(eFbin.Quantity))
                    {
                        qtyfound = qtyNeeded;
                        if (eFbin.IsFrom)
                            eFbin.Quantity = eFbin.Quantity + qtyNeeded;
                        else
                            eFbin.Quantity = eFbin.Quantity - qtyNeeded;
                    }
                    else if (qtyNeeded > Math.Abs(eFbin.Quantity))
                    {
                        qtyfound = Math.Abs(eFbin.Quantity);
                        eFbin.Quantity = 0;
                    }
                    else
                    {
                        qtyfound = Math.Abs(eFbin.Quantity);
                        eFbin.Quantity = 0;
                    }
                    // Zeroed opposites go to the caller's delete list; reduced ones are returned
                    // for saving.
                    if (eFbin.Quantity == 0)
                    {
                        deletedBins.Add(eFbin);
                    }
                    else
                    {
                        opposites.Add(eFbin);
                    }
                    qtyDeFacto += qtyfound;
                    if (qtyDeFacto >= 0)
                        break;
                }

            }
            else//found two bins that we need to combine.
            {
                // Totals already match, so the opposites are returned as they are.
                opposites.AddRange(fbList);
            }
            return opposites;
        }

        private List<FilterField> GetFilterForOppositeBinOrLots(int itemId, RecordTypeEnum tranType, int docNo, int ref1, string lotNo)
        {
            // All filters are hidden equality filters; callers pass the negated Ref1 of the fill
            // whose opposites they want.
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)tranType).ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = ref1.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            // The lot number filter is added only for a non-empty value, which separates lot
            // lookups from bin lookups.
            if (!string.IsNullOrEmpty(lotNo))
            {
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = lotNo, Operator = FilterOpEnum.ncEqualTo });
            }
            return filters;
        }

        private void SaveFillBinsAndLots(TransferLineItem tli)
        {
            DBConn db = AppSession.GetDBContext();

            try
            {

                // The to-side list is rebuilt from scratch, one entry per from bin.
                tli.ToBins = new List<FillBin>();
                #region From and To Fill Bin
                //This is for Edit Mode where user has added, removed or changed existing From bin.
                //1. Add From fillbin
                //2. Create a To fill bin
                //3. Deduct from default from bin i.e. auto fill
                //4. Set to number
                foreach (var fillBin in tli.Bins)
                {
                    // Every bin produced by the fill is saved as a from fill.
                    fillBin.IsFrom = true;  
                    // The private overload saves without balancing opposites, so the matching to
                    // fill is created here instead.
                    SaveFillBin(tli, fillBin, db);

                    // The to fill copies the from fill, goes to the line's default to bin and is
                    // inserted as a new row.
                    FillBin newFB = new FillBin();
                    ReflectionHelper.CopyCommonProperties(fillBin, newFB);
                    newFB.BinRef = new EntityRef() { Id = tli.DefaultToBinId };
                    newFB.Id = 0;
                    newFB.IsFrom = false;
                    tli.ToBins.Add(newFB);
                    SaveFillBin(tli, newFB, db);

                    //create a corresponding lot
                    if (fillBin.LotOrSerials != null)
                    {
                        // Each from lot gets a to lot in the new to bin.
                        newFB.LotOrSerials = new List<FillLotOrSerial>();
                        foreach (var lof in fillBin.LotOrSerials)
                        {
                            var docfrom = new DocFillLotOrSerial();
                            // Marked as from before copying so the copy is saved on the from side.
                            lof.IsFrom = true;
                            ReflectionHelper.CopyCommonProperties(lof, docfrom);
                            SaveFillLotOrSerial(tli, docfrom, db);
                            // Ref1 is read after the save, which populates the fill structure.
                            var dfsRef1 = docfrom.Ref1;
                            lof.Ref1 = docfrom.Ref1; //same for both from and opposite.

                            var docto = new DocFillLotOrSerial();
                            ReflectionHelper.CopyCommonProperties(lof, docto);
                            docto.BinRef = newFB.BinRef;
                            docto.IsFrom = false;
                            docto.Id = 0;
                            // The negated Ref1 pairs the to lot with its from lot, which is how
                            // the opposite lookups find it.
                            docto.Ref1 = -(dfsRef1);
                            newFB.LotOrSerials.Add(docto);
                            SaveFillLotOrSerial(tli, docto, db);
                        }
                    }

                }

                //clone these with references to the from and to indexes
                //clone with a reordered Idx where ids are replaces with indexes
                //if to then replace the bins collection with the new location crossreferenced.
                var toclones = tli.DeepCloneFillBins(false);
                // Copies are taken before Bins and ToBins are cleared, and the background task
                // records ledgers from these copies.
                var fromclones = tli.DeepCloneFillBins(true);
                 tli.ToBins = null;
                 tli.Bins = null;
                 
                var clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                var tsk = Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(tli.ItemRef.Id, clone);
                    if (InventoryThreadHelper.DoLedger(clone))
                    {
                        var invsvc = new InventoryLedgerService(clone);
                        // Records the from copies first, then the to copies; tracked items are
                        // recorded per lot or serial.
                        for (int i = 0; i < 2; i++)
                        {
                            List<FillBin> bins; if (i == 0) { bins = fromclones; } else { bins = toclones; }
                            foreach (var f in bins)
                            {
                                if (tli.TrackLotOrSerial)
                                {
                                    foreach (var fl in f.LotOrSerials)
                                    {
                                        invsvc.Record(this, tli, fl);
                                    }
                                }
                                else
                                    invsvc.Record(this, tli, f);
                            }
                        }
                    }
                });

                #endregion
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }





        /// <summary>
        /// Really just a way to get the client to wait until we are done. caller to SaveFillBin/SaveFillLot waits for this to end
        /// </summary>
        /// <param name="tli"></param>
        public ErrorCodeEnum SaveAOMTransferFillBinsAndLotOrSerials(TransferLineItem tli, decimal displayqty, DBConn db, object doc, RecordTypeEnum type)
        {
            // A FillBin goes to the bin save and any other type is treated as a lot or serial
            // fill; passing the connection selects the overloads that use it.
            if (type == RecordTypeEnum.FillBin)
            {
                SaveFillBin( tli, (FillBin) doc,db);
            }
            else
            {
                SaveFillLotOrSerial(tli, (DocFillLotOrSerial) doc,db);
            }
            // Returns None whenever no exception was thrown.
            return ErrorCodeEnum.None;
        }
        private void PopulateTransferLineItem(TransferLineItem TI, int itemId)
        {
            try
            {
                var itemService = new ItemHasQuantityService(AppSession);
                // The item supplies the name, description, unit, image, type, tracking flag and
                // manufacturer part number copied onto the line.
                var item = itemService.Load(itemId);
                TI.DocNo = DocNo;
                TI.ItemRef = new EntityRef { Id = itemId, Name = item.FullName };
                TI.Description = item.Description;
                TI.UomRef = item.UomRef;
                TI.ImageFile = item.ImageFile;
                TI.ItemType = item.Type;
                TI.TrackLotOrSerial = item.TrackLotOrSerial;
                // Default bins are taken separately for the from and to locations, which must be
                // set before lines are added.
                TI.DefaultBinId = itemService.GetDefaultBinId(item.Id, FromLocationRef.Id);
                TI.DefaultToBinId = itemService.GetDefaultBinId(item.Id, ToLocationRef.Id);
                TI.ManufacturerPartNo = item.ManufacturerPartNo;

                // The line's custom fields are set up for its own table and then filled with the
                // item's values.
                var cfdSvc = new CustomFieldDataService(AppSession);
                TI.CustomFields = cfdSvc.SetupCustomFields(TI.CustomFieldTable, null, true);
                cfdSvc.ObjectCopyCustomFields(item.CustomFields, TI.CustomFields, item.CustomFieldTable, TI.CustomFieldTable, true);

                TI.LineNo = Convert.ToInt16(LineItems.Count + 1);
            }
            catch
            {
                throw;
            }
        } 



        /// <summary>
        /// Saves a lot or serial fill, creates its lot or serial and bin if needed and updates the bin and line rollups
        /// </summary>
        /// <param name="db">An open connection to use; when null a new one is opened and closed</param>
        /// <returns></returns>
        private FillLotOrSerial SaveFillLotOrSerial(TransferLineItem tItem, DocFillLotOrSerial fBinLot, DBConn db = null, string[] excludedProperties = null)
        {
            var tliService = new TransferLineItemService(AppSession);
            var fbService = new FillBinService(AppSession);
            var fLotService = new FillLotOrSerialService(AppSession);
            var lotService = new LotOrSerialService(AppSession);
            // A connection is opened only when none is passed, and only that connection is closed
            // in the finally block.
            var newDB = db == null;
            if (newDB) db = AppSession.GetDBContext();
            tliService.DB = db;
            fbService.DB = db;
            fLotService.DB = db;
            lotService.DB = db;

            fLotService.PopulateStructure(this, tItem, fBinLot);
            // The quantity is multiplied by the side factor for this transaction type before
            // saving, and converted again with FixFillBinQuantity after the saves.
            fBinLot.Quantity = ConversionsHelper.GetFillBinFactor(TranType, fBinLot.IsFrom) * fBinLot.Quantity;

            try
            {
                LotOrSerial lotOrSerial = null;
                // A new lot or serial record is prepared when the fill has no reference to an
                // existing one.
                if (fBinLot.LotOrSerialRef == null || fBinLot.LotOrSerialRef.Id == 0)
                {
                    lotOrSerial = new LotOrSerial();
                    lotOrSerial.ItemRef = fBinLot.ItemRef;
                    lotOrSerial.LotOrSerialNo = fBinLot.LotOrSerialNo;
                }
                else
                {
                    fLotService.Load(fBinLot.LotOrSerialRef.Id);
                    lotOrSerial = lotService.Load(fBinLot.LotOrSerialRef.Id);
                }
                // The lot or serial record is saved only when new or when the fill is marked
                // dirty, carrying custom fields and expiration date.
                if (lotOrSerial.Id == 0 || fBinLot.IsDirty)
                {
                    lotOrSerial.CustomFields = fBinLot.CustomFields;
                    lotOrSerial.ExpirationDate = fBinLot.ExpirationDate;
                    lotService.Save(lotOrSerial);
                }
                decimal sum;
                sum = 0;
                // The bin fill with the same keys holds this lot; an Id of 0 means none exists
                // yet, so one is built and saved first.
                var fBin = fbService.Load(fBinLot.ItemRef.Id, TranType, DocNo, fBinLot.Ref1, fBinLot.Ref2, fBinLot.Ref3, fBinLot.BinRef.Id);
                if (fBin.Id == 0)
                {
                    fBin.IsFrom = fBinLot.IsFrom;
                    fBin = fbService.PopulateStructure(this, tItem, fBinLot.BinRef.Id, fBinLot.Quantity, fBinLot.IsFrom);
                    fbService.Save(fBin);
                }

                //puts item in tblItemLot, must be before the rollup... compares with items
                fLotService.Save(fBinLot);

                // The bin quantity is reset to the sum of its lots after this lot is saved.
                sum = fLotService.GetFillBinRollup(fBinLot.ItemRef.Id, TranType, DocNo, fBinLot.Ref1, fBinLot.Ref2, fBinLot.Ref3, fBinLot.BinRef.Id);
                fbService.UpdateSingle(fBin.Id, sum, "Quantity");

                // The line quantity comes from the from-side rollup: its absolute value is stored,
                // and the signed value is kept in memory.
                sum = fbService.GetFillLineItemRollup(fBin.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                tliService.UpdateSingle(tItem.Id, Math.Abs(sum), "Quantity");
                tItem.SetInternalQuantity(sum, true);

                fBinLot.Quantity = ConversionsHelper.FixFillBinQuantity(fBinLot, TranType, fBinLot.IsFrom);
                // Cleared so callers can tell whether the opposite computation changes the
                // quantity again.
                fBinLot.IsDirty = false;
            }
            catch
            {
                throw;
            }
            finally { if (newDB) DBFunc.HandleCloseConnection(db); }
            return fBinLot;
        }


        private FillBin SaveFillBin(TransferLineItem tli, FillBin fb, DBConn db, string[] excludedProperties = null)
        {
            var fillBinService = new FillBinService(AppSession);
            var tliSvc = new TransferLineItemService(AppSession);
            tliSvc.DB = db;
            fillBinService.DB = db;
            // Properties the caller wants left untouched are passed on to the bin service.
            fillBinService.ExcludeProperties = excludedProperties;
            fillBinService.PopulateStructure(this, tli, fb);
            // Uniqueness is checked again after PopulateStructure, which can fill in the refs used
            // in the check.
            if (!fillBinService.IsUniqueFillBin(tli.ItemRef.Id, tli.TranType, tli.DocNo, fb.Ref1, fb.Ref2, fb.Ref3, fb.BinRef.Id, fb.Id))
            {
                throw new Exception(Resources.ValidationErrors.DuplicateItem);
            }
            // The sign factor is applied before the save; if the save throws, the fill keeps the
            // converted quantity.
            fb.Quantity = ConversionsHelper.GetFillBinFactor(TranType, fb.IsFrom) * fb.Quantity;
            try
            {

                fillBinService.Save(fb);

                // The line quantity is rebuilt from the from-side rollup after every bin save.
                decimal sum = fillBinService.GetFillLineItemRollup(fb.ItemRef.Id, TranType, DocNo, 1, 0, 0);
                tliSvc.UpdateSingle(tli.Id, sum, "Quantity");
                tli.SetInternalQuantity( sum, true);

                // The quantity is converted back for the caller and the dirty mark cleared.
                fb.Quantity = ConversionsHelper.FixFillBinQuantity(fb, TranType, fb.IsFrom);
                fb.IsDirty = false;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Passes the given connection to HandleCloseConnection even though the caller
                // supplied it.
                DBFunc.HandleCloseConnection(db);
            }
            return fb;
        }
	
	}
}
