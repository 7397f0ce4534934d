/*
 * Manages item images as child records of an item: listing, editing, saving uploads, serving image
 * files and returning display paths. An image is stored in one of three ways: in file-management
 * storage, on a local path, or as an external address. OpenFile and updateDefaultImagePath pick a
 * branch for each image based on this. Save and delete answer with a Notification in JSON, and
 * partial views fall back to the shared notification partial on failure.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class itemimageController : Controller
    {
        public PartialViewResult ChildList(int nameId)
        {
            INCList oListModel = null;

            Notification oNotication = null;
            try
            {
                oListModel = ListModelHelper.GetListModel(RecordTypeEnum.ItemImage);
                oListModel.ParentId = nameId;
                oListModel.LayoutType = LayoutTypeEnum.ChildList;
                // The parent id and child-list layout are set before loading, so the list holds
                // only this item's images.
                oListModel.LoadListParameters(false);
                oListModel.LoadListData();
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication != null) return PartialView(@"~/Views/notification/Index.cshtml", new NotificationModel { Notice = oNotication });
            return PartialView(@"~/Views/Shared/_ChildList.cshtml", oListModel);
        }

        public PartialViewResult Edit(int nameId, int id)
        {
            ItemImageEditModel oModel = null;
            Notification oNotication = null;
            try
            {
                oModel = new ItemImageEditModel();
                oModel.ParentId = nameId;
                oModel.LoadAll(id);
                oModel.PageTitle = Resources.MiscLabels.AddEditItemImage;
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication != null) return PartialView(@"~/Views/notification/Index.cshtml", new NotificationModel { Notice = oNotication });
            return PartialView(oModel);
        }

        public JsonResult g(int nameId, int id = 0)
        {
            ItemImageEditModel oModel = null;
            Notification oNotication = null;
            try
            {
                oModel = new ItemImageEditModel();
                oModel.ParentId = nameId;
                oModel.LoadData(id);
                // For a new record (id 0), the item reference is set to the parent so the JSON
                // names the owning item.
                if (id == 0) oModel.Data.ItemRef.Id = nameId;
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication != null) return Json(oNotication, JsonRequestBehavior.AllowGet);
            return Json(oModel.Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult s(FormCollection formCollection, HttpPostedFileBase file)
        {
            ItemImageEditModel oModel = null;
            Notification oNotication = null;
            int intNewId = 0;
            try
            {
                string strWebResource = formCollection["webResource"];
                int parentId = Convert.ToInt32(formCollection["ItemRef.Id"]);
                int imageId = Convert.ToInt32(formCollection["Id"]);
                // The storage location for item images comes from the session helper, and its full
                // path becomes the model's save location.
                StorageModel storageModel = SessionHelper.GetItemImageFilePath();

                oModel = new ItemImageEditModel();
                oModel.WebResource = strWebResource;
                oModel.ParentId = parentId;
                oModel.PathToSave = storageModel.FullPath;
                // Image id 0 means a new image, which is the only case where an uploaded file is
                // checked and stored. An existing image saves only its form fields through
                // SaveData and leaves the file as it is.
                if (imageId == 0)
                {
                    ConfigHelper _config = new ConfigHelper();
                    // The limit is configured in megabytes and compared in bytes, so a limit of 5
                    // allows 5 × 1024 × 1024 = 5,242,880 bytes. A null file skips the check.
                    if(file != null && file.ContentLength > (_config.MaxUploadImageSizeInMb * 1024 * 1024))
                    {
                        oNotication = new Notification()
                        {
                            Message = string.Format(ValidationErrors.MaxImageSizeExeded, _config.MaxUploadImageSizeInMb),
                            Type = NotificationTypeEnum.Error
                        };
                        // Returning here skips the success notification below, so the client sees
                        // only the size error.
                        return Json(oNotication, JsonRequestBehavior.AllowGet);
                    }
                    intNewId = oModel.SaveItemImage(formCollection, file);
                }
                else intNewId = oModel.SaveData(formCollection);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            // Success is reported as a notification with the RecordUpdated message and the new or
            // updated id.
            if (oNotication == null)
            {
                oNotication = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                oNotication.NewId = intNewId;
            }
            return Json(oNotication, JsonRequestBehavior.AllowGet);
        }

        public ActionResult OpenFile(string fileGuid)
        {
            Notification oNotication = null;
            try
            {
                var itemImageService = new ItemImageService(SessionHelper.GetSessionInfo());
                // The stored path is read first, and how it is used depends on where the image is
                // hosted.
                string path = itemImageService.GetPath(fileGuid);
                // Hosted images are read whole into memory through the file-management service,
                // using the tenant's storage path for item images. They are streamed back with a
                // content type taken from the file name.
                if (itemImageService.IsAwsHosted(fileGuid))
                {
                    var session = SessionHelper.GetSessionInfo();
                    var fileService = FileManagementFactory.GetFileManagement();
                    StorageModel s = fileService.GetStoragePath(session.TenantId, "ItemImage", "");
                    Stream stream = new MemoryStream(fileService.GetFileBytes(s, path));
                    return File(stream, FileHelper.GetContentType(path));
                }
                else if (FileHelper.IsLocalPath(path))
                {
                    // Local files are opened read-only with shared read access. The
                    // FileStreamResult owns the stream and disposes it after writing the response.
                    FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    return File(fileStream, FileHelper.GetContentType(path));
                }
                else return Redirect(path);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            if (oNotication == null)
                oNotication = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);

            // Every successful branch returns inside the try, so this redirect is reached only
            // after an exception.
            return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
        }

        public JsonResult updateDefaultImagePath(int id)
        {
            Notification oNotication = null;
            string PathToShow = string.Empty;

            try
            {
                var itemImage = new ItemImageService(SessionHelper.GetSessionInfo()).Load(id);
                // A path is produced only for the default image; for any other image the empty
                // string is returned.
                if (itemImage.IsDefault)
                {
                    if (itemImage.IsAwsHosted)
                    {
                        PathToShow = SessionHelper.GetImagePath(itemImage);
                    }
                    else
                    {
                        // SessionHelper turns a local path into a displayable path. Other paths
                        // are already addresses and are returned as stored.
                        PathToShow = FileHelper.IsLocalPath(itemImage.PhysicalPath) ?
                        SessionHelper.GetImagePath(itemImage.PhysicalPath) : itemImage.PhysicalPath;
                    }
                }
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication == null) return Json(PathToShow, JsonRequestBehavior.AllowGet);
            return Json(oNotication, JsonRequestBehavior.AllowGet);
        }

        public JsonResult deleteRecord(int nameId, int id)
        {
            Notification oNotication = null;
            try
            {
                AppPageModel o = new AppPageModel(true, false);
                // Delete takes both the parent item id and the image id.
                new ItemImageService(o.AppSession).Delete(nameId, id);
                // Success is reported through a notification built from the RecordDeleted message.
                // It is marked as a save result and has no layout, so the client can treat it like
                // a save response.
                oNotication = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                oNotication.Type = NotificationTypeEnum.SaveResult;
                oNotication.Layout = LayoutEnum.None;
            }
            catch (ParentComplexEntityException exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            return Json(oNotication, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetDefaultImagePath(int parentid)
        {
            Notification oNotication = null;
            string strImagePath = string.Empty;
            try
            {
                var itemImageService = new ItemImageService(SessionHelper.GetSessionInfo());
                // The path is built from the parent item's default image, as loaded by the
                // service.
                strImagePath = SessionHelper.GetImagePath(itemImageService.LoadDefault(parentid));
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }
            if (oNotication == null) return Json(strImagePath, JsonRequestBehavior.AllowGet);
            return Json(oNotication, JsonRequestBehavior.AllowGet);
        }
    }
}
