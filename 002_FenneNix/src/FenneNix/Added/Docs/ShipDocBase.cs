using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// A customer document stored in tblShipDoc with its lines in tblShipDocItem (ship docs and customer
    /// returns): the header columns, the lines and the stock they are filled from (fill bins and lots), the
    /// changes the services carry out after a save (date, location, exchange rate, tax codes, void), totals and
    /// taxes, and the posting of every fill to the inventory ledger.
    /// </summary>
    public class ShipDocBase : SalesDoc, ISyncedDoc
    {
        internal EntityRef _statusRef;
        internal bool _docWasVoided;
        private DateTime? _oldDate;
        private DateTime _date;

        public ShipDocBase() : this(null, RecordTypeEnum.ShipDoc)
        {
        }

        public ShipDocBase(SessionInfo session, RecordTypeEnum tranType) : base(session, tranType)
        {
            LineItems = new List<LineItem>();
            IntegrationRef = new DocExternalRef();
        }

        #region header columns

        [NCExcludeFromSave, NCExcludeFromLoad]
        public override string CustomFieldTable { get { return "tblShipDoc"; } }

        [NCColumn(Name = "SDDate")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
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

        [NCColumn(Name = "SDRev")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public override short Revision { get; set; }

        [NCColumn("SDIsClosed")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsClosed { get; set; }

        [NCColumn("SDShipDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? ShipDate { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class",
            ForeignKey = "SDClassID",
            PrimaryKey = "NCClassID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Class)]
        public override EntityRef ClassRef
        {
            get { return base.ClassRef; }
            set { base.ClassRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCAddressColumns(PrefixPhysical = "SDBillAdd", PrefixContact = "SDBillAdd")]
        public override CustomerAddress BillAddress
        {
            get { return base.BillAddress; }
            set { base.BillAddress = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Currency",
            ForeignKey = "SDCurrencyID",
            PrimaryKey = "NCCurrencyID",
            PrimaryDesc = "Name",
            PrimaryName = "Code", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Currency)]
        public override EntityRef CurrencyRef
        {
            get { return base.CurrencyRef; }
            set { base.CurrencyRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDFXRate")]
        public override decimal ExchangeRate
        {
            get { return base.ExchangeRate; }
            set { base.ExchangeRate = value; }
        }
        [NCColumn(Name = "SDCustomerPO")]
        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(25, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public override string CustomerPO
        {
            get { return base.CustomerPO; }
            set { base.CustomerPO = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCDisplayOrder(Order = 1)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "Customer",
            ForeignKey = "SDCustomerID",
            PrimaryKey = "NCCustomerID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public override EntityRef CustomerRef
        {
            get { return base.CustomerRef; }
            set { base.CustomerRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDDiscountAmount")]
        [NCReadOnly]
        [UIHint("NegativeAmount")]
        public override decimal DiscountAmount
        {
            get { return base.DiscountAmount; }
            set { base.DiscountAmount = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemDiscount",
            ForeignKey = "SDItemDiscountID",
            PrimaryKey = "NCItemDiscountID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Discount)]
        [NCReadOnly]
        public override EntityRef DiscountRef
        {
            get { return base.DiscountRef; }
            set { base.DiscountRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDID")]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public override int DocNo
        {
            get { return base.DocNo; }
            set { base.DocNo = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode",
            ForeignKey = "SDDiscountSalesTaxCode",
            PrimaryKey = "NCSalesTaxCodeID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesTaxCode)]
        [NCReadOnly]
        public override EntityRef DiscountSalesTaxCodeRef
        {
            get { return base.DiscountSalesTaxCodeRef; }
            set { base.DiscountSalesTaxCodeRef = value; }
        }
        [NCColumn(Name = "SDFOB")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override string FOB
        {
            get { return base.FOB; }
            set { base.FOB = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDStateTaxRate")]
        [UIHint("Percent")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal ItemSalesTaxRate
        {
            get { return base.ItemSalesTaxRate; }
            set { base.ItemSalesTaxRate = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemSalesTax",
            ForeignKey = "SDTaxID",
            PrimaryKey = "NCItemSalesTaxID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.ItemSalesTax)]
        [NCReadOnly]
        public override EntityRef ItemSalesTaxRef
        {
            get { return base.ItemSalesTaxRef; }
            set { base.ItemSalesTaxRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDInternalNotes")]
        [UIHint("TextArea")]
        public override string InternalNotes
        {
            get { return base.InternalNotes; }
            set { base.InternalNotes = value; }
        }
        [NCColumn(Name = "SDDescription")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override string Memo
        {
            get { return base.Memo; }
            set { base.Memo = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblLocations",
            ForeignKey = "SDShipFromID",
            PrimaryKey = "LocID",
            PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Location)]
        public override EntityRef LocationRef
        {
            get { return base.LocationRef; }
            set { base.LocationRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDTranType")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override RecordTypeEnum TranType
        {
            get { return base.TranType; }
            set { base.TranType = value; }
        }
        [NCRecordInfoColumns(CreatedDate = "SDDateCreated",
            ModifiedDate = "SDLastModified",
            CreatedBy = "SDUserCreated",
            ModifiedBy = "SDUserLastModified")]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesRep",
            ForeignKey = "SDSalesRepID",
            PrimaryKey = "NCSalesRepID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesRep)]
        public override EntityRef SalesRepRef
        {
            get { return base.SalesRepRef; }
            set { base.SalesRepRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCAddressColumns(PrefixPhysical = "SDShipAdd", PrefixContact = "SDShipAdd")]
        public override CustomerAddress ShipAddress
        {
            get { return base.ShipAddress; }
            set { base.ShipAddress = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDShipPrice")]
        [NCReadOnly]
        [UIHint("Amount")]
        [Range(0d, Double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public override decimal ShipAmount
        {
            get { return base.ShipAmount; }
            set { base.ShipAmount = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ShipMethod",
            ForeignKey = "SDShipMethodID",
            PrimaryKey = "NCShipMethodID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.ShipMethod)]
        [NCReadOnly]
        public override EntityRef ShipMethodRef
        {
            get { return base.ShipMethodRef; }
            set { base.ShipMethodRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode",
            ForeignKey = "SDShipSalesTaxCode",
            PrimaryKey = "NCSalesTaxCodeID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesTaxCode)]
        [NCReadOnly]
        public override EntityRef ShipSalesTaxCodeRef
        {
            get { return base.ShipSalesTaxCodeRef; }
            set { base.ShipSalesTaxCodeRef = value; }
        }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "tblAddresses",
            ForeignKey = "SDShipToID",
            PrimaryKey = "AddSeqNo",
            PrimaryName = "AddTitle",
            Type = JoinTypeEnum.Inner,
            RecordType=RecordTypeEnum.CustomerAddress,
            SourceForeignKey="SDCustomerID", SourcePrimaryKey="AddSourceID", PairedToProperty="CustomerRef")]
        [NCDisplayOrder(Order=2)]
        public override EntityRef ShipToRef
        {
            get { return base.ShipToRef; }
            set { base.ShipToRef = value; }
        }
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "SDFedTaxAmount", TaxableAmountField = "SDFedTaxableAmount")]
        public override SalesTaxInfo FedSalesTaxInfo
        {
            get { return base.FedSalesTaxInfo; }
            internal set { base.FedSalesTaxInfo = value; }
        }
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "SDStateTaxAmount", TaxableAmountField = "SDStateTaxableAmount")]
        public override SalesTaxInfo StateSalesTaxInfo
        {
            get { return base.StateSalesTaxInfo; }
            internal set { base.StateSalesTaxInfo = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Term",
            ForeignKey = "SDTermID",
            PrimaryKey = "NCTermID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Term)]
        public override EntityRef TermRef
        {
            get { return base.TermRef; }
            set { base.TermRef = value; }
        }
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDAmount")]
        [UIHint("Amount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal TotalAmount
        {
            get { return base.TotalAmount; }
            set { base.TotalAmount = value; }
        }
        [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly, NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        [NCReportField(Include=true, Formula= "{TA}.SDAmount -  {TA}.SDFedTaxAmount -  {TA}.SDStateTaxAmount -  {TA}.SDShipPrice +  {TA}.SDDiscountAmount")]
        public override decimal SubTotalAmount
        {
            get { return base.SubTotalAmount; }
            set { base.SubTotalAmount = value; }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Contact",
            ForeignKey = "SDContactID",
            PrimaryKey = "ID",
            PrimaryName = "Title", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Contact)]
        public override EntityRef ContactRef
        {
            get { return base.ContactRef; }
            set { base.ContactRef = value; }
        }

        [NCDocRef(DocNo = "SDSourceID", TranType = "SDSourceTranTypeID")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override LinkedDocInfo LinkedDocRef
        {
            get { return base.LinkedDocRef; }
            set { base.LinkedDocRef = value; }
        }

        [NCDocExternalRefColumns("SDQBTxnID", "SDQBDocNo", "SDSyncQB", "", "SDQBJETxnID")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DocExternalRef IntegrationRef { get; set; }

        /// <summary>The document's status; a loaded document changed to a voided status is voided on its next save.</summary>
        [NCReadOnly, NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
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
                if (status.StatusType == StatusTypeEnum.Voided && StatusType != StatusTypeEnum.Voided)
                    _docWasVoided = true;
                _statusRef = new EntityRef { Id = status.Id, Name = status.Name };
                StatusType = status.StatusType;
            }
        }

        [NCExcludeFromLayout, NCExcludeFromSave, NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public override StatusTypeEnum StatusType { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal TotalWeight
        {
            get { return GetShipDocLineItems().Sum(l => l.WeightExt); }
            set { }
        }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<LineItem> LineItems { get; set; }

        #endregion

        #region state of an edit

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout, NCExcludeFromImport]
        internal bool DateIsDirty { get { return _oldDate.HasValue; } }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout, NCExcludeFromImport]
        internal bool ExchangeRateIsDirty { get { return _oldExchangeRate.HasValue; } }

        /// <summary>The document was set to a voided status in this edit.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout, NCExcludeFromImport]
        internal bool WasVoided { get { return _docWasVoided; } }

        /// <summary>Read only once voided, synced to accounting or closed.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public override bool IsReadOnly
        {
            get { return StatusType == StatusTypeEnum.Voided || IsClosed || (IntegrationRef != null && IntegrationRef.IsSynced); }
            set { }
        }

        #endregion

        #region lines

        public List<ShipDocLineItem> GetShipDocLineItems()
        {
            return LineItems.OfType<ShipDocLineItem>().ToList();
        }

        /// <summary>A line for editing, with its fill bins and lots (a document held in session state has no session of its
        /// own: its lines keep the bins they were loaded with).</summary>
        public ShipDocLineItem GetEditableLineById(int lineId)
        {
            var line = GetShipDocLineItems().FirstOrDefault(l => l.Id == lineId);
            if (line != null && AppSession != null && ConversionsHelper.IsTrackQuantityType(line.ItemType))
                line.GetAndPopulateFillBin(this, 0, 0, 0, AppSession);
            if (line != null && AppSession != null && line.LinkedInfo != null && line.LinkedInfo.DocNo != 0)
                LoadLinkedQuantities(line);
            return line;
        }

        /// <summary>What the order line a ship doc line fills (LinkedInfo) has ordered and shipped, on its date: its
        /// tblSalesOrderItemLoc rows (sp_UpdateSOShipped counts them shipped), as a fill from the available stock asks
        /// (FillLineItem.SaveBinOrLotFromAvailableInventory: what is unfilled); the line is loaded without them.</summary>
        private void LoadLinkedQuantities(ShipDocLineItem line)
        {
            var linked = line.LinkedInfo;
            DBConn db = AppSession.GetDBContext();
            using (db.Connection)
            {
                string sql = string.Format("SELECT SUM(ABS(SOILQuantity)) AS Ordered, SUM(ABS(ISNULL(SOILShipped, 0))) AS Shipped FROM tblSalesOrderItemLoc " +
                    "WHERE SOILSOID = {0} AND SOILSOTranTypeID = {1} AND SOILSOIDisplayOrder = {2}{3}", linked.DocNo, (int)linked.TranType, linked.LineNo,
                    linked.PromiseDate > DateTime.MinValue ? " AND SOILSOIDShipDate = " + DBFunc.FixDate(linked.PromiseDate) : "");
                using (var rdr = db.ExecReader(sql))
                {
                    if (rdr.Read())
                    {
                        linked.QuantityOrdered = ConversionsHelper.GetDisplayQty(line.UomConversionRate, DBFunc.DBDecimalValue(rdr, "Ordered"));
                        linked.QuantityFilled = ConversionsHelper.GetDisplayQty(line.UomConversionRate, DBFunc.DBDecimalValue(rdr, "Shipped"));
                        if (!linked.IsManuallyCleared)
                            linked.IsCleared = linked.QuantityFilled >= linked.QuantityOrdered;   // as a fill's quantity sets it (Fill.Quantity)
                    }
                }
            }
        }

        /// <summary>Loads the lines (quantities as stored, positive), with their fill bins and lots when asked.</summary>
        internal void LoadItems(bool withFillBins = false)
        {
            var service = new ShipDocLineItemService(AppSession);
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, FieldName = "SDISDID", FilterValueArray = DocNo.ToString(), FieldType = DataTypeEnum.ncInt },
                new FilterField { IsHidden = true, FieldName = "SDISDTranTypeID", FilterValueArray = ((int)TranType).ToString(), FieldType = DataTypeEnum.ncInt }
            };
            LineItems.Clear();
            LineItems.AddRange(service.List(filters).OrderBy(l => l.LineNo));
            GetShipDocLineItems().ForEach(l => l.Quantity = Math.Abs(l.Quantity));   // a fill stores the line's quantity signed (out: negative)

            DocLines.PopulateBins(AppSession, TranType, DocNo, LocationRef, GetShipDocLineItems(), withFillBins);
        }

        /// <summary>Adds a line for an item at the customer's price (or the price given).</summary>
        public ShipDocLineItem AddShipDocLineItem(int itemId, decimal quantity, decimal? price = null)
        {
            var item = new ItemHasQuantity(AppSession);
            item.Load(itemId);
            var line = new ShipDocLineItem
            {
                ItemRef = new EntityRef { Id = itemId, Name = item.FullName },
                Description = item.Description,
                UomRef = item.UomRef,
                UomConversionRate = decimal.One,
                ItemType = item.Type,
                TrackLotOrSerial = item.TrackLotOrSerial,
                StdCost = item.StdCost,
                Quantity = quantity
            };
            if (item.SalesTaxCodeRef != null)
                line.SalesTaxCodeRef = new LineItemSaleTaxCodeRef { Id = item.SalesTaxCodeRef.Id, Name = item.SalesTaxCodeRef.Name };
            if (price.HasValue)
                line.Price = price.Value;
            else
                line.Price = new PriceLevelHelper(AppSession).GetPrice(itemId, quantity, CustomerRef == null ? 0 : CustomerRef.Id, decimal.One,
                    CurrencyRef == null ? 0 : CurrencyRef.Id, ExchangeRate == 0 ? decimal.One : ExchangeRate);
            if (ConversionsHelper.IsTrackQuantityType(line.ItemType) && LocationRef != null)
                line.DefaultBinId = new ItemHasQuantityService(AppSession).GetDefaultBinId(itemId, LocationRef.Id);
            return AddShipDocLineItem(line);
        }

        /// <summary>Adds a line to the document (numbered after the last one).</summary>
        public ShipDocLineItem AddShipDocLineItem(ShipDocLineItem line)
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
        /// Saves a line. With a general quantity, an item kept in stock gets that quantity filled from its
        /// default bin (one bin only; more bins are edited bin by bin, zero removes the fills), a line without
        /// stock takes it as its quantity. The fills are posted to the inventory ledger after the save.
        /// </summary>
        public ShipDocLineItem SaveShipDocLineItem(ShipDocLineItem line, decimal? generalQuantity = null, DBConn db = null)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            bool ownDb = db == null;
            if (ownDb) db = AppSession.GetDBContext();
            var lineService = new ShipDocLineItemService(AppSession) { DB = db };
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

                line.Bins = null;   // the fills loaded with the document (its page's) are stale: the line keeps its quantity, as a receiver's does
                line = lineService.Save(line);
                if (!LineItems.Contains(line) && !LineItems.Any(l => l.Id == line.Id))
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

        /// <summary>Fills a line from stock at the document's location (the fill rules of the line), a lot or serial
        /// item from its lots first in first out as a fulfilment batch fills it, saves the fills and posts them.</summary>
        public ErrorCodeEnum AttemptFill(ShipDocLineItem line, decimal quantity)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);

            var result = line.AttemptToFill(AppSession, this, LocationRef.Id, quantity);
            if (line.Bins != null && line.Bins.Count > 0)
            {
                var posted = new List<FillBinBase>();
                DBConn db = AppSession.GetDBContext();
                try
                {
                    foreach (FillBin fb in line.Bins)
                    {
                        FillBin saved = line.SaveFillBin(AppSession, db, this, fb, null, true);
                        if (!line.TrackLotOrSerial || fb.LotOrSerials == null)
                        {
                            posted.Add(saved);
                            continue;
                        }
                        foreach (FillLotOrSerial lot in fb.LotOrSerials)
                        {
                            var fill = ReflectionHelper.CopyCommonProperties(lot, new DocFillLotOrSerial());
                            posted.Add(line.SaveFillLotOrSerial(AppSession, db, this, fill, null, true));
                        }
                    }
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

        /// <summary>Removes a line with its fills, renumbers the lines after it (and their fills) and takes its fills out of the ledger.</summary>
        public bool DeleteLine(int lineId)
        {
            if (IsReadOnly)
                throw new UIException(ValidationErrors.DocIsReadOnly);
            var line = GetShipDocLineItems().FirstOrDefault(l => l.Id == lineId);
            if (line == null)
                return false;
            DBConn db = AppSession.GetDBContext();
            var lineService = new ShipDocLineItemService(AppSession) { DB = db };
            var removed = new List<FillBinBase>();
            try
            {
                line.GetAndPopulateFillBin(this, 0, 0, 0, AppSession, db);
                if (line.Bins != null)
                    removed.AddRange(line.TrackLotOrSerial ? line.Bins.SelectMany(b => b.LotOrSerials).Cast<FillBinBase>() : line.Bins);
                db.ExecNonQuery(string.Format("DELETE FROM tblItemLotNumbers WHERE ILNoTxnTypeID = {0} AND ILNoSourceID = {1} AND ILNoItemID = {2} AND ILNoRefNo3 = {3}", (int)TranType, DocNo, line.ItemRef.Id, line.LineNo));
                db.ExecNonQuery(string.Format("DELETE FROM tblItemLot WHERE ItemLotTxnTypeID = {0} AND ItemLotSourceID = {1} AND ItemLotItemID = {2} AND ItemLotRefNo3 = {3}", (int)TranType, DocNo, line.ItemRef.Id, line.LineNo));
                lineService.Delete(lineId, true);
                LineItems.Remove(line);
                foreach (var other in LineItems.Where(l => l.LineNo > line.LineNo))
                {
                    db.ExecNonQuery(string.Format("UPDATE tblItemLotNumbers SET ILNoRefNo3 = {0} WHERE ILNoTxnTypeID = {1} AND ILNoSourceID = {2} AND ILNoItemID = {3} AND ILNoRefNo3 = {4}", other.LineNo - 1, (int)TranType, DocNo, other.ItemRef.Id, other.LineNo));
                    db.ExecNonQuery(string.Format("UPDATE tblItemLot SET ItemLotRefNo3 = {0} WHERE ItemLotTxnTypeID = {1} AND ItemLotSourceID = {2} AND ItemLotItemID = {3} AND ItemLotRefNo3 = {4}", other.LineNo - 1, (int)TranType, DocNo, other.ItemRef.Id, other.LineNo));
                    other.LineNo = Convert.ToInt16(other.LineNo - 1);
                    db.ExecNonQuery(string.Format("UPDATE tblShipDocItem SET SDIDisplayOrder = {0} WHERE SDICntr = {1}", other.LineNo, other.Id));
                }
                CalculateAndSave(db);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            line.Bins = null;
            PostToLedger(line, new List<FillBinBase>(), removed);
            return true;
        }

        /// <summary>Posts saved fills and takes removed ones out of the inventory ledger, in the background as the
        /// other documents do, and recalculates the item's availability.</summary>
        private void PostToLedger(ShipDocLineItem line, List<FillBinBase> posted, List<FillBinBase> removed)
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

        #region totals and taxes

        /// <summary>Sub total of the lines, discount and taxes.</summary>
        public void Calculate(DBConn db = null)
        {
            SubTotalAmount = GetShipDocLineItems().Sum(l => l.PriceExt);
            CalculateDiscount();
            CalculateTaxes(db);
        }

        private void CalculateTaxes(DBConn db)
        {
            FedSalesTaxInfo.TaxableAmount = 0;
            FedSalesTaxInfo.TaxAmount = 0;
            StateSalesTaxInfo.TaxableAmount = 0;
            StateSalesTaxInfo.TaxAmount = 0;
            if (LineItems.Count == 0 || CustomerRef == null || ShipToRef == null)
                return;

            if (_prefs == null)
                GetPrefs();
            var calc = new SalesTaxCalcService(AppSession) { DB = db };
            CustomerAddress address = GetCustomerAddressFromCache(CustomerRef.Id, ShipToRef.Id, db);
            List<SalesTaxCode> codes = calc.GetSalesTaxCodes("");
            SetTaxCodes(codes);
            SalesTaxCode discount = GetSalesTaxCode(DiscountSalesTaxCodeRef);
            SalesTaxCode customerCode = GetSalesTaxCode(address == null ? null : address.SalesTaxCodeRef);
            foreach (var line in GetShipDocLineItems())
            {
                var lineCode = codes.FirstOrDefault(c => line.SalesTaxCodeRef != null && c.Id == line.SalesTaxCodeRef.Id);
                if (lineCode == null) continue;
                SalesTaxCode code = calc.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, customerCode, lineCode);
                AddTax(calc.CalcTargetSalesTax(_isVatSystem, code, line.PriceExt, DiscountRate, discount, ItemSalesTaxRate));
            }
            if (ShipMethodRef != null)
            {
                SalesTaxCode shipCode = calc.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, customerCode, GetSalesTaxCode(ShipSalesTaxCodeRef));
                AddTax(calc.CalcTargetSalesTax(_isVatSystem, shipCode, ShipAmount, 0, discount, ItemSalesTaxRate));
            }

            if (!_isVatSystem)
            {
                int taxRnd = 1;
                CompanyPref taxPref = _prefs.FirstOrDefault(p => p.PreferenceName == "TaxRounding");
                if (taxPref != null && !string.IsNullOrEmpty(taxPref.PreferenceValue))
                    taxRnd = Convert.ToInt32(taxPref.PreferenceValue);
                Func<decimal, decimal> round = a => taxRnd == 1 ? Math.Round(a, 2) : ConversionsHelper.RoundDown(a, 2);
                FedSalesTaxInfo.TaxableAmount = round(FedSalesTaxInfo.TaxableAmount);
                FedSalesTaxInfo.TaxAmount = round(FedSalesTaxInfo.TaxAmount);
                StateSalesTaxInfo.TaxableAmount = round(StateSalesTaxInfo.TaxableAmount);
                StateSalesTaxInfo.TaxAmount = round(StateSalesTaxInfo.TaxAmount);
            }
        }

        private void AddTax(SalesTaxInfo[] info)
        {
            FedSalesTaxInfo.TaxableAmount += info[1].TaxableAmount;
            FedSalesTaxInfo.TaxAmount += info[1].TaxAmount;
            StateSalesTaxInfo.TaxableAmount += info[0].TaxableAmount;
            StateSalesTaxInfo.TaxAmount += info[0].TaxAmount;
        }

        /// <summary>Recalculates the header from the lines and saves it through the document's service.</summary>
        internal void CalculateAndSave(DBConn db)
        {
            if (LineItems.Count == 0)
                LoadItems();
            Calculate(db);
            dynamic service = DataServiceHelper.GetService(TranType, AppSession);
            service.DB = db;
            service.Save((dynamic)this);
        }

        #endregion

        #region after-save changes

        /// <summary>Next document number for a new document; alerts for the create or change. The document, saved, is no
        /// longer new: its lines saved next (SaveShipDocLineItem, CalculateAndSave) update it.</summary>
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
            DocLines.ChangeLocation(AppSession, db, this, LocationRef.Id, GetShipDocLineItems());
            _oldLocId = null;
        }

        /// <summary>A changed exchange rate converts the stored header and line amounts.</summary>
        internal void UpdateExhcnageRateIfNecessary(DBConn db)
        {
            if (!_oldExchangeRate.HasValue || _oldExchangeRate.Value == 0)
                return;
            decimal old = _oldExchangeRate.Value;
            db.ExecNonQuery(string.Format(" UPDATE tblShipDoc SET {0},{1},{2},{3},{4},{5},{6} WHERE SDID = {7} AND SDTranType = {8}",
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDDiscountAmount", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDShipPrice", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDFedTaxableAmount", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDFedTaxAmount", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDStateTaxableAmount", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDStateTaxAmount", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDPaymentAmount", old, ExchangeRate),
                DocNo, (int)TranType));
            db.ExecNonQuery(string.Format(" UPDATE tblShipDocItem SET {0},{1},{2} WHERE SDISDID = {3} AND SDISDTranTypeID = {4}",
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDIPrice", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDIStdPrice", old, ExchangeRate),
                ConversionsHelper.ChangeExhangeRateSQLSnippet("SDIStdCost", old, ExchangeRate),
                DocNo, (int)TranType));
            _oldExchangeRate = null;
        }

        /// <summary>Stores the lines' sales tax codes worked out for a changed ship-to.</summary>
        internal void UpdateItemSalesTaxCodeIfNecessary(DBConn db)
        {
            foreach (var line in GetShipDocLineItems())
            {
                var code = line.SalesTaxCodeRef ?? new LineItemSaleTaxCodeRef();
                db.ExecNonQuery(string.Format(
                    " UPDATE [tblShipDocItem] SET [SDISalesTaxCode] = {0}, [SDIIsTaxable] = {1}, [SDIStateTaxRate] = {2}, [SDIFedTaxRate] = {3} WHERE [SDICntr] = {4} ",
                    code.IsNullOrZero() ? "null" : code.Id.ToString(), DBFunc.FixBool(code.IsTaxable),
                    DBFunc.FixNonString(code.StateTaxRate), DBFunc.FixNonString(code.FedTaxRate), line.Id));
            }
        }

        /// <summary>Works out the lines' sales tax codes for the ship-to's tax code.</summary>
        internal void RecalcItemSalesTaxCodeIfNecessary()
        {
            if (_prefs == null)
                GetPrefs();
            var calc = new SalesTaxCalcService(AppSession);
            var address = (CustomerAddress)new AddressService(AppSession).Load(ShipToRef.Id, CustomerRef.Id, RecordTypeEnum.Customer);
            foreach (var line in GetShipDocLineItems())
            {
                var current = line.SalesTaxCodeRef ?? new LineItemSaleTaxCodeRef();
                SalesTaxCode code = calc.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, GetSalesTaxCode(address.SalesTaxCodeRef),
                    new SalesTaxCode { Id = current.Id, Name = current.Name });
                if (code == null || code.Id == 0)
                {
                    line.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
                    continue;
                }
                line.SalesTaxCodeRef = new LineItemSaleTaxCodeRef { Id = code.Id, Name = code.Name };
                line.SalesTaxCodeRef.IsTaxable = code.IsTaxable;
                line.SalesTaxCodeRef.FedTaxRate = code.Tax1Rate;
                line.SalesTaxCodeRef.StateTaxRate = code.Tax2Rate;
            }
        }

        /// <summary>
        /// A document set to voided gives its stock back: its fills are removed, the lines keep their item with
        /// quantity zero, and (when asked) the fills are taken out of the inventory ledger.
        /// </summary>
        internal void VoidIfNecessary(DBConn db, bool updateLedger = true)
        {
            if (!_docWasVoided)
                return;
            var lines = GetShipDocLineItems();
            var clones = lines.Where(l => l.Bins != null)
                              .Select(l => new { Line = l, Fills = l.TrackLotOrSerial ? l.Bins.SelectMany(b => b.LotOrSerials).Cast<FillBinBase>().ToList() : l.Bins.Cast<FillBinBase>().ToList() })
                              .ToList();
            db.ExecNonQuery(string.Format("DELETE FROM [tblItemLotNumbers] WHERE [ILNoTxnTypeID] = {0} AND [ILNoSourceID] = {1}", (int)TranType, DocNo));
            db.ExecNonQuery(string.Format("DELETE FROM [tblItemLot] WHERE [ItemLotTxnTypeID] = {0} AND [ItemLotSourceID] = {1}", (int)TranType, DocNo));
            db.ExecNonQuery(string.Format("UPDATE [tblShipDocItem] SET [SDIQuantity] = 0 WHERE [SDISDID] = {0} AND [SDISDTranTypeID] = {1}", DocNo, (int)TranType));
            foreach (var line in lines)
            {
                line.Quantity = 0;
                line.Bins = null;
            }
            _docWasVoided = false;

            if (updateLedger && clones.Count > 0)
            {
                var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(sessionClone, clones.Select(c => c.Line.ItemRef.Id).Distinct().ToArray());
                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        var ledger = new InventoryLedgerService(sessionClone);
                        foreach (var c in clones)
                            foreach (var fill in c.Fills)
                                ledger.Delete(this, c.Line, fill);
                    }
                });
            }
        }

        #endregion
    }
}
