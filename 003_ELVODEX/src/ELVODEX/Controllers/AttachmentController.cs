/*
 * An MVC controller that handles the attachments of a parent record. It lists them, loads one for
 * editing either as a partial view or as JSON, saves a new upload or an update, deletes one, and
 * streams or redirects to the stored file. The parent is identified by `nameId` and by an integer
 * record type that `DataServiceHelper.GetRecordType` converts to `RecordTypeEnum`. Every action
 * runs its work inside try/catch. A caught exception is logged and turned into a `Notification`,
 * which is sent back in place of the normal result: as the notification partial view, as JSON, or
 * through a session-stored redirect.
 */
using System;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;
using static FenneNix.Loggers;
using System.IO;
using System.Web;

namespace ELVODEX.Controllers
{
    public class attachmentController : Controller
    {
        /// <summary>
        /// Builds the attachment list model for the parent given by `nameId` and `parentType`,
        /// rendered in child-list layout. The parent and layout are assigned before
        /// `LoadListParameters` and `LoadListData` run.
        /// </summary>
        public PartialViewResult ChildList( int parentType, int nameId)
        {
            INCList incModel = null;
            Notification notice = null;
            RecordTypeEnum listType = RecordTypeEnum.Attachment;
            try
            {
                incModel = ListModelHelper.GetListModel(listType);
                incModel.ParentId = nameId;
                incModel.ParentType = DataServiceHelper.GetRecordType(parentType);
                incModel.LayoutType = LayoutTypeEnum.ChildList;
                incModel.LoadListParameters(false);
                incModel.LoadListData();
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                // The notice is first built for the Public layout and then switched to
                // `LayoutEnum.None`, because it is returned as a partial view.
                notice = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            // On failure `incModel` may be only partly loaded, so the notification view is
            // returned instead of the list.
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            }
            else
            {
                return PartialView("~/Views/Shared/_ChildList.cshtml", incModel);
            }

        }

