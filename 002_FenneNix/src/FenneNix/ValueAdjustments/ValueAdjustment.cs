/*
 * Builds and maintains an inventory value adjustment document whose lines spread a money amount
 * over existing inventory quantities. Header fields map to database columns through attributes.
 * Each line holds fill entries, either bin fills or lot/serial fills, and each entry holds targets
 * taken from a valuation stack procedure. Adding or saving an amount runs GetPotentialEntries,
 * then ApplyAmount, which prorates the amount and calls SaveEntry for each target; SaveEntry
 * writes the fill, the totals and the ledger rows, and UpdateSourceLedgers finishes the change.
 * Setting StatusRef on a document that has a session fires alerts in the background and queues
 * accounting sync.
 */
using FenneNix.Resources;
using FenneNix.Synchronization;
using System;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Linq;
using System.Data.SqlClient;

namespace FenneNix
{   
    #region DOC
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]
    public class ValueAdjustment : IDoc, IPostingDoc, ISyncedDoc
    {
        /// <summary>
        /// Backing store for AppSession. IsLoaded reports only whether this is non-null, so
        /// attaching a session switches StatusRef from a plain assignment to full status
        /// processing.
        /// </summary>
        private SessionInfo _session;     
        /// <summary>
        /// Backing field of StatusRef. Code that assigns it directly skips the setter's lookup,
        /// validation, alerts and sync queueing.
        /// </summary>
        internal EntityRef _statusRef;
        
        /// <summary>
        /// LineItems, RecordInfo and IntegrationRef start non-null because TotalAmount, IsReadOnly,
        /// the StatusRef setter and AddLineItem read them without null checks. CustomFields is left
        /// null.
        /// </summary>
        public ValueAdjustment()
        {
            this.LineItems = new List<LineItem>();
            this.RecordInfo = new RecordInfoDetail();
            this.Revision = 1;
            this.IntegrationRef = new DocExternalRef();
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [JsonIgnore]
        public SessionInfo AppSession { get => this._session; set => this._session = value; }

        [NCRecordInfoColumns(CreatedDate = "ValAdjDateCreated", ModifiedDate = "ValAdjLastModified",
                CreatedBy = "ValAdjCreatedBy", ModifiedBy = "ValAdjModifiedBy")]
        [NCReadOnly]
        public RecordInfoDetail RecordInfo { get; set; }


        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("ValAdjID")]
        public int DocNo { get; set; }


        /// <summary>
        /// The value is fixed at ValueAdjustment and the setter discards whatever is assigned, so
        /// binding or deserialization cannot change it. AddLineItem, GetFillBin, LoadItems and
        /// RunAfterSaveProcs all stamp this value onto the records they create.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave]
        [NCCalculatedField(Formula = "21")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public RecordTypeEnum TranType { get { return RecordTypeEnum.ValueAdjustment; } set { } }


        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("ValAdjDate")]
        [UIHint(UIHints.Date)]
        public DateTime Date { get; set; }



        [NCColumn("ValAdjMemo")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint(UIHints.TextArea)]
        public string Memo { get; set; }


        /// <summary>
        /// True once a session is attached, whether or not the record was read from the database.
        /// The StatusRef setter uses it to choose between a plain assignment and full processing.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsLoaded
        {
            get
            {
                return ( this._session != null );
            }
        }

        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public bool IsNew { get; set; }


        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// Table name used for this document's custom fields. LoadItems reads the line-level custom
        /// fields separately, under "tblValAdjItem".
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string CustomFieldTable
        {
            get
            {
                return "tblValAdj";
            }
        }       

        [NCJoinField(TableName = "Account", ForeignKey = "ValAdjAccountID", PrimaryKey = "NCAccountID", ExternalIdCol = "ListID",
                   PrimaryName = "FullName", PrimaryDesc = "AccountType", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef AccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]        
        [NCJoinField(TableName = "Class", ForeignKey = "ValAdjClassID", PrimaryKey = "NCClassID", 
                PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }


        [NCJoinField(TableName = "Vendor", ForeignKey = "ValAdjVendorID", PrimaryKey = "NCVendorID",
            PrimaryName = "Name", ExternalIdCol = "ListID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef VendorRef { get; set; }

        /// <summary>
        /// Read-only link to a source document. SaveEntry(vai, amount, ...) uses its DocNo and
        /// TranType to narrow the valuation stack when DocNo is non-zero.
        /// </summary>
        [NCDocRef(DocNo = "ValAdjSourceID", TranType = "ValAdjSourceTranType")]
        [NCReadOnly]
        public LinkedDocInfo LinkedDocRef { get; set; }


        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { 
            get
            {
                return this._statusRef;
            }
            set
            {
                // Records whether the status type actually changed. Only a type change triggers
                // alerts, the closed-date update and sync queueing.
                bool changeStatus = false;

                // With no session, the value is stored as given: no status lookup, no line check
                // and no side effects.
                if (!this.IsLoaded)
                {
                    this._statusRef = value;
                    return;
                }

                // Once loaded, value must be non-null, because its Id is read to load the full
                // DocStatus record.
                DocStatusService svc = new DocStatusService(this.AppSession);
                DocStatus docStatus = svc.Load(value.Id);

                // Relies on enum ordering: any status type ranked above Processing requires at
                // least one line. For example, closing an empty document throws, with the status
                // name in the message.
                if ((docStatus.StatusType > StatusTypeEnum.Processing) && (this.LineItems.Count == 0))
                {
                    throw new Exception(string.Format(Resources.ValidationErrors.ChangeStatus_NoLines, docStatus.Name));
                }

                // Switching to a different status of the same type updates only the Id and Name
                // below; alerts and sync are skipped.
                if (this.StatusType != docStatus.StatusType)
                {
                    this.StatusType = docStatus.StatusType;
                    changeStatus = true;
                }
                // The existing EntityRef is updated in place rather than replaced, so any other
                // holder of that reference sees the new Id and Name.
                if (this._statusRef == null)
                {
                    this._statusRef = new EntityRef();
                }

                this._statusRef.Id = docStatus.Id;
                this._statusRef.Name = docStatus.Name;

                if (changeStatus)
                {
                    this.StatusType = docStatus.StatusType;

                    // The background task runs after the setter returns, so it gets its own copy
                    // of the session's common properties instead of the shared AppSession.
                    SessionInfo sessionClone = this.AppSession.CopyCommonProperties(new SessionInfo());

                    // Fire and forget: the caller never waits for the alert and never sees its
                    // exceptions. The task captures this, so it sees the document as it is when
                    // the task runs.
                    Task.Factory.StartNew(() =>
                    {
                        AlertService alertSvc = new AlertService(sessionClone);
                        alertSvc.ProcessAlert<ValueAdjustment>(this, RecordTypeEnum.ValueAdjustment, RunAlertAfterEnum.ChangeStatus);
                    });

                    SyncQueueService syncQSvc = new SyncQueueService(this.AppSession);

                    // Closing sets ClosedDate from the posting date. It queues a sync only when
                    // inventory posts to accounting and the integration record does not prevent
                    // sync.
                    if (this.StatusType == StatusTypeEnum.Closed)
                    {
                        DateIntervalInfo ivlInfo = new DateIntervalInfo(this.AppSession);
                        this.ClosedDate = ivlInfo.GetPostingDate(this);

                        if (this.AppSession.PostInventoryToAccounting && !this.IntegrationRef.PreventSync)
                        {
                            syncQSvc.AddToSyncQ(this);
                        }

                    }
                    else
                    {
                        // Moving to any other type clears ClosedDate and, when posting is on,
                        // queues a deletion from accounting. This happens whether or not
                        // PreventSync is set.
                        this.ClosedDate = null;
                        if (this.AppSession.PostInventoryToAccounting)
                            syncQSvc.AddToSyncQForDeletion(this);
                    }

                }
            }
        }

        /// <summary>
        /// Not saved with the document. It is filled from the StatusTypeId column of the status
        /// join and kept current by the StatusRef setter.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }


        [NCDocExternalRefColumns("ValAdjQBAdjTxnID", "ValAdjQBBillTxnID", "ValAdjSyncQB")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DocExternalRef IntegrationRef { get; set; }


        /// <summary>
        /// Reads the same ValAdjDate column as Date but is excluded from save, so it acts only as a
        /// read-only copy of the stored date.
        /// </summary>
        [NCColumn("ValAdjDate")]
        [UIHint(UIHints.Date)]
        [NCReadOnly]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? PostingDate { get; set; }

        /// <summary>
        /// Written by the StatusRef setter: set when the status type becomes Closed and set to null
        /// for any other type.
        /// </summary>
        [NCReadOnly]
        [UIHint(UIHints.Date)]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? ClosedDate { get; set; }


        [Display(ResourceType = typeof(PropertyNames))]        
        [NCReadOnly]
        public Int16 Revision { get; set; }


      
        /// <summary>
        /// Ignored by the generic load and save. It is filled by LoadItems and changed by
        /// AddLineItem, SaveEntry and DeleteLine.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public List<LineItem> LineItems { get; set; }


        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        [UIHint(UIHints.Amount)]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal TotalAmount
        {
            get
            {
                // Only ValueAdjustmentLineItem lines count; other LineItem types are skipped. An
                // empty list gives 0.
                return this.LineItems.OfType<ValueAdjustmentLineItem>().Sum(l => l.Amount);
            }
        }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public bool IsReadOnly
        {
            // Derived from the integration state; assigning a value has no effect.
            get { return this.IntegrationRef.IsSyncedOrInQueue; }

            set { }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("ValAdjRef")]
        [StringLength(50)]
        public string VendorRefNo { get; set; }
        #endregion DOC

        #region PUBLIC_METHODS

        #region STANDARD_VALUATION

        /// <summary>
        /// Add a value adjustment and applies can optional amount
        /// </summary>
        public ValueAdjustmentLineItem AddLineItem(int itemId,
            decimal? amount = null, int? locId = null,
            string lotSerialNo = null,
            LinkedDocInfo addCostDocRef = null)
        {
            // Only one line per item is allowed. The duplicate check runs before any database
            // work, and every existing line must have a non-null ItemRef.
            if (LineItems.Where(i => i.ItemRef.Id == itemId).Count() > 0)
            {
                throw new Exception(ValidationErrors.DuplicateItem);
            }

            try
            {
                // The item record supplies the line's name, unit and type flags. Description falls
                // back to PurchaseDesc when the item description is null or empty.
                ItemHasQuantity itemSvc = new ItemHasQuantity(this.AppSession);
                itemSvc.Load(itemId);

                ValueAdjustmentLineItem vai = new ValueAdjustmentLineItem()
                {
                    ItemRef = new EntityRef() { Id = itemId, Name = itemSvc.FullName },
                    Description = string.IsNullOrEmpty(itemSvc.Description) ? itemSvc.PurchaseDesc : itemSvc.Description,
                    UomRef = itemSvc.UomRef,
                    LineNo = GetNextLineNo(),
                    DocNo = this.DocNo,
                    TranType = this.TranType,
                    ItemType = itemSvc.Type,
                    TrackLotOrSerial = itemSvc.TrackLotOrSerial,
                    ImageFile = itemSvc.ImageFile
                };

                int? filterDocNo = null;
                RecordTypeEnum? filterTranType = null;

                // The stack is filtered to one source document only when a link with a non-zero
                // DocNo is given. Otherwise both filters stay null and are sent to the procedure
                // as NULL.
                if ((addCostDocRef != null) && (addCostDocRef.DocNo != 0))
                {
                    filterTranType = addCostDocRef.TranType;
                    filterDocNo = addCostDocRef.DocNo;
                }


                List<ValueAdjustmentFillBinTarget> targets;

                targets = GetPotentialEntries(vai, filterDocNo, filterTranType, locId, lotSerialNo);


                // Throws before anything is saved when the item has no valuation stack entries for
                // the given filters.
                if (targets.Count == 0)
                {
                    throw new Exception(ValidationErrors.NoValueAdjTargets);
                }


                DBConn db = this.AppSession.GetDBContext();
                try
                {

                    // The line record is written before ApplyAmount, because each SaveEntry call
                    // updates that line's Amount column by line.Id.
                    vai = this.SaveLineItem(vai, null, db);

                    //When amount != null, apply the amount based on each target's proration
                    if (amount != null && amount != 0)
                    {
                        this.ApplyAmount(amount.Value, vai, targets, db);                        
                    }

                    // Runs even when no amount was applied. In that case each target's Amount is
                    // left as the valuation stack returned it.
                    this.UpdateSourceLedgers(targets);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    DBFunc.HandleCloseConnection(db);
                }

                // LineItems changes only after every database step has returned; on an exception
                // the in-memory list is unchanged.
                LineItems.Add(vai);

                return vai;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Adds an amount to a line that already exists. The line is not added to LineItems here,
        /// and no location or lot filter is applied.
        /// </summary>
        public ValueAdjustmentLineItem AddSingleAmount(ValueAdjustmentLineItem vai, decimal amount, LinkedDocInfo addCostDocRef = null)
        {
            try
            {
                int? filterDocNo = null;
                RecordTypeEnum? filterTranType = null;

                if ((addCostDocRef != null) && (addCostDocRef.DocNo != 0))
                {
                    filterTranType = addCostDocRef.TranType;
                    filterDocNo = addCostDocRef.DocNo;
                }

                List<ValueAdjustmentFillBinTarget> targets = this.GetPotentialEntries(vai, filterDocNo, filterTranType);

                if (targets.Count == 0)
                {
                    // Throws a coded UIException rather than the plain message exception used by
                    // the other add paths.
                    throw new UIException(ErrorCodeEnum.NoQtyForValuation);
                }

                //if amount is < 0, validate there is enough value to apply to the targets without going negative.
                if (ValidateTargetsAmount(targets.Sum(t => t.OldValue), amount))
                {
                    // ValidateTargetsAmount returns true or throws; it never returns false, so
                    // this block runs whenever validation passes. For example, targets worth 100
                    // throw for an amount of -150 and proceed for -80.
                    DBConn db = this.AppSession.GetDBContext();

                    try
                    {

                        //ApplyAmount will also update the grand total amount in the LineItem.
                        ApplyAmount(amount, vai, targets, db);

                        this.UpdateSourceLedgers(targets);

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



                return vai;
            }
            catch
            {
                throw;
            }

        }



        #endregion STANDARD_VALUATION

        #region VALUE_ADJS_SAVE_AND_DELETIONS

        /// <summary>
        /// Uses the caller's connection when one is given and opens one from the session otherwise.
        /// It also saves a single target's amount when the line has exactly one target.
        /// </summary>
        public ValueAdjustmentLineItem SaveLineItem(ValueAdjustmentLineItem line, string[] excludedProperties = null, DBConn db = null)
        {
            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            ValueAdjustmentFillBinTarget savedTarget = null;

            try
            {
                List<string> exclude = new List<string>();

                if (excludedProperties != null)
                {
                    exclude.AddRange(excludedProperties);
                }

                ValueAdjustmentLineItemService service = new ValueAdjustmentLineItemService(this.AppSession);
                service.DB = db;


                // Branches on the number of targets across all entries. With none, the amount is
                // forced to 0. With exactly one, the line amount is pushed down to that target.
                // With several, Amount is left out of the save because SaveEntry maintains it as
                // the sum of the targets.
                if (line.Entries.SelectMany(e => e.ValueAdjustmentTargets).Count() == 0)
                {
                    line.Amount = 0;                    
                }
                else if (line.Entries.SelectMany(e => e.ValueAdjustmentTargets).Count() == 1)
                {
                    savedTarget = line.Entries.SelectMany(e => e.ValueAdjustmentTargets).First();
                    // A negative amount larger than the target's old value throws here. For
                    // example, OldValue 50 with Amount -60 fails, while -50 leaves exactly 0 and
                    // passes.
                    if (ValidateTargetsAmount(savedTarget.OldValue, line.Amount))
                    {
                        // SaveEntry runs only when the amount changed. It is told not to react on
                        // the ledger yet; that happens once, after the line itself is saved.
                        if (line.Amount != savedTarget.Amount)
                        {
                            
                            savedTarget.Amount = line.Amount;

                            //This will update the Amount in the target record
                            //and also update the ValueAmount in the FillBin record.
                            //it is set here to false to not modify the ledger just yet.
                            SaveEntry(line, savedTarget, db, false);
                        }
                    }
                }
                else
                {
                    exclude.Add("Amount"); //Don't change the non-existing Amount
                }



                // ExcludeProperties is assigned only when something is excluded, so the service's
                // own default applies otherwise.
                if (exclude.Count != 0)
                {
                    service.ExcludeProperties = exclude.ToArray();
                }


                service.Save(line);

                // The single target's ledger reaction is run after service.Save, so it sees the
                // saved line.
                if (savedTarget != null)
                {
                    List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();
                    targets.Add(savedTarget);

                    this.UpdateSourceLedgers(targets);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }

            return line;

        }

        /// <summary>
        /// Always false; it cannot be set.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public bool ReloadItems { get => false; }



        /// <summary>
        /// Filters targets by the document's own LinkedDocRef rather than by a parameter, and
        /// collects the candidates rejected as duplicates.
        /// </summary>
        public ValueAdjustmentLineItem SaveEntry(ValueAdjustmentLineItem vai, decimal amount, int? locId = null, string lotSerialNo = null)
        {
            try
            {
                int? filterDocNo = null;
                RecordTypeEnum? filterTranType = null;

                if ((this.LinkedDocRef != null) && (this.LinkedDocRef.DocNo != 0))
                {
                    filterTranType = this.LinkedDocRef.TranType;
                    filterDocNo = this.LinkedDocRef.DocNo;
                }
                
                List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();
                List<ValueAdjustmentFillBinTarget> dups = new List<ValueAdjustmentFillBinTarget>();

                targets = this.GetPotentialEntries(vai, filterDocNo, filterTranType, locId, lotSerialNo, dups);


                // An empty result is reported as a duplicate when every candidate was rejected as
                // one. For example, two candidates already on the line give an empty target list
                // with two dups, so DuplicateItem is thrown; no candidates at all gives
                // NoValueAdjTargets.
                if (targets.Count == 0)
                {
                    if (dups.Count != 0)
                    {
                        throw new Exception(ValidationErrors.DuplicateItem);
                    }
                    else
                    {
                        throw new Exception(ValidationErrors.NoValueAdjTargets);
                    }

                }

                
                DBConn db = this.AppSession.GetDBContext();

                try
                {

                    ApplyAmount(amount, vai, targets, db);

                    this.UpdateSourceLedgers(targets);

                }
                catch
                {
                    throw;
                }
                finally
                {
                    DBFunc.HandleCloseConnection(db);
                }


                // Appends vai to LineItems after the amounts have been written.
                LineItems.Add(vai);

                return vai;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Saves one target's amount. It creates the fill record if needed, recomputes the fill and
        /// line totals and writes the ledger rows. Ledger reactions run only when
        /// reactToLedgerUpdate is true.
        /// </summary>
        public ValueAdjustmentFillBinTarget SaveEntry(ValueAdjustmentLineItem line, ValueAdjustmentFillBinTarget target, DBConn db = null, bool reactToLedgerUpdate = true)
        {
            // SourceUseId stays 0 until MakeLedgerEntries links the target to a ledger row. Only
            // targets not yet linked are checked against the line for duplicates.
            if (target.SourceUseId == 0)
            {
                this.CheckForDuplicates(line, target);
            }

            // The return value is ignored. The call matters only because it throws when a negative
            // amount exceeds the target's old value.
            this.ValidateTargetsAmount(target.OldValue, target.Amount);

            // Finds the line's entry for this bin, and lot when tracked, or creates it, and makes
            // sure the target is in that entry's list.
            FillBinBase fillBin = this.GetFillBin(line, target);

            if (db == null)
            {
                db = this.AppSession.GetDBContext();
            }

            try
            {

                // The data service is chosen by the target's record type and called dynamically.
                // Whatever service comes back must expose DB, Save, UpdateSingle and Delete.
                object tableSvc = DataServiceHelper.GetService(target.RecordType, this.AppSession);
                (tableSvc as dynamic).DB = db;

                ValueAdjustmentLineItemService svcLineItem = new ValueAdjustmentLineItemService(this.AppSession);
                svcLineItem.DB = db;

                // Id 0 marks a fill entry not yet stored. A plain bin fill is saved directly. A
                // lot/serial fill first needs its parent FillBin row, which is loaded by item,
                // document, refs and bin and created when missing.
                if (fillBin.Id == 0)
                {
                    if (target.RecordType == RecordTypeEnum.FillBin)
                    {
                        (tableSvc as dynamic).Save(fillBin as FillBin);
                    }
                    else
                    {
                        FillBinService servFillBin = new FillBinService(this.AppSession);
                        servFillBin.DB = db;

                        FillBin newfillBin = servFillBin.Load(fillBin.ItemRef.Id, fillBin.TranType, fillBin.DocNo,
                            fillBin.Ref1, fillBin.Ref2, fillBin.Ref3, fillBin.BinRef.Id);

                        if (newfillBin.Id == 0)
                        {
                            // Copies the common properties from the lot/serial fill onto the empty
                            // FillBin before saving it as the parent row.
                            fillBin.CopyCommonProperties(newfillBin);

                            servFillBin.Save(newfillBin);

                        }

                        (tableSvc as dynamic).Save(fillBin as FillLotOrSerial);
                    }

                }


                // Totals are rebuilt from the in-memory lists. For example, targets of 30 and -10
                // give a fill ValueAmount of 20, and entries of 20 and 5 give a line Amount of 25;
                // both totals are then written to the database.
                fillBin.ValueAmount = fillBin.ValueAdjustmentTargets.Sum(e => e.Amount);
                line.Amount = line.Entries.Sum(f => f.ValueAmount);

                //Needed to save the Bin Total and Value Adj total in the line item
                //Ex: Bin Total qty = 0, Value is $100, user current adjusts that value to 0
                // we want to set the bin total  based on the FillBin.ValueAmount
                (tableSvc as dynamic).UpdateSingle(fillBin.Id, fillBin.ValueAmount, "ValueAmount");
                //Save the new line item total.  This value can be changed upon saving each target.
                svcLineItem.UpdateSingle(line.Id, line.Amount, "Amount");

                // Must follow the total update, because the ledger's ValueAmount is copied from
                // fillBin.ValueAmount.
                this.MakeLedgerEntries(fillBin, target, db);

                // ApplyAmount and SaveLineItem pass false and run UpdateSourceLedgers themselves
                // once all targets are saved.
                if (reactToLedgerUpdate)
                {
                    List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();
                    targets.Add(target);

                    this.UpdateSourceLedgers(targets);
                }


            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }



            return target;
        }

        /// <summary>
        /// Undoes SaveEntry for one target. It removes the target's source-or-use link, recomputes
        /// the totals and deletes the fill and its ledger when no targets remain.
        /// </summary>
        public ValueAdjustmentFillBinTarget DeleteEntry(ValueAdjustmentLineItem line, ValueAdjustmentFillBinTarget target, DBConn db = null, bool updateLedger = true)
        {


            FillBinBase fillBin = this.GetFillBin(line, target);

            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            try
            {

                object tableSvc = DataServiceHelper.GetService(target.RecordType, this.AppSession);
                (tableSvc as dynamic).DB = db;

                ValueAdjustmentLineItemService svcLineItem = new ValueAdjustmentLineItemService(this.AppSession);
                svcLineItem.DB = db;

                InventoryLedgerService svcLedger = new InventoryLedgerService(this.AppSession);
                svcLedger.DB = db;

                //Get the InventoryLedger Source or Use record and delete it
                InventoryLedgerSourceOrUseService svcLedgerSourceOrUse = new InventoryLedgerSourceOrUseService(this.AppSession);
                svcLedgerSourceOrUse.DB = db;
                
                // The ledger row for a fill is found by the fill's Id and record type, the same
                // key MakeLedgerEntries uses.
                List<FilterField> filters = new List<FilterField>()
                    {
                        new FilterField() { IsHidden = true, PropertyName = "TableId", FieldType = DataTypeEnum.ncInt,
                            FilterValueArray = fillBin.Id.ToString() },

                        new FilterField() { IsHidden = true, PropertyName = "RecordType", FieldType = DataTypeEnum.ncInt,
                            FilterValueArray = ((int)fillBin.RecordType).ToString() },

                    };                

                InventoryLedger ledger = svcLedger.List(filters).FirstOrDefault();
                // Requires a ledger row to exist for the fill; with none, FirstOrDefault returns
                // null and this line throws.
                ledger.IsLoaded = true;

                filters.Clear();

                // The link row is found by this ledger as source and by the target's Id as use.
                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "SourceId",
                    FieldType = DataTypeEnum.ncInt,
                    FilterValueArray = ledger.Id.ToString()
                });

                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "UseId",
                    FieldType = DataTypeEnum.ncInt,
                    FilterValueArray = target.Id.ToString()
                });

                InventoryLedgerSourceOrUse sourceUsedToBeDeleted = svcLedgerSourceOrUse.List(filters).FirstOrDefault();

                // A missing link row is tolerated, and the rest of the removal still runs.
                if (sourceUsedToBeDeleted != null)
                {
                    svcLedgerSourceOrUse.Delete(sourceUsedToBeDeleted.Id);
                }


                // Removes every target with this Id, whatever its record type.
                fillBin.ValueAdjustmentTargets.RemoveAll(t => t.Id ==  target.Id );               
                fillBin.ValueAmount = fillBin.ValueAdjustmentTargets.Sum(e => e.Amount);

                // Computed before an emptied fill is removed from Entries. That fill now sums to
                // 0, so the line total is the same either way.
                line.Amount = line.Entries.Sum(f => f.ValueAmount);

                // Removing the last target deletes the fill record, drops the fill from the line
                // and deletes its ledger row. Otherwise only the new fill total is written.
                if (fillBin.ValueAdjustmentTargets.Count == 0)
                {
                    (tableSvc as dynamic).Delete(fillBin.Id);
                    line.Entries.Remove(fillBin);
                    svcLedger.Delete(ledger.Id);

                }
                else
                {//Needed to save the Bin Total and Value Adj total in the line item
                    //Ex: Bin Total qty = 0, Value is $100, user current adjusts that value to 0
                    // we want to set the bin total  based on the FillBin.ValueAmount
                    (tableSvc as dynamic).UpdateSingle(fillBin.Id, fillBin.ValueAmount, "ValueAmount");
                }

                //Save the new line item total.  This value can be changed upon saving each target.
                svcLineItem.UpdateSingle(line.Id, line.Amount, "Amount");

                // DeleteLine passes false and runs one ledger update for all removed targets at
                // the end.
                if (updateLedger)
                {
                    List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();
                    targets.Add(target);

                    this.UpdateSourceLedgers(targets);
                }


            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }



            return target;
        }

    

        #endregion VALUE_ADJS_SAVE_AND_DELETIONS



        #region ACTIONS

        /// <summary>
        /// Deletes a line with all its targets on one connection, then closes the gap its position
        /// leaves in the display order.
        /// </summary>
        public void DeleteLine(int id)
        {
            
            DBConn db = this.AppSession.GetDBContext();
            ValueAdjustmentLineItemService svc = new ValueAdjustmentLineItemService(this.AppSession);
            svc.DB = db;

            try
            {
                List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();

                // Flattens the line's entries into their targets. AddRange copies them into a
                // separate list, so removals made by DeleteEntry during the loop do not disturb
                // it.
                targets.AddRange(this.LineItems.OfType<ValueAdjustmentLineItem>()
                    .SelectMany(l => l.Entries, (l, f) => new { l = l, f = f })
                    .SelectMany(a => a.f.ValueAdjustmentTargets, (a, t) => new { a = a, t = t})
                    .Where(a => a.a.l.Id == id)
                    .Select(a => a.t));

                // Null when no line has this id. Every use of line below then throws before the
                // line is renumbered.
                ValueAdjustmentLineItem line = (ValueAdjustmentLineItem)this.LineItems.Where(l => l.Id == id).FirstOrDefault();

                foreach (ValueAdjustmentFillBinTarget t in targets)
                {                    
                    // Ledger reactions are held back here and done once for all targets after the
                    // line is gone.
                    this.DeleteEntry(line, t, db, false);
                }

                svc.Delete(id);
                LineItems.Remove(line);

                //We need to update the display orders
                //We need to do this since deleted lines will cause gaps 
                //in the DisplayOrder that is saved in the DB. When a doc is loaded again, the lines will not display in
                //its correct line number.

                foreach (LineItem l in this.LineItems.Where(l => l.LineNo > line.LineNo))
                {
                    l.LineNo--;
                }


                // Applies the same shift to the stored display order of this document's rows. Both
                // values are integers placed directly into the SQL text.
                string query = $" update [tblValAdjItem] SET [VAIDisplayOrder]=[VAIDisplayOrder]-1 " +
                   $"WHERE [VAIValAdjID]={this.DocNo} AND [VAIDisplayOrder]>{line.LineNo}";

                db.ExecNonQuery(query);


                // Uses the targets collected before deletion, which still carry their Ids and
                // amounts.
                this.UpdateSourceLedgers(targets);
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


        #endregion ACTIONS
        #endregion PUBLIC_METHODS

        #region PRIVATE_METHODS

        /// <summary>
        /// Asks the ledger service to react to each target in turn, using one service built on a
        /// session copy.
        /// </summary>
        internal void UpdateSourceLedgers(List<ValueAdjustmentFillBinTarget> targets)
        {
            //Needs to be a clone because many threads are using the AppSession object.
            SessionInfo sessionClone = this.AppSession.CopyCommonProperties(new SessionInfo());
            InventoryLedgerService svcLedger = new InventoryLedgerService(sessionClone);

            foreach (ValueAdjustmentFillBinTarget target in targets)
            {
                svcLedger.ReactToValueAdjustmentFillBinTarget(target);
            }
        }

        /// <summary>
        /// Returns the valuation stack entries that an amount for this line's item could be spread
        /// across, dated by the document Date and filtered by optional lot, location and source
        /// document. Candidates already on the line go into dups, or are dropped when dups is null.
        /// </summary>
        public List<ValueAdjustmentFillBinTarget> GetPotentialEntries(ValueAdjustmentLineItem vai, int? docNo = null,
            RecordTypeEnum? tranType = null, int? locId = null, string lotOrSerial = null,
            List<ValueAdjustmentFillBinTarget> dups = null)
        {
            List<ValueAdjustmentFillBinTarget> targets = new List<ValueAdjustmentFillBinTarget>();

            DBConn db = AppSession.GetDBContext();

            try
            {
                // Each argument passes through the DBFunc helpers for embedding in the SQL text. A
                // null tranType is written as the literal NULL and any other value as its integer.
                string query = string.Format(" EXEC sp_GetValuationStack_ELVODEX {0},{1},{2},{3},{4},{5}",
                        vai.ItemRef.Id, 
                        DBFunc.FixDate(Date),
                        DBFunc.FixString(lotOrSerial, false), 
                        DBFunc.FixNonString(locId),
                        DBFunc.FixNonString(docNo),
                        tranType == null? "NULL" : ((int)tranType).ToString() );


                SqlDataReader dr = db.ExecReader(query);
                while (dr.Read())
                {
                    
                    ValueAdjustmentFillBinTarget f = new ValueAdjustmentFillBinTarget();
                    this.PopulateObject(dr, f);

                    // Any exception from CheckForDuplicates, not only the duplicate message, is
                    // treated as a rejected duplicate.
                    try
                    {
                        this.CheckForDuplicates(vai, f);
                        targets.Add(f);
                        
                    }
                    catch
                    {
                        if (dups != null)
                        {
                            dups.Add(f);
                        }
                    }
                                      
                }

                dr.Close();
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }



            return targets;

        }

        /// <summary>
        /// Called after a save. A new document advances the document number counter past this
        /// DocNo. An existing one only clears IsNew. Both then raise a Create or Modify alert in
        /// the background.
        /// </summary>
        internal void RunAfterSaveProcs(bool isNew)
        {
            if (isNew)
            {
                DocNoHelper docHelper = new DocNoHelper(this.AppSession);

                docHelper.SetNextDocNo(this.TranType, this.DocNo);
            }
            else
            {
                this.IsNew = false;
            }

            
            // The alert task runs after this method returns, so it is given a copy of the session.
            SessionInfo sessionClone = AppSession.CopyCommonProperties(new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                AlertService svc = new AlertService(sessionClone);
                RunAlertAfterEnum runAfter = isNew == true ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                svc.ProcessAlert<ValueAdjustment>(this, this.TranType, runAfter);
            });

          
        }

        /// <summary>
        /// Rebuilds LineItems from a flat result set with one row per target. Rows must arrive
        /// grouped by item and, within an item, by bin and lot, because a new line or fill starts
        /// whenever the key differs from the previous row's.
        /// </summary>
        internal void LoadItems()
        {

            CustomFieldDataService cfService = new CustomFieldDataService(this.AppSession);


            // Starts at 0, so the first row with a non-zero item id opens the first line.
            int currItemId = 0;
            string currBin = string.Empty;
            ValueAdjustmentLineItem currLine = null;
            FillBinBase currFillBin = null;

            List<CustomFieldDefinition> lineFieldDefs = cfService.LoadCustomFieldSchema(true, "tblValAdjItem");
            string query = " EXEC sp_LoadValuationItems_ELVODEX " + this.DocNo;
            DBConn db = AppSession.GetDBContext();
            SqlDataReader dr = null;

            try
            {


                dr = db.ExecReader(query);
                while (dr.Read())
                {
                    Int32 itemId = DBFunc.DBInt32Value(dr, "ItemRef_Id", 0);

                    #region NEW_LINE
                    if (itemId != currItemId)
                    {
                        currLine = new ValueAdjustmentLineItem()
                        {
                            Id = DBFunc.DBInt32Value(dr, "VAICntr", 0),
                            Amount = DBFunc.DBDecimalValue(dr, "VAIAmount", 0),
                            ItemRef = new EntityRef() { Id = itemId, Name = DBFunc.DBStringValue(dr, "ItemName", ""), 
                                ExternalId = DBFunc.DBStringValue(dr, "ExternaId", "") },
                            UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "UOMID", 0), Name = DBFunc.DBStringValue(dr, "UOMShort", "") },
                            Description = DBFunc.DBStringValue(dr, "Description", ""),
                            DocNo = DocNo,
                            LineNo = DBFunc.DBInt16Value(dr, "VAIDisplayOrder", 0),
                            ItemType = (ItemTypeEnum)DBFunc.DBInt16Value(dr, "NCItemTypeId", 0),
                            TrackLotOrSerial = DBFunc.DBBoolValue(dr, "HasLotSer", false)
                        };

                        // Line custom fields are filled from the same row, using the schema loaded
                        // once above.
                        currLine.CustomFields = cfService.PopulateCustomField(dr, currLine.CustomFieldTable, lineFieldDefs);

                        // Asset account is set only when the column is not null; otherwise
                        // AssetAccountRef keeps the line's default.
                        if (!Convert.IsDBNull(dr["AssetAccountId"]))
                        {
                            currLine.AssetAccountRef = new EntityRef()
                            {
                                Id = DBFunc.DBInt32Value(dr, "AssetAccountId", 0),
                                Name = DBFunc.DBStringValue(dr, "AssetAccountName", ""),
                                ExternalId = DBFunc.DBStringValue(dr, "AssetAccountExternalId", "")
                            };
                        }

                        this.LineItems.Add(currLine);

                        currItemId = itemId;
                        // Resetting the bin key makes the first row of a new item open a new fill,
                        // even when it names the same bin as the previous item.
                        currBin = string.Empty;
                    }
                    #endregion


                    // Combines bin id and lot number. For example, bin 5 without a lot gives "5-"
                    // and bin 5 with lot A1 gives "5-A1", so each lot in a bin gets its own fill.
                    string compositeKey = $"{DBFunc.DBInt32Value(dr, "BinRef_Id", 0)}-{DBFunc.DBStringValue(dr, "LotOrSerialNo", "")}";

                    #region FILL_BIN_OR_LOT
                    if (currBin != compositeKey)
                    {

                        // The fill type follows the line's tracking flag; only lot/serial fills
                        // carry a lot number.
                        if (currLine.TrackLotOrSerial)
                        {
                            currFillBin = new FillLotOrSerial();
                            ((FillLotOrSerial)currFillBin).LotOrSerialNo = DBFunc.DBStringValue(dr, "LotOrSerialNo", "");
                        }
                        else
                        {
                            currFillBin = new FillBin();
                        }

                        currFillBin.ItemRef = currLine.ItemRef;
                        currFillBin.Id = DBFunc.DBInt32Value(dr, "TableId", 0);
                        currFillBin.RecordType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "RecordType", 0);
                        currFillBin.BinRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "BinRef_Id", 0), Name =
                            DBFunc.DBStringValue(dr, "BinName", "") };
                        currFillBin.LocationRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "LocID", 0), Name =
                            DBFunc.DBStringValue(dr, "LocLocation", "") };

                        currFillBin.ValueAmount = DBFunc.DBDecimalValue(dr, "ValueAmount",0);                      
                        currFillBin.TranType = this.TranType;
                        currFillBin.DocNo = DocNo;
                        currFillBin.Date = Date;
                        currFillBin.ValueAdjustmentTargets = new List<ValueAdjustmentFillBinTarget>();
                        // Loaded fills assume a conversion rate of 1.
                        currFillBin.UomConversionRate = 1;
                        currBin = compositeKey;
                        currLine.Entries.Add(currFillBin);
                    }
                    #endregion

                    #region FILL_BIN_TARGET
                    // The row's use Id becomes the target Id. Amount comes from the saved
                    // source-or-use amount and OldValue from the target's value, which matches the
                    // pair that MakeLedgerEntries and ValidateTargetsAmount work with.
                    ValueAdjustmentFillBinTarget target = new ValueAdjustmentFillBinTarget()
                    {
                        LocationRef = currFillBin.LocationRef,
                        ItemRef = currFillBin.ItemRef,
                        BinRef = currFillBin.BinRef,

                        Amount = DBFunc.DBDecimalValue(dr, "SourceUseAmount",0),
                        OldValue = DBFunc.DBDecimalValue(dr, "TargetValueAmount",0),
                        Quantity = DBFunc.DBDecimalValue(dr, "TargetQuantity",0),
                        DocNo = DBFunc.DBInt32Value(dr, "TargetDocNo",0),
                        TranType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "TargetTranType", 0),
                        Ref1 = DBFunc.DBInt32Value(dr, "TargetRef1", 0),
                        Ref2 = DBFunc.DBInt32Value(dr, "TargetRef2", 0),
                        Ref3 = DBFunc.DBInt32Value(dr, "TargetRef3", 0),
                        Id = DBFunc.DBInt32Value(dr, "UseId", 0),
                        RecordType = currFillBin.RecordType,
                        TableId = DBFunc.DBInt32Value(dr, "TargetTableId", 0),
                        SourceUseId = DBFunc.DBInt32Value(dr, "SourceUse_Id", 0),
                        LotOrSerialNo = DBFunc.DBStringValue(dr, "LotOrSerialNo", ""),

                    };

                    currFillBin.ValueAdjustmentTargets.Add(target);

                    #endregion

                }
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
        /// Only negative amounts are checked, and the result may reach exactly 0. For example,
        /// basis 100 with amount -100 passes, -101 throws, and any positive amount passes.
        /// </summary>
        private bool ValidateTargetsAmount(decimal valueBasis, decimal amount)
        {

            if ((amount < 0) && ((valueBasis + amount ) < 0))
            {
                throw new Exception(ValidationErrors.ValueAmountWouldCauseANegValue);
            }
                
            return true;

        }

        /// <summary>
        /// Copies one valuation stack row into a target. ItemRef gets only its Id; the bin and
        /// location get an Id and a name.
        /// </summary>
        private void PopulateObject(SqlDataReader dr, ValueAdjustmentFillBinTarget data)
        {

            data.Id = DBFunc.DBInt32Value(dr, "Id", 0);
            data.RecordType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "RecordType", 0);
            data.TableId = DBFunc.DBInt32Value(dr, "TableId", 0);
            data.Quantity = DBFunc.DBDecimalValue(dr, "Quantity", 0);
            data.OldValue = DBFunc.DBDecimalValue(dr, "OldValue", 0);
            data.TranType = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "TranType", 0);
            data.DocNo = DBFunc.DBInt32Value(dr, "DocNo", 0);

            data.ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "ItemRef_Id", 0)  };
            data.Ref1 = DBFunc.DBInt32Value(dr, "Ref1", 0);
            data.Ref2 = DBFunc.DBInt32Value(dr, "Ref2", 0);
            data.Ref3 = DBFunc.DBInt32Value(dr, "Ref3", 0);

            data.BinRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "BinRef_Id", 0) };
            data.LotOrSerialNo = DBFunc.DBStringValue(dr, "LotOrSerialNo", "");

            data.BinRef.Name = DBFunc.DBStringValue(dr, "BinRef_Name", "");

            data.LocationRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "LocationRef_Id", 0), Name = DBFunc.DBStringValue(dr, "LocationRef_Name", "") };

        }

        /// <summary>
        /// Count plus one converted to Int16, which throws OverflowException past 32767. It stays
        /// correct after deletions only because DeleteLine renumbers the remaining lines.
        /// </summary>
        internal Int16 GetNextLineNo()
        {
            return Convert.ToInt16(this.LineItems.Count + 1);
        }

        /// <summary>
        /// Finds the line's fill for the target's bin, and lot when the line tracks lots, or
        /// creates an unsaved fill with Id 0 and adds it to the line. It then makes sure the target
        /// is listed on that fill.
        /// </summary>
        private FillBinBase GetFillBin(ValueAdjustmentLineItem line, ValueAdjustmentFillBinTarget target)
        {
            FillBinBase fillBin = null;

            if (line.TrackLotOrSerial)
            {
                fillBin = line.Entries.OfType<FillLotOrSerial>().Where(f => f.BinRef.Id == target.BinRef.Id
                            && f.ItemRef.Id == line.ItemRef.Id
                            && f.LotOrSerialNo == target.LotOrSerialNo).FirstOrDefault();
            }
            else
            {
                fillBin = line.Entries.OfType<FillBin>().Where(f => f.BinRef.Id == target.BinRef.Id
                                && f.ItemRef.Id == line.ItemRef.Id).FirstOrDefault();
            }


            // A new fill's type follows the target's record type, not the line's tracking flag.
            if (fillBin == null)
            {
                if (target.RecordType == RecordTypeEnum.FillBin)
                {
                    fillBin = new FillBin();
                }
                else
                {
                    fillBin = new FillLotOrSerial() { LotOrSerialNo = target.LotOrSerialNo };
                }

                line.Entries.Add(fillBin);
                fillBin.ItemRef = target.ItemRef;
                fillBin.BinRef = target.BinRef;
                fillBin.Date = Date;
                fillBin.DocNo = DocNo;
                fillBin.TranType = this.TranType;

                if (fillBin.ValueAdjustmentTargets == null)
                {
                    fillBin.ValueAdjustmentTargets = new List<ValueAdjustmentFillBinTarget>();
                }
            }

                // A target already present with the same Id and record type is kept and the passed
                // object is not added. The fill's later total then sums the object already in the
                // list.
                if (fillBin.ValueAdjustmentTargets.Where(f => f.Id == target.Id && f.RecordType == target.RecordType).Count() == 0)
                {
                    fillBin.ValueAdjustmentTargets.Add(target);
                }


            return fillBin;
        }


        /// <summary>
        /// Finds or creates the fill's ledger row, stamps it with dates and the fill's value total,
        /// and links it to the target through a source-or-use row that carries the target amount.
        /// </summary>
        private void MakeLedgerEntries(FillBinBase fillBin, ValueAdjustmentFillBinTarget target, DBConn db)
        {


            //There should always be only one InventoryLedger for these
            List<FilterField> filters = new List<FilterField>()
                {
                    new FilterField() { IsHidden = true, PropertyName = "TableId", FieldType = DataTypeEnum.ncInt,
                        FilterValueArray = fillBin.Id.ToString() },

                    new FilterField() { IsHidden = true, PropertyName = "RecordType", FieldType = DataTypeEnum.ncInt,
                        FilterValueArray = ((int)fillBin.RecordType).ToString() },

                };

            InventoryLedgerService svcLedger = new InventoryLedgerService(this.AppSession);
            svcLedger.DB = db;

            InventoryLedger ledger = svcLedger.List(filters)
                .FirstOrDefault();

            // With no row for this fill, a new ledger is keyed by the fill Id and the target's
            // record type.
            if (ledger == null)
            {
                ledger = new InventoryLedger()
                {
                    RecordType = target.RecordType,
                    TableId = fillBin.Id,
                    
                };
            }


            DateIntervalInfo ivlInfo = new DateIntervalInfo(AppSession);
            // The movement start date comes from the date interval rules for this document, and
            // the posting date is set to the same value.
            ledger.MovementStartDate = ivlInfo.GetMovementStartDate(this, ledger);
            ledger.PostingDate = ledger.MovementStartDate;
            ledger.IsLoaded = true;

            ledger.ValueAmount = fillBin.ValueAmount;
            ledger.IsValueAdj = true;
            
            
            // The saved ledger is used from here on, because its Id becomes the SourceId of the
            // link row.
            ledger = svcLedger.Save(ledger);


            filters.Clear();

            //Get the InventoryLedger Source or Use record and save it
            InventoryLedgerSourceOrUseService svcLedgerSourceOrUse = new InventoryLedgerSourceOrUseService(this.AppSession);
            svcLedgerSourceOrUse.DB = db;


            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "UseId",
                FieldType = DataTypeEnum.ncInt,
                FilterValueArray = target.Id.ToString()
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "SourceId",
                FieldType = DataTypeEnum.ncInt,
                FilterValueArray = ledger.Id.ToString()
            });


            InventoryLedgerSourceOrUse picOrUse = svcLedgerSourceOrUse.List(filters)
                        .FirstOrDefault();

            // Reuses the existing link between this ledger and target when there is one, so saving
            // the same target again updates its amount instead of adding a row.
            if (picOrUse == null)
            {
                picOrUse = new InventoryLedgerSourceOrUse() { UseId = target.Id, SourceId = ledger.Id };
            }

            picOrUse.Amount = target.Amount;
            picOrUse = svcLedgerSourceOrUse.Save(picOrUse);


            // Storing the link Id marks the target as linked, so later SaveEntry calls skip the
            // duplicate check for it.
            target.SourceUseId = picOrUse.Id;

        }

        /// <summary>
        /// Uses the same fill lookup as GetFillBin but never creates a fill. It throws when a
        /// target with the same Id, of any record type, is already on the fill, and returns the
        /// fill or null; callers use it only for the exception.
        /// </summary>
        private FillBinBase CheckForDuplicates(ValueAdjustmentLineItem line, ValueAdjustmentFillBinTarget target)
        {
            FillBinBase fillBin = null;


            if (line.TrackLotOrSerial)
            {
                fillBin = line.Entries.OfType<FillLotOrSerial>().Where(f => f.BinRef.Id == target.BinRef.Id
                            && f.ItemRef.Id == line.ItemRef.Id
                            && f.LotOrSerialNo == target.LotOrSerialNo).FirstOrDefault();
            }
            else
            {
                fillBin = line.Entries.OfType<FillBin>().Where(f => f.BinRef.Id == target.BinRef.Id
                            && f.ItemRef.Id == line.ItemRef.Id).FirstOrDefault();
            }

            if (fillBin != null)
            { 

                if (fillBin.ValueAdjustmentTargets.Where(f => f.Id == target.Id).Count() != 0)
                {
                    throw new Exception(ValidationErrors.DuplicateItem);
                }
            }

            return fillBin;
        }
        #endregion PRIVATE_METHODS

        /// <summary>
        /// Splits amount across the targets in proportion to their old values and saves each share
        /// through SaveEntry on the given connection.
        /// </summary>
        private void ApplyAmount(decimal amount, ValueAdjustmentLineItem line, List<ValueAdjustmentFillBinTarget> targets, DBConn db )
        {
            //First calculate value amount
            decimal valueSum = targets.Sum(t => t.OldValue);

            // Set when no target has any value, which switches the split from value to quantity.
            bool isEstIncrease = false;

            //If tracking standard cost, the value calc will be $0.  So the factor is the qty to get the prorated cost.
            if (valueSum == 0)
            {
                // If the quantities also sum to 0, the division below throws
                // DivideByZeroException. An empty target list skips the loop entirely.
                valueSum = targets.Sum(t => t.Quantity);
                isEstIncrease = true;
            }

            // pos is compared with count so the last target can be recognised.
            int pos = 0;
            int count = targets.Count();
            //We need to track the remainder in rounded prorations to add to the last target.
            decimal amountBalance = amount;

            foreach (ValueAdjustmentFillBinTarget tar in targets)
            {
                decimal valToProrate = isEstIncrease == true ? tar.Quantity : tar.OldValue;
                // Each share is amount times this target's weight over the total weight. For
                // example, 90 over old values 60, 20 and 10 gives 60, 20 and 10.
                decimal prorate = amount * valToProrate / valueSum;

                pos++;
                amountBalance-= prorate;

                //Is the last index?
                if (pos == count)
                {
                    // The last target gets whatever decimal division left over, so the shares
                    // always add up to amount exactly. For example, 100 over three equal values
                    // gives 33.333… twice, and the last target takes the rest.
                    prorate += amountBalance;                    
                }

                tar.Amount = prorate;



                // Ledger reactions are deferred; the callers run UpdateSourceLedgers for all
                // targets once the loop finishes.
                this.SaveEntry(line, tar, db, false);
            }

        }
    } //End of class
} //End of namespace
