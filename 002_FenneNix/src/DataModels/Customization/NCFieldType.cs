/*
 * Describes one custom-field data type from refNCFieldType, holding its control, SQL type and
 * report format text, and supplies a service keyed on the byte TypeID column.
 */
using System;

namespace FenneNix
{
    public class NCFieldType
    {
        public Byte TypeID { get; set; }
        public string TypeName { get; set; }
        public string TypeControl { get; set; }
        public string SQLType { get; set; }
        public string RptFieldType { get; set; }
        public string DisplayName { get; set; }
        public string RptFieldFormat { get; set; }
    }

    public class NCFieldTypeService : DataServiceNonFields<NCFieldType>
    {
        public NCFieldTypeService(SessionInfo session) : base(session, "refNCFieldType", "TypeID", false){}
    }
}
