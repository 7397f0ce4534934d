/*
 * Small reference and sync-state types shared across records. EntityRef points at another record
 * by Id and Name, and ExternalRef and DocExternalRef carry an outside system's id and edit
 * sequence. FieldForDisplay describes one field for rendering.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class EntityRef
    {
        /// <summary>
        /// Only Name lacks NCExcludeFromLoad; Id, Description and ExternalId are all marked
        /// excluded from load.
        /// </summary>
        [NCExcludeFromLoad]
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When Description or ExternalId is null, Newtonsoft leaves it out of the JSON output.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [NCExcludeFromLoad]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [NCExcludeFromLoad]
        public string ExternalId { get; set; }
    }
    public class LineItemSaleTaxCodeRef : EntityRef
    {
        public bool IsTaxable { get; set; }
        /// <summary>
        /// The tax rates can be read anywhere but set only within this assembly.
        /// </summary>
        public decimal? FedTaxRate { get; internal set; }
        public decimal? StateTaxRate { get; internal set; }
    }
    public class ExternalRef
    {
        public ExternalRef()
        {
            // An ExternalRef counts as synced unless a caller clears the flag.
            IsSynced = true;
        }
        public string Id { get; set; }
        public string EditSequence { get; set; }
        public bool IsSynced { get; set; }
    }

    public class DocExternalRef
    {
        public string Id { get; set; }

        [NCExcludeFromLayout]
        public string RefNo { get; set; }

        [NCExcludeFromLayout]
        public bool IsSyncedOrInQueue { get { return !string.IsNullOrEmpty(Id); } }

        /// <summary>
        /// TEMP in any letter case counts as queued but not synced: an Id of "temp" gives
        /// IsSyncedOrInQueue true and IsSynced false. A null or empty Id makes both false.
        /// </summary>
        [NCExcludeFromLayout]
        public bool IsSynced { get { return !string.IsNullOrEmpty(Id) && Id.ToUpper() != "TEMP"; } }

        public DateTime? SyncDateTime { get; set; }
        public bool PreventSync { get; set; }

        [NCExcludeFromLayout]
        public string EditSequence { get; set; }

        [NCExcludeFromLayout]
        public string JEId { get; set; }
    }

    public class ExternalRefQry : ExternalRef
    {
        public string ListKey { get; set; }
        public string ListKeyField { get; set; }
    }

    public class MissingSessionInfoException : Exception {

    }

    public class FieldForDisplay
    {
        public string Name { get; set; }
        public string FieldLabel { get; set; }
        public byte FieldTypeId { get; set; }
        public int? FieldLength { get; set; }
        public bool IsRequired { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsHidden { get; set; }
        public short? DisplayOrder { get; set; }
        public int? MinNumber { get; set; }
    }
}
