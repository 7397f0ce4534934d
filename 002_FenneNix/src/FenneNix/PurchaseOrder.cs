/*
 * Keeps a purchase order's header and line items in step with the database: plain lines, and style
 * lines that group selections, each line carrying one or more dated quantities. LoadItems builds
 * LineItems from a single stored-procedure result set. The Save, Update and Delete methods write
 * lines, their dates and their ship-to rows, move dependency rows to follow date and line-number
 * changes, and renumber later lines. Status changes go through the StatusRef setter, which may
 * swap in a closed status and mark lines cleared or reopened through DetermineClearedStatus. That
 * step sets _clearedHasChanged, which UpdateItemsIsClearedIfNecessary later writes out, and alerts
 * run on background tasks that use a copied SessionInfo.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace FenneNix
{
    /// <summary>
    /// Purchase-order entity whose LineItems mix PurchaseOrderLineItem rows and
    /// StylePurchaseOrderLineItem groups. Line numbers are expected to run from 1 with no gaps
    /// across plain lines and style selections, because the next number is taken from the count of
    /// lines.
    /// </summary>
    [NCDisplayHint(ValueProperty = "DocNo", TextProperty = "DocNo")]

    public class PurchaseOrder:PurchaseOrderBase
    {
        /// <summary>
        /// Set to true only when DetermineClearedStatus applies a Voided or Reopened condition and
        /// rewrites line IsCleared flags in memory. UpdateItemsIsClearedIfNecessary writes those
        /// flags and sets it back to false; ReloadItems exposes it.
        /// </summary>
        bool _clearedHasChanged = false;
        /// <summary>
        /// Set by the StatusRef setter when the current status type is Closed and a status of a
        /// different type is assigned.
        /// </summary>
        internal bool _ForceReopen = false;
        /// <summary>
        /// Filled by SetHasChanged; while it holds a value, UpdatePromiseDateIfNecessary pushes the
        /// header PromiseDate to every ship-date and dependency row of the order, then sets it back
        /// to null.
        /// </summary>
        internal DateTime? _promiseDateHasChanged;
        /// <summary>
        /// Backing field for StatusRef. The loaded setter writes Id and Name into this existing
        /// object, so it must already be non-null by the time a loaded order changes status.
        /// </summary>
        internal EntityRef _statusRef;
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override bool ReloadItems
        {
            // True after a void or reopen has changed line cleared flags that have not yet been
            // written, so callers know the items differ from what was loaded.
            get
            {
                return _clearedHasChanged;
            }

        }

        #region Constructor
        /// <summary>
        /// Both constructors run the same two initialisers, so empty collections, references and
        /// the PurchaseOrder TranType are set whether or not a session is passed.
        /// </summary>
        public PurchaseOrder(SessionInfo session):base(session)
        {
            InitializeOrder();
            InitializeInstance();
        }

        public PurchaseOrder()
        {
            InitializeOrder();
            InitializeInstance();
        }
        /// <summary>
        /// TranType set here is the record type passed to every stored procedure and update this
        /// class issues, so it must be set before any load or save.
        /// </summary>
        private void InitializeInstance()
        {
            TranType = RecordTypeEnum.PurchaseOrder;
            DropShipAddress = new CustomerAddress();

        }
        #endregion

        #region Properties
        
        /// <summary>
        /// A non-null value is what makes IsDropShip return true; it joins POCustomerID to the
        /// customer table.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Customer", ForeignKey = "POCustomerID", PrimaryKey = "NCCustomerID",
                     PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        public EntityRef DropShipCustomerRef { get; set; }

        /// <summary>
        /// Paired join: the ship-to row is found by POCustomerShipToID together with POCustomerID
        /// as the address source, so the address only resolves alongside a drop-ship customer.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "POCustomerShipToID", PrimaryKey = "AddSeqNo",
                     PrimaryName = "AddTitle", Type = JoinTypeEnum.Left, SourceForeignKey = "POCustomerID",
                     SourcePrimaryKey = "AddSourceID", RecordType = RecordTypeEnum.CustomerAddress )]
        public EntityRef DropShipAddressRef { get; set; }

        /// <summary>
        /// Stored in the header's POShipAdd-prefixed columns. The IsDropShip setter rebuilds it or
        /// resets it to an empty address.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCAddressColumns( PrefixPhysical = "POShipAdd", PrefixContact = "POShipAdd")]
        public CustomerAddress DropShipAddress { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "POCustomerPO")]
        public string DropShipCustomerPO { get; set; }

        /// <summary>
        /// Computed in SQL from whether POCustomerID is null, and in memory from
        /// DropShipCustomerRef; it is never saved. Setting it has an effect only after the order is
        /// loaded, so values applied while loading are ignored.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCCalculatedField(Formula = " case when tblPO.POCustomerID is null then 0 else 1 end ")]
        public bool IsDropShip
        {
            get
            {
                return DropShipCustomerRef != null;
            }
            set
            {
                if (IsLoaded)
                {
                    if (value)
                    {
                        // Two hidden filters select dependency rows whose source is this order:
                        // SourceID equals DocNo and SourceTranType equals the numeric TranType.
                        List<FilterField> ff = new List<FilterField>();
                        ff.Add(new FilterField()
                        {
                            IsHidden = true,

                            FieldName = "SourceID",
                            FieldType = DataTypeEnum.ncInt,
                            FilterValueArray = this.DocNo.ToString()
                        });

                        ff.Add(new FilterField()
                        {
                            IsHidden = true,

                            FieldName = "SourceTranType",
                            FieldType = DataTypeEnum.ncInt,
                            FilterValueArray = string.Format("{0}", (int)this.TranType)
                        });



                        // When this order feeds a sales order, that sales order's ship address
                        // takes priority; the first such dependency is used if there are several.
                        DependencyService dservice = new DependencyService(base.AppSession);
                        Dependency salesorder = dservice.List(ff).Where(d => d.TargetInfo.TranType == RecordTypeEnum.SalesOrder).FirstOrDefault();

                        CustomerAddress customeraddress = null;

                        if (salesorder != null)
                        {
                            SalesOrderService soservice = new SalesOrderService(base.AppSession);
                            customeraddress = soservice.Load(salesorder.TargetInfo.DocNo).ShipAddress;
                        }
                        else
                        {

                            // With no linked sales order, the address is loaded by
                            // DropShipCustomerRef.Id and DropShipAddressRef.Id, so both references
                            // must be set before IsDropShip is set to true.
                            CustomerAddressService cservice = new CustomerAddressService(AppSession);
                            customeraddress = cservice.Load(DropShipCustomerRef.Id, DropShipAddressRef.Id);

                        }
                        if (customeraddress != null)
                        {


                            // The common properties are copied onto a new CustomerAddress rather
                            // than assigning the loaded object itself. If no address was found,
                            // DropShipAddress keeps its previous value.
                            DropShipAddress = new CustomerAddress();
                            ReflectionHelper.CopyCommonProperties<CustomerAddress, CustomerAddress>(customeraddress, DropShipAddress);
                        }
                    }
                    else
                    {
                        // Turning drop-ship off clears all four drop-ship fields; with
                        // DropShipCustomerRef null the getter then returns false.
                        this.DropShipAddress = new CustomerAddress();
                        this.DropShipAddressRef = null;
                        this.DropShipCustomerPO = string.Empty;
                        this.DropShipCustomerRef = null;
                    
                    }
                  
                }
            }

            
        }


        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool IsReadOnly
        {
            get
            {
                // Relies on the enum order: Received and every status type declared after it lock
                // the order. DeletePromiseDate and DeleteLine throw when this is true, and the
                // setter ignores assignments.
                return StatusType >= StatusTypeEnum.Received;
            }
            set
            {
                //no need to code
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override bool CanProcess
        {
            get
            {
                // An order can be processed only while Approved or Sent and only with at least one
                // line. For example, an Approved order with no lines returns false.
                return (StatusType == StatusTypeEnum.Approved || StatusType == StatusTypeEnum.Sent) && LineItems.Count > 0;
            }
        }

        /// <summary>
        /// Maps to POAmount. Calculate rebuilds it from line extensions, and
        /// UpdateExhcnageRateIfNecessary rescales the stored value when the exchange rate changes.
        /// </summary>
        [NCColumn(Name = "POAmount")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public override decimal TotalAmount
        { get; set; }



        /// <summary>
        /// Read-only header copy of the filled state; the setter does not read this property and
        /// instead asks sp_GetFilledStatus_AOW directly before voiding.
        /// </summary>
        [NCColumn(Name = "POShippedStatus")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public FilledStatusEnum FilledStatus { get; set; }

        /// <summary>
        /// Assigning a status on a loaded order runs the transition rules below, which may store a
        /// different status from the one assigned, or throw.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
          ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID",
         PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public override EntityRef StatusRef
        {
            get
            {
                return _statusRef;

            }
            set
            {
                bool newStatusCalculation = true;
                bool wasVoided = false;
                // Captured before anything changes: leaving a Voided status counts as a reopen, so
                // line cleared flags are recomputed further down.
                bool wasReopened = StatusType == StatusTypeEnum.Voided;

                // While loading, the reference is stored as given, with no validation, status
                // lookup or alert.
                if (!IsLoaded)
                {
                    _statusRef = value;
                    return;
                }
                DocStatusService sservice = new DocStatusService(AppSession);
                DocStatus s = sservice.Load(value.Id);

                // Any status type beyond Default needs at least one line. The message is formatted
                // with the requested status name.
                if (s.StatusType > StatusTypeEnum.Default && LineItems.Count == 0)
                {
                    throw new Exception(string.Format(ValidationErrors.ChangeStatus_NoLines, s.Name));
                }

                // When the new status has the same type as the current one, the transition rules
                // are skipped, but the new Id and Name are still stored below.
                if (StatusType != s.StatusType)
                {
                    if (StatusType == StatusTypeEnum.Closed)
                    {
                        _ForceReopen = true;
                    }

                    // Approved and Sent both mark the order approved and open; other non-void,
                    // non-closed types clear both flags.
                    if (s.StatusType == StatusTypeEnum.Approved || s.StatusType == StatusTypeEnum.Sent)
                    {
                        IsApproved = true;
                        IsClosed = false;
                    }
                    else if (s.StatusType == StatusTypeEnum.Voided)
                    {
                        DBConn Db = AppSession.GetDBContext();
                        FilledStatusEnum fills = FilledStatusEnum.None;
                        using (Db.Connection)
                        {
                            // The stored procedure returns a FilledStatusEnum value for this DocNo
                            // and TranType; a fully filled order is closed instead of voided.
                            fills =
                            (FilledStatusEnum)Convert.ToInt32(Db.ExecScalar(string.Format("EXEC sp_GetFilledStatus_AOW {0},{1}",
                            DocNo, (int)TranType)));
                        }
                        // The order closes instead: the active Closed-type status with the highest
                        // display order is stored, and newStatusCalculation is set to false. As a
                        // result the requested void status is not stored and no change-status
                        // alert is raised. If no such status exists, the status is left as it was,
                        // but IsClosed is still set.
                        if (fills == FilledStatusEnum.All)
                        {
                            //Determine the next allowable status
                            //Get the default One For Now

                            string query = string.Format(" SELECT TOP 1 " +
                               " * FROM " +
                                " tblRMAStatus WHERE TranTypeId=6 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder desc", (int)StatusTypeEnum.Closed);

                            DocStatus revised = sservice.List(query).FirstOrDefault();
                            if (revised != null)
                            {
                                this._statusRef = new EntityRef();
                                this._statusRef.Id = revised.Id;
                                this._statusRef.Name = revised.Name;
                                this.StatusType = revised.StatusType;
                            }
                            newStatusCalculation = false;
                            IsClosed = true;
                        }
                        else
                        {
                            // StatusType is changed here ahead of the common assignment so that
                            // wasVoided drives DetermineClearedStatus to mark every line cleared.
                            StatusType = StatusTypeEnum.Voided;
                            wasVoided = true;
                        }
                    }
                    else if (s.StatusType == StatusTypeEnum.Closed)
                    {
                        // Closing by choice sets only IsClosed; line cleared flags are left as
                        // they are.
                        IsClosed = true;
                    }
                    else
                    {
                        IsClosed = false;
                        IsApproved = false;
                    }

                    // Voiding forces every line to cleared; leaving Voided un-clears lines that
                    // are neither fully filled nor manually cleared. For example, moving from
                    // Voided to Approved with a line ordered 10 and filled 4 sets that line's
                    // IsCleared to false. Both paths set _clearedHasChanged.
                    if (wasVoided)
                    {
                        DetermineClearedStatus(ClearStususConditionEnum.Voided);                       
                    }
                    else if (wasReopened)
                    {
                        DetermineClearedStatus(ClearStususConditionEnum.Reopened);
                    }
                }

                if (newStatusCalculation)
                {
                    // Id and Name are written into the existing _statusRef rather than a new
                    // object.
                    _statusRef.Id = s.Id;
                    _statusRef.Name = s.Name;
                    StatusType = s.StatusType;
                    // The alert runs on a thread-pool task with a copy of the session, and it
                    // reads this order object after the setter has returned.
                    SessionInfo cloneSession = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        AlertService service = new AlertService(cloneSession);
                        service.ProcessAlert<PurchaseOrder>(this, RecordTypeEnum.PurchaseOrder, RunAlertAfterEnum.ChangeStatus);
                    });
                }
            }
        }




        #endregion

        #region Methods
        /// <summary>
        /// Called after the order is saved. For a new order it records DocNo as the last number
        /// used for its TranType; for an existing one it only clears IsNew. Either way it queues a
        /// Create or Modify alert on a background task with a copied session.
        /// </summary>
        internal void RunAfterSaveProcs(bool isNew)
        {
            if (isNew)
            {
                DocNoHelper helper = new DocNoHelper(AppSession);
                helper.SetNextDocNo(TranType, DocNo);
            }
            else
            {
                IsNew = false;
            }

            //run the proceses asynchronously
            SessionInfo cloneSession = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                AlertService service = new AlertService(cloneSession);
                RunAlertAfterEnum runAlert = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;

                service.ProcessAlert<PurchaseOrder>(this, TranType, runAlert);
            });
        }
        /// <summary>
        /// Gives a new order empty line, vendor, billing and record-info objects and starts
        /// Revision at 1.
        /// </summary>
        void InitializeOrder()
        {
            LineItems = new List<LineItem>();
            VendorRef = new EntityRef();
            BillAddressRef = new EntityRef();
            RecordInfo = new RecordInfoDetail();
            this.Revision = 1;
        }
        //Determine the status from Items
        internal void DetermineClearedStatus(ClearStususConditionEnum condition)
        {
            if (LineItems.Count == 0)
            {
                if (StatusType > StatusTypeEnum.Default)
                {
                    //There are no  Items back to the first status

                    DocStatusService dservice = new DocStatusService(AppSession);
                    DocStatus stat = dservice.LoadDefault(TranType);
                    this._statusRef.Id = stat.Id;
                    this._statusRef.Name = stat.Name;
                    this.StatusType = stat.StatusType;
                }
            }
            else
            {
                if (condition == ClearStususConditionEnum.None)
                {
                    // isCleared stays false once any plain line or selection is uncleared. The
                    // break inside a style line leaves only its selection loop, but the result is
                    // the same.
                    bool isCleared = true;
                    DocStatusService dservice = null;
                    DocStatus stat = null;
                    foreach (LineItem item in LineItems)
                    {
                        if (item is StylePurchaseOrderLineItem)
                        {
                            foreach (StylePurchaseOrderSelection s in ((StylePurchaseOrderLineItem)item).Selections)
                            {
                                if (!s.IsCleared)
                                {
                                    isCleared = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (!((PurchaseOrderLineItem)item).IsCleared)
                            {
                                isCleared = false;
                                break;
                            }
                        }
                    }

                    // Only the status is moved here; IsClosed and the line flags are left
                    // unchanged, and an order that is not fully cleared keeps its current status.
                    if (isCleared && StatusType != StatusTypeEnum.Voided)
                    {
                        //Determine the next allowable status
                        //Get the default One For Now
                        dservice = new DocStatusService(AppSession);
                        string query = string.Format(" SELECT TOP 1 " +
                     " * FROM " +
                      " tblRMAStatus WHERE TranTypeId=6 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder desc", (int)StatusTypeEnum.Closed);
                         stat = dservice.List(query).FirstOrDefault();
                        if (stat != null)
                        {
                            this._statusRef = new EntityRef();
                            this._statusRef.Id = stat.Id;
                            this._statusRef.Name = stat.Name;
                            this.StatusType = stat.StatusType;
                        }
                    }
                }
                else
                {
                    // Every selection of a style line is handled on its own, because cleared flags
                    // live on the selections, not on the style header.
                    foreach (LineItem item in LineItems)
                    {
                        if (item is StylePurchaseOrderLineItem)
                        {
                            foreach (StylePurchaseOrderSelection s in ((StylePurchaseOrderLineItem)item).Selections)
                            {
                                SetLineCleared(s, condition);
                            }
                        }
                        else
                        {
                            SetLineCleared((PurchaseOrderLineItem)item, condition);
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
        }

        /// <summary>
        /// Voided forces IsCleared to true. Reopened clears it only for a line filled below its
        /// quantity and not manually cleared, and leaves other lines as they were. None recomputes
        /// it: for example, quantity 10 filled 10 gives true, filled 4 gives false, and filled 4
        /// but manually cleared gives true. The final flag is returned.
        /// </summary>
        bool SetLineCleared(PurchaseOrderLineItem POI, ClearStususConditionEnum condition)
        {
            if (condition == ClearStususConditionEnum.Voided)
            {
                POI.IsCleared = true;
            }
            else if (condition == ClearStususConditionEnum.Reopened)
            {
                if (POI.QuantityFilled < POI.Quantity && !POI.IsManuallyCleared)
                {
                    POI.IsCleared = false;
                }
            }
            else if (condition == ClearStususConditionEnum.None)
            {
                if (POI.QuantityFilled >= POI.Quantity || POI.IsManuallyCleared)
                {
                    POI.IsCleared = true;
                }
                else
                {
                    POI.IsCleared = false;
                }
            }

            return POI.IsCleared;
        }

        /// <summary>
        /// Created on first use by PopulateStyleSelection and reused for later selections on the
        /// same order instance.
        /// </summary>
        StyleService _styleServ;
        /// <summary>
        /// Copies the style's unit of measure and conversion rate, the matrix item's price (only
        /// when it has one) and its matrix id onto a selection. Element 1 of GetNameAndDescription
        /// is used as the description and, for single-item styles, element 0 as the item name and
        /// SKU, which requires ItemRef to be set already. Only the first date's quantity is
        /// overwritten with the matrix item's quantity.
        /// </summary>
        void PopulateStyleSelection(StyleDoc style, StyleItemDoc styleItem, StylePurchaseOrderSelection POI)
        {

            POI.UomRef = style.UomRef;
            POI.UomConversionRate = style.UomConversionRate;


            if (styleItem.Price.HasValue)
            {
                POI.Cost = styleItem.Price.Value;
            }
            POI.StyleMatrixId = styleItem.Id;
            if (_styleServ == null)
            {
                _styleServ = new StyleService(AppSession);
            }
            string[] nameandDesc = _styleServ.GetNameAndDescription(style, styleItem);

            POI.Description = nameandDesc[1];
            if (style.Type == StyleTypeEnum.SingleItem)
            {
                POI.ItemRef.Name = nameandDesc[0];
                POI.Sku = POI.ItemRef.Name;
            }

            PurchaseOrderLineItemDate PODate = POI.Dates.FirstOrDefault();
            if (PODate != null)
            {
                PODate.Quantity = styleItem.Quantity;

            }
        }
        /// <summary>
        /// Rows are appended to LineItems as they stand; nothing is cleared first, so calling this
        /// twice duplicates lines. Each row is one dated quantity, and rows of the same line must
        /// arrive next to each other, because a line starts whenever POISeqNo differs from the
        /// previous row's.
        /// </summary>
        public virtual void LoadItems()
        {
            // seq holds the POISeqNo of the last line started and begins at 0, so the first row
            // with a non-zero number always starts a line.
            short seq = 0;
            // shipdate is the last date added to the current style selection; it resets for each
            // new selection so that its first date is always added.
            DateTime shipdate = DateTime.MinValue;
            PurchaseOrderLineItem P = null;
            StylePurchaseOrderLineItem SP = null;
            StylePurchaseOrderSelection SPO = null;
            CustomFieldDataService cfhelper = new CustomFieldDataService(AppSession);


            // Both custom-field schemas are loaded once and reused for every row.
            List<CustomFieldDefinition> poiCustFields =
                    cfhelper.LoadCustomFieldSchema(true, new string[] { "tblPOItem" }); //poi custom fields
            List<CustomFieldDefinition> shipDateCustFields =
                     cfhelper.LoadCustomFieldSchema(true, new string[] { "tblSalesOrderShipDate" }); //podate custom fields



            DBConn Db = AppSession.GetDBContext();
            string query = "EXEC sp_LoadPOItems_ELVODEX " +
                                         DocNo + "," + (short)this.TranType;
            SqlDataReader dr = null;
            try
            {
                dr = Db.ExecReader(query);

                while (dr.Read())
                {
                    short lineNo = DBFunc.DBInt16Value(dr, "POISeqNo", 0);
                    // A non-zero matrix id marks the row as a style selection; zero means a plain
                    // line.
                    int matrixId = DBFunc.DBInt16Value(dr, "POIMatrixID", 0);

                    if (matrixId != 0)
                    {
                        int styleId = DBFunc.DBInt32Value(dr, "StyleID", 0);
                        // All selections sharing a StyleID are grouped under one style line,
                        // created the first time that style appears.
                        var lines = LineItems.OfType<StylePurchaseOrderLineItem>().Where(i => i.StyleRef.Id == styleId);
                        if (lines.Count() == 0)
                        {
                            SP = new StylePurchaseOrderLineItem()
                            {
                                StyleRef = new EntityRef() { Name = DBFunc.DBStringValue(dr, "StyleName", ""), Id = styleId },
                                ItemRef = new EntityRef() { Name = DBFunc.DBStringValue(dr, "StyleName", ""), Id = DBFunc.DBInt32Value(dr, "StyleItemId", 0) },
                                Description = DBFunc.DBStringValue(dr, "StyleDescription", ""),
                                DocNo = DocNo,
                                TranType = TranType
                            };
                            base.LineItems.Add(SP);
                        }
                        else
                        {
                            SP = lines.First();
                        }

                        // A new selection starts when the line number changes. For example, rows
                        // (3, date A), (3, date B), (4, date A) give selection 3 with dates A and
                        // B, and selection 4 with date A.
                        if (lineNo != seq)
                        {
                            shipdate = DateTime.MinValue;
                            SPO = new StylePurchaseOrderSelection();
                            //Load From Reader
                            LoadFromReaderPurchaseOrderLine(dr, SPO,cfhelper , poiCustFields);
                            // Single-item styles show the style SKU as the selection's item name.
                            if(DBFunc.DBInt16Value(dr,"StyleType",0) == (int)StyleTypeEnum.SingleItem)
                            {
                                SPO.ItemRef.Name = DBFunc.DBStringValue(dr, "StyleSKU", "");
                            }
                            //End Load From Reader
                            SPO.StyleMatrixId = matrixId;
                            SP.Selections.Add(SPO);
                            seq = lineNo;

                        }
                        // A null ship date falls back to the header PromiseDate. Back-to-back rows
                        // of a selection with the same date add only one date object.
                        DateTime podate = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
                        if (podate != shipdate)
                        {
                            PurchaseOrderLineItemDate D = new PurchaseOrderLineItemDate();

                            //Load From Reader
                            decimal convRate = decimal.Zero;
                            // The date's quantities are converted with the selection's own
                            // conversion rate, so the selection must be read before its dates.
                            if (SPO != null)
                            {
                                convRate = SPO.UomConversionRate;

                                LoadFromReaderPoLineItemDate(dr, convRate, D, cfhelper, shipDateCustFields);
                                //End Load From Reader
                                SPO.Dates.Add(D);
                            }
                            shipdate = podate;
                        }



                    }
                    else
                    {
                        // Plain lines follow the same start-on-new-number rule, but every row adds
                        // a date, with no de-duplication by date as on style selections.
                        if (lineNo != seq)
                        {
                            P = new PurchaseOrderLineItem();
                            //Load From Reader
                            LoadFromReaderPurchaseOrderLine(dr, P, cfhelper, poiCustFields);
                            //End Load From Reader
                            this.LineItems.Add(P);

                            seq = lineNo;
                        }


                        PurchaseOrderLineItemDate date = new PurchaseOrderLineItemDate();
                        if (P != null)
                        {
                            LoadFromReaderPoLineItemDate(dr, P.UomConversionRate, date, cfhelper, shipDateCustFields);
                            P.Dates.Add(date);
                        }
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                DBFunc.HandleCloseConnection(Db);
            }
        }
        /// <summary>
        /// Id is the ship-date row key (SOIDCntr) and Id2 the ship-to row key (SOILCntr), which
        /// SaveOrderLineShipTo sends back. A zero conversion rate is treated as 1, so quantities
        /// still convert instead of collapsing.
        /// </summary>
        void LoadFromReaderPoLineItemDate(SqlDataReader dr, decimal convRate, PurchaseOrderLineItemDate POID,
            CustomFieldDataService cfhelper, List<CustomFieldDefinition> poiCustFields)
        {
            POID.Id = DBFunc.DBInt32Value(dr, "SOIDCntr", 0);
            POID.Id2 = DBFunc.DBInt32Value(dr, "SOILCntr", 0);
            POID.PromiseDate = DBFunc.DBDateValue(dr, "SOIDShipDate", PromiseDate);
            if (convRate == decimal.Zero)
            {
                convRate = decimal.One;
            }
            POID.Quantity = ConversionsHelper.GetDisplayQty(convRate, DBFunc.DBDecimalValue(dr, "SOILQuantity", decimal.Zero));
            POID.QuantityFilled = ConversionsHelper.GetDisplayQty(convRate, DBFunc.DBDecimalValue(dr, "SOILShipped", decimal.Zero));
            POID.CustomFields = cfhelper.PopulateCustomField(dr, POID.CustomFieldTable, poiCustFields);
            POID.LineNo = DBFunc.DBInt16Value(dr, "POISeqNo", 0);
            POID.ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "POIItemID", 0), Name = DBFunc.DBStringValue(dr, "FullName", "") };
            POID.TranType = TranType;
            POID.DocNo = DocNo;
        }

        /// <summary>
        /// Fills the line-level fields from the current row. Cost is converted for display using
        /// the line's conversion rate and the order's ExchangeRate, so ExchangeRate must be loaded
        /// before the items.
        /// </summary>
        void LoadFromReaderPurchaseOrderLine(SqlDataReader dr, PurchaseOrderLineItem POI,
            CustomFieldDataService cfhelper, List<CustomFieldDefinition> poiCustFields)
        {
            POI.LineNo = DBFunc.DBInt16Value(dr, "POISeqNo", 0);
            POI.LineInstructions = DBFunc.DBStringValue(dr, "POIComment", "");
            POI.VendorPartNo = DBFunc.DBStringValue(dr, "POIVendorPartNo", "");
            POI.Description = DBFunc.DBStringValue(dr, "POIDescription", "");
            POI.IsCleared = DBFunc.DBBoolValue(dr, "POIIsCleared", false);
            POI.Id = DBFunc.DBInt32Value(dr, "POICntr", 0);
            POI.IsManuallyCleared = DBFunc.DBBoolValue(dr, "POIIsManuallyCleared", false);
            POI.ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "POIItemID", 0), Name = DBFunc.DBStringValue(dr, "FullName", "") };
            
            POI.UomConversionRate = DBFunc.DBDecimalValue(dr, "POIConversionRate", decimal.Zero);
            POI.UomRef = new EntityRef()
            {
                Id = DBFunc.DBInt32Value(dr, "POIUOMID", 0),
                Name = DBFunc.DBStringValue(dr, "UOMShort", ""),
                Description = DBFunc.DBStringValue(dr, "UOMMeasure", "")
            };
            POI.Cost = ConversionsHelper.GetDisplayAmount(POI.UomConversionRate, DBFunc.DBDecimalValue(dr, "POICostPer", decimal.Zero), ExchangeRate);

            POI.CustomFields = cfhelper.PopulateCustomField(dr, POI.CustomFieldTable, poiCustFields);
            POI.ImageFile = DBFunc.DBStringValue(dr, "ImageFile", "");
            POI.ManufacturerPartNo = DBFunc.DBStringValue(dr, "MftgPartNumber", "");
            POI.ItemType = (ItemTypeEnum)DBFunc.DBInt32Value(dr, "NCItemTypeID", 0);

            POI.TranType = TranType;
            POI.DocNo = DocNo;
        }


        /// <summary>
        /// Runs in order: convert the line to stored units, save the date on a new connection,
        /// convert back for display, then re-check whether every line is cleared. Changing that
        /// order would save display values or leave the line in stored units. The connection is
        /// closed whether or not the save throws.
        /// </summary>
        public PurchaseOrderLineItemDate SavePurchaseOrderLineItemDate(PurchaseOrderLineItemDate POD, OrderLineItem OI,
                            string[] excludedProperties = null)
        {

            DBConn Db = AppSession.GetDBContext();
            try
            {

                ConversionsHelper.PrepareLineForSave(OI, this);
                POD = SavePurchaseOrderLineItemDate(POD, OI, Db);
                ConversionsHelper.PrepareLineForDisplay(OI, this);
                //Determine DOcument
                DetermineClearedStatus(ClearStususConditionEnum.None);
                return POD;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(Db);
            }
        }

        /// <summary>
        /// An order without a DocNo takes the date's DocNo. For an existing date whose stored value
        /// differs from PromiseDate, the dependency rows that matched the old date, item and line
        /// are moved to the new date first; otherwise they would stop matching this line.
        /// </summary>
        PurchaseOrderLineItemDate SavePurchaseOrderLineItemDate(PurchaseOrderLineItemDate POD, OrderLineItem OI, DBConn db)
        {
            StringBuilder sb = new StringBuilder();
            if (DocNo == 0)
            {
                DocNo = POD.DocNo;
            }
            try
            {


                if (POD.Id != 0)
                {
                    string q = string.Format("select top 1 SOIDShipDate from tblSalesOrderShipDate " +
                                " where SOIDCntr={0}", POD.Id);
                    object val = db.ExecScalar(q);
                    if (val != null)
                    {
                        DateTime origDate = Convert.ToDateTime(val);
                        if (origDate != POD.PromiseDate)
                        {
                            q = string.Format("update tblDependency set [SourceDate] = {0} " +
                                                "where [SourceID] = {1} " +
                                                 "AND [SourceTranType]={2} " +
                                                 "AND [DepItemID]={3} " +
                                                 "AND [SourceDate]= {4} " +
                                                 "AND [SourceLineNo]={5}",
                                         DBFunc.FixDate(POD.PromiseDate), 
                                         DocNo, 
                                         (int)TranType,
                                         OI.ItemRef.Id,
                                         DBFunc.FixDate(origDate), 
                                         OI.LineNo  
                 );
                            db.ExecNonQuery(q);
                        }
                    }


                  
                }
                // The ship-date procedure and the custom-field SQL go in one batch, and its scalar
                // result becomes POD.Id, so a new date gets its key here.
                sb.AppendLine(
                        string.Format("exec sp_SaveShipDate {0},{1},{2},{3},{4},{5}",
                         POD.Id,
                         DocNo,
                         (short)TranType,
                         OI.ItemRef.Id,
                         OI.LineNo,
                         DBFunc.FixDate(POD.PromiseDate)));

                CustomFieldDataService svc = new CustomFieldDataService(AppSession);
                sb.AppendLine(svc.BuildSQL(POD.CustomFields, POD.CustomFieldTable, SQLStmtTypeEnum.ncSP).ToString());
              
                
                //1. perform save of shipdate, cf
                DependencyService _depService = new DependencyService(AppSession);
                _depService.DB = db;
                POD.Id = Convert.ToInt32(db.ExecScalar(sb.ToString()));

                //2. perform save of shipto and its quantity fields which include (conversion, shipped, canceled, quantity)

                SaveOrderLineShipTo(POD, OI, db);

                //3. call dependency.handle to update any dependency of the source
                Dependency drs = new Dependency()
                {
                    ItemRef = OI.ItemRef,
                    SourceInfo = new DependencyInfo()
                    {
                        DocNo = this.DocNo,
                        LineNoOrStepId = OI.LineNo,
                        PromiseDate = POD.PromiseDate,
                        TranType = TranType
                    },
                    Quantity = POD.Quantity
                };

           
                // Sent after the ship-to row is written, so dependent documents see the date's new
                // quantity for this item, line and date.
                _depService.HandleSourceQuantityChanged(drs);
             



                return POD;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Sends sp_SaveShipTo the ship-to key Id2, the order, item, line number and date, then the
        /// fixed values, quantity, filled quantity and a canceled value of 0, plus a trailing null.
        /// The returned key is stored back in Id2 so that later saves update the same row.
        /// </summary>
        private void SaveOrderLineShipTo(PurchaseOrderLineItemDate POD, OrderLineItem OI, DBConn db)
        {

            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(
                    string.Format("exec sp_SaveShipTo  {0},{1},{2},{3},{4},{5}",
                    POD.Id2,
                    //SOID
                    DocNo,
                    //Tran Type
                    (short)TranType,
                    //Item Id
                    OI.ItemRef.Id,
                    //SO SeqNo
                    OI.LineNo,
                    //Ship Date
                    DBFunc.FixDate(POD.PromiseDate)
                    ));
                //Ship To Fields
                sb.AppendLine(
                    string.Format(",{0},{1},{2},{3}",
                    "0",
                    //Quantity
                    DBFunc.FixNonString(POD.Quantity),
                    //Shipped 
                     DBFunc.FixNonString(POD.QuantityFilled),
                    //Canceled
                    "0"
                    )
                    );
                sb.AppendLine(",null");

                POD.Id2 = Convert.ToInt32(db.ExecScalar(sb.ToString()));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Saves the line row, then each of its dates with this line as parent, then restores
        /// display units and re-checks the cleared status; it uses the caller's connection and
        /// leaves closing it to the caller.
        /// </summary>
        PurchaseOrderLineItem SavePurchaseOrderLineItem(PurchaseOrderLineItem POI, DBConn db, 
                            string[]excludedProperties = null)
        {

            try
            {
                ConversionsHelper.PrepareLineForSave(POI, this);
                POI.Id = SaveOrderLineItem(POI, db, excludedProperties);
                foreach (PurchaseOrderLineItemDate D in POI.Dates)
                {
                    SavePurchaseOrderLineItemDate(D, POI, db);
                }
                ConversionsHelper.PrepareLineForDisplay(POI, this);
                //Determine DOcument
                DetermineClearedStatus(ClearStususConditionEnum.None);
                return POI;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The line service is resolved at run time from the record type and shares the caller's
        /// connection and excluded properties. DocNo and TranType are stamped from the order first,
        /// so lines always save against this order. Only the saved Id is returned.
        /// </summary>
        int SaveOrderLineItem(PurchaseOrderLineItem POI, DBConn db, string[] excludedProperties)
        {
             dynamic svc = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrderLineItem, AppSession);

             svc.ExcludeProperties = excludedProperties;
                svc.DB = db;
                POI.DocNo = this.DocNo;
                POI.TranType = this.TranType;

                POI = svc.Save(POI);

                return POI.Id;
            
        }



        void RenumberAndSaveSubsequentLines(int fromLineNo, int linesDelta, DBConn db)
        {
            List<string> UpdateQueries = new List<string>();
            string q = "UPDATE [tblBillItem] SET [BItemPOSeqNo] = {0} " +
                    "WHERE [BItemPOID] = {1} " +
                    "AND [BItemPOTranID] = {2} " +
                    "AND [BItemPOSeqNo] = {3} " +
                    " AND [BitemItemID] = {4} ";
            string q2 = "UPDATE [tblItemLot] SET  [ItemLotRefNo3] = {0} " +
                    "WHERE [ItemLotItemID] = {1} " +
                    "AND [ItemLotRefNo1] = {2} " +
                    "AND [ItemLotRefNo2] = {3} " +
                    "AND [ItemLotRefNo3] ={4}";

            string q3 = "UPDATE [tblDependency] SET [SourceLineNo] = {0} " +
                         "WHERE 	[DepItemID] = {1} " +
                         "AND  [SourceID] = {2} " +
                         "AND [SourceTranType] = {3} " +
                         "AND [SourceLineNo] = {4}";

            // Lines are visited from last to first. When numbers increase (negative delta), each
            // line moves into a number the line after it has already left.
            foreach (LineItem line in LineItems.Reverse<LineItem>())
            {
                if (line is StylePurchaseOrderLineItem)
                {
                    // A style line is compared by its header number; its header and every
                    // selection shift by the same delta, each selection with its own three key
                    // updates.
                    if (line.LineNo > fromLineNo)
                    {
                        line.LineNo = Convert.ToInt16(line.LineNo - linesDelta);
                        foreach (StylePurchaseOrderSelection s in ((StylePurchaseOrderLineItem)line).Selections.Reverse<StylePurchaseOrderSelection>())
                        {
                            short oldLineNo = s.LineNo;
                            s.LineNo = Convert.ToInt16(s.LineNo - linesDelta);
                            // The queued updates key on RecordTypeEnum.PurchaseOrder and use the
                            // old line number together with the item id, so each one touches only
                            // the rows of the line that moved.
                            UpdateQueries.Add(string.Format(q, s.LineNo, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo, s.ItemRef.Id));
                            UpdateQueries.Add(string.Format(q2, s.LineNo, s.ItemRef.Id, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo));
                            UpdateQueries.Add(string.Format(q3, s.LineNo, s.ItemRef.Id, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo));
                        }

                        // Selections are saved in reverse when numbers grow, matching the
                        // last-to-first walk.
                        SaveStylePurchaseOrderLineItem((StylePurchaseOrderLineItem)line, db, linesDelta < 0);
                    }
                }
                else
                {
                    if (line.LineNo > fromLineNo)
                    {
                        short oldLineNo = line.LineNo;
                        line.LineNo = Convert.ToInt16(line.LineNo - linesDelta);
                        UpdateQueries.Add(string.Format(q, line.LineNo, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo, line.ItemRef.Id));
                        UpdateQueries.Add(string.Format(q2, line.LineNo, line.ItemRef.Id, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo));
                        UpdateQueries.Add(string.Format(q3, line.LineNo, line.ItemRef.Id, DocNo, (int)RecordTypeEnum.PurchaseOrder, oldLineNo));
                        SavePurchaseOrderLineItem((PurchaseOrderLineItem)line, db);
                    }
                }

            }

            foreach (string query in UpdateQueries)
            {
                db.ExecNonQuery(query);
            }
        }

        /// <summary>
        /// Fills a line from the item as priced for this vendor, location, exchange rate and
        /// quantity. Purchase UOM falls back to the stock UOM, and a missing purchase conversion
        /// rate falls back to 1. Item fields and the line number are set only when the item is
        /// found, but an explicit cost and a single date carrying the header PromiseDate and qty
        /// are always applied.
        /// </summary>
        internal void PopulatePurchaseOrderLine(PurchaseOrderLineItem POI, int itemId, decimal qty = decimal.One, decimal? cost = default(decimal?))
        {

         
            ItemForPurchase SL = new ItemForPurchase(AppSession, VendorRef.Id, 
                ExchangeRate, LocationRef.Id, qty);
            SL.AppSession = this.AppSession;
            SL.Load(itemId);

            if (SL.Id > 0)
            {
                POI.ItemRef = new EntityRef() { Id = SL.Id, Name = SL.FullName };
                POI.Description = SL.Description;
                POI.UomRef = SL.PurchaseUomRef ?? SL.UomRef;
                POI.UomConversionRate = SL.PurchaseUomConversionRate ?? decimal.One;
                POI.Cost = SL.Cost;
                POI.ImageFile = SL.ImageFile;
              
                CustomFieldDataService cfhelper = new CustomFieldDataService(AppSession);
                POI.CustomFields = cfhelper.SetupCustomFields(POI.CustomFieldTable, null, true);
                cfhelper.ObjectCopyCustomFields(SL.CustomFields, POI.CustomFields, SL.CustomFieldTable, POI.CustomFieldTable, true);
                // The number is the current line count plus one, computed before the caller adds
                // this line to LineItems.
                POI.LineNo = Convert.ToInt16(GetLastLineNo() + 1);
                POI.ManufacturerPartNo = SL.ManufacturerPartNo;
            }

            if (cost.HasValue)
            {
                POI.Cost = cost.Value;
            }

            PurchaseOrderLineItemDate POID = new PurchaseOrderLineItemDate()
            {
                 PromiseDate = PromiseDate,
                 Quantity = qty
            };
            POI.Dates.Add(POID);

            
        }

        /// <summary>
        /// Same value that PopulatePurchaseOrderLine assigns: one past the current line count.
        /// </summary>
        short GetNextLineNo()
        {
            return Convert.ToInt16(GetLastLineNo() + 1);
        }

        internal short GetLastLineNo()
        {

            // Counts lines rather than reading the highest LineNo, so it is right only while
            // numbering has no gaps. For example, two plain lines plus a style line with three
            // selections give 5, so the next line is 6.
            return Convert.ToInt16(GetPurchaseOrderLineItems().Count);
        }
        /// <summary>
        /// Flattens the order into numbered rows: plain lines first, then the selections of each
        /// style line, then any selections held directly in LineItems. This list drives line
        /// numbering.
        /// </summary>
        public List<PurchaseOrderLineItem> GetPurchaseOrderLineItems()
        {
            List<PurchaseOrderLineItem> results = LineItems.OfType<PurchaseOrderLineItem>().ToList();
            results.AddRange(
                LineItems.OfType<StylePurchaseOrderLineItem>()
                .SelectMany(k=>k.Selections,(k,s)=>s));

            results.AddRange(LineItems.OfType<StylePurchaseOrderSelection>());
            return results;
        }

        internal void UpdatePromiseDateIfNecessary(DBConn db)
        {
            //we need to se the promise date
            if (_promiseDateHasChanged.HasValue)
            {
                // Applies the header promise date to all rows at most once per SetHasChanged call,
                // because the flag is cleared afterwards.
                UpdatePurchaseOrderItemDates(db);
            }
        }

       internal void UpdateExhcnageRateIfNecessary(DBConn db)
        {
            //we need to set the exchange rate on the lineitems
            if (_oldExchangeRate.HasValue)
            {
                // Both the header amount and every line's cost are rescaled in SQL from
                // _oldExchangeRate to the current ExchangeRate. The old rate is cleared afterwards
                // so that a second save does not scale the values again.
                string sql = string.Format(" UPDATE tblPO SET {0} WHERE POID = {1} AND POTranID = {2}",
                    ConversionsHelper.ChangeExhangeRateSQLSnippet("POAmount", _oldExchangeRate.Value, ExchangeRate), DocNo, (int)TranType);
                db.ExecNonQuery(sql);

                //now the items 
                sql = string.Format(" UPDATE tblPOItem SET {0} WHERE POIPOID = {1} AND POITranID = {2}",
                    ConversionsHelper.ChangeExhangeRateSQLSnippet("POICostPer", _oldExchangeRate.Value, ExchangeRate), DocNo, (int)TranType);
                db.ExecNonQuery(sql);
                _oldExchangeRate = null;

            }
        }
        /// <summary>
        /// Writes the in-memory IsCleared flag of every plain line and style selection, keyed by
        /// its POICntr id. It must follow the DetermineClearedStatus call that set
        /// _clearedHasChanged, and the flag is reset afterwards.
        /// </summary>
        internal void UpdateItemsIsClearedIfNecessary(DBConn db)
        {
            if (_clearedHasChanged)
            {
                string q = " UPDATE tblPOItem SET POIIsCleared = {0} WHERE POICntr = {1} ";
                foreach (LineItem li in LineItems)
                {
                    if (li is StylePurchaseOrderLineItem)
                    {
                        foreach (StylePurchaseOrderSelection s in ((StylePurchaseOrderLineItem)li).Selections)
                        {
                            db.ExecNonQuery(string.Format(q, DBFunc.FixBool(s.IsCleared), s.Id));
                        }
                    }
                    else
                    {

                        PurchaseOrderLineItem l = (PurchaseOrderLineItem)li;
                        db.ExecNonQuery(string.Format(q, DBFunc.FixBool(l.IsCleared), l.Id));
                    }

                }

                // A closed order also drops every dependency row that names it as source, so it no
                // longer feeds other documents.
                if (IsClosed)
                {
                    db.ExecNonQuery(string.Format(" delete from tblDependency where SourceID = {0} AND SourceTranType={1}", DocNo, (int)TranType));
                }
                

                _clearedHasChanged = false;
            }
        }
        /// <summary>
        /// Every ship date of the order takes the header PromiseDate, as do all dependency rows
        /// sourced from it, including lines that had their own dates. _promiseDateHasChanged is
        /// then cleared.
        /// </summary>
        private void UpdatePurchaseOrderItemDates(DBConn db)
        {

            string q = string.Format("update tblSalesOrderShipDate set SOIDShipDate = {0} where SOIDSOID = {1} AND SOIDSOTranTypeID={2}",
                DBFunc.FixDate(PromiseDate), DocNo, (int)TranType);
            db.ExecNonQuery(q);
            q = string.Format("update tblDependency set [SourceDate] = {0} where [SourceID] = {1} AND [SourceTranType]={2}",
                DBFunc.FixDate(PromiseDate), DocNo, (int)TranType);
            db.ExecNonQuery(q);
            _promiseDateHasChanged = null;
           
        }
        #region Operations
        
        
            /// <summary>
            /// Adds a populated line to LineItems in memory only; nothing is saved until
            /// SavePurchaseOrderLineItem or an order save runs.
            /// </summary>
            public PurchaseOrderLineItem AddPurchaseOrderLineItem(int itemId, decimal qty = 1,
                                            decimal? cost = default(decimal?))
        {
            PurchaseOrderLineItem li = new PurchaseOrderLineItem();
            PopulatePurchaseOrderLine(li, itemId, qty, cost);
            LineItems.Add(li);
           
            return li;
        }

        /// <summary>
        /// Public entry that opens its own connection, saves the line and its dates, and closes the
        /// connection even if the save throws.
        /// </summary>
        public PurchaseOrderLineItem SavePurchaseOrderLineItem(PurchaseOrderLineItem POI, string[] excludedProperties = null)
        {
            DBConn Db = AppSession.GetDBContext();
            try
            {

                SavePurchaseOrderLineItem(POI, Db, excludedProperties);

                return POI;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(Db);
            }
        }
        /// <summary>
        /// Loads the style priced for this vendor, currency and exchange rate; CurrencyId is 0 when
        /// the order has no CurrencyRef. Each saved selection's cost and quantity is then laid over
        /// the matrix item with the same id, and LineId records the line so that
        /// UpdateStylePurchaseOrderLineItem can find it again.
        /// </summary>
        public StyleDoc GetStyle(StylePurchaseOrderLineItem STOI)
        {
            StyleDocService styleserv = new StyleDocService(AppSession);
            int CurrencyId = 0;
            if (CurrencyRef != null)
            {
                CurrencyId = CurrencyRef.Id;
            }
            StyleDoc doc = styleserv.Load(STOI.ItemRef.Id, STOI.Quantity, VendorRef.Id,
                RecordTypeEnum.PurchaseOrder, CurrencyId, ExchangeRate);
            doc.LineId = STOI.Id;
            foreach (StylePurchaseOrderSelection sel in STOI.Selections)
            {
                var selitems = doc.Items.Where(s => s.Id == sel.StyleMatrixId);
                if (selitems.Count() != 0)
                {
                    StyleItemDoc item = selitems.First();
                    item.Cost = sel.Cost;
                    item.Quantity = sel.Quantity;
                    
                }

            }

            return doc;
        }

        /// <summary>
        /// Builds a style line in memory from the matrix items with non-zero quantity. The line is
        /// added to LineItems first, so each selection's number counts the selections added before
        /// it. For example, with 4 existing lines, three items get numbers 5, 6 and 7. Nothing is
        /// saved here.
        /// </summary>
        public StylePurchaseOrderLineItem AddStylePurchaseOrderLineItem(StyleDoc style)
        {

            StylePurchaseOrderLineItem styLineItem = new StylePurchaseOrderLineItem()
            {
                ItemRef = new EntityRef() { Id = style.ItemRef.Id, Name = style.Name },
                StyleRef = new EntityRef() { Id = style.Id, Name = style.Name },
                DocNo = DocNo,
                TranType = TranType
            };

            LineItems.Add(styLineItem);

            try
            {

                foreach (StyleItemDoc item in style.Items.Where(i=>i.Quantity != decimal.Zero))
                {
                    StylePurchaseOrderSelection sel = new StylePurchaseOrderSelection();
                    PopulatePurchaseOrderLine(sel, item.ItemRef.Id, item.Quantity, item.Cost);
                    PopulateStyleSelection(style, item, sel);
                    sel.LineNo = Convert.ToInt16(GetLastLineNo() + 1);
                    styLineItem.Selections.Add(sel);
                }




            
            }
            catch
            {
                throw;
            }
            return styLineItem;

        }


        /// <summary>
        /// Saves each selection and its dates in stored units, then re-checks the cleared status
        /// once for the whole line. With reverseOrder the Selections list itself is reversed in
        /// place, so the line keeps that order afterwards.
        /// </summary>
        StylePurchaseOrderLineItem SaveStylePurchaseOrderLineItem( StylePurchaseOrderLineItem SPOI, DBConn db, 
                                            bool reverseOrder = false, string[] excludedProperties = null)
        {

            List <StylePurchaseOrderSelection> sels = SPOI.Selections;
            if (reverseOrder)
            {
                sels.Reverse();
            }
            foreach (StylePurchaseOrderSelection s in sels)
            {
                ConversionsHelper.PrepareLineForSave(s, this);
                s.Id = SaveOrderLineItem(s, db, excludedProperties);
                foreach (PurchaseOrderLineItemDate D in s.Dates)
                {

                    SavePurchaseOrderLineItemDate(D, s, db);
                }
                ConversionsHelper.PrepareLineForDisplay(s, this);
            }
            DetermineClearedStatus(ClearStususConditionEnum.None);
            return SPOI;


        }
        /// <summary>
        /// Public entry that saves a style line on its own connection in list order and closes the
        /// connection even if the save throws.
        /// </summary>
        public StylePurchaseOrderLineItem SaveStylePurchaseOrderLineItem(StylePurchaseOrderLineItem stylepurchaseorderlineitem,
                                        string[]excludedProperties = null)
        {
            DBConn Db = AppSession.GetDBContext();
            try
            {


                stylepurchaseorderlineitem = SaveStylePurchaseOrderLineItem(stylepurchaseorderlineitem, Db, false, excludedProperties);
                return stylepurchaseorderlineitem;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(Db);
            }
        }

        /// <summary>
        /// Rebuilds a style line from an edited StyleDoc found by style.LineId; First throws if no
        /// line has that id. Matching selections with zero quantity are deleted, other matching
        /// ones are refreshed, and new non-zero items become new selections. The kept selections
        /// are numbered consecutively from the line's original number, and later lines are shifted
        /// by the change in count.
        /// </summary>
        public StylePurchaseOrderLineItem UpdateStylePurchaseOrderLineItem(StyleDoc style, string[] excludedProperties = null)
        {
            StylePurchaseOrderLineItem nstySoi = new StylePurchaseOrderLineItem();
            StylePurchaseOrderLineItem stySoi = (StylePurchaseOrderLineItem)(LineItems.Where(i => i.Id == style.LineId).First());
            int origCount = stySoi.Selections.Count;
            int newCount = style.Items.Where(q=>q.Quantity != decimal.Zero).Count();
            short origLineNo = stySoi.LineNo;
            ReflectionHelper.CopyCommonProperties<StylePurchaseOrderLineItem, StylePurchaseOrderLineItem>(stySoi, nstySoi);
            nstySoi.Selections = null;
            nstySoi.Selections = new List<StylePurchaseOrderSelection>();
            List<PurchaseOrderLineItem> deleteItems = new List<PurchaseOrderLineItem>();
          foreach (StyleItemDoc item in style.Items)
            {
                var sitems = stySoi.Selections.Where(s => s.StyleMatrixId == item.Id);
                if (sitems.Count() != 0)
                {
                    StylePurchaseOrderSelection sitem = sitems.First();
                    if (item.Quantity == decimal.Zero)
                    {
                        deleteItems.Add(sitem);
                        
                    }
                    else
                    {
                        PopulateStyleSelection(style, item, sitem);
                        nstySoi.Selections.Add(sitem);
                    }

                }
                else if( item.Quantity != decimal.Zero)
                {
                     StylePurchaseOrderSelection newitem = new StylePurchaseOrderSelection();
                     PopulatePurchaseOrderLine(newitem, item.ItemRef.Id, item.Quantity, item.Cost);
                    PopulateStyleSelection(style, item, newitem);
                    nstySoi.Selections.Add(newitem);
                }


                
                
            }

            // For example, a style line at 3 with selections 3 and 4 that now has three items gets
            // selections 3, 4 and 5.
            short counter = origLineNo;
            foreach (StylePurchaseOrderSelection nsel in nstySoi.Selections)
            {
                nsel.LineNo = counter;
                counter++;
            }
          DBConn db = AppSession.GetDBContext();
          try
          {
              PurchaseOrderLineItemService poiService = new PurchaseOrderLineItemService(AppSession);
              poiService.DB = db;
              foreach (PurchaseOrderLineItem deleteItem in deleteItems)
              {
                  poiService.Delete(deleteItem.Id);
              }
          if (origCount != newCount)
                {
                    //update subsequent line items with a re-order.
                    int delta = origCount - newCount;
                    if (delta > 0)
                    {
                        SaveStylePurchaseOrderLineItem(nstySoi, db, false, excludedProperties);
                        RenumberAndSaveSubsequentLines(origLineNo + origCount - 1, delta, db);
                    }
                    else
                    {

                        RenumberAndSaveSubsequentLines(origLineNo + origCount - 1, delta, db);
                        SaveStylePurchaseOrderLineItem(nstySoi, db, true, excludedProperties);
                    }
                }
                else
                {
                    SaveStylePurchaseOrderLineItem(nstySoi, db, excludedProperties: excludedProperties);
                }

                stySoi = nstySoi;
            }
            catch
            {
                throw;
            }
            finally
            {

                DBFunc.HandleCloseConnection(db);
            }

            return nstySoi;
        }

        /// <summary>
        /// Removes one dated quantity from a line after checking, in order, that the order is not
        /// read-only, the date has nothing filled, and at least one other date remains. The whole
        /// order is then re-checked and saved on the same connection, and the line's Quantity is
        /// returned.
        /// </summary>
        public decimal DeletePromiseDate(PurchaseOrderLineItem POI, int dateid)
        {
            if (this.IsReadOnly)
            {
                throw new Exception(ValidationErrors.POIsReadOnly);
            }
            PurchaseOrderLineItemDate SOID = POI.Dates.Where(d => d.Id == dateid).FirstOrDefault();

            if (SOID.QuantityFilled > decimal.Zero)
            {
                throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
            }
            if (POI.Dates.Where(d => d.Id != dateid).Count() == 0)
            {
                throw new Exception(ValidationErrors.OneOrderLineDateRequired);
            }
            DBConn Db = AppSession.GetDBContext();
            try
            {
                // The row is deleted before the in-memory date is removed, so the order save below
                // no longer includes it.
                Db.ExecScalar("delete from tblSalesOrderShipDate where SOIDCntr = " + dateid);
                POI.Dates.Remove(SOID);

                //save the associated items...
                dynamic svc = DataServiceHelper.GetService(TranType, AppSession);
                svc.DB = Db;

                DetermineClearedStatus(ClearStususConditionEnum.None);

                if (this != null)
                {
                    svc.Save(this);
                }



                return POI.Quantity;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(Db);
            }
        }

        /// <summary>
        /// Does nothing if no line has this id. A style line is removed with all its selections,
        /// and every selection must be unfilled. For each removed row, its dependency rows are
        /// deleted and reorder-analysis references are detached, then the row itself is deleted.
        /// Later lines move down by the number of removed rows, and the order is re-checked, saved
        /// and given its after-save processing.
        /// </summary>
        public void DeleteLine(int lineId)
        {
            if (this.IsReadOnly)
            {
                throw new Exception(ValidationErrors.POIsReadOnly);
            }
            short lineno = 1;
            short counter = 1;

            var items = LineItems.Where(i => i.Id == lineId);
            List<PurchaseOrderLineItem> deleteItems = new List<PurchaseOrderLineItem>();
            if (items.Count() > 0)
            {
                LineItem item = items.First();
                if (item is StylePurchaseOrderLineItem)
                {
                    StylePurchaseOrderLineItem sty = (StylePurchaseOrderLineItem)item;

                    foreach (StylePurchaseOrderSelection s in sty.Selections)
                    {
                        if (s.QuantityFilled > decimal.Zero)
                        {
                            throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                        }
                        deleteItems.Add(s);
                    }
                    lineno = sty.LineNo;
                    counter = Convert.ToInt16(sty.Selections.Count);

                }
                else
                {
                    PurchaseOrderLineItem pitem = (PurchaseOrderLineItem)item;
                    if (pitem.QuantityFilled > decimal.Zero)
                    {
                        throw new Exception(ValidationErrors.OrderLineAlreadyFilled);
                    }
                    lineno = pitem.LineNo;
                    deleteItems.Add(pitem);

                }


                dynamic svc = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrderLineItem, AppSession);

                DBConn Db = AppSession.GetDBContext();
                svc.DB = Db;
                try
                {

                    short maxLine = GetLastLineNo();

                    //call this to perform dependency , and delete the corresponding line
                    foreach (PurchaseOrderLineItem capitem in deleteItems)
                    {
                        Db.ExecNonQuery(
                            string.Format("DELETE FROM " +
                            "[tblDependency]  " +
                            "WHERE 	[DepItemID] = {0} " +
                            "AND  [SourceID] = {1} " +
                            "AND [SourceTranType] = {2} " +
                            "AND [SourceLineNo] = {3}",
                            capitem.ItemRef.Id, DocNo, (int)TranType,
                            capitem.LineNo
                            ));
                        Db.ExecNonQuery(
                            string.Format("UPDATE ReorderAnalysisResultItem SET DocNo = null, TranType = null, LineNoId = null , DocQuantity = null" +
                            " WHERE 	[LineNoId] = {0} " +
                            "AND  [DocNo] = {1} " +
                            "AND [TranType] = {2} ",
                            capitem.Id, DocNo, (int)TranType
                            ));

                        // Dependency and reorder references are cleared before the line row is
                        // deleted, keyed by the line's item and number, or its id for the reorder
                        // rows.
                        svc.Delete(capitem.Id);
                    }

                    LineItems.Remove(item);

                    // Runs after the item is removed from LineItems, so the removed rows are not
                    // shifted or saved again.
                    RenumberAndSaveSubsequentLines(lineno, counter, Db);
                    DetermineClearedStatus(ClearStususConditionEnum.None);
                  
                    svc = DataServiceHelper.GetService(TranType, AppSession);
                    svc.DB = Db;
                    svc.Save(this);
                      
                    if (this != null)
                    {
                        RunAfterSaveProcs(false);
                    }
                    

                }
                catch
                {
                    throw;
                }
                finally
                {
                    DBFunc.HandleCloseConnection(Db);
                }


            }
        }

        #endregion

        #region "VirtualCalculations"
        /// <summary>
        /// Rebuilds TotalAmount in memory as the sum of CostExt over plain lines and style
        /// selections; style headers add nothing of their own.
        /// </summary>
        public void Calculate()
        {
            this.TotalAmount = decimal.Zero;
            foreach (LineItem li in LineItems)
            {
                if (li is StylePurchaseOrderLineItem)
                {
                    foreach (StylePurchaseOrderSelection s in ((StylePurchaseOrderLineItem)li).Selections)
                    {
                        this.TotalAmount += s.CostExt;
                    }
                }
                else
                {
                    PurchaseOrderLineItem POI = (PurchaseOrderLineItem)li;
                    this.TotalAmount += POI.CostExt;

                }
            }
        }
        #endregion
        #region Operation Helper Methods
        public bool GetEditabilityOfPromiseDateAndShipTo()
        {
            bool isEditable = true;

            DBConn Db = AppSession.GetDBContext();
            using (Db.Connection)
            {
                // The procedure returns 0 when the promise date and ship-to of this order may
                // still be edited; any other value makes them read-only.
                isEditable = Convert.ToInt32(Db.ExecScalar(string.Format(" EXEC sp_GetEditabilityOfPromiseDateForPO_ELVODEX {0}, {1} ", DocNo, (int)TranType))) == 0;
            }
            return isEditable;

        }

        /// <summary>
        /// Any non-null value, even the current date, makes the next UpdatePromiseDateIfNecessary
        /// rewrite all line dates; passing null cancels that.
        /// </summary>
        public void SetHasChanged(DateTime? promiseDate)
        {
            _promiseDateHasChanged = promiseDate;
        }
        /// <summary>
        /// True when no other ship-date row of the same order, item and display order has the same
        /// date. The row itself is excluded by its id, the order number is taken from the date
        /// object rather than the header, and a null scalar counts as zero.
        /// </summary>
        public bool IsUniquePromiseDate(PurchaseOrderLineItemDate lineitem)
        {
            int count = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(*) FROM tblSalesOrderShipDate");
            sb.AppendLine("WHERE SOIDSOID=" + lineitem.DocNo + " AND SOIDSOTranTypeID=" + (int)RecordTypeEnum.PurchaseOrder +
                           " AND SOIDSOIItemID = " + lineitem.ItemRef.Id + "AND SOIDSOIDisplayOrder = " + lineitem.LineNo +
                           " AND SOIDCntr <>" + lineitem.Id + " AND SOIDShipDate =" + DBFunc.FixDate(lineitem.PromiseDate));
            DBConn Db = AppSession.GetDBContext();
            using (Db.Connection)
            {
                object obj = Db.ExecScalar(sb.ToString());
                if (obj != null)
                {
                    count = Convert.ToInt32(obj);
                }
            }

            return count == 0;


        }
        #endregion
        #endregion
    }


}
