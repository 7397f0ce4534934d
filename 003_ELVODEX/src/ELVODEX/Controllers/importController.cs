/*
 * Runs CSV imports in steps. createJob stores the uploaded file, saves an ImportJob record and
 * returns the URL of startImport. startImport reads only the header row of the stored file and
 * sets it against the record type's importable properties, using a saved mapping or a suggested
 * one. saveMapping stores the chosen mapping, and importData reloads the job and mapping, saves
 * the job and hands the work to a thread-pool callback. Files are found as storage.FullPath plus
 * FileId plus ".csv", in a bucket when BucketName is non-empty and on a local path otherwise.
 * Every action except GetCurrentImport and getDataRowsColumns logs any exception and returns it as
 * a Notification through JSON, a partial view or a redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
namespace ELVODEX.Controllers
{
    public class importController : Controller
    {
         /// <summary>
         /// Read once when the controller is built; importData passes this same object to the
         /// background work, and several actions use it instead of a model's AppSession.
         /// </summary>
         private readonly SessionInfo _sessionInfo = SessionHelper.GetSessionInfo();
        public ActionResult Index()
        {        
            // Sends the import index to the shared list page, filtered to ImportJob records.
            return RedirectToAction("fl", "lists", new { typeName = RecordTypeEnum.ImportJob.ToString() });
        }

        public ActionResult createJob()
        {
            GenericEditorModel<ImportJob> model = null;
            Notification note = null;
            try
            {
                model = new GenericEditorModel<ImportJob>(RecordTypeEnum.ImportJob, false);
                model.LoadLookupLists();
                // Loads with id 0 for the blank create form; startImport makes the same call with
                // a real job id.
                model.LoadData(0);
                // createJob and startImport both use menu 143, so their page titles come from the
                // same menu entry.
                model.MenuId = 143;
                model.PageTitle = UIHelper.GetPageTitleFromMenu(model.MenuId, model.AppSession);
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                // Layout None lets the notification render as a bare partial view instead of a
                // full page.
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = note });
            else
                return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult createJob(FormCollection formCollection, HttpPostedFileBase file)
        {
            GenericEditorModel<ImportJob> model = null;
            Notification note = null;
            int id = 0;
            try
            {
                model = new GenericEditorModel<ImportJob>(RecordTypeEnum.ImportJob, false);


                dynamic importJobService = DataServiceHelper.GetService(RecordTypeEnum.ImportJob, model.AppSession);
                StorageModel storage = SessionHelper.GetImportFilePath();
                // The file is saved before the record, and the id returned here becomes FileId,
                // which later actions join with storage.FullPath and ".csv" to find the file
                // again.
                string fileId = ((ImportJobService)importJobService).SaveImportFile(file, storage);

                // These values are appended to the posted form so SaveData stores them with the
                // job: the current user's AOId, the stored file id and the upload size in bytes.
                formCollection.Add("UserRef.Id", model.AppSession.AOId.ToString());
                formCollection.Add("FileId", fileId);
                formCollection.Add("FileSize", file.ContentLength.ToString());
                // Keeps the name up to its last dot, so "stock.v2.csv" is stored as "stock.v2".
                formCollection.Add("FileName", file.FileName.Substring(0, file.FileName.LastIndexOf(".")));
                id = model.SaveData(formCollection);
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
            {
                // The notification is kept in the session as well as returned to the client as
                // JSON.
                SessionHelper.SaveNotificationInSession(note);

                return Json(note, JsonRequestBehavior.DenyGet);
            }

            // On success the client gets the startImport URL for the new job id rather than a
            // page.
            return Json(Url.Action("startImport", new { id = id }), JsonRequestBehavior.DenyGet);

        }
        public ActionResult startImport(int id)
        {
            NCDisplayModel<ImportJob> model = null;
            Notification note = null;

            try
            {
                model = new NCDisplayModel<ImportJob>(RecordTypeEnum.ImportJob);
                model.MenuId = 143;
                model.PageTitle = UIHelper.GetPageTitleFromMenu(model.MenuId, model.AppSession);

                model.LoadData(id);
                var mapSvc = new CSVMappingService(model.AppSession);
                //if an import mapping as been already defined then it loads it 
                CSVMapping mapping = null;
                // Three cases: a mapping id other than 0 loads the saved mapping; a null
                // MappingRef is replaced by an empty EntityRef so the view can bind to it; a ref
                // with Id 0 leaves mapping null so a suggested map is built further down.
                if (model.Data.MappingRef != null && model.Data.MappingRef.Id != 0)
                {
                    mapping = mapSvc.Load(model.Data.MappingRef.Id);
                }
                else if (model.Data.MappingRef == null)
                {
                    model.Data.MappingRef = new EntityRef();
                }


                //Only reads the first line
                CsvRow line = new CsvRow();

                StorageModel storage = SessionHelper.GetImportFilePath();
                // A non-empty BucketName means the file bytes are fetched through the file
                // management service and read from memory; otherwise the CSV is opened from the
                // local path. Either way only one row, the header, is read.
                if (!String.IsNullOrEmpty(storage.BucketName))
                {
                    using (CsvFileReader reader = new CsvFileReader(new System.IO.MemoryStream(FileManagementFactory.GetFileManagement().GetFileBytes(storage, storage.FullPath + model.Data.FileId + ".csv"))))
                    {
                        reader.ReadRow(line);
                    }
                }
                else
                {
                    using (CsvFileReader reader = new CsvFileReader(storage.FullPath + model.Data.FileId + ".csv"))
                    {
                        reader.ReadRow(line);
                    }
                }




                // Each header cell becomes a select item whose text and value are both the header,
                // so "Sku" gives Text "Sku" and Value "Sku".
                var headersList = line.Select(i => new SelectListItem { Text = i, Value = i }).ToList();
                ViewBag.HeaderColumns = headersList;


                var editorMOdel = GenericModelHelper.GetEditorModel(model.Data.RecordType);
                editorMOdel.LoadPropertyUnits(LayoutTypeEnum.Import);


               
                bool useUOMSets=false ;
                // isItem is true when the record type's role is Item, except for MaterialItem;
                // only then is the EnableUOMSets preference read, defaulting to false.
                var isItem= DataServiceHelper.GetRecordTypeEnumForRole(model.Data.RecordType)
                    == RecordTypeEnum.Item && model.Data.RecordType!=RecordTypeEnum.MaterialItem;
                if (isItem)
                    useUOMSets = SessionHelper.GetPrefValue("EnableUOMSets", typeof(bool), false);

               // A new list is filled so that adding IsNew below leaves the editor model's own
               // PropertyUnits untouched.
               var pUnits=new List<PropertyUnit>();
               pUnits.AddRange(editorMOdel.PropertyUnits);

                //the isNew propery must be added to the propert units because 
                //we want to be able to to import items are new even if 
                //the prop is not in the layout
                if(model.Data.RecordType==RecordTypeEnum.ProdItem || model.Data.RecordType ==RecordTypeEnum.PurchItem)
                    pUnits.Add(new PropertyUnit { Key = "IsNew", ParentProperty = "IsNew", DateType = DataTypeEnum.ncYesNo, DisplayName = FenneNix.Resources.PropertyNames.IsNew, IsRequired = true, ParentDataType = "boolean" });
                

                // Keeps units that are shown in columns, not excluded from import, and not
                // IntegrationRef or RecordInfo. For items, UomRef is dropped when UOM sets are on
                // and UomSetRef when they are off; non-items keep both. Results are sorted by
                // DisplayName.
                var mapColumns = pUnits.Where(i => i.IncludeInColumns && !i.IsExcludedFromImport && i.ParentProperty !="IntegrationRef" && 
                     i.ParentProperty!="RecordInfo" && ((isItem && ((useUOMSets && i.ParentProperty!="UomRef") || 
                    (!useUOMSets && i.ParentProperty!="UomSetRef"))) || !isItem)).OrderBy(z => z.DisplayName).ToList();

                ViewBag.SystemColumns = mapColumns;




                // A suggestion is built only when no saved mapping was loaded, by matching these
                // system columns against the header values.
                if (mapping == null)
                    mapping = mapSvc.GetSuggestedMap(mapColumns, headersList.Select(i => i.Value).ToList());


                // Falls back to an empty CSVMapping if the suggestion is null, so the view always
                // gets a map.
                ViewBag.Map = mapping ?? new CSVMapping();

                // An instance of the job's record type is created only to ask for its display
                // hint.
                var item = Activator.CreateInstance(DataServiceHelper.GetType(model.Data.RecordType));
                ViewBag.DisplayHint = DataServiceHelper.GetNCDisplayHint(item);
                ViewBag.DialogTitle = Resources.MiscLabels.SaveMapping;
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = note });
            else

                return View(model);
        }

        /// <summary>
        /// Any failure is reported with the generic error message, leaving the exception detail in
        /// the log only. On success it returns the job's MappingRef.Id as read after SaveData.
        /// </summary>
        [HttpPost]
        public JsonResult saveMapping(FormCollection formCollection)
        {
            ImportJobEditModel model = null;
            Notification note = null;
            try
            {
                model = new ImportJobEditModel();
                model.SaveData(formCollection);
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(model.Data.MappingRef.Id, JsonRequestBehavior.DenyGet);

        }

        [HttpPost]
        public ActionResult importData(FormCollection formCollection)
        {
            ImportJobEditModel editModel = null;
            CSVMapping mapping = null;
            Notification note = null;
            int jobId = 0;
            try
            {
                // Convert.ToInt32 turns a missing Id into 0 and throws for a non-numeric one,
                // which the catch turns into a notification.
                jobId = Convert.ToInt32(formCollection["Id"]);
                editModel = new ImportJobEditModel();
                editModel.LoadData(jobId);

                // Link to the ImportJob list page, passed along with the work data.
                var listUrl = string.Format("{0}/lists/fl/ImportJob",SystemVariables.SiteUrl);

                var dataModel =GenericModelHelper.GetEditorModel(editModel.Data.RecordType);
                dataModel.LoadPropertyUnits(LayoutTypeEnum.Import);



                // The creation time is set in the user's current time just before the job is
                // saved.
                editModel.Data.CreatedDateTime = editModel.AppSession.GetUserCurrentDateTime();


                var jobSvc = new ImportJobService(editModel.AppSession);

                jobSvc.Save(editModel.Data);


                var filter = new List<FilterField>();
                filter.Add(new FilterField() { PropertyName = "Name", FilterValueArray = "Import", IsHidden = true });
              

                // The mapping is loaded with the controller's session info, the same object handed
                // to the background work.
                mapping = new CSVMappingService(_sessionInfo).Load(editModel.Data.MappingRef.Id);


                //onlly limitted properties are to be queried as they are passed onto the import thread
                //and this would come to be a heavy original object.
                var mapColumns = dataModel.PropertyUnits.Where(i => i.IncludeInColumns && i.ParentProperty!="IntegrationRef"
                    && i.ParentProperty!="RecordInfo").ToList();



                StorageModel storage = SessionHelper.GetImportFilePath();
                string path = storage.FullPath + editModel.Data.FileId + ".csv";


                // FileSize is refreshed from the stored object after the job was saved above, so
                // the new size is carried only by the in-memory job passed to the worker.
                editModel.Data.FileSize = FileManagementFactory.GetFileManagement().GetObjectSize(storage, path);



                // Everything the queued callback gets is packed under string keys; isAwsHosted is
                // true exactly when BucketName is non-empty, the same test startImport uses to
                // pick bucket or local reading.
                var workData = new Dictionary<string, object>() { { "importJob", editModel.Data }, { "propertyUnits", mapColumns }, 
                    { "path", path }, { "isAwsHosted", !String.IsNullOrEmpty(storage.BucketName) }, 
                    { "mapping", mapping }, { "appSession", _sessionInfo }, { "listUrl", listUrl } };

                // The import runs on a thread-pool thread, so the request returns the job id
                // without waiting; GetCurrentImport returns the job's state as JSON.
                System.Threading.ThreadPool.QueueUserWorkItem(editModel.LoadAndSaveFileData, workData);

            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(jobId, JsonRequestBehavior.DenyGet);


        }

        /// <summary>
        /// The job id is taken from the posted form; the stored CSV is deleted before the record,
        /// so if the file step throws, the record is left in place.
        /// </summary>
        public ActionResult deleteImport(FormCollection formCollection)
        {
            GenericEditorModel<ImportJob> model = null;
            Notification note = null;
            try
            {
                //won't be able to load the temp id, so get it from the form
                int id = Convert.ToInt32(formCollection["Id"]);

                model = new GenericEditorModel<ImportJob>(RecordTypeEnum.ImportJob, false);
                model.LoadData(id);

                //load a new service instance becasue the model' instance might have been used to 
                //populate config data and a model save level of integration might have been
                //specified so it might have added data to the transaction. Calling save will lead
                //to that data beingn saved as soon as it's save for this instance is called. Not good
                var svc = new ImportJobService(_sessionInfo);

                StorageModel storage = SessionHelper.GetImportFilePath();
                string path = storage.FullPath + model.Data.FileId + ".csv";
                FileManagementFactory.GetFileManagement().DeleteIfExists(storage,path);

                svc.Delete(id);


            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            // On error the notification is stored in the session and its returned id sent to the
            // notification page; on success Index redirects to the job list.
            if (note != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(note) });

            else
                return RedirectToAction("Index");
        }
        [HttpPost]
        public JsonResult deleteImportMapping(int id)
        {
            Notification note = null;
            try
            {
                // Uses session info fetched for this call rather than the controller's field.
                var svc = new CSVMappingService(SessionHelper.GetSessionInfo());
                svc.Delete(id);

            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(true, JsonRequestBehavior.DenyGet);

        }

        /// <summary>
        /// id is a record type value; the list holds that type's mappings whose IsDefault equals 0.
        /// </summary>
        public JsonResult getMappings(int id)
        {
            Notification note = null;
            var list = new List<CSVMapping>();
            try
            {
                var model = new AppPageModel(true, false);

                var svc = new CSVMappingService(model.AppSession);
                var filter = new List<FilterField>();
                filter.Add(new FilterField() { PropertyName = "IsDefault", FilterValueArray = "0",Operator=FilterOpEnum.ncEqualTo, IsHidden = true });
                filter.Add(new FilterField() { PropertyName = "RecordType", FilterValueArray = id.ToString(), IsHidden = true });
                list = svc.List(filter);
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(list, JsonRequestBehavior.DenyGet);
        }



        /// <summary>
        /// Has no try/catch, so a failure in Load or ToJSON propagates instead of becoming a
        /// notification.
        /// </summary>
        public ActionResult GetCurrentImport(int id)
        {


            var svc = new ImportJobService(_sessionInfo);
            var job = svc.Load(id);

            return (new JsonResult { Data = job.ToJSON() });
        }

        public ActionResult ViewErrors(int id)
        {
            Notification note = null;
            INCList model = null;
            try
            {
                var importModel = new GenericEditorModel<ImportJob>(RecordTypeEnum.ImportJob, false);
                importModel.LoadData(id);
                // The job's import errors are turned into a list model and shown with the shared
                // print list view.
                model = ListModelHelper.GetImportErrorListModel(importModel.Data);
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }


            if (note != null)
                return RedirectToAction("Index", "notification",
                    new { id = SessionHelper.SaveNotificationInSession(note) });
            else
                return View("~/Views/lists/printList.cshtml", model);
        }

        public JsonResult CheckIfAnyImport()
        {
            Notification note = null;
            bool isImporting = false;
            try
            {
                // Returns whether any import is in progress, as the service reports it.
                var model = new ImportJobService(_sessionInfo);
                isImporting = model.AreImportsInProgress();
            }
            catch(Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }


            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(isImporting, JsonRequestBehavior.DenyGet);

        }

        /// <summary>
        /// Counts every line of the first uploaded file, header and blank lines included, and
        /// returns false only when the count exceeds SystemConsts.MaximuNumberOfRows; a header plus
        /// three rows counts 4.
        /// </summary>
        public JsonResult ValidateRows()
        {
            Notification note = null;
            var result = true;
            var numberOfLine = 0;
            try
            {
                var file = Request.Files[0];
                if (file != null)
                {
                    using (var reader = new System.IO.StreamReader(file.InputStream))
                    {
                        var line = reader.ReadLine();
                        while (line != null)
                        {
                            numberOfLine++;
                            line = reader.ReadLine();
                        }

                    }
                }
              
                if (numberOfLine > SystemConsts.MaximuNumberOfRows)
                    result = false;
            }
            catch (Exception exp)
            {
                Loggers.ApplicationLogger.Error(exp, exp.Message);
                note = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            if (note != null)
                return Json(note, JsonRequestBehavior.DenyGet);
            else
                return Json(result, JsonRequestBehavior.DenyGet);

        }
        /// <summary>
        /// NonAction keeps this helper from being routed as an action. The first row chooses the
        /// columns: each header cell that equals a mapped ColumnName is kept with its index, so
        /// header "Sku,Note,Qty" with Sku and Qty mapped gives columns (0,Sku) and (2,Qty).
        /// </summary>
        [NonAction]
        public CsvRows getDataRowsColumns(List<CSVColumnMap> mapping, string path)
        {
            var rows = new CsvRows();
            rows.Columns = new List<CsvColumn>();

            var isFirst = true;
            using (CsvFileReader reader = new CsvFileReader(path))
            {

                var row = new CsvRow();

                while (reader.ReadRow(row))
                {

                    //make sure the csv file contains only the columns that are mapped, otherwise no error will be produced


                    if (isFirst)
                    {
                        for (int i = 0; i < row.Count; i++)
                        {

                            var firstcol = mapping.Where(c => c.ColumnName == row[i])
                                .Select(c => c.ColumnName).FirstOrDefault();

                            if (firstcol != null)
                                rows.Columns.Add(new CsvColumn { ColIndex = i, ColName = firstcol.ToString() });

                        }

                        isFirst = false;
                    }
                    else
                    {
                        //check for ended lines withh "," but doesn't have data after.
                        //the csv reader doesn't pick it up and it's not a verry good practice but it happens
                        //after a csv is opened by excel
                        var newRow = new CsvRow() {LineText = row.LineText, RowIndex = row.RowIndex  };

                        foreach (var i in row)
                            newRow.Add(i);

                        // Pads with empty strings up to the number of mapped columns: with 2
                        // mapped columns, a row holding one value gets one empty string added.
                        while (newRow.Count < rows.Columns.Count)
                            newRow.Add(string.Empty);

                        rows.Add(newRow);
                    }



                }
            }

            return rows;
        }

    }
}
