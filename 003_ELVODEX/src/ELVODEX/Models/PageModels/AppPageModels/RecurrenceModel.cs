/*
 * Page model whose only own data is a schedule recurrence setting.
 */
namespace ELVODEX
{
    public class RecurrenceModel : AppPageModel
    {
        public FenneNix.ScheduleRecurrence RecurrenceSettings { get; set; }
    }
}
