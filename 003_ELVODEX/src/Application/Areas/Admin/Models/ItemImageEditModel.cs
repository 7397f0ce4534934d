/*
 * Backs the admin editor for item images. SaveItemImage always creates a new record from the form,
 * filled either from an uploaded file, which is validated and stored in a folder named by a fresh
 * GUID, or from a web URL, and links it to ParentId. SaveData changes only the name and default
 * flag of a stored record. LoadAll runs the role check, builds the single-field layout, then loads
 * the record.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
	public class ItemImageEditModel : GenericEditorModel<ItemImage>, IEditModelExtention
	{


		public ItemImageEditModel()
				: base(RecordTypeEnum.ItemImage, true)
		{
		}

		public int ParentId { get; set; }


        public string WebResource { get; set; }


        public string PathToSave { get; set; }


		public List<DisplayContainer> DisplayContainers { get; set; }

        

		public void LoadDisplayContainers()
		{
			DisplayContainers = new List<DisplayContainer>();

			var mainPropCont = new PropertiesContainer();
            mainPropCont.DisplayOrder = 1;
            mainPropCont.DisplayUnits = new List<DisplayUnit> 
            { new DisplayProperty {Column=1, Row=1, PropertyName="Name"}
            };

            DisplayContainers.Add(mainPropCont);

            
		}


        /// <summary>
        /// An uploaded file takes precedence over WebResource; with neither, only the parsed form
        /// values and the parent link are saved.
        /// </summary>
        public int SaveItemImage(FormCollection formCollection, HttpPostedFileBase file)
        {
            var srvc = new ItemImageService(AppSession);

               Data = new ItemImage();

                FormParsingHelper.ParseFormsCollection(Data, formCollection);

                if (file != null)
                {
                    // Validation failure stops the save before anything is stored.
                    if (!FileValidationUtility.ValidateFileUpload(file, AppSession))
                    {
                        throw new InvalidDataException("File is corrupt");
                    }
                    Data.Name = Path.GetFileName(file.FileName);
                    Data.FileGuid = Guid.NewGuid().ToString();

                    var fileMan = FileManagementFactory.GetFileManagement();
                    Data.IsAwsHosted = false;

                    var storageModel = fileMan.GetStoragePath(AppSession.TenantId, "ItemImage", "");
                    // Each upload gets its own GUID sub-folder, so two uploads with the same file
                    // name land in different folders.
                    storageModel.FullPath = fileMan.PathCombine(storageModel.FullPath, Data.FileGuid);

                    fileMan.CreateFolder(storageModel);

                    //get image type (img/web) physical path               
                    var physicalFile = fileMan.PathCombine(storageModel.FullPath, Data.Name);
                    Data.PhysicalPath = physicalFile;
                    Data.PicSize = file.ContentLength;
                    // Any content type without "image", such as "application/pdf", marks the
                    // record as a document.
                    Data.IsDoc = (!file.ContentType.Contains("image"));

                    if (!fileMan.UploadFile(storageModel, Data.Name, file.InputStream))
                    {
                        throw new Exception("Upload rejected");
                    }
                }
                else if (WebResource != "")
                {   //for image via URL (use our resources)

                    // The URL becomes the stored path and new Uri throws on a relative or
                    // malformed address; the record's name is the URL's host part.
                    Data.PhysicalPath = WebResource;
                    Data.FileGuid = Guid.NewGuid().ToString();
                    var webRes = new Uri(Data.PhysicalPath);
                    Data.IsWebResource = true;
                    Data.Name = webRes.Host;
                }
                Data.ItemRef = new EntityRef { Id = ParentId };
                Data = srvc.Save(Data);

            return Data.Id;
        }



        /// <summary>
        /// Form values are parsed into a throwaway object only to read the id, name and default
        /// flag; all other stored fields come from the loaded record.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
                var self = new ItemImage();
                FormParsingHelper.ParseFormsCollection(self, formCollection, null, new[] { "IsDefault" });
                var srvc = new ItemImageService(AppSession);

                Data = srvc.Load(self.Id);

                Data.Name = self.Name;
                Data.IsDefault = self.IsDefault;
                Data = srvc.Save(Data);

            // Returns the id parsed from the form rather than the saved record's id.
            return self.Id;
        }

		public void LoadAll(int id)
		{
			// The argument tells CheckRole whether a new record is being created.
			CheckRole(id == 0);
			LoadPropertyUnits(LayoutTypeEnum.FieldsA);
			LoadDisplayContainers();
            LoadData(id);
		}
	}
}
