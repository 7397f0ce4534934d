/*
 * Links one report source to another within a report grouping, with a join type, an optional
 * custom join and a run order.
 */
namespace FenneNix
{
    public class ReportSourceGrouping : IAORecord
    {
        public int Id { get; set; }
        public short ReportGroupingId { get; set; }
        public short ReportSourceId { get; set; }
        public short JoinToSourceId { get; set; }
        public string CustomJoin { get; set; }
        public short RunOrder { get; set; }
        public JoinTypeEnum JoinType { get; set; }
    }
}
