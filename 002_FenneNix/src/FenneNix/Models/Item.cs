/*
 * Represents an inventory item that loads, saves and deletes itself through data services scoped
 * to the ItemInventory table. Load picks a loader from the object's runtime subtype, and each
 * loader fills this same instance in place. Kits also read a stored procedure that returns
 * components with their selections, then their rules. Save writes inside one database transaction
 * that covers the record, the stock recalculation, the kit price update, the group change and the
 * sync queue. Delete and most saves then start an alert task that is not awaited. Every operation
 * needs AppSession, set by the constructor or afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using FenneNix.Synchronization;

namespace FenneNix
{
    /// <summary>
    /// Class that represents a NetCompoents Item, this class is a central class to NetCompoents
    /// and gives access to Invoices, Correspondance orders, Purchase orders, Correspondance Bills,
    /// Purchase Bills, Adjustments and Inventory Balances
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class Item : AOComplexSyncedEntity
    {
        /// <summary>
        /// Stores the session that every data service built here receives; SetDefaults then marks
        /// the object as new with a default unit of measure.
        /// </summary>
        public Item(SessionInfo session)
        {
            AppSession = session;
            //SetUp defaults so we are always ready to save (the defaults will be overwritten on the load)
            SetDefaults();
        }

        /// <summary>
        /// Leaves AppSession null, so the caller must assign it before Load, Delete or Save; Load
        /// and Delete throw MissingSessionInfoException without it.
        /// </summary>
        public Item()
        {
            //SetUp defaults so we are always ready to save (the defaults will be overwritten on the load)
            SetDefaults();
        }

        /// <summary>
        /// These two names are passed to every DataServiceAttributes built here and are joined by
        /// GetWhere into the id filter; CustomFieldTable also returns _table.
        /// </summary>
        private string _table = "ItemInventory";
        private string _idCol = "NCItemInventoryID";

        #region Properties
        /// <summary>
        /// Gets and sets an Item's Id
        /// </summary>
        [NCColumn(Name = "NCItemInventoryID")]
        [NCReadOnly]
        public override int Id
        {
            // Pass-through to the base value; the override only carries the NCColumn mapping to
            // NCItemInventoryID and the read-only marker.
            get { return base.Id; }
            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// Gets and sets an Record's Full Name
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        [NCReadOnly]
        public override string FullName
        {
            // Pass-through to the base value, carrying display, import-exclusion and read-only
            // attributes.
            get { return base.FullName; }
            set { base.FullName = value; }
        }

        /// <summary>
        /// Gets Item type
        /// </summary>
        [NCColumn(Name = "NCItemTypeID")]
        [NCExcludeFromImport]
        [NCReadOnly]
        public ItemTypeEnum Type { get; set; }

        /// <summary>
        /// Gets and sets an Item's RecordInfo
        /// </summary>
        [NCExcludeFromRole]
        [NCRecordInfoColumns(CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy", CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo
        {
            // Pass-through to the base; NCRecordInfoColumns maps the created/modified user and
            // time fields to the CreatedBy, ModifiedBy, TimeCreated and TimeModified columns.
            get
            {
                return base.RecordInfo;
            }
            set
            {
                base.RecordInfo = value;
            }
        }

        /// <summary>
        /// Application session object 
        /// </summary>
        [ScriptIgnore]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        public SessionInfo AppSession { get; set; }

        /// <summary>
        /// Is the object loaded from the DataBase
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromRole]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Is this a newly created object
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromRole]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        public bool IsNew { get; internal set; }

        /// <summary>
        /// Preferences of the Company
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public List<CompanyPref> Prefs { get; set; }

        /// <summary>
        /// Custom Fields data collection
        /// </summary>
        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// Read-only, returning _table, and excluded from save and load.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string CustomFieldTable
        {
            get { return _table; }
        }
        /// <summary>
        /// Gets and sets the sales description
        /// </summary>
        [NCColumn(Name = "SalesDesc")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual string Description { get; set; }

        /// <summary>The price and preferred vendor the item's lists, imports and labels name (ItemBuyOrSell's and KitItem's own hide them)</summary>
        public virtual decimal Price { get; set; }

        /// <summary>
        /// Carries no mapping attributes here, unlike the neighbouring references.
        /// </summary>
        public virtual EntityRef PrefVendorRef { get; set; }

        /// <summary>
        /// Gets and sets the unite of measurement
        /// </summary>
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef UomRef { get; set; }

        /// <summary>
        /// Gets and sets the make/use type/Item Group
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "MakeUseTypeID", PrimaryKey = "MakeUseTypeID", PrimaryName = "MakeUseTypeName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ItemGroup)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef ItemGroupRef { get; set; }

        /// <summary>
        /// Gets and sets the notes
        /// </summary>
        [NCColumn(Name = "Notes")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the link to the proxy
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "Proxy", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef ProxyRef { get; set; }

        /// <summary>
        /// Derived from ProxyRef and never stored: true only when ProxyRef is set and its Id is
        /// nonzero, so a ProxyRef with Id 0 gives false. The setter discards the value. Save uses
        /// this flag to choose between the sync queue and the deletion queue.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool HasProxy
        {
            get { return ProxyRef != null && ProxyRef.Id != 0; }
            set
            {
                //Read only has no effect here
            }
        }

        /// <summary>
        /// Gets or sets the Image File (this is not updatable from APIs)
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Image")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [NCExcludeFromRole]
        public string ImageFile { get; set; }

        /// <summary>
        /// Nullable; any value, including 0, makes IsStyleItem true.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        public int? StyleMatrixId { get; set; }

        /// <summary>
        /// True whenever StyleMatrixId has a value, false when it is null; it has no setter and is
        /// excluded from save and load.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromRole]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsStyleItem
        {
            get
            {
                return StyleMatrixId.HasValue;
            }
        }


        /// <summary>
        /// Gets or sets the type of the Kit Item
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromRole]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [NCReadOnly]
        public KitTypeEnum KitType { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Copies an item group's defaults onto this item: unit of measure, group reference, item
        /// type and default proxy. The proxy is overwritten even when the group's default is null,
        /// which turns HasProxy to false. Then it copies the accounts that fit the subtype. group
        /// must not be null.
        /// </summary>
        public void SetItemGroup(ItemGroup group)
        {
            UomRef = group.UomRef;
            ItemGroupRef = new EntityRef() { Id = group.Id, Name = group.Name };
            Type = group.ItemType;

            ProxyRef = group.DefaultProxyRef;

            // Only the first matching branch of this chain runs, so a class that matches more than
            // one test takes the accounts of the earliest one.
            if (this is NonPartItem)
            {
                //non-part item
                ((NonPartItem)this).ExpenseAccountRef = group.ExpenseAccountRef;
            }
            else if (this is PartItem)
            {
                //part item
                PartItem item = (PartItem)this;
                item.AssetAccountRef = group.AssetAccountRef;
                item.COGSAccountRef = group.COGSAccountRef;
            }
            else if (this is ServiceItem)
            {
                //service item
                ((ServiceItem)this).ExpenseAccountRef = group.ExpenseAccountRef;
            }
            else if (this is JobItem)
            {
                //job item
                ((JobItem)this).ExpenseAccountRef = group.ExpenseAccountRef;
            }
            else if (this is OtherChargeItem)
            {
                //other charge item
                ((OtherChargeItem)this).ExpenseAccountRef = group.ExpenseAccountRef;
            }
            else if (this is AssemblyItem)
            {
                //assembly item
                AssemblyItem item = (AssemblyItem)this;
                item.AssetAccountRef = group.AssetAccountRef;
                item.COGSAccountRef = group.COGSAccountRef;
            }

            // Independent of the chain above: an item that is also an ItemBuyOrSell gets the
            // income account and UOM set in addition to the subtype accounts.
            if (this is ItemBuyOrSell)
            {
                ItemBuyOrSell item = (ItemBuyOrSell)this;
                item.IncomeAccountRef = group.IncomeAccountRef;
                item.UomSetRef = group.UomSetRef;
            }
        }

        /// <summary>
        /// Loads the item, using the loading method that fits the item's type
        /// </summary>
        /// <param name="id">ID of the item to load</param>
        public void Load(int id)
        {
            // The session check comes before any state changes, so a failed call leaves IsNew and
            // Prefs untouched.
            if (AppSession == null)
            {
                throw new MissingSessionInfoException();
            }

            // IsNew is cleared and preferences are loaded before the data itself; LoadPrefs
            // chooses kit pricing or UOM set preferences from the same subtype tests used below.
            IsNew = false;
            LoadPrefs();

            // The order of the type tests matters: kit types first, then the sale, purchase and
            // use views, then the accounting subtypes. LoadItem is the fallback and casts to
            // ItemBuyOrSell, so an object reaching it must be one. LoadKit casts to KitItem, so a
            // KitItemForSale must also be a KitItem.
            if (this is KitItem || this is KitItemForSale)
            {
                LoadKit(id);
            }
            else if (this is RegularItemForSale)
            {
                LoadRegularItemForSale(id);
            }
            else if (this is ItemForPurchase)
            {
                LoadItemForPurchase(id);
            }
            else if (this is ItemForUse)
            {
                LoadItemForUse(id);
            }
            else if (this is PartItem)
            {
                LoadPart(id);
            }
            else if (this is NonPartItem)
            {
                LoadNonPart(id);
            }
            else if (this is AssemblyItem)
            {
                LoadAssembly(id);
            }
            else if (this is ServiceItem)
            {
                LoadService(id);
            }
            else if (this is OtherChargeItem)
            {
                LoadOtherCharge(id);
            }
            else if (this is JobItem)
            {
                LoadJob(id);
            }
            else
            {
                LoadItem(id);
            }

            // Set only after the chosen loader returns; an exception from any loader leaves
            // IsLoaded unchanged.
            IsLoaded = true;
        }

        /// <summary>
        /// Deletes an item
        /// </summary>
        /// <param name="id">The ID of the item to delete </param>
        /// <returns>true if succeeded, false otherwise</returns>
        public bool Delete(int id)
        {
            if (AppSession == null)
            {
                throw new MissingSessionInfoException();
            }

            // The item is loaded before the delete so the alert task below still has the record's
            // data once the row is gone.
            DataServiceAttributes<Item> service = new DataServiceAttributes<Item>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);

            Item itemToDelete = service.Load(id);
            ItemService itemService = new ItemService(AppSession);
            RecordTypeEnum recordType = itemService.GetRecordTypeByItemType(itemToDelete.Type);
            bool retVal = service.Delete(id);
            // The background task gets a separate SessionInfo filled by CopyCommonProperties, not
            // AppSession itself.
            var sessionClone = AppSession.CopyCommonProperties<SessionInfo, SessionInfo>(new SessionInfo());
            // The alert task is started and not awaited, so Delete returns retVal at once and
            // exceptions thrown inside the task do not reach the caller. It is started whatever
            // service.Delete returned.
            Task.Factory.StartNew(() =>
            {
                var alertSvc = new AlertService(sessionClone);
                alertSvc.ProcessAlert(itemToDelete, RecordTypeEnum.Item, RunAlertAfterEnum.Delete);
            });
            return retVal;
        }

        /// <summary>
        /// Saves the item
        /// </summary>
        /// <param name="itemType">The type of the item (this will choose the right method to call based on type)</param>
        /// <param name="excludedProperties">Properties that are not saved</param>
        public void Save(ItemTypeEnum itemType, string[] excludedProperties = null)
        {
            // One DBConn is shared by every service below through its DB property, so all of their
            // writes join the transaction opened further down.
            DBConn db = AppSession.GetDBContext();
            CompanyPrefService cpService = new CompanyPrefService(AppSession);
            // Read before the transaction starts; false is the default when the preference is not
            // set.
            var updateKitPrice = cpService.GetPrefValue("UpdateKitPrice", typeof(bool), false);
            // Captured before saving so the alert chooses Create or Modify from the state at call
            // time; Id 0 means a new record.
            bool isCreate = (this.Id == 0);
            try
            {
                ItemService itemService = new ItemService(AppSession);
                int currentItemGroupId = 0;
                RecordTypeEnum detailRecordType = itemService.GetRecordTypeByItemType(itemType);
                //get the current item group so that we know if we need to call ChangeGroup
                // we have to check before saving in case they have changed the item group
                if (this.Id != 0)
                {
                    // Read before the record is written, because afterwards the stored group would
                    // already be the new one; ChangeGroup needs both the old and the new id. For a
                    // new item the old id stays 0.
                    currentItemGroupId = itemService.GetItemGroupId(this.Id);
                }

                // From here until commit or rollback, every statement runs inside this
                // transaction.
                db.OpenConnection();
                db.StartTransaction();

                if (AppSession == null)
                {
                    throw new MissingSessionInfoException();
                }

                // Job and Assembly have dedicated services and cast this to JobItem or
                // AssemblyItem, so itemType must match the object's real class. Every other type
                // is saved by the generic attribute-driven service as an Item.
                switch (itemType)
                {
                    case ItemTypeEnum.Job:
                        //job item
                        new JobItemService(AppSession) { DB = db, ExcludeProperties = excludedProperties  }.Save((JobItem)this);
                        break;
                    case ItemTypeEnum.Assembly:
                        //comp item
                        AssemblyItemService service = new AssemblyItemService(AppSession);
                        service.DB = db;
                        service.ExcludeProperties = excludedProperties;
                        service.Save((AssemblyItem)this);
                        break;
                    default:
                        new DataServiceAttributes<Item>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true) { DB = db, ExcludeProperties = excludedProperties }.Save(this);
                        break;
                }

                // Job items skip both the stored-procedure recalculation and the kit price update.
                if (itemType != ItemTypeEnum.Job)
                {
                    //Update the item's Tot Available
                    db.ExecNonQuery(" exec sp_RecalcDep " + this.Id);

                    //Updated the kit prices if pref is on and this is a buy or sell item
                    if (updateKitPrice && this is ItemBuyOrSell)
                    {
                        // With the UpdateKitPrice preference on, every KitSelection row that uses
                        // this item as its selection gets the item's Price, formatted through
                        // DBFunc.FixNonString.
                        ItemBuyOrSell item = (ItemBuyOrSell)this;
                        db.ExecNonQuery(" update KitSelection set price = " + DBFunc.FixNonString(item.Price) + " where [KitSelectionItemID] = " + this.Id);
                    }
                }

                // Runs after the record is written, with the group id read before the save and the
                // current ItemGroupRef, so ItemGroupRef must not be null here.
                itemService.DB = db;
                itemService.ChangeGroup(Id, currentItemGroupId, ItemGroupRef.Id);

                // Only buy-or-sell items touch the sync queue. An item without a proxy is queued
                // for sync; one with a proxy is queued for deletion instead.
                if (this is ItemBuyOrSell)
                {
                    ItemBuyOrSell item = (ItemBuyOrSell)this;
                    var syncService = new SyncQueueService(AppSession);
                    syncService.DB = db;
                    if (!item.HasProxy)
                    {
                        syncService.AddToSyncQ(RecordTypeEnum.Item, item.Id, item);
                    }
                    else
                    {

                        syncService.AddToSyncQForDeletion(item, RecordTypeEnum.Item);
                    }
                }

                // Committing last means a failure in any step above, including the group change or
                // the sync queue, rolls back the record write as well.
                if (db.HasTransaction)
                {
                    //commit transaction
                    db.CommitTransaction();
                }
            }
            catch 
            {
                // Rolls back whatever part was written, then rethrows the original exception; the
                // finally block closes the connection on both paths.
                if (db.HasTransaction)
                {
                    //rollback transaction
                    db.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }

            // Reached only after a successful commit, because failures rethrow above. Assembly and
            // Job saves start no alert here. The task captures this, so it reads the object's
            // state at the moment it runs, not at the moment Save returned.
            if (itemType != ItemTypeEnum.Assembly && itemType != ItemTypeEnum.Job)
            {
                var sessionClone = AppSession.CopyCommonProperties<SessionInfo, SessionInfo>(new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    var alertSvc = new AlertService(sessionClone);
                    RunAlertAfterEnum onEvent = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                    alertSvc.ProcessAlert(this, RecordTypeEnum.Item, onEvent);
                });
            }
        }

        #region Load methods

        /// <summary>
        /// Loads the data for a kit (the object must be of a Kit Item/Kit For Sale type)
        /// </summary>
        /// <param name="id">ID of the item to load</param>
        private void LoadKit(int id)
        {
            // Fills this kit from its ItemInventory row, then reads sp_LoadKit. The first result
            // set has one row per component and selection; the second holds the component rules.
            // Component rows are grouped by noticing a change of KitComponentID, so they must come
            // consecutively. For example, IDs 5, 5, 7 give two components, but 5, 7, 5 would give
            // three.
            Item theItem = this;

            KitItem kitItem = (KitItem)this;

            DataServiceAttributes<KitItem> service = new DataServiceAttributes<KitItem>(AppSession, _table, _idCol, RecordTypeEnum.KitItem, processAlerts: true);

            service.Load(GetWhere(id), kitItem);
            KitItemForSale kitItemForSale = null;
            // Header values that repeat on every row, the kit image and ConfigBOM default cost and
            // price, are taken from the first row only.
            bool isLoaded = false; //to avoid setting the image multiple times

            if (this is KitItemForSale)
            {
                kitItemForSale = (KitItemForSale)this;
            }

            int currentCompID = 0;
            KitComponent comp = null;
            bool isComponentActive = true;
            using (var reader = service.DB.ExecReader("exec sp_LoadKit " + id))
            {

                while (reader.Read())
                {
                    if (!isLoaded)
                    {
                        //deal with the image:
                        if (reader["PicName"] != System.DBNull.Value)
                        {
                            kitItem.DefaultImage = new ItemImage()
                            {
                                Name = DBFunc.DBStringValue(reader, "PicName", ""),
                                PhysicalPath = DBFunc.DBStringValue(reader, "PicPath", ""),
                                IsDoc = DBFunc.DBBoolValue(reader, "IsDoc", false),
                                IsWebResource = DBFunc.DBBoolValue(reader, "IsFromWeb", false)
                            };
                        }

                        //final price of the Kit
                        if (this is ConfigBOMForSale)
                        {
                            // The ConfigBOM defaults come from the first row's KICost and KIPrice,
                            // and DefaultPrice starts equal to DefaultStdPrice.
                            ConfigBOMForSale configBOMforSale = (ConfigBOMForSale)this;
                            configBOMforSale.DefaultStdCost = DBFunc.DBDecimalValue(reader, "KICost", 0);
                            configBOMforSale.DefaultStdPrice = DBFunc.DBDecimalValue(reader, "KIPrice", 0);
                            configBOMforSale.DefaultPrice = configBOMforSale.DefaultStdPrice;
                        }

                        isLoaded = true;
                    }

                    //move to a new component if we are no loaded
                    int comId = DBFunc.DBInt32Value(reader, "KitComponentID", 0);
                    // A new KitComponent starts only when the ID differs from the previous row's;
                    // otherwise comp keeps pointing at the current component and this row only
                    // adds a selection.
                    if (comId != currentCompID)
                    {
                        comp = new KitComponent();
                        comp.Id = comId;
                        comp.Type = (KitCompTypeEnum)DBFunc.DBInt16Value(reader, "ComponentType", 0);
                        comp.IsActive = DBFunc.DBBoolValue(reader, "IsActive", true);
                        comp.DisplayOrder = DBFunc.DBInt16Value(reader, "DisplayOrder", 0);
                        comp.Name = DBFunc.DBStringValue(reader, "ComponentName", "");
                        comp.Description = DBFunc.DBStringValue(reader, "Description", "");

                        // Plain kits keep every component; for-sale kits keep only active ones. An
                        // inactive component is still tracked in comp but is not added, and
                        // isComponentActive makes its selection rows be skipped. Stored display
                        // orders are shifted up by one, so 0 becomes 1.
                        if (!(this is KitItemForSale) || comp.IsActive)
                        {
                            //for UI purposes
                            comp.DisplayOrder = (short)(comp.DisplayOrder + 1);//so that first display order is one and not 0
                            kitItem.Components.Add(comp);
                            isComponentActive = true;
                        }
                        else
                        {
                            //if we are in a KiTItem for sale (configurater or BOM, 
                            //we want to make sure that deactivated components don't play a role at all.
                            isComponentActive = false;
                        }

                        currentCompID = comId;
                    }

                    //add the selections to the components
                    if (isComponentActive)
                    {
                        // dynamic lets one block of assignments fill either selection class, which
                        // is chosen at run time by the kit's type.
                        dynamic sel;
                        if (this is KitItemForSale)
                        {
                            sel = new KitSelectionForSale();
                        }
                        else
                        {
                            sel = new KitSelection();
                        }
                        sel.Id = DBFunc.DBInt32Value(reader, "KitSelectionID", 0);
                        sel.IsDefault = DBFunc.DBBoolValue(reader, "IsDefault", true);
                        sel.IsOneTime = DBFunc.DBBoolValue(reader, "IsOneTime", true);
                        sel.IsActive = DBFunc.DBBoolValue(reader, "SelectionIsActive", true);
                        sel.ItemRef = new EntityRef()
                        {
                            Id = DBFunc.DBInt32Value(reader, "KitSelectionItemID", 0),
                            Name = DBFunc.DBStringValue(reader, "FullName", "")
                        };

                        sel.Description = DBFunc.DBStringValue(reader, "SalesDesc", "");
                        sel.PricePer = DBFunc.DBDecimalValue(reader, "Price", 0);//price
                        sel.QuantityPer = DBFunc.DBDecimalValue(reader, "QtyPerUnit", 0);//QuantityPer
                        sel.BOMComponentId = DBFunc.DBInt32ValueN(reader, "BOMCompID");


                        // Inclusion depends on the component type: Variable uses the default flag,
                        // YesNo uses the inverse of IsOptional, and any other type is always
                        // included. For example, a YesNo row with IsOptional 1 gives IsIncluded
                        // false and therefore IsOptional true.
                        if (comp.Type == KitCompTypeEnum.Variable)
                        {
                            sel.IsIncluded = sel.IsDefault;
                        }
                        else if (comp.Type == KitCompTypeEnum.YesNo)
                        {
                            sel.IsIncluded = !DBFunc.DBBoolValue(reader, "IsOptional", false );
                        }
                        else
                        {
                            sel.IsIncluded = true;
                        }
                        sel.IsOptional = !sel.IsIncluded;

                        //the picture of the selection if one exist will replace the default one
                        if (reader["SelPicName"] != System.DBNull.Value)
                        {
                            sel.DefaultImage = new ItemImage()
                            {
                                Name = DBFunc.DBStringValue(reader, "SelPicName", ""),
                                PhysicalPath = DBFunc.DBStringValue(reader, "SelPicPath", ""),
                                IsDoc = DBFunc.DBBoolValue(reader, "SelIsDoc", false),
                                IsWebResource = DBFunc.DBBoolValue(reader, "SelIsFromWeb", false)
                            };
                        }

                        //dummy selections will have Id = 0 and no name
                        //other selections will have a full name (otherwise it is the kit sel item's full name
                        if (sel.ItemRef.Id != 0)
                        {
                            //finally add the selection to the component
                            if (this is KitItemForSale)
                            {
                                KitSelectionForSale saleSel = (KitSelectionForSale)sel;
                                // In a for-sale kit an inactive selection is never included.
                                // IsSelected follows IsIncluded for YesNo, IsDefault for Variable,
                                // and is true for every other type.
                                saleSel.IsIncluded = saleSel.IsIncluded && saleSel.IsActive;
                                if (comp.Type == KitCompTypeEnum.YesNo)
                                {
                                    saleSel.IsSelected = saleSel.IsIncluded;
                                }
                                else if (comp.Type == KitCompTypeEnum.Variable)
                                {
                                    saleSel.IsSelected = saleSel.IsDefault;
                                }
                                else
                                {
                                    saleSel.IsSelected = true;
                                }
                                saleSel.UomRef = new EntityRef()
                                {
                                    Id = DBFunc.DBInt32Value(reader, "UOMID", 0),
                                    Name = DBFunc.DBStringValue(reader, "UOMShort", "")
                                };

                                saleSel.UomConversionRate = DBFunc.DBDecimalValue(reader, "ConvRate", 0);
                                saleSel.StdCost = DBFunc.DBDecimalValue(reader, "StdCost", 0);
                                saleSel.StdPrice = DBFunc.DBDecimalValue(reader, "StdPrice", 0);
                                // Keeps the kit-defined quantity and price next to QuantityPer and
                                // PricePer, before GetSelectionPrices runs below.
                                saleSel.KitQtyPer = saleSel.QuantityPer;
                                saleSel.KitPricePer = saleSel.PricePer;
                                comp.Selections.Add(saleSel);
                            }
                            else
                            {
                                comp.Selections.Add(sel);
                            }
                        }
                    }
                }
                //move to the next resule set containing the rules    
                reader.NextResult();

                // The second result set holds rules. Each rule is attached to the component with
                // the same KitComponentID, and rules for components that were not added, such as
                // inactive ones in a for-sale kit, are dropped.
                while (reader.Read())
                {
                    int compId = DBFunc.DBInt32Value(reader, "KitComponentID", 0);
                    comp = kitItem.Components.Where(r => r.Id == compId).FirstOrDefault();
                    if (comp != null)
                    {
                        KitRule rule = new KitRule();
                        rule.Id = DBFunc.DBInt32Value(reader, "CntrID", 0);
                        rule.DisplayOrder = DBFunc.DBInt16Value(reader, "DisplayOrder", 0);
                        rule.ComponentItemEntityRef = new EntityRef()
                        {
                            Id = DBFunc.DBInt32Value(reader, "KitComponentItemID", 0),
                            Name = DBFunc.DBStringValue(reader, "KitItemName", "")
                        };
                        rule.PreComponentEntityRef = new EntityRef()
                        {
                            Id = DBFunc.DBInt32Value(reader, "PreComponentID", 0),
                            Name = DBFunc.DBStringValue(reader, "PreComponentName", "")
                        };
                        rule.PreComponentItemEntityRef = new EntityRef()
                        {
                            Id = DBFunc.DBInt32Value(reader, "PreComponentItemID", 0),
                            Name = DBFunc.DBStringValue(reader, "PreItemName", "")
                        };
                        comp.Rules.Add(rule);
                    }
                }
            }

            // Runs after the reader is disposed, once every component, selection and rule is in
            // place, so pricing and rule inclusion see the complete kit.
            if (this is KitItemForSale)
            {
                kitItemForSale.GetSelectionPrices();
                kitItemForSale.SetRulesInclude();           

                if (this is ConfigBOMForSale)
                {
                    ((ConfigBOMForSale)theItem).SetupOrderCustomFields(new ConfigBOMSalesOrderLineItem());
                }
            }
        }

        /// <summary>
        /// Replaces Prefs wholesale: kit types get the KitPricing and EnableKitPerc preferences,
        /// and every other item gets EnableUOMSets.
        /// </summary>
        private void LoadPrefs()
        {
            CompanyPrefService cpSvc = new CompanyPrefService(AppSession);
            if (this is KitItem || this is KitItemForSale)
            {
                Prefs = cpSvc.GetPreferencesFromDB("KitPricing", "EnableKitPerc");
            }
            else
            {
                Prefs = cpSvc.GetPreferencesFromDB("EnableUOMSets");
            }
        }

        /// <summary>
        /// Loads the sales view and then overwrites StdPrice with fn_GetItemBasePrice evaluated at
        /// the user's current date and time. It also fills the customer part number, converts the
        /// prices to the sale unit and exchange rate, and sets the default bin.
        /// </summary>
        private void LoadRegularItemForSale(int id)
        {
            int one = 1;
            DataServiceAttributes<RegularItemForSale> service = new DataServiceAttributes<RegularItemForSale>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);


            RegularItemForSale item = (RegularItemForSale)this;
            service.Load(GetWhere(id), item);

            string query = string.Format("select [dbo].[fn_GetItemBasePrice] ({0},{1})", id, DBFunc.FixDate(AppSession.GetUserCurrentDateTime()));
            // The using block disposes the service's connection when the block ends, after both
            // queries.
            using (service.DB.Connection)
            {
                object result = service.DB.ExecScalar(query);
                if (result != null)
                { item.StdPrice = Convert.ToDecimal(result); }

                // The left join together with the IS NULL test also admits rows without a customer
                // match, and the loop keeps only the first CustomerNo returned.
                if (item.CustomerId != 0)
                {
                    string cmd = "SELECT ItemCustomer.CustomerNo " +
                                 " FROM         ItemInventory LEFT OUTER JOIN " +
                                 "     ItemCustomer ON ItemInventory.NCItemInventoryID = ItemCustomer.ItemID " +
                                 " WHERE (ItemCustomer.CustomerID = " + item.CustomerId + " OR ItemCustomer.CustomerID IS NULL) AND " +
                                 " (ItemInventory.NCItemInventoryID =" + Id + ")";
                    using (var reader = service.DB.ExecReader(cmd))
                    {
                        while (reader.Read())
                        {
                            item.CustomerPartNo = DBFunc.DBStringValue(reader, "CustomerNo", "");
                            break;
                        }
                    }
                }
            }

            //convert the prices
            if (item.SaleUomConversionRate == null || item.PreventUomConversion)
            {
                item.SaleUomConversionRate = one;
            }
            if (item.SaleUomRef == null)
            {
                item.SaleUomRef = this.UomRef;
            }

            // Conversion is skipped when both the UOM rate and the exchange rate are 1; otherwise
            // StdCost, StdPrice and AvgCost all go through GetDisplayAmount with the same two
            // factors.
            if (item.SaleUomConversionRate != one || item.ExchangeRate != 1)
            {
                item.StdCost = ConversionsHelper.GetDisplayAmount(item.SaleUomConversionRate.Value, item.StdCost, item.ExchangeRate);
                item.StdPrice = ConversionsHelper.GetDisplayAmount(item.SaleUomConversionRate.Value, item.StdPrice, item.ExchangeRate);
                item.AvgCost = ConversionsHelper.GetDisplayAmount(item.SaleUomConversionRate.Value, item.AvgCost, item.ExchangeRate);
            }
            
            // The default bin is looked up only when a location is set; with LocationId 0,
            // DefaultBinId keeps its loaded value.
            if (item.LocationId != 0)
            {
                ItemService itemService = new ItemService(AppSession);
                item.DefaultBinId = itemService.GetDefaultBinId(id, item.LocationId);
            }
        }

        /// <summary>
        /// Loads the purchase view, defaults the purchase unit and rate, then overlays the part
        /// number, cost and quantity from the vendor record when one exists for item.VendorId.
        /// </summary>
        private void LoadItemForPurchase(int id)
        {
            int one = 1;
            DataServiceAttributes<ItemForPurchase> service = new DataServiceAttributes<ItemForPurchase>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);

            ItemForPurchase item = (ItemForPurchase)this;
            service.Load(GetWhere(id), item);

            if (item.PurchaseUomConversionRate == null)
            {
                item.PurchaseUomConversionRate = one;
            }

            if (item.PurchaseUomRef == null)
            {
                item.PurchaseUomRef = this.UomRef;
            }

            ItemVendorService vendSvc = new ItemVendorService(AppSession);
            vendSvc.DB = service.DB;
            ItemVendor itemVendor = vendSvc.Load(id, item.VendorId);

            if (itemVendor.Id != 0)
            {
                item.VendorPartNo = itemVendor.VendorPartNo;
                item.Cost = itemVendor.Cost;
                item.Quantity = vendSvc.GetVendorQuantity(itemVendor, item.Quantity, item.PurchaseUomConversionRate.Value);
            }

            CompanyPrefService svc = new CompanyPrefService(AppSession);
            var stdCostHomeCurrency = svc.StandardCostInHomeCurrency;
            // When a vendor record was found and standard costs are not kept in the home currency,
            // the exchange rate is reset to 1, so the vendor cost is not converted by currency.
            if (item.ExchangeRate != 1 && itemVendor.Id != 0 && !stdCostHomeCurrency)
            {
                item.ExchangeRate = 1;
            }

            var includePurchUOMinCost = svc.UsePurchUOMCosts;
            // With UsePurchUOMCosts on, a factor of 1 is passed instead of the purchase rate, so
            // only the exchange rate applies. For example, a rate of 12 with the preference on
            // converts by currency alone.
            if (item.PurchaseUomConversionRate != one || item.ExchangeRate != 1)
            {
                item.Cost = ConversionsHelper.GetDisplayAmount(!includePurchUOMinCost ? item.PurchaseUomConversionRate.Value : 1, item.Cost, item.ExchangeRate);
            }

            if (item.LocationId != 0)
            {
                ItemService itemService = new ItemService(AppSession);
                item.DefaultBinId = itemService.GetDefaultBinId(id, item.LocationId);
            }
        }

        /// <summary>
        /// Loads the use view the same way as the purchase view, but with no vendor overlay. The
        /// cost is converted by the use-unit rate only, because the exchange factor passed is fixed
        /// at 1.
        /// </summary>
        private void LoadItemForUse(int id)
        {
            int one = 1;
            DataServiceAttributes<ItemForUse> service = new DataServiceAttributes<ItemForUse>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);

            ItemForUse item = (ItemForUse)this;
            service.Load(GetWhere(id), item);
            //convert the costs
            if (item.UseUomConversionRate == null)
            {
                item.UseUomConversionRate = one;
            }

            if (item.UseUomRef == null)
            {
                item.UseUomRef = this.UomRef;
            }

            if (item.UseUomConversionRate != one)
            {
                item.Cost = ConversionsHelper.GetDisplayAmount(item.UseUomConversionRate.Value, item.Cost, 1);
            }
            
            if (item.LocationId != 0)
            {
                ItemService itemService = new ItemService(AppSession);
                item.DefaultBinId = itemService.GetDefaultBinId(id, item.LocationId);
            }
        }

        /// <summary>
        /// The fallback loader; it maps this instance as an ItemBuyOrSell with the generic Item
        /// record type.
        /// </summary>
        private void LoadItem(int id)
        {
            DataServiceAttributes<ItemBuyOrSell> service = new DataServiceAttributes<ItemBuyOrSell>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);
            service.Load(GetWhere(id), (ItemBuyOrSell)this);
        }

        /// <summary>
        /// Maps only the columns declared on Item itself into this instance.
        /// </summary>
        private void LoadItemBase(int id)
        {
            DataServiceAttributes<Item> service = new DataServiceAttributes<Item>(AppSession, _table, _idCol, RecordTypeEnum.Item, processAlerts: true);
            service.Load(GetWhere(id), this);
        }

        private void LoadPart(int id)
        {
            DataServiceAttributes<PartItem> service = new DataServiceAttributes<PartItem>(AppSession, _table, _idCol, RecordTypeEnum.PartItem, processAlerts: true);
            // Builds the same filter that GetWhere returns, inline.
            service.Load(" WHERE " + _table + "." + _idCol+ "=" +id, (PartItem)this);
        }

        private void LoadNonPart(int id)
        {
            DataServiceAttributes<NonPartItem> service = new DataServiceAttributes<NonPartItem>(AppSession, _table, _idCol, RecordTypeEnum.NonPartItem, processAlerts: true);
            service.Load(GetWhere(id), (NonPartItem)this);
        }

        private void LoadAssembly(int id)
        {
            DataServiceAttributes<AssemblyItem> service = new DataServiceAttributes<AssemblyItem>(AppSession, _table, _idCol, RecordTypeEnum.AssemblyItem, processAlerts: true);
            service.Load(GetWhere(id), (AssemblyItem)this);
        }

        private void LoadService(int id)
        {
            DataServiceAttributes<ServiceItem> service = new DataServiceAttributes<ServiceItem>(AppSession, _table, _idCol, RecordTypeEnum.ServiceItem, processAlerts: true);
            service.Load(GetWhere(id), (ServiceItem)this);
        }

        private void LoadJob(int id)
        {
            DataServiceAttributes<JobItem> service = new DataServiceAttributes<JobItem>(AppSession, _table, _idCol, RecordTypeEnum.JobItem, processAlerts: true);
            service.Load(GetWhere(id), (JobItem)this);
        }

        private void LoadOtherCharge(int id)
        {
            DataServiceAttributes<OtherChargeItem> service = new DataServiceAttributes<OtherChargeItem>(AppSession, _table, _idCol, RecordTypeEnum.OtherChargeItem, processAlerts: true);
            service.Load(GetWhere(id), (OtherChargeItem)this);
        }

        /// <summary>
        /// Builds the id filter used by the loaders. For example, id 42 gives " WHERE
        /// ItemInventory.NCItemInventoryID=42".
        /// </summary>
        private string GetWhere(int id)
        {
            return " WHERE " + _table + "." + _idCol + "=" + id;
        }


        #endregion

        /// <summary>
        /// Gives a new object a default unit of measure and IsNew true, so it can be saved before
        /// any load; Load later sets IsNew to false and replaces UomRef with the stored value.
        /// </summary>
        private void SetDefaults()
        {
            UomRef = new EntityRef() { Id = SystemConsts.DefaultUom };
            
            IsNew = true;
        }
        #endregion
    }
}
