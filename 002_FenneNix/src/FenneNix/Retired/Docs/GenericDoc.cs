/*
 * Holds a document whose reference, number, date, type and memo can be set. Its state members
 * return fixed values and drop any assignment: it is never loaded or new, it is always read-only,
 * it has no custom fields or status reference, it uses the default status type, and its revision
 * is 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class GenericDoc: IDoc, ISyncedDoc
    {
        public DocExternalRef IntegrationRef { get; set; }
        public RecordInfoDetail RecordInfo { get; set; }
        public int DocNo { get; set; }
        public DateTime Date { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public string Memo { get; set; }
        public bool IsLoaded { get { return false; } }
        /// <summary>
        /// Empty setters throw away the assigned value, so reads keep returning the constant.
        /// </summary>
        public bool IsNew { get { return false; } set { } }
        public bool IsReadOnly { get { return true; } set { } }
        public List<CustomFieldData> CustomFields { get { return null; } set { } }
        public EntityRef StatusRef { get { return null; } set { } }
        public StatusTypeEnum StatusType { get { return StatusTypeEnum.Default; } set { } }
        public Int16 Revision { get { return 1; } set { } }
    }
}