        /// <summary>
        /// `LoadAll(id)` loads the attachment. When `id` is 0 (a new attachment), the owning entity
        /// and record type come from the request. For an existing attachment `trantype` is ignored
        /// and the stored record type is kept.
        /// </summary>
        public PartialViewResult Edit(int nameId,int id, int trantype)
        {
            AttachmentEditModel attachmentModal = null;
            Notification notification = null;
            try
            {
                attachmentModal = new AttachmentEditModel();
                attachmentModal.ParentId = nameId;
                attachmentModal.LoadAll(id);
                if (id == 0)
                {
                    attachmentModal.Data.EntityId = nameId;
                    attachmentModal.Data.RecordType = DataServiceHelper.GetRecordType(trantype);
                }

                // `ParentType` is read after the new-record branch. For example, with `id` = 0 and
                // `trantype` = t, it becomes `GetRecordType(t)`. With `id` = 12 it is whatever
                // record type attachment 12 already has.
                attachmentModal.ParentType = attachmentModal.Data.RecordType;
                attachmentModal.PageTitle = Resources.MiscLabels.AddEditAttachment;

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification });
            }
            return PartialView(attachmentModal);
        }

        /// <summary>
        /// Unlike `Edit`, this takes `ParentType` from `trantype` for both new and existing
        /// records, calls `LoadData` rather than `LoadAll`, and for a new record fills only
        /// `EntityId`.
        /// </summary>
        public JsonResult GetData(int nameId, int trantype, int id = 0)
        {

            AttachmentEditModel attachmentModal = null;
            Notification notification = null;
            try
            {
                attachmentModal = new AttachmentEditModel();
                attachmentModal.ParentId = nameId;
                attachmentModal.ParentType = DataServiceHelper.GetRecordType(trantype);
                attachmentModal.LoadData(id);
                if (id == 0)
                {
                    attachmentModal.Data.EntityId = nameId;
                    
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            // Only the `Data` part of the model is serialized. Both this and the error path allow
            // GET requests.
            return Json(attachmentModal.Data, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Reads `TranType`, `webResource` and `Id` from the posted form. `Convert.ToInt32` returns
        /// 0 for a missing (null) field, so a form without `Id` is treated as a new attachment. A
        /// non-numeric value throws and is reported as an error.
        /// </summary>
        public JsonResult Save(FormCollection formCollection, HttpPostedFileBase file)
        {
            AttachmentEditModel attachmentEditModel = null;
            Notification notification = null;
            int id = 0;
            try
            {
                
                int trantype = Convert.ToInt32(formCollection["TranType"]);

                string webResource = formCollection["webResource"];
                int updateid = Convert.ToInt32(formCollection["Id"]);
                attachmentEditModel = new AttachmentEditModel();
                attachmentEditModel.WebResource = webResource;
                attachmentEditModel.ParentType = DataServiceHelper.GetRecordType(trantype);

                // `Id` 0 goes to `SaveAttachment`, which receives the uploaded file. Any other
                // `Id` goes to `SaveData`, which gets only the form, so a file posted with an
                // update is not passed on.
                id = updateid == 0 ? attachmentEditModel.SaveAttachment(formCollection, file) : attachmentEditModel.SaveData(formCollection);
            }
            catch (Exception e)
            {
                FenneNix.Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            // Success is also reported as a `Notification`, built from an exception carrying the
            // `RecordUpdated` message, and `NewId` is set to the saved id. On failure `NewId` is
            // not set here, and no layout override is applied in this action.
            if (notification == null)
            {
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated),LayoutEnum.Public);
                notification.NewId = id;
            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// `AppPageModel` is created only to supply the session used by `AttachmentService`. Both
        /// catch blocks handle the exception the same way. On success the message is marked as a
        /// `SaveResult`.
        /// </summary>
        public JsonResult deleteRecord(int id)
        {
            Notification notification = null;
            try
            {
                AppPageModel appPageModal = new AppPageModel(true, false);
                new AttachmentService(appPageModal.AppSession).Delete(id);

                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                notification.Type = NotificationTypeEnum.SaveResult;
                notification.Layout = LayoutEnum.None;

            }
            catch (ParentComplexEntityException e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Resolves the stored path from `fileGuid` and serves the file by one of three routes.
        /// Files flagged as hosted remotely are fetched through file management. Local paths are
        /// streamed from disk. Any other path is answered with a redirect to it.
        /// </summary>
        public ActionResult OpenFile(string fileGuid)
        {

            Notification notification = null;
            FileStream fileStream = null;
            try
            {
                var attachmentService= new AttachmentService(SessionHelper.GetSessionInfo());

                string fileFullPath = attachmentService.GetPath(fileGuid);
                if (attachmentService.IsAwsHosted(fileGuid))
                {
                    var sessionInfo = SessionHelper.GetSessionInfo();
                    var file = FileManagementFactory.GetFileManagement();
                    // Gets the tenant's storage location for the `"Attachment"` area. The whole
                    // file is read into memory as bytes before it is returned.
                    StorageModel storageModel = file.GetStoragePath(sessionInfo.TenantId, "Attachment",string.Empty);
                    Stream stream = new MemoryStream(file.GetFileBytes(storageModel, fileFullPath));
                    return File(stream, FileHelper.GetContentType(fileFullPath),Path.GetFileName(fileFullPath));
                }
                else
                {
                    if (FileHelper.IsLocalPath(fileFullPath))
                    {
                        // The file is opened read-only and other readers are still allowed. The
                        // stream goes to the `File` result. The catch closes it only if a failure
                        // happens after it was opened.
                        fileStream = System.IO.File.Open(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                        return File(fileStream, FileHelper.GetContentType(fileFullPath), Path.GetFileName(fileFullPath));
                    }
                    else
                    {
                        return Redirect(fileFullPath);
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
                if (fileStream != null)
                    fileStream.Close();
            }
            // Every route inside try returns, so this point is reached only after an exception.
            // The `GenericError` notice covers a null result from `GetNotification`.
            if (notification == null)
            {
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            // The notification is saved in the session, and the key returned is passed as `x` to
            // the notification `Index` action.
            return RedirectToAction("Index", "notification", new { x = SessionHelper.SaveNotificationInSession(notification) });
        }

    }
}
