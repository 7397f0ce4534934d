/*
 * Stores a user's named mapping from CSV columns to properties. The column list is kept in memory
 * as Mapping and persisted as JSON in MappingJson, converted on Save and on Load by id.
 * GetSuggestedMap builds a first draft by matching CSV headers to property display names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class CSVMapping : IAORecord
    {
        public CSVMapping()
        {
            this.Mapping = new List<CSVColumnMap>();
        }
        public int Id { get; set; }

        public int RecordType { get; set; }

        [NCColumn(Name = "MappingName")]
        [StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(PropertyNames))]

        public string Name { get; set; }

        public int UserId { get; set; }

        public bool IsDefault { get; set; }

        public string MappingJson { get; set; }


        /// <summary>
        /// Mapping never touches the table directly; Save and Load(int) move it through
        /// MappingJson.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave]
        public List<CSVColumnMap> Mapping { get; set; }
    }

    public class CSVColumnMap
    {
        public string ColumnName { get; set; }

        public string PropertyName { get; set; }
    }

    public class CSVMappingService : DataServiceAttributes<CSVMapping>
    {
        public CSVMappingService(SessionInfo session) : base(session, "refCSVMapping","Id",RecordTypeEnum.CSVMapping) { }

        public override CSVMapping Save(CSVMapping data)
        {
            // An empty Mapping leaves MappingJson untouched, so whatever JSON it already holds is
            // saved as it is.
            if (data.Mapping.Count != 0)
            {
                data.MappingJson = JsonHelper.ToJSON(data.Mapping);
            }

            return base.Save(data);
        }
        public CSVMapping Load(int recordType,string name)
        {
          // Looks up by the current AOId, the record type and the name, doubling single quotes so
          // a name like Q1's stays inside the quoted literal; a null name produces MappingName =
          // ''.
          return Load(" WHERE UserId = " + AppSession.AOId + " AND   MappingName = '" + name?.Replace("'", "''") + "' AND RecordType=" + recordType);
        }
        public override CSVMapping Load(int id)
        {
            var res = base.Load(id);

            if (res.MappingJson.Length != 0)
            {
                res.Mapping = JsonHelper.ToObject<List<CSVColumnMap>>(res.MappingJson);
                // MappingJson is cleared once parsed, so the loaded record carries the columns
                // only in Mapping.
                res.MappingJson = string.Empty;
            }
            return res;
        }


        public CSVMapping GetSuggestedMap(
           IEnumerable<PropertyUnit> properties,
           IEnumerable<string> columns)
        {
            CSVMapping mapping = new CSVMapping();
            mapping.Mapping = new List<CSVColumnMap>();
            foreach (string col in columns)
            {
                // Matching uses the exact, case-sensitive DisplayName and takes the first hit; for
                // example, headers "Name" and "Misc" with one property shown as "Name" give a
                // single mapping, and "Misc" is left out.
                PropertyUnit foundProperty = properties.FirstOrDefault(i => i.DisplayName == col);
                if (foundProperty != null)
                {
                    var map = new CSVColumnMap();
                    map.ColumnName = col;
                    map.PropertyName = foundProperty.Key;
                    mapping.Mapping.Add(map);
                }
            }

            return mapping;
        }
    }
}
