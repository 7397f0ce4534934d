/*
 * Holds a work order or disassembly header and manages its steps and their components.
 * LoadBomAndSave builds the document from an item's bill of materials and saves it;
 * LoadStepsAndComponents rebuilds Steps from stored rows for an existing document. The remaining
 * methods use Steps, AppSession, the reload flags and the date marker to allocate, save, change
 * status, move location and delete lines. Each database change can start a background task with a
 * copy of the session, which recalculates availability and, when the ledger is on, records or
 * removes ledger entries. Most members need AppSession set, through the two-argument constructor,
 * before they run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using FenneNix.Services;
using FenneNix.Synchronization;

namespace FenneNix
{
    /// <summary>
    /// Inherits FillLineItem, so the header is itself a fill line for the finished item, with
    /// Quantity, Bins, ItemType and lot/serial tracking. WorkOrder and Disassembly are reached from
    /// it by casts that test either TranType or the runtime type. DocNo serves as both the value
    /// and the text when the document is shown in a picker.
    /// </summary>
    [NCDisplayHint(ValueProperty="DocNo", TextProperty="DocNo")]
    public class WorkOrderBase: FillLineItem, IDoc, ISyncedDoc, IPostingDoc
    {
        
        #region Public properties

        /// <summary>
        /// Not saved, not loaded and not script-serialized. IsLoaded is defined as this being
        /// non-null, so the parameterless constructor leaves the object in a state where Date
        /// changes are not tracked.
        /// </summary>
        [ScriptIgnore]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public SessionInfo AppSession { get; set; }

        /// <summary>
        /// Primary key column WOID; SaveWorkOrder writes the id returned by the service back into
        /// it, and many queries and updates below filter on it.
        /// </summary>
        [NCColumn("WOID")]
        [NCReadOnly]
        public override int Id { get; set; }

        /// <summary>
        /// Filled by LoadBomAndSave from DocNoHelper just before the first save. Fill bins,
        /// dependencies and lot rows are keyed on it together with TranType.
        /// </summary>
        [NCColumn("WODocNo"), NCReadOnly]
        [Display(ResourceType=typeof(PropertyNames))]
        public override int DocNo { get; set; }

        /// <summary>
        /// Chooses between the work order and disassembly paths throughout: which services are
        /// used, which status defaults are loaded, whether dependencies are kept and which
        /// quantity-sign factor applies.
        /// </summary>
        [NCColumn("WOTranType")]
        [NCReadOnly]
        public override RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Marker for a pending date change: only HasValue is read, through DateIsDirty. The Date
        /// setter sets it, and ChangeDateIfNecessary clears it.
        /// </summary>
        private DateTime? _oldDate;
        [NCColumn(Name="WODate")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual DateTime Date
        {
            get { return _date; }
            // Changes made while AppSession is null, such as during construction or loading, do
            // not mark the date dirty. Once a session is set, assigning a different date makes
            // DateIsDirty true, and the next SaveWorkOrder updates ledger movement dates and
            // re-records the ledger.
            set {
                if (IsLoaded && _date != value)
                {
                    _oldDate = value;
                }
                _date = value; 
            }
        }

        /// <summary>
        /// New documents default to the current local date and time.
        /// </summary>
        private DateTime _date = DateTime.Now;

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        internal bool DateIsDirty { get { return _oldDate.HasValue; } }

        /// <summary>
        /// Due date. ApplyItem extends it by an assembly's make time, and SaveWorkOrder copies it
        /// into the TargetDate and SourceDate columns of tblDependency.
        /// </summary>
        [NCColumn(Name="WODueDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime PromiseDate { get; set; }

        /// <summary>
        /// PostingDate and ClosedDate map to the same WOFinishedDate column. ClosedDate is excluded
        /// from save, so only PostingDate writes the column. UpdateWorkOrderStatusInDB sets both to
        /// the same value.
        /// </summary>
        [NCColumn(Name = "WOFinishedDate")]
        [UIHint("Date")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? PostingDate { get; set; }

        [UIHint("Date")]
        [NCColumn(Name="WOFinishedDate")]
        [NCReadOnly]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Holds the accounting sync state: IsReadOnly reads IsSyncedOrInQueue from it, and
        /// PreventSync stops status changes from being queued.
        /// </summary>
        [NCDocExternalRefColumns("WOQBTxnID", "", "WOSyncQB", "", "", "")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DocExternalRef IntegrationRef { get; set; }

        /// <summary>
        /// Finished item, inner-joined to ItemInventory and required. LoadBomAndSave throws
        /// KeyNotFoundException when it is missing or has id 0.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "WOItemID", PrimaryKey = "NCItemInventoryID",
            PrimaryName = "FullName", ExternalIdCol = "ListID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef ItemRef { get; set; }

        /// <summary>
        /// Ordered quantity. For each component that is not one-time, QuantityRequired =
        /// QuantityPer × QuantityOrdered; for example 2 per unit × 5 ordered = 10 required.
        /// </summary>
        [NCColumn("WOQtyOrdered")]
        [UIHint("Quantity")]
        [Range(0, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal QuantityOrdered { get; set; }

        /// <summary>
        /// Produced quantity (WOQtyProduced), passed straight to the base fill line. ChangeStatus
        /// refuses to finish the last open step while this is 0.
        /// </summary>
        [NCColumn("WOQtyProduced")]
        [UIHint("Quantity")]
        [Range(0, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Quantity
        {
            get
            {
                return base.Quantity;
            }
            set
            {
                base.Quantity = value;
            }
        }

        [NCRecordInfoColumns(CreatedDate = "WODateCreated", ModifiedDate = "WOLastModified", CreatedBy = "WOCreatedBy", ModifiedBy = "WOModifiedBy")]
        [NCReadOnly]
        public RecordInfoDetail RecordInfo { get; set; }

        [NCColumn("WOMemo")]
        [UIHint("TextArea")]
        public string Memo { get; set; }

        /// <summary>
        /// Filled from the BOM instructions by ApplyItem, when the preference allows it, and by
        /// LoadBomAndSave.
        /// </summary>
        [NCColumn("WONotes")]
        [UIHint("TextArea")]
        public string Instructions { get; set; }

        /// <summary>
        /// Read from the joined status row through StatusRef and excluded from save. Code that
        /// changes the status also copies it into WOStatus.
        /// </summary>
        [NCJoinFieldExtension(FieldName="StatusTypeId", PropertyName = "StatusRef")]
        [NCExcludeFromSave]
        [NCReadOnly]
        [Display(ResourceType=typeof(PropertyNames))]
        public StatusTypeEnum StatusType { get; set; }

        /// <summary>
        /// Copy of StatusType that the status-changing methods keep in step with it. It is hidden
        /// from layout, JSON and reports.
        /// </summary>
        [NCExcludeFromLayout]
        [JsonIgnore]
        [NCReportField(Include=false)]
        public StatusTypeEnum WOStatus { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool IsLoaded { get { return AppSession != null; } }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool IsNew { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public bool IsReadOnly { get { return IntegrationRef.IsSyncedOrInQueue; } set { } }

        public override List<CustomFieldData> CustomFields { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<WorkOrderStep> Steps { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override string CustomFieldTable
        {
            get
            {
                // Table name used to load this document's custom field schema and as the target
                // table when item custom fields are copied.
                return "tblWorkOrder";
            }
        }

        /// <summary>
        /// Backing field of StatusRef. It is internal so other code in the assembly can set the
        /// status without going through the property.
        /// </summary>
        internal EntityRef _statusRef;
        [Display(ResourceType=typeof(PropertyNames))]
        [NCReadOnly]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "WOLastLocID", PrimaryKey = "LocID",
            PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType=typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "WOClass", PrimaryKey = "NCClassID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public override short LineNo { get; set; }

        [NCJoinFieldExtension(FieldName = "SalesDesc", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCReadOnly]
        public override string Description { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCReadOnly]
        public override EntityRef UomRef { get { return base.UomRef; } set { base.UomRef = value; } }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "DocStatusId", PrimaryKey = "ID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get { return _statusRef; } set { _statusRef = value; } }
        
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public bool ReloadComponents { get { return _reloadComponents; } }

        private bool _reloadComponents;

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public bool ReloadSteps { get { return _reloadSteps; } }

        private bool _reloadSteps;

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal TotalStdCostAmount
        {
            get
            {
                // Sums StdCostExt over every component of every step; with no steps or no
                // components the sum is 0. For example, components of 5 and 3 in one step and 2 in
                // another give 10.
                return Steps.SelectMany(s => s.Components, (s, c) => c.StdCostExt).Sum();
            }
        }

        [NCJoinField(TableName = "tblProcess", ForeignKey = "WOLastStepId", PrimaryKey = "ProcessID",
            PrimaryName = "ProcessName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Step)]
        [NCReadOnly]
        public EntityRef CurrentStepRef { get; set; }

        [NCExcludeFromSave]
        [NCReportField(Include=true, Formula = "CASE WHEN {TA}.WOStatus > 6 THEN 1 ELSE 0 END")]
        [NCReadOnly]
        [NCCalculatedField("CASE WHEN tblWorkOrder.WOStatus > 6 THEN 1 ELSE 0 END ")]
        public bool IsClosed { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool CanProcess { get { return this.StatusType <= StatusTypeEnum.InProduction; } }

        #endregion

        #region constructors

        /// <summary>
        /// Sets TranType and AppSession before Initialize. Because Initialize never assigns Date,
        /// nothing is marked dirty even though the session is already attached.
        /// </summary>
        public WorkOrderBase(SessionInfo session, RecordTypeEnum tranType)
        {
            TranType = tranType;
            AppSession = session;
            Initialize();
        }

        /// <summary>
        /// Leaves AppSession null, so IsLoaded is false and every service-backed method needs a
        /// session assigned first.
        /// </summary>
        public WorkOrderBase()
        {
            Initialize();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Fills header fields from an item: ItemRef, custom fields copied from the item, a promise
        /// date pushed out by an assembly's make time, and BOM instructions when the
        /// AutoFillBOMInst preference is on. Nothing is saved here.
        /// </summary>
        public void ApplyItem(int itemId)
        {
            // Declared dynamic because it is replaced by an AssemblyItemService or a
            // JobItemService after the item type is read, and Load is then called on whichever
            // service it holds.
            dynamic itemService = new ItemService(AppSession);

            CompanyPrefService compService = new CompanyPrefService(AppSession);
            // The preference defaults to true when it is not set.
            dynamic isInst = compService.GetPrefValue("AutoFillBOMInst", typeof(Boolean), true);

            ItemTypeEnum itemKind = itemService.GetItemType(itemId);
            if (itemKind == ItemTypeEnum.Assembly)
            {
                itemService = new AssemblyItemService(AppSession);
            }
            else
            {
                itemService = new JobItemService(AppSession);
            }

            // Returns an AssemblyItem for assemblies, which is what the cast below expects.
            var item = itemService.Load(itemId);

            this.ItemRef = new EntityRef() { Id = itemId, Description = item.Description, Name = item.FullName };
            CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
            // The schema must be loaded before SetupCustomFields builds empty fields, which the
            // item's values are then copied into.
            List<CustomFieldDefinition> customFieldDefinitions = customFieldService.LoadCustomFieldSchema(true, this.CustomFieldTable);
            CustomFields = customFieldService.SetupCustomFields(CustomFieldTable, customFieldDefinitions);

            // Copy the item custom fields to the WorkOrder or Disassembly.
            customFieldService.ObjectCopyCustomFields(item.CustomFields, CustomFields, item.CustomFieldTable, CustomFieldTable);

            if (itemKind == ItemTypeEnum.Assembly)
            {
                AssemblyItem a = (AssemblyItem)item;
                if (a.MakeTime.HasValue)
                {
                    // Adds the make time in days to whatever PromiseDate already holds. For
                    // example, day 10 with a make time of 3 becomes day 13, and a second call
                    // would add 3 more days.
                    this.PromiseDate = this.PromiseDate.AddDays(Convert.ToDouble(a.MakeTime.Value));
                }
            }

            // The BOM is loaded whether or not the preference is on; only the copy of instructions
            // depends on it.
            BOMService bomService = new BOMService(AppSession);
            FenneNix.BOM bom = bomService.LoadByItemId(itemId);
            if (isInst)
            {
                Instructions = bom.Instructions;
            }
        }

        /// <summary>
        /// Builds the whole document from the item's bill of materials, then saves it. The sequence
        /// is: resolve the variant style, copy custom fields, set the default status, read BOM rows
        /// into steps and components, set the location, apply style alternates and configured BOM
        /// swaps, assign DocNo, save everything, and optionally allocate. ItemRef, QuantityOrdered
        /// and TranType must be set first.
        /// </summary>
        public void LoadBomAndSave(LinkedWO linkedWO = null)
        {
            if (ItemRef == null || ItemRef.Id == 0)
            {
                throw new KeyNotFoundException();
            }

            int itemId = ItemRef.Id;
            ItemService itemService = new ItemService(AppSession);

            int variantStyleId = 0;
            // For a variant, the BOM and custom fields come from its style item while ItemRef
            // keeps the variant. For example, ItemRef 42 in style 40 reads the BOM of item 40.
            variantStyleId = itemService.GetVariantItemStyleId(ItemRef.Id);
            if (variantStyleId != 0 && itemId != variantStyleId)
            {
                itemId = variantStyleId;
            }

            Item item = itemService.Load(itemId);
            CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
            List<CustomFieldDefinition> customFieldDefinitions = customFieldService.LoadCustomFieldSchema(true, this.CustomFieldTable);
            // The component and item schemas are loaded once here so that each BOM row in the loop
            // can reuse them.
            List<CustomFieldDefinition> customFieldDefinitionsForComponent = customFieldService.LoadCustomFieldSchema(true, "tblWOComponent");
            List<CustomFieldDefinition> customFieldDefinitionsForItem = customFieldService.LoadCustomFieldSchema(true, "ItemInventory");

            CustomFields = customFieldService.SetupCustomFields("tblWorkOrder", customFieldDefinitions);
            customFieldService.ObjectCopyCustomFields(item.CustomFields, CustomFields, "ItemInventory", "tblWorkOrder");            

            // Only a link to a sales order line copies that line's custom fields. They are copied
            // after the item's, so they win where both have a field. The line is found by the
            // target's DocNo, TranType and line number.
            if (linkedWO != null && linkedWO.TargetInfo.TranType == RecordTypeEnum.SalesOrder)
            {
                dynamic salesOrderService = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
                List<FilterField> salesOrderLineFilter = new List<FilterField>();
                salesOrderLineFilter.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = linkedWO.TargetInfo.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                salesOrderLineFilter.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = String.Format("{0}", (int)linkedWO.TargetInfo.TranType), FieldType = DataTypeEnum.ncInt });
                salesOrderLineFilter.Add(new FilterField() { IsHidden = true, PropertyName = "LineNo", FilterValueArray = linkedWO.TargetInfo.LineNoOrStepId.ToString(), FieldType = DataTypeEnum.ncInt });
                dynamic slo = salesOrderService.Load(salesOrderLineFilter);

                if (slo.Id != null)
                {
                    customFieldService.ObjectCopyCustomFields(slo.CustomFields, CustomFields, slo.CustomFieldTable, CustomFieldTable);
                }
            }

            // Every new step starts with the default status for this TranType, and the header
            // takes the same status. StatusType and WOStatus are kept equal.
            DocStatusService statusService = new DocStatusService(AppSession);
            DocStatus status = statusService.LoadDefault(TranType);
            StatusRef = new EntityRef() { Id = status.Id, Name = status.Name };
            StatusType = status.StatusType;
            WOStatus = StatusType;

            // currentStepId groups consecutive rows into one step. The component line counter i
            // starts at 1 and runs across all steps, so line numbers are unique within the
            // document.
            int currentStepId = 0;
            short i = 1;
            WorkOrderStep wos = null;
            WorkOrderComponent wocomp = null;
            DBConn db = AppSession.GetDBContext();

            // Each reader row carries step columns and, optionally, component columns. A new step
            // starts whenever ProcessID differs from the previous row, so the rows of one step
            // must arrive together.
            string sql = "exec sp_LoadBOM_ELVODEX " + itemId;
            System.Data.SqlClient.SqlDataReader dr = null;
            try
            {
                dr = db.ExecReader(sql);
                while (dr.Read())
                {
                    // Rows with no BOMProcessID are skipped entirely.
                    if (Convert.IsDBNull(dr["BOMProcessID"]) == false)
                    {
                        int newStepId = DBFunc.DBInt32Value(dr, "ProcessID", 0);
                        // For example, rows with ProcessID 5, 5, 7 create two steps, and the
                        // second row's component joins the first step.
                        if (newStepId != currentStepId)
                        {
                            wos = new WorkOrderStep()
                            {
                                StepNo = DBFunc.DBInt16Value(dr, "DisplayOrder", 0),
                                StatusRef = new EntityRef() { Id = status.Id, Name = status.Name },
                                StatusType = status.StatusType,
                                ActualTimeToComplete = null,
                                StartDateTime=null,
                                FinishedDateTime=null,
                                Note = String.Empty,
                                BudgetedTimeToComplete = DBFunc.DBDecimalValue(dr, "TimeToComplete", 0M),
                                UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "TimeUOMID", 0), Name = DBFunc.DBStringValue(dr, "StepUOM", "") },
                                StepRef = new EntityRef()
                                {
                                    Id = DBFunc.DBInt32Value(dr, "ProcessID", 0),
                                    Name = DBFunc.DBStringValue(dr, "ProcessName", ""),
                                    Description = DBFunc.DBStringValue(dr, "ProcessDescription", "")
                                },
                                LocationRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "LocationID", 0), Name = DBFunc.DBStringValue(dr, "StepLoc", "") }                               
                            };

                            // Instructions is overwritten each time a new step starts, so the
                            // value from the last step's first row is kept.
                            Instructions = DBFunc.DBStringValue(dr, "BOMInstructions", "");
                            this.Steps.Add(wos);
                            currentStepId = newStepId;
                        }

                        // A row with a step but no component item creates or continues the step
                        // without adding a line.
                        if (Convert.IsDBNull(dr["CompItemID"]) == false)
                        {
                            //Regular Component.
                            wocomp = new WorkOrderComponent()
                            {
                                ItemRef = new EntityRef()
                                {
                                    Id = DBFunc.DBInt32Value(dr, "CompItemID", 0),
                                    Name = DBFunc.DBStringValue(dr, "CompName", ""),
                                    Description = DBFunc.DBStringValue(dr, "CompPurchaseDescription", "")
                                },
                                IsCosted = DBFunc.DBBoolValue(dr, "IsCosted", false),
                                IsOneTime = DBFunc.DBBoolValue(dr, "IsOneTime", false),
                                LineNo = i,
                                Description = DBFunc.DBStringValue(dr, "CompDescription", ""),
                                ItemType = (ItemTypeEnum)Enum.Parse(typeof(ItemTypeEnum), DBFunc.DBStringValue(dr, "NCItemTypeID", "")),
                                DefaultBinId = DBFunc.DBInt32Value(dr, "DefaultBin", 0)
                            };

                            // Because && binds before ||, a work order keeps every component,
                            // while a disassembly keeps only quantity-tracked components. Rows
                            // that are skipped neither add a line nor advance i.
                            if (wocomp.ItemType.IsTrackQuantityType() && TranType == RecordTypeEnum.Disassembly
                                || TranType == RecordTypeEnum.WorkOrder)
                            {
                                wocomp.CustomFields = customFieldService.SetupCustomFields(wocomp.CustomFieldTable, customFieldDefinitionsForComponent);
                                List<CustomFieldData> customFieldsForComponentItem = customFieldService.PopulateCustomField(dr, "ItemInventory", customFieldDefinitionsForItem);
                                customFieldService.ObjectCopyCustomFields(customFieldsForComponentItem, wocomp.CustomFields, "ItemInventory", wocomp.CustomFieldTable);

                                // When the BOM row has a usage unit, that unit and its factor are
                                // used; otherwise the item's default unit is used with a factor of
                                // 1.
                                if (Convert.IsDBNull(dr["UseUOMID"]) == false)
                                {
                                    wocomp.UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "UseUOMID", 0), Name = DBFunc.DBStringValue(dr, "UseUOM", "") };
                                    wocomp.UomConversionRate = DBFunc.DBDecimalValue(dr, "UseFactor", 1M);
                                }
                                else
                                {
                                    wocomp.UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "CompDefaultUOMID", 0), Name = DBFunc.DBStringValue(dr, "DefUOM", "") };
                                    wocomp.UomConversionRate = 1M;
                                }

                                // Cost and quantity per are converted into the chosen unit through
                                // the conversion rate.
                                wocomp.StdCost = wocomp.UomConversionRate.GetDisplayAmount(DBFunc.DBDecimalValue(dr, "CostPer", 0M));
                                wocomp.QuantityPer = wocomp.UomConversionRate.GetDisplayQty(DBFunc.DBDecimalValue(dr, "QuantityPer", 0M));

                                // One-time components need their per quantity once. Other
                                // components scale with the order: 0.5 per unit × 8 ordered = 4
                                // required.
                                if (wocomp.IsOneTime)
                                    wocomp.QuantityRequired = wocomp.QuantityPer;
                                else
                                    wocomp.QuantityRequired = wocomp.QuantityPer * this.QuantityOrdered;

                                wocomp.Quantity = wocomp.UomConversionRate.GetDisplayQty(wocomp.Quantity);
                                // Kept so that style alternates and configured BOM swaps can find
                                // this line again.
                                wocomp.BomComponentId = DBFunc.DBInt32Value(dr, "BOMComponentID", 0);

                                wos.Components.Add(wocomp);
                                i++;

                            }

                        }

                    }
                }
            }
            finally
            {
                // The reader and the connection are closed even when reading a row throws, such as
                // when Enum.Parse rejects an item type.
                if (dr != null)
                {
                    dr.Close();
                }

                DBFunc.HandleCloseConnection(db);
            }

            // The header starts at the first step's location; with no steps it falls back to the
            // system default location.
            if (Steps.Count > 0)
            {
                WorkOrderStep firstStep = Steps.First();
                LocationRef = new EntityRef() { Id = firstStep.LocationRef.Id, Name = firstStep.LocationRef.Name };
            }
            else
            {
                Location location = new LocationService(AppSession).Load(SystemConsts.DefaultLocation);
                LocationRef = new EntityRef() { Id = location.Id, Name = location.Name };
            }

            // Now take care of alternatives.
            BOMComponentStyleAlternateService bomCompStyleAltService = new BOMComponentStyleAlternateService(AppSession);
            // Alternates are looked up by ItemRef.Id, not by the resolved style id used to read
            // the BOM.
            foreach (BOMComponentStyleAlternate alt in bomCompStyleAltService.GetListByItemId(this.ItemRef.Id))
            {
                // Only the first component with the matching BOM component id, across all steps,
                // is changed.
                WorkOrderComponent final = Steps.SelectMany(s => s.Components.Where(c => c.BomComponentId == alt.BomCompId)).FirstOrDefault();
                if (final != null)
                {
                    // Is there a new item assigned?
                    if (alt.AlternateItemRef != null && alt.AlternateItemRef.Id != 0)
                    {
                        // Only the item id is replaced; the name, description, unit and cost stay
                        // as the BOM set them.
                        final.ItemRef.Id = alt.AlternateItemRef.Id;

                    }

                    // Are we changing the Qty per?
                    if (alt.AlternateQuantityPer != 0M)
                    {
                        // The required quantity is recomputed the same way as during the BOM read,
                        // for example 3 per unit × 4 ordered = 12.
                        final.QuantityPer = alt.AlternateQuantityPer;
                        if (final.IsOneTime)
                            final.QuantityRequired = final.QuantityPer;
                        else
                            final.QuantityRequired = final.QuantityPer * this.QuantityOrdered;
                    }

                }

            }
            
            // Runs after alternates, so configured sales order values override any alternate for
            // the same component.
            if (linkedWO != null && linkedWO.IsConfigBOM)
            {
                SwapConfigBomComponents(linkedWO, db);
            }


            DocNoHelper docNoHelper = new DocNoHelper(AppSession);
            // The number is taken before saving, and SaveAllFromBOM calls RunAfterSaveProcs(true),
            // which records it as used.
            DocNo = docNoHelper.GetDocNo(true, 0, TranType);


            // Writes the header, every step and every component in one pass; the ids assigned
            // there are needed by Allocate.
            SaveAllFromBOM();
            
            if (TranType == RecordTypeEnum.WorkOrder)
            {
                // auto allocate
                CompanyPrefService compPrefService = new CompanyPrefService(AppSession);
                // Auto-allocation applies only to work orders, and its preference defaults to
                // false.
                dynamic autoAllocateWOOnCreate = compPrefService.GetPrefValue("AutoAllocateWOOnCreate", typeof(Boolean), false);

                if (autoAllocateWOOnCreate)
                {
                    Allocate();
                }
            }
        }

        /// <summary>
        /// A stepId of 0 allocates every step; any other value allocates only the step with that
        /// id. Fills run first for all chosen steps, then step statuses are checked, then, unless
        /// updateStatus is false, the header status is updated. FinishAll passes false and updates
        /// the header itself.
        /// </summary>
        public void Allocate(int stepId=0, bool updateStatus=true)
        {
            _reloadSteps = false;
            _reloadComponents = true;
            
            // Allocate inventory
            foreach (WorkOrderStep step in Steps)
            {
                if ((stepId != 0 && step.Id == stepId) || stepId == 0)
                {
                    foreach (WorkOrderComponent comp in step.Components)
                    {
                        // The result is not used. A shortfall leaves QuantityRemaining above 0,
                        // which keeps the step out of Ready in the next loop.
                        var result = AttemptToFill(comp, step.LocationRef.Id, comp.QuantityRemaining); 
                    }
                }
            }

            // Update step stauses per allocation.
            foreach (WorkOrderStep step in Steps)
            {
                if ((stepId != 0 && step.Id == stepId) || stepId == 0)
                {
                    this.UpdateStepStatusAfterAllocation(step);
                }
            }

            if (updateStatus)
            {
                this.UpdateWorkOrderStatusInDB();
            }
        }

        /// <summary>
        /// Overwrites BOM components with the component choices saved on the linked sales order
        /// line, matched by BOM component id. It runs from LoadBomAndSave after alternates are
        /// applied.
        /// </summary>
        private void SwapConfigBomComponents(LinkedWO linkedWO, DBConn db)
        {
            List<ConfigBOM> configBOM = new List<ConfigBOM>();

            // The using block disposes db.Connection when the read ends.
            using (db.Connection)
            {
                // Selects the configuration rows for the sales order number, its transaction type,
                // the linked item and the line's display order.
                string sql = String.Format("SELECT tblSalesOrderItemBOMConfig.* FROM " + " tblSalesOrderItemBOMConfig " +
                    " WHERE SOISOID = {0} AND SOISOTranTypeID = {1} "
                    + " AND SOIItemID = {2} AND SOIDisplayOrder = {3}",
                    linkedWO.TargetInfo.DocNo, (int)linkedWO.TargetInfo.TranType, linkedWO.ItemRef.Id,
                    linkedWO.TargetInfo.LineNoOrStepId);

                using (System.Data.SqlClient.SqlDataReader reader = db.ExecReader(sql))
                {
                    while (reader.Read())
                    {
                        ConfigBOM c = new ConfigBOM()
                        {
                            BOMComponentId = DBFunc.DBInt32Value(reader, "BOMCompID", 0),
                            ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(reader, "ItemID", 0) },
                            Quantity = DBFunc.DBDecimalValue(reader, "Qty", 0M),
                            StdCost = DBFunc.DBDecimalValue(reader, "SOIStdCost", 0M)
                        };

                        configBOM.Add(c);
                    }
                }
            }


            foreach (ConfigBOM config in configBOM)
            {
                // Only the first component with that BOM component id is changed; configuration
                // rows with no match are ignored.
                WorkOrderComponent comp = Steps.SelectMany(s => s.Components.Where(c => c.BomComponentId == config.BOMComponentId)).FirstOrDefault();  
                
                if(comp != null)
                {
                    comp.ItemRef.Id = config.ItemRef.Id;
                    // The configured quantity is the total required. For example, 10 required with
                    // 4 ordered gives a quantity per of 2.5 at a rate of 1. A QuantityOrdered of 0
                    // makes the decimal division throw.
                    comp.QuantityRequired = comp.UomConversionRate.GetDisplayQty(config.Quantity);
                    comp.QuantityPer = comp.QuantityRequired / this.QuantityOrdered;
                    comp.StdCost = comp.UomConversionRate.GetDisplayAmount(config.StdCost.Value);
                }

            }

        }

        /// <summary>
        /// Moves a step to the default Ready status once all of its components are fully allocated.
        /// Steps already at Ready or beyond are left alone, and the
        /// ChangeWOStatusToReadyWhenAllocated preference, true by default, can turn this off.
        /// </summary>
        internal void UpdateStepStatusAfterAllocation(WorkOrderStep step, DBConn db=null)
        {
            CompanyPrefService compService = new CompanyPrefService(AppSession);
            dynamic changeStatusToReady = compService.GetPrefValue("ChangeWOStatusToReadyWhenAllocated", typeof(Boolean), true);

            if (changeStatusToReady == false)
                return;
 
            DocStatusService statusService = new DocStatusService(AppSession);
            if (step.StatusType < StatusTypeEnum.Ready) // Not yet in production or closed.
            {
                bool readyForProduction = true;
                // A step with no components counts as ready, because the loop never clears the
                // flag.
                foreach (WorkOrderComponent wc in step.Components)
                {
                    if (wc.QuantityRemaining > 0)
                    {
                        readyForProduction = false;
                        break;
                    }
                }

                if (readyForProduction)
                {
                    _reloadSteps = true;
                    DocStatus newStatus = statusService.LoadDefault(TranType, StatusTypeEnum.Ready);
                    UpdateWOStepStatusInDB(step, newStatus, db);
                }
            }
        }

        /// <summary>
        /// Writes a step's status fields through the step service. When a status is given, it is
        /// first applied to the step in memory, with WOPStatus mirroring StatusType. Passing db
        /// makes the write share the caller's connection. step.StatusRef must be non-null.
        /// </summary>
        internal void UpdateWOStepStatusInDB(WorkOrderStep step, DocStatus status = null, DBConn db=null)
        {
            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
            if (db != null)
            {
                woStepService.DB = db;
            }

            if (status != null)
            {
                step.StatusRef = new EntityRef() { Id = status.Id, Name = status.Name };
                step.StatusType = status.StatusType;
                step.WOPStatus = step.StatusType;
            }

            // Start and finish times are written with the status, so date changes made by
            // ChangeStatus are saved together with it.
            var fields = new Dictionary<string, object>();
            fields.Add("StatusRef", step.StatusRef.Id);
            fields.Add("WOPStatus", (int)step.StatusType);
            fields.Add("StartDateTime", step.StartDateTime);
            fields.Add("FinishedDateTime", step.FinishedDateTime);
            woStepService.UpdateMultiple(step.Id, fields);
        }

        /// <summary>
        /// Makes the header status follow the current step. If the step's status differs from the
        /// header's, or forceUpdate is set, it saves the header status, current step and posting
        /// date; queues the document for accounting sync or sync deletion; moves a fully finished
        /// document to the default History status; raises status-change alerts; and, when
        /// updateLedger is set, refreshes availability and the ledger.
        /// </summary>
        internal void UpdateWorkOrderStatusInDB(DBConn db=null, bool updateLedger=true, bool forceUpdate=false)
        {
            // Resolved by TranType, so work orders and disassemblies each save through their own
            // service.
            dynamic workOrderService = DataServiceHelper.GetService(TranType, AppSession);
            if (db != null)
            {
                workOrderService.DB = db;
            }

            // Needs at least one step, because GetCurrentStep returns null when Steps is empty.
            WorkOrderStep step = GetCurrentStep();
            // A step without a status gets one from WorkOrderHelper and is saved before its status
            // is compared with the header's.
            if(step.StatusRef == null)
            {
                WorkOrderHelper.UpdateStepStatusIfNecessary(step, AppSession, TranType);
                UpdateWOStepStatusInDB(step);
            }

            if(step.StatusRef.Id != StatusRef.Id || forceUpdate)
            {
                StatusRef = step.StatusRef;
                StatusType = step.StatusType;
                WOStatus = StatusType; 
                
                // The document counts as posted only when every step has a finish time. In that
                // case GetCurrentStep returned the last step, so its finish time becomes the
                // posting date; otherwise the posting date is cleared.
                if (Steps.Where(s => s.FinishedDateTime == null).Count() == 0)
                {
                    PostingDate = step.FinishedDateTime;
                }
                else
                {
                    PostingDate = null;
                }

                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("StatusRef", this.StatusRef.Id);
                fields.Add("WOStatus", (int)this.StatusType);
                fields.Add("CurrentStepRef", step.StepRef.Id);
                fields.Add("PostingDate", PostingDate);

                // Update closed date.
                ClosedDate = PostingDate;

                // Writes status, status type, current step and posting date in one update.
                workOrderService.UpdateMultiple(Id, fields);

                // if integration then add to Queue
                bool added = false;
                // With posting to accounting on and sync not prevented, a posted document is
                // queued for sync and an unposted one is queued for deletion. Without sync, being
                // posted alone sets added.
                if (AppSession.PostInventoryToAccounting && !IntegrationRef.PreventSync)
                {

                    FenneNix.Synchronization.SyncQueueService syncQueueService = new FenneNix.Synchronization.SyncQueueService(AppSession);
                    syncQueueService.DB = db;

                    if (PostingDate.HasValue)
                    {
                        syncQueueService.AddToSyncQ(this);
                        added = true;
                    }
                    else
                    {
                        syncQueueService.AddToSyncQForDeletion(this);
                    }
                }
                else
                {
                    if (PostingDate.HasValue)
                    {
                        added = true;
                    }
                }

                // A posted document goes straight on to the default History status. The same field
                // set is written again with only the two status entries replaced.
                if (added)
                {
                    // Now that all were processed by queue move to History status if needed
                    DocStatusService docStatusService = new DocStatusService(AppSession);
                    docStatusService.DB = db;

                    DocStatus defaultStatus = docStatusService.LoadDefault(TranType, StatusTypeEnum.History);
                    fields["WOStatus"] = (int)defaultStatus.StatusType;
                    fields["StatusRef"] = defaultStatus.Id;

                    StatusRef = new EntityRef() { Id = defaultStatus.Id, Name = defaultStatus.Name };
                    StatusType = defaultStatus.StatusType;
                    workOrderService.UpdateMultiple(Id, fields);
                }

                // The alert task gets its own copy of the session. It tests the runtime type and
                // casts anything that is not a WorkOrder to Disassembly.
                SessionInfo session_Clone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    AlertService alertService = new AlertService(session_Clone);

                    if (this is WorkOrder)
                    {

                        alertService.ProcessAlert<WorkOrder>((WorkOrder)this, RecordTypeEnum.WorkOrder, RunAlertAfterEnum.ChangeStatus);
                    }
                    else
                    {
                        alertService.ProcessAlert<Disassembly>((Disassembly)this, RecordTypeEnum.Disassembly, RunAlertAfterEnum.ChangeStatus);
                    }

                });

                // Availability and the ledger are refreshed for the finished item and for the
                // quantity-tracked components of the current step only.
                if (updateLedger)
                {

                    var items = new List<int>();
                    items.Add(ItemRef.Id);
                    items.AddRange(step.Components.Where(s => s.ItemType.IsTrackQuantityType()).Select(s => s.ItemRef.Id));
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone, items.ToArray());

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                            inventoryLedgerService.UpdateStatus(this, step, true);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Changes one step's status and everything that depends on it: step order, start and
        /// finish times, moving finished goods to the next step's location, the saved step, the
        /// header status (unless isAll) and the ledger. isChangedFromHeader marks changes driven by
        /// the header, which skip reordering. isAll means the caller updates the header once after
        /// changing many steps.
        /// </summary>
        public void ChangeStatus(WorkOrderStep step, int newStatusId, bool isChangedFromHeader = false
            , bool isAll=false, DBConn db=null)
        {

            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.DocIsReadOnly);
            }

            // Both reload flags start cleared, and the branches below set them again when steps
            // change.
            _reloadSteps = false;
            _reloadComponents = false;
            
            // Load new status
            DocStatusService statusService = new DocStatusService(AppSession);

            // A connection from the caller is used as is; otherwise a new one is opened. Either
            // way the finally block closes it.
            if (db == null)
            {
                db = AppSession.GetDBContext();
            }
            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
            woStepService.DB = db;

            // A step with no recorded previous status is treated as coming from Waiting. Choosing
            // the status it already had returns before anything is loaded or saved.
            StatusTypeEnum oldStatusType = StatusTypeEnum.Waiting;
            if (step._oldStatusId.HasValue)
            {
                if (step._oldStatusId.Value == newStatusId)
                {
                    return;
                }
                else
                {
                    oldStatusType = statusService.Load(step._oldStatusId.Value).StatusType;
                }
            }

            DocStatus newStatus = statusService.Load(newStatusId);

            if (isChangedFromHeader)
            {
                _reloadSteps = true;
            }

            int? oldBin = null;
            int? newBin = null;
            // A header with no location takes the step's location, which the finished-goods move
            // compares against.
            if (LocationRef == null)
            {
                LocationRef = step.LocationRef;
            }

            try
            {
                // Reordering, date handling and moving stock run only when the status type
                // actually changes; the step is saved in either case.
                if (newStatus.StatusType != oldStatusType)
                {
                    
                    WorkOrderService woService = new WorkOrderService(AppSession);
                    woService.DB = db;

                    //Ensure that custom steps get replaced in order, so calculate gapp.
                    if (newStatus.StatusType < StatusTypeEnum.Closed && !isChangedFromHeader)
                    {
                        // Reopening a step moves it in front of the first earlier open step. For
                        // example, with A(1, closed), B(2, open) and C(3, closed), reopening C
                        // gives A, C, B, and only C and B get new StepNo values.
                        WorkOrderStep findStep = Steps.Where(s => s.StepNo < step.StepNo && s.StatusType < StatusTypeEnum.Closed).FirstOrDefault();
                        if (findStep != null)
                        {
                            int stepNo = Steps.IndexOf(step);
                            int switchTarget = Steps.IndexOf(findStep);
                            Steps.RemoveAt(stepNo);
                            if(switchTarget > stepNo)
                            {
                                // The removal has already shifted later items down by one, so a
                                // target index after the removed position is reduced to match.
                                switchTarget = switchTarget - 1;
                            }
                            Steps.Insert(switchTarget, step);

                            // Step numbers are rewritten as 1 to n in list order, and only steps
                            // whose number changes are saved.
                            short gapp = 1;
                            foreach (WorkOrderStep s in Steps)
                            {
                                if (s.StepNo != gapp)
                                {
                                    s.StepNo = gapp;
                                    woStepService.UpdateSingle(s.Id, s.StepNo, "StepNo");
                                }
                                gapp++;

                            }

                            _reloadSteps = true;
                        }
                    }

                    // If we attempt to finish the WO check we've produced something first
                    if (Quantity == 0 && (int)newStatus.StatusType > (int)StatusTypeEnum.InProduction && Steps.Where(s => s.FinishedDateTime == null && s.Id != step.Id).Count() == 0)
                    {
                        // Reached when the new status is past InProduction, every other step is
                        // finished and nothing has been produced. For example, finishing the third
                        // of three steps with Quantity 0 throws.
                        throw new UIException(ValidationErrors.AttemptFinishWOWithNoQtyProduced);
                    }

                    // Handle date fields
                    DateIntervalInfo dateIntInfo = new DateIntervalInfo(AppSession);
                    // Any status past Waiting keeps an existing start time or sets one, and a
                    // status past InProduction stamps the finish time each time. Waiting or lower
                    // clears both, and GetCurrentStep and the posting-date logic then treat the
                    // step as unfinished.
                    if ((int)newStatus.StatusType > (int)StatusTypeEnum.Waiting)
                    {
                        // Logic says if we have a start date don't change it, otherwise change it.
                        if (!step.StartDateTime.HasValue)
                        {
                            step.StartDateTime = dateIntInfo.GetInProductionDateAndTime(this);
                        }

                        if ((int)newStatus.StatusType > (int)StatusTypeEnum.InProduction)
                        {
                            step.FinishedDateTime = dateIntInfo.GetInProductionDateAndTime(this);
                        }
                        else
                        {
                            step.FinishedDateTime = null;
                        }
                    }
                    else
                    {
                        step.StartDateTime = null;
                        step.FinishedDateTime = null;
                    }

                    // If we are selecting a status that says we are finished with this step, check for our next step location, and if it's different
                    // to ours, move fg to the step.
                    if (Steps.Count > 1 && newStatus.StatusType == StatusTypeEnum.Finished)
                    {
                        // The next open step is the first one in list order with a higher StepNo.
                        // Stock moves only if that step's location differs from the header's,
                        // something has been produced and the finished item is quantity-tracked.
                        WorkOrderStep findStep = Steps.Where(s => s.StepNo > step.StepNo && s.StatusType < StatusTypeEnum.Closed).FirstOrDefault();
                        if (findStep != null)
                        {
                            if (findStep.LocationRef.Id != LocationRef.Id && Quantity > 0 && ItemType.IsTrackQuantityType())
                            {
                                GetAndPopulateFillBin(this, 0, 0, 0, AppSession, db);
                                if (Bins.Count > 0)
                                {
                                    ItemService itemService = new ItemService(AppSession);
                                    // A bin can appear in several fill rows, one per lot or
                                    // serial, so each distinct bin's rows are moved only once.
                                    List<int> binsChanged = new List<int>(); // need to track them because of more than one lot/serial per bin
                                    // Stock goes to the finished item's default bin at the next
                                    // step's location, and newBin being set later triggers the
                                    // background availability refresh and ledger move.
                                    newBin = itemService.GetDefaultBinId(ItemRef.Id, findStep.LocationRef.Id);

                                    foreach (FillBin fb in Bins)
                                    {
                                        oldBin = fb.BinRef.Id;
                                        if (binsChanged.Where(b=>b== oldBin).Count() == 0)
                                        {
                                            binsChanged.Add(oldBin.Value);

                                            // Moves the document's lot rows for the finished item
                                            // out of the old bin, matching item, transaction type,
                                            // document number, a first reference of 0 and the old
                                            // bin.
                                            string sql = String.Format("UPDATE [tblItemLot] SET  [ItemLotBinID] = {0}"
                                                    + " WHERE [ItemLotItemID] = {1} and [ItemLotTxnTypeID] = {2} and [ItemLotSourceID] = {3} and [ItemLotRefNo1] = {4} and [ItemLotBinID] = {5} "
                                                    , newBin.Value, ItemRef.Id, (int)this.TranType, this.DocNo, 0, oldBin.Value);

                                            db.ExecNonQuery(sql);

                                            if (InventoryThreadHelper.DoLedger(AppSession))
                                            {
                                                WipService wipService = new WipService(AppSession);
                                                wipService.UpdateWipStep(this, step, oldBin.Value, fb.Quantity);
                                            }
                                        }
                                    }
                                }

                                // Saves the header's current LocationRef id as its location.
                                woService.UpdateSingle(this.Id, LocationRef.Id, "LocationRef");

                            }
                        }
                    }
                }

                // Saved even when the type did not change, so a new status with the same type
                // still replaces the stored status.
                UpdateWOStepStatusInDB(step, newStatus, db);

                // With isAll set, FinishAll or Restart updates the header once after their loops
                // instead.
                if (!isAll)
                {
                    UpdateWorkOrderStatusInDB(db, false);
                }

                // Ledger work runs only for a real type change outside a bulk change. A
                // finished-goods move, shown by newBin, also refreshes availability and moves the
                // finished goods in the ledger.
                if (newStatus.StatusType != oldStatusType && !isAll)
                {
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if(newBin != null)
                        {
                            InventoryThreadHelper.RecalcAvailWithParam(ItemRef.Id, sessionClone);
                        }

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                            if (newBin != null)
                            {
                                inventoryLedgerService.MoveFGAfterStepChangeLocation(this, newBin.Value);
                            }
                            inventoryLedgerService.UpdateStatus(this, step, false); 
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Just in case
                throw ex;
            }
            finally
            {
                // HandleCloseConnection runs on the connection whether it was opened here or
                // passed in.
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// Applies one status to every step that is still open. History is not set on steps
        /// directly: they get the default Finished status, and the header later reaches History
        /// through UpdateWorkOrderStatusInDB. The steps are allocated first, without a header
        /// update, and the header is updated once at the end.
        /// </summary>
        public void FinishAll(int statusId)
        {
            DocStatusService statusService = new DocStatusService(AppSession);
            StatusTypeEnum newStatusType = statusService.Load(statusId).StatusType;
            StatusTypeEnum oldStatusType = this.StatusType;

            int newStatusIdToSet = statusId;
            if (newStatusType == StatusTypeEnum.History)
            {
                newStatusIdToSet = statusService.LoadDefault(this.TranType, StatusTypeEnum.Finished).Id;
            }

            this.Allocate(0, false);

            // Steps at Closed or beyond keep their status.
            foreach (WorkOrderStep step in this.Steps.Where(s => (int)s.StatusType < (int)StatusTypeEnum.Closed))
            {
                ChangeStatus(step, newStatusIdToSet, true, true); 
            }

            // Going from Finished to History changes no inventory, so the ledger refresh is
            // skipped in exactly that case.
            bool makeITChange = !(newStatusType == StatusTypeEnum.History && oldStatusType == StatusTypeEnum.Finished);
            UpdateWorkOrderStatusInDB(null, makeITChange); 
        }
        
        /// <summary>
        /// Changes every step to the given status. Moving to a Waiting status first removes all
        /// stock from the document: the finished item's fill bins or lots, tracked components' fill
        /// bins or lots, and untracked components' quantities, which are set to 0. The header is
        /// updated once at the end.
        /// </summary>
        public void Restart(int statusId)
        {
            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.DocIsReadOnly);
            }

            DocStatusService statusService = new DocStatusService(AppSession);
            DocStatus newStatus = statusService.Load(statusId);
            DBConn dbRestart = AppSession.GetDBContext();

            List<FillBin> fillBinsToDelete = new List<FillBin>();

            try
            {
                if (newStatus.StatusType == StatusTypeEnum.Waiting)
                {
                    // remove all inventory from the item
                    if (ItemType.IsTrackQuantityType())
                    {
                        // The same list is reused: it is filled with the finished item's bins here
                        // and cleared before each component.
                        GetAndPopulateFillBin(this, 0, 0, 0, AppSession, dbRestart);
                        fillBinsToDelete.AddRange(Bins);

                        foreach (FillBin b in fillBinsToDelete)
                        {
                            if (TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial lot in b.LotOrSerials)
                                {
                                    this.DeleteFillLotOrSerial(AppSession, this, lot.Id, null);
                                }
                            }
                            else
                            {
                                DeleteFillBin(AppSession, this, b.Id);
                            }

                        }
                    }

                    // remove all inventory from components
                    foreach (WorkOrderStep step in Steps)
                    {

                        foreach (WorkOrderComponent comp in step.Components)
                        {
                            if (!comp.ItemType.IsTrackQuantityType())
                            {
                                // An explicit 0 makes SaveWorkOrderComponent set the untracked
                                // component's Quantity to 0, which also removes it from WIP in the
                                // ledger.
                                int qtyAndFac = 0; // ensure it's a qty.
                                this.SaveWorkOrderComponent(comp, null, qtyAndFac);
                            }
                            else
                            {
                                comp.GetAndPopulateFillBin(this, step.StepRef.Id, comp.Id, 0, AppSession, dbRestart);
                                fillBinsToDelete.Clear();
                                fillBinsToDelete.AddRange(comp.Bins);

                                foreach (FillBin b in fillBinsToDelete)
                                {
                                    if (comp.TrackLotOrSerial)
                                    {
                                        foreach (FillLotOrSerial lot in b.LotOrSerials)
                                        {
                                            comp.DeleteFillLotOrSerial(AppSession, this, lot.Id, null);
                                        }
                                    }
                                    else
                                    {
                                        comp.DeleteFillBin(AppSession, this, b.Id);
                                    }
                                }
                            }
                        }
                    }
                }

                // Iterates a copy, because ChangeStatus can remove and insert entries in Steps.
                List<WorkOrderStep> stepsClone = new List<WorkOrderStep>();
                stepsClone.AddRange(Steps);

                foreach (WorkOrderStep step in stepsClone)
                {
                    this.ChangeStatus(step, statusId, true, true);
                }

                this.UpdateWorkOrderStatusInDB();
            }
            finally
            {
                DBFunc.HandleCloseConnection(dbRestart);
            }
        }

        /// <summary>
        /// Among steps that have started, picks the one with the lowest status type. OrderBy is
        /// stable, so ties keep list order. The result is null only when there are no steps.
        /// </summary>
        internal WorkOrderStep GetCurrentStepForValuation()
        {
            // For example, a started step at InProduction and a started step at Finished give the
            // InProduction step.
            var step = this.Steps.Where(s=>s.StartDateTime.HasValue).OrderBy(o => o.StatusType).FirstOrDefault();

            if (step == null)
            {
                // If we have none, return the first one, as the step will presumably be changed later on.  NEVER return null!
                step = this.Steps.FirstOrDefault();
            }

            return step;
        }

        /// <summary>
        /// Returns the first step in list order without a finish time, or the last step when all
        /// are finished, or null when Steps is empty. UpdateWorkOrderStatusInDB and the
        /// posting-date logic depend on this fallback to the last step.
        /// </summary>
        public WorkOrderStep GetCurrentStep()
        {
            //Ignore any custom step, and get the true current step
            var step = this.Steps.Where(s => s.FinishedDateTime == null).FirstOrDefault();

            if (step == null)
            {
                // If we have none, return the last one.
                step = this.Steps.LastOrDefault();
            }
            
            return step;
        }

        /// <summary>
        /// Adds a component to a step in memory only; nothing is saved until
        /// SaveWorkOrderComponent. parentId must be the id of a step in Steps, and the same item
        /// may not appear twice in that step.
        /// </summary>
        public WorkOrderComponent AddWorkOrderComponent(int itemId, int parentId, decimal qty = 1M)
        {
            WorkOrderComponent newItem = new WorkOrderComponent();
            
            WorkOrderStep step = this.Steps.Where(s => s.Id == parentId).FirstOrDefault();
            
            if(step.Components.Where(i=>i.ItemRef.Id == itemId).Count() != 0)
            {
                throw new Exception(ValidationErrors.DuplicateItem);
            }

            PopulateWorkOrderComponent(newItem, step, itemId);
            newItem.QuantityRequired = qty;
            // Quantity per is derived from the total. For example, 6 required with 3 ordered gives
            // 2 per unit at a rate of 1. With nothing ordered, the quantity per stays as
            // PopulateWorkOrderComponent left it.
            if (QuantityOrdered > 0M)
            {
                newItem.QuantityPer = newItem.UomConversionRate.GetDisplayQty( newItem.QuantityRequired / QuantityOrdered);
            }
            // Untracked components have no bins, so the required quantity is also taken as the
            // used quantity.
            if (!newItem.ItemType.IsTrackQuantityType())
            {
                newItem.Quantity = qty;
            }

            step.Components.Add(newItem);

            return newItem;
        }

        /// <summary>
        /// Saves a component, and generalQuantity controls its stock. For an untracked component it
        /// becomes Quantity. For a tracked component without lots or serials, a positive value
        /// edits the one fill bin or creates one in the default bin, and 0 deletes the component's
        /// fill bins for its step. Lot or serial components and a null value leave bins alone. The
        /// method then recomputes the quantity per, saves the line and its dependency, and starts a
        /// ledger update.
        /// </summary>
        public WorkOrderComponent SaveWorkOrderComponent(WorkOrderComponent woComp, DBConn db=null, decimal? generalQuantity=null,
            string[] excludedProperties=null)
        {
            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            WorkOrderComponentService woCompService = new WorkOrderComponentService(AppSession);
            FillBinService fillBinService = new FillBinService(AppSession);
            FillLotOrSerialService fillLotService = new FillLotOrSerialService(AppSession);

            woCompService.DB = db;
            woCompService.ExcludeProperties = excludedProperties;
            fillBinService.DB = db;
            fillLotService.DB = db;

            List<FillBin> newList = new List<FillBin>();
            List<FillBin> deletedList = new List<FillBin>();
            // The owning step is found through WOPID and can be null for a component not in Steps.
            // The zero-quantity branch and the dependency update skip that case.
            WorkOrderStep step = GetStep(woComp);            
            
            try
            {
                int numberBins = 0;


                if (!woComp.ItemType.IsTrackQuantityType() && generalQuantity.HasValue)
                {  
                    woComp.Quantity = generalQuantity.Value;
                }
                else if (!woComp.TrackLotOrSerial)
                {
                    if (generalQuantity.HasValue && generalQuantity > 0)
                    {

                        // Editing through one total quantity works only when there is at most one
                        // bin, so two or more bins raise a user-facing error.
                        numberBins = fillBinService.GetListCount(this, woComp);
                        if (numberBins > 1)
                        {
                            throw new UIException(ValidationErrors.MoreThanOneBinToEdit);
                        }
                        else if (numberBins == 1)
                        {
                            // The bin is identified by document, transaction type, item and a
                            // first reference equal to the step's StepRef id.
                            List<FilterField> filters = new List<FilterField>();
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = woComp.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)woComp.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = woComp.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = step.StepRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });

                            FillBin existingBin = fillBinService.Load(filters);
                            existingBin.Quantity = generalQuantity.Value;

                            // Ensure bin qty is correct
                            if (this.TranType == RecordTypeEnum.WorkOrder)
                            {
                                // Only work orders check the bin quantity before it is saved.
                                woComp.VerifyQuantity(AppSession, this, existingBin, db);
                            }

                            woComp.SaveFillBin(AppSession, db, this, existingBin);
                            newList.Add(existingBin);
                        } 
                        else if (numberBins == 0)
                        {
                            numberBins = 1;
                            // add a new bin
                            FillBin newBin = new FillBin() { BinRef = new EntityRef() { Id = woComp.DefaultBinId } };
                            // Fills in the document and line keys that link the new bin to this
                            // component.
                            fillBinService.PopulateStructure(this, woComp, newBin);
                            newBin.Quantity = generalQuantity.Value;

                            // Ensure bin qty is correct
                            if (this.TranType == RecordTypeEnum.WorkOrder)
                            {
                                woComp.VerifyQuantity(AppSession, this, newBin, db);
                            }

                            woComp.SaveFillBin(AppSession, db, this, newBin);
                            newList.Add(newBin);
                        }
                    }
                    else if (generalQuantity.HasValue && generalQuantity == 0 && step != null)
                    {
                        // Collects the bins before deleting them, so the background task can
                        // remove their ledger entries.
                        List<FilterField> filters = new List<FilterField>();
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = woComp.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)woComp.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = woComp.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = step.StepRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });

                        deletedList.AddRange(fillBinService.List(filters));

                        fillBinService.Delete(woComp.ItemRef.Id, this.TranType, this.DocNo, step.StepRef.Id, woComp.Id, 0, null);
                    }
                }

                // The line service must not save bins again; they were already saved above.
                woComp.Bins = null; // ensure on save we do not resave fillbins.

                // For example, 10 required with 4 ordered gives 2.5 per unit. A one-time
                // component, or a document with nothing ordered, stores 0.
                if (this.QuantityOrdered > 0 && !woComp.IsOneTime)
                {
                    woComp.QuantityPer = woComp.QuantityRequired / QuantityOrdered;
                }
                else
                {
                    woComp.QuantityPer = 0M;
                }

                // The helper calls before the save and the pair after it put the line into saved
                // form for the write and back into display form, so woComp is returned the way
                // callers show it.
                ConversionsHelper.FixFillLineQuantities(woComp, this.TranType, true);

                ConversionsHelper.PrepareLineForSave(woComp, this);

                if (!woComp.ItemType.IsTrackQuantityType())
                {
                    // Value is cost × quantity, negative for a work order and positive for a
                    // disassembly; for example 2.50 × 4 gives -10 on a work order.
                    woComp.ValueAmount = woComp.StdCost * woComp.Quantity * (this.TranType == RecordTypeEnum.WorkOrder ? -1 : 1);
                }

                woComp = woCompService.Save(woComp);

                // Only a work order component that belongs to a step updates its dependency, keyed
                // by the step's StepRef id and using the quantity in saved units.
                if (this is WorkOrder && step != null)
                {

                    DependencyService dpendencyService = new DependencyService(AppSession);
                    dpendencyService.DB = db;

                    Dependency d = new Dependency()
                    {
                        ItemRef = woComp.ItemRef,
                        Quantity = woComp.UomConversionRate.GetSaveQty(woComp.Quantity),
                        SourceInfo = new DependencyInfo()
                        {
                            DocNo = this.DocNo,
                            TranType = this.TranType,
                            LineNoOrStepId = step.StepRef.Id,
                            PromiseDate = this.PromiseDate
                        }
                    };

                    dpendencyService.HandleQuantityFilledChanged(d, RecordTypeEnum.WorkOrderComponent, woComp.Id);
                }

                ConversionsHelper.FixFillLineQuantities(woComp, this.TranType, true);
                ConversionsHelper.PrepareLineForDisplay(woComp, this);

                // Bins saved or deleted here are recorded in or removed from the ledger. An
                // untracked component is added to WIP when its quantity is non-zero and removed
                // otherwise. When no bin changed, both lists are empty.
                SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(woComp.ItemRef.Id, sessionClone);

                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);

                        if (woComp.ItemType.IsTrackQuantityType())
                        {
                            foreach (FillBin b in newList)
                            {
                                if (woComp.TrackLotOrSerial)
                                {
                                    foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                    {
                                        inventoryLedgerService.Record(this, woComp, fillLot);
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.Record(this, woComp, b);
                                }
                            }

                            foreach (FillBin b in deletedList)
                            {
                                if (woComp.TrackLotOrSerial)
                                {
                                    foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                    {
                                        inventoryLedgerService.Delete(this, woComp, fillLot);
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.Delete(this, woComp, b);
                                }
                            }

                          }
                        else
                        {
                            if (woComp.Quantity != 0)
                            {
                                inventoryLedgerService.AddNonInventoryToWip(this, woComp, step.StepRef.Id);
                            }
                            else
                            {
                                inventoryLedgerService.RemoveNonInventoryFromWip(this, woComp, step.StepRef.Id);
                            }
                            
                        }
                    }
                });

                return woComp;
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
        /// Saves the header wo, normally this, with the same generalQuantity rules as components
        /// but for the finished item, whose bins use a first reference of 0. It also rescales
        /// component requirements when the ordered quantity changed, updates dependency dates and
        /// quantity for work orders, starts ledger updates and reapplies a pending date change. A
        /// connection passed in marks the call as part of a larger save, and the caller then runs
        /// the after-save steps.
        /// </summary>
        public WorkOrderBase SaveWorkOrder(WorkOrderBase wo, DBConn db = null, decimal? generalQuantity=null
            , string[] excludedProperties = null)
        {

            bool conPassed = false;
            if (db != null)
            {
                conPassed = true;
            }

            if (db == null)
            {
                db = AppSession.GetDBContext();
            }

            FillBinService fillBinService = new FillBinService(AppSession);
            fillBinService.DB = db;
            
            bool isNew = wo.IsNew;
            List<FillBin> newList = new List<FillBin>();
            List<FillBin> deletedList = new List<FillBin>();

            dynamic workOrderService = null;
            if (wo.TranType == RecordTypeEnum.WorkOrder)
            {
                workOrderService = new WorkOrderService(AppSession);
            }
            else
            {
                workOrderService = new DisassemblyService(AppSession);
            }
            workOrderService.DB = db;
            workOrderService.ExcludeProperties = excludedProperties;
            
            try
            {
                // Reads the stored ordered quantity before anything is written. For an unsaved
                // header the query returns nothing, Convert.ToDecimal turns that into 0, and the
                // rescale below is skipped.
                decimal currentFactor = ConversionsHelper.GetFillItemLineFactor(this.TranType) * Convert.ToDecimal(db.ExecScalar("select top 1 WOQtyOrdered from tblWorkOrder where WOID = " + wo.Id));

                int numberBins = 0;

                if (!wo.ItemType.IsTrackQuantityType() && generalQuantity.HasValue)
                {
                    wo.Quantity = generalQuantity.Value;
                }
                else if (!wo.TrackLotOrSerial)
                {
                    if (generalQuantity.HasValue && generalQuantity > 0)
                    {

                        // As for components, only zero or one existing bin can be edited through a
                        // single quantity.
                        numberBins = fillBinService.GetListCount(this, wo);
                        if (numberBins > 1)
                        {
                            throw new UIException(ValidationErrors.MoreThanOneBinToEdit);
                        }
                        else if (numberBins == 1)
                        {
                            List<FilterField> filters = new List<FilterField>();
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = wo.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)RecordTypeEnum.Disassembly).ToString(), FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = wo.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = "0", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });

                            FillBin existingBin = fillBinService.Load(filters);
                            existingBin.Quantity = generalQuantity.Value;

                            // Ensure bin qty is correct
                            if (this.TranType == RecordTypeEnum.Disassembly)
                            {
                                wo.VerifyQuantity(AppSession, this, existingBin, db);
                            }

                            existingBin = wo.SaveFillBin(AppSession, db, this, existingBin);
                            newList.Add(existingBin);
                        }
                        else if (numberBins == 0)
                        {
                            // Steps are reloaded from the database so the current step's location
                            // can choose the default bin, falling back to the system default
                            // location.
                            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
                            woStepService.DB = db;

                            List<FilterField> filters = new List<FilterField>();
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "WOID", FilterValueArray = this.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                            this.Steps = woStepService.List(filters);

                            numberBins = 1;
                            // add a new bin
                            WorkOrderStep initialStep = wo.GetCurrentStep();
                            int locationId = SystemConsts.DefaultLocation;
                            ItemHasQuantityService itemSericve = new ItemHasQuantityService(AppSession);
                            itemSericve.DB = db;
                            if (initialStep != null)
                            {
                                locationId = initialStep.LocationRef.Id;
                            }

                            wo.DefaultBinId = itemSericve.GetDefaultBinId(wo.ItemRef.Id, locationId);
                            FillBin newBin = new FillBin() { BinRef = new EntityRef() { Id = wo.DefaultBinId } };
                            fillBinService.PopulateStructure(this, wo, newBin);
                            newBin.Quantity = generalQuantity.Value;

                            // Ensure bin qty is correct
                            if (this.TranType == RecordTypeEnum.Disassembly)
                            {
                                wo.VerifyQuantity(AppSession, this, newBin, db);
                            }

                            newBin = wo.SaveFillBin(AppSession, db, this, newBin);
                            newList.Add(newBin);
                        }
                    }
                    else if (generalQuantity.HasValue && generalQuantity == 0)
                    {
                        List<FilterField> filters = new List<FilterField>();
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = wo.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)RecordTypeEnum.Disassembly).ToString(), FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = wo.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = "0", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });

                        deletedList.AddRange(fillBinService.List(filters));

                        fillBinService.Delete(wo.ItemRef.Id, this.TranType, this.DocNo, 0, 0, 0, null);
                    }
                }

                wo.Bins = null; // ensure on save we do not resave fillbins.
                // The transaction-type factor is applied before the save and again afterwards;
                // with a factor of 1 or -1 the second multiplication restores the in-memory value.
                wo.QuantityOrdered = ConversionsHelper.GetFillItemLineFactor(this.TranType) * wo.QuantityOrdered;

                // For a tracked item, the internal quantity is set from the total of the
                // document's fill bins for the finished item.
                if (ConversionsHelper.IsTrackQuantityType(wo.ItemType))
                {
                    decimal stepQty = fillBinService.GetFillLineItemRollup(ItemRef.Id, this.TranType, this.DocNo,0, 0, 0);
                    wo.SetInternalQuantity(stepQty);
                }

                if (wo.TranType == RecordTypeEnum.WorkOrder)
                {
                    wo.Id = workOrderService.Save((WorkOrder)wo).Id;
                }
                else
                {
                    wo.Id = workOrderService.Save((Disassembly)wo).Id;
                }

                // Changing this quantity after save because the above save creates an instance of the disassembly, but then this value won't even be used by dissassembly.
                wo.QuantityOrdered = ConversionsHelper.GetFillItemLineFactor(this.TranType) * wo.QuantityOrdered;

                // Requirements are rescaled by the ratio of new to old ordered quantity. For
                // example, going from 4 to 8 doubles every stored requirement that is not
                // one-time.
                if (wo.QuantityOrdered != currentFactor && currentFactor != 0)
                {
                    RecalcQuantityRequired(wo.QuantityOrdered, currentFactor, db); 
                }

                if (this is WorkOrder)
                {
                    // Update the dependency with the new due date.
                    string sql = String.Format("update tblDependency set TargetDate = {0} where TargetID = {1} AND TargetTranType={2}",
                        DBFunc.FixDate(this.PromiseDate), this.DocNo, (int)this.TranType );
                    // Keeps both dependency directions in step with the promise date, matching
                    // rows by document number and transaction type.
                    db.ExecNonQuery(sql);

                    sql = String.Format("update tblDependency set [SourceDate] = {0} where [SourceID] = {1} AND [SourceTranType]={2}",
                        DBFunc.FixDate(this.PromiseDate), this.DocNo, (int)this.TranType );
                    db.ExecNonQuery(sql);

                    DependencyService dependencyService = new DependencyService(AppSession);
                    dependencyService.DB = db;

                    WorkOrder woInstance = (WorkOrder)this;
                    Dependency d = new Dependency()
                    {
                        ItemRef = this.ItemRef,
                        SourceInfo = new DependencyInfo()
                        {
                            DocNo = woInstance.DocNo,
                            LineNoOrStepId = 1,
                            PromiseDate = woInstance.PromiseDate,
                            TranType = woInstance.TranType
                        },
                        Quantity = woInstance.QuantityOrdered
                    };

                    dependencyService.HandleSourceQuantityChanged(d);
                }

                // Added to make this reusable for import my macro
                if (!conPassed)
                {
                    // SaveAllFromBOM passes a connection and calls RunAfterSaveProcs(true) itself,
                    // so only independent saves run the update variant here.
                    RunAfterSaveProcs(false);
                }

                if (ConversionsHelper.IsTrackQuantityType(wo.ItemType) && generalQuantity.HasValue)
                {
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(wo.ItemRef.Id, sessionClone);

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            // Steps and components are reloaded in the background on the copied
                            // session before the finished item's bins are recorded or removed in
                            // the ledger.
                            wo.AppSession = sessionClone;
                            wo.LoadStepsAndComponents(); // firstLoad a get these records.  Needs updated AppSession
                            InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                            foreach (FillBin b in newList)
                            {
                                if (wo.TrackLotOrSerial)
                                {
                                    foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                    {
                                        inventoryLedgerService.Record(this, wo, fillLot);
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.Record(this, wo, b);
                                }
                            }

                            foreach (FillBin b in deletedList)
                            {
                                if (wo.TrackLotOrSerial)
                                {
                                    foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                    {
                                        inventoryLedgerService.Delete(this, wo, fillLot);
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.Delete(this, wo, b);
                                }
                            }
                        }
                    });
                }

                // A date changed since loading updates ledger movement dates, clears the marker
                // and re-records every line in the ledger.
                if (this.DateIsDirty)
                {
                    this.ChangeDateIfNecessary();
                    this.RecordAllInLedger();
                }

                return wo;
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
        /// After a new save, records DocNo as the last number used; after an update, clears IsNew.
        /// In both cases create or modify alerts are raised in the background, picking WorkOrder or
        /// Disassembly by TranType.
        /// </summary>
        internal void RunAfterSaveProcs(bool isNew)
        {
            if (isNew)
            {
                // Lock - updats next no
                DocNoHelper nextNoHelper = new DocNoHelper(AppSession);
                nextNoHelper.SetNextDocNo(TranType, this.DocNo);
            }
            else
            {
                IsNew = false;
            }

            // Trigger any new line alerts
            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(sessionClone);
                RunAlertAfterEnum runAfterEnum = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;

                if (this.TranType == RecordTypeEnum.WorkOrder)
                {
                    alertService.ProcessAlert<WorkOrder>((WorkOrder)this, this.TranType, runAfterEnum);
                }
                else
                {
                    alertService.ProcessAlert<Disassembly>((Disassembly)this, this.TranType, runAfterEnum);
                }

            });
        }

        /// <summary>
        /// Untracked components are filled by writing their quantity directly, and a quantity of 0
        /// does nothing. Tracked components ask the component to find stock at the location; any
        /// bins it picks are saved with their lots, and its result code is returned.
        /// </summary>
        public ErrorCodeEnum AttemptToFill(WorkOrderComponent wocomp, int locationId, decimal quantity)
        {
            if (!wocomp.ItemType.IsTrackQuantityType())
            {
                if(quantity != 0)
                {
                    SaveWorkOrderComponent(wocomp, null, quantity);
                }
                return ErrorCodeEnum.None;
            }

            var attempt = wocomp.AttemptToFill(AppSession, this, locationId, quantity, true);
            if (wocomp.Bins != null && wocomp.Bins.Count > 0)
            {
                SaveFillBinsAndLots(wocomp);
            }
            return attempt;
        }
        
        /// <summary>A component line deleted under the name the line list's delete calls on a document (lineitem/DeleteLine: a
        /// disassembly's line).</summary>
        public void DeleteLine(int lineId)
        {
            // Passes no connection, so the component is also removed from its step in memory and
            // the ledger is updated here.
            DeleteWorkOrderComponent(lineId);
        }

        /// <summary>
        /// Deletes one component by id from whichever step holds it; an id that matches nothing
        /// does nothing. With a connection passed, as DeleteStep does, the step's list is left
        /// alone for the caller to iterate, and the caller collects deleted lines through
        /// deleteComps for its own ledger work.
        /// </summary>
        public void DeleteWorkOrderComponent(int lineId, DBConn dbPassed=null, List<WorkOrderComponent> deleteComps=null)
        {
            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.DocIsReadOnly);
            }

            DBConn db = null;
            bool isMainCon = true;
            WorkOrderComponent LineToRemove = Steps.SelectMany(g => g.Components.Where(i => i.Id == lineId)).FirstOrDefault();
            
            if (LineToRemove != null)
            {
                var step = Steps.Where(s => s.Id == LineToRemove.WOPID).FirstOrDefault();
                int itemid = LineToRemove.ItemRef.Id;
                WorkOrderComponentService woCompService = new WorkOrderComponentService(AppSession);
                if(dbPassed != null)
                {
                    db = dbPassed;
                    isMainCon = false;
                }
                else
                {
                    db = AppSession.GetDBContext();
                }

                woCompService.DB = db;

                try
                {
                    // The bins are loaded before the row is deleted, so the ledger task can
                    // reverse each bin or lot entry afterwards.
                    LineToRemove.GetAndPopulateFillBin(this, step.StepRef.Id, LineToRemove.Id, 0, AppSession, db);
                    if (deleteComps != null)
                    {
                        deleteComps.Add(LineToRemove);
                    }

                    woCompService.Delete(LineToRemove.Id);

                    // Only remove from object if it's not a remove step from main deletion.
                    if (isMainCon)
                    {
                        step.Components.Remove(LineToRemove);
                    }


                    // the line has been deleted, make sure that the lines are right
                    string sql = string.Format("UPDATE tblWOComponent " 
                                             + " SET  WOCDisplayOrder = tblWOComponent.WOCDisplayOrder - 1 "
                                             + " FROM tblWOComponent INNER JOIN "
                                             + "   tblWOProcess ON tblWOComponent.WOPID = tblWOProcess.WOPID INNER JOIN "
                                             + "   tblWorkOrder ON tblWOProcess.WOID = tblWorkOrder.WOID "
                                             + " WHERE tblWorkOrder.WOID = {0} AND WOCDisplayOrder > {1} "
                                             , Id, LineToRemove.LineNo); 
                    db.ExecNonQuery(sql);

                    if (isMainCon)
                    {
                        SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            InventoryThreadHelper.RecalcAvailWithParam(itemid, sessionClone);

                            if (InventoryThreadHelper.DoLedger(sessionClone))
                            {
                                InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);

                                if (LineToRemove.ItemType.IsTrackQuantityType())
                                {
                                    foreach (FillBin b in LineToRemove.Bins)
                                    {
                                        if (LineToRemove.TrackLotOrSerial)
                                        {
                                            foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                            {
                                                inventoryLedgerService.Delete(this, LineToRemove, fillLot);
                                            }
                                        }
                                        else
                                        {
                                            inventoryLedgerService.Delete(this, LineToRemove, b);
                                        }
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.RemoveNonInventoryFromWip(this, LineToRemove, step.StepRef.Id);
                                }
                            }
                        });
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
        }

        public void DeleteStep(int id)
        {
            if (IsReadOnly)
            {
                throw new Exception(ValidationErrors.DocIsReadOnly);
            }


            // A document must keep at least one step.
            if (Steps.Count == 1)
            {
                throw new Exception(ValidationErrors.MustHasOneStep);
            }
            DBConn db = AppSession.GetDBContext();

            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
            woStepService.DB = db;
            List<WorkOrderComponent> deletedComponents = new List<WorkOrderComponent>();

            
            try
            {
                WorkOrderStep step = Steps.Where(s => s.Id == id).FirstOrDefault();

                if (step != null)
                {

                    // The components are deleted through the shared connection, which leaves
                    // step.Components untouched and so keeps this enumeration valid.
                    foreach (WorkOrderComponent comp in step.Components.Select(c => c))
                    {
                        DeleteWorkOrderComponent(comp.Id, db, deletedComponents);
                    }

                    woStepService.Delete(step.Id);

                    // remove step from the object
                    this.Steps.Remove(step);

                    // the line has been deleted, make sure that the lines are right
                    string sql = string.Format("UPDATE       tblWOProcess " +
                                               " SET                WOPDisplayOrder = tblWOProcess.WOPDisplayOrder - 1 " +
                                               " FROM            tblWOProcess INNER JOIN "+
                    "   tblWorkOrder ON tblWOProcess.WOID = tblWorkOrder.WOID " +
                    " WHERE tblWorkOrder.WOID = {0} AND tblWOProcess.WOPDisplayOrder > {1} ", Id, step.StepNo);
                    // Closes the gap in step display order, the same way component deletion
                    // renumbers lines.
                    db.ExecNonQuery(sql);

                    
                    // Availability and ledger reversal run once for all collected components, with
                    // untracked ones removed from WIP at the deleted step.
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (deletedComponents.Count > 0)
                        {
                            InventoryThreadHelper.RecalcAvailWithParam(sessionClone, deletedComponents.Select(d => d.ItemRef.Id).ToArray());
                        }

                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                            foreach (WorkOrderComponent c in deletedComponents)
                            {
                                if (c.ItemType.IsTrackQuantityType())
                                {
                                    foreach (FillBin b in c.Bins)
                                    {
                                        if (c.TrackLotOrSerial)
                                        {
                                            foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                            {
                                                inventoryLedgerService.Delete(this, c, fillLot);
                                            }
                                        }
                                        else
                                        {
                                            inventoryLedgerService.Delete(this, c, b);
                                        }
                                    }
                                }
                                else
                                {
                                    inventoryLedgerService.RemoveNonInventoryFromWip(this, c, step.StepRef.Id);
                                }
                            }
                        }
                    });
                }        
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }        
        }

        /// <summary>
        /// Saves a step, rejecting a StepRef already used by another step, then applies any pending
        /// status or location change recorded on the step and clears the pending marker. A step
        /// that is new before the save is appended to Steps.
        /// </summary>
        public WorkOrderStep SaveStep(WorkOrderStep step)
        {
        
        // Check for duplicate step, stop save if true
            if(this.Steps.Where(s=>s.StepRef.Id == step.StepRef.Id && s.Id != step.Id).Count() != 0)
            {
                throw new Exception(ValidationErrors.DuplicateItem);
            }

            bool isNew = step.Id == 0;
            DBConn db = AppSession.GetDBContext();

            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
            
            try
            {
                woStepService.Save(step);

                if (step._oldStatusId.HasValue)
                {
                    // Passes the step's current status id, and ChangeStatus compares it with the
                    // pending previous id.
                    ChangeStatus(step, step.StatusRef.Id, false, false, db);
                    step._oldStatusId = null;
                }

                if (step._oldLocId.HasValue)
                {
                    // Moves the step's component stock to the step's new location.
                    ChangeLocation(db, step);
                    step._oldLocId = null;
                }

                if (isNew)
                {
                    this.Steps.Add(step);
                }


                return step;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        internal void ChangeDateIfNecessary()
        {
            // Updates ledger movement start dates only when running as SaaS and the session is not
            // recording; the pending-date marker is cleared either way.
            if (SystemVariables.IsSaaS && !this.AppSession.IsRecording)
            {
                InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(this.AppSession);
                inventoryLedgerService.UpdateMovementStartDateOnly(this);
            }

            this._oldDate = null;
        }
        #endregion

        /// <summary>
        /// Moves fill stock to another location's bins. With a step, every component of the step
        /// moves to the step's location; without one, the finished item moves to the header
        /// location. Old and new bins, or lots when tracked, are collected so the background task
        /// can remove the old ledger entries and record the new ones.
        /// </summary>
        internal void ChangeLocation(DBConn db, WorkOrderStep step=null)
        {
            _reloadComponents = true;
            int locationId = this.LocationRef.Id;
            if (step != null)
            {
                locationId = step.LocationRef.Id;
            }
            List<FillBinBase> deletedBins = new List<FillBinBase>();
            List<FillBinBase> newBins = new List<FillBinBase>();
            BinService binService = new BinService(AppSession);
            binService.DB = db;

            ItemService itemService = new ItemService(AppSession);
            itemService.DB = db;

            List<FilterField> binFilters = new List<FilterField>();
            // Only the bins of the target location are loaded once and offered to every line.
            binFilters.Add(new FilterField() { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locationId.ToString(), FieldType = DataTypeEnum.ncInt });
            List<Bin> bins = binService.List(binFilters);
            List<FillLineItem> lines = new List<FillLineItem>();
            if (step != null)
            {
                lines.AddRange(step.Components);
            }
            else
            {
                lines.Add(this);
            }
            
            foreach (FillLineItem line in lines)
            {
                // The finished item uses 0 for both the step and line keys when its bins are
                // loaded.
                int stepId = 0;
                int lineToPass = 0;
                int multistep = 0;
                if (step != null)
                {
                    stepId = step.StepRef.Id;
                    lineToPass = line.Id;
                }
                line.GetAndPopulateFillBin(this, stepId, lineToPass, multistep, AppSession, db);

                // Snapshots the bins before the move, because line.ChangeLocation replaces
                // line.Bins.
                var clones = line.DeepCloneFillBins();
                if (line.TrackLotOrSerial)
                {
                    deletedBins.AddRange(clones.SelectMany(l => l.LotOrSerials));
                }
                else
                {
                    deletedBins.AddRange(clones);
                }

                line.ChangeLocation(db, AppSession, locationId, this, binService, itemService, bins);

                if (line.TrackLotOrSerial)
                {
                    newBins.AddRange(line.Bins.SelectMany(l => l.LotOrSerials));
                }
                else
                {
                    newBins.AddRange(line.Bins);
                }
            }

            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                InventoryThreadHelper.RecalcAvailWithParam(sessionClone, lines.Select(s => s.ItemRef.Id).ToArray());

                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                    int stepId = 0;
                    if (step != null)
                    {
                        stepId = step.StepRef.Id;
                    }
                    foreach (FillBinBase fb in deletedBins)
                    {
                        // Each ledger entry is matched back to its line by item and by a first
                        // reference equal to the step id.
                        FillLineItem line = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id && stepId == fb.Ref1).FirstOrDefault();
                        if (line != null)
                        {
                            inventoryLedgerService.Delete(this, line, fb);
                        }
                    }

                    foreach (FillBinBase fb in newBins)
                    {
                        FillLineItem line = lines.Where(s => s.ItemRef.Id == fb.ItemRef.Id && stepId == fb.Ref1).FirstOrDefault();
                        if (line != null)
                        {
                            inventoryLedgerService.Record(this, line, fb);
                        }
                    }
                }
            });
        }

        #region public properties -- save status of Work Order steps

        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public short Revision { get; set; }

        #endregion

        #region private functions

        private void RecalcQuantityRequired(decimal newQty, decimal oldQty, DBConn db)
        {
            // Invariant culture keeps the decimal point in the SQL. For example, new 8 and old 4
            // turn a required quantity of 3 into 6, and one-time components are skipped.
            string sql = string.Format(CultureInfo.InvariantCulture, "UPDATE tblWOComponent" + 
                        " SET WOCQtyRequired = tblWOComponent.WOCQtyRequired * {0} / {1} " + 
                        " FROM  tblWorkOrder INNER JOIN " + 
                        "   tblWOProcess ON tblWorkOrder.WOID = tblWOProcess.WOID INNER JOIN " + 
                        "   tblWOComponent ON tblWOProcess.WOPID = tblWOComponent.WOPID " +
                        " WHERE tblWOComponent.IsOneTime = 0 AND tblWorkOrder.WOID = {2} ", newQty, oldQty, this.Id); 
            db.ExecNonQuery(sql);
        }

        private int GetLastLineNo()
        {
            return this.Steps.SelectMany(i => i.Components).Count();
        }

        /// <summary>
        /// Re-records every ledger entry for the document in the background with IsRerecord set:
        /// each component's bins or lots, untracked components with a non-zero quantity into WIP,
        /// then the finished item's bins or lots.
        /// </summary>
        internal void RecordAllInLedger()
        {
            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (InventoryThreadHelper.DoLedger(sessionClone))
                {
                    InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                    inventoryLedgerService.IsRerecord = true;

                    foreach (WorkOrderStep step in Steps)
                    {
                        foreach (WorkOrderComponent c in step.Components)
                        {
                            c.GetAndPopulateFillBin(this, step.StepRef.Id, c.Id, 0, this.AppSession);
                            if (c.ItemType.IsTrackQuantityType())
                            {
                                foreach (FillBin b in c.Bins)
                                {
                                    if (c.TrackLotOrSerial)
                                    {
                                        foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                        {
                                            inventoryLedgerService.Record(this, c, fillLot);
                                        }
                                    }
                                    else
                                    {
                                        inventoryLedgerService.Record(this, c, b);
                                    }
                                }
                            }
                            else
                            {
                                if(c.Quantity!=0)
                                {
                                    inventoryLedgerService.AddNonInventoryToWip(this, c, step.StepRef.Id);
                                }
                            }

                            
                        }
                    }

                    if (ItemType.IsTrackQuantityType())
                    {
                        GetAndPopulateFillBin(this, 0, 0, 0, this.AppSession);
                        foreach (FillBin b in Bins)
                        {
                            if (TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                {
                                    inventoryLedgerService.Record(this, this, fillLot);
                                }
                            }
                            else
                            {
                                inventoryLedgerService.Record(this, this, b);
                            }
                        }
                    }
                }
            });
        }

        internal void Initialize()
        {
            // Default state used by both constructors: Waiting status, 1 ordered, no steps,
            // revision 1 and empty references, so IsReadOnly and the ItemRef checks can run.
            this.StatusType = StatusTypeEnum.Waiting;
            QuantityOrdered = 1;
            this.Steps = new List<WorkOrderStep>();
            RecordInfo = new RecordInfoDetail();
            ItemRef = new EntityRef();
            this.Revision = 1;
            IntegrationRef = new DocExternalRef();
        }

        private void PopulateWorkOrderComponent(WorkOrderComponent woComp, WorkOrderStep step, int itemId)
        {
            // The item is loaded for the step's location. An item that loads with no positive id
            // leaves the component blank apart from the values set by the caller.
            ItemForUse item = new ItemForUse(this.AppSession, step.LocationRef.Id);
            item.Load(itemId);

            if(item.Id > 0)
            {
                woComp.ItemRef = new EntityRef() { Id = item.Id, Name = item.FullName };
                // A usage unit is used when the item has one; otherwise the item's own unit is
                // used at a rate of 1. A usage rate with a value is applied again below.
                if (item.UseUomRef != null)
                {
                    woComp.UomRef = item.UseUomRef;
                    woComp.UomConversionRate = item.UseUomConversionRate ?? 1M;
                }
                else
                {
                    woComp.UomRef = item.UomRef;
                    woComp.UomConversionRate = 1M;
                }

                woComp.Description = item.Description;
                woComp.WOPID = step.Id;
                if (item.UseUomConversionRate.HasValue)
                {
                    woComp.UomConversionRate = item.UseUomConversionRate.Value;
                }
                CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
                woComp.CustomFields = customFieldService.SetupCustomFields(woComp.CustomFieldTable, null, true);
                customFieldService.ObjectCopyCustomFields(item.CustomFields, woComp.CustomFields, item.CustomFieldTable, woComp.CustomFieldTable, true);
                // The line number follows the current component count across all steps.
                woComp.LineNo = Convert.ToInt16(GetLastLineNo() + 1);
                woComp.ItemType = item.Type;
                woComp.TrackLotOrSerial = item.TrackLotOrSerial;
                woComp.DefaultBinId = item.DefaultBinId;
                woComp.ImageFile = item.ImageFile;
                woComp.ManufacturerPartNo = item.ManufacturerPartNo;
                woComp.StdCost = item.Cost;
                

            }
        }

        /// <summary>
        /// Saves the bins and lots that AttemptToFill chose for a component, copying each lot
        /// through a DocFillLotOrSerial and writing its new id and references back. For work orders
        /// it updates the dependency, then records the ledger from a snapshot of the bins.
        /// </summary>
        private void SaveFillBinsAndLots(WorkOrderComponent woComponent)
        {
            DBConn db = AppSession.GetDBContext();
            FillBinService fillBinService = new FillBinService(AppSession);
            fillBinService.DB = db;
            FillLotOrSerialService fillLotService = new FillLotOrSerialService(AppSession);
            fillLotService.DB = db;

            try
            {
                foreach (FillBin fillBin in woComponent.Bins)
                {
                    woComponent.SaveFillBin(this.AppSession, db, this, fillBin, null, true, false);
                    if (fillBin.LotOrSerials != null)
                    {
                        foreach (FillLotOrSerial flot in fillBin.LotOrSerials)
                        {
                            DocFillLotOrSerial selectFLot = new DocFillLotOrSerial();
                            ReflectionHelper.CopyCommonProperties(flot, selectFLot);
                            woComponent.SaveFillLotOrSerial(this.AppSession, db, this, selectFLot, null, true, false);
                            // The write-back gives the in-memory lots the saved ids and references
                            // that the ledger entries use.
                            flot.Id = selectFLot.Id;
                            flot.Ref1 = selectFLot.Ref1;
                            flot.Ref2 = selectFLot.Ref2;
                            flot.Ref3 = selectFLot.Ref3;
                        }
                    }
                }

                if (this.TranType == RecordTypeEnum.WorkOrder)
                {
                    // Update the dependency with the new qty.
                    WorkOrderStep step = this.GetStep(woComponent);

                    if (step != null)
                    {
                        DependencyService dependencyService = new DependencyService(AppSession);
                        dependencyService.DB = db;

                        Dependency d = new Dependency()
                        {
                            ItemRef = woComponent.ItemRef,
                            Quantity = woComponent.UomConversionRate.GetSaveQty(woComponent.Quantity),
                            SourceInfo = new DependencyInfo()
                            {
                                DocNo = this.DocNo,
                                TranType = this.TranType,
                                LineNoOrStepId = step.StepRef.Id,
                                PromiseDate = this.PromiseDate
                            }
                        };
                        dependencyService.HandleQuantityFilledChanged(d, RecordTypeEnum.WorkOrderComponent, woComponent.Id);
                    }
                }

                // Bins are cloned before woComponent.Bins is cleared, so the background task still
                // has them.
                var clones = woComponent.DeepCloneFillBins();
                woComponent.Bins = null;
                SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    InventoryThreadHelper.RecalcAvailWithParam(woComponent.ItemRef.Id, sessionClone);

                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService inventoryLedgerService = new InventoryLedgerService(sessionClone);
                        foreach (FillBin b in clones)
                        {
                            if (woComponent.TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial fillLot in b.LotOrSerials)
                                {
                                    DocFillLotOrSerial selectFLot = new DocFillLotOrSerial();
                                    ReflectionHelper.CopyCommonProperties(fillLot, selectFLot);
                                    inventoryLedgerService.Record(this, woComponent, fillLot);
                                }
                            }
                            else
                            {
                                inventoryLedgerService.Record(this, woComponent, b);
                            }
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
        }

        /// <summary>
        /// Rebuilds Steps and their components from the database and converts component quantities
        /// to display form. It recomputes each quantity per from the required and ordered
        /// quantities and sets default bins. withFillBins also attaches fill bins and lots, using
        /// separate factors for the finished item and for components.
        /// </summary>
        internal void LoadStepsAndComponents(bool withFillBins=false)
        {
            Item item = new ItemService(AppSession).Load(this.ItemRef.Id);
            UomRef = item.UomRef;
            WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
            ItemHasQuantityService itemService = new ItemHasQuantityService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "WOID", FilterValueArray = this.Id.ToString(), FieldType = DataTypeEnum.ncInt });
            // Steps keep the order the service returns; the OrderBy below affects only the loop
            // order.
            Steps = woStepService.List(filters);

            // Populate Steps with components
            foreach (WorkOrderStep step in Steps.OrderBy(s => s.Id))
            {
                filters.Clear();
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "WOPID", FilterValueArray = step.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.WorkOrderComponent, this.AppSession);
                step.Components = service.List(filters);

                foreach (WorkOrderComponent c in step.Components.OrderBy(c => c.LineNo))
                {
                    ConversionsHelper.FixFillLineQuantities(c, this.TranType, true);
                    ConversionsHelper.PrepareLineForDisplay(c, this);
                    if (this.QuantityOrdered > 0M)
                    {
                        c.QuantityPer = c.QuantityRequired / this.QuantityOrdered;
                    }
                    // Components are stamped with the header's number and type, which the fill bin
                    // and dependency keys need.
                    c.DocNo = this.DocNo;
                    c.TranType = this.TranType;
                    if (c.ItemType.IsTrackQuantityType())
                    {
                        c.DefaultBinId = itemService.GetDefaultBinId(c.ItemRef.Id, step.LocationRef.Id);
                    }
                }
            }

            if (withFillBins)
            {
                FillBinService fillBinService = new FillBinService(AppSession);
                FillLotOrSerialService fillLotService = new FillLotOrSerialService(AppSession);

                decimal factor = ConversionsHelper.GetFillBinFactor(this.TranType);
                List<FillBin> bins = fillBinService.List(this.TranType, this.DocNo);
                List<FillLotOrSerial> lots = fillLotService.List(this.TranType, this.DocNo);
                this.PopulateLineItemFillBin(bins, lots, factor);

                factor = ConversionsHelper.GetFillBinFactor(this.TranType, true);
                
                foreach (WorkOrderStep step in Steps)
                {
                    foreach (WorkOrderComponent comp in step.Components)
                    {
                        comp.PopulateLineItemFillBin(bins, lots, factor, step);

                    }
                }
            }

            // Update DefaultBinId
            WorkOrderStep currentStep = GetCurrentStep();
            int locationId = SystemConsts.DefaultLocation;
            if (currentStep != null)
            {
                locationId = currentStep.LocationRef.Id;
            }

            // The finished item's default bin is taken at the current step's location, or at the
            // default location when there are no steps.
            DefaultBinId = itemService.GetDefaultBinId(ItemRef.Id, locationId);
        }

        private void SaveAllFromBOM()
        {
            // Saves a document built from a BOM through one connection: header first, then each
            // step, getting its id, then each component, linked to that id, and finally the
            // after-save steps for a new document.
            DBConn db = AppSession.GetDBContext();

            try
            {
                WorkOrderStepService woStepService = new WorkOrderStepService(AppSession);
                woStepService.DB = db;

                // Must go first, as the steps may update them, and we don't want to overwrite.
                SaveWorkOrder(this, db);

                foreach (WorkOrderStep step in Steps)
                {
                    // Save steps
                    step.WOID = this.Id;
                    step.Id = woStepService.Save(step).Id;

                    // Save components
                    foreach (WorkOrderComponent comp in step.Components)
                    {
                        // Components get their step's new id and the header's number and type
                        // before saving, because SaveWorkOrderComponent keys bins and dependencies
                        // on them.
                        comp.WOPID = step.Id;
                        comp.DocNo = this.DocNo;
                        comp.TranType = this.TranType;
                        comp.Id = SaveWorkOrderComponent(comp, db).Id;
                    }
                }

                this.RunAfterSaveProcs(true);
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

        #region public funtions

        public WorkOrderStep GetStep(WorkOrderComponent comp)
        {
            // Returns the step whose id equals the component's WOPID, or null when none matches.
            return this.Steps.Where(s => s.Id == comp.WOPID).FirstOrDefault();
        }     

        #endregion
    }
}
