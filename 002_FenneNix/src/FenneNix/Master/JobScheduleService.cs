/*
 * Maps the JobSchedule table and tells whether any tenant of an app still has an unfinished job.
 */
using System;

namespace FenneNix.Master
{
    [Serializable()]
    public class JobSchedule
    {
        public int Id { get; set; }
        public DateTime DateCreated { get; set; }
        public int TennantAppId { get; set; }
        public DateTime StartedDateTime { get; set; }
        public DateTime FinishedDateTime { get; set; }
        public int JobId { get; set; }
        public string AdditionalInfo { get; set; }
    }
    public class JobScheduleService : DataServiceNonFields<JobSchedule>
    {

        public JobScheduleService() : base(null, "JobSchedule", "Id", true)
        {

        }
        public bool DoesAppHaveActiveJob(int appId)
        {
            // Joins each schedule to TenantApp through TennantAppId and counts rows for the app
            // whose FinishedDateTime is NULL; a count above zero means an active job.
            string sql = string.Format("Select Count(1) From JobSchedule j Left Join TenantApp t on j.TennantAppId = t.Id Where t.AppId = {0} And FinishedDateTime is NULL", appId);
            DBConn con = GetDBConn();
            // The using disposes the connection once the scalar is read, even though the method
            // returns inside it.
            using (con.Connection)
            {
                return (int)con.ExecScalar(sql) > 0;
            }

        }

    }


}
