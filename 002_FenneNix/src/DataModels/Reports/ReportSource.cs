/*
 * Loads a report source row, then turns its comma-separated IncludedTypes text into a list of
 * record types after the base load returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ReportSource : IAORecord
    {
        public ReportSource()
        {
            // Types starts empty so Load can append parsed values; PointerSQL starts as an empty
            // string rather than null.
            this.Types = new List<RecordTypeEnum>();
            this.PointerSQL = String.Empty; 
        }
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Types is never read from or written to the table; Load fills it from IncludedTypes.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave]
        public List<RecordTypeEnum> Types { get; set; }
        public string IncludedTypes { get; set; }
        public string PointerSQL { get; set; }
        
    }

    public class ReportSourceService : DataServiceNonFields<ReportSource>
    {
        public ReportSourceService(SessionInfo session) : base(session, "refReportSource", "Id", false) { }

        public override ReportSource Load(int id)
        {
            var entity = base.Load(id);
            if (entity.IncludedTypes.Length != 0)
            {
                var types = entity.IncludedTypes.Split(',');
                foreach (string item in types)
                {
                    try
                    {
                        // Enum.Parse accepts member names or numeric text, and an entry that fails
                        // to parse is dropped by the empty catch, so "Item,Bad" yields only Item.
                        var recordType = (RecordTypeEnum)Enum.Parse(typeof(RecordTypeEnum), item);
                        entity.Types.Add(recordType);
                    }
                    catch{}
                }
            }
            return entity;
        }
    }
}
