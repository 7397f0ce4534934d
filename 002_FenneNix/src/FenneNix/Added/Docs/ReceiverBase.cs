using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// A vendor document stored in tblBill with its lines in tblBillItem (receivers and vendor returns): the
    /// header columns, the landed charges, the lines and the stock they put in or take out (fill bins and lots),
    /// the changes the services carry out after a save (date, location, exchange rate), the total and the
    /// posting of every fill to the inventory ledger.
    /// </summary>
    public class ReceiverBase : PurchaseDoc, ISyncedDoc
    {
        internal EntityRef _statusRef;
        private EntityRef _locationRef;
        private int? _oldLocId;
        private DateTime _date;
        private DateTime? _oldDate;

        public ReceiverBase()
        {
            LineItems = new List<LineItem>();
            IntegrationRef = new DocExternalRef();
        }

        public ReceiverBase(SessionInfo session, RecordTypeEnum tranType) : base(session, tranType)
        {
            LineItems = new List<LineItem>();
            IntegrationRef = new DocExternalRef();
        }

        #region header columns

        [NCColumn(Name = "BillID")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(1, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public override int DocNo { get => base.DocNo; set => base.DocNo = value; }

        [NCColumn(Name = "BillTranID")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override RecordTypeEnum TranType { get => base.TranType; set => base.TranType = value; }

        [NCColumn(Name = "BillDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override DateTime Date
        {
            get { return _date; }
            set
            {
                if (IsLoaded && _date != value && _date != DateTime.MinValue && !_oldDate.HasValue)
                    _oldDate = _date;
                _date = value;
            }
        }

        /// <summary>When the goods are expected (set to the document date when it is made).</summary>
        [NCColumn(Name = "BillShipDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? ExpectedDate { get; set; }

        [NCJoinField(TableName = "Vendor", ForeignKey = "BillVendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Vendor)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef VendorRef { get => base.VendorRef; set => base.VendorRef = value; }

        /// <summary>Where the goods come in or go out; a change on a loaded document moves its fills on the next save.</summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "BillLocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public override EntityRef LocationRef
        {
            get { return _locationRef; }
            set
            {
                if (IsLoaded && value != null && _locationRef != null && value.Id != _locationRef.Id && !_oldLocId.HasValue)
                    _oldLocId = _locationRef.Id;
                _locationRef = value;
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "BillClassID", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public override EntityRef ClassRef { get => base.ClassRef; set => base.ClassRef = value; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Currency", ForeignKey = "BillCurrencyID", PrimaryKey = "NCCurrencyID", PrimaryName = "Name", PrimaryDesc = "Code", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Currency)]
        public override EntityRef CurrencyRef { get => base.CurrencyRef; set => base.CurrencyRef = value; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BillFXRate")]
        public override decimal ExchangeRate { get => base.ExchangeRate; set => base.ExchangeRate = value; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "tblVendorAddresses", ForeignKey = "BillPayToId", PrimaryKey = "SeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Left,
            SourceForeignKey = "BillVendorID", SourcePrimaryKey = "VendorID", RecordType = RecordTypeEnum.VendorAddress)]
        public override EntityRef BillAddressRef { get => base.BillAddressRef; set => base.BillAddressRef = value; }

        /// <summary>The vendor address the bill is paid to, read with the document.</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]
        [NCJoinAddressExt(PropertyName = "BillAddressRef", ObjectType = typeof(VendorAddress))]
        public Address BillAddress { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Term", ForeignKey = "BillTermID", PrimaryKey = "NCTermID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Term)]
        public override EntityRef TermRef { get => base.TermRef; set => base.TermRef = value; }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BillMemo")]
        public override string Memo { get => base.Memo; set => base.Memo = value; }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "BillInternalNotes")]
        public override string InternalNotes { get => base.InternalNotes; set => base.InternalNotes = value; }

        [NCRecordInfoColumns(CreatedDate = "BillCreatedDate", ModifiedDate = "BillLastModified", CreatedBy = "BillCreatedByUser", ModifiedBy = "BillLastModifiedBy")]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name = "BillAmount")]
        [NCReadOnly]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal TotalAmount { get => base.TotalAmount; set => base.TotalAmount = value; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal ChargesShippingAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal ChargesDutyAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal ChargesInsuranceAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal ChargesOtherAmount { get; set; }

        [NCColumn("BillIsClosed")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsClosed { get; set; }

        [NCDocExternalRefColumns("BillQBTxnID", "BillQBDocNo", "BillSyncQB", "", "BillQBJETxnID")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DocExternalRef IntegrationRef { get; set; }

        [NCReadOnly, NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef StatusRef
        {
            get { return _statusRef; }
            set
            {
                if (!IsLoaded || value == null || (_statusRef != null && _statusRef.Id == value.Id))
                {
                    _statusRef = value;
                    return;
                }
                var status = new DocStatusService(AppSession).Load(value.Id);
                _statusRef = new EntityRef { Id = status.Id, Name = status.Name };
                StatusType = status.StatusType;
            }
        }

        [NCExcludeFromLayout, NCExcludeFromSave, NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public override StatusTypeEnum StatusType { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public override string CustomFieldTable { get { return "tblBill"; } }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<LineItem> LineItems { get; set; }

        /// <summary>Read only once closed or synced to accounting.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public override bool IsReadOnly
        {
            get { return IsClosed || (IntegrationRef != null && IntegrationRef.IsSynced); }
            set { }
        }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool LocationIsDirty { get { return _oldLocId.HasValue; } }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool DateIsDirty { get { return _oldDate.HasValue; } }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool ExchangeRateIsDirty { get { return _oldExchangeRate.HasValue; } }

        #endregion

        #region lines

        public List<ReceiverLineItem> GetReceiverLineItems()
        {
            return LineItems.OfType<ReceiverLineItem>().ToList();
        }

        /// <summary>A line for editing (a document held in session state has no session of its own: the editors
        /// read its fill bins and lots through their own services).</summary>
        public ReceiverLineItem GetReceiverLineItemByLineId(int lineId)
        {
            return GetReceiverLineItems().FirstOrDefault(l => l.Id == lineId);
        }

        /// <summary>Loads the lines (quantities as stored, positive), with their fill bins and lots when asked.</summary>
        internal void LoadItems(bool withFillBins = false)
        {
            var service = new ReceiverLineItemService(AppSession);
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, FieldName = "BItemBillID", FilterValueArray = DocNo.ToString(), FieldType = DataTypeEnum.ncInt },
                new FilterField { IsHidden = true, FieldName = "BItemBillTranID", FilterValueArray = ((int)TranType).ToString(), FieldType = DataTypeEnum.ncInt }
            };
            LineItems.Clear();
            LineItems.AddRange(service.List(filters).OrderBy(l => l.LineNo));

            DocLines.PopulateBins(AppSession, TranType, DocNo, LocationRef, GetReceiverLineItems(), withFillBins);
        }

        /// <summary>Adds a line for an item at the given cost (else the item's standard cost).</summary>
        public ReceiverLineItem AddReceiverLineItem(int itemId, decimal quantity, decimal? cost = null)
        {
            var item = new ItemHasQuantity(AppSession);
            item.Load(itemId);
            var line = new ReceiverLineItem
            {
                ItemRef = new EntityRef { Id = itemId, Name = item.FullName },
                Description = item.Description,
                UomRef = item.UomRef,
                UomConversionRate = decimal.One,
                ItemType = item.Type,
                TrackLotOrSerial = item.TrackLotOrSerial,
                Quantity = quantity
            };
            line.Cost = cost ?? item.StdCost;
            if (ConversionsHelper.IsTrackQuantityType(line.ItemType) && LocationRef != null)
                line.DefaultBinId = new ItemHasQuantityService(AppSession).GetDefaultBinId(itemId, LocationRef.Id);
            return AddReceiverLineItem(line);
        }

        /// <summary>Adds a line to the document (numbered after the last one).</summary>
        public ReceiverLineItem AddReceiverLineItem(ReceiverLineItem line)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            line.DocNo = DocNo;
            line.TranType = TranType;
            line.LineNo = Convert.ToInt16(LineItems.Count + 1);
            LineItems.Add(line);
            return line;
        }

        /// <summary>
        /// Saves a line. With a general quantity, an item kept in stock gets that quantity put into (receiver) or
        /// taken from (vendor return) its default bin (one bin only; zero removes the fills), a line without
        /// stock takes it as its quantity. The fills are posted to the inventory ledger after the save. The excluded
        /// properties (those the user's role may not edit) keep their stored values.
        /// </summary>
        public ReceiverLineItem SaveReceiverLineItem(ReceiverLineItem line, decimal? generalQuantity = null, DBConn db = null, string[] excludeProperties = null)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            bool ownDb = db == null;
            if (ownDb) db = AppSession.GetDBContext();
            var lineService = new ReceiverLineItemService(AppSession) { DB = db, ExcludeProperties = excludeProperties };
            var binService = new FillBinService(AppSession) { DB = db };
            var posted = new List<FillBinBase>();
            var removed = new List<FillBinBase>();
            try
            {
                line.DocNo = DocNo;
                line.TranType = TranType;
                bool tracked = ConversionsHelper.IsTrackQuantityType(line.ItemType);
                if (generalQuantity.HasValue && tracked && !line.TrackLotOrSerial)
                {
                    var existing = line.Id == 0 ? new List<FillBin>()
                        : binService.List(TranType, DocNo, line.ItemRef.Id, null, null, line.LineNo, null);
                    if (existing.Count > 1)
                        throw new UIException(ValidationErrors.MoreThanOneBinToEdit);
                    if (generalQuantity.Value == 0)
                    {
                        foreach (var fb in existing)
                        {
                            removed.Add(fb);
                            db.ExecNonQuery("DELETE FROM tblItemLot WHERE ItemLotID = " + fb.Id);
                        }
                    }
                    else
                    {
                        FillBin fill = existing.FirstOrDefault() ?? new FillBin { BinRef = new EntityRef { Id = line.DefaultBinId }, ItemRef = line.ItemRef };
                        fill.Quantity = generalQuantity.Value;
                        fill = line.SaveFillBin(AppSession, db, this, fill, null, true);
                        posted.Add(fill);
                    }
                    line.Quantity = generalQuantity.Value;
                }
                else if (generalQuantity.HasValue && !tracked)
                {
                    line.Quantity = generalQuantity.Value;
                }

                line.Bins = null;   // the fills loaded with the document (its page's) are stale: the line keeps its quantity, as an adjustment's does
                line = lineService.Save(line);
                if (!LineItems.Any(l => l.Id == line.Id))
                    LineItems.Add(line);

                if (ownDb)
                    CalculateAndSave(db);
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(db);
            }
            PostToLedger(line, posted, removed);
            return line;
        }

        /// <summary>Removes a line with its fills, renumbers the lines after it (and their fills), counts its purchase
        /// order's received quantities again and takes the fills out of the ledger.</summary>
        public bool DeleteLine(int lineId)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            var line = GetReceiverLineItems().FirstOrDefault(l => l.Id == lineId);
            if (line == null)
                return false;
            DBConn db = AppSession.GetDBContext();
            var removed = new List<FillBinBase>();
            const string fills = "{0} WHERE ItemLotTxnTypeID = {1} AND ItemLotSourceID = {2} AND ItemLotItemID = {3} AND ItemLotRefNo3 = {4}";
            const string lots = "{0} WHERE ILNoTxnTypeID = {1} AND ILNoSourceID = {2} AND ILNoItemID = {3} AND ILNoRefNo3 = {4}";
            try
            {
                if (line.TrackLotOrSerial)
                    removed.AddRange(new FillLotOrSerialService(AppSession) { DB = db }.List(TranType, DocNo, line.ItemRef.Id, null, null, line.LineNo));
                else
                    removed.AddRange(new FillBinService(AppSession) { DB = db }.List(TranType, DocNo, line.ItemRef.Id, null, null, line.LineNo));
                db.ExecNonQuery(string.Format(lots, "DELETE FROM tblItemLotNumbers", (int)TranType, DocNo, line.ItemRef.Id, line.LineNo));
                db.ExecNonQuery(string.Format(fills, "DELETE FROM tblItemLot", (int)TranType, DocNo, line.ItemRef.Id, line.LineNo));
                new ReceiverLineItemService(AppSession) { DB = db }.Delete(lineId);
                LineItems.Remove(line);
                foreach (var other in GetReceiverLineItems().Where(l => l.LineNo > line.LineNo))
                {
                    short lineNo = Convert.ToInt16(other.LineNo - 1);
                    db.ExecNonQuery(string.Format(lots, "UPDATE tblItemLotNumbers SET ILNoRefNo3 = " + lineNo, (int)TranType, DocNo, other.ItemRef.Id, other.LineNo));
                    db.ExecNonQuery(string.Format(fills, "UPDATE tblItemLot SET ItemLotRefNo3 = " + lineNo, (int)TranType, DocNo, other.ItemRef.Id, other.LineNo));
                    db.ExecNonQuery(string.Format("UPDATE tblBillItem SET BItemSeqNo = {0} WHERE BItemID = {1}", lineNo, other.Id));
                    other.LineNo = lineNo;
                }
                if (line.LinkedInfo != null && line.LinkedInfo.DocNo != 0)
                {
                    db.ExecNonQuery(string.Format("exec sp_UpdatePOShipped {0}, {1}", DBFunc.FixString(line.LinkedInfo.DocNo.ToString()), (int)line.LinkedInfo.TranType));
                    var poService = new PurchaseOrderService(AppSession) { DB = db };
                    poService.UpdateStatus(poService.Load(line.LinkedInfo.DocNo), true);
                }
                CalculateAndSave(db);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            PostToLedger(line, new List<FillBinBase>(), removed);
            return true;
        }

        /// <summary>Fills a vendor return line from stock at the document's location and posts the fills. Lot and
        /// serial items are filled by hand.</summary>
        public ErrorCodeEnum AttemptFill(ReceiverLineItem line, decimal quantity)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            if (line.TrackLotOrSerial)
                return ErrorCodeEnum.ManualEntryRequired;

            var result = line.AttemptToFill(AppSession, this, LocationRef.Id, quantity);
            if (line.Bins != null && line.Bins.Count > 0)
            {
                var posted = new List<FillBinBase>();
                DBConn db = AppSession.GetDBContext();
                try
                {
                    foreach (FillBin fb in line.Bins)
                        posted.Add(line.SaveFillBin(AppSession, db, this, fb, null, true));
                }
                finally
                {
                    DBFunc.HandleCloseConnection(db);
                }
                line.Bins = null;
                PostToLedger(line, posted, new List<FillBinBase>());
            }
            return result;
        }

        private void PostToLedger(ReceiverLineItem line, List<FillBinBase> posted, List<FillBinBase> removed)
        {
            if (posted.Count == 0 && removed.Count == 0)
                return;
            var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                InventoryThreadHelper.RecalcAvailWithParam(line.ItemRef.Id, sessionClone);
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    var ledger = new InventoryLedgerService(sessionClone);
                    foreach (var fb in posted) ledger.Record(this, line, fb);
                    foreach (var fb in removed) ledger.Delete(this, line, fb);
                }
            });
        }

        #endregion

        #region totals and after-save changes

        /// <summary>The lines' cost plus the landed charges.</summary>
        public void Calculate()
        {
            TotalAmount = GetReceiverLineItems().Sum(l => l.CostExt)
                          + ChargesShippingAmount + ChargesDutyAmount + ChargesInsuranceAmount + ChargesOtherAmount;
        }

        /// <summary>Recalculates the total from the lines and saves the header through the document's service.</summary>
        internal void CalculateAndSave(DBConn db)
        {
            if (LineItems.Count == 0)
                LoadItems();
            Calculate();
            dynamic service = DataServiceHelper.GetService(TranType, AppSession);
            service.DB = db;
            service.Save((dynamic)this);
        }

        /// <summary>Next document number for a new document; alerts for the create or change. The document, saved, is no
        /// longer new: its lines saved next (SaveReceiverLineItem, CalculateAndSave) update it.</summary>
        internal void RunAfterSaveProcs(bool isNew)
        {
            IsNew = false;
            DocLines.RunAfterSaveProcs(AppSession, this, isNew);
        }

        /// <summary>The document's movements start on its new date.</summary>
        internal void ChangeDateIfNecessary()
        {
            if (SystemVariables.IsSaaS && !AppSession.IsRecording)
                new InventoryLedgerService(AppSession).UpdateMovementStartDateOnly(this);
            _oldDate = null;
        }

        /// <summary>After a location change the fills of the lines move to the bins of the new location.</summary>
        internal void ChangeLocationIfNecessary(DBConn db)
        {
            if (!_oldLocId.HasValue)
                return;
            DocLines.ChangeLocation(AppSession, db, this, LocationRef.Id, GetReceiverLineItems());
            _oldLocId = null;
        }

        /// <summary>A changed exchange rate converts the stored total, charges and line costs.</summary>
        internal void UpdateExhcnageRateIfNecessary(DBConn db)
        {
            if (!_oldExchangeRate.HasValue || _oldExchangeRate.Value == 0)
                return;
            decimal old = _oldExchangeRate.Value;
            db.ExecNonQuery(string.Format(" UPDATE tblBill SET {0} WHERE BillID = {1} AND BillTranID = {2}",
                ConversionsHelper.ChangeExhangeRateSQLSnippet("BillAmount", old, ExchangeRate), DocNo, (int)TranType));
            db.ExecNonQuery(string.Format(" UPDATE tblBillItem SET {0} WHERE BItemBillID = {1} AND BItemBillTranID = {2}",
                ConversionsHelper.ChangeExhangeRateSQLSnippet("BItemCostPer", old, ExchangeRate), DocNo, (int)TranType));
            _oldExchangeRate = null;
        }

        #endregion
    }
}
