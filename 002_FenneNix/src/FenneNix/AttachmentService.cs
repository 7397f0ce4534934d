/*
 * Queries and deletes attachment records and removes their stored files. Lookups build FilterField
 * lists for the base List and Load, by owner record type and id, by a set of ids, or by file GUID.
 * Deletion removes the file and folder through a file manager chosen by where the file is hosted,
 * then deletes the row.
 */
namespace FenneNix {
    using FenneNix.Resources;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Data.OleDb;
    using System.IO;
    using NLog;

    public class AttachmentService : DataServiceAttributes<Attachment> {
        public AttachmentService(SessionInfo session)
            : base(session, "Attachment", "ID", RecordTypeEnum.Attachment, true) { }

        public List<Attachment> LoadByTypeAndId(RecordTypeEnum recordType, int id) {
            List<FilterField> ffs = new List<FilterField>();
            var ffType = new FilterField {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "RecordType",
                FilterValueArray = ((int)recordType).ToString(),
                FieldType = DataTypeEnum.ncInt
            };
            ffs.Add(ffType);
            var ffId = new FilterField {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "EntityId",
                FilterValueArray = id.ToString(),
                FieldType = DataTypeEnum.ncInt
            };
            ffs.Add(ffId);

            return List(ffs, null, "");
        }

        public List<Attachment> GetListByIds(List<int> ids) {
            List<FilterField> ffs = new List<FilterField>();

            ffs.Add(new FilterField {
                IsHidden = true,
                FieldName = "ID",
                PropertyName = "ID",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = string.Join(",", ids.Select(a => a.ToString()).ToArray()),
                FieldType = DataTypeEnum.ncInt
            });

            return List(ffs, null, "");
        }

        public override bool Delete(int id) {
            // delete folder
            Attachment att = this.Load(id);

			IFileManagement fileManager = FileManagementFactory.GetFileManagement();
			// AWS-hosted files use the factory's manager; any other file gets a FileManagement
			// instance instead.
			if (!att.IsAwsHosted)
			{
				fileManager = new FileManagement();
			}
			
			StorageModel sm = fileManager.GetStoragePath(AppSession.TenantId, "Attachment", "");

			// Files are removed before the row, so if this throws the record is kept and still
			// points at its path.
			fileManager.DeleteFileAndFolder(sm, att.Path);

			return base.Delete(id);
        }

		public string GetPath(string guid)
		{
			string path = String.Empty;
			if (guid != null)
			{
				var filters = new List<FilterField>();
				filters.Add(new FilterField { IsHidden = false, PropertyName = "FileGuid", FilterValueArray = guid });
				Attachment att = Load(filters);

				// An Id of 0 is taken as no match and leaves the empty path; a null guid also
				// returns empty.
				if (att.Id != 0)
				{
					path = att.Path;
				}
			}
			return path;
		}

		public bool IsAwsHosted(string guid)
		{
			// A null or empty guid, or no matching record, gives false.
			if (!string.IsNullOrEmpty(guid))
			{
				var filters = new List<FilterField>();
				filters.Add(new FilterField { PropertyName = "FileGuid", FilterValueArray = guid });
				Attachment att = Load(filters);

				if (att.Id != 0)
				{
					return att.IsAwsHosted;
				}
			}
			return false;
		}
	}
}
