/*
 * Holds one selectable value for a custom field, keyed on the CFSID column, with a default flag
 * and a display order, and registers its service under the CustomField record type.
 */
using Newtonsoft.Json;

namespace FenneNix
{
    public class CustomFieldSelection : IAORecord
    {
        [NCColumn(Name = "CFSID")]
        public int Id { get; set; }

        [JsonProperty("SelectionName")]
        public string SelectionName { get; set; }

        public string FieldName { get; set; }

        public bool IsDefault { get; set; }

        public int DisplayOrder { get; set; }
    }

    public class CustomFieldSelectionService : DataServiceAttributes<CustomFieldSelection>
    {
        public CustomFieldSelectionService(SessionInfo session) : base(session,"refCustomFieldSelection","CFSID",RecordTypeEnum.CustomField){}
    }
}
