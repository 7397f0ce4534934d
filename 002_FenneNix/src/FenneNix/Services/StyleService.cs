/*
 * Manages styles stored in tblStyle and their matrix rows in tblStyleMatrix, along with the
 * inventory items, vendor links, attribute order rows and sync-queue entries behind them. AddStyle
 * creates the style's parent item and the style itself. UpdateStyle loads a style through its
 * parent item's id, shifts every matrix row by the cost and price change, saves the item and
 * style, then hands off to SaveStyleItems. SaveStyleItems creates or updates one inventory item
 * per matrix row for MultipleItem styles, naming them with GetNameAndDescription, and removes rows
 * that are no longer in the style. Every helper service is given this instance's DB, so all their
 * writes run on one connection and inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix.Resources;
using FenneNix.Services;
using FenneNix;


namespace FenneNix
{
    /// <summary>
    /// Data service for Style records. The DB field it inherits is shared with every helper service
    /// it creates and decides who owns the transaction in SaveStyleItems.
    /// </summary>
    public class StyleService : DataServiceAttributes<Style>
    {
        /// <summary>
        /// Binds the service to table tblStyle with key column StyleID and record type Style.
        /// </summary>
        public StyleService(SessionInfo session)
            : base(session, "tblStyle", "StyleID", RecordTypeEnum.Style, true)
        {
           
        }

        /// <summary>
        /// Styles are written only through AddStyle, UpdateStyle or SaveStyleItems; calling Save
        /// always throws.
        /// </summary>
        public override Style Save(Style data)
        {
            throw new Exception("This load method has been overriden");
        }

        /// <summary>
        /// Finds the style by its StyleItemID column, which holds the parent item's id, not by
        /// StyleID. For example, Load(42) appends " Where tblStyle.StyleItemID=42" to the load
        /// query, then fills Items from tblStyleMatrix rows whose StyleID matches the loaded style.
        /// </summary>
        public override Style Load(int itemid)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            Style item = Load(string.Format(@" Where {0}.{1}={2}", TableName, "StyleItemID", itemid));
            DataServiceAttributes<StyleItem> iservice = new DataServiceAttributes<StyleItem>(AppSession, "tblStyleMatrix", "StyleMatrixID", RecordTypeEnum.StyleItem, true);
            // Reuses this DB so the matrix query runs on the same connection and transaction as
            // the style query.
            iservice.DB = DB;
            item.Items = iservice.List(iservice.BuildLoadSQL(new StyleItem()) + " where tblStyleMatrix.StyleID = " + item.Id);
            return item;            
        }
        

        /// <summary>
        /// Creates the parent inventory item, an optional default vendor link, the style row and
        /// its ordered attribute links, all in one transaction. The order of the attributes array
        /// sets each attribute's DisplayOrder.
        /// </summary>
        public Style AddStyle(Style data, int[] attributes)
        {
            DB = AppSession.GetDBContext();            
            //We ned knowladge of the type of the item, to crate the corect type of item behind the style join
            RecordTypeEnum itemType = RecordTypeEnum.PartItem;
            ItemGroupService igservice = new ItemGroupService(AppSession);
            igservice.DB = DB;
            // The item group is read before the transaction opens, so this lookup runs outside it.
            ItemGroup ig = igservice.Load(data.ItemGroupRef.Id);            

            // Assembly groups give AssemblyItem and NonInventoryPart groups give NonPartItem; any
            // other group keeps PartItem. GetStyleItemRecordType applies the same mapping.
            if (ig.ItemType == ItemTypeEnum.Assembly)
                itemType = RecordTypeEnum.AssemblyItem;
            else if (ig.ItemType == ItemTypeEnum.NonInventoryPart)
                itemType = RecordTypeEnum.NonPartItem;            

            //create an empty item
            dynamic item = Activator.CreateInstance(DataServiceHelper.GetType(itemType));
            // The style's own group decides the item type, but the saved item is then filed under
            // SystemConsts.StyleItemGroupId further down.
            item.SetItemGroup(ig);
            try
            {
                DB.OpenConnection();                
                DB.StartTransaction();

                // Cast of the same object, so every change through dummyItem also changes item,
                // which is what gets saved.
                ItemBuyOrSell dummyItem = (ItemBuyOrSell)item;

                //Add style item
                dummyItem.ItemGroupRef.Id = SystemConsts.StyleItemGroupId;

                dummyItem.Name = data.Name;
                dummyItem.Description = data.Description;
                dummyItem.Price = data.Price;
                dummyItem.StdCost = data.Cost;
                dummyItem.UomRef = data.UomRef;
                dummyItem.UomSetRef = data.UomSetRef;                                

                var iservice = DataServiceHelper.GetService(itemType, AppSession);
                iservice.DB = DB;

                // Save returns the stored item; its Id is used for the vendor link, the style's
                // ItemRef and the sync entry.
                item = iservice.Save(item);

                // A vendor link is added only when VendorRef is set with a positive id. It becomes
                // the active default vendor at the style's cost.
                if (data.VendorRef != null && data.VendorRef.Id > 0)
                {
                    ItemVendorService ivservice = new ItemVendorService(AppSession);
                    ivservice.DB = DB;

                    ItemVendor iv = new ItemVendor()
                    {
                        ItemRef = new EntityRef { Id = item.Id },
                        VendorRef = data.VendorRef,
                        Cost = data.Cost,
                        IsActive = true,
                        IsDefault = true
                    };

                    ivservice.Save(iv);
                }

                // The style must point at the new item before Insert; Insert returns the style
                // with the Id that the attribute links need.
                data.ItemRef = new EntityRef { Id = item.Id };
                data = Insert(data);
                ItemStyleAttributeService isservice = new ItemStyleAttributeService(AppSession);
                isservice.DB = DB;
                //insert item style attributes with order					     
                for (var i = 0; i < attributes.Length; i++)
                {
                    var attrId = attributes[i];

                    // DisplayOrder is 1-based. For attributes {7, 3}, attribute 7 gets order 1 and
                    // attribute 3 gets order 2. An index past 32766 makes Convert.ToInt16 throw,
                    // and the catch below rolls everything back.
                    var attr = new ItemStyleAttribute
                    {
                        StyleRef = new EntityRef { Id = data.Id },
                        StyleAttributeRef = new EntityRef { Id = attrId },
                        DisplayOrder = Convert.ToInt16(i + 1)
                    };

                    isservice.Save(attr);
                }

                FenneNix.Synchronization.SyncQueueService qservice = new FenneNix.Synchronization.SyncQueueService(AppSession);
                qservice.DB = DB;
                // The parent item is queued under the record type chosen from its group.
                qservice.AddToSyncQ(itemType, item.Id, item);
                
                if (DB.HasTransaction)
                    DB.CommitTransaction();
            }
            catch
            {
                // Undoes every insert made above before rethrowing; the finally block closes the
                // connection in both outcomes.
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }

        /// <summary>
        /// The item passed in is the style's parent item. Its id finds the style through
        /// StyleItemID, and its edited values become the style's new values.
        /// </summary>
        public Style UpdateStyle(ItemBuyOrSell item)
        {
            DB = AppSession.GetDBContext();
            Style s = null;
            
            try
            {
                //Get the style before updayes
                s = Load(item.Id);
                
                // Compared before s.Name is overwritten. SaveStyleItems uses it to decide whether
                // generated items are renamed from the style name or keep their Sku.
                bool nameChanged = s.Name != item.Name;
                
                decimal costBefore = s.Cost;
                decimal priceBefore = s.Price;

                //we get the gut data, not any changes, we need to get the diff
                s.Cost = item.StdCost;
                s.Price = item.Price;
                s.Name = item.Name;
                s.Description = item.Description;
                s.UomSetRef = item.UomSetRef;
                s.UomRef = item.UomRef;

                // Deltas are new minus old. For example, cost going from 10 to 12 gives a delta of
                // 2, which is added to every matrix row below.
                decimal setCostDelta = s.Cost - costBefore;
                decimal setPriceDelta = s.Price - priceBefore;
                // Runs before the transaction opens, against the rows currently stored, so a
                // change that would push any row negative fails before anything is written.
                ValidateChangesInCostOrPrice(s.Id, setPriceDelta, setCostDelta);

                //load attributes
                StyleAttributeService sasrv = new StyleAttributeService(AppSession);
                sasrv.DB = DB;
                // Selections are loaded because ValidateStyleItem counts the attributes and
                // GetNameAndDescription resolves selection ids into abbreviations and names.
                s.Attributes = sasrv.LoadByStyleId(s.Id,loadSelections:true);        

                foreach (var si in s.Items)
                {                    
                    //Cost and price here are the main (highest cost item in the style)
                    //and the style might have STyleAdjustments (not yet mplemented)
                    si.Cost += setCostDelta;
                    si.Price += setPriceDelta;                        
                    si.StyleCost = s.Cost; // the differences SaveStyleItems adds to the style's cost and price stay the item's own
                    si.StylePrice = s.Price;
                }

                
                // The connection is opened here, after all loading and validation.
                DB.OpenConnection();
                DB.StartTransaction();

                item.AppSession = AppSession;
                // The parent item needs AppSession set on 178 before it can save itself by its own
                // Type.
                item.Save(item.Type);

                this.Update(s);
                
                // DB is already set at this point, so SaveStyleItems treats it as supplied by the
                // caller. It opens no transaction of its own and saves every row, not only the
                // changed ones.
                SaveStyleItems(s, nameChanged);
                if (DB.HasTransaction)
                    DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return s;
        }
        
        /// <summary>
        /// Picks the item service that matches the record type from GetStyleItemRecordType; any
        /// other type falls back to the plain ItemService.
        /// </summary>
        dynamic GetItemService(RecordTypeEnum recordType)
        {            
            switch (recordType)
            {
                case RecordTypeEnum.PartItem:
                    //NOT Sure Why we do PartItemSerice in PartItem style part, it inherits both Parts and Styles    
                    return new PartItemService(AppSession);                    
                    
                case RecordTypeEnum.NonPartItem:
                    return new NonPartItemService(AppSession);
                    
                case RecordTypeEnum.AssemblyItem:
                    return new AssemblyItemService(AppSession);
                    
                default:
                    return new ItemService(AppSession);
                    
            }            
        }

        /// <summary>
        /// Counts the stored matrix rows whose price or cost would drop below zero once the delta
        /// is added. For example, a row priced 5 with a delta of -7 gives -2, so it throws. A zero
        /// delta skips that query.
        /// </summary>
        private void ValidateChangesInCostOrPrice(int styleid, decimal priceDelta, decimal costDelta)
        {
            try
            {
                
                if (priceDelta != 0)
                {
                    if (Convert.ToInt32(DB.ExecScalar(string.Format("SELECT count(stylematrixid) FROM tblStyleMatrix where styleId = {0} and Price+{1}<0",
                        styleid, priceDelta))) > 0)
                        throw new Exception(ValidationErrors.LowerPriceModifierOfItemPrice);
                }
                

                if (costDelta != 0)
                {
                    if (Convert.ToInt32(DB.ExecScalar(string.Format("SELECT count(stylematrixid) FROM tblStyleMatrix where styleId = {0} and Cost+{1}<0",
                        styleid, costDelta))) > 0)
                        throw new Exception(ValidationErrors.LowerCostModifierOfItemCost);
                }                

            }
            catch{throw;}
        }
        /// <summary>
        /// Saves the style's matrix rows. For MultipleItem styles it also creates or updates each
        /// row's own inventory item and links it back by StyleMatrixId, then deletes rows that were
        /// dropped. When DB is null the method opens and commits its own transaction; otherwise the
        /// caller owns it.
        /// </summary>
        public Style SaveStyleItems(Style style, bool nameChanged = false)
        {
            // True when a caller already set DB. Commit and rollback are then left to that caller,
            // and every row is saved.
            bool dbIsPassedIn = false;

            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                dbIsPassedIn = true;

            dynamic item = null;
            try
            {
                if (!dbIsPassedIn)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }
                FenneNix.Synchronization.SyncQueueService sqservice = new FenneNix.Synchronization.SyncQueueService(AppSession);
                sqservice.DB = DB;
                ItemGroupService igservice = new ItemGroupService(AppSession);
                igservice.DB = DB;
                ItemGroup group = igservice.Load(style.ItemGroupRef.Id);
                //Load item group style is referenced to and find the correct service
                RecordTypeEnum recordType = GetStyleItemRecordType(group);
                Type itemType = DataServiceHelper.GetType(recordType);

                dynamic iservice = GetItemService(recordType);
                iservice.DB = DB;                

                // The style's parent item supplies the unit of measure for every generated item
                // and is queued for sync once, after the loop.
                ItemBuyOrSell styleItemParent = new ItemBuyOrSell();
                styleItemParent.AppSession = AppSession;                                
                styleItemParent.Load(style.ItemRef.Id);

                StyleItemService sservice = new StyleItemService(AppSession);
                sservice.DB = DB;

                
                List<FilterField> filter = new List<FilterField>();
                filter.Add(new FilterField { IsHidden = true, PropertyName = "StyleRef.Id", FilterValueArray = style.Id.ToString() });
                // The stored rows are taken before any save. They are used to spot a row whose
                // item was swapped and to find rows that are no longer in the style.
                List<StyleItem> siexisting = sservice.List(filter, null, "");
                List<int> styleIdsBefore = siexisting.Select(i => i.Id).ToList();

                UomSetService uomsrv = new UomSetService(AppSession);
                uomsrv.DB = DB;
                foreach (var si in style.Items.Where(i=>i.HasChanges || i.Id == 0 || dbIsPassedIn)) //only save items with changes or new
                {
                    // Throws if the row lacks a value for any of the style's attributes, which
                    // aborts the whole save.
                    ValidateStyleItem(style.Attributes,si);

                    // For example, a style cost of 10 and a CostDif of 1.5 give a row cost of
                    // 11.5.
                    si.Cost = style.Cost + si.CostDif; // keep this here for now because of sales prices cache service
                    si.Price = style.Price + si.PriceDif; // keep this here for now because of sales prices cache service
                    si.StyleCost = style.Cost;
                    si.StylePrice = style.Price;

                    StyleItem styleItem = null;
                    // Only MultipleItem styles give each row its own inventory item; any other
                    // style points every row at the style's parent item.
                    if (style.Type == StyleTypeEnum.MultipleItem)
                    {
                        //We check if itemRef is null because it might be a new style item
                        if (si.ItemRef == null || si.ItemRef.Id == 0)
                        {
                            item = Activator.CreateInstance(itemType);

                            //Loading the group to get the know of the proper type (parts assembly etc)                        
                            item.SetItemGroup(group);
                            // Link proxy item
                            if (style.FirstItemIsProxy)
                            {
                                item.ProxyRef = style.ItemRef;
                            }
                        }
                        else
                        {
                            //does old item still exist in this list, if so, we need to potentialy modify its name as well                                            
                            styleItem = siexisting.Where(i => i.Id == si.Id).FirstOrDefault();
                            // When a stored row now points at a different item, the old item is
                            // renamed for audit and detached. For example, "Tee-R-M" becomes
                            // "Tee-R-M-bak", with FullName "Parent:Tee-R-M-bak" when it has a
                            // parent.
                            if (styleItem != null && si.ItemRef.Id != styleItem.ItemRef.Id) //Item change
                            {
                                //Rename old item for audit purpose
                                var oldItem = iservice.Load(styleItem.ItemRef.Id);
                               
                                oldItem.Name += "-bak";

                                // Clearing StyleMatrixId frees the matrix row so the new item can
                                // take it.
                                oldItem.StyleMatrixId = null; // allow new item to use the style
                                if (!string.IsNullOrEmpty(oldItem.Parent))
                                    oldItem.FullName = oldItem.Parent + ":" + oldItem.Name;
                                else
                                    oldItem.FullName = oldItem.Name;
                                iservice.Save(oldItem);
                            }

                            //Load the item linked to the Style Matrix (Could be either NonPart, part, item or assemly)
                            //Get item using JOIN service
                            item = iservice.Load(si.ItemRef.Id);
                        }
                        item.UPC = si.UPC;

                        string[] nd = GetNameAndDescription(style, si);

                        // A changed style name rebuilds the item name from the style name and
                        // selection abbreviations; otherwise the row's Sku is used.
                        if (nameChanged)
                            item.Name = nd[0];
                        else
                            item.Name = si.Sku;

                        item.FullName = item.Name;
                        item.UomRef = styleItemParent.UomRef;
                        item.UomSetRef = styleItemParent.UomSetRef;

                        item.Description = nd[1];
                        item.PurchaseDesc = item.Description;
                        item.StdCost = si.Cost;
                        item.Price = si.Price;

                        // The saved item's id becomes the row's ItemRef before the row itself is
                        // saved.
                        item = iservice.Save(item);
                        si.ItemRef = new EntityRef { Id = item.Id };
                    }
                    else
                        si.ItemRef = style.ItemRef;
                    if (si.StyleRef == null)
                        si.StyleRef = new EntityRef { Id = style.Id };

                    // The returned row supplies the matrix id that is written into ItemInventory
                    // below.
                    styleItem = sservice.Save(si);

                    if (style.Type == StyleTypeEnum.MultipleItem) //new logic
                    {
                        // Each row's item is queued only when the first item is not a proxy.
                        if (!(style.FirstItemIsProxy))
                            sqservice.AddToSyncQ(RecordTypeEnum.Item, si.ItemRef.Id, item);
                        //update items with matrix id
                        var sql = string.Format(@" update ItemInventory set StyleMatrixId = {0} where NCItemInventoryID = {1}",
                                styleItem.Id, styleItem.ItemRef.Id);

                        DB.ExecNonQuery(sql);                        
                    }

                } //end for each style items

                sqservice.AddToSyncQ(RecordTypeEnum.Item, styleItemParent.Id, styleItemParent);

                List<int> newSetOfIds = style.Items.Select(i => i.Id).ToList(); //get list of new ids
                // Stored ids missing from the current Items are removed. For example, {4, 5, 6}
                // before and {4, 6} now means 5 is deleted.
                List<int> deleted = styleIdsBefore.Where(i=>!newSetOfIds.Contains(i)).ToList(); //find deleted matrix id
                if (deleted.Count>0)
                    DeleteUnusedStyleItems(newSetOfIds, deleted, style.Type, style.Id, sservice);
               
                if (DB.HasTransaction && !dbIsPassedIn)
                    DB.CommitTransaction();

            }
            catch
            {
                if (DB.HasTransaction && !dbIsPassedIn)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return style; // thisis only here to preserve old structure
        }

        //convert to queue sync
        private void DeleteUnusedStyleItems(List<int> newSetIds, List<int> oldSetIds, StyleTypeEnum styleType, int styleId, StyleItemService siservice)
        {
            ///Get Items

            if (styleType == StyleTypeEnum.MultipleItem)
            {
                var itemsToDelete = siservice.GetBySetOfIds(oldSetIds);
                ItemService iservice = new ItemService(AppSession);
                // Shares the row service's DB so deletes stay in the caller's transaction.
                iservice.DB = siservice.DB;
                foreach (var item in itemsToDelete)
                {
                    var styleItemId = item.ItemRef.Id;
                    try
                    {
                        iservice.Delete(styleItemId);
                        siservice.Delete(item.Id);
                    }
                    catch (InvalidOperationException)
                    {
                        item.IsActive = false;
                        DB.ExecNonQuery(string.Format(@"UPDATE ItemInventory SET [IsActive] = 0 WHERE NCItemInventoryID = {0}", styleItemId));
                        siservice.Save(item);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            else
            {
                foreach (var sid in oldSetIds)
                {
                    siservice.Delete(sid);
                }
            }
        }


        RecordTypeEnum GetStyleItemRecordType(ItemGroup group)
        {
            RecordTypeEnum itemType = RecordTypeEnum.PartItem;

            if (group.ItemType == ItemTypeEnum.Assembly)
                itemType = RecordTypeEnum.AssemblyItem;
            else if (group.ItemType == ItemTypeEnum.NonInventoryPart)
                itemType = RecordTypeEnum.NonPartItem;
            return itemType;
        }


        /// <summary>
        /// With n attributes, the first n of X, Y, Z, A, B, C, D, E and F must be nonzero, and null
        /// counts as zero. For example, with two attributes and Y null it throws. Attributes beyond
        /// the ninth are not checked.
        /// </summary>
        private bool ValidateStyleItem(List<StyleAttribute> attributes, StyleItem item)
        {
            for (int i = 0; i < attributes.Count(); i++)
            {
                if ((i == 0 && item.X == 0) ||
                    (i == 1 && (item.Y ?? 0) == 0) ||
                    (i == 2 && (item.Z ?? 0) == 0) ||
                    (i == 3 && (item.A ?? 0) == 0) ||
                    (i == 4 && (item.B ?? 0) == 0) ||
                    (i == 5 && (item.C ?? 0) == 0) ||
                    (i == 6 && (item.D ?? 0) == 0) ||
                    (i == 7 && (item.E ?? 0) == 0) ||
                    (i == 8 && (item.F ?? 0) == 0))
                    throw new Exception(ValidationErrors.StyleItemAttributeMissing);                
            }
            return true;
        }

        /// <summary>
        /// Builds an item name and description from the style. For each nonzero slot it finds the
        /// selection with that id among all the style's attributes, appends "-" plus its
        /// Abbreviation to the name, and adds a new line "Attribute:Selection" to the description.
        /// For example, style "Tee" with selections abbreviated R and M gives "Tee-R-M". Ids that
        /// match no selection are skipped.
        /// </summary>
        public string[] GetNameAndDescription(StyleBase style, StyleItemBase si)
        {
            string[] nmdes = new string[] { "", "" };
            string namedelimiter = "-";
            string modname = style.Name;
            string moddescription = style.Description;
            int[] attrs = { si.X, si.Y ?? 0, si.Z ?? 0, si.A ?? 0, si.B ?? 0, si.C ?? 0, si.D ?? 0, si.E ?? 0, si.F ?? 0 };
            for (var j = 0; j < attrs.Length; j++)
            {

                var autoselid = attrs[j];

                if (autoselid == 0)
                    continue;

                var sels = style.Attributes.SelectMany(a => a.Selections, (a, s) => new { a = a, s = s }).Where(a => a.s.Id == autoselid).Select(a => a.s);

                if (sels.Count() == 0)
                    continue;

                var attrsel = sels.First();
                modname = modname + namedelimiter + attrsel.Abbreviation;
                // Throws if the selection's attribute is not in style.Attributes.
                var attr = style.Attributes.Where(a => a.Id == attrsel.StyleAttributeRef.Id).First();

                moddescription += Environment.NewLine + attr.Name + ":" + attrsel.Name;
            }
            nmdes[0] = modname;
            nmdes[1] = moddescription;
            return nmdes;
        }
    }
}
