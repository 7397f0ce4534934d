/*
 * Manages the images attached to inventory items, stored in ItemImage keyed by IdentID with ItemID
 * pointing at the item, and keeps ItemInventory.ImageFile in step with the item's default image.
 * Save decides whether the saved image becomes default, promotes another image when an existing
 * default is unset, and copies the chosen path to the item. Delete removes the stored file and the
 * row, then promotes a remaining image. If a DB context is already set when Save starts, Save
 * treats it as a caller's open transaction and neither opens, commits nor rolls back. Delete
 * relies on this when it calls Save for the promoted image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class ItemImageService : DataServiceAttributes<ItemImage>
    {
        public ItemImageService(SessionInfo session)
            : base(session, "ItemImage", "IdentID", RecordTypeEnum.ItemImage, true)
        {
        }

        public override ItemImage Save(ItemImage data)
        {
            // Id of another image of the same item that takes over when an existing default image
            // is saved with IsDefault off; 0 means no takeover.
            int nextDefaultId = 0;
            bool inTransaction = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                inTransaction = true;
            }
            // Only the empty string is rejected here; a null Name passes this check.
            if (data.Name == "")
            {
                throw new Exception(string.Format(Resources.ValidationErrors.Required, "Name"));
            }
            try
            {
                // HasItemImage counts only default images, so an item with no default yet gets
                // this image as its default. For example, the first image saved for an item
                // becomes its default.
                if (!HasItemImage(data.ItemRef.Id) && !data.IsDefault)
                {
                    data.IsDefault = true;
                }
                else
                {
                    var filters = new List<FilterField>() { new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = data.ItemRef.Id.ToString() } };
                    var images = List(filters);
                    // Unsetting the default on an existing image hands the role to the first other
                    // image in the list. If this is the item's only image, nextDefaultId stays 0.
                    if (data.Id > 0)
                    {
                        var existing = images.FirstOrDefault(x => x.Id == data.Id);
                        if (existing != null && existing.IsDefault && !data.IsDefault)
                        {
                            var next = images.FirstOrDefault(x => x.Id != data.Id);
                            if (next != null)
                            {
                                nextDefaultId = next.Id;
                            }
                        }
                    }
                    else if (!data.IsDefault)
                    {
                        if (!images.Any(i => i.IsDefault))
                            data.IsDefault = true;
                    }
                }
                if (!inTransaction)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }
                
                // The row is written before the updates below, which work from data.Id and the
                // item's images as now stored.
                base.Save(data);
                if (data.IsDefault)
                {

                    // The ItemService shares this DB context, so the ImageFile update on the item
                    // joins the same transaction. UpdateDefaultColumn then clears IsDefault on the
                    // item's other images.
                    new ItemService(AppSession) { DB = DB }.UpdateSingle(data.ItemRef.Id, data.PhysicalPath, "ImageFile");
                    UpdateDefaultColumn(data.ItemRef.Id, data.Id);

                }
                else if (nextDefaultId != 0)
                {
                    // Copies the promoted image's PicPath into the item's ImageFile, then flags
                    // that image as default.
                    DB.ExecNonQuery("update iteminventory set ImageFile =ItemImage.PicPath FROM ItemInventory INNER JOIN  ItemImage ON ItemInventory.NCItemInventoryID = ItemImage.ItemID WHERE ItemImage.IdentID =" + nextDefaultId);
                    DB.ExecNonQuery("update ItemImage SET IsDefault=1 WHERE IdentID =" + nextDefaultId);
                }
                else if (!HasItemImage(data.ItemRef.Id))
                {
                    // No default image remains for the item, so its ImageFile is cleared.
                    DB.ExecNonQuery("update iteminventory set ImageFile = null where  nciteminventoryid = " + data.ItemRef.Id);
                }
                // When the context was already set on entry, commit and rollback are left to the
                // caller.
                if (DB.HasTransaction && !inTransaction)
                {
                    DB.CommitTransaction();
                }

                return data;
            }
            catch
            {
                if (DB.HasTransaction && !inTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public bool Delete(int nameId, int id)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                var filters = new List<FilterField>() { new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nameId.ToString() } };
                var images = List(filters);
                ItemImage engineerImage = null;
                // nameId is the item's id, and the image to delete is looked up among that item's
                // images. If it is the default and other images exist, the first other image is
                // marked to take over.
                var img = images.FirstOrDefault(x => x.Id == id);
                if (img.IsDefault && images.Count() > 1)
                {
                    engineerImage = images.FirstOrDefault(x => x.Id != id);                   
                    engineerImage.IsDefault = true;
                }
                DB.OpenConnection();
                DB.StartTransaction();
                IFileManagement fileManager = FileManagementFactory.GetFileManagement();
                // Images not hosted on AWS are deleted through a local FileManagement instead of
                // the factory's default.
                if (!img.IsAwsHosted)
                {
                    fileManager = new FileManagement();
                }
                
                StorageModel storageReq = fileManager.GetStoragePath(AppSession.TenantId, "ItemImage");
                fileManager.DeleteFileAndFolder(storageReq, img.PhysicalPath);
                base.Delete(id);
                // Without a promoted image, the item's ImageFile is set to NULL. Otherwise Save
                // runs with DB already set, so it stays in this transaction, copies the promoted
                // image's path to the item and clears other default flags.
                if (engineerImage == null)
                {                    
                    DB.ExecNonQuery("update ItemInventory SET ImageFile = NULL WHERE NCItemInventoryID=" + nameId);
                }
                else
                {
                    Save(engineerImage);
                }

                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }

                return true;
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public ItemImage LoadDefault(int itemId)
        {
            return Load(" where ItemImage.IsDefault=1 and ItemID = " + itemId);
        }

        public bool HasItemImage(int itemId)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                // Only images flagged IsDefault are counted, so an item whose images are all
                // non-default returns false.
                string sql = "Select count(*) From " + TableName + " WHERE ItemID = " + itemId + " AND IsDefault= 1";
                return Convert.ToInt32(DB.ExecScalar(sql)) != 0;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public bool UpdateDefaultColumn(int ItemId, int ImageId)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                // Example: item 5 has images 10 (default) and 11. UpdateDefaultColumn(5, 11)
                // clears the flag on 10; it never sets the flag on 11 itself.
                DB.ExecNonQuery("Update ItemImage SET IsDefault=0 WHERE IsDefault=1 AND ItemID =" + ItemId + " AND IdentID <> " + ImageId);
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public string GetPath(string guid)
        {
            string PicName = string.Empty;
            // A null guid yields an empty path without a lookup.
            if (guid == null)
                return PicName;
            PicName = LoadByGuid(guid).PhysicalPath;

            return PicName;
        }

        public bool IsAwsHosted(string guid)
        {
            return LoadByGuid(guid).IsAwsHosted;  
        }

        private ItemImage LoadByGuid(string guid)
        {
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { PropertyName = "FileGuid", FilterValueArray = guid });
            return this.Load(filters);
        }

        public override bool GetIsDefaultOrPrimary(int id, int parentId = 0)
        {
            DB = AppSession.GetDBContext();
            using (this.DB.Connection)
            {
                // Reads the IsDefault flag of image id under item parentId; with the default
                // parentId of 0 the query matches ItemID = 0.
                return Convert.ToBoolean(DB.ExecScalar(string.Format("select top 1 IsDefault from {0} where {1}={2} and [ItemID]={3}", TableName, IdCol, id, parentId)));
            }
        }
    }
}
