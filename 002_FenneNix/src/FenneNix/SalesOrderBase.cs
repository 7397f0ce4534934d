using FenneNix.Resources;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Mvc;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.Transactions;

namespace FenneNix
{
    /// <summary>
    /// The document number serves both as the value and as the display text whenever this record is
    /// listed or referenced.
    /// </summary>
    [NCDisplayHint(ByPassNameUniquenessCheck = true, RequiresIdForUpdate = true, ValueProperty = "DocNo", TextProperty = "DocNo")]
    public class SalesOrderBase : SalesDoc
    {
        /// <summary>
        /// Set through SetHasChanged; while it is non-null, UpdatePromiseDateOrShipToIfNecessary
        /// rewrites the address of every ship-to row of this document to the header ShipToRef.Id
        /// and then sets it back to null. Only whether it is null matters, because the id stored
        /// here is never written itself.
        /// </summary>
        internal int? _shipHasChanged;
        /// <summary>
        /// Set through SetHasChanged; while it is non-null, the next
        /// UpdatePromiseDateOrShipToIfNecessary sets every date row and dependency target date of
        /// this document to the header PromiseDate and then clears it. The stored date value itself
        /// is not used.
        /// </summary>
        internal DateTime? _promiseDateHasChanged;
        /// <summary>
        /// Raised by DetermineClearedStatus for the Voided and Reopened conditions after it has
        /// changed IsCleared on every order row. ReloadItems reports it to callers, and
        /// UpdateItemsIsClearedIfNecessary uses it to decide whether to persist each row's
        /// IsCleared, lowering it again afterward.
        /// </summary>
        internal bool _clearedHasChanged;
        /// <summary>
        /// Raised by the StatusRef setter when a sales order moves from a Closed status to a status
        /// of another type; this class only ever sets it to true.
        /// </summary>
        internal bool _ForceReopen;
        /// <summary>
        /// Backing store for StatusRef. The setter's final step and DetermineClearedStatus on an
        /// empty order change its Id and Name in place, so those paths need it to be non-null; the
        /// redirect paths replace it with a new EntityRef instead.
        /// </summary>
        internal EntityRef _statusRef;
        /// <summary>
        /// Created on first use by PopulateStyleSelection and reused for every later style
        /// selection built through this document instance.
        /// </summary>
        private StyleService _styleServ;
        #region Ctor
        /// <summary>
        /// initializes a new sales order
        /// </summary>
        /// <param name="session"><see cref="SessionInfo" /> object</param>
        /// <param name="tranType">sales order or quote</param>
        public SalesOrderBase(SessionInfo session, RecordTypeEnum tranType)
            : base(session, tranType)
        {
            // Both constructors run this so LineItems is never null; every Add method, the totals
            // and LineNo assignment call into that list straight away.
            InitializeOrder();
        }
        /// <summary>
        /// initializes a new sales order
        /// </summary>
        public SalesOrderBase() 
        {
            // Same setup as the session constructor; methods that open a DBConn or create services
            // read AppSession, so it must be assigned before they run.
            InitializeOrder();
        }
        #endregion
        #region Overridden inherited Members
        /// <summary>
        /// custom field table name defined by sales order
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public override string CustomFieldTable { get { return "tblSalesOrder"; } }
        /// <summary>
        /// class reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class",
            ForeignKey = "SOClassID",
            PrimaryKey = "NCClassID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Class)]
        public override EntityRef ClassRef
        {
            // Like the other pass-through overrides in this region, this stores nothing itself; it
            // exists so the attributes above can bind the inherited value to this table's own
            // column and join names.
            get { return base.ClassRef; }
            set { base.ClassRef = value; }
        }
        /// <summary>
        /// Sales Order Bill to address
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCAddressColumns(PrefixPhysical = "SOBillAdd", PrefixContact = "SOBillAdd")]
        public override CustomerAddress BillAddress
        {
            get { return base.BillAddress; }
            set { base.BillAddress = value; }
        }
        /// <summary>
        /// currency reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Currency",
            ForeignKey = "SOCurrencyID",
            PrimaryKey = "NCCurrencyID",
            PrimaryDesc = "Name",
            PrimaryName = "Code", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Currency)]
        public override EntityRef CurrencyRef
        {
            get { return base.CurrencyRef; }
            set { base.CurrencyRef = value; }
        }
        /// <summary>
        /// SO Exchange Rate
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOFXRate")]
        public override decimal ExchangeRate
        {
            get { return base.ExchangeRate; }
            // Every stored price and cost is converted to display terms with this rate on load and
            // back on save, so it has to be in place before LoadItems and before any line is
            // saved.
            set { base.ExchangeRate = value; }
        }
        /// <summary>
        /// SO Date
        /// </summary>
        [NCColumn(Name = "SOOrderDate")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
        public override DateTime Date
        {
            get { return base.Date; }
            set { base.Date = value; }
        }
        /// <summary>
        /// promise date
        /// </summary>
        [NCColumn(Name = "SODueDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime PromiseDate { get; set; }
        /// <summary>
        /// revision number
        /// </summary>
        [NCColumn(Name = "SORev")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public override short Revision{get;set;}
        /// <summary>
        /// doc customer PO number
        /// </summary>
        [NCColumn(Name = "SOCustomerPO")]
        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(25, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public override string CustomerPO
        {
            get { return base.CustomerPO; }
            set { base.CustomerPO = value; }
        }
        /// <summary>
        /// collection of line items
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<LineItem> LineItems{get;set;}
        /// <summary>
        /// customer reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCDisplayOrder(Order = 1)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "Customer",
            ForeignKey = "SOCustomerID",
            PrimaryKey = "NCCustomerID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public override EntityRef CustomerRef
        {
            get { return base.CustomerRef; }
            set { base.CustomerRef = value; }
        }
        /// <summary>
        /// discount amount
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SODiscountAmount")]
        [NCReadOnly]
        [UIHint("NegativeAmount")]
        public override decimal DiscountAmount
        {
            get { return base.DiscountAmount; }
            set { base.DiscountAmount = value; }
        }
        /// <summary>
        /// discount reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemDiscount",
            ForeignKey = "SOItemDiscountID",
            PrimaryKey = "NCItemDiscountID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Discount)]
        [NCReadOnly]
        public override EntityRef DiscountRef
        {
            get { return base.DiscountRef; }
            set { base.DiscountRef = value; }
        }
        /// <summary>
        /// doc number
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOID")]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public override int DocNo
        {
            get { return base.DocNo; }
            // Every line, date, ship-to, BOM record and dependency row of the document is keyed by
            // this number together with TranType.
            set { base.DocNo = value; }
        }
        /// <summary>
        /// discount sales tax code
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode",
            ForeignKey = "SODiscountSalesTaxCode",
            PrimaryKey = "NCSalesTaxCodeID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesTaxCode)]
        [NCReadOnly]
        public override EntityRef DiscountSalesTaxCodeRef
        {
            get { return base.DiscountSalesTaxCodeRef; }
            set { base.DiscountSalesTaxCodeRef = value; }
        }
        /// <summary>
        /// Sales Order FOB
        /// </summary>
        [NCColumn(Name = "SOFOB")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override string FOB
        {
            get { return base.FOB; }
            set { base.FOB = value; }
        }
        /// <summary>
        /// doc item sales tax rate
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOStateTaxRate")]
        [UIHint("Percent")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal ItemSalesTaxRate
        {
            get { return base.ItemSalesTaxRate; }
            set { base.ItemSalesTaxRate = value; }
        }
        /// <summary>
        /// doc item sales tax reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemSalesTax",
            ForeignKey = "SOTaxID",
            PrimaryKey = "NCItemSalesTaxID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.ItemSalesTax)]
        [NCReadOnly]
        public override EntityRef ItemSalesTaxRef
        {
            get { return base.ItemSalesTaxRef; }
            set { base.ItemSalesTaxRef = value; }
        }
        /// <summary>
        ///Sales Order internal notes
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOInternalNotes")]
        [UIHint("TextArea")]
        public override string InternalNotes
        {
            get { return base.InternalNotes; }
            set { base.InternalNotes = value; }
        }
        /// <summary>
        /// Sales Order Memo
        /// </summary>
        [NCColumn(Name = "SODescription")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override string Memo
        {
            get { return base.Memo; }
            set { base.Memo = value; }
        }
        /// <summary>
        /// location reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblLocations",
            ForeignKey = "SOShipFromID",
            PrimaryKey = "LocID",
            PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Location)]
        public override EntityRef LocationRef
        {
            get { return base.LocationRef; }
            // Also picks the location whose inventory supplies the Available figure of tracked
            // rows; when unset, location 0 is queried.
            set { base.LocationRef = value; }
        }
        /// <summary>
        /// sales order or quote
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOTranTypeID")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override RecordTypeEnum TranType
        {
            get { return base.TranType; }
            set { base.TranType = value; }
        }
        /// <summary>
        /// record info
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "SODateCreated",
            ModifiedDate = "SOLastModified",
            CreatedBy = "SOUserCreated",
            ModifiedBy = "SOUserLastModified")]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }
        /// <summary>
        /// Sales rep reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesRep",
            ForeignKey = "SOSalesRepID",
            PrimaryKey = "NCSalesRepID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesRep)]
        public override EntityRef SalesRepRef
        {
            get { return base.SalesRepRef; }
            set { base.SalesRepRef = value; }
        }
        /// <summary>
        /// Sales Order ship to address
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCAddressColumns(PrefixPhysical = "SOShipAdd", PrefixContact = "SOShipAdd")]
        public override CustomerAddress ShipAddress
        {
            get { return base.ShipAddress; }
            set { base.ShipAddress = value; }
        }
        /// <summary>
        /// shipping amount
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOShipPrice")]
        [NCReadOnly]
        [UIHint("Amount")]
        [Range(0d, Double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        public override decimal ShipAmount
        {
            get { return base.ShipAmount; }
            set { base.ShipAmount = value; }
        }
        /// <summary>
        /// ship method reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ShipMethod",
            ForeignKey = "SOShipMethodID",
            PrimaryKey = "NCShipMethodID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.ShipMethod)]
        [NCReadOnly]
        public override EntityRef ShipMethodRef
        {
            get { return base.ShipMethodRef; }
            set { base.ShipMethodRef = value; }
        }
        /// <summary>
        /// ship sales tax code reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode",
            ForeignKey = "SOShipSalesTaxCode",
            PrimaryKey = "NCSalesTaxCodeID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.SalesTaxCode)]
        [NCReadOnly]
        public override EntityRef ShipSalesTaxCodeRef
        {
            get { return base.ShipSalesTaxCodeRef; }
            set { base.ShipSalesTaxCodeRef = value; }
        }
        /// <summary>
        /// ship to reference
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "tblAddresses",
            ForeignKey = "SOShipToID",
            PrimaryKey = "AddSeqNo",
            PrimaryName = "AddTitle",
            Type = JoinTypeEnum.Inner,
            RecordType=RecordTypeEnum.CustomerAddress,
            SourceForeignKey="SOCustomerID", SourcePrimaryKey="AddSourceID", PairedToProperty="CustomerRef")]
        [NCDisplayOrder(Order=2)]
        public override EntityRef ShipToRef
        {
            get { return base.ShipToRef; }
            // Default ship-to for every new date, and the address whose customer tax code takes
            // part in resolving each line's tax code; the paired join limits it to addresses
            // belonging to CustomerRef.
            set { base.ShipToRef = value; }
        }
        /// <summary>
        /// Holds federal sales tax related information.
        /// </summary>
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "SOFedTaxAmount", TaxableAmountField = "SOFedTaxableAmount")]
        public override SalesTaxInfo FedSalesTaxInfo
        {
            get { return base.FedSalesTaxInfo; }
            // Tax info objects can only be replaced inside this assembly; CalculateTaxes resets
            // and accumulates into the existing objects rather than assigning new ones.
            internal set { base.FedSalesTaxInfo = value; }
        }
        /// <summary>
        /// Holds state sales tax related information.
        /// </summary>
        [NCExcludeFromLayout]
        [NCSalesTaxInfoFields(TaxAmountField = "SOStateTaxAmount", TaxableAmountField = "SOStateTaxableAmount")]
        public override SalesTaxInfo StateSalesTaxInfo
        {
            get { return base.StateSalesTaxInfo; }
            internal set { base.StateSalesTaxInfo = value; }
        }
        /// <summary>
        /// term reference
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Term",
            ForeignKey = "SOTermID",
            PrimaryKey = "NCTermID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Term)]
        public override EntityRef TermRef
        {
            get { return base.TermRef; }
            set { base.TermRef = value; }
        }
        /// <summary>
        /// Total Amount
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SOAmount")]
        [UIHint("Amount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal TotalAmount
        {
            get { return base.TotalAmount; }
            set { base.TotalAmount = value; }
        }
        /// <summary>
        /// Total {weight unit}
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave, NCExcludeFromLoad]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override decimal TotalWeight
        {
            // Recomputed on every read from the flattened order rows of GetSalesOrderLineItems, so
            // kit and style parents add nothing while a configured parent does; two rows with
            // WeightExt 2.5 and 4 give 6.5. Because it is neither saved nor loaded, it always
            // reflects the current LineItems.
            get { return GetSalesOrderLineItems().Sum(v => v.WeightExt); }
            // Writes are discarded so loading or binding cannot override the computed weight.
            set { }
        }
        /// <summary>
        /// is sales order line item cleared?
        /// </summary>
        [NCColumn("SOIsClosed")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsClosed { get; set; }

        /// <summary>
        /// sub total amount
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCReadOnly, NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        [NCReportField(Include=true, Formula= "{TA}.SOAmount -  {TA}.SOFedTaxAmount -  {TA}.SOStateTaxAmount -  {TA}.SOShipPrice +  {TA}.SODiscountAmount")]
        public override decimal SubTotalAmount
        {
            // Not stored; reports derive it from stored header totals with the formula above, so
            // SOAmount 118 with no federal tax, state tax 8, shipping 10 and discount 5 gives 118
            // - 0 - 8 - 10 + 5 = 105. In memory CalculateSubTotal recomputes it from the lines.
            get { return base.SubTotalAmount; }
            set { base.SubTotalAmount = value; }
        }
        /// <summary>
        /// doc status reference
        /// </summary>
        [NCReadOnly, NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.DocStatus)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        public override EntityRef StatusRef 
        {
            get
            {
                // Returns the backing field as it is; reading never looks up the status record.
                return _statusRef;
            }
            set
            {
                // When still true at the end, the requested status is copied into _statusRef and a
                // change-status alert is started; the branches that divert to another status
                // (credit hold, payment pending, fully filled void) turn it off.
                bool updateSource = true;
                // Set when a sales order leaves a Voided or Closed status, or a quote leaves
                // ClosedLost, so its rows get reopened.
                bool doActions = false;
                // Set when a sales order is voided or a quote is closed as lost, so every row gets
                // cleared; it takes precedence over doActions.
                bool doCleared = false;
                
                // Before IsLoaded is true the value comes from loading or binding, so it is stored
                // as it is, with no validation, alert or line change.
                if (!IsLoaded)
                {
                    _statusRef = value;
                    return;
                }
                
                DocStatusService dss = new DocStatusService(AppSession);
                // The requested status is loaded by id, so value must be non-null; its StatusType
                // drives every rule below.
                DocStatus ds = dss.Load(value.Id);                

                // Relies on the order of StatusTypeEnum: any type ranked after Voided needs at
                // least one line. LineItems therefore has to be loaded before a status is set on a
                // loaded document, otherwise this throws even for orders that do have lines.
                if (ds.StatusType > StatusTypeEnum.Voided && LineItems.Count == 0)
                {
                    throw new Exception(string.Format(ValidationErrors.ChangeStatus_NoLines, ds.Name));
                }

                // Only changes of status type go through the rules below; picking another status
                // of the same type skips straight to the final copy and alert.
                if (StatusType != ds.StatusType)
                {
                    if (TranType == RecordTypeEnum.SalesOrder)
                    {
                        // Leaving a voided or closed order asks for its rows to be reopened,
                        // unless the new status voids it, in which case clearing wins.
                        if (StatusType == StatusTypeEnum.Voided || StatusType == StatusTypeEnum.Closed)
                        {                            
                            doActions = true;                            
                        }
                        if(StatusType == StatusTypeEnum.Closed)
                        {
                            _ForceReopen = true;
                        }
                        // TranType SalesOrder is taken to mean the instance is a SalesOrder; the
                        // cast throws InvalidCastException otherwise.
                        SalesOrder so = (SalesOrder)this;
                        // For target types from Released up to but excluding Voided, the
                        // EnforceShipMethod company preference (default false) requires a ship
                        // method before the change is allowed.
                        if (ds.StatusType >= StatusTypeEnum.Released && ds.StatusType < StatusTypeEnum.Voided)
                        {
                            CompanyPrefService cps = new CompanyPrefService(AppSession);
                            // The preference comes back as dynamic, so the condition below is
                            // evaluated at run time as a boolean.
                            dynamic reqShipMethod = cps.GetPrefValue("EnforceShipMethod", typeof(bool), false);
                            if (reqShipMethod && so.ShipMethodRef.IsNullOrZero())
                            {
                                throw new Exception(ValidationErrors.ShipMethodIsRequired);
                            }
                        }
                        // Approval is diverted while the order is on credit hold or has a payment
                        // pending: the first active status of that hold type by display order is
                        // chosen instead, and the requested Approved status is dropped.
                        if (ds.StatusType == StatusTypeEnum.Approved)
                        {
                            // {0} receives the hold status type and {1} the current status id, so
                            // the document is never diverted to the status it already has.
                            string filter = " SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=7 AND StatusTypeId = {0} AND ID <> {1} AND IsActive = 1 order by displayorder";
                            // Credit hold is checked before payment pending, so an order with both
                            // flags goes to the credit-hold status.
                            if (so.IsCreditHold)
                            {
                                updateSource = false;
                                filter = string.Format(filter, (int)StatusTypeEnum.CreditHold, _statusRef.Id);
                            }
                            else if (so.IsPaymentPending)
                            {
                                updateSource = false;
                                filter = string.Format(filter, (int)StatusTypeEnum.PaymentPending, _statusRef.Id);
                            }
                            else
                            {
                                // No hold: the empty filter skips the lookup, the order becomes
                                // approved and leaves credit hold, and updateSource stays true so
                                // the requested status is applied below.
                                filter = string.Empty;
                                StatusType = StatusTypeEnum.Approved;
                                so.IsApproved = true;
                                so.IsCreditHold = false;                                
                            }

                            if (!string.IsNullOrEmpty(filter))
                            {
                                // If no active status of the hold type exists, _statusRef and
                                // StatusType stay unchanged, and because updateSource is false the
                                // requested status is not applied either.
                                DocStatus d = dss.List(filter).FirstOrDefault();
                                if (d != null)
                                {
                                    _statusRef = new EntityRef();
                                    _statusRef.Id = d.Id;
                                    _statusRef.Name = d.Name;
                                    StatusType = d.StatusType;
                                }
                            }
                            // Every approval path, diverted or not, reopens the header.
                            so.IsClosed = false;
                        }
                        else if (ds.StatusType == StatusTypeEnum.Voided)
                        {
                            // Voiding first asks the database how much of the order is filled; a
                            // fully filled order is not voided but moved to a shipped status.
                            DBConn db = AppSession.GetDBContext();
                            FilledStatusEnum fs = FilledStatusEnum.None;
                            // The using block disposes the context's connection as soon as the
                            // scalar has been read.
                            using (db.Connection)
                            {
                                fs = (FilledStatusEnum)Convert.ToInt32(db.ExecScalar(string.Format("EXEC sp_GetFilledStatus_AOW {0},{1}", DocNo, (int)RecordTypeEnum.SalesOrder)));
                            }

                            if (fs == FilledStatusEnum.All)
                            {
                                // Takes the active Shipped status with the highest display order;
                                // when none exists the status stays as it was.
                                string filter = string.Format(" SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId=7 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder desc", (int)StatusTypeEnum.Shipped);
                                DocStatus d = dss.List(filter).FirstOrDefault();
                                if (d != null)
                                {
                                    _statusRef = new EntityRef();
                                    _statusRef.Id = d.Id;
                                    _statusRef.Name = d.Name;
                                    StatusType = d.StatusType;
                                }
                                // The requested void is dropped and the header is marked closed
                                // instead.
                                updateSource = false;
                                so.IsClosed = true;
                            }
                            else
                            {
                                // Partly filled or unfilled: the void stands, and the doCleared
                                // step below marks every row cleared.
                                StatusType = StatusTypeEnum.Voided;
                                doCleared = true;
                            }
                        }
                        else
                        {
                            // Any other sales order target simply adopts the new type and reopens
                            // and unapproves the header.
                            StatusType = ds.StatusType;
                            so.IsClosed = false;
                            so.IsApproved = false;
                        }
                    }
                    else
                    {
                        // For quotes only ClosedLost carries rules: leaving it reopens rows and
                        // entering it clears them; every other quote transition falls through to
                        // the final copy.
                        if (StatusType == StatusTypeEnum.ClosedLost)
                        {
                            doActions = true;
                        }
                        if (ds.StatusType == StatusTypeEnum.ClosedLost)
                        {
                            StatusType = StatusTypeEnum.ClosedLost;
                            doCleared = true;
                        }
                    }

                    // Example: a Closed order voided while partly filled raises both flags, and
                    // only the Voided clearing runs. Either call changes row IsCleared values in
                    // memory and raises _clearedHasChanged so a later save writes them.
                    if (doCleared)
                    {
                        this.DetermineClearedStatus(ClearStususConditionEnum.Voided);
                    }
                    else if (doActions)
                    {
                        this.DetermineClearedStatus(ClearStususConditionEnum.Reopened);
                    }
                }
                if (updateSource)
                {
                    // The existing reference is updated in place instead of storing value, so the
                    // caller's EntityRef does not become the backing object.
                    _statusRef.Id = ds.Id;
                    _statusRef.Name = ds.Name;
                    StatusType = ds.StatusType;
                    // The alert runs on a thread-pool task after the setter returns, so it gets
                    // its own SessionInfo filled from this one; it still reads this document when
                    // it runs, and its exceptions do not reach the caller.
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    { 
                        AlertService alertService = new AlertService(sessionClone);
                        // The alert type follows the runtime type: Quote instances raise quote
                        // alerts, anything else is cast to SalesOrder.
                        if (this is Quote)
                            alertService.ProcessAlert<Quote>((Quote)this, RecordTypeEnum.Quote, RunAlertAfterEnum.ChangeStatus);
                        else
                            alertService.ProcessAlert<SalesOrder>((SalesOrder)this, RecordTypeEnum.SalesOrder, RunAlertAfterEnum.ChangeStatus);
                    });
                }
            }
        }
        /// <summary>
        /// set from status id.  For internal use only.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCJoinFieldExtension(PropertyName="StatusRef", FieldName="StatusTypeId")]
        public override StatusTypeEnum StatusType { get;  set; }
        /// <summary>
        /// Will reload of line items needed?
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public override bool ReloadItems { get { return _clearedHasChanged; } }
        /// <summary>
        /// Sales Order Contact
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Contact",
            ForeignKey = "SOContactID",
            PrimaryKey = "ID",
            PrimaryName = "Title", Type = JoinTypeEnum.Left, RecordType=RecordTypeEnum.Contact)]
        public override EntityRef ContactRef
        {
            get { return base.ContactRef; }
            set { base.ContactRef = value; }
        }
        /// <summary>
        /// info about source document to which this doc was converted from
        /// </summary>
        [NCDocRef(DocNo = "SOSourceID", TranType = "SOSourceTranTypeID")]
        [NCReadOnly]
        [NCExcludeFromImport]
        public override LinkedDocInfo LinkedDocRef
        {
            get { return base.LinkedDocRef; }
            set { base.LinkedDocRef = value; }
        }
        #endregion
        #region methods
        #region Public methods
        /// <summary>
        /// create a sales order from the Cart object.
        /// </summary>
        /// <param name="cart">a <see cref="CartDisplay" /> object.</param>
        /// <returns>a <see cref="SalesOrder" /> object</returns>
        public SalesOrderBase CreateSalesOrderFromCart(CartDisplay cart)
        {
            // Marks the document new before anything is built, so the header save inside
            // SalesOrderSaveAll inserts a record.
            IsNew = true; 
            try
            {
                SalesOrder so = null;
                // so stays null for quotes; both branches assign the cart's customer, the
                // sales-order branch through the SalesOrder-typed reference.
                if (TranType == RecordTypeEnum.SalesOrder)
                {
                    so = (SalesOrder)this;
                }

                if (so == null)
                {
                    CustomerRef = new EntityRef { Id = cart.CustomerId };
                }
                else
                {
                    so.CustomerRef = new EntityRef { Id = cart.CustomerId };
                }
                // The cart's ship-to replaces the current one only when it names a real address
                // (Id not 0) different from the current ShipToRef, which must be non-null here.
                if (cart.ShipAddress.Id != 0 && cart.ShipAddress.Id != this.ShipToRef.Id)
                {
                    ShipToRef = new EntityRef { Id = cart.ShipAddress.Id };
                }
                BillAddress = new CustomerAddress();
                // The cart's bill address is an Address, so its shared properties are copied into
                // a fresh CustomerAddress instead of assigning it.
                ReflectionHelper.CopyCommonProperties<Address, CustomerAddress>(cart.BillAddress, BillAddress);
                ShipAddress = cart.ShipAddress;
                // Null and zero both mean no ship method; the shipping amount is taken from the
                // cart only together with a method.
                if (cart.ShipMethodId != null && cart.ShipMethodId != 0)
                {
                    ShipMethodRef = new EntityRef { Id = cart.ShipMethodId.Value, Name = cart.ShipMethodName };
                    ShipAmount = cart.ShipAmount;
                }

                CartItemService cis = new CartItemService(AppSession);
                // Every cart item is turned into a line below, in the order the cart service
                // returns them.
                List<CartItemDisplay> items = cis.GetItemsForDisplay(cart.CartId,0);
                foreach (CartItemDisplay c in items)
                {
                    //check for selections
                    if (c.HasSelections())
                    {
                        if (cis.GetItemType(c.ItemId) == ItemTypeEnum.Assembly)
                        {
                            ConfigBOMForSale cofs = new ConfigBOMForSale(AppSession, cart);
                            cofs.Load(c.ItemId);
                            cofs.MakeSelections(c);
                            AddConfigBOMSalesOrderLineItem(cofs);
                        }
                        else
                        {
                            KitItemForSale kifs = new KitItemForSale(AppSession, cart);
                            kifs.Load(c.ItemId);
                            kifs.MakeSelections(c);
                            AddKitSalesOrderLineItem(kifs);
                        }
                    }
                    else
                    {
                        AddRegularSalesOrderLineItem(c.ItemId, c.Quantity, c.Price);
                    }
                }

                // Saves the header and every line on one connection; with RecordTypeEnum.None the
                // quote-closing step inside is skipped, so the cart id passed as fromDocNo is not
                // written there.
                SalesOrderSaveAll(RecordTypeEnum.None, cart.CartId);
                //Mark this cart as an attempted order.
                CartService cs = new CartService(AppSession);
                // After the save DocNo holds the order number; a cart record built from the
                // display cart stores it with the tran type, linking the cart to the order.
                Cart cartO = cs.CreateFromCartDisplay(cart);
                cartO.SOID = DocNo;
                cartO.SOTranTypeId = (short)TranType;
                cs.Save(cartO);

            }
            catch
            {
                throw;
            }
            return this;
        }
        /// <summary>
        /// Calculates item sub total, discounts, and taxes
        /// </summary>
        /// <param name="db">an opened <see cref="DBConn" /> object</param>
        public void Calculate(DBConn db = null)
        {
            // Runs subtotal, discount and taxes in that order; CalculateTaxes reads DiscountRate
            // and each line's PriceExt, so it comes last. The optional connection is passed only
            // to the tax step.
            CalculateSubTotal();
            CalculateDiscount();
            CalculateTaxes(db);
        }
        /// <summary>
        /// run any actions after saving
        /// </summary>
        /// <param name="isNew"></param>
        internal void RunAfterSaveProcs(bool isNew)
        {
            // A new document moves the document-number sequence for its TranType on from this
            // DocNo; an existing one only has IsNew cleared.
            if (isNew)
            {
                DocNoHelper numHelper = new DocNoHelper(AppSession);
                numHelper.SetNextDocNo(TranType, DocNo);
            }
            else
            {
                IsNew = false;
            }
            // The background task below gets its own SessionInfo copied from this one, since it
            // runs after this method returns.
            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
            
            Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(sessionClone);
                // Create or Modify is chosen from isNew, and the alert record type from TranType
                // rather than the runtime type.
                RunAlertAfterEnum alertTime = (isNew) ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                if (TranType == RecordTypeEnum.SalesOrder)
                    alertService.ProcessAlert<SalesOrder>((SalesOrder)this, TranType, alertTime);
                else
                    alertService.ProcessAlert<Quote>((Quote)this, TranType, alertTime);
            });
        }
        /// <summary>
        /// add a regular sales order line item
        /// </summary>
        /// <param name="itemId">newly added line's item</param>
        /// <param name="qty">newly added line's qty</param>
        /// <param name="price">newly added line's price</param>
        /// <returns>a <see cref="RegularSalesOrderLineItem" /> object</returns>
        public RegularSalesOrderLineItem AddRegularSalesOrderLineItem(int itemId, decimal qty = 1, decimal? price = null)
        {
            // PopulateSalesOrderLine fills item data, tax code, custom fields and the next LineNo;
            // nothing is saved until a Save method runs.
            RegularSalesOrderLineItem SOI = new RegularSalesOrderLineItem();
            try
            {
                //add the line item
                PopulateSalesOrderLine(SOI, itemId);
                // An explicit price wins; otherwise the price level for this item, quantity,
                // customer, UOM conversion rate, currency and exchange rate is used. A missing
                // CurrencyRef is sent as currency 0, while CustomerRef must be set.
                if (price != null)
                {
                    SOI.Price = price.Value;
                }
                else //get price level
                {
                    int currencyId = 0;
                    if (CurrencyRef != null) 
                        currencyId = CurrencyRef.Id;
                    PriceLevelHelper priceHelper = new PriceLevelHelper(AppSession);
                    SOI.Price = priceHelper.GetPrice(itemId, qty, CustomerRef.Id, SOI.UomConversionRate, currencyId, ExchangeRate);
                }
                //add date
                SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = PromiseDate };
                SOI.Dates.Add(date);

                //add ship to
                SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = this.ShipToRef, Quantity = qty };
                date.ShipTos.Add(st);
                LineItems.Add(SOI);
            }
            catch
            {
                throw;
            }
            return SOI;
        }
        /// <summary>
        /// add a new sales order line item dates
        /// </summary>
        /// <param name="SOI"><see cref="RegularSalesOrderLineItem" /> object</param>
        /// <param name="promiseDate">item promise date</param>
        /// <param name="qty">item quantity</param>
        /// <returns>a <see cref="SalesOrderLineItemDate" /> object</returns>
        public SalesOrderLineItemDate AddSalesOrderLineItemDate(RegularSalesOrderLineItem SOI, DateTime promiseDate, decimal qty)
        {
            // Adds another promise date holding one ship-to at the header ship-to; no
            // duplicate-date check happens here (IsUniquePromiseDate does that separately) and
            // nothing is saved.
            SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = promiseDate };
            SOI.Dates.Add(date);
            SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = ShipToRef, Quantity = qty };
            date.ShipTos.Add(st);
            return date;
        }
        /// <summary>
        /// add a new Style line item
        /// </summary>
        /// <param name="style">a <see cref="StyleDoc" /> object.</param>
        /// <returns>a <see cref="StyleSalesOrderLineItem" /> object</returns>
        public StyleSalesOrderLineItem AddStyleSalesOrderLineItem(StyleDoc style)
        {
            // The parent only groups the style; it carries the style, its item and this document's
            // keys, and is placed in LineItems before the selections are built.
            StyleSalesOrderLineItem STI = new StyleSalesOrderLineItem();
            STI.ItemRef = new EntityRef() { Id = style.ItemRef.Id, Name = style.Name };
            STI.StyleRef = new EntityRef() { Id = style.Id, Name = style.Name };
            STI.DocNo = DocNo;
            STI.TranType = TranType;
            LineItems.Add(STI);
            try
            {
                // Cells with zero quantity never become order rows. Each remaining cell becomes a
                // selection with the next LineNo from PopulateSalesOrderLine and a single ship-to
                // for its quantity at the header promise date and ship-to.
                foreach (StyleItemDoc styleItem in style.Items.Where(i => i.Quantity != 0))
                {
                    //create order line
                    StyleSalesOrderSelection SOI = new StyleSalesOrderSelection();
                    PopulateSalesOrderLine(SOI, styleItem.ItemRef.Id);
                    PopulateStyleSelection(style, styleItem, SOI);
                    STI.Selections.Add(SOI);

                    //create the date and shipto
                    SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = PromiseDate };
                    SOI.Dates.Add(date);
                    SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = this.ShipToRef, Quantity = styleItem.Quantity };
                    date.ShipTos.Add(st);
                }

                StyleSalesOrderSelection ss = STI.Selections.First();
            }
            catch
            {
                throw;
            }
            return STI;
        }
        /// <summary>
        /// update a Style sales order line item
        /// </summary>
        /// <param name="style">a <see cref="StyleDoc" /> object.</param>
        /// <param name="excludedProperties">a list of columns to exclude from updating</param>
        /// <returns>a <see cref="StyleSalesOrderLineItem" /> object</returns>
        public StyleSalesOrderLineItem UpdateStyleSalesOrderLineItem(StyleDoc style, string[] excludedProperties = null)
        {
            // Builds a replacement parent from the existing line, matches the new matrix against
            // the old selections by StyleMatrixId, then deletes, renumbers and saves in an order
            // that depends on whether the group grew or shrank.
            StyleSalesOrderLineItem STI = new StyleSalesOrderLineItem();
            // First throws if no style line has the given LineId.
            StyleSalesOrderLineItem OldLine = (StyleSalesOrderLineItem)LineItems.Where(i => i.Id == style.LineId).First();
            // Counts taken before any change; their difference decides the renumbering below, and
            // only nonzero cells count toward the new total.
            int oldNumberOfSelections = OldLine.Selections.Count;
            int newNumberOfSelections = style.Items.Where(q => q.Quantity != 0).Count();
            // The group's first LineNo; the rebuilt selections are numbered from here.
            short StartingLineNo = OldLine.LineNo;
            ReflectionHelper.CopyCommonProperties<StyleSalesOrderLineItem, StyleSalesOrderLineItem>(OldLine, STI);
            STI.Selections = null; //workaround for Save that doesn't use Deep Save on child lines.
            STI.Selections = new List<StyleSalesOrderSelection>();
            List<SalesOrderLineItem> toDelete = new List<SalesOrderLineItem>();
            //set up new STI

            foreach (StyleItemDoc item in style.Items)
            {
                // A matrix cell that already has a row: zero quantity queues that row for
                // deletion, otherwise the existing selection object is reused, keeping its Id and
                // dates, and refreshed with the cell's price, UOM and description.
                var oldLines = OldLine.Selections.Where(s => s.StyleMatrixId == item.Id);
                if (oldLines.Count() != 0)
                {
                    var oldLine = oldLines.First();
                    if (item.Quantity == 0)
                    {
                        toDelete.Add(oldLine);
                    }
                    else
                    {
                        //populate it from the item in style i.e grab the matching old SOI for the opt. attr values
                        PopulateStyleSelection(style, item, oldLine);
                        STI.Selections.Add(oldLine);
                        // The quantity is written back only when the row has one date holding one
                        // ship-to; rows split across several dates or ship-tos keep their split
                        // quantities.
                        if (!oldLine.HasMultipleShipDates && !oldLine.Dates.First().HasMultipleShipTos)
                        {
                            oldLine.Dates.First().ShipTos.First().Quantity = item.Quantity;
                        }
                    }

                }
                else if (item.Quantity != 0)
                {
                    // A cell without a row becomes a new selection; getLineNo is false because all
                    // selections are numbered together below.
                    StyleSalesOrderSelection SOI = new StyleSalesOrderSelection();
                    PopulateSalesOrderLine(SOI, item.ItemRef.Id, null, false);
                    PopulateStyleSelection(style, item, SOI);
                    STI.Selections.Add(SOI);
                    //create the date and shipto
                    SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = PromiseDate };
                    SOI.Dates.Add(date);
                    SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = this.ShipToRef, Quantity = item.Quantity };
                    date.ShipTos.Add(st);
                }
            }

            //at this point STI is ready to save
            short num = StartingLineNo;
            // Numbers follow style.Items order, so a group starting at 5 with three selections
            // gets 5, 6 and 7.
            foreach (StyleSalesOrderSelection so_I in STI.Selections)
            {
                so_I.LineNo = num;
                num++;
            }
            //Renumber All works from the lineItems
            //and since saving STI will delete all Selections and then re-add the current list
            //we need to remove any lines directly from the Db right away
            //before deletion.
            DBConn db = AppSession.GetDBContext();
            try
            {
                // Removed rows are deleted first because saving the group only writes the
                // selections still in its list.
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
                service.DB = db;
                foreach (SalesOrderLineItem item in toDelete)
                {
                    service.Delete(item.Id);
                }
                // delta is old count minus new count. Shrinking from 4 rows starting at 5 to 2
                // rows: the group is saved as 5 and 6, then rows after 5 + 4 - 1 = 8 move down 2,
                // so 9 becomes 7. Growing: later rows first move up by the negative delta, then
                // the group is saved in reverse so rows take their numbers from the highest down.
                if (newNumberOfSelections != oldNumberOfSelections)
                {
                    int delta = oldNumberOfSelections - newNumberOfSelections ;
                    if (delta > 0)
                    {
                        SaveStyleSalesOrderLineItem(STI, db, excludedProperties);
                        RenumberAndSaveSubsequentLines(StartingLineNo + oldNumberOfSelections - 1, delta, db, excludedProperties);
                    }
                    else
                    {
                        RenumberAndSaveSubsequentLines(StartingLineNo + oldNumberOfSelections - 1, delta, db, excludedProperties);
                        SaveStyleSalesOrderLineItem(STI, db, excludedProperties, true);
                    }
                }
                else
                {
                    SaveStyleSalesOrderLineItem(STI, db, excludedProperties);
                }
                OldLine = STI;
            }
            catch
            {
                throw;
            }
            finally
            {
                // The connection is closed whether the steps above succeed or throw.
                DBFunc.HandleCloseConnection(db);
            }
            return STI;
        }
        /// <summary>
        /// save a Style sales order line item
        /// </summary>
        /// <param name="STOI"><see cref="StyleSalesOrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of columns to exclude from updating</param>
        /// <returns>a <see cref="StyleSalesOrderLineItem" /> object</returns>
        public StyleSalesOrderLineItem SaveStyleSalesOrderLineItem(StyleSalesOrderLineItem STOI, string[] excludedProperties = null)
        {
            // Public wrapper that opens a DBConn for the private overload and closes it afterward;
            // totals and header are not recalculated here.
            DBConn db = AppSession.GetDBContext();
            try
            {
                //note that STOI is handled deeply inside SaveStyleSalesOrderLineItem
                STOI = SaveStyleSalesOrderLineItem(STOI, db, excludedProperties);
                return STOI;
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
        /// add a new regular order line item
        /// </summary>
        /// <param name="reg"><see cref="RegularItemForSale" /> object</param>
        /// <returns>a <see cref="RegularSalesOrderLineItem" /> object</returns>
        public RegularSalesOrderLineItem AddRegularSalesOrderLineItem(RegularItemForSale reg)
        {
            // Builds the line from an already loaded RegularItemForSale, so the item is not
            // reloaded; the item id is taken from reg.ItemGroupRef.
            RegularSalesOrderLineItem SOI = new RegularSalesOrderLineItem();
            try
            {
                //roll the stuff into a structure
                PopulateSalesOrderLine(SOI, reg.ItemGroupRef.Id, reg);
                // Unlike the item-id overload, quantity and price are set on the line itself as
                // well as on its ship-to.
                SOI.Quantity = reg.Quantity;
                SOI.Price = reg.Price;
                //add the date to it
                SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = PromiseDate };
                SOI.Dates.Add(date);
                //add ship to
                SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = this.ShipToRef, Quantity = reg.Quantity };
                date.ShipTos.Add(st);
                LineItems.Add(SOI);
            }
            catch
            {
                throw;
            }
            return SOI;
        }
        /// <summary>
        /// add a new kit sales order line item
        /// </summary>
        /// <param name="kit"><see cref="KitItemForSale" /> object</param>
        /// <returns>a <see cref="KitSalesOrderLineItem" /> object</returns>
        public KitSalesOrderLineItem AddKitSalesOrderLineItem(KitItemForSale kit)
        {
            // The kit parent takes the next free group id, which its selections share. The
            // parent's date and ship-to hold the kit quantity, while each selected component
            // becomes a KitSalesOrderSelection with its own LineNo.
            KitSalesOrderLineItem SOI = new KitSalesOrderLineItem { ItemRef = new EntityRef() { Id = kit.Id }, Quantity = kit.Quantity, KitGroupId = GetNextGroupId(),
                                                                    UomRef = kit.UomRef, Description = kit.Description};
            if (kit.DefaultImage != null)
                SOI.ImageFile = kit.DefaultImage.PhysicalPath;
            // The parent goes into LineItems before the selections are numbered, and
            // GetNextGroupId reads the last kit in that list on later adds.
            LineItems.Add(SOI);

            //add the date and ship to info, duplicate of what's in the selection
            KitSalesOrderLineShipDate date = new KitSalesOrderLineShipDate { PromiseDate = PromiseDate };
            SOI.Dates.Add(date);
            //add ship to
            KitSalesOrderLineShipTo st = new KitSalesOrderLineShipTo { ShipToRef = ShipToRef, Quantity = kit.Quantity };
            date.ShipTos.Add(st);

            //add the items
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              where s.IsSelected
                              select new { c, s })
            {
                //populate with selection information
                KitSalesOrderSelection selection = new KitSalesOrderSelection();
                PopulateSalesOrderLine(selection, x.s.ItemRef.Id);
                selection.KitGroupId = SOI.KitGroupId;
                selection.KitQuantity = kit.Quantity;
                selection.KitSelectionId = x.s.Id;
                selection.KitComponentRef = new EntityRef() { Id = x.c.Id };
                selection.KitItemId = kit.Id;
                selection.Price = x.s.PricePer;
                // Per-kit quantity: QuantityPer 2 with 3 kits gives 6, while a one-time component
                // stays at its QuantityPer of 2.
                selection.Quantity = x.s.QuantityPer * (x.s.IsOneTime ? 1 : kit.Quantity);
                SOI.Selections.Add(selection);
            }
            return SOI;

        }
        /// <summary>
        /// update a Kit sales order line item
        /// </summary>
        /// <param name="kit">a <see cref="KitItemForSale" /> object.</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="KitSalesOrderLineItem" /> object</returns>
        public KitSalesOrderLineItem UpdateKitSalesOrderLineItem(KitItemForSale kit, string[] excludedProperties = null)
        {
            // Rebuilds the kit from the configurator, carries over row ids and order links of
            // surviving selections, then deletes dropped selections, renumbers later lines and
            // saves. First throws if no kit line has this LineId.
            KitSalesOrderLineItem OldLine = (KitSalesOrderLineItem)LineItems.Where(i => i.Id == kit.LineId).First();
            int NumberOfSelections = OldLine.Selections.Count;
            // Last throws if the kit has no selections; the group is taken to occupy consecutive
            // numbers ending at this one.
            short num = OldLine.Selections.Last().LineNo;
            // The replacement parent keeps the old row id, group, image, UOM and description and
            // takes the new kit quantity.
            KitSalesOrderLineItem NewLine = new KitSalesOrderLineItem()
            {
                ItemRef = new EntityRef() { Id = kit.Id },
                Quantity = kit.Quantity,
                KitGroupId = OldLine.KitGroupId,
                Id = OldLine.Id,
                ImageFile = OldLine.ImageFile,
                UomRef = OldLine.UomRef,
                Description = OldLine.Description
            };
            //add the items
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              where s.IsSelected
                              select new { c, s })
            {
                //populate with selection information
                KitSalesOrderSelection selection = new KitSalesOrderSelection();
                // getLineNo is false because every selection is numbered from the group's first
                // number further down.
                PopulateSalesOrderLine(selection, x.s.ItemRef.Id, null, false);
                selection.KitGroupId = NewLine.KitGroupId;
                selection.KitQuantity = kit.Quantity;
                selection.KitSelectionId = x.s.Id;
                selection.KitComponentRef = new EntityRef() { Id = x.c.Id };
                selection.KitItemId = kit.Id;
                selection.Price = x.s.PricePer;
                selection.Quantity = x.s.QuantityPer * (x.s.IsOneTime ? 1 : kit.Quantity);
                NewLine.Selections.Add(selection);
            }
            //add the date and ship to info, duplicate of what's in the selection
            foreach (KitSalesOrderLineShipDate sold in OldLine.Dates)
            {
                // Dates and ship-tos are copied from the old kit with ship-to Id 0, the new kit
                // quantity and the old filled quantity, so promise dates and addresses stay as the
                // user left them.
                KitSalesOrderLineShipDate SD = new KitSalesOrderLineShipDate { CustomFields = sold.CustomFields, PromiseDate = sold.PromiseDate };
                NewLine.Dates.Add(SD);
                //add ship to
                foreach (KitSalesOrderLineShipTo stold in sold.ShipTos)
                {
                    KitSalesOrderLineShipTo st = new KitSalesOrderLineShipTo { Id = 0, ItemRef = stold.ItemRef, DocNo = stold.DocNo, PromiseDate = stold.PromiseDate, 
                        ShipToRef = stold.ShipToRef, Quantity = kit.Quantity, QuantityFilled = stold.QuantityFilled, TranType = stold.TranType };
                    SD.ShipTos.Add(st);
                }
            }
            // First LineNo of the group: old selections at 4, 5 and 6 give 6 - 3 + 1 = 4.
            short StartingLineNo = Convert.ToInt16(num - NumberOfSelections + 1);
            //fix the line numbers, locked date, and loc info
            foreach (KitSalesOrderSelection OI in NewLine.Selections)
            {
                //first, check if the item is cleared, if yes then stop
                if (OI.QuantityFilled > 0)
                {
                    throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                }
                OI.LineNo = StartingLineNo;
                StartingLineNo++;
                //get the old selection info
                IEnumerable<KitSalesOrderSelection> oldSelection = OldLine.Selections.Where(i => i.KitSelectionId == OI.KitSelectionId);
                // A surviving selection keeps its row id, and the order link records it had under
                // its old item and LineNo are renumbered to its new LineNo and moved onto the new
                // date and ship-to with the same promise date and address.
                // SaveKitSalesOrderLineItem later looks these links up to reuse row ids and filled
                // quantities.
                if (oldSelection.Count() != 0)
                {
                    //populate the missing pieces based on necessary key overlap
                    KitSalesOrderSelection OOI = oldSelection.First();
                    OI.Id = OOI.Id;
                    foreach (KitSalesOrderLineShipDate SD in NewLine.Dates)
                    {
                        //get the SDL's for the date holder and for this line's item and lineno
                        //then set the lineno to match the newly assigned one
                        IEnumerable<OrderLinkDate> toAdd = OldLine.Dates.Where(sd => sd.PromiseDate == SD.PromiseDate).SelectMany(s => s.OrderLinkDates, (s, links) => new { s, links })
                            .Where(a => (a.links.ItemId == OOI.ItemRef.Id && a.links.LineNo == OOI.LineNo)).Select(a => a.links);
                        foreach (OrderLinkDate add in toAdd)
                        {
                            add.LineNo = OI.LineNo;
                        }
                        SD.OrderLinkDates.AddRange(toAdd);
                        //repeat for SDL's attached to order link ship tos.
                        //renumbering doesn't have to account for paired kit/ship tos
                        //because kits are not dual kits.
                        foreach (KitSalesOrderLineShipTo ST in SD.ShipTos)
                        {
                            IEnumerable<OrderLinkShipTo> toAddST = OldLine.Dates.Where(sdold => sdold.PromiseDate == SD.PromiseDate).SelectMany(sdold => sdold.ShipTos, (sdold, stold) => new { sdold, stold })
                                .Where(a => (a.stold.ShipToRef.Id == ST.ShipToRef.Id)).SelectMany(a => a.stold.OrderLinkShipTos, (a, links) => new { a, links })
                                .Where(a => a.links.ItemId == OOI.ItemRef.Id && a.links.LineNo == OOI.LineNo).Select(a => a.links);
                            foreach (OrderLinkShipTo add in toAddST)
                            {
                                add.LineNo = OI.LineNo;
                                // Ship-to link quantities take the new kit quantity.
                                add.Quantity = kit.Quantity;
                            }
                            ST.OrderLinkShipTos.AddRange(toAddST);
                        }
                    }
                    //this ends the FOREACH loop.

                }
            }
            //get selections to delete and last line number in order to determine if
            //we have to renumber.
            var toDelete = OldLine.Selections.Where(o => !NewLine.Selections.Select(n => n.KitSelectionId).Contains(o.KitSelectionId));

            //at this point NewLine is ready to deep save
            DBConn db = AppSession.GetDBContext();
            try
            {
                //for Delete, note that dates are tied to the Selection Id,
                //while the "item id and line no" tie the Selection to the locked date information
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
                service.DB = db;
                foreach (KitSalesOrderSelection ks in toDelete)
                {
                    service.Delete(ks.Id);
                }
                //if its a diff number of selections, renumber
                int delta = NumberOfSelections - NewLine.Selections.Count;
                if (delta != 0)
                {
                    RenumberAndSaveSubsequentLines(num, delta, db);
                }
                // The kit is saved after renumbering, so its rows take numbers already vacated by
                // the following lines.
                SaveKitSalesOrderLineItem(NewLine, db, excludedProperties);
                OldLine = NewLine;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            return NewLine;
        }
        /// <summary>
        /// add a configured bill of material sales order line
        /// </summary>
        /// <param name="kit">a <see cref="ConfigBOMForSale" /> object</param>
        /// <returns>a <see cref="ConfigBOMSalesOrderLineItem" /> object</returns>
        public ConfigBOMSalesOrderLineItem AddConfigBOMSalesOrderLineItem(ConfigBOMForSale kit)
        {
            // The configured assembly itself becomes an order row, numbered next, with the
            // configurator's custom fields copied onto it and a new group id; KitItemId points at
            // its own item so its unlinked selections can refer to it.
            ConfigBOMSalesOrderLineItem SOI = new ConfigBOMSalesOrderLineItem();
            PopulateSalesOrderLine(SOI, kit.Id);

            CustomFieldDataService cfss = new CustomFieldDataService(AppSession);
            cfss.ObjectCopyCustomFields(kit.CustomFields, SOI.CustomFields, SOI.CustomFieldTable, SOI.CustomFieldTable, false);
            
            SOI.KitGroupId = GetNextGroupId();
            SOI.KitItemId = SOI.ItemRef.Id;
            LineItems.Add(SOI);

            //add the date information for the kit
            PopulateStructure(SOI, kit.Quantity);
            //price is the adjusted price minus the unlinked components adjustments
            SOI.Price = kit.AdjPrice - kit.UnlinkedAdjPrice;
            // The parent price set above is net of unlinked adjustments, e.g. adjusted 500 with 80
            // coming from unlinked choices leaves 420 here, because the unlinked rows carry their
            // own prices; standard cost and price come from the configurator.
            SOI.StdCost = kit.StdCost;
            SOI.StdPrice = kit.StdPrice;

            //add the unlinked components
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              join u in kit.UnlinkedSelectedList
                              on s.Id equals u.Id
                              select new { c, s })
            {
                //populate with selection information
                ConfigBOMKitSelection selection = new ConfigBOMKitSelection();
                // Unlinked choices are full order rows with their own LineNo, date and ship-to;
                // their quantity is QuantityPer times the kit quantity unless they are one-time.
                PopulateSalesOrderLine(selection, x.s.ItemRef.Id);
                PopulateStructure(selection, x.s.QuantityPer * (x.s.IsOneTime ? 1 : kit.Quantity));
                selection.Price = x.s.PricePer;
                selection.KitComponentRef = new EntityRef() { Id = x.c.Id, Name = x.c.Name };
                selection.KitGroupId = SOI.KitGroupId;
                selection.KitItemId = SOI.ItemRef.Id;
                selection.KitSelectionId = x.s.Id;
                SOI.UnlinkedSelections.Add(selection);
            }
            //add the linked components
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              join l in kit.LinkedSelectedList
                              on s.Id equals l.Id
                              select new { c, s })
            {
                // Linked choices are not order rows; they become ConfigBOM records, with cost and
                // price read from ItemInventory, which SaveConfigBOM writes to
                // tblSalesOrderItemBOMConfig under the parent's keys.
                ConfigBOM bom = PopulateConfigComponent(x.s.ItemRef.Id);
                //we dont have to populate anything other than the config id, qty, price, and kit comp
                bom.Quantity = x.s.QuantityPer * (x.s.IsOneTime ? 1 : kit.Quantity);
                // QuantityPer is relative to the kit: a one-time QuantityPer of 2 with kit
                // quantity 4 gives Quantity 2 and QuantityPer 0.5. A kit quantity of 0 makes this
                // division throw.
                bom.QuantityPer = bom.Quantity / kit.Quantity;
                bom.Price = x.s.PricePer;
                // Variable components take the BOM component id of their default selection, other
                // types that of the chosen selection; .Value throws when that id is null.
                bom.KitComponentRef = new EntityRef() { Id = x.c.Id, Name = x.c.Name };
                //for interactive, the linked always have selections, 
                //for variable, defaults have selections, but others may not.
                if (x.c.Type == KitCompTypeEnum.Variable)
                    bom.BOMComponentId = x.c.GetDefaultSelection().BOMComponentId.Value;
                else
                    bom.BOMComponentId = x.s.BOMComponentId.Value;
                //select id can't be default if its a variatble kit without a default
                //choice.
                SOI.LinkedSelections.Add(bom);
            }

            return SOI;
        }
        /// <summary>
        /// update a Bill of Material sales order line
        /// </summary>
        /// <param name="kit">a <see cref="ConfigBOMForSale" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="ConfigBOMSalesOrderLineItem" /> object</returns>
        public ConfigBOMSalesOrderLineItem UpdateConfigBOMSalesOrderLineItem(ConfigBOMForSale kit, string[] excludedProperties = null)
        {
            // Rebuilds the configured line from a copy of the old parent, recreating linked and
            // unlinked lists from the configurator, then deletes dropped unlinked rows, renumbers
            // later lines and saves.
            ConfigBOMSalesOrderLineItem NewLine = new ConfigBOMSalesOrderLineItem();
            ConfigBOMSalesOrderLineItem OldLine = (ConfigBOMSalesOrderLineItem)LineItems.Where(i => i.Id == kit.LineId).First();
            ReflectionHelper.CopyCommonProperties<ConfigBOMSalesOrderLineItem, ConfigBOMSalesOrderLineItem>(OldLine, NewLine);
            //price is the adjusted price minus the unlinked components adjustments
            NewLine.Price = kit.AdjPrice - kit.UnlinkedAdjPrice;
            NewLine.StdPrice = kit.StdPrice;
            NewLine.StdCost = kit.StdCost;

            CustomFieldDataService cfss = new CustomFieldDataService(AppSession);
            cfss.ObjectCopyCustomFields(kit.CustomFields, NewLine.CustomFields, NewLine.CustomFieldTable, NewLine.CustomFieldTable, false);

            // The parent quantity is updated only when it has one date holding one ship-to; split
            // quantities are left alone.
            if (!NewLine.HasMultipleShipDates && !NewLine.Dates.First().HasMultipleShipTos)
            {
                NewLine.Dates.First().ShipTos.First().Quantity = kit.Quantity;
            }
            short StartingLineNo = OldLine.LineNo;
            // The group occupies the parent's number plus one per unlinked row, so a parent at 10
            // with two unlinked rows spans 10 to 12.
            int NumberOfSelections = OldLine.UnlinkedSelections.Count + 1; //plus parent

            //populate structure for the linked list
            //note that we can't rely on these to have an id, so we don't want to
            //save them via a deep save.
            NewLine.LinkedSelections.Clear();
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              join l in kit.LinkedSelectedList
                              on s.Id equals l.Id
                              select new { c, s })
            {
                // Linked records are rebuilt exactly as in AddConfigBOMSalesOrderLineItem,
                // including the division by kit quantity.
                ConfigBOM bom = PopulateConfigComponent(x.s.ItemRef.Id);
                //we dont have to populate anything other than the config id, qty, price, and kit comp
                bom.Quantity = x.s.QuantityPer * (x.s.IsOneTime ? 1 : kit.Quantity);
                bom.QuantityPer = bom.Quantity / kit.Quantity;
                bom.Price = x.s.PricePer;
                bom.KitComponentRef = new EntityRef() { Id = x.c.Id, Name = x.c.Name };
                if (x.c.Type == KitCompTypeEnum.Variable)
                    bom.BOMComponentId = x.c.GetDefaultSelection().BOMComponentId.Value;
                else
                    bom.BOMComponentId = x.s.BOMComponentId.Value;
                NewLine.LinkedSelections.Add(bom);
            }
            //populate structure for the unlinked list
            //same deal, we can't depend on these to have ids.
            NewLine.UnlinkedSelections.Clear();
            foreach (var x in from c in kit.Components
                              from s in c.Selections.OfType<KitSelectionForSale>()
                              join u in kit.UnlinkedSelectedList
                              on s.Id equals u.Id
                              select new { c, s })
            {
                ConfigBOMKitSelection selection = new ConfigBOMKitSelection();
                // getLineNo is false because unlinked rows are numbered right after the parent
                // further down.
                PopulateSalesOrderLine(selection, x.s.ItemRef.Id, null, false);
                //dates populated later, *Don't* "fix" to populateConfigComponent()
                selection.Price = x.s.PricePer; 
                selection.KitComponentRef = new EntityRef() { Id = x.c.Id, Name = x.c.Name };
                selection.KitGroupId = NewLine.KitGroupId;
                selection.KitItemId = NewLine.ItemRef.Id;
                selection.KitSelectionId = x.s.Id;
                NewLine.UnlinkedSelections.Add(selection);
            }
            //fix the line numbers
            short num = Convert.ToInt16(StartingLineNo + 1);
            foreach (ConfigBOMKitSelection un in NewLine.UnlinkedSelections)
            {
                un.LineNo = num;
                num++;
                //get the old selection info
                KitSelectionForSale selection = kit.Components.SelectMany(c => c.Selections).OfType<KitSelectionForSale>().Where(a => a.Id == un.KitSelectionId).Select(a => a).First();
                var oldSelection = OldLine.UnlinkedSelections.Where(n => n.KitSelectionId == un.KitSelectionId);
                if (oldSelection.Count() != 0)
                {
                    // A surviving unlinked row keeps its date objects and their ids, renumbered,
                    // and every ship-to under them gets the full QuantityPer times kit quantity,
                    // or QuantityPer when one-time.
                    un.Dates = oldSelection.First().Dates;
                    foreach (SalesOrderLineItemDate dt in un.Dates)
                    {
                        dt.LineNo = un.LineNo;
                        foreach (SalesOrderLineItemShipTo st in dt.ShipTos)
                        {
                            st.LineNo = un.LineNo;
                            st.Quantity = selection.QuantityPer * (selection.IsOneTime ? 1 : kit.Quantity);
                        }
                    }
                }
                else
                {
                    // A new unlinked row copies the parent's dates and ship-tos and scales each
                    // ship-to: QuantityPer 2 with parent ship-tos of 3 and 5 gives 6 and 10, while
                    // one-time rows get QuantityPer.
                    foreach (SalesOrderLineItemDate dt in NewLine.Dates)
                    {
                        SalesOrderLineItemDate nd = new SalesOrderLineItemDate { PromiseDate = dt.PromiseDate };
                        un.Dates.Add(nd);
                        foreach (SalesOrderLineItemShipTo st in dt.ShipTos) {
                            SalesOrderLineItemShipTo nst = new SalesOrderLineItemShipTo { ShipToRef = st.ShipToRef, Quantity = selection.QuantityPer * (selection.IsOneTime ? 1 : st.Quantity) };
                            nd.ShipTos.Add(nst);
                        }
                    }
                }
            }
            //get selections to delete and last line number in order to determine if
            //we have to renumber.
            var toDelete = OldLine.UnlinkedSelections.Where(o => !NewLine.UnlinkedSelections.Select(n => n.KitSelectionId).Contains(o.KitSelectionId));

            //at this point NewLine is ready to deep save
            DBConn db = AppSession.GetDBContext();
            try
            {
                //for Delete, note that dates are tied to the Selection Id,
                //while the "item id and line no" tie the Selection to the locked date information
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
                service.DB = db;
                foreach (ConfigBOMKitSelection ks in toDelete)
                {
                    service.Delete(ks.Id);
                }
                //if its a diff number of selections, renumber
                int delta = NumberOfSelections - (NewLine.UnlinkedSelections.Count() + 1);
                if (delta != 0)
                {
                    RenumberAndSaveSubsequentLines(StartingLineNo + NumberOfSelections - 1, delta, db);
                }

                // The save deletes and rewrites the linked BOM records under the parent's current
                // LineNo.
                SaveConfigBOMSalesOrderLineItem(NewLine, db, excludedProperties);
                OldLine = NewLine;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            return NewLine;
        }
        /// <summary>
        /// get a Kit sales order line item for editing
        /// </summary>
        /// <param name="KISOI">a <see cref="KitSalesOrderLineItem" /> object</param>
        /// <returns>a <see cref="KitItemForSale" /> object</returns>
        public KitItemForSale GetKitItemForSale(KitSalesOrderLineItem KISOI)
        {
            // Rebuilds the kit configurator with this document as context and applies the line's
            // current selections, ready to be passed to UpdateKitSalesOrderLineItem.
            KitItemForSale kit = new KitItemForSale(AppSession, this);
            kit.Load(KISOI.ItemRef.Id);
            kit.MakeSelections(KISOI);
            return kit;
        }
        /// <summary>
        /// get a bill of material sales order line item for editing
        /// </summary>
        /// <param name="BOMSOI">a <see cref="ConfigBOMSalesOrderLineItem" /> object</param>
        /// <returns>a <see cref="ConfigBOMForSale" /> object</returns>
        public ConfigBOMForSale GetConfigBOMForSale(ConfigBOMSalesOrderLineItem BOMSOI)
        {
            // Same as the kit case, plus the line's custom fields are set up on the configurator
            // so UpdateConfigBOMSalesOrderLineItem can copy them back.
            ConfigBOMForSale kit = new ConfigBOMForSale(AppSession, this);
            kit.Load(BOMSOI.ItemRef.Id);
            kit.MakeSelections(BOMSOI);
            kit.SetupOrderCustomFields(BOMSOI);
            return kit;
        }
        /// <summary>
        /// grab a style for editing
        /// </summary>
        /// <param name="STOI">a <see cref="StyleSalesOrderLineItem" /> object</param>
        /// <returns>a <see cref="StyleDoc" /> object</returns>
        public StyleDoc GetStyle(StyleSalesOrderLineItem STOI)
        {
            // Loads the style's matrix priced for this customer, quantity, currency (0 when none)
            // and exchange rate; CustomerRef must be set.
            StyleDocService styleService = new StyleDocService(AppSession);
            int currency = 0;
            if (CurrencyRef != null)
            {
                currency = CurrencyRef.Id;
            }
            StyleDoc style = styleService.Load(STOI.ItemRef.Id, STOI.Quantity, CustomerRef.Id, RecordTypeEnum.SalesOrder, currency, ExchangeRate);
            //set the line id
            style.LineId = STOI.Id;
            style.IsSingle = STOI.IsSingle;
            foreach (StyleSalesOrderSelection sel in STOI.Selections)
            {
                IEnumerable<StyleItemDoc> items = from s in style.Items where s.Id == sel.StyleMatrixId select s;
                // Each existing selection's price and quantity overwrite the matching cell; cells
                // without a row keep the loaded values.
                if (items.Count() != 0)
                {
                    StyleItemDoc item = items.First();
                    item.Price = sel.Price;
                    item.Quantity = sel.Quantity;
                }
            }
            return style;
        }
        /// <summary>
        /// save a regular sales order line item
        /// </summary>
        /// <param name="SOI"><see cref="RegularSalesOrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="RegularSalesOrderLineItem" /> object</returns>
        public RegularSalesOrderLineItem SaveRegularSalesOrderLineItem(RegularSalesOrderLineItem SOI, string[] excludedProperties = null)
        {
            DBConn db = AppSession.GetDBContext();
            try
            {
                // Saves the row with its dates and ship-tos, recalculates totals and saves the
                // header on the same connection, then raises the Modify alert.
                SaveRegularSalesOrderLineItem(SOI, db, excludedProperties);
                CalculateAndSave(db);
                RunAfterSaveProcs(false);
                return SOI;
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
        /// save a sales order line item date
        /// </summary>
        /// <param name="SOD"><see cref="SalesOrderLineItemDate" /> object</param>
        /// <param name="OI"><see cref="OrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="SalesOrderLineItemDate" /> object</returns>
        public SalesOrderLineItemDate SaveSalesOrderLineItemDate(SalesOrderLineItemDate SOD, OrderLineItem OI, string[] excludedProperties = null)
        {
            // Incoming ship-to quantities are in display units; they are converted to stored units
            // for the save and converted back in finally, so the caller's object ends in display
            // units whether or not the save throws.
            DBConn db = AppSession.GetDBContext();
            //SENT IN value is in display terms.
            //translate to save:
            foreach (SalesOrderLineItemShipTo ship in SOD.ShipTos)
            {
                ship.Quantity = ConversionsHelper.GetSaveQty(OI.UomConversionRate, ship.Quantity);
            }
            try
            {
                SOD = SaveSalesOrderLineItemDate(SOD, OI, db, excludedProperties);
                return SOD;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
                foreach (SalesOrderLineItemShipTo ship in SOD.ShipTos)
                {
                    ship.Quantity = ConversionsHelper.GetDisplayQty(OI.UomConversionRate, ship.Quantity);
                }
            }
        }
        /// <summary>
        /// save a sales order line item ship to information
        /// </summary>
        /// <param name="SOST"><see cref="SalesOrderLineItemShipTo" /> object</param>
        /// <param name="SOD"><see cref="SalesOrderLineItemDate" /> object</param>
        /// <param name="OI"><see cref="OrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="SalesOrderLineItemShipTo" /> object</returns>
        public SalesOrderLineItemShipTo SaveOrderLineShipTo(SalesOrderLineItemShipTo SOST, SalesOrderLineItemDate SOD, OrderLineItem OI, string[] excludedProperties)
        {
            DBConn db = AppSession.GetDBContext();
            // Unlike the other wrappers, this one opens the connection itself before saving.
            db.OpenConnection();
            try
            {
                return SaveOrderLineShipTo(SOST, SOD, OI, db, excludedProperties);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }
        /// <summary>
        /// save a kit sales order line item
        /// </summary>
        /// <param name="KSOI"><see cref="KitSalesOrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="KitSalesOrderLineItem" /> object</returns>
        public KitSalesOrderLineItem SaveKitSalesOrderLineItem(KitSalesOrderLineItem KSOI, string[] excludedProperties = null)
        {
            // Kit ship-to rows are expanded per selection inside the private overload; this
            // wrapper only manages the connection.
            DBConn db = AppSession.GetDBContext();
            //note that KSO1 is deep handled inside
            try
            {
                KSOI = SaveKitSalesOrderLineItem(KSOI, db, excludedProperties);
                return KSOI;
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
        /// save Bill of Material sales order line item
        /// </summary>
        /// <param name="BSOI"><see cref="ConfigBOMSalesOrderLineItem" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        /// <returns>a <see cref="ConfigBOMSalesOrderLineItem" /> object</returns>
        public ConfigBOMSalesOrderLineItem SaveConfigBOMSalesOrderLineItem(ConfigBOMSalesOrderLineItem BSOI, string[] excludedProperties = null)
        {
            DBConn db = AppSession.GetDBContext();
            try
            {
                // The private overload deletes and reinserts the linked BOM records as part of the
                // save.
                BSOI = SaveConfigBOMSalesOrderLineItem(BSOI, db, excludedProperties);
                return BSOI;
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
        /// delete an order line
        /// </summary>
        /// <param name="lineId">existing line item Id to be deleted</param>
        public void DeleteLine(int lineId)
        {
            // Refused on read-only documents and when any row of the group is filled; every check
            // runs before anything is deleted.
            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.SOIsReadOnly);
            }

            // startingGroup becomes the renumbering delta, the number of LineNo values the deleted
            // entry occupied, which stays 1 for a regular line.
            short startingLineNo = 1;
            short startingGroup = 1;
            var toDelete = LineItems.Where(i => i.Id == lineId);
            List<SalesOrderLineItem> setsToDelete = new List<SalesOrderLineItem>();
            // An unknown lineId matches nothing and the method returns without changes.
            if (toDelete.Count() > 0)
            {
                LineItem oneToDelete = toDelete.First();
                if (oneToDelete is KitSalesOrderLineItem)
                {
                    KitSalesOrderLineItem ksoi = (KitSalesOrderLineItem)oneToDelete;
                    //check to see if it is filled or not, stop if it is
                    foreach (KitSalesOrderSelection sel in ksoi.Selections)
                    {
                        if (sel.QuantityFilled > 0)
                        {
                            throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                        }
                        setsToDelete.Add(sel);
                    }
                    // A kit is located by its first selection and spans one number per selection:
                    // selections 4 to 6 give start 4 and delta 3, so a line at 7 becomes 4.
                    startingLineNo = ksoi.Selections.First().LineNo;
                    startingGroup = Convert.ToInt16(ksoi.Selections.Count());
                }
                else if (oneToDelete is ConfigBOMSalesOrderLineItem)
                {
                    ConfigBOMSalesOrderLineItem cbsoi = (ConfigBOMSalesOrderLineItem)oneToDelete;
                    //check to see if it is filled or not, stop if it is.
                    if (cbsoi.QuantityFilled > 0)
                    {
                        throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                    }
                    //however, the selections (unlinked) may or may not be filled
                    //kit rules dont apply in this case.
                    setsToDelete.Add(cbsoi);
                    foreach (ConfigBOMKitSelection sel in cbsoi.UnlinkedSelections)
                    {
                        if (sel.QuantityFilled > 0)
                        {
                            throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                        }
                        setsToDelete.Add(sel);
                    }
                    startingLineNo = cbsoi.LineNo;
                    // A configured line spans its own number plus one per unlinked row, hence 1
                    // plus their count.
                    startingGroup += Convert.ToInt16(cbsoi.UnlinkedSelections.Count());
                }
                else if (oneToDelete is StyleSalesOrderLineItem)
                {
                    StyleSalesOrderLineItem stsoi = (StyleSalesOrderLineItem)oneToDelete;
                    foreach (StyleSalesOrderSelection sel in stsoi.Selections)
                    {
                        if (sel.QuantityFilled > 0)
                        {
                            throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                        }
                        setsToDelete.Add(sel);
                    }
                    // A style group spans one number per selection, counted from the parent's
                    // LineNo.
                    startingLineNo = stsoi.LineNo;
                    startingGroup = Convert.ToInt16(stsoi.Selections.Count);
                }
                else
                {
                    // Anything else is treated as a regular line; the cast throws for any other
                    // type.
                    RegularSalesOrderLineItem rsoi = (RegularSalesOrderLineItem)oneToDelete;
                    startingLineNo = rsoi.LineNo;
                    if (rsoi.QuantityFilled > 0)
                    {
                        throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                    }
                    setsToDelete.Add(rsoi);
                }
                //at this point we are okay to delete
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
                DBConn db = AppSession.GetDBContext();
                service.DB = db;
                try {
                    GetLastLineNo();
                    foreach (SalesOrderLineItem ol in setsToDelete)
                    {
                        //first delete dependency info
                        db.ExecNonQuery(string.Format(@"DELETE FROM [tblDependency]  
		                    WHERE 	[DepItemID] = {0} 
		                    AND  [TargetID] = {1} 
                            AND [TargetTranType] = {2} 
                            AND [TargetLineNo] = {3}", ol.ItemRef.Id, DocNo, (short)TranType, ol.LineNo));
                        //now delete from DB
                        service.Delete(ol.Id);
                    }
                    //get rid of it
                    LineItems.Remove(oneToDelete);
                    //renumber from starting line no. and save it
                    RenumberAndSaveSubsequentLines(startingLineNo, startingGroup, db);
                    //determine the acnge to cleared for header
                    DetermineClearedStatus(ClearStususConditionEnum.None);
                    // Cleared status is re-evaluated for the remaining lines, then totals are
                    // recalculated and the header saved on the same connection before the Modify
                    // alert.
                    CalculateAndSave(db);
                    RunAfterSaveProcs(false);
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
        }
        /// <summary>
        /// set order link hold information for editing details
        /// </summary>
        /// <param name="promiseDate">promise date to be saved</param>
        /// <param name="shipTo">ship to id to be saved</param>
        public void SetHasChanged(DateTime? promiseDate, int? shipTo)
        {
            // Only nullness is used later: non-null values make the next
            // UpdatePromiseDateOrShipToIfNecessary push the header promise date or ship-to onto
            // every row.
            _promiseDateHasChanged = promiseDate;
            _shipHasChanged = shipTo;
        }
        /// <summary>
        /// get all lines that are unfilled.  This is used in the orders automation process
        /// </summary>
        /// <returns>list of unfilled line items</returns>
        public List<LineItem> GetUnfilledLines()
        {
            // Works on stored order rows (kit and style selections, configured parents and
            // unlinked rows, regular lines), never on group parents.
            List<LineItem> lines = new List<LineItem>();
            foreach(SalesOrderLineItem sol in GetSalesOrderLineItems())
            {
                if(sol.QuantityUnfilled > 0)
                    lines.Add(sol);
            }
            return lines;
        }
        /// <summary>
        /// is promise unique - used for ajax call in adding or deleting a line item promise date
        /// </summary>
        /// <param name="lineitem"><see cref="SalesOrderLineItemDate" /> object</param>
        /// <returns>true/false</returns>
        public bool IsUniquePromiseDate(SalesOrderLineItemDate lineitem)
        {
            // Counts other date rows of the same document, type, item and LineNo, skipping this
            // row's own id, that already carry the same date; a null scalar counts as 0, so true
            // means no clash.
            int count = 0;
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT COUNT(*) FROM tblSalesOrderShipDate");
            query.AppendLine("WHERE SOIDSOID=" + lineitem.DocNo + " AND SOIDSOTranTypeID=" + (short)TranType + " AND SOIDSOIItemID = " + lineitem.ItemRef.Id + "AND SOIDSOIDisplayOrder = " + lineitem.LineNo +
                " AND SOIDCntr <>" + lineitem.Id + " AND SOIDShipDate =" + DBFunc.FixDate(lineitem.PromiseDate));

            DBConn db = AppSession.GetDBContext();
            using (db.Connection)
            {
                object ret = db.ExecScalar(query.ToString());
                if (ret != null)
                {
                    count = Convert.ToInt32(ret);
                }
            }
            return (count == 0);
        }
        /// <summary>
        /// delete a promise date for a line item
        /// </summary>
        /// <param name="solineitem"><see cref="RegularSalesOrderLineItem" /> object</param>
        /// <param name="dateid">line item promise date id</param>
        /// <returns>deleted date quantity</returns>
        public decimal DeletePromiseDate(RegularSalesOrderLineItem solineitem, int dateid)
        {
            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.POIsReadOnly);
            }

            // A date with filled quantity cannot be removed, nor can a line's last remaining date.
            var toDelete = solineitem.Dates.Where(d => d.Id == dateid);
            SalesOrderLineItemDate date = toDelete.FirstOrDefault();
            if (date.QuantityFilled > 0)
            {
                throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
            }
            if (solineitem.Dates.Where(d => d.Id != dateid).Count() == 0)
            {
                throw new Exception(ValidationErrors.OneOrderLineDateRequired);
            }
            DBConn db = AppSession.GetDBContext();
            try {
                //first delete date dependency info
                db.ExecNonQuery(string.Format(@"DELETE FROM [tblDependency]  
					WHERE 	[DepItemID] = {0} 
					AND  [TargetID] = {1} 
                    AND [TargetTranType] = {2} 
                    AND [TargetLineNo] = {3} 
                    AND [TargetDate] = {4} ",
                        solineitem.ItemRef.Id, DocNo, (short)TranType, solineitem.LineNo,
                        DBFunc.FixDate(date.PromiseDate)));
                //delete date combo itself.
                db.ExecNonQuery("delete from tblSalesOrderShipDate where SOIDCntr = " + dateid);
                // Dependency rows for this line and date and the date row itself are already
                // deleted; now the in-memory list follows, cleared status is re-evaluated and, for
                // sales orders only, the header is saved.
                solineitem.Dates.Remove(date);
                dynamic service = DataServiceHelper.GetService(TranType, AppSession);
                service.DB = db;
                DetermineClearedStatus(ClearStususConditionEnum.None);
                if (this is SalesOrder)
                {
                    service.Save((SalesOrder)this);
                }
                // Returns the line's Quantity as it stands after the date has left Dates.
                return solineitem.Quantity;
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
        #endregion
        #region Private and Internal Methods
        /// <summary>
        /// calculate document totals and save
        /// </summary>
        /// <param name="db">an opened <see cref="DBConn" /> object</param>
        private void CalculateAndSave(DBConn db)
        {
            // Totals are recalculated and the header saved through the service for the document's
            // TranType, on the caller's connection.
            Calculate(db);
            dynamic service = DataServiceHelper.GetService(TranType, AppSession);
            service.DB = db;
            if (TranType == RecordTypeEnum.SalesOrder)
                service.Save((SalesOrder)this);
            else
                service.Save((Quote)this);
        }
        /// <summary>
        /// populates info for a given style for editing
        /// </summary>
        /// <param name="style">a <see cref="StyleDoc" /> object.</param>
        /// <param name="styleItem">a <see cref="StyleItemDoc" /> object.</param>
        /// <param name="SOI"><see cref="StyleSalesOrderSelection" /> object</param>
        private void PopulateStyleSelection(StyleDoc style, StyleItemDoc styleItem, StyleSalesOrderSelection SOI)
        {
            // Copies the style's UOM and the cell's price, where Price.Value throws when the cell
            // has none, and records the matrix cell id that UpdateStyleSalesOrderLineItem and
            // GetStyle match on.
            SOI.UomRef = style.UomRef;
            SOI.UomConversionRate = style.UomConversionRate;
            SOI.Price = styleItem.Price.Value;
            SOI.StyleMatrixId = styleItem.Id;
            if (_styleServ == null)
            {
                _styleServ = new StyleService(AppSession);
            }
            // vals[1] is the description; vals[0] replaces the item name and SKU only for
            // single-item styles.
            string[] vals = _styleServ.GetNameAndDescription(style, styleItem);
            SOI.Description = vals[1];
            if (style.Type == StyleTypeEnum.SingleItem)
            {
                SOI.ItemRef.Name = vals[0];
                SOI.Sku = SOI.ItemRef.Name;
            }
            SOI.IsSingle = style.IsSingle;
        }
        /// <summary>
        /// renumber and save all subsequent lines, used when deleting or changing lines
        /// that affect number of lines
        /// </summary>
        /// <param name="fromLineNo">starting line id to begin saving from</param>
        /// <param name="linesDelta">how many lines is added or deleted from existing</param>
        /// <param name="db">an opened <see cref="DBConn" /> object</param>
        /// <param name="excludedProperties">a list of column names to exclude from updating</param>
        private void RenumberAndSaveSubsequentLines(int fromLineNo, int linesDelta, DBConn db, string[] excludedProperties = null)
        {
            //set up lists that automatically need to be modified for the renumbering process.
            List<string> extraUpdates = new List<string>();
            // The three templates update rows outside the line structures that refer to an order
            // row by LineNo: ship document items, item lot references and dependencies. {0} takes
            // the new number in each, while the old number goes into a WHERE placeholder.
            string uc = @"UPDATE [tblShipDocItem] SET [SDISOILDisplayOrder] = {0} 
                             WHERE [SDISOILSOID] = {1} 
                            AND [SDISDTranTypeID] = {2} 
                            AND [SDISOILDisplayOrder] = {3} 
                            AND [SDISOILItemID] = {4} ";
            //item locIds
            string litem = @"UPDATE [tblItemLot] SET  [ItemLotRefNo3] = {0} 
                            WHERE [ItemLotItemID] = {1} 
                            AND [ItemLotRefNo1] = {2} 
                            AND [ItemLotRefNo2] = {3} 
                            AND [ItemLotRefNo3] ={4}";
            //dependencies
            string dq = @"UPDATE [tblDependency] SET [TargetLineNo] = {0} 
		                    WHERE 	[DepItemID] = {1} 
		                    AND  [TargetID] = {2} 
                            AND [TargetTranType] = {3} 
                            AND [TargetLineNo] = {4}";
            // Walks lines from last to first, so when lines move to higher numbers (negative
            // delta) each moves into a number its successor has already left; the group saves
            // below get reverseOrder for the same reason.
            foreach (LineItem oi in LineItems.Reverse<LineItem>())
            {
                if (oi is KitSalesOrderLineItem)
                {
                    // Only lines after fromLineNo move, each by linesDelta: with fromLineNo 8 and
                    // delta 2, a line at 9 becomes 7.
                    if (oi.LineNo > fromLineNo)
                    {
                        oi.LineNo = Convert.ToInt16(oi.LineNo - linesDelta);
                        KitSalesOrderLineItem o = (KitSalesOrderLineItem)oi;
                        //go thru the selections
                        foreach (KitSalesOrderSelection s in ((KitSalesOrderLineItem)oi).Selections.Reverse<KitSalesOrderSelection>())
                        {
                            int old = s.LineNo;
                            s.LineNo = Convert.ToInt16(s.LineNo - linesDelta);
                            extraUpdates.Add(string.Format(uc, s.LineNo, DocNo, (short)RecordTypeEnum.SalesOrder, old, s.ItemRef.Id));
                            extraUpdates.Add(string.Format(litem, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                            extraUpdates.Add(string.Format(dq, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                            //go thru the SD's
                            foreach (KitSalesOrderLineShipDate SD in o.Dates)
                            {
                                // Kit order links are renumbered in step because
                                // SaveKitSalesOrderLineItem finds existing date and ship-to row
                                // ids by the selection's current LineNo.
                                foreach (OrderLinkDate SDL in SD.OrderLinkDates.Where(sdl => sdl.ItemId == s.ItemRef.Id && sdl.LineNo == old && sdl.PromiseDate == SD.PromiseDate))
                                {
                                    SDL.LineNo = Convert.ToInt16(SDL.LineNo - linesDelta);
                                }
                                //repeat for STL's
                                //since there is only one to one exact matches on this type. (can't have two normal lines for the same item in the cart).
                                //we can optimize this slightly by only grabbing from the ones that are within the range we are renumbering.
                                foreach (KitSalesOrderLineShipTo ST in SD.ShipTos)
                                {
                                    foreach (OrderLinkShipTo STL in ST.OrderLinkShipTos.Where(stl => stl.AddressId == stl.AddressId && stl.ItemId == s.ItemRef.Id && stl.LineNo == old && stl.PromiseDate == SD.PromiseDate))
                                    {
                                        // Ship-to links follow the same renumbering so the save
                                        // can still find each existing ship-to row and its filled
                                        // quantity.
                                        STL.LineNo = Convert.ToInt16(STL.LineNo - linesDelta);
                                    }
                                }

                            }
                        }

                        SaveKitSalesOrderLineItem(o, db, excludedProperties, (linesDelta < 0));
                    }
                }
                else if (oi is ConfigBOMSalesOrderLineItem)
                {
                    if (oi.LineNo > fromLineNo)
                    {
                        short oldLine = oi.LineNo;
                        oi.LineNo = Convert.ToInt16(oi.LineNo - linesDelta);
                        //go thru the ORDER items (which start one below the ORIGINAL KIT)
                        foreach (ConfigBOMKitSelection s in ((ConfigBOMSalesOrderLineItem)oi).UnlinkedSelections.Reverse<ConfigBOMKitSelection>())
                        {
                            short old = s.LineNo;
                            s.LineNo = Convert.ToInt16(s.LineNo - linesDelta);
                            extraUpdates.Add(string.Format(uc, s.LineNo, DocNo, (short)RecordTypeEnum.SalesOrder, old, s.ItemRef.Id));
                            extraUpdates.Add(string.Format(litem, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                            extraUpdates.Add(string.Format(dq, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                        }
                        // Linked BOM records move in memory only; their stored rows are keyed by
                        // the old parent number, so they are deleted here, since the save only
                        // deletes rows under the new number before rewriting them.
                        foreach (ConfigBOM bomMa in ((ConfigBOMSalesOrderLineItem)oi).LinkedSelections)
                        {
                            bomMa.LineNo = Convert.ToInt16(bomMa.LineNo - linesDelta);
                        }
                        //first delete the refdoc references
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(string.Format("delete from tblSalesOrderItemBOMConfig where  SOISOID= {0} and SOISOTranTypeID= {1} ", DocNo, (short)TranType));
                        sb.AppendLine(string.Format(" AND SOIItemID= {0} and SOIDisplayOrder= {1} ; ", oi.ItemRef.Id, oldLine));
                        db.ExecNonQuery(sb.ToString());
                        SaveConfigBOMSalesOrderLineItem((ConfigBOMSalesOrderLineItem)oi, db, excludedProperties, (linesDelta < 0));
                    }
                }
                //style line items
                else if (oi is StyleSalesOrderLineItem)
                {
                    if (oi.LineNo > fromLineNo)
                    {
                        oi.LineNo = Convert.ToInt16(oi.LineNo - linesDelta);
                        //go thru the selections
                        foreach (StyleSalesOrderSelection s in ((StyleSalesOrderLineItem)oi).Selections.Reverse<StyleSalesOrderSelection>())
                        {
                            int old = s.LineNo;
                            s.LineNo = Convert.ToInt16(s.LineNo - linesDelta);
                            extraUpdates.Add(string.Format(uc, s.LineNo, DocNo, (short)RecordTypeEnum.SalesOrder, old, s.ItemRef.Id));
                            extraUpdates.Add(string.Format(litem, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                            extraUpdates.Add(string.Format(dq, s.LineNo, s.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                        }
                        //save
                        SaveStyleSalesOrderLineItem((StyleSalesOrderLineItem)oi, db, excludedProperties, (linesDelta < 0));
                    }
                }
                else
                {
                    if (oi.LineNo > fromLineNo)
                    {
                        //first do the item
                        short old = oi.LineNo;
                        oi.LineNo = Convert.ToInt16(oi.LineNo - linesDelta);
                        // The row is saved under its new number, and its location, lot and
                        // dependency rows follow through the queued updates.
                        SaveRegularSalesOrderLineItem((RegularSalesOrderLineItem)oi, db, excludedProperties);
                        //extra steps because locations arent part of the sales order line item and so wouldnt be saved otherwise
                        extraUpdates.Add(string.Format(uc, oi.LineNo, DocNo, (short)RecordTypeEnum.SalesOrder, old, oi.ItemRef.Id));
                        extraUpdates.Add(string.Format(litem, oi.LineNo, oi.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));
                        extraUpdates.Add(string.Format(dq, oi.LineNo, oi.ItemRef.Id, DocNo, (short)RecordTypeEnum.SalesOrder, old));

                    }
                }
            }
            //now run extra scripts for ghost data outside the main structures (like locations).
            foreach (string ex in extraUpdates)
            {
                // Queued updates run only after every shifted line has been saved.
                db.ExecNonQuery(ex);
            }
        }
        /// <summary>
        /// load line items
        /// </summary>
        public void LoadItems()
        {
            // Rows arrive one per ship-to and are folded into lines, dates and ship-tos; the loop
            // expects all rows of one line, and of one date within it, to be consecutive. lastSel
            // holds the current display order, lastGroup the current kit group, type whether that
            // group is a kit or an assembly, lastDate the current date and loaded whether the kit
            // parent exists.
            short lastSel = 0;
            short lastGroup = 0;
            ItemTypeEnum type = ItemTypeEnum.Part;
            DateTime lastDate = DateTime.MinValue;
            DBConn db = null;
            KitSalesOrderLineItem kit = null;
            KitSalesOrderSelection sel = null;
            KitSalesOrderLineShipDate kitDate = null;
            RegularSalesOrderLineItem SI = null;
            SalesOrderLineItemDate lineDate = null;
            ConfigBOMSalesOrderLineItem bomKit = null;
            ConfigBOMKitSelection bomSel = null;
            StyleSalesOrderLineItem sty = null;
            StyleSalesOrderSelection sos = null;
            bool loaded = false;
            //first load dynamic columns
            CustomFieldDataService cfss = new CustomFieldDataService(AppSession);
            // Custom field schemas for line and date rows are loaded once and reused for every
            // row.
            List<CustomFieldDefinition> soiFields =
                cfss.LoadCustomFieldSchema(true, "tblSalesOrderItem");
            List<CustomFieldDefinition> sodFields =
                cfss.LoadCustomFieldSchema(true, "tblSalesOrderShipDate");

            //now load the items.
            db = AppSession.GetDBContext();
            // The procedure returns line rows in its first result set and linked BOM components in
            // the second.
            string q = "EXEC sp_LoadSalesOrderItems " + DocNo + "," + (short)TranType;
            SqlDataReader dr = null;
            try
            {
                dr = db.ExecReader(q);
                while (dr.Read())
                {
                    //do kits and bill of materials
                    short order = DBFunc.DBInt16Value(dr, "SOIDisplayOrder");
                    short kitGroup = DBFunc.DBInt16Value(dr, "KitGroupId");
                    int styledoc = DBFunc.DBInt32Value(dr, "SOIMatrixID");
                    // A nonzero KitGroupId marks a kit or configured group; the first row of a
                    // group decides which. KitComponentID 0 means that row is the configured
                    // assembly itself, otherwise it is a kit selection, since kits have no parent
                    // row of their own.
                    if (kitGroup != 0)
                    {
                        if (kitGroup != lastGroup)
                        {
                            if (DBFunc.DBInt32Value(dr, "KitComponentID") == 0)
                            {
                                type = ItemTypeEnum.Assembly;
                            }
                            else
                            {
                                type = ItemTypeEnum.Kit;
                            }
                            lastGroup = kitGroup;
                            loaded = false;
                        }
                        //load for KIT
                        if (type == ItemTypeEnum.Kit)
                        {
                            if (!loaded)
                            {
                                // The kit parent is built from the kit columns of its first
                                // selection's row, including that row's SOICntr as its Id.
                                kit = new KitSalesOrderLineItem();
                                kit.Id = DBFunc.DBInt32Value(dr, "SOICntr");
                                kit.ItemRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "KitItemID"), Description = DBFunc.DBStringValue(dr, "KitDesc"), Name = DBFunc.DBStringValue(dr, "KitItemName") };
                                kit.KitGroupId = kitGroup;
                                kit.Quantity = DBFunc.DBDecimalValue(dr, "SOILKitQuantity");
                                kit.Description = DBFunc.DBStringValue(dr, "KitDesc");
                                kit.ImageFile = DBFunc.DBStringValue(dr, "KitItemImageFile");
                                kit.LineNo = order;
                                kit.UomRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "KitUOMId"), Name = DBFunc.DBStringValue(dr, "KitUOMShort") };
                                LineItems.Add(kit);
                                loaded = true;
                            }
                            //new selection
                            if (order != lastSel)
                            {
                                // A new display order within the kit starts a new selection; later
                                // rows with the same order add dates and ship-tos to it.
                                sel = new KitSalesOrderSelection();
                                LoadFromReaderSalesOrderLine(dr, sel, cfss, soiFields);
                                sel.KitGroupId = kitGroup;
                                sel.KitItemId = DBFunc.DBInt32Value(dr, "KitItemID");
                                sel.KitSelectionId = DBFunc.DBInt32Value(dr, "KitSelectionID");
                                sel.KitComponentRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "KitComponentID"), Name = DBFunc.DBStringValue(dr, "ComponentName") };
                                sel.IsOneTime = DBFunc.DBBoolValue(dr, "IsOneTime");
                                kit.Selections.Add(sel);
                                lastSel = order;
                            }
                            //new date for the kit
                            DateTime newSD = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
                            if (kit.Dates.Where(s => s.PromiseDate == newSD).Count() == 0)
                            {
                                kitDate = new KitSalesOrderLineShipDate { PromiseDate = newSD };
                                kitDate.CustomFields = cfss.PopulateCustomField(dr,
                                    kitDate.CustomFieldTable,
                                    sodFields);
                                kit.Dates.Add(kitDate);
                            }
                            else
                            {
                                kitDate = kit.Dates.Where(s => s.PromiseDate == newSD).First();
                            }
                            //add   link info
                            kitDate.OrderLinkDates.Add(new OrderLinkDate { Id = DBFunc.DBInt32Value(dr, "SOIDCntr"), DocNo = DocNo, ItemId = sel.ItemRef.Id, LineNo = sel.LineNo, PromiseDate = newSD, TranType = TranType });
                            //new shipto for the kit
                            int shipTo = DBFunc.DBInt32Value(dr, "SOILAddSeqNo");
                            KitSalesOrderLineShipTo kitST = null;
                            // Kit ship-tos are merged by address, and their quantity is the kit
                            // quantity converted with rate 1.
                            if (kitDate.ShipTos.Where(s => s.ShipToRef.Id == shipTo).Count() == 0)
                            {
                                kitST = new KitSalesOrderLineShipTo
                                {
                                    ShipToRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "SOILAddSeqNo"), Name = DBFunc.DBStringValue(dr, "AddTitle") },
                                    Quantity = ConversionsHelper.GetDisplayQty(1, DBFunc.DBDecimalValue(dr, "SOILKitQuantity"))
                                };
                                kitDate.ShipTos.Add(kitST);
                            }
                            else
                            {
                                kitST = kitDate.ShipTos.Where(s => s.ShipToRef.Id == shipTo).First();
                            }
                            //add order link info
                            OrderLinkShipTo OL = new OrderLinkShipTo
                            {
                                Id = DBFunc.DBInt32Value(dr, "SOILCntr"),
                                DocNo = DocNo,
                                ItemId = sel.ItemRef.Id,
                                LineNo = sel.LineNo,
                                PromiseDate = kitDate.PromiseDate,
                                AddressId = kitST.ShipToRef.Id,
                                Quantity = ConversionsHelper.GetDisplayQty(sel.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOILQuantity")),
                                QuantityFilled = ConversionsHelper.GetDisplayQty(sel.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOILShipped")),
                                TranType = TranType
                                
                            };
                            kitST.OrderLinkShipTos.Add(OL);

                            // Selection totals accumulate over its ship-to rows, so rows of 3 and
                            // 2 give Quantity 5.
                            KitSalesOrderSelection sels = kit.Selections.Where(l => l.LineNo == OL.LineNo).First();
                            sels.Quantity += OL.Quantity;
                            sels.QuantityFilled += OL.QuantityFilled;
                            sels.KitQuantity += DBFunc.DBDecimalValue(dr, "SOILKitQuantity");
                        }
                        else //type is kit config bom
                        {
                            //new line
                            if (order != lastSel)
                            {
                                lastDate = DateTime.MinValue;
                                // Inside a configured group the row with KitComponentID 0 is the
                                // parent; other rows become unlinked selections of the most recent
                                // parent, so the parent row has to come first.
                                if (DBFunc.DBInt32Value(dr, "KitComponentID") == 0)
                                {
                                    bomKit = new ConfigBOMSalesOrderLineItem();
                                    LoadFromReaderSalesOrderLine(dr, bomKit, cfss, soiFields);
                                    bomKit.KitGroupId = kitGroup;
                                    LineItems.Add(bomKit);
                                }
                                else //must be a bomSel within bomItem
                                {
                                    bomSel = new ConfigBOMKitSelection();
                                    LoadFromReaderSalesOrderLine(dr, bomSel, cfss, soiFields);
                                    bomSel.KitGroupId = kitGroup;
                                    bomSel.KitItemId = DBFunc.DBInt32Value(dr, "KitItemID");
                                    bomSel.KitSelectionId = DBFunc.DBInt32Value(dr, "KitSelectionID");
                                    bomSel.KitComponentRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "KitComponentID"), Name = DBFunc.DBStringValue(dr, "ComponentName") };
                                    bomKit.UnlinkedSelections.Add(bomSel);
                                }
                                lastSel = order;
                            }

                            //new date
                            DateTime tempD = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
                            RegularSalesOrderLineItem dy = (DBFunc.DBInt32Value(dr, "KitComponentID") == 0 ? bomKit : (RegularSalesOrderLineItem)bomSel);
                            SI = dy;
                            // A new date is started only when the date differs from the previous
                            // row's; lastDate resets for each line so a line's first row always
                            // starts one.
                            if (tempD != lastDate)
                            {
                                lineDate = new SalesOrderLineItemDate();
                                LoadFromReaderSalesOrderDate(dr, SI, lineDate, cfss, sodFields);
                                SI.Dates.Add(lineDate);
                                lastDate = tempD;
                            }

                            //new ship to
                            SalesOrderLineItemShipTo lineST = new SalesOrderLineItemShipTo();
                            LoadFromReaderSalesOrderShipTo(dr, SI, lineST);
                            lineDate.ShipTos.Add(lineST);
                        }
                    }
                    //check if styledoc is != 0
                    else if (styledoc != 0)
                    {
                        //we need to add
                        //1) new parent kit if new
                        //2) child selections
                        //3) dates, shiptos
                        int styleId = DBFunc.DBInt32Value(dr, "StyleID");
                        // Style parents are looked up by style id among lines already loaded, so
                        // every row of a style joins one parent.
                        var possibles = LineItems.OfType<StyleSalesOrderLineItem>().Where(i => i.StyleRef.Id == styleId);
                        if (possibles.Count() == 0)
                        {
                            sty = new StyleSalesOrderLineItem
                            {
                                //note that name is different for single item case
                                StyleRef = new EntityRef { Name = DBFunc.DBStringValue(dr, "StyleName"), Id = styleId },
                                ItemRef = new EntityRef { Name = DBFunc.DBStringValue(dr, "StyleName"), Id = DBFunc.DBInt32Value(dr, "StyleItemId") },
                                Description = DBFunc.DBStringValue(dr, "StyleDescription"),
                                DocNo = DocNo,
                                TranType = TranType
                            };
                            LineItems.Add(sty);
                        }
                        else
                        {
                            sty = possibles.First();
                        }
                        //add selection
                        if (order != lastSel)
                        {
                            lastDate = DateTime.MinValue;
                            sos = new StyleSalesOrderSelection();
                            LoadFromReaderSalesOrderLine(dr, sos, cfss, soiFields);
                            sos.IsSingle = DBFunc.DBBoolValue(dr, "IsPercentage");
                            //name edge case.
                            if (DBFunc.DBInt16Value(dr, "StyleType") == (short)StyleTypeEnum.MultipleItem)
                            {
                                // Multiple-item styles show the cell's SKU as the item name.
                                sos.ItemRef.Name = DBFunc.DBStringValue(dr, "StyleSKU");
                            }
                            sos.StyleMatrixId = styledoc;
                            sty.Selections.Add(sos);
                            lastSel = order;
                        }
                        //new date
                        DateTime tempD = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
                        if (tempD != lastDate)
                        {
                            lineDate = new SalesOrderLineItemDate();
                            LoadFromReaderSalesOrderDate(dr, sos, lineDate, cfss, sodFields);
                            sos.Dates.Add(lineDate);
                            lastDate = tempD;
                        }

                        //new ship to
                        SalesOrderLineItemShipTo lineST = new SalesOrderLineItemShipTo();
                        LoadFromReaderSalesOrderShipTo(dr, sos, lineST);
                        lineDate.ShipTos.Add(lineST);
                    }
                    //regulars
                    else
                    {
                        type = ItemTypeEnum.Part;
                        //new line
                        if (order != lastSel)
                        {
                            lastDate = DateTime.MinValue;
                            // A new display order starts a regular line; its dates and ship-tos
                            // follow the same consecutive-row folding.
                            SI = new RegularSalesOrderLineItem();
                            LoadFromReaderSalesOrderLine(dr, SI, cfss, soiFields);
                            LineItems.Add(SI);
                            lastSel = order;
                        }

                        //new date
                        DateTime tempD = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
                        if (tempD != lastDate)
                        {
                            lineDate = new SalesOrderLineItemDate();
                            LoadFromReaderSalesOrderDate(dr, SI, lineDate, cfss, sodFields);
                            SI.Dates.Add(lineDate);
                            lastDate = tempD;
                        }

                        //new ship to
                        SalesOrderLineItemShipTo lineST = new SalesOrderLineItemShipTo();
                        LoadFromReaderSalesOrderShipTo(dr, SI, lineST);
                        lineDate.ShipTos.Add(lineST);
                    }
                } //end while

                //header is done.
                //load additional ConfigBOM data
                dr.NextResult();
                // Each linked BOM row is attached to the configured line with the same display
                // order; First throws if none exists, and the cast throws if that line is not a
                // configured one.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        ConfigBOMSalesOrderLineItem item = 
                            (ConfigBOMSalesOrderLineItem)(LineItems.Where(l => l.LineNo == 
                                DBFunc.DBInt16Value(dr, "SOIDisplayOrder")).First());

                        ConfigBOM confBOM = new ConfigBOM()
                        {
                            Id = DBFunc.DBInt16Value(dr, "BOMCompID"),
                            BOMComponentId = DBFunc.DBInt32Value(dr, "BOMCompID"),
                            ItemRef = new EntityRef
                            {
                                Id = DBFunc.DBInt16Value(dr, "ItemID"),
                                Name = DBFunc.DBStringValue(dr, "SelectionName")
                            },
                            Quantity = DBFunc.DBDecimalValue(dr, "Qty"),
                            Price = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "Price"), this.ExchangeRate),
                            StdCost = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIStdCost"), this.ExchangeRate),
                            StdPrice = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIStdPrice"), this.ExchangeRate),
                            Description = DBFunc.DBStringValue(dr, "SelectionDesc"),
                            KitComponentRef = new EntityRef
                            {
                                Id = DBFunc.DBInt16Value(dr, "KitCompID"),
                                Name = DBFunc.DBStringValue(dr, "ComponentName")
                            },
                            LineNo = DBFunc.DBInt16Value(dr, "SOIDisplayOrder"),
                            KitSelectionId = DBFunc.DBInt32Value(dr, "KitSelectionId")
                        };

                        // QuantityPer is relative to the parent quantity, so 6 against a parent of
                        // 3 gives 2; a parent quantity of 0 makes this throw.
                        confBOM.QuantityPer = confBOM.Quantity / item.Quantity;

                        item.LinkedSelections.Add(confBOM);
                    }
                }
            }
            finally
            {
                // Reader and connection are closed even if folding a row throws.
                if (dr != null)
                {
                    dr.Close();
                }
                DBFunc.HandleCloseConnection(db);
            }
            // After the connection is closed, availability for inventory-tracked rows is fetched
            // in one call for the header location, or 0 when none is set, and each row receives
            // the sum of Available over its item's inventory records.
            var trackInventory = this.GetSalesOrderLineItems().Where(i => ConversionsHelper.IsTrackQuantityType(i.ItemType));
            if (trackInventory.Count() > 0)
            {
                InventoryService insv = new InventoryService(AppSession);
                int val = 0;
                if (!this.LocationRef.IsNullOrZero())
                {
                    val = LocationRef.Id;
                }
                List<Inventory> vals = insv.List(trackInventory.Select(i => i.ItemRef.Id).ToArray(),
                    val);
                foreach (SalesOrderLineItem item in trackInventory)
                {
                    item.Available = vals.Where(i => i.ItemRef.Id == item.ItemRef.Id)
                        .Sum(s => s.Available);
                }
            }
        }
        /// <summary>
        /// updates line item to cleared detail level if necessary.  Used when condition arises
        /// that causes cleared status to change. For internal Use only.
        /// </summary>
        /// <param name="db"></param>
        internal void UpdateItemsIsClearedIfNecessary(DBConn db)
        {
            // Runs only after a Voided or Reopened clearing; writes IsCleared for every stored
            // order row of the groups and regular lines, then lowers the flag. Configured parents
            // themselves are not written here.
            if (_clearedHasChanged)
            {
                string sql = " UPDATE tblSalesOrderItem SET SOIIsCleared = {0} WHERE SOICntr = {1} ";
                foreach(LineItem item in LineItems)
                {
                    if (item is KitSalesOrderLineItem)
                    {
                        foreach(KitSalesOrderSelection line in ((KitSalesOrderLineItem)item).Selections)
                        {
                            db.ExecNonQuery(string.Format(sql, DBFunc.FixBool(line.IsCleared), line.Id));
                        }
                    }
                    else if (item is ConfigBOMSalesOrderLineItem)
                    {
                        foreach (ConfigBOMKitSelection line in ((ConfigBOMSalesOrderLineItem)item).UnlinkedSelections)
                        {
                            db.ExecNonQuery(string.Format(sql, DBFunc.FixBool(line.IsCleared), line.Id));
                        }
                    }
                    else if (item is StyleSalesOrderLineItem)
                    {
                        foreach (StyleSalesOrderSelection line in ((StyleSalesOrderLineItem)item).Selections)
                        {
                            db.ExecNonQuery(string.Format(sql, DBFunc.FixBool(line.IsCleared), line.Id));
                        }
                    }
                    else
                    {
                        SalesOrderLineItem line = (SalesOrderLineItem)item;
                        db.ExecNonQuery(string.Format(sql, DBFunc.FixBool(line.IsCleared), line.Id));
                    }
                }
                _clearedHasChanged = false;
            }
        }
        /// <summary>
        /// update header and line exchange rates.  Internal use only
        /// </summary>
        /// <param name="db"></param>
        internal void UpdateExhcnageRateIfNecessary(DBConn db)
        {
            // Runs once after the exchange rate changed: header amounts and every line's price and
            // cost columns are rescaled in SQL from the old rate to the current one, then the old
            // rate is forgotten so a second call does nothing.
            if (_oldExchangeRate != null && _oldExchangeRate != 0)
            {
                string sql;
                sql = (string.Format(
                        @" UPDATE tblSalesOrder SET {0},{1},{2},{3},{4},{5} WHERE SOID = {6} AND SOTranTypeID = {7}",
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SODiscountAmount", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOShipPrice", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOFedTaxableAmount", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOFedTaxAmount", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOStateTaxableAmount", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOStateTaxAmount", _oldExchangeRate.Value, this.ExchangeRate),
                        this.DocNo, (int)this.TranType
                        ));
                db.ExecNonQuery(sql);
                sql = (string.Format(
                        @" UPDATE tblSalesOrderItem SET {0},{1},{2},{3} WHERE SOISOID = {4} AND SOISOTranTypeID = {5}",
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOIPrice", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOIAvgCost", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOIStdPrice", _oldExchangeRate.Value, this.ExchangeRate),
                        ConversionsHelper.ChangeExhangeRateSQLSnippet("SOIStdCost", _oldExchangeRate.Value, this.ExchangeRate),
                        this.DocNo, (int)this.TranType
                        ));
                db.ExecNonQuery(sql);
                _oldExchangeRate = null;

            }
        }
        /// <summary>
        /// update item sales tax code for ordre items
        /// </summary>
        /// <param name="db"></param>
        internal void UpdateItemSalesTaxCodeIfNecessary(DBConn db)
        {
            // Writes tax code (null when none), taxable flag and both rates of every order row on
            // each call; each SalesTaxCodeRef must be non-null.
            foreach (SalesOrderLineItem item in GetSalesOrderLineItems())
            {
                string sql = string.Format(
                    @" UPDATE [tblSalesOrderItem] SET [SOISalesTaxCode] = {0},[SOIIsTaxable] = {1} ,[SOIStateTaxRate] = {2} ,[SOIFedTaxRate] = {3} WHERE [SOICntr] = {4} ",
                    (item.SalesTaxCodeRef.IsNullOrZero() ? "null" : item.SalesTaxCodeRef.Id.ToString()),
                    DBFunc.FixBool(item.SalesTaxCodeRef.IsTaxable),
                    DBFunc.FixNonString(item.SalesTaxCodeRef.StateTaxRate),
                    DBFunc.FixNonString(item.SalesTaxCodeRef.FedTaxRate),
                    item.Id
                    );
                db.ExecNonQuery(sql);
            }
        }
        /// <summary>
        /// recalculate sales tax codes for line items if necessary.  Internal use only.
        /// </summary>
        internal void RecalcItemSalesTaxCodeIfNecessary()
        {
            // Re-resolves each row's tax code from the customer's ship-to address and the VAT
            // preferences, changing memory only; UpdateItemSalesTaxCodeIfNecessary writes the
            // result.
            List<SalesOrderLineItem> items = GetSalesOrderLineItems();

            AddressService adds = new AddressService(AppSession);

            SalesTaxCalcService stCalc = new SalesTaxCalcService(AppSession);
            if(_prefs == null)
                this.GetPrefs();
            // ShipToRef and CustomerRef must be set for the address lookup.
            CustomerAddress cust = (CustomerAddress)adds.Load(ShipToRef.Id, CustomerRef.Id, RecordTypeEnum.Customer);

            foreach (SalesOrderLineItem item in items)
            {
                SalesTaxCode code = stCalc.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, GetSalesTaxCode(cust.SalesTaxCodeRef),
                    new SalesTaxCode { Id = item.SalesTaxCodeRef.Id, Name = item.SalesTaxCodeRef.Name });
                // A resolved Id of 0 leaves an empty reference; otherwise the code's taxable flag
                // and both rates are copied onto the row.
                if (code.Id == 0)
                {
                    item.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
                }
                else
                {
                    item.SalesTaxCodeRef = new LineItemSaleTaxCodeRef
                    {
                        Id = code.Id,
                        Name = code.Name
                    };
                    item.SalesTaxCodeRef.IsTaxable = code.IsTaxable;
                    item.SalesTaxCodeRef.FedTaxRate = code.Tax1Rate;
                    item.SalesTaxCodeRef.StateTaxRate = code.Tax2Rate;
                }
            }
        }
        /// <summary>
        /// if promise date was changed, note that the main sales order is updated within the header, because
        /// it recalcs whether or not the order is ready to ship
        /// </summary>
        /// <param name="db"></param>
        internal void UpdatePromiseDateOrShipToIfNecessary(DBConn db)
        {
            // Both updates use the current header values, not the values stored in the flags, and
            // each resets its own flag.
            if (_promiseDateHasChanged != null)
            {
                UpdateSalesOrderItemDates(db);
            }
            if (_shipHasChanged != null)
            {
                UpdateSalesOrderItemShipTos(db);
            }
        }
        /// <summary>
        /// update line item dates
        /// </summary>
        /// <param name="db"></param>
        private void UpdateSalesOrderItemDates(DBConn db)
        {
            // Every date row of this document and every dependency target date are set to the
            // header promise date, replacing any per-line dates.
            string sql = string.Format(
                @"update tblSalesOrderShipDate set SOIDShipDate = {0} where SOIDSOID = {1} AND SOIDSOTranTypeID={2}",
                DBFunc.FixDate(PromiseDate),
                DocNo,
                (int)this.TranType);
            db.ExecNonQuery(sql);
            sql = string.Format(
                @"update tblDependency set TargetDate = {0} where TargetID = {1} AND TargetTranType={2}",
                DBFunc.FixDate(PromiseDate),
                DocNo,
                (int)this.TranType);
            db.ExecNonQuery(sql);
            _promiseDateHasChanged = null;
        }
        /// <summary>
        /// update line item ship tos
        /// </summary>
        /// <param name="db"></param>
        private void UpdateSalesOrderItemShipTos(DBConn db)
        {
            // Every ship-to row of this document moves to the header ship-to address.
            string sql = string.Format(
                @"update tblSalesOrderItemLoc set SOILAddSeqNo = {0} where SOILSOID = {1} AND SOILSOTranTypeID={2}",
                ShipToRef.Id,
                DocNo,
                (int)this.TranType);
            db.ExecNonQuery(sql);
            _shipHasChanged = null;
        }
        /// <summary>
        /// Maps one reader row onto a line; money columns are converted from stored to display
        /// terms with the row's UOM conversion rate and the header ExchangeRate, which must already
        /// be loaded.
        /// </summary>
        private void LoadFromReaderSalesOrderLine(SqlDataReader dr, SalesOrderLineItem SOI, CustomFieldDataService cfhelper, List<CustomFieldDefinition> soiCustFields)
        {
            SOI.DocNo = DocNo;
            SOI.TranType = TranType;
            SOI.LineNo = DBFunc.DBInt16Value(dr, "SOIDisplayOrder");
            SOI.LineInstructions = DBFunc.DBStringValue(dr, "SOIComment");
            SOI.CustomerPartNo = DBFunc.DBStringValue(dr, "SOICustomerNum");
            SOI.Description = DBFunc.DBStringValue(dr, "SOIDescription");
            SOI.Id = DBFunc.DBInt32Value(dr, "SOICntr");
            SOI.IsCleared = DBFunc.DBBoolValue(dr, "SOIIsCleared");
            SOI.IsManuallyCleared = DBFunc.DBBoolValue(dr, "SOIIsManuallyCleared");
            SOI.ItemRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "SOIItemID"), Name = DBFunc.DBStringValue(dr, "ItemName") };
            SOI.SalesTaxCodeRef = new LineItemSaleTaxCodeRef
            {
                Id = DBFunc.DBInt32Value(dr, "SOISalesTaxCode"),
                Name = DBFunc.DBStringValue(dr, "SalesTaxCodeName"),
                IsTaxable = DBFunc.DBBoolValue(dr, "SOIIsTaxable"),
                FedTaxRate = DBFunc.DBDecimalValue(dr, "SOIFedTaxRate"),
                StateTaxRate = DBFunc.DBDecimalValue(dr, "SOIStateTaxRate")
            };
            SOI.UomConversionRate = DBFunc.DBDecimalValue(dr, "SOIConversionRate");
            SOI.UomRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "SOIUOMID"), Name = DBFunc.DBStringValue(dr, "UOMShort"), Description = DBFunc.DBStringValue(dr, "UOMMeasure") };
            SOI.Weight = DBFunc.DBDecimalValue(dr, "Weight");
            SOI.ImageFile = DBFunc.DBStringValue(dr, "ImageFile");
            SOI.Price = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIPrice"), this.ExchangeRate);
            SOI.StdCost = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIStdCost"), this.ExchangeRate);
            SOI.AvgCost = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIAvgCost"), this.ExchangeRate);
            SOI.StdPrice = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOIStdPrice"), this.ExchangeRate);
            SOI.CustomFields = cfhelper.PopulateCustomField(dr,
                    SOI.CustomFieldTable,
                    soiCustFields);
            SOI.ItemType = (ItemTypeEnum)DBFunc.DBInt32Value(dr, "NCItemTypeID");
            SOI.ManufacturerPartNo = DBFunc.DBStringValue(dr, "MftgPartNumber");
        }
        /// <summary>
        /// Date rows share the LineNo and ItemRef of their line, and a null ship date falls back to
        /// the header promise date.
        /// </summary>
        private void LoadFromReaderSalesOrderDate(SqlDataReader dr, RegularSalesOrderLineItem SOI, SalesOrderLineItemDate SOID,
            CustomFieldDataService cfhelper, List<CustomFieldDefinition> soidCustFields)
        {
            SOID.DocNo = DocNo;
            SOID.TranType = TranType;
            SOID.Id = DBFunc.DBInt32Value(dr, "SOIDCntr");
            SOID.PromiseDate = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
            SOID.CustomFields = cfhelper.PopulateCustomField(dr,
                    SOID.CustomFieldTable,
                    soidCustFields);
            SOID.LineNo = SOI.LineNo;
            SOID.ItemRef = SOI.ItemRef;
        }
        /// <summary>
        /// Ship-to quantities are converted to display units with the line's UOM rate.
        /// </summary>
        private void LoadFromReaderSalesOrderShipTo(SqlDataReader dr, RegularSalesOrderLineItem SOI, SalesOrderLineItemShipTo SOIL)
        {
            SOIL.DocNo = DocNo;
            SOIL.TranType = TranType;
            SOIL.Id = DBFunc.DBInt32Value(dr, "SOILCntr");
            SOIL.ShipToRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "SOILAddSeqNo"), Name = DBFunc.DBStringValue(dr, "AddTitle") };
            SOIL.Quantity = ConversionsHelper.GetDisplayQty(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOILQuantity"));
            SOIL.QuantityFilled = ConversionsHelper.GetDisplayQty(SOI.UomConversionRate, DBFunc.DBDecimalValue(dr, "SOILShipped"));
        }
        /// <summary>
        /// Kit parents count price times quantity and their selections add nothing; configured
        /// groups count the parent's PriceExt plus each unlinked row; style groups count their
        /// selections. A configured parent of 420 with an 80 unlinked row adds 500.
        /// </summary>
        private void CalculateSubTotal()
        {
            SubTotalAmount = 0;
            foreach (LineItem item in LineItems)
            {
                if (item is KitSalesOrderLineItem)
                {
                    KitSalesOrderLineItem kitItem = (KitSalesOrderLineItem)item;
                    SubTotalAmount = SubTotalAmount + (kitItem.Price * kitItem.Quantity);
                }
                else if (item is ConfigBOMSalesOrderLineItem)
                {
                    ConfigBOMSalesOrderLineItem bomKit = (ConfigBOMSalesOrderLineItem)item;
                    SubTotalAmount = SubTotalAmount + bomKit.PriceExt;  //the unlinked price will be the adjusted final price of the linked items
                    foreach (ConfigBOMKitSelection item2 in bomKit.UnlinkedSelections)
                    {
                        SubTotalAmount = SubTotalAmount + item2.PriceExt;
                    }
                }
                //add styles
                else if (item is StyleSalesOrderLineItem)
                {
                    foreach (StyleSalesOrderSelection seli in ((StyleSalesOrderLineItem)item).Selections)
                    {
                        SubTotalAmount = SubTotalAmount + seli.PriceExt;
                    }
                }
                //plain items don't need any altering.
                else
                {
                    RegularSalesOrderLineItem SOI = (RegularSalesOrderLineItem)item;
                    SubTotalAmount = SubTotalAmount + SOI.PriceExt;
                }
            }
        }
        /// <summary>
        /// determine status to cleared or reopened due to manual action or action that is part of the process.  Internal user only.
        /// </summary>
        /// <param name="condition"></param>
        internal void DetermineClearedStatus(ClearStususConditionEnum condition)
        {
            //if no line items then ready to close
            if (LineItems.Count == 0)
            {
                // With no lines, a status ranked after Voided falls back to the default status for
                // the TranType; otherwise nothing changes.
                if(StatusType > StatusTypeEnum.Voided)
                {
                    //set to first on-deck doc
                    DocStatusService dss = new DocStatusService(AppSession);
                    DocStatus d = dss.LoadDefault(TranType);
                    _statusRef.Id = d.Id;
                    _statusRef.Name = d.Name;
                    StatusType = d.StatusType;
                }
                return;
            }

            //non distict means its an auto cleared scenario so all qtys will be considered/compared etc. (ie not cleared, light bulb, re-opened with BO allowances, etc.)
            if (condition == ClearStususConditionEnum.None)
            {
                // Automatic check: group selections are only inspected, while regular lines have
                // IsCleared recomputed by SetLineCleared first; any uncleared row keeps
                // markCleared false.
                bool markCleared = true;
                foreach (LineItem item in LineItems)
                {
                    if (item is KitSalesOrderLineItem)
                    {
                        foreach (KitSalesOrderSelection selection in ((KitSalesOrderLineItem)item).Selections)
                        {
                            if (!selection.IsCleared)
                            {
                                markCleared = false;
                                break;
                            }
                        }
                    }
                    else if (item is ConfigBOMSalesOrderLineItem)
                    {
                        foreach (ConfigBOMKitSelection selection in ((ConfigBOMSalesOrderLineItem)item).UnlinkedSelections)
                        {
                            if (!selection.IsCleared)
                            {
                                markCleared = false;
                                break;
                            }
                        }
                    }
                    //styles
                    else if (item is StyleSalesOrderLineItem)
                    {
                        foreach (StyleSalesOrderSelection selection in ((StyleSalesOrderLineItem)item).Selections)
                        {
                            if (!selection.IsCleared)
                            {
                                markCleared = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        SalesOrderLineItem SOI = (SalesOrderLineItem)item;
                        SetLineCleared(SOI, condition);
                        if (!SOI.IsCleared)
                        {
                            markCleared = false;
                            break;
                        }
                    }
                }
                // When every row is cleared and the document is not voided, it moves to the active
                // Shipped status with the highest display order for its TranType; with none found
                // the status stays.
                if (markCleared && StatusType != StatusTypeEnum.Voided)
                {
                    DocStatusService dss = new DocStatusService(AppSession);
                    string filter = string.Format(" SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId={1} AND StatusTypeId = {0} AND IsActive = 1 order by displayorder desc", (int)StatusTypeEnum.Shipped, (int)TranType);
                    DocStatus d = dss.List(filter).FirstOrDefault();
                    if (d != null)
                    {
                        _statusRef = new EntityRef();
                        _statusRef.Id = d.Id;
                        _statusRef.Name = d.Name;
                        StatusType = d.StatusType;
                    }
                }
            }
            //voided and reopened are distinct and are being used
            else
            {
                // Voided and Reopened apply SetLineCleared to every order row, then raise
                // _clearedHasChanged so the new values get written, and set IsClosed to match.
                foreach (LineItem item in LineItems)
                {
                    if (item is KitSalesOrderLineItem)
                    {
                        foreach (KitSalesOrderSelection selection in ((KitSalesOrderLineItem)item).Selections)
                        {
                            SetLineCleared(selection, condition);
                        }
                    }
                    else if (item is ConfigBOMSalesOrderLineItem)
                    {
                        foreach (ConfigBOMKitSelection selection in ((ConfigBOMSalesOrderLineItem)item).UnlinkedSelections)
                        {
                            SetLineCleared(selection, condition);
                        }
                    }
                    //styles
                    else if (item is StyleSalesOrderLineItem)
                    {
                        foreach (StyleSalesOrderSelection selection in ((StyleSalesOrderLineItem)item).Selections)
                        {
                            SetLineCleared(selection, condition);
                        }
                    }
                    else
                    {
                        SalesOrderLineItem SOI = (SalesOrderLineItem)item;
                        SetLineCleared(SOI, condition);
                    }
                }
                if (condition == ClearStususConditionEnum.Voided)
                {
                    _clearedHasChanged = true;
                    IsClosed = true;
                }
                else if (condition == ClearStususConditionEnum.Reopened)
                {
                    _clearedHasChanged = true;
                    IsClosed = false;
                }
            }

        }
        /// <summary>
        /// internal use for setting cleared of 1 line
        /// </summary>
        /// <param name="SOI"></param>
        /// <param name="condition"></param>
        private bool SetLineCleared(SalesOrderLineItem SOI, ClearStususConditionEnum condition)
        {
            // Voided always clears. Reopened only uncleares a row that is short and not manually
            // cleared, leaving others as they were. None recomputes: quantity 10 with 10 filled is
            // cleared, with 7 filled it is not unless manually cleared.
            if (condition == ClearStususConditionEnum.Voided)
            {
                SOI.IsCleared = true;
            }
            else if (condition == ClearStususConditionEnum.Reopened)
            {
                if (SOI.QuantityFilled < SOI.Quantity && !SOI.IsManuallyCleared)
                {
                    SOI.IsCleared = false;
                }
            }
            else if (condition == ClearStususConditionEnum.None)
            {
                if (SOI.QuantityFilled >= SOI.Quantity || SOI.IsManuallyCleared)
                {
                    SOI.IsCleared = true;
                }
                else
                    SOI.IsCleared = false;
            }
            return SOI.IsCleared;
        }
        private void CalculateTaxes(DBConn db = null)
        {
            // Totals start at zero and stay zero for an order without lines.
            FedSalesTaxInfo.TaxableAmount = 0;
            FedSalesTaxInfo.TaxAmount = 0;
            StateSalesTaxInfo.TaxableAmount = 0;
            StateSalesTaxInfo.TaxAmount = 0;
            if (LineItems.Count == 0)
            {
                return;
            }

            SalesTaxCalcService calc = new SalesTaxCalcService(AppSession);
            calc.DB = db;
            bool isVatSystem = _isVatSystem;
            bool isVatUseCustTaxCode = _useCustTaxCode;
            // The customer's ship-to address supplies the customer tax code used when resolving
            // each line's code.
            CustomerAddress address = GetCustomerAddressFromCache(CustomerRef.Id, ShipToRef.Id, db);
            if (_prefs == null)
                GetPrefs();
            List<SalesOrderLineItem> items = GetSalesOrderLineItems();
            List<SalesTaxCode> stcs = calc.GetSalesTaxCodes("");
            SetTaxCodes(stcs);
            // Inner join on tax code id: a line whose code id, 0 for a null reference, is not in
            // the list of codes contributes no tax.
            var jos = from i in items
                      join c in stcs
                         on i.SalesTaxCodeRef == null ? 0 : i.SalesTaxCodeRef.Id
                      equals c.Id
                      select new { i, c };
            SalesTaxInfo[] salesTaxInfo = null;
            // The discount's tax code is resolved once and passed to every line and shipping
            // calculation.
            SalesTaxCode discount = GetSalesTaxCode(this.DiscountSalesTaxCodeRef);
            foreach (var itemC in jos)
            {
                SalesTaxCode code = calc.GetSalesTaxCode(isVatSystem, isVatUseCustTaxCode, GetSalesTaxCode(address.SalesTaxCodeRef), itemC.c);
                // Index 1 of the result is added to the federal totals and index 0 to the state
                // totals.
                salesTaxInfo = calc.CalcTargetSalesTax(isVatSystem, code, itemC.i.PriceExt, this.DiscountRate, discount, this.ItemSalesTaxRate);
                FedSalesTaxInfo.TaxableAmount += salesTaxInfo[1].TaxableAmount;
                FedSalesTaxInfo.TaxAmount += salesTaxInfo[1].TaxAmount;

                StateSalesTaxInfo.TaxableAmount += salesTaxInfo[0].TaxableAmount;
                StateSalesTaxInfo.TaxAmount += salesTaxInfo[0].TaxAmount;
            }
            // Shipping is taxed with the ship tax code on ShipAmount and no discount rate whenever
            // a ship method reference is present.
            if (ShipMethodRef != null)
            {
                SalesTaxCode shipCode = GetSalesTaxCode(ShipSalesTaxCodeRef);
                SalesTaxCode calcShipCode = calc.GetSalesTaxCode(isVatSystem, isVatUseCustTaxCode, GetSalesTaxCode(address.SalesTaxCodeRef), shipCode);
                salesTaxInfo = calc.CalcTargetSalesTax(isVatSystem, calcShipCode, ShipAmount, 0, discount, this.ItemSalesTaxRate);
                FedSalesTaxInfo.TaxableAmount += salesTaxInfo[1].TaxableAmount;
                FedSalesTaxInfo.TaxAmount += salesTaxInfo[1].TaxAmount;

                StateSalesTaxInfo.TaxableAmount += salesTaxInfo[0].TaxableAmount;
                StateSalesTaxInfo.TaxAmount += salesTaxInfo[0].TaxAmount;
            }

            // Non-VAT totals are rounded to cents: TaxRounding 1, or no preference, uses
            // Math.Round, which rounds halves to even by default, while any other value rounds
            // down; 12.347 becomes 12.35 or 12.34.
            if (!isVatSystem)
            {
                int taxRnd = 1;
                CompanyPref taxPref = _prefs.Where(p => p.PreferenceName == "TaxRounding").FirstOrDefault();
                if (taxPref != null && !string.IsNullOrEmpty(taxPref.PreferenceValue))
                    taxRnd = Convert.ToInt32(taxPref.PreferenceValue);
                if (taxRnd == 1)
                {
                    FedSalesTaxInfo.TaxableAmount = Math.Round(FedSalesTaxInfo.TaxableAmount, 2);
                    FedSalesTaxInfo.TaxAmount = Math.Round(FedSalesTaxInfo.TaxAmount, 2);

                    StateSalesTaxInfo.TaxableAmount = Math.Round(StateSalesTaxInfo.TaxableAmount, 2);
                    StateSalesTaxInfo.TaxAmount = Math.Round(StateSalesTaxInfo.TaxAmount, 2);
                }
                else
                {
                    FedSalesTaxInfo.TaxableAmount = ConversionsHelper.RoundDown(FedSalesTaxInfo.TaxableAmount, 2);
                    FedSalesTaxInfo.TaxAmount = ConversionsHelper.RoundDown(FedSalesTaxInfo.TaxAmount, 2);

                    StateSalesTaxInfo.TaxableAmount = ConversionsHelper.RoundDown(StateSalesTaxInfo.TaxableAmount, 2);
                    StateSalesTaxInfo.TaxAmount = ConversionsHelper.RoundDown(StateSalesTaxInfo.TaxAmount, 2);
                }
            }
        }
        internal void InitializeOrder()
        {
            // LineItems must exist before any Add or Load, and a new document starts at revision
            // 1.
            LineItems = new List<LineItem>();
            Revision = 1;
        }
        private int SaveOrderLineItem(SalesOrderLineItem OI, DBConn db, string[] excludedProperties)
        {
            // Stamps the document's number and type on the row before saving, so rows written
            // right after a new header save pick up its DocNo; returns the saved row id.
            dynamic service = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
            service.DB = db;
            service.ExcludeProperties = excludedProperties;
            OI.DocNo = DocNo;
            OI.TranType = TranType;
            OI = (SalesOrderLineItem)service.Save(OI);
            return OI.Id;
        }
        /// <summary>
        /// internal use for saving a 'regular' line.
        /// </summary>
        /// <param name="SOI"></param>
        /// <param name="db"></param>
        /// <param name="excludedProperties"></param>
        /// <returns></returns>
        private RegularSalesOrderLineItem SaveRegularSalesOrderLineItem(RegularSalesOrderLineItem SOI, DBConn db, string[] excludedProperties)
        {
            try
            {
                // The row switches to stored units for the save and back to display units
                // afterward, with its dates and ship-tos saved in between.
                ConversionsHelper.PrepareLineForSave(SOI, this);
                SOI.Id = SaveOrderLineItem(SOI, db, excludedProperties);
                //save the date too.
                foreach (SalesOrderLineItemDate d in SOI.Dates)
                {
                    SaveSalesOrderLineItemDate(d, SOI, db, excludedProperties);
                }
                ConversionsHelper.PrepareLineForDisplay(SOI, this);
                return SOI;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// internal use for saving a style line item
        /// </summary>
        /// <param name="STOI"></param>
        /// <param name="db"></param>
        /// <param name="excludedProperties"></param>
        /// <returns></returns>
        private StyleSalesOrderLineItem SaveStyleSalesOrderLineItem(StyleSalesOrderLineItem STOI, DBConn db, string[] excludedProperties,
            bool reverseOrder = false)
        {
            // List.Reverse works in place, so after a reversed save STOI.Selections stays in
            // descending order.
            List<StyleSalesOrderSelection> lines = STOI.Selections;
            if(reverseOrder)
            {
                lines.Reverse();
            }
            foreach (StyleSalesOrderSelection SOI in lines)
            {
                ConversionsHelper.PrepareLineForSave(SOI, this);
                SOI.Id = SaveOrderLineItem(SOI, db, excludedProperties);
                //save the date too.
                foreach (SalesOrderLineItemDate d in SOI.Dates)
                {
                    SaveSalesOrderLineItemDate(d, SOI, db, excludedProperties);
                }
                ConversionsHelper.PrepareLineForDisplay(SOI, this);
            }
            //since this might an attached line to another line, we have to update the document itself after everything
            DetermineClearedStatus(ClearStususConditionEnum.None);
            return STOI;
        }
        private SalesOrderLineItemDate SaveSalesOrderLineItemDate(SalesOrderLineItemDate SOD, OrderLineItem OI, DBConn db, string[] excludedProperties)
        {
            // Keys are stamped from the owning row, so the date follows the row's current LineNo.
            SOD.ItemRef = new EntityRef { Id = OI.ItemRef.Id };
            SOD.DocNo = DocNo;
            SOD.TranType = TranType;
            SOD.LineNo = OI.LineNo;
            DataServiceAttributes<SalesOrderLineItemDate> service = new DataServiceAttributes<SalesOrderLineItemDate>(this.AppSession, "tblSalesOrderShipDate", "SOIDCntr", RecordTypeEnum.SalesOrderLineItemShipDate, true);
            service.DB = db;
            service.ExcludeProperties = excludedProperties;
            try
            {
                // For an existing date whose stored value differs from the new one, dependency
                // rows keyed by the old date move to the new date before the row is saved.
                if (SOD.Id != 0)
                {
                    DateTime olddate;
                    string sql = string.Format("select top 1 SOIDShipDate from {0} where {1}={2}", service.TableName, service.IdCol, SOD.Id);
                    object fd = db.ExecScalar(sql);
                    if (fd != null)
                    {
                        olddate = Convert.ToDateTime(fd);
                        if (olddate != SOD.PromiseDate)
                        {
                            sql = string.Format(@"update tblDependency set TargetDate = {0} where 
                                TargetID = {1} 
                                AND TargetTranType={2} 
                                AND [DepItemID]={3} 
                                AND [TargetDate] = {4} AND [TargetLineNo]={5}",
                                DBFunc.FixDate(SOD.PromiseDate), DocNo, (int)this.TranType,
                                OI.ItemRef.Id, DBFunc.FixDate(olddate), OI.LineNo);
                            db.ExecNonQuery(sql);
                        }
                    }
                }
                SOD = service.Save(SOD);
                //LETS ADD DEPENDENCY if we are a sales order.
                if (this.TranType == RecordTypeEnum.SalesOrder)
                {
                    // Only sales orders register a dependency for the date's quantity; quotes skip
                    // this.
                    DependencyService depserv = new DependencyService(AppSession);
                    depserv.DB = db;
                    Dependency d = new Dependency
                    {
                        ItemRef = SOD.ItemRef,
                        TargetInfo = new DependencyInfo
                        {
                            LineNoOrStepId = SOD.LineNo,
                            DocNo = SOD.DocNo,
                            PromiseDate = SOD.PromiseDate, 
                            TranType=SOD.TranType
                        },
                        Quantity = SOD.Quantity
                    };
                    depserv.HandleTargetQuantityChanged(d); //handle add or update 
                }



                // Ship-tos are saved after their date, each stamped with this date's keys.
                foreach (SalesOrderLineItemShipTo SOST in SOD.ShipTos)
                {
                    SaveOrderLineShipTo(SOST, SOD, OI, db, excludedProperties);
                }
                return SOD;
            }
            catch
            {
                throw;
            }
        }
        private SalesOrderLineItemShipTo SaveOrderLineShipTo(SalesOrderLineItemShipTo SOST, SalesOrderLineItemDate SOD, OrderLineItem OI, DBConn db, string[] excludedProperties)
        {
            try
            {
                // Customer, LineNo, promise date, document and item are copied from the header,
                // row and date so the ship-to row matches its parents.
                SOST.SOILCustomerID = CustomerRef.Id;
                SOST.LineNo = OI.LineNo;
                SOST.PromiseDate = SOD.PromiseDate;
                SOST.DocNo = DocNo;
                SOST.TranType = TranType;
                SOST.ItemRef = new EntityRef { Id = OI.ItemRef.Id };
                DataServiceAttributes<SalesOrderLineItemShipTo> service = new DataServiceAttributes<SalesOrderLineItemShipTo>(this.AppSession, "tblSalesOrderItemLoc", "SOILCntr", RecordTypeEnum.SalesOrderLineItemShipTo, true);
                service.DB = db;
                service.ExcludeProperties = excludedProperties;
                
                return service.Save(SOST);
            }
            catch
            {
                throw;
            }
        }
        private KitSalesOrderLineItem SaveKitSalesOrderLineItem(KitSalesOrderLineItem KSOI, DBConn db, string[] excludedProperties, 
            bool reverseOrder = false)
        {
            // The stored rows of a kit are its selections; the kit's dates and ship-tos are
            // expanded per selection into date and ship-to rows.
            List<KitSalesOrderSelection> lines = KSOI.Selections;
            if (reverseOrder)
            {
                lines.Reverse();
            }

            foreach (KitSalesOrderSelection SOI in lines)
            {
                SOI.DocNo = DocNo;
                SOI.TranType = TranType;
                SOI.KitGroupId = KSOI.KitGroupId;
                SOI.KitItemId = KSOI.ItemRef.Id;
                // Amounts switch to stored units for the save and switch back at the end of each
                // selection.
                SOI.StdCost = ConversionsHelper.GetSaveAmount(SOI.UomConversionRate, SOI.StdCost, this.ExchangeRate);
                SOI.StdPrice = ConversionsHelper.GetSaveAmount(SOI.UomConversionRate, SOI.StdPrice, this.ExchangeRate);
                SOI.AvgCost = ConversionsHelper.GetSaveAmount(SOI.UomConversionRate, SOI.AvgCost, this.ExchangeRate);
                SOI.Price = ConversionsHelper.GetSaveAmount(SOI.UomConversionRate, SOI.Price, this.ExchangeRate);
                SOI.Id = SaveOrderLineItem(SOI, db, excludedProperties);
                //add the line items to the dates
                foreach (KitSalesOrderLineShipDate KSD in KSOI.Dates)
                {
                    // Existing date row ids come from the order links loaded earlier; 0 means a
                    // new row.
                    int id = KSD.GetOrderLinkIndex(DocNo, TranType, SOI.ItemRef.Id, SOI.LineNo, KSD.PromiseDate);
                    SalesOrderLineItemDate SD = new SalesOrderLineItemDate
                    {
                        Id = id,
                        PromiseDate = KSD.PromiseDate
                    };
                    //now do the ship tos
                    foreach (KitSalesOrderLineShipTo KSH in KSD.ShipTos)
                    {
                        int d = 0;
                        //numbers here are based on kit qty, but the saved items are ratio based.
                        decimal qty = (KSH.Quantity / KSOI.Quantity) * SOI.Quantity;
                        //for filled, its based on the old kit information and taken straight from database
                        //as the view may track offline unsaved changes
                        decimal filled = 0;
                        // Example of the ratio above: kit quantity 2, a kit ship-to of 1 and a
                        // selection quantity of 6 give 3 for this row.
                        OrderLinkShipTo cur = KSH.GetOrderLink(DocNo, TranType, SOI.ItemRef.Id, SOI.LineNo, KSD.PromiseDate, KSH.ShipToRef.Id);
                        if (cur != null)
                        {
                            d = cur.Id;
                            filled = cur.QuantityFilled;
                        }
                        SalesOrderLineItemShipTo ST = new SalesOrderLineItemShipTo
                        {
                            Id = d, 
                            QuantityFilled = ConversionsHelper.GetSaveQty(SOI.UomConversionRate, filled), 
                            Quantity = ConversionsHelper.GetSaveQty(SOI.UomConversionRate, qty),
                            ShipToRef = new EntityRef() { Id = KSH.ShipToRef.Id },
                            SOILKitQuantity = Convert.ToInt32(KSOI.Quantity) //kit qty truly saved as the master qty.
                        };
                        SD.ShipTos.Add(ST);
                    }
                    // The transient date row is saved with its ship-tos; the kit's own date
                    // objects are not written.
                    SaveSalesOrderLineItemDate(SD, SOI, db, excludedProperties);
                    foreach(SalesOrderLineItemShipTo s in SD.ShipTos)
                    {
                        s.Quantity = ConversionsHelper.GetDisplayQty(SOI.UomConversionRate, s.Quantity);
                        s.QuantityFilled = ConversionsHelper.GetDisplayQty(SOI.UomConversionRate, s.QuantityFilled);
                    }
                    
                }
                SOI.StdCost = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, SOI.StdCost, this.ExchangeRate);
                SOI.StdPrice = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, SOI.StdPrice, this.ExchangeRate);
                SOI.AvgCost = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, SOI.AvgCost, this.ExchangeRate);
                SOI.Price = ConversionsHelper.GetDisplayAmount(SOI.UomConversionRate, SOI.Price, this.ExchangeRate);
            }
            return KSOI;
        }
        /// <summary>
        /// internal use for saving a configured bill of materaial
        /// </summary>
        /// <param name="BSOI"></param>
        /// <param name="db"></param>
        /// <param name="excludedProperties"></param>
        /// <returns></returns>
        public ConfigBOMSalesOrderLineItem SaveConfigBOMSalesOrderLineItem(ConfigBOMSalesOrderLineItem BSOI, DBConn db, string[] excludedProperties, 
            bool reverseOrder = false)
        {
            // Linked BOM records stored under the parent's current LineNo are deleted here and
            // reinserted after the parent and unlinked rows are saved.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("delete from tblSalesOrderItemBOMConfig where  SOISOID= {0} and SOISOTranTypeID= {1} ", DocNo, (short)TranType));
            sb.AppendLine(string.Format(" AND SOIItemID= {0} and SOIDisplayOrder= {1} ; ", BSOI.ItemRef.Id, BSOI.LineNo));
            db.ExecNonQuery(sb.ToString());
            BSOI.KitItemId = BSOI.ItemRef.Id;
            // The parent is saved like a regular row, including its dates and ship-tos.
            SaveRegularSalesOrderLineItem(BSOI, db, excludedProperties);
            List<ConfigBOMKitSelection> lines = BSOI.UnlinkedSelections;
            if (reverseOrder)
            {
                lines.Reverse();
            }
            foreach (ConfigBOMKitSelection SO in lines)
            {
                SaveRegularSalesOrderLineItem(SO, db, excludedProperties);
            }
            foreach (ConfigBOM bomma in BSOI.LinkedSelections)
            {
                SaveConfigBOM(bomma, BSOI, db);
            }

            return BSOI;
        }
        /// <summary>
        /// returns is editibality of promise date and ship to date
        /// </summary>
        /// <returns>bool[]</returns>
        public bool[] GetEditabilityOfPromiseDateAndShipTo()
        {
            // Both flags default to true; the procedure returns two result sets, each read as a
            // count where 0 means editable, the first for the promise date and the second for the
            // ship-to. A result set without a row keeps the default.
            bool[] IsEditable = new bool[2];
            IsEditable[0] = true;
            IsEditable[1] = true;
            DBConn db = this.AppSession.GetDBContext();
            using (db.Connection)
            {
                using (SqlDataReader dr = db.ExecReader(string.Format(" EXEC sp_GetEditabilityOfPromiseDateAndShipTo_ELVODEX {0}, {1} ", this.DocNo, (int)this.TranType)))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        if (dr.Read())
                        {
                            IsEditable[i] = (Convert.ToInt32(dr[0]) == 0) ? true : false;
                        }
                        dr.NextResult();
                    }
                }
            }
            return IsEditable;
        }

        private void SaveConfigBOM(ConfigBOM config, ConfigBOMSalesOrderLineItem OI, DBConn db)
        {
            try
            {
                // Quantity and amounts go in as stored values using the parent's UOM rate and the
                // header exchange rate; StdPrice and StdCost must have values.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("INSERT INTO tblSalesOrderItemBOMConfig ");
                sb.AppendLine("(SOISOID, SOISOTranTypeID, SOIItemID, SOIDisplayOrder, BOMCompID, KitCompID, Qty, Price, ItemID, SOIStdPrice, SOIStdCost)");
                sb.AppendLine(String.Format("VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})",
                    DocNo, (short)TranType, OI.ItemRef.Id, OI.LineNo, config.BOMComponentId,
                    config.KitComponentRef.Id, DBFunc.FixNonString(ConversionsHelper.GetSaveQty(OI.UomConversionRate, config.Quantity)),
                    DBFunc.FixNonString(ConversionsHelper.GetSaveAmount(OI.UomConversionRate, config.Price, ExchangeRate)),
                    config.ItemRef.Id,
                    DBFunc.FixNonString(ConversionsHelper.GetSaveAmount(OI.UomConversionRate, config.StdPrice.Value, ExchangeRate)),
                    DBFunc.FixNonString(ConversionsHelper.GetSaveAmount(OI.UomConversionRate, config.StdCost.Value, ExchangeRate))));
                db.ExecNonQuery(sb.ToString());
            }
            catch
            {
                throw;
            }
        }
        private void PopulateStructure(RegularSalesOrderLineItem SOI, decimal quantity)
        {
            // One date at the header promise date holding one ship-to at the header ship-to for
            // the given quantity.
            SalesOrderLineItemDate date = new SalesOrderLineItemDate { PromiseDate = PromiseDate };
            SOI.Dates.Add(date);
            SalesOrderLineItemShipTo st = new SalesOrderLineItemShipTo { ShipToRef = this.ShipToRef, Quantity = quantity };
            date.ShipTos.Add(st);
        }
        private void PopulateSalesOrderLine(SalesOrderLineItem SOI, int itemId, RegularItemForSale reg = null, bool getLineNo = true)
        {
            try
            {
                // When no loaded item is passed, the item is loaded priced for this customer and
                // exchange rate.
                if (reg == null)
                {
                    reg = new RegularItemForSale(AppSession, CustomerRef.Id,
                        ExchangeRate,0,0,false);
                    reg.Load(itemId);
                }
                SOI.ItemRef = new EntityRef
                {
                    Id = itemId,
                    Name = reg.FullName
                };
                SOI.Description = reg.Description;
                SOI.UomRef = reg.SaleUomRef;
                // .Value throws when the item has no sale UOM conversion rate.
                SOI.UomConversionRate = reg.SaleUomConversionRate.Value;
                SOI.StdCost = reg.StdCost;
                SOI.StdPrice = reg.StdPrice;
                SOI.AvgCost = reg.AvgCost;
                SOI.CustomerPartNo = reg.CustomerPartNo;
                SOI.Weight = reg.Weight;
                SOI.ImageFile = reg.ImageFile;
                SOI.ItemType = reg.Type;
                SOI.ManufacturerPartNo = reg.ManufacturerPartNo;
                SalesTaxCode st = new SalesTaxCode();
                SalesTaxCalcService stc = new SalesTaxCalcService(AppSession);
                // An item without a tax code is resolved from an empty code; the customer ship-to
                // address tax code and the VAT preferences decide the result, and Id 0 leaves an
                // empty reference.
                if (!reg.SalesTaxCodeRef.IsNullOrZero())
                {
                    st = stc.Load(reg.SalesTaxCodeRef.Id);
                }
                if (_prefs == null)
                    GetPrefs();
                AddressService adds = new AddressService(AppSession);
                CustomerAddress cust = (CustomerAddress)adds.Load(ShipToRef.Id, CustomerRef.Id, RecordTypeEnum.Customer);
                SalesTaxCode code = stc.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, GetSalesTaxCode(cust.SalesTaxCodeRef), st);
                if (code.Id == 0)
                {
                    SOI.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
                }
                else
                {
                    SOI.SalesTaxCodeRef = new LineItemSaleTaxCodeRef
                    {
                        Id = code.Id,
                        Name = code.Name
                    };
                    SOI.SalesTaxCodeRef.IsTaxable = code.IsTaxable;
                    SOI.SalesTaxCodeRef.FedTaxRate = code.Tax1Rate;
                    SOI.SalesTaxCodeRef.StateTaxRate = code.Tax2Rate;
                }
                CustomFieldDataService cfss = new CustomFieldDataService(AppSession);
                // Custom fields start from the table's defaults and then take the item's values.
                SOI.CustomFields = cfss.SetupCustomFields(SOI.CustomFieldTable, null, true);
                cfss.ObjectCopyCustomFields(reg.CustomFields, 
                    SOI.CustomFields, reg.CustomFieldTable, SOI.CustomFieldTable, true);
                // Callers that number a whole group afterward pass false.
                if (getLineNo)
                {
                    SOI.LineNo = GetNextLineNo();
                }
                //set up the available for MOBI
                if (ConversionsHelper.IsTrackQuantityType(SOI.ItemType))
                {
                    // Availability is summed over inventory records at the header location, or
                    // location 0 when none is set.
                    InventoryService insv = new InventoryService(AppSession);
                    int val = 0;
                    if (!this.LocationRef.IsNullOrZero())
                    {
                        val = LocationRef.Id;
                    }
                    List<Inventory> vals = insv.List(new int[] { itemId }, val);
                    SOI.Available = vals.Sum(i => i.Available);
                }
            }
            catch
            {
                throw;
            }
        }
        private ConfigBOM PopulateConfigComponent(int itemId)
        {
            ConfigBOM c = new ConfigBOM();
            DBConn db = AppSession.GetDBContext();
            SqlDataReader dr = null;
            try
            {
                // If the item has no inventory row, the ConfigBOM comes back with no ItemRef and
                // no costs.
                string q = "select PurchaseCost, Price from ItemInventory WHERE NCItemInventoryID = " + itemId;
                dr = db.ExecReader(q);
                while (dr.Read())
                {
                    c.ItemRef = new EntityRef{ Id = itemId };
                    c.StdCost = DBFunc.DBDecimalValue(dr, "PurchaseCost");
                    c.StdPrice = DBFunc.DBDecimalValue(dr, "Price");
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                DBFunc.HandleCloseConnection(db);
            }
            return c;
        }
        private int GetNextGroupId()
        {
            // Takes the group id of the last kit and of the last configured line in list order,
            // then adds one to the larger: last kit 3 and last configured 2 give 4. It relies on
            // group ids growing along LineItems.
            var kitsOnly = from s in LineItems.OfType<KitSalesOrderLineItem>()
                           select s;
            int kitMax = 0;
            if (kitsOnly.Count() > 0)
            {
                kitMax = kitsOnly.Last().KitGroupId;
            }
            var configOnly = from s in LineItems.OfType<ConfigBOMSalesOrderLineItem>()
                           select s;
            int configMax = 0;
            if (configOnly.Count() > 0)
            {
                configMax = configOnly.Last().KitGroupId;
            }
            return Math.Max(kitMax, configMax) + 1;
        }
        private short GetNextLineNo()
        {
            return Convert.ToInt16(GetLastLineNo() + 1);

        }
        private short GetLastLineNo()
        {
            // Counts rows rather than reading the highest LineNo: three regular lines give 3, so
            // the next line is 4, and a kit adds one per selection. This matches the numbers only
            // while numbering stays consecutive from 1.
            int regs = LineItems.OfType<RegularSalesOrderLineItem>().Count();
            int kits = LineItems.OfType<KitSalesOrderLineItem>().SelectMany(k => k.Selections, (k, s) => s.LineNo).Count();
            int bois = LineItems.OfType<ConfigBOMSalesOrderLineItem>().SelectMany(k => k.UnlinkedSelections, (k, s) => s.LineNo).Count();
            int stys = LineItems.OfType<StyleSalesOrderLineItem>().SelectMany(k => k.Selections, (k, s) => s.LineNo).Count();
            return Convert.ToInt16(regs + kits + bois + stys);
        }
        private int ExecIntSQL(string sql, DBConn db)
        {
            // A null scalar converts to 0; a DBNull makes Convert.ToInt32 throw.
            return Convert.ToInt32(db.ExecScalar(sql));
        }

        /// <summary>
        /// with deep info
        /// </summary>
        public List<SalesOrderLineItem> GetSalesOrderLineItems()
        {
            // Flattens groups to stored order rows: kit and style selections without their
            // parents, configured parents followed by their unlinked rows, and regular lines.
            List<SalesOrderLineItem> result = new List<SalesOrderLineItem>();
            foreach (LineItem item in LineItems)
            {
                if (item is KitSalesOrderLineItem)
                {
                    IEnumerable<KitSalesOrderSelection> kiids = from k in ((KitSalesOrderLineItem)item).Selections
                                                               select k;
                    result.AddRange((from s in kiids
                                     select s).Cast<SalesOrderLineItem>().ToList());
                }
                else if (item is ConfigBOMSalesOrderLineItem)
                {
                    ConfigBOMSalesOrderLineItem cb = (ConfigBOMSalesOrderLineItem)item;
                    IEnumerable<ConfigBOMKitSelection> cbs = from k in cb.UnlinkedSelections
                                                             select k;
                    result.Add(cb);
                    result.AddRange((from s in cbs
                                   select s).Cast<SalesOrderLineItem>().ToList());
                }
                else if (item is StyleSalesOrderLineItem)
                {
                    foreach (StyleSalesOrderSelection seli in ((StyleSalesOrderLineItem)item).Selections)
                    {
                        result.Add(seli);
                    }
                }
                else
                {
                    result.Add((SalesOrderLineItem)item);
                }
            }
            return result;
        }
        internal void SalesOrderSaveAll(RecordTypeEnum fromType, int fromDocNo, string[] excludedProperties = null)
        {
            // The header is saved first so DocNo is known when each line save stamps it onto its
            // rows.
            DBConn db = AppSession.GetDBContext();
            SalesOrderService ss = new SalesOrderService(this.AppSession);
            ss.DB = db;
            try
            {
                // The header goes through SalesOrderService with a SalesOrder cast, so this path
                // requires the instance to be a SalesOrder.
                ss.Save((SalesOrder)this);
                foreach (LineItem item in LineItems)
                {
                    if (item is KitSalesOrderLineItem)
                    {
                        // Each group is saved through its own private overload on the shared
                        // connection, in LineItems order.
                        SaveKitSalesOrderLineItem((KitSalesOrderLineItem)item, db, excludedProperties);
                    }
                    else if (item is ConfigBOMSalesOrderLineItem)
                    {
                        SaveConfigBOMSalesOrderLineItem((ConfigBOMSalesOrderLineItem)item, db, excludedProperties);
                    }
                    else if (item is StyleSalesOrderLineItem)
                    {
                        SaveStyleSalesOrderLineItem((StyleSalesOrderLineItem)item, db, excludedProperties);
                    }
                    else
                    {
                        SaveRegularSalesOrderLineItem((RegularSalesOrderLineItem)item, db, excludedProperties);
                    }
                }
                CalculateAndSave(db);   // the order again once its lines are saved (their quantities, its total and status), as a line added from its page
                // When the order comes from a quote, the quote fromDocNo is closed with its active
                // ClosedWon status, linked to this order, and all its rows cleared; then this
                // order's source is pointed back at the quote. A ClosedWon status must exist or d
                // is null and this throws.
                if (fromType == RecordTypeEnum.Quote)
                {
                    DocStatusService dss = new DocStatusService(AppSession);
                    dss.DB = db;
                    //as closed
                    string filter = string.Format(" SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId={0} AND StatusTypeId = {1} AND IsActive = 1 order by displayorder desc", 
                        (int)RecordTypeEnum.Quote, (int)StatusTypeEnum.ClosedWon);
                    DocStatus d = dss.List(filter).FirstOrDefault();
                    filter = string.Format(" Update tblSalesOrder set SOIsClosed=1, DocStatusId={0}, SOSourceID={1}, SOSourceTranTypeID=7 where SOID={2} and SOTranTypeID={3} ", d.Id, DocNo, fromDocNo, (int)fromType);
                    //mark filled/close items and the quote itself
                    db.ExecNonQuery(filter);
                    filter = string.Format(" Update tblSalesOrderItem set SOIIsCleared=1 where SOISOID={0} and SOISOTranTypeID={1} ", fromDocNo, (int)fromType);
                    db.ExecNonQuery(filter);
                    filter = string.Format(" Update tblSalesOrder set SOSourceID={0}, SOSourceTranTypeID=13 where SOID={1} and SOTranTypeID=7 ", fromDocNo, DocNo);
                    db.ExecNonQuery(filter);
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
        #endregion
        #endregion
    }
}
