/*
 * One company preference row holding a name and a string value. Most columns carry ScriptIgnore,
 * so JavaScriptSerializer output holds only PreferenceName and PreferenceValue.
 */
using System;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace FenneNix
{
    public class CompanyPref
    {
        public CompanyPref()
        {
            // New instances are stamped with the current UTC time.
            DateTimeModified = DateTime.UtcNow;
        }
        [ScriptIgnore]
        public int NCPreferenceID { get; set; }
        public string PreferenceName { get; set; }
        public string PreferenceValue { get; set; }
        [ScriptIgnore]
        public bool ShowDialog { get; set; }
        [ScriptIgnore]
        public DateTime DateTimeModified { get; set; }
        /// <summary>
        /// Marked so it is not written when the row is saved.
        /// </summary>
        [NCExcludeFromSave]
        [ScriptIgnore]
        public string PreferenceTextValue { get; set; }
       
    }
}
