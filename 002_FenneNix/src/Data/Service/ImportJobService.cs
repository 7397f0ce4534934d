/*
 * Imports the rows of a CSV file as records of the record type chosen on an ImportJob, and tracks
 * the run on that job. The upload is stored under a new GUID name, either through the
 * file-management service or in a local folder. SaveImportFileData later reads it back through
 * getDataRowsColumns and checks each row with a Validator<T> built by reflection. Rows with no
 * critical result go to SaveFileData, which picks or creates a record per row
 * (GetRecordForUpdate), fills it (Import), saves it by a path chosen from the record type, and
 * counts inserts and updates on the shared ImportJob. The job is saved again after the run, with
 * the validation results stored as JSON, and an email may follow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using FenneNix.Resources;
using FenneNix.Synchronization;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace FenneNix
{
    /// <summary>
    /// Data service for ImportJob records, plus the reflection-driven import pipeline that works on
    /// any record type through DataServiceAttributes&lt;T&gt; services.
    /// </summary>
    public class ImportJobService : DataServiceAttributes<ImportJob>
    {        
        /// <summary>
        /// Binds the service to the refImportJob table with Id as its key column and the ImportJob
        /// record type.
        /// </summary>
        public ImportJobService(SessionInfo session) : base(session, "refImportJob", "Id", RecordTypeEnum.ImportJob, true)
        {
        }

        public override List<ImportJob> PagedList(Filter filter, Sort sort, Paging paging)
        {
            return base.PagedList(filter, sort, paging);
        }

        /// <summary>
        /// Copies the mapped cells of one CSV row onto data and returns that same instance. Each
        /// CSV column is turned into a property name through the mapping. Columns with no mapping
        /// are skipped. The value is then written by one of four routes: ProxyRef is looked up by
        /// name, EntityRef properties take a numeric id, custom fields go through their
        /// definitions, and everything else is set as a (possibly nested) property path.
        /// </summary>
        public static T Import<T>(CsvRow row, List<CSVColumnMap> mapping, List<CsvColumn> columns, T data, DataServiceAttributes<T> service)
            where T : new()
        { 
            // A null hint means the type has no name-uniqueness rule, so the first test below lets
            // every column through.
            NCDisplayHint nchint = DataServiceHelper.GetNCDisplayHint(data);
            var idIsMapped = columns.Where(i => i.ColName == "Id").Any();
            // Custom field definitions are loaded once per call, not once per column.
            var customFieldDefinitions = service.GetCustomFieldDefinitions(); 

            foreach (var column in columns)
            {
                // dynamic, so the property setters below receive the cell as it is and any
                // conversion happens in the helpers at runtime.
                dynamic val = row[column.ColIndex];
                // Under a hint without bypass, the Id column is never written here, and the hint's
                // text property is written only if Id is mapped or the record is new. Example:
                // TextProperty "Name", no Id column, data.Id 42, so the Name cell is skipped; with
                // data.Id 0 it is written. The IAORecord cast runs only when the earlier tests
                // fail.
                var colName = mapping.Where(i => i.ColumnName == column.ColName).Select(i=>i.PropertyName).FirstOrDefault();
                //Do not import columns that are not Id when Id is mapped and another record with the name exists in the database 
                //or for partner names match. 
                if (nchint == null || nchint.ByPassNameUniquenessCheck ||
                    (column.ColName != "Id" && (idIsMapped || colName != nchint.TextProperty || ((IAORecord)(Object)data).Id <= 0)))
                {
                    if (!string.IsNullOrEmpty(colName))
                    {
                        // ProxyRef cells hold a name, not an id. The name is resolved to a record
                        // id in the service's own table through its Name column.
                        if (colName == "ProxyRef")
                        {
                            PropertyInfo propertyInfo =  data.GetType().GetProperty(colName); 
                            if (val != null && val.Length > 0)
                            {
                                SQLInfo nameInfo = DataServiceHelper.ParseNonNestedProperty("Name", service.TableName, data, null);
                                var recordid = DBFunc.GetNCID(service.AppSession, service.TableName, service.IdCol, nameInfo.FieldName, val);
                                var proxyRef = new EntityRef() { Id = recordid };
                                // An unknown name (id not above zero) leaves the existing ProxyRef
                                // untouched rather than clearing it.
                                if (propertyInfo != null && recordid > 0)
                                {
                                    propertyInfo.SetValue(data, proxyRef, null);
                                }
                            }
                            else
                            {
                                // An empty cell clears the proxy reference.
                                propertyInfo.SetValue(data, null, null);
                            }
                        }
                        else if (data.GetType().GetProperty(colName) != null && data.GetType().GetProperty(colName).PropertyType == typeof(EntityRef))
                        {   
                            // An empty cell clears the reference, and continue moves on to the
                            // next column.
                            if (val == null || val.Length == 0)
                            {
                                data.GetType().GetProperty(colName).SetValue(data, null, null);
                                continue;
                            } 
                            // The cell must be numeric text. Convert.ToInt32 throws otherwise, and
                            // SaveFileData turns that into a critical result for the row.
                            data.GetType().GetProperty(colName).SetValue(data, new EntityRef() { Id = Convert.ToInt32(val) }, null);
                        }
                        else if (DataServiceHelper.IsCustomFieldProperty(colName))
                        {
                            DataServiceHelper.SetCustomFieldValue(data, colName, val, customFieldDefinitions);
                        }
                        else
                        {
                            // The fallback for plain and dotted property paths. The helper does
                            // any type conversion of the cell text.
                            DataServiceHelper.SetNestedPropertyValue(data, colName, val);
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Chooses the instance a row is written into. recordIndexMap maps a CSV RowIndex to the
        /// key of an existing record in recordsToUpdate. Example: map {5:120} and row 5 give the
        /// IAORecord with Id 120, or the IDoc with DocNo 120. Rows not in the map get a fresh T,
        /// which makes them inserts. A mapped row whose key is not found returns null, and so does
        /// a mapped type that is neither interface.
        /// </summary>
        public T GetRecordForUpdate<T>(CsvRow row, List<object> recordsToUpdate, Dictionary<int, int> recordIndexMap) where T : new()
        { 
            T result = new T();

            if (recordIndexMap != null && recordIndexMap.ContainsKey(row.RowIndex))
            {
                // The fresh instance is used only to test which key interface T carries, before it
                // is replaced.
                if (result is IDoc)
                {
                    var recordId = recordIndexMap[row.RowIndex];
                    result = (T)(recordsToUpdate.Where(i => ((IDoc)i).DocNo == recordId).FirstOrDefault());
                } else if (result is IAORecord)
                {
                    var recordId = recordIndexMap[row.RowIndex];
                    result = (T)(recordsToUpdate.Where(i => ((IAORecord)i).Id == recordId).FirstOrDefault());
                }
                else
                {
                    result = default(T);
                }
            } 

            return result;
        }
 
        /// <summary>
        /// Saves every row of csvRows and returns one critical ValidationResult for each row that
        /// failed. A failed row does not stop the rest. importJob is changed in place: its Inserts
        /// or Updates count goes up after each successful save, and the job is saved at once.
        /// </summary>
        public List<ValidationResult> SaveFileData(CsvRows csvRows, CSVMapping csvMapping, ImportJob importJob, List<object> recordsToUpdate, Dictionary<int, int> recordIndexMap)
        {
            RecordTypeEnum recordType = importJob.RecordType; 
            // A separate service instance persists the job after each row, while the record itself
            // is saved through the record type's own service.
            var importJobService = new ImportJobService(AppSession); 
            List<ValidationResult> validationResults = new List<ValidationResult>(); 
            Type typeOfRecord = DataServiceHelper.GetType(recordType);
            // dynamic, because the concrete service type is known only at runtime.
            // PrepareDataBeforeImport, Save and the rest are bound per call.
            dynamic service = DataServiceHelper.GetService(recordType, AppSession);          
            dynamic newRecord = Activator.CreateInstance(typeOfRecord);
            Type thisType = this.GetType();
            foreach (var row in csvRows)
            {
                try
                {
                    // GetRecordForUpdate and Import are generic, so they are closed over the
                    // runtime record type through reflection. Import is static, so the target
                    // passed to Invoke is ignored for it.
                    MethodInfo getRecordOfUpdate = thisType.GetMethod("GetRecordForUpdate").MakeGenericMethod(typeOfRecord); 
                    newRecord = getRecordOfUpdate.Invoke(this, new object[] { row, recordsToUpdate, recordIndexMap });
                    if (newRecord != null)
                    {
                        // The order matters: the service prepares the record, then the CSV values
                        // are applied, then the service gets a final pass that can see the row and
                        // mapping before saving.
                        service.PrepareDataBeforeImport(newRecord);
                        MethodInfo update = thisType.GetMethod("Import").MakeGenericMethod(typeOfRecord);
                        newRecord = update.Invoke(this, new object[] { row, csvMapping.Mapping, csvRows.Columns, newRecord, service });

                        service.PrepareDataBeforeSaveOnImport(newRecord, row, csvMapping.Mapping, csvRows.Columns);

                        // Worked out before saving, so it reflects the state that came from
                        // GetRecordForUpdate and Import. IAORecord-style records with Id 0 count
                        // as inserts. Other types report it through their IsNew property.
                        var isNew = true;
                        
                        if (newRecord is IAORecord || newRecord is IAORecordBig)
                        {
                            isNew = Convert.ToInt32(newRecord.GetType().GetProperty("Id").GetValue(newRecord, null)) == 0;
                        }
                        else
                        {
                            isNew = Convert.ToBoolean(newRecord.GetType().GetProperty("IsNew").GetValue(newRecord, null));
                        }
                        NCDisplayHint displayHint = (NCDisplayHint)DataServiceHelper.GetNCDisplayHint(newRecord);
                        // Records whose role maps to Item save themselves, with the session
                        // attached first, rather than going through the service.
                        if (DataServiceHelper.GetRecordTypeEnumForRole(importJob.RecordType) == RecordTypeEnum.Item)
                        {
                            newRecord.AppSession = AppSession;
                            newRecord.Save(newRecord.Type, null);
                        }
                        else
                        {
                            // Line items are saved through their parent document by
                            // HandleLineItemSave, not as standalone records.
                            if (displayHint != null && displayHint.IsLineItem)
                            {
                                update = thisType.GetMethod("HandleLineItemSave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).MakeGenericMethod(typeOfRecord);
                                try
                                {
                                    update.Invoke(this, new object[] { newRecord, recordType, row, csvMapping.Mapping, csvRows.Columns });
                                }
                                catch (TargetInvocationException ex)
                                {
                                    // Reflection wraps the exception in TargetInvocationException.
                                    // Rethrowing the inner message keeps it readable in the row's
                                    // result. The original type is not kept, so the row lands in
                                    // the general catch below.
                                    throw new System.Exception(ex.InnerException.Message);
                                }
                            }
                            else
                            {
                                // For count items, the service's IsCountFinalized is called with
                                // the document number before the save.
                                if (recordType == RecordTypeEnum.CountItem)
                                {
                                    var item = (CountItem)newRecord;
                                    service.IsCountFinalized(item.DocNo);
                                }
                                service.Save(newRecord);
                            }
                        }

                        // Bookkeeping runs after the record is already saved. A failure here is
                        // reported for the row, but the saved record stays.
                        try
                        {
                            UpdateImportJobAfterImportRecordSaved(importJob, newRecord,isNew);
                            // Saving the job after every row makes its counts visible while the
                            // import is still running.
                            importJobService.Save(importJob);
                            UpdateHasProxyAfterImportRecordSaved(newRecord, recordType, service);
                        }
                        catch (Exception ex)
                        {
                            validationResults.Add(new ValidationResult() { Message = ex.Message, RecordIndex = row.RowIndex, Severity = ValidationMessageSeverityEnum.Critical });
                            Loggers.ApplicationLogger.Error(ex, ex.Message);
                        }
                    }
                    else
                    {
                        // A null record means GetRecordForUpdate could not find or create the
                        // target for this row.
                        validationResults.Add(new ValidationResult() {Severity = ValidationMessageSeverityEnum.Critical, RecordIndex = row.RowIndex, Message = ValidationErrors.UnknowError});
                    } 
                }
                catch (UniqueEntityException ex)
                {
                    // Uniqueness violations carry the FullNameUnique error code, so they can be
                    // told apart from other failures.
                    validationResults.Add(new ValidationResult() { ErrorCode = ErrorCodeEnum.FullNameUnique.ToString(), Message = ex.Message, RecordIndex = row.RowIndex, Severity = ValidationMessageSeverityEnum.Critical });
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                }
                catch (Exception ex)
                {
                    validationResults.Add(new ValidationResult() { ErrorCode = "", Message = ex.Message, RecordIndex = row.RowIndex, Severity = ValidationMessageSeverityEnum.Critical });
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                }
            }
            return validationResults;
        }

        /// <summary>
        /// Counts the row as an update when the record already existed before the save, and as an
        /// insert otherwise.
        /// </summary>
        private void UpdateImportJobAfterImportRecordSaved(ImportJob importJob, dynamic data, bool isNew)
        {
            if (isNew == false) //updating records
            {
                importJob.Updates++;
            }
            else
            {
                importJob.Inserts++;
            }
        }

        /// <summary>
        /// Adds records of the synced entity kind to the sync queue, with their record type and Id.
        /// Other records are left alone.
        /// </summary>
        private void UpdateHasProxyAfterImportRecordSaved(dynamic data, RecordTypeEnum recordTypeEn, dynamic recordService)
        {
            if (data is AOSyncedEntity)
            { 
                var syncService = new SyncQueueService(AppSession);
                syncService.AddToSyncQ(recordTypeEn, ((AOEntity)data).Id, data);
            }
        }

        /// <summary>
        /// Checks the upload, then stores it under a new GUID plus the original extension. Only the
        /// GUID is returned. Example: "data.csv" is stored as "&lt;guid&gt;.csv" and "&lt;guid&gt;"
        /// is returned. Failed validation throws InvalidDataException, and a rejected upload
        /// throws.
        /// </summary>
        private  string SaveImportFileToAws(HttpPostedFileBase file, StorageModel storageModel)
        {
            var isValid = FileValidationUtility.ValidateFileUpload(file, AppSession);
            if (isValid == false)
            {
                throw new InvalidDataException("File is corrupt");
            }
            var saveFilePath = Guid.NewGuid().ToString();
            var isUploaded = FileManagementFactory.GetFileManagement().UploadFile(storageModel, saveFilePath + Path.GetExtension(file.FileName), file.InputStream);
            if (!isUploaded)
            {
                throw new Exception("Upload rejected");
            }
            return saveFilePath;
        }

        /// <summary>
        /// On AWS hosting the file goes through the storage service. Otherwise it is written to
        /// storageModel.FullPath with the same GUID-plus-extension naming, and the GUID is
        /// returned.
        /// </summary>
        public string SaveImportFile(HttpPostedFileBase file, StorageModel storageModel)
        {
            if (SystemVariables.IsAWSHosted)
            {
                return SaveImportFileToAws(file, storageModel);
            }
            
            var saveFilePath = Guid.NewGuid().ToString(); 
            var path = Path.Combine( storageModel.FullPath, saveFilePath + Path.GetExtension(file.FileName));
            file.SaveAs(path);
            return saveFilePath;
        }
 
        //Basic protection for now from user running multiple imports at the same time
        public bool AreImportsInProgress()
        {
            // A job counts as running when it has a start time but is not marked finished. Any
            // such job in List() blocks a new import.
            if (List().Where(x => x.IsFinished == false && x.StartedDateTime.HasValue).Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the stored creation time into the session's display time. A missing value is
        /// left as null.
        /// </summary>
        internal override void ApplyDataConversion(dynamic data)
        {  
            ImportJob job = (ImportJob)data;
            if (job.CreatedDateTime.HasValue)
                job.CreatedDateTime = AppSession.GetDisplayDateTime(job.CreatedDateTime.Value);
        }

        /// <summary>
        /// Runs a whole import in the caller's thread using the service's own session. It validates
        /// all rows first, then saves the valid ones, then records the totals and results on
        /// importJob. Any exception is only logged, and the email step below still runs.
        /// </summary>
        public void SaveImportFileData(ImportJob importJob, List<PropertyUnit> systemColumns, string importFilePath, string emailLink)
        {
            CsvRows rowsToUpdate = new CsvRows();
            List<ValidationResult> preValidationResults = new List<ValidationResult>();
            int recordsWithError = 0;            
            try
            {
                importJob.StartedDateTime = AppSession.GetUserCurrentDateTime(); 
                Type typeOfRecord = DataServiceHelper.GetType(importJob.RecordType);
                var service = typeof(Validator<>).MakeGenericType(typeOfRecord); 
                dynamic validator = Activator.CreateInstance(service, new object[] { AppSession, importJob.RecordType, systemColumns });
                var importService = new ImportJobService(AppSession); 
                var service2 = new CSVMappingService(AppSession);
                CSVMapping csvMapping = service2.Load((importJob.MappingRef).Id);
                // A file that is not on the local disk is treated as a storage-service file name.
                var isAwsHosted = !File.Exists(importFilePath);

                CsvRows allRows = getDataRowsColumns(csvMapping.Mapping, importFilePath, isAwsHosted);

                // The job is saved with its row total before validation starts.
                importJob.Records = allRows.Count;
                importService.Save(importJob); 
                foreach (CsvRow row in allRows)
                {                     
                    // A row is kept for saving when it has no critical result. A row with any
                    // result, even non-critical, still counts once toward recordsWithError.
                    dynamic validationResults = validator.ValidateCSV2(row, allRows.Columns, csvMapping.Mapping);
                    if (((List<ValidationResult>)validationResults).Where(x => x.Severity == ValidationMessageSeverityEnum.Critical).ToList().Count == 0)
                    {
                        rowsToUpdate.Add(row);
                    }
                    if (((List<ValidationResult>)validationResults).Count > 0)
                    {
                        recordsWithError++;
                        preValidationResults.AddRange(validationResults as List<ValidationResult>);
                    }
                }
                // The validator's PrvDiv and UpdatebleRecords properties are read only after every
                // row has been validated, and become the record list and row map for
                // GetRecordForUpdate.
                var PrvDiv = validator.GetType().GetProperty("PrvDiv").GetValue(validator, null);
                var UpdatebleRecords = validator.GetType().GetProperty("UpdatebleRecords").GetValue(validator, null);
                rowsToUpdate.Columns = allRows.Columns;
                List<ValidationResult> saveResult = new List<ValidationResult>();
                // With nothing to save, both counters are reset so the job shows zero.
                if (rowsToUpdate.Count == 0)
                {
                    importJob.Updates = 0;
                    importJob.Inserts = 0;                  
                }
                else
                {
                    saveResult = importService.SaveFileData(rowsToUpdate, csvMapping, importJob, UpdatebleRecords as List<object>, PrvDiv as Dictionary<int, int>);   
                }
                 
                // Both sets of results go into one JSON array, so validation and save problems
                // show up together.
                importJob.ValidationJson = JsonHelper.ToJSONMax(Enumerable.Concat(preValidationResults, saveResult));               
                // Example: 3 rows with validation results plus 2 critical save failures gives
                // Errors 5. A row can be counted in both terms.
                importJob.Errors = recordsWithError + saveResult.Where(x => x.Severity == ValidationMessageSeverityEnum.Critical).Count();
                importJob.FinishedDateTime = AppSession.GetUserCurrentDateTime(); 
                importService.Save(importJob);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message); 
            }
            // The email needs a user address and the boolean company preference, which is false
            // when unset. It is attempted even after a logged failure.
            if (!string.IsNullOrEmpty(AppSession.UserEmail))
            {
                CompanyPrefService companyPref = new CompanyPrefService(AppSession);
                var val=companyPref.GetPrefValue("ELVODEX_SMPTSettings", typeof(Boolean), false);
                if (val)
                {
                    SendFinishedEmailToUser(AppSession, importJob, emailLink); 
                }
            }
        }

        /// <summary>
        /// The same import as the overload above, but shaped for a thread start: every input comes
        /// from a Dictionary passed as object. The keys importJob, propertyUnits, path, mapping,
        /// appSession, listUrl and isAwsHosted must all be present with the right types, or the
        /// casts and lookups throw before the try. The mapping and the hosting flag are taken as
        /// given, not loaded or detected.
        /// </summary>
        public void SaveImportFileData(object thread)
        {
            Dictionary<string,object > data = (Dictionary<string, object>)thread;
            ImportJob importJob = (ImportJob) data["importJob"];
            List<PropertyUnit> systemColumns = (List<PropertyUnit>)data["propertyUnits"];
            string importFilePath = (string)data["path"];
            CSVMapping csvMapping = (CSVMapping)data["mapping"];
            var session = (SessionInfo) data["appSession"];
            var emailLink = (string) data["listUrl"];
            var isAwsHosted = (bool) data["isAwsHosted"];

            CsvRows rowsToUpdate = new CsvRows();
            List<ValidationResult> preValidationResults = new List<ValidationResult>();
            int recordsWithError = 0;
            try
            {
                importJob.StartedDateTime = AppSession.GetUserCurrentDateTime(); 
                Type typeOfRecord = DataServiceHelper.GetType(importJob.RecordType);
                var service = typeof(Validator<>).MakeGenericType(typeOfRecord);
                // The validator, the import service and the email are all tied to the session from
                // the dictionary.
                dynamic validator = Activator.CreateInstance(service, new object[] { session, importJob.RecordType, systemColumns });
                var importService = new ImportJobService(session);
                CsvRows allRows = getDataRowsColumns(csvMapping.Mapping, importFilePath, isAwsHosted);
                importJob.Records = allRows.Count;
                importService.Save(importJob);
                foreach (CsvRow row in allRows)
                {
                    dynamic validationResults = validator.ValidateCSV2(row, allRows.Columns, csvMapping.Mapping);
                    if (((List<ValidationResult>)validationResults).Where(x=>x.Severity == ValidationMessageSeverityEnum.Critical).ToList().Count == 0)
                    {
                        rowsToUpdate.Add(row);
                    }
                    if (((List<ValidationResult>)validationResults).Count > 0)
                    {
                        recordsWithError++;
                        preValidationResults.AddRange(validationResults as List<ValidationResult>);
                    }
                }
                var PrvDiv = validator.GetType().GetProperty("PrvDiv").GetValue(validator, null);
                var UpdatebleRecords = validator.GetType().GetProperty("UpdatebleRecords").GetValue(validator, null);
                rowsToUpdate.Columns = allRows.Columns;
                List<ValidationResult> saveResult = new List<ValidationResult>();
                if (rowsToUpdate.Count == 0)
                {
                    importJob.Updates = 0;
                    importJob.Inserts = 0;
                }
                else
                {
                    saveResult = importService.SaveFileData(rowsToUpdate, csvMapping, importJob, UpdatebleRecords as List<object>, PrvDiv as Dictionary<int, int>);
                }

                importJob.ValidationJson = JsonHelper.ToJSONMax(Enumerable.Concat(preValidationResults, saveResult));
                importJob.Errors = recordsWithError + saveResult.Where(x => x.Severity == ValidationMessageSeverityEnum.Critical).Count();
                importJob.FinishedDateTime = AppSession.GetUserCurrentDateTime();
                importService.Save(importJob);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
            }
            if (!string.IsNullOrEmpty(session.UserEmail))
            {
                CompanyPrefService companyPref = new CompanyPrefService(session);
                var val = companyPref.GetPrefValue("ELVODEX_SMPTSettings", typeof(Boolean), false);
                if (val)
                {
                    SendFinishedEmailToUser(session, importJob, emailLink);
                }
            }
        }

        /// <summary>
        /// Reads the import file into rows plus the list of mapped columns. On AWS hosting, path is
        /// a file name in the tenant's Imports storage, and the bytes are read into memory first.
        /// Otherwise path is a local file path.
        /// </summary>
        public CsvRows getDataRowsColumns(List<CSVColumnMap> mapping, string path, bool isAwsHosted)
        {
            CsvRows rowsToUpdate = new CsvRows() { Columns = new List<CsvColumn>() };
            bool firstRow = true;
            int cols = 0;

            if (isAwsHosted)
            {
               var fm = FileManagementFactory.GetFileManagement();

               var storageModel = fm.GetStoragePath(AppSession.TenantId, "Imports", "");

               using (var reader = new CsvFileReader(new MemoryStream(fm.GetFileBytes(storageModel, path))))
               {
                   ParseCsvRows(mapping, rowsToUpdate, ref firstRow, ref cols, reader);
               }
            }
            else
            {
                using (var reader = new CsvFileReader(path))
                {
                    ParseCsvRows(mapping, rowsToUpdate, ref firstRow, ref cols, reader);
                }
            }
            return rowsToUpdate;
        }

        /// <summary>
        /// Treats the first row read as the header and every later row as data. firstRow and cols
        /// are ref parameters, so the header state is written back to the caller.
        /// </summary>
        private static void ParseCsvRows(List<CSVColumnMap> mapping, CsvRows rowsToUpdate, ref bool firstRow, ref int cols,
            CsvFileReader reader)
        {
            // The reader fills this one instance on every call, so each data row is copied into a
            // new CsvRow before it is stored.
            var row = new CsvRow();
            while (reader.ReadRow(row))
            {
                if (firstRow)
                {
                    cols = row.Count;
                    for (int i = 0; i < cols; i++)
                    {
                        // Only header cells whose text equals a mapped ColumnName become columns.
                        // ColIndex keeps the header position, which Import later uses to index
                        // each row.
                        var colName = mapping.Where(c => c.ColumnName == row[i]).Select(c => c.ColumnName).FirstOrDefault();
                        if (colName != null)
                            rowsToUpdate.Columns.Add(new CsvColumn() {ColIndex = i, ColName = colName.ToString()});
                    }
                    firstRow = false;
                    continue;
                }

                var rowToAdd = new CsvRow() {LineText = row.LineText, RowIndex = row.RowIndex};
                // Every data row is set to the header width. Example: a 4-cell header and a 2-cell
                // row give 2 values plus 2 empty strings, and extra cells beyond the header are
                // dropped.
                for (int i = 0; i < cols; i++)
                {
                    if (row.Count > i)
                    {
                        rowToAdd.Add(row[i]);
                    }
                    else
                    {
                        rowToAdd.Add(System.String.Empty);
                    }
                }
                while (rowToAdd.Count < rowsToUpdate.Columns.Count)
                {
                    rowToAdd.Add(System.String.Empty);
                }
                rowsToUpdate.Add(rowToAdd);
            }
        }

        /// <summary>
        /// Fills the subject and body templates with the job's file name and the list link, and
        /// sends the mail to the session user's address.
        /// </summary>
        public void SendFinishedEmailToUser(SessionInfo appSession, ImportJob job, string listUrl)
        {
            EmailSender emailsender = new EmailSender(appSession);
            var subject = string.Format(EmailMsgs.ImportFinishedSubject, job.FileName);
            var body = string.Format(EmailMsgs.ImportFinishedBody, job.FileName, listUrl);
            emailsender.Send(appSession.UserEmail, subject, body);
        }

        public override ImportJob Save(ImportJob data)
        {
            return base.Save(data);
        }

        /// <summary>
        /// Saves a CSV line item through its parent sales order instead of directly. data must be a
        /// SalesOrderLineItem, or the cast throws. The parent comes from the cache by DocNo and
        /// TranType, and a read-only document rejects the change. New lines (Id 0) are added
        /// through the document. Existing ones are found among its regular line items and updated.
        /// Either way the document saves the line.
        /// </summary>
        private void HandleLineItemSave<T>(T data, RecordTypeEnum recordType, CsvRow row, List<CSVColumnMap> mapping,
            List<CsvColumn> columns)
        {
            var SOI = (SalesOrderLineItem) (Object) data;

            var doc = (SalesOrderBase) DataServiceHelper.GetDocFromCache(SOI.DocNo, SOI.TranType, AppSession);

            if (doc.IsReadOnly)
            {
                throw new System.Exception(ValidationErrors.SOIsReadOnly);
            }

            // The cached document is given the current session before it is changed.
            doc.AppSession = AppSession;

            RegularSalesOrderLineItem targetLineItem;
            if (SOI.Id == 0)
            {
                // Price stays null and quantity stays 1 unless those properties are mapped to CSV
                // columns, so unmapped defaults on SOI are not passed on.
                decimal? price = null;
                if (CSVHelper.CheckIfPropertyIsIsMapped(mapping, columns, "Price"))
                {
                    price = SOI.Price;
                }
                decimal quantity = 1;
                if (CSVHelper.CheckIfPropertyIsIsMapped(mapping, columns, "Quantity"))
                {
                    quantity = SOI.Quantity;
                }
                targetLineItem = doc.AddRegularSalesOrderLineItem(SOI.ItemRef.Id, quantity, price);
            }
            else
            {
                targetLineItem = doc.LineItems.OfType<RegularSalesOrderLineItem>().Where(l => l.Id == SOI.Id).FirstOrDefault();
                if (targetLineItem == null)
                {
                    throw new System.Exception(string.Format(ValidationErrors.IdCannotBeFound, SOI.LineNo));
                }
                // Copies the shared properties first. A mapped quantity is then also written to
                // the first ShipTo of the first date entry, which must exist.
                ReflectionHelper.CopyCommonProperties(SOI, targetLineItem);
                if (CSVHelper.CheckIfPropertyIsIsMapped(mapping, columns, "Quantity"))
                {
                    targetLineItem.Dates.FirstOrDefault().ShipTos.First().Quantity = SOI.Quantity;
                }
            }
            doc.SaveRegularSalesOrderLineItem(targetLineItem, null);
        }

        /// <summary>
        /// Removes cache entries whose '-'-separated key starts with the current tenant id and has
        /// 7 as its second segment. Example: tenant 15 removes "15-7-x" and keeps "15-3-x". Keys
        /// are collected first and removed after the loop, so the cache is not changed while it is
        /// being enumerated.
        /// </summary>
        public void FlushCache()
        {
            var objectsToRemove = new List<string>();
            var enumerator = CacheManager.GetCurrentCache().GetEnumerator();

            while (enumerator.MoveNext())
            {
                var key = (string) enumerator.Key;
                var keySplit = key.Split('-');

                if (ReflectionHelper.IsNumber(keySplit[0]) &&
                    (Convert.ToInt32(keySplit[0]) == AppSession.TenantId) &&
                    ReflectionHelper.IsNumber(keySplit[0]) &&
                    ReflectionHelper.IsNumber(keySplit[1]) &&
                    Convert.ToInt32(keySplit[1]) == 7)
                {
                    objectsToRemove.Add(key);
                }
            }

            foreach (var obj in objectsToRemove)
                CacheManager.RemoveCache(obj);
        }
        
    }
}
