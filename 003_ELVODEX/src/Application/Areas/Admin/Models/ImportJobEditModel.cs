/*
 * Backs the admin editor for an import job. SaveData reloads the job, turns the posted JSON column
 * mapping into a mapping template through GetMap, saves that template, and saves the job again
 * only when the template's id differs from the job's reference. LoadAndSaveFileData takes a plain
 * object that must be a dictionary holding the session under "appSession", and hands the whole
 * dictionary to the job service. getDataRowsColumns reads a CSV file, treats its first row as
 * headers matched against the mapping, and pads later rows to the matched column count.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Resources;
using System.Linq;

namespace ELVODEX
{
	public class ImportJobEditModel : GenericEditorModel<ImportJob>, IEditModelExtention
	{

        private readonly HttpContext _context = HttpContext.Current;
        public ImportJobEditModel()
				: base(RecordTypeEnum.ImportJob, false)
		{
				MenuId = MenuConst.IMPORT;
		}


        public List<DisplayContainer> DisplayContainers { get; set; }
       
        public int ParentId { get; set; }
        public void LoadDisplayContainers()
        {
        }

        public void LoadAll(int id)
        {
            LoadDisplayContainers();
        }


        public override int SaveData(FormCollection formCollection)
        {
            // Convert.ToInt32 turns a missing "id" into 0 and throws FormatException on
            // non-numeric text; LoadData then fills Data for that id before anything on it
            // changes.
            var Id = Convert.ToInt32(formCollection["id"]);
            LoadData(Id);
            var mapping = JsonHelper.ToObject<List<CSVColumnMap>>(formCollection["mapping"]);
            var mappingName = formCollection["name"];
            // A missing "saveDefault" key means false; a value other than "true" or "false" (any
            // case) makes Boolean.Parse throw.
            var saveAsDefault = (formCollection.AllKeys.Contains("saveDefault")) ? Boolean.Parse(formCollection["saveDefault"]) : false;
            // GetMap and the id comparison below both read MappingRef, so it must not be null.
            if (Data.MappingRef == null) Data.MappingRef = new EntityRef();
            Data.ImportCulture = Thread.CurrentThread.CurrentCulture.Name;
           
            //First save the MappingTemplate
            var map = GetMap(mappingName, mapping, saveAsDefault);
            var cMap = new CSVMappingService(AppSession);
            // The saved template's id is compared with the job's reference to tell whether a
            // different or new template resulted.
            map = cMap.Save(map);

            //set the new id for the savedmap (if it is saved as new)
            if (map.Id != Data.MappingRef.Id) {
                Data.MappingRef.Id = map.Id;
                
                // The job itself is written only in this branch; for example, reference id 5 and a
                // saved template id of 5 skip this save.
                var srvc = new ImportJobService(AppSession);
                srvc.Save(Data);
            }

            return Data.Id;
        }

        /// <summary>
        /// Picks the template to save: a stored one found by name or reference id, or a new one,
        /// then overwrites its name, columns, record type and user.
        /// </summary>
        private CSVMapping GetMap(string mapName, List<CSVColumnMap> mapping, Boolean isDefault) { 
            // Saving as default replaces any typed name with the MiscLabels.Default label.
            mapName = (isDefault) ? MiscLabels.Default: mapName;
            var mapComponent = new CSVMappingService(AppSession);
            var map = new CSVMapping();
            // A stored template is looked up when the job already references one, when saving as
            // default, or when a name was given.
            if (Data.MappingRef.Id !=0 || isDefault || !string.IsNullOrEmpty(mapName)) // a saved mapping's name: that mapping
            {
                // A name that differs from the referenced template's name is looked up by record
                // type and name; the same name reloads by the reference id.
                if (Data.MappingRef.Name != mapName) map = mapComponent.Load((int)Data.RecordType,mapName);
                else map = mapComponent.Load(Data.MappingRef.Id);
                // An id of 0 means no stored template matched, so a fresh one is started.
                if (map.Id == 0)
                {
                    map = new CSVMapping(); //new mapping, old deleted
                    map.IsDefault = isDefault;
                }
            }else{ 
                map.IsDefault = isDefault; //new mapping, loading "as is" from csv
            }

            // Because these fields replace whatever was loaded, a found template is updated in
            // place when saved.
            map.Name = mapName;
            map.Mapping = mapping;
            map.RecordType = (int)Data.RecordType;
            map.UserId = AppSession.AOId;
           
            return map;
        }

        public void LoadAndSaveFileData(Object thread)
        {
            // The cast throws if the object is not a string-keyed dictionary or lacks an
            // "appSession" SessionInfo.
            var srvc = new ImportJobService((SessionInfo)((Dictionary<string, object>)thread)["appSession"]);
            srvc.SaveImportFileData(thread);
            srvc.FlushCache();
        }

        public void SendFinishedEmailToUser(SessionInfo appSession, String fileName, String listUrl)
        {
            var emailSender = new EmailSender(appSession);
            // The subject fills its first placeholder with the file name; the body also receives
            // the list URL as its second value.
            String subject = String.Format(EmailMsgs.ImportFinishedSubject, fileName);
            String body = String.Format(EmailMsgs.ImportFinishedBody, fileName, listUrl);
            emailSender.Send(appSession.UserEmail, subject, body);
        }

        public CsvRows getDataRowsColumns(List<CSVColumnMap> mapping, string path)
        {
            CsvRows output = new CsvRows();
            output.Columns = new List<CsvColumn>(); 
            bool blnColumns = true;

            using (CsvFileReader reader = new CsvFileReader(path))
            {
                // ReadRow refills this one row object on every pass, so each data row is copied
                // into a new CsvRow before being stored.
                CsvRow row = new CsvRow();
                while (reader.ReadRow(row))
                {
                    if (blnColumns)
                    {
                        //columns are originalnames = customnames
                        for (int i = 0; i < row.Count; i++)
                        {
                            // Header cells are matched to mapping column names exactly; for
                            // headers "Id,Name,Extra" and a mapping holding only "Name", Columns
                            // gets one entry with ColIndex 1.
                            string matchColumn = mapping.Where(c => c.ColumnName == row[i]).Select(c => c.ColumnName).FirstOrDefault();
                            if (matchColumn != null)
                                output.Columns.Add(new CsvColumn { ColIndex = i, ColName = matchColumn.ToString() });
                        }
                        blnColumns = false;
                    }
                    else
                    {
                        CsvRow newRow = new CsvRow {
                            LineText = row.LineText, 
                            RowIndex = row.RowIndex
                        };
                        foreach (string str in row)
                            newRow.Add(str);
                        // Rows shorter than the matched column count get empty strings; with 2
                        // matched columns, a one-cell row gains one "". Longer rows keep every
                        // cell.
                        while (newRow.Count < output.Columns.Count)
                            newRow.Add(String.Empty);
                        output.Add(newRow);
                    }
                }
            }
            // An empty file yields no columns and no rows.
            return output;
        }
	}
}
