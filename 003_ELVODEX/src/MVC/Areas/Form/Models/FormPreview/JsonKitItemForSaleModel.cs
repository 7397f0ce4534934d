/*
 * A data-only IKitItemForSaleModel for JSON use. Load and Save do nothing, so values come only
 * from setters or deserialisation. Newtonsoft.Json skips PropertyUnits and CustomFieldDefinitions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ELVODEX
{
    public class JsonKitItemForSaleModel : IKitItemForSaleModel
    {
        public FenneNix.KitItemForSale Data { get; set; }

        public FenneNix.RecordTypeEnum TranType { get; set; }

        public int DocNo { get; set; }

        public int ItemId { get; set; }

        public int LineId { get; set; }

        public FenneNix.ItemTypeEnum ItemType { get; set; }

        /// <summary>
        /// Empty body; nothing is fetched, so Data must already be populated.
        /// </summary>
        public void Load()
        {
        }

        public void Save()
        {
        }

        public bool IsPublic { get; set; }

        [JsonIgnore]
        public List<FenneNix.PropertyUnit> PropertyUnits { get; set; }
        [JsonIgnore]
        public List<FenneNix.CustomFieldDefinition> CustomFieldDefinitions { get; set; }
    }
}
