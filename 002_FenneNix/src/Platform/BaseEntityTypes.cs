/*
 * Defines data entities and the services that load and update them. StyleShipDocLineItem builds
 * one display line from a list of ShipDocLineItem selections. WorkOrderComponent declares its
 * tblWOComponent columns and joined lookups through attributes, and WorkOrderComponentService adds
 * the parent work order's number and transaction type after the base load. OrderSourceService
 * changes an order source's active flag and the matching tenant app row. StatusTypeService reads
 * status reference tables, and the report data source classes build column keys, table aliases and
 * JOIN clauses from stored SQL templates.
 */
using FenneNix.Master;
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace FenneNix
{
    #region Document Base Class
    /// <summary>
    /// One line that groups several ShipDocLineItem selections. Every computed getter reads only
    /// Selections. A value assigned through the Id, Quantity or LineNo setters goes to the base
    /// class, and these getters do not return it.
    /// </summary>
    public class StyleShipDocLineItem : LineItem
    {
        public StyleShipDocLineItem()
        {    
            // Starts Selections as an empty list so the aggregate getters can enumerate it on a
            // new instance. With no selections, the getters return 0 or null.
            Selections = new List<ShipDocLineItem>();

        }

        public override int Id
        {
            get {
                // The Id comes from the first selection. If the list is empty, the Id is 0.
                var ids = Selections.Select(s => s.Id);
                if (ids.Count() > 0)
                {
                    return ids.First();
                }
                else
                {
                    return 0;
                }
            }
            set { base.Id = value; }
        }

        [UIHint("Quantity")]
        public override decimal Quantity
        {
            // Total quantity across all selections. An empty list sums to 0.
            get { return Selections.Select(q => q.Quantity).Sum(); }
            set { base.Quantity = value; }
        }

        public EntityRef UomRef
        {
            get {
                // The unit of measure comes from the first selection only. Other selections are
                // assumed to share it. Returns null when the list is empty, and the first
                // selection's own UomRef may also be null.
                var refs = Selections.Select(s => s.UomRef);
                if (refs.Count() > 0)
                {
                    return refs.First();
                }
                else
                {
                    return null;
                }
                
            }
        }

        public override short LineNo
        {
            get
            {
                // Takes the line number from the first selection, or 0 when there are none.
                var lineNos = Selections.Select(s => s.LineNo);
                if (lineNos.Count() > 0)
                {
                    return lineNos.First();
                }
                else
                {
                    return 0;
                }
            }
            set { base.LineNo = value; }
        }

        [UIHint("Price")]
        public decimal Price
        {
            get { 
                var tQty = Quantity;
                // The guard prevents a decimal divide-by-zero. It covers an empty list and
                // quantities that cancel out, such as +2 and -2.
                if (tQty != 0)
                {
                    // Quantity-weighted average price. For example, 2 units at 10 and 3 units at
                    // 20 give (20 + 60) / 5 = 16.
                    return Selections.Select(q => q.Quantity * q.Price).Sum() / tQty;
                }
                else
                {
                    return 0;
                } 
            }
        }

        [UIHint("Amount")]
        public decimal PriceExt
        {
            get
            {
                // Recomputes the extension from the averaged price. With the example above, 16 × 5
                // = 80, which matches the sum of the per-selection extensions up to decimal
                // rounding in the division.
                return Price * Quantity;
            }
        }

        public LineItemSaleTaxCodeRef SalesTaxCodeRef
        {
            get
            {
                // The tax code comes from the first selection only, or null when there are none.
                var refs = Selections.Select(s => s.SalesTaxCodeRef);
                if (refs.Count() > 0)
                {
                    return refs.First();
                }
                else
                {
                    return null;
                }                
            }
        }

        public EntityRef StyleRef { get; set; }
        public Int32 DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public List<ShipDocLineItem> Selections { get; set; }

        [UIHint("Image")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string ImageFile { get; set; }
    }
    #endregion

    #region Component
    /// <summary>
    /// A material line on a work order step. Its storage columns are named in NCColumn attributes.
    /// Its lookups are described by join attributes that name the joined table, the foreign key and
    /// the displayed column.
    /// </summary>
    public class WorkOrderComponent : FillLineItem
    {
        [NCColumn("WOCID")]
        [NCReadOnly]
        public override int Id { get; set; }

        [NCExcludeFromLayout]
        public int WOPID { get; set; }

        /// <summary>
        /// Links the component to its tblWOProcess row through WOPID. It is excluded from save and
        /// layout, so it is only joined for reading.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCJoinField(TableName = "tblWOProcess", ForeignKey = "WOPID", PrimaryKey = "WOPID", PrimaryName = "WOPID",
                    Type =JoinTypeEnum.Right, RecordType = RecordTypeEnum.WorkOrderStep)]
        public EntityRef WOPRef { get; set; }

        /// <summary>
        /// A second-level join: SourceProperty points at WOPRef, so tblProcess is reached through
        /// the process row rather than directly from the component.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]
        [NCJoinedJoinField(TableName = "tblProcess", ForeignKey = "WOProcessID", PrimaryKey = "ProcessID",
                   PrimaryName = "ProcessName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Step,
                   SourceProperty = "WOPRef")]
        public EntityRef StepRef { get; set; }

        /// <summary>
        /// Joins ItemInventory on WOCItemID and also names PurchaseDesc as the description column,
        /// which Description reads below.
        /// </summary>
        [NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "WOCItemID", 
                     PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", ExternalIdCol="ListID",
                     Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item, 
                     PrimaryDesc = "PurchaseDesc")]
        public override EntityRef ItemRef { get; set; }

        /// <summary>
        /// Filled from the item's PurchaseDesc through the ItemRef join. It is read-only and
        /// excluded from save, so user text for the line belongs in LineInstructions.
        /// </summary>
        [NCReadOnly]
        [NCExcludeFromSave]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(FieldName = "PurchaseDesc", PropertyName="ItemRef")]
        [NCInlineEditDirective(Directive=InlineEditDirectiveEnum.overrideattributes)]
        public override string Description { get; set; }
        
        /// <summary>
        /// Free-text instructions stored in WOCDesc, kept separate from the item-derived
        /// Description.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn("WOCDesc")]
        [UIHint("TextArea")]
        public string LineInstructions { get; set; }

        [NCReadOnly]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "WOCUOMID",
                     PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
                     Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOM)]
        public override EntityRef UomRef { get; set; }

        [NCReadOnly]
        [NCColumn("WOCDisplayOrder")]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override short LineNo { get; set; }


        [NCColumn("WOCConvRate")]
        [NCReadOnly]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override decimal UomConversionRate { get; set; }

        [NCColumn("WOCQtyRequired")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        public decimal QuantityRequired { get; set; }
        
        /// <summary>
        /// Neither loaded nor saved by the attribute mapping, so it holds only what code assigns at
        /// run time.
        /// </summary>
        [NCExcludeFromSave()]
        [NCExcludeFromLoad()]
        [NCReadOnly]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        public decimal QuantityPer { get; set; }

        /// <summary>
        /// The inherited Quantity is overridden here only to attach attributes. It maps to the
        /// quantity-used column WOCQtyUsed.
        /// </summary>
        [NCColumn("WOCQtyUsed")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        public override decimal Quantity
        {
            get { return base.Quantity; }
            set { base.Quantity = value; }
        }
        
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Quantity")]
        [NCReadOnly]
        public decimal QuantityRemaining
        {
            get
            {
                // Required minus used. For example, 10 − 4 = 6. The result goes negative when more
                // is used than required, such as 10 − 12 = −2.
                return QuantityRequired - Quantity;
            }
        }

        [NCColumn("WOCStandardCost")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Cost")]
        public override decimal StdCost { get; set; }

        /// <summary>
        /// Computed in memory and never stored. The report formula gives the same standard cost ×
        /// required quantity product over the table's columns.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCReadOnly]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCReportField(Include = true, Formula = "{TA}.WOCStandardCost *  {TA}.WOCQtyRequired")]
        public decimal StdCostExt
        {
            get
            {
                // Based on the required quantity, not the used quantity. For example, 3 × 2.50 =
                // 7.50.
                return QuantityRequired * StdCost;
            }
        }

        [NCColumn("WOCAvgCost")]
        [NCExcludeFromLayout]
        public decimal? AvgCost { get; set; }

        [NCColumn("WOCIsCosted")]
        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsCosted { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsOneTime { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "WOCClass", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        /// <summary>
        /// Fixed to the component table, independent of any instance state.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad()]
        public override string CustomFieldTable
        {
            get
            {
                return "tblWOComponent";
            }
        }

        /// <summary>
        /// Internal, not serialized and not persisted. It exists only for the lifetime of the
        /// object.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [JsonIgnore]
        internal int BomComponentId { get; set; }

        #endregion

    }  

    public class WorkOrderComponentService : DataServiceAttributes<WorkOrderComponent>
    {
        /// <summary>
        /// Binds the generic attribute-driven service to tblWOComponent with WOCID as the key
        /// column.
        /// </summary>
        public WorkOrderComponentService(SessionInfo session) : base(session, "tblWOComponent", "WOCID", RecordTypeEnum.WorkOrderComponent, true){ }

        /// <summary>
        /// Runs the base load first, then a second query on a new context that joins component →
        /// process → work order to copy the parent's document number and transaction type onto the
        /// result.
        /// </summary>
        public override WorkOrderComponent Load(int id)
        {
            WorkOrderComponent component = base.Load(id);
            DBConn conn =  this.AppSession.GetDBContext();
            using (conn.Connection)
	        {
                string sql = "SELECT tblWorkOrder.WODocNo, tblWorkOrder.WOTranType "
                    + " FROM tblWorkOrder INNER JOIN "
                        + " tblWOProcess ON tblWorkOrder.WOID = tblWOProcess.WOID INNER JOIN "
                        + " tblWOComponent ON tblWOProcess.WOPID = tblWOComponent.WOPID "
                    + " WHERE tblWOComponent.WOCID = " + id.ToString();
                // Reads only the first row. If no work order row is joined to the component,
                // Rows[0] throws.
                DataRow docInfo = conn.GetDataSet(sql).Tables[0].Rows[0];
                // WOTranType is read as a 16-bit integer before the cast to RecordTypeEnum.
                component.TranType = (RecordTypeEnum)Convert.ToInt16(docInfo["WOTranType"]);
                component.DocNo = Convert.ToInt32(docInfo["WODocNo"]);
                return component;
	        }
        }
    }

    /// <summary>
    /// Lookup entity whose display hint pairs Id as the value with Name as the text.
    /// </summary>
    [NCDisplayHint(ValueProperty= "Id", TextProperty = "Name")]
    public class OrderSource : AOEntity
    {
        [NCColumn(Name="Id")]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// Overridden only to attach the mapping of the created and modified audit columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }
            set
            {
                base.RecordInfo = value;
            }
        }

        [NCExcludeFromSave()]
        [NCExcludeFromLoad()]
        public bool IsClosed { get; set; }

        /// <summary>
        /// Name is required, cannot be empty, and may be at most 50 characters.
        /// </summary>
        [Required(AllowEmptyStrings =false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType=typeof(Resources.PropertyNames))]
        public string Name { get; set; }
        
        /// <summary>
        /// Derived, not stored: a source counts as system-defined when it is linked to an app
        /// through AppId.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsSystemDefined { get { return AppId.HasValue; } } 

        [NCColumn(Name = "AppTypeId")]
        public AppTypeEnum AppType { get; set; }

        public int? AppTenantId { get; set; }
        
        public int? AppId { get; set; }

        public bool IsDefault { get; set; }

        [NCColumn("LastSyncJob")]
        public DateTime? LastSyncJobDateTime { get; set; }
    }

	public class OrderSourceService : DataServiceAttributes<OrderSource>
    {
        public OrderSourceService(SessionInfo session) : base(session, "OrderSource", "Id", RecordTypeEnum.OrderSource, true) { }

        /// <summary>
        /// Activation is checked against the tenant's app subscription, but deactivation is never
        /// checked. The order source row is written before the tenant app row, so a failure in the
        /// second update leaves the first already changed.
        /// </summary>
        public void ChangeActiveStatus(int id, bool active)
        {
            //check to make sure tenant has app

            OrderSource source = this.Load(id);

            if (active)
            {
                TenantContractService service = new TenantContractService();
                // Reads AppId.Value, so activating a source requires AppId to have a value. An
                // empty result from ValidateApp means no subscription and aborts the change before
                // anything is written.
                if (service.ValidateApp(this.AppSession, source.AppType, source.AppId.Value).Count == 0)
                {
                    throw new Exception(FenneNix.Resources.ValidationErrors.NoAppSubscription);
                }
            }
            this.UpdateSingle(id, active, "IsActive");

            TenantAppService appService = new TenantAppService();
            // The service gets its own connection, which the using block disposes after the
            // update.
            appService.DB = appService.GetDBConn();
            using(appService.DB)
            {
                // The tenant app row is updated only when the source records one. Otherwise only
                // the order source's IsActive changes.
                if (source.AppTenantId.HasValue)
                {
                    appService.DB.ExecNonQuery(String.Format("update {0} set IsActive={1} where {2}={3}", appService.TableName, DBFunc.FixBool(active), appService.IdCol, source.AppTenantId.Value));
                }
            }
        }

        /// <summary>
        /// Same as the overload above, except that the tenant app row to update is given by the
        /// caller and is updated unconditionally, whatever AppTenantId holds.
        /// </summary>
        public void ChangeActiveStatus(int id, int tenantAppId, bool active)
        {
            OrderSource source = this.Load(id);
            if (active)
            {
                TenantContractService service = new TenantContractService();
                if (service.ValidateApp(this.AppSession, source.AppType, source.AppId.Value).Count == 0)
                {
                    throw new Exception(FenneNix.Resources.ValidationErrors.NoAppSubscription);
                }
            }
            this.UpdateSingle(id, active, "IsActive");

            TenantAppService appService = new TenantAppService();
            appService.DB = appService.GetDBConn();
            using (appService.DB)
            {
                appService.DB.ExecNonQuery(String.Format("update {0} set IsActive={1} where {2}={3}", appService.TableName, DBFunc.FixBool(active), appService.IdCol, tenantAppId));
            }
        }

        /// <summary>
        /// Runs the caller's complete statement unchanged on a fresh tenant app connection and
        /// disposes it afterwards.
        /// </summary>
        public void UpdateTAGuid(string query)
        {
            TenantAppService appService = new TenantAppService();
            appService.DB = appService.GetDBConn();
            using (appService.DB)
            {
                appService.DB.ExecNonQuery(query);
            }
        }
    }
    
	#region Document Status Classes
    /// <summary>
    /// One pairing of a document status with a record type it applies to. A status that applies to
    /// several types is returned once per type.
    /// </summary>
    public class StatusType
    {
        public StatusTypeEnum Id { get; set; }

        public RecordTypeEnum AppliedTo { get; set; } 
    }
    
    public class StatusTypeService
    {
        private SessionInfo _session;
        public StatusTypeService(SessionInfo session)
        {
            this._session = session;
        }

        /// <summary>
        /// Builds one StatusType per row of the status/applies-to join, ordered by status Id.
        /// Missing values fall back to 0.
        /// </summary>
        public List<StatusType> List()
        {
            List<StatusType> statuses = new List<StatusType>();
            DBConn db = this._session.GetDBContext();
            using (db.Connection)
            {
                string sql = "SELECT  DS.Id, DT.AppliesToTranTypeId FROM refDocStatusType DS INNER JOIN refDocStatusAppliesTo DT ON DS.Id = DT.DocStatusTypeId order by DS.Id";
                using(SqlDataReader reader = db.ExecReader(sql))
                {
                    while(reader.Read())
                    {
                        StatusType status = new StatusType() { Id = (StatusTypeEnum)DBFunc.DBInt16Value(reader, "Id", 0), AppliedTo = (RecordTypeEnum)DBFunc.DBInt16Value(reader, "AppliesToTranTypeId", 0)};
                        statuses.Add(status);
                    }
                }
            }
            return statuses;
        }

        /// <summary>
        /// Returns the statuses that apply to the given record type and are flagged CanReplicate.
        /// The type id is formatted directly into the WHERE clause.
        /// </summary>
        public List<StatusTypeEnum> ListReplicate(Int32 recordTypeId)
        {
            List<StatusTypeEnum> statuses = new List<StatusTypeEnum>();
            DBConn db = this._session.GetDBContext();
            using (db.Connection)
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT     refDocStatusType.Id ");
                sql.Append("FROM         refDocStatusAppliesTo INNER JOIN ");
                sql.Append("refDocStatusType ON refDocStatusAppliesTo.DocStatusTypeId = refDocStatusType.Id ");
                sql.Append("WHERE     (refDocStatusAppliesTo.AppliesToTranTypeId = {0}) AND (refDocStatusType.CanReplicate = 1) ");
                string sqlExp = String.Format(sql.ToString(), recordTypeId);
                using (SqlDataReader reader = db.ExecReader(sqlExp))
                {
                    while (reader.Read())
                    {
                        StatusTypeEnum statusType = (StatusTypeEnum)DBFunc.DBInt16Value(reader, "Id", 0);
                        statuses.Add(statusType);
                    }
                }
            }
            return statuses;
        }
    }
    #endregion

    #region report datasource

    /// <summary>
    /// Describes one selectable report column. It is either a direct property, or a child property
    /// reached through a parent property.
    /// </summary>
    public class DataSourceColumn
    {
        /// <summary>
        /// The empty defaults let DataType and DropDownSourceType read Length without a null check.
        /// ParentProperty and ParentDataType start null.
        /// </summary>
        public DataSourceColumn()
        {
            ChildDataType = string.Empty;
            ChildProperty = string.Empty;
            DropDownSourceName = string.Empty;
        }

        public String ParentProperty { get; set; }
        public String ChildProperty { get; set; }
        public String DBValueField { get; set; }
        public System.Attribute NCJoin { get; set; }

        public String Key
        {
            get
            {
                // For example, ParentProperty "ItemRef" with ChildProperty "Name" gives
                // "ItemRef.Name", and an empty child gives just "ItemRef".
                if ((ChildProperty == null) || (ChildProperty.Length == 0))
                {
                    return ParentProperty;
                }
                else
                {
                    return ParentProperty + "." + ChildProperty;
                }
            }
        }
        
        public String ParentDataType { get; set; }
        public String ChildDataType { get; set; }

        public Boolean IsValueProperty { get; set; }
        public Boolean IsTextProperty { get; set; }
        public String UIHint { get; set; }
        public Boolean IsEnum { get; set; }
        public String DisplayName { get; set; }
        public String DropDownSourceName { get; set; }

        public String DataType 
        {
            get 
            { 
                // The child's type wins when there is one, so a joined property reports the type
                // of the field actually shown.
                if (ChildDataType.Length > 0)
                    return ChildDataType;
                else
                    return ParentDataType;
            }
        }

        public String Formula { get; set; }
        public Boolean CanSave { get; set; }

        /// <summary>
        /// Reading this property has a side effect: for enum and boolean columns it overwrites
        /// DropDownSourceName.
        /// </summary>
        public DropDownTypeSourceEnum DropDownSourceType
        {
            get
            {
                if (this.IsEnum)
                {
                    // An enum uses its own type name (the child's if present) as the system
                    // dropdown source.
                    this.DropDownSourceName = (ChildDataType.Length == 0 ? ParentDataType : ChildDataType);
                    return DropDownTypeSourceEnum.system;
                }
                else
                {
                    // The match is case-insensitive and requires ParentDataType to be set whenever
                    // the column is not an enum.
                    switch (this.ParentDataType.ToLower())
                    {
                        case "boolean":
                            this.DropDownSourceName = "bool";
                            return DropDownTypeSourceEnum.system;
                        case "entityref":
                            return DropDownTypeSourceEnum.dynamic;  
                    }
                    // A custom-field column gets its dropdown only when a source name was already
                    // assigned. Otherwise it falls through to none.
                    if ((this.ParentProperty == "CustomFields") && (this.DropDownSourceName.Length > 0)) 
                    {
                        return DropDownTypeSourceEnum.customfield;
                    }
                }
                return DropDownTypeSourceEnum.none;
            }
        }
    }

    /// <summary>
    /// Reference from a report to one data source reached through one join. For example, SourceKey
    /// "12" with JoinKey "ItemRef" gives the Key "12?ItemRef".
    /// </summary>
    public class ReportDataSourceRef
    {
        public ReportDataSourceRef()
        {
            JoinKey = string.Empty;
            SourceKey = string.Empty;
            JoinLabel = string.Empty;
        }

        public String SourceKey { get; set; }
        public String JoinKey { get; set; }
        public String Key { get { return string.Format("{0}?{1}", SourceKey, JoinKey); } }

        /// <summary>
        /// Not serialized. GetJoinSQL recomputes and sets it each time a join is built.
        /// </summary>
        [JsonIgnore]
        public String TableAlias { get; set; }

        public String TableAliasDisplay { get; set; }
        public String JoinLabel { get; set; }
    }

    /// <summary>
    /// A report data source made of one or more record types, with its columns and the joins
    /// available from it.
    /// </summary>
    public class ReportDataSource 
    {
        public ReportDataSource()
        {
            Columns = new List<DataSourceColumn>();
            Types = new List<RecordTypeEnum>();
            Joins = new Dictionary<String, System.Attribute>();
            PointerSQL = string.Empty;
        }

        public List<RecordTypeEnum> Types { get; set; }      
        public List<DataSourceColumn> Columns { get; set; }
        public Dictionary<String, System.Attribute> Joins { get; set; }

        public int SourceId { get; set; } // sources id
        public int JoinToSourceId { get; set; }  // joined to sources id (parent);
        public String JoinSQL { get; set; }
        public String TableName { get; set; }
        /// <summary>
        /// Joins the numeric values of the record types. For example, types with values 3 and 7
        /// give "3-7".
        /// </summary>
        public String Key { get { return String.Join("-", Types.Cast<int>().ToArray()); } }

        public bool HasType(RecordTypeEnum rType)
        {
            return (Types.Where(r => r == rType).Count() > 0);   
        }

        public JoinTypeEnum JoinType { get; set; }

        public String GetJoinSQL(String foreignTable, ReportDataSourceRef dRef)
        {
            // The indexer throws if JoinKey is not registered. A registered null entry selects the
            // template-based join below. Setting TableAlias here changes dRef as a side effect.
            dynamic joinDetail = this.Joins[dRef.JoinKey];
            dRef.TableAlias = GetTableAlias(dRef);
            // if the parent is null then build the join part without using the foreign tables name (when
            // this join is being concated to a query against the base table), otherwise use the foreign 
            // tables name (when the join being concated to an existing join) 
            if (joinDetail == null)
            {
                // The template's {FT} becomes the bracketed foreign table and {TA} becomes this
                // join's alias.
                string joinSQL = this.JoinSQL.Replace("{FT}", "[" + foreignTable + "]").Replace("{TA}", dRef.TableAlias);
                // A temporary join attribute used only to produce the JOIN keyword that matches
                // this source's JoinType.
                NCJoinField helper = new NCJoinField
                {
                    Type = this.JoinType,
                    TableName = this.TableName,
                    ConcateAlias = false
                };
                // Produces " <join keyword>[TableName]  AS T_… ON <condition>".
                return " " + helper.GetJoinFirstPart() + "[" + this.TableName + "]  AS " + dRef.TableAlias + " ON  " + joinSQL;
            }
            else
            {
                // Dispatched at run time, so the stored attribute must provide a
                // GetFromSQL(string, string) method.
                return " " + joinDetail.GetFromSQL(foreignTable, dRef.TableAlias);
            }
        }

        public String GetTableAlias(ReportDataSourceRef dRef)
        {
            // Makes the reference key usable as an SQL alias. For example, "3-7?ItemRef" becomes
            // "T_3_7_ItemRef".
            return String.Format("T_{0}", dRef.Key.Replace('?','_').Replace('|', '_').Replace('-', '_'));
        }

        public String PointerSQL { get; set; }
        public int DisplayOrder { get; set; }
        public string DisplayName { get; set; }
    }



    #endregion

}
