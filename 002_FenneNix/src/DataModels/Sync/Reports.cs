/*
 * Lists the rows of refReports as Reports objects, which are marked obsolete, and gives the base
 * service the ReportText column as the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
   [Obsolete]
    public class ReportsService : DataServiceNonFields<Reports>
    {
        public ReportsService(SessionInfo session) : base(session,"refReports","ReportText",false)
        {
        }

        /// <summary>
        /// Calls the base List with no filters and copies the result into a new list.
        /// </summary>
        public List<Reports> getReportsForCustomMessage()
        {
            return List().ToList();
        }
    }
    [Obsolete]
    public class Reports
    {
       
        public string ReportText { get; set; }
       
        public int ReportActive { get; set; }
        
        public int ReportIsDefault { get; set; }
     
        public string ReportSource { get; set; }
       
        public int ReportDisplayOrder { get; set; }
       
        public string ReportGroupName { get; set; }
        
        public string ReportOriginal { get; set; }
        
        public string ReportType { get; set; }
      
        public string ReportAuthor { get; set; }
        
        public string ReportDescription { get; set; }
        
        public string NCNoteAbbrevRef { get; set; }
    }

}
