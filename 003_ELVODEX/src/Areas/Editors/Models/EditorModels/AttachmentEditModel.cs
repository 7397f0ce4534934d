/*
 * Backs an attachment editor: it builds a one-property display layout, creates attachment records
 * from an uploaded file or a web link, updates the name and description of a stored attachment,
 * and copies a generated PDF from temporary storage into permanent storage as a new attachment.
 * Uploads and template copies both put the file in a folder named by a fresh GUID under a storage
 * path, then save an Attachment through AttachmentService. SaveAttachment reads ParentType and
 * WebResource, so set those before calling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public class AttachmentEditModel : GenericEditorModel<Attachment>, IEditModelExtention
    {
        public AttachmentEditModel()
            :base(RecordTypeEnum.Attachment, true)
        {
        }
        #region PROPERTIES
        public int ParentId { get; set; }
        public RecordTypeEnum ParentType { get; set; }
        /// <summary>
        /// Used as the attachment path when no file is posted; an empty string means there is no
        /// link.
        /// </summary>
        public string PathToSave { get; set; }
        public StorageModel AttachmentStorageModel { get; set; }
        public string WebResource { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }
        #endregion PROPERTIES

        #region METHODS

        #region GENERAL

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            // A single container with one property, Name, at row 1, column 1.
            PropertiesContainer properties = new PropertiesContainer { DisplayOrder = 1 };
            properties.DisplayUnits = new List<DisplayUnit>();
            properties.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "Name" });
            DisplayContainers.Add(properties);
        }

        //SAVE A FILE UPLOADED WITH TEMPLATE CONTAINER
        public int SaveAttachment(FormCollection formCollection, HttpPostedFileBase file)
        {
            // Data starts as a fresh Attachment, so only posted form values and the fields set
            // below reach the saved record.
            Data = new Attachment();
            AttachmentService service = new AttachmentService(AppSession);

            FormParsingHelper.ParseFormsCollection(Data, formCollection);

            if (file != null)
            {
                // A failed check throws before any folder is created or any storage is touched.
                if (!FileValidationUtility.ValidateFileUpload(file, AppSession))
                    throw new InvalidDataException("File is corrupt");

                Data.Name = Path.GetFileName(file.FileName); //to get the filename on certain browsers whcih append the full client path
                Data.FileGuid = Guid.NewGuid().ToString();

                IFileManagement fileManagement = FileManagementFactory.GetFileManagement();
                Data.IsAwsHosted = SystemVariables.IsAWSHosted;
                string folder = "Attachments";
                // The folder name depends on hosting: "Attachment" on AWS, "Attachments"
                // otherwise.
                if (Data.IsAwsHosted) folder = "Attachment";
                StorageModel fileModel = fileManagement.GetStoragePath(SessionHelper.GetSessionInfo().TenantId, folder, "");
                // A GUID subfolder keeps two uploads with the same file name apart, giving storage
                // path, then GUID, then original name.
                fileModel.FullPath = fileManagement.PathCombine(fileModel.FullPath, Data.FileGuid);
                // The folder must exist before UploadFile writes into it.
                fileManagement.CreateFolder(fileModel);
                //now upload the file with the original file name
                string savePath = fileManagement.PathCombine(fileModel.FullPath, Data.Name);

                Data.Path = savePath;

                Data.Size = file.ContentLength;
                // Any content type containing "image", such as "image/png", marks the attachment
                // as an image.
                Data.IsImage = file.ContentType.Contains("image");

                // A rejected upload throws after the folder is created but before any record is
                // saved.
                if (!fileManagement.UploadFile(fileModel, Data.Name, file.InputStream))
                    throw new Exception("Upload rejected");
            }
            else if (this.WebResource != "")
            {
                Data.FileGuid = Guid.NewGuid().ToString();
                Data.Path = WebResource;
                // The Uri constructor throws on a relative or malformed link; the stored name
                // keeps only the host, dropping path and query.
                Uri uri = new Uri(Data.Path);
                Data.Name = uri.Host;
            }

            this.Data.RecordType = this.ParentType;
            // Save's result replaces Data, so the returned Id is the one held by the saved record.
            this.Data = service.Save(Data);

            return Data.Id;
        }

        /// <summary>
        /// Loads the stored record and copies over only Name and Description, so every other field
        /// keeps its stored value; returns the posted Id.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            Attachment attachment = new Attachment();
            FormParsingHelper.ParseFormsCollection(attachment, formCollection);

            AttachmentService service = new AttachmentService(AppSession);
            Data = service.Load(attachment.Id);
            Data.Name = attachment.Name;
            Data.Description = attachment.Description;
            Data = service.Save(Data);

            return attachment.Id;
        }

        public void LoadAll(int id)  // id instead of entityId since I wanted to use parent id as the entityId
        {
            // The role check is told whether id is zero.
            CheckRole(id == 0);
            LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadDisplayContainers();
            LoadData(id);
        }

        public Attachment SaveTemplateAttachment(int recordType, int recordId, int templateId, StorageModel serverMapPath, StorageModel tempStoragePath, string tempFile,string subDocNo ="")
        {
            // Builds the temp PDF path, then strips every "/" from the whole path, e.g. FullPath
            // "Temp/" and tempFile "abc" give "Temp\abc.pdf".
            tempFile = "\\" + tempFile;
            string fullPath = tempStoragePath.FullPath + tempFile + ".pdf";
            IFileManagement fileManagement = FileManagementFactory.GetFileManagement();
            fullPath = fullPath.Replace("/", ""); // hack to remove / Temp
            if (!fileManagement.FileExists(tempStoragePath, fullPath))
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.FileNotFound);
            }
            AttachmentService service = new AttachmentService(SessionHelper.GetSessionInfo());
            // The template is loaded only for its Name, which starts the saved file name.
            var template = DataServiceHelper.GetService(RecordTypeEnum.Template, AppSession).Load(templateId);
            string newTempFile = Guid.NewGuid().ToString();
            RecordTypeEnum recordTypeEnum = EnumHelper<RecordTypeEnum>.ParseInt(recordType);
            var fileNameToSave = GetFileNameForTemplateAttachment(recordTypeEnum, recordId, template.Name, subDocNo);
            string newPath = fileManagement.PathCombine(serverMapPath.FullPath, newTempFile);
            // This changes the caller's serverMapPath object, which afterwards points at the new
            // GUID folder.
            serverMapPath.FullPath = newPath;
            fileManagement.CreateFolder(serverMapPath); //must create Folder Structure
            var fileName = fileManagement.PathCombine(newPath, fileNameToSave);
            // The bytes are read from temporary storage and uploaded under the generated name; the
            // file is then checked to exist before the record is written.
            var fileData = fileManagement.GetFileBytes(tempStoragePath, fullPath);
            if(!fileManagement.UploadFile(serverMapPath, fileNameToSave,fileData))
                throw new Exception("Upload rejected");
            if(!fileManagement.FileExists(serverMapPath, fileName))
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.FileNotFound);
            }
            Attachment attachment = new Attachment
            {
                RecordType = recordTypeEnum,
                EntityId = recordId,
                Name = fileNameToSave,
                FileGuid = newTempFile,
                Path = fileName,
                Size = fileData.Length,
                IsImage = false,
                IsAwsHosted = SystemVariables.IsAWSHosted
            };
            // Save's return value is ignored; the caller gets the local attachment object.
            service.Save(attachment);
            
            return attachment;
        }

        /// <summary>
        /// Names the file template_subDocNo_version.pdf, or template_recordId_version.pdf, e.g.
        /// template "Quote", record 42, version 3 and no subDocNo give "Quote_42_3.pdf".
        /// </summary>
        private string GetFileNameForTemplateAttachment(RecordTypeEnum recordType, int recordId, string templateName, string subDocNo = null, string extension = "pdf")
        {
            int versionNo = 0;
            versionNo = new DocNoHelper(AppSession).GetVersionNo(recordId, recordType);
            // A null or empty subDocNo both fall back to the record id.
            if (subDocNo != string.Empty && subDocNo != null)
                return string.Format("{0}_{1}_{2}.{3}", templateName, subDocNo, versionNo, extension);
            else
                return string.Format("{0}_{1}_{2}.{3}", templateName, recordId, versionNo, extension);
        }

        #endregion GENERAL

        #endregion METHODS
    }
}
