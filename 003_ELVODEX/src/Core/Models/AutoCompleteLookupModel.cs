/*
 * Carries settings for an autocomplete lookup: what to display, its unit, the record and parent
 * types, the session and paging. The constructor sets a default container CSS class and turns
 * paging off.
 */
using System.Web;
using FenneNix;

namespace ELVODEX
{
    public class AutoCompleteLookupModel
    {
        #region constructor

        public AutoCompleteLookupModel()
        {
            DivClass = "autoCompleteLookup-container horizontal";
            AllowPaging = false;
        }
        #endregion
        public DisplayProperty Display { get; set; }

        public PropertyUnit Unit { get; set; }

        /// <summary>
        /// Data is dynamic, so member access on it is bound at run time.
        /// </summary>
        public dynamic Data { get; set; }

        public SessionInfo AppSession { get; set; }

        public int ParentId { get; set; }
        public RecordTypeEnum ParentType { get; set; }

        public RecordTypeEnum RecordType { get; set; }

        public string DivClass { get; set; }

        public int PageNumber { get; set; }

        public bool AllowPaging { get; set; }
    }
}
