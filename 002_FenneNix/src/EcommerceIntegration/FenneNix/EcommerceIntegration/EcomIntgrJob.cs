/*
 * Defines an integration job record and the data service that starts one. CreateJob refuses to
 * start while an unfinished job exists for the same order source. Otherwise it saves a job whose
 * window starts seven days before the latest ToDate of any earlier job and ends now. It then
 * records a JobSchedule row for the source's tenant app and posts that row to the "jobqueue"
 * queue. A job counts as finished once FinishedDateTime is set: IsFinished is computed in SQL from
 * that column and is never saved.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix.EcommerceIntegration
{
    /// <summary>
    /// Persisted job record; EcomIntgrJobService maps it to table EcomIntgJob, so the column names
    /// in the attributes below refer to that table.
    /// </summary>
    public class EcomIntgrJob : IAORecord
    {
        /// <summary>
        /// Creates both reference objects up front, so the join mapping and the audit-column
        /// mapping always have an object to fill on load.
        /// </summary>
        public EcomIntgrJob()
        {
            this.OrderSourceRef = new EntityRef();
            this.RecordInfo = new RecordInfoDetail();
        }

        public int Id { get; set; }

        /// <summary>
        /// Filled through a left join from OrderSourceId to OrderSource.Id, with Name as the
        /// display value; CreateJob sets only Id.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(
            TableName = "OrderSource",
            ForeignKey = "OrderSourceId",
            PrimaryKey = "Id", 
            PrimaryName = "Name",
            Type = JoinTypeEnum.Left,
            RecordType = RecordTypeEnum.OrderSource)]
        public virtual EntityRef OrderSourceRef { get; set; }

        /// <summary>
        /// Stored in column JobDate; CreateJob sets it to server time at creation.
        /// </summary>
        [NCColumn("JobDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime Date { get; set; }

        /// <summary>
        /// Maps to the four audit columns named in the attribute rather than to a single column.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime",
                            ModifiedDate = "ModifiedDateTime",
                            CreatedBy = "UserCreated",
                            ModifiedBy = "UserLastModified")]
        public RecordInfoDetail RecordInfo { get; set; }

        [UIHint("Date")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime FromDate { get; set; }

        [UIHint("Date")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime ToDate { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime? StartDateTime { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime? FinishedDateTime { get; set; }

        [NCExcludeFromLayout]
        public string ErrorsJson { get; set; }

        /// <summary>
        /// Read-only flag: the SQL yields 1 once FinishedDateTime is non-null and 0 otherwise, and
        /// it is skipped on save; CreateJob filters on the value 0.
        /// </summary>
        [NCExcludeFromSave]
        [NCCalculatedField("CASE WHEN EcomIntgJob.FinishedDateTime IS NULL THEN 0 ELSE 1 END ")]
        public bool IsFinished { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public int ErrorCount { get; set; }

        /// <summary>
        /// CreateJob starts it at 0.
        /// </summary>
        public int CompletionPercent{ get; set; }
    }

    /// <summary>
    /// Binds EcomIntgrJob to table EcomIntgJob, with key column Id and record type EcomIntgrJob.
    /// </summary>
    public class EcomIntgrJobService : DataServiceAttributes<EcomIntgrJob>
    {
        public EcomIntgrJobService(SessionInfo session) : base(session, "EcomIntgJob", "Id", RecordTypeEnum.EcomIntgrJob, true) { }

        /// <summary>
        /// Return the max ending date from previously ran jobs or one day ago if not found
        /// </summary>
        /// <returns></returns>
        private DateTime GetLastToDate()
        {
            // Default used when no job row exists: server time minus one day. CreateJob then moves
            // it back seven more days, which gives an eight-day first window.
            var res = AppSession.GetServerDateTime().AddDays(-1);

            DB = AppSession.GetDBContext();

            using (DB.Connection)
            {
                // Takes the newest ToDate over every job of every order source, not only the
                // source being created.
                var obj = DB.ExecScalar("SELECT TOP (1) ToDate FROM EcomIntgJob ORDER BY ToDate DESC");
                // A null result, meaning no rows, leaves the default in place.
                if (obj != null)
                {
                    res = Convert.ToDateTime(obj);
                }
            }
            return res;
        }

        /// <summary>
        /// Starts a job for one order source and returns it saved with its Id set. It throws
        /// UIException instead when that source still has an unfinished job.
        /// </summary>
        public EcomIntgrJob CreateJob(int orderSourceId)
        {
            // Counts jobs that are both unfinished (IsFinished = 0) and for this order source, so
            // jobs of other sources do not block this one.
            var filters = new List<FilterField>();
            filters.Add(new FilterField { PropertyName = "IsFinished", FilterValueArray = "0", FieldType = DataTypeEnum.ncYesNo });
            filters.Add(new FilterField { PropertyName = "OrderSourceRef.Id", FilterValueArray = orderSourceId.ToString(), FieldType = DataTypeEnum.ncInt });
            var running = List(filters).Count;

            if (running > 0)
            {
                //There is a job in progress, skip creation
                throw new UIException(ValidationErrors.SyncJobNotFinished);
            }
            else
            {
                // FromDate is the latest ToDate minus 7 days, so when that ToDate is day D the new
                // job covers D-7 up to now. Date and ToDate each read the server clock separately.
                var res = new EcomIntgrJob { Date = AppSession.GetServerDateTime(), OrderSourceRef = new EntityRef { Id = orderSourceId }, FromDate = GetLastToDate().AddDays(-7), ToDate = AppSession.GetServerDateTime(), CompletionPercent = 0 };

                DB = AppSession.GetDBContext();
                try
                {
                    // Save returns the stored record; its Id is needed below as JobId.
                    res = Save(res);

                    //Add the job to the queue
                    var orderSource = new OrderSourceService(AppSession).Load(orderSourceId);
                    // .Value needs the order source to have an AppTenantId; a null one throws
                    // InvalidOperationException here.
                    var jobScheduleRecord = new FenneNix.Master.JobSchedule
                    {
                        JobId = res.Id,
                        DateCreated = AppSession.GetServerDateTime(),
                        TennantAppId = orderSource.AppTenantId.Value
                    };

                    var JobScheduleService = new FenneNix.Master.JobScheduleService();
                    JobScheduleService.Save(jobScheduleRecord);

                    // The handler type depends on SystemVariables.IsAWSHosted; either kind sends
                    // to the same "jobqueue" name.
                    var messageHandler = MSMQ.MessageHandlerFactory.GetMessageHandler(SystemVariables.IsAWSHosted);
                    // A failed send is only logged. Nothing is thrown, so the job and schedule
                    // rows stay saved and the job is still returned.
                    if (!messageHandler.SendMessage("jobqueue", jobScheduleRecord))
                    {
                        Loggers.ApplicationLogger.Error("Failed to send SQS");
                        Loggers.ApplicationLogger.Error("Error: " + messageHandler.ClientException.Message);
                        if (messageHandler.ClientException.InnerException != null)
                        {
                            Loggers.ApplicationLogger.Error("Inner Error: " + messageHandler.ClientException.InnerException.Message);
                        }
                    }
                    else
                    {
                        Loggers.ApplicationLogger.Debug("Starting Job - SQS Sent");
                        Loggers.ApplicationLogger.Debug(messageHandler is MSMQ.SqSHandler ? "SQS" : "NOT SQS");
                        Loggers.ApplicationLogger.Debug("Job: " + jobScheduleRecord.Id.ToString());
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the context opened for this call is
                    // released either way.
                    DBFunc.HandleCloseConnection(DB);
                }
                return res;
            }
          
        }

        /// <summary>
        /// Loads every job and counts the unfinished ones in memory, across all order sources,
        /// unlike the per-source check in CreateJob.
        /// </summary>
        public bool IsAnyJobInProgress()
        {
            var jobs = List();
            var count = jobs.Where(x => !x.FinishedDateTime.HasValue).Count();
            if (count > 0) {
                return true;
            }
            return false;           
        }
    }
}
