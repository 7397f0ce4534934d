/*
 * Looks at maintenance windows with no completion time to find one already underway or one due to
 * start soon. Both methods ask List for rows whose DateTimeCompleted is null and prefer the
 * earliest window that has a DateTimeStarted. Only GetMaintenanceStartingWithinWindow falls back
 * to the window with the earliest expected start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix.Master
{
    [Serializable()]
    public class MaintenanceWindow
    {
        public int Id { get; set; }
        public DateTime? ExpectedStartDate { get; set; }
        public int ExpectedDuration { get; set; }
        public DateTime? DateTimeStarted { get; set; }
        public DateTime? DateTimeCompleted { get; set; }
        public string Comment { get; set; }
        public string Version { get; set; }
        public int CurrentState { get; set; }
    }

    public class MaintenanceWindowService : DataServiceNonFields<MaintenanceWindow>
    {
        public MaintenanceWindowService() : base(null, "MaintenanceWindow", "Id", true)
        {

        }
        public MaintenanceWindow GetRunningMaintenanceWindow()
        {
            List<FilterField> ff = new List<FilterField>();
            ff.Add(new FilterField { IsHidden = true, FieldType = DataTypeEnum.ncDatetime, FieldName = "DateTimeCompleted", Operator = FilterOpEnum.ncIsNull });
            // Windows with no DateTimeStarted are dropped, so null comes back when nothing has
            // started yet.
            MaintenanceWindow m = List(ff).OrderBy(x => x.DateTimeStarted).Where(x => x.DateTimeStarted != null).FirstOrDefault();
            if (m != null)
            {
                return m;
            }

            return null;
        }

        public MaintenanceWindow GetMaintenanceStartingWithinWindow(int minutes)
        {
            List<FilterField> ff = new List<FilterField>();
            ff.Add(new FilterField { IsHidden = true, FieldType = DataTypeEnum.ncDatetime, FieldName = "DateTimeCompleted", Operator = FilterOpEnum.ncIsNull });
            List<MaintenanceWindow> mws = List(ff);
            MaintenanceWindow m = mws.OrderBy(x => x.DateTimeStarted).Where(x => x.DateTimeStarted != null).FirstOrDefault();

            if (m != null)
            {
                return m;
            }

            // No window has started, so the earliest ExpectedStartDate wins; OrderBy puts null
            // dates first, so a window with no expected start can be chosen here.
            MaintenanceWindow i = mws.OrderBy(x => x.ExpectedStartDate).FirstOrDefault();

            DateTime d = DateTime.UtcNow.AddMinutes(minutes);
            // With minutes = 30 at 10:00 UTC, a window expected at 10:20, or one already overdue,
            // is returned; one at 10:45 is not. A null ExpectedStartDate makes the comparison
            // false, giving null.
            if (i != null && d >= i.ExpectedStartDate)
            {
                return i;
            }
            return null;

        }

    }
}
