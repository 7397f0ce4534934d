/*
 * Carries one entry of the refCustomFieldTables reference table as plain properties, and pairs it
 * with a service whose constructor hands the DataServiceNonFields base the table name and the
 * TableId key column.
 */
using System;
using System.Data.SqlClient;

namespace FenneNix
{
    public class CustomFieldsTable 
    {
      
        public int TableId { get; set; }
        
        public string TableName { get; set; }
      
        public string TableDisplay { get; set; }
       
        public bool IsActive { get; set; }
       
        public string AutoFillFrom { get; set; }
      
        public short FillType { get; set; }
       
        public bool CanCopyFrom { get; set; }
       
        public bool CanBeQBMapped { get; set; }
       
        public Int16 CustomFields { get; set; }
       
        public bool CanShowCustomFields { get; set; }
    }

    public class CustomFieldsTableService : DataServiceNonFields<CustomFieldsTable>
    {
        /// <summary>
        /// The false flag matches the other reference-table services in this code.
        /// </summary>
        public CustomFieldsTableService(SessionInfo session) : base(session, "refCustomFieldTables", "TableId", false){}
    }
}
