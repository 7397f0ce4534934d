/*
 * Data service for ReportSourceGrouping rows in refReportSourceGrouping, keyed by Id and built on
 * the non-fields base.
 */
namespace FenneNix
{
    public class ReportSourceGroupingService : DataServiceNonFields<ReportSourceGrouping>
    {
        public ReportSourceGroupingService(SessionInfo session) : base(session, "refReportSourceGrouping", "Id", false)
        {
        }
    }
}
