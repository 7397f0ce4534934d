/*
 * Stores history rows that tie a user to one item of a record type. Save looks up an existing row
 * for the same AOUserId, RecordType and UniqueId and passes that row's Id on to the base save.
 * GetRecentRecords reads the current session user's newest nine entries, either reports only or
 * everything but reports. Delete removes all rows for one item of one type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class RecordHistory : IAORecord
    {
        public RecordHistory()
        {
            // The creation time is stamped in UTC when the object is built, and the public setter
            // can still overwrite it.
            DateTimeCreated = DateTime.UtcNow;
        }

        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public string RecordText { get; set; }
        public int UniqueId { get; set; }
        public int AOUserId { get; set; }
        public DateTime DateTimeCreated { get; set; }

    }

    public class RecordHistoryService : DataServiceAttributes<RecordHistory>
    {
        public RecordHistoryService(SessionInfo session) : base(session, "RecordHistory", "Id", RecordTypeEnum.None, true) { }


        public override RecordHistory Save(RecordHistory data)
        {
            // A zero UniqueId gives nothing to tie the row to, so the object comes back unchanged
            // and nothing is written.
            if (data.UniqueId == 0) return data;

            List<FilterField> fs = new List<FilterField> { 
            new FilterField {
                IsHidden = true,
                PropertyName = "AOUserId",
                FilterValueArray = data.AOUserId.ToString(),
                FieldType = DataTypeEnum.ncInt
            },
            new FilterField {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = ((int)data.RecordType).ToString(),
                FieldType = DataTypeEnum.ncInt
            },
            new FilterField {
                IsHidden = true,
                PropertyName = "UniqueId",
                FilterValueArray = data.UniqueId.ToString(),
                FieldType = DataTypeEnum.ncInt
            }
            };
            // The three hidden filters select rows for this user, type and item. When any rows are
            // returned, the last one's Id is copied onto data, so base.Save is handed that
            // existing row's key.
            var currrentvalues = List(fs, null, "");
            if (currrentvalues.Count() != 0)            
                data.Id = currrentvalues.Last().Id;
            
            return base.Save(data);
        }

        public List<RecordHistory> GetRecentRecords(bool reportsOnly = false)
        {
            List<FilterField> fs = new List<FilterField>
            {
                new FilterField
                {
                    IsHidden = true,
                    PropertyName = "AOUserId",
                    FilterValueArray = AppSession.AOId.ToString(),
                    FieldType = DataTypeEnum.ncInt
                }
            };

            // With reportsOnly false, the filter keeps every type except Report; true flips it to
            // Report only.
            var op = FilterOpEnum.ncNotEqualTo;
            
            if (reportsOnly)
                op = FilterOpEnum.ncEqualTo;

            fs.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = ((int)RecordTypeEnum.Report).ToString(),
                Operator = op,
                FieldType = DataTypeEnum.ncInt
            });

            List<SortField> srts = new List<SortField>
            {
                 new SortField{ PropertyName = "DateTimeCreated", Direction=SortDirEnum.Desc}
            };

            // Only the first page of nine rows is fetched, sorted newest DateTimeCreated first.
            Paging paging = new Paging { PageNumber = 1, RecordsPerPage = 9 };
            return this.PagedList(new Filter { Fields = fs }, new Sort { Fields = srts }, paging);
        }

        public bool Delete(RecordTypeEnum type, int uniqueId)
        {
            // A context already held in DB is left open for its owner. Only a context opened here
            // is closed in finally, even when the delete throws.
            bool hasOpenConn = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                hasOpenConn = true;

            try
            {
                // Rows are matched on type and item only, not on user. True is returned whenever
                // the command runs without throwing, even if no row matched.
                DB.ExecScalar(" delete from " + TableName + " where RecordType = " + (int)type + " AND UniqueId=" + uniqueId);
                return true;
            }
            finally
            {
                if (!hasOpenConn)
                    DBFunc.HandleCloseConnection(this.DB);
            }
        }
    }
}
