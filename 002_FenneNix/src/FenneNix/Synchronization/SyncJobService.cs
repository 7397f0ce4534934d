using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix.Synchronization
{
    public class SyncJobService : DataServiceAttributes<SyncJob>
    {
        public SyncJobService(SessionInfo session)
                                            :base(session, "SyncJob", "Id", RecordTypeEnum.SyncJob, true)
        {
        }

        public override SyncJob Load(int id)
        {
            var job = base.Load(id);

            SyncJobDetailService _service = new SyncJobDetailService(AppSession);
            List<FilterField> filtersForSync = new List<FilterField>();
            filtersForSync.Add(new FilterField { IsHidden=true, FieldName="SyncJobId", FilterValueArray = id.ToString() });
            job.Details = _service.List(filtersForSync);

            return job;
        }

        public SyncJob CreateAndStart()
        {           
            SyncJob job = Create();

            if (job != null)
            {                
                if (Start(job.Id)) return job;
            }

            return null;
        }

        public SyncJob Create()
        {
            if (HasUnifinishedJob) throw new UIException(Resources.ValidationErrors.SyncJobNotFinished);
            if (AppSession.IsRecording) throw new UIException(Resources.ValidationErrors.IsReRecording);

            DB = AppSession.GetDBContext();

            bool isInitial = IsInitial();

            SyncJob job = new SyncJob();
            job.Date = DateTime.UtcNow;
            job.IsInitialSync = isInitial;

            try
            {
                DB.OpenConnection();
                this.DB.StartTransaction();
                job.CreateRequestsStartDateTime = new DateTime?(DateTime.UtcNow);
                job = this.Save(job);
                
                //QBXML Stuff
                string insertJobText = " INSERT INTO [SyncJobDetail] ([SyncJobId] ,[CreatedDate], [SyncQueueId]) " +
                                         string.Format(" select {0} , getutcdate(), SyncQID FROM SyncQ INNER JOIN  refTranType ON SyncQ.TxnTypeID = refTranType.TxnTypeID where SyncQJobId is null ORDER BY refTranType.SyncQOrder ", job.Id);

                DB.ExecNonQuery(insertJobText);

                insertJobText = " INSERT INTO [SyncJobDetail] ([SyncJobId] ,[CreatedDate], [EntityRunOrder]) " +
                                        string.Format(" select {0} , getutcdate(), RunOrder from QBXMLInfo where Active<> 0 OR RunOrder = {1} OR RunOrder = {2} ", job.Id, 10, 20);


                if (!isInitial)
                    insertJobText += string.Format(" OR RunOrder = {0} ", 5000);

                DB.ExecNonQuery(insertJobText);

                insertJobText = " UPDATE SyncQ SET  SyncQJobId = SyncJobDetail.SyncJobId " +
                " FROM SyncQ INNER JOIN SyncJobDetail ON SyncQ.SyncQID = SyncJobDetail.SyncQueueId " +
                " where SyncJobDetail.SyncJobId = " + job.Id;
                
                DB.ExecNonQuery(insertJobText);

                if (DB.HasTransaction) DB.CommitTransaction();

            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return job;
        }

        public bool Start(int id)
        {

            Loggers.ApplicationLogger.Debug("Starting Job - Beginning");
            var job = Load(id);
            if (job == null) return false;

            OrderSourceService orderSourceService = new OrderSourceService(AppSession);

            List<FilterField> fs = new List<FilterField>();
            fs.Add(new FilterField() { IsHidden = true, PropertyName = "AppType", FilterValueArray = ((int)EnumAppTypes.QBShipping).ToString() });
            fs.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });

            var orderSource = orderSourceService.List(fs).FirstOrDefault();

            if (orderSource != null)
            {
                Loggers.ApplicationLogger.Debug("Starting Job - Order Source Found");
                FenneNix.Master.JobScheduleService jobScheduleService = new Master.JobScheduleService();

                FenneNix.Master.JobSchedule newJob = new Master.JobSchedule()
                {
                    JobId = id,
                    DateCreated = System.DateTime.UtcNow,
                    TennantAppId = orderSource.AppTenantId.Value
                };

                jobScheduleService.Save(newJob);

                try
                {                    
                    MSMQ.IMessageHandler messageHandler = MSMQ.MessageHandlerFactory.GetMessageHandler(SystemVariables.IsAWSHosted);
                    
                    if (!messageHandler.SendMessage("jobqueue", newJob))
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
                        Loggers.ApplicationLogger.Debug("Job: " + newJob.Id);
                    } 

                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error("Error: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Loggers.ApplicationLogger.Error("Inner Error: " + ex.InnerException.Message);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;


        }

        public bool HasUnifinishedJob
        {
            get
            {
                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField { IsHidden=true, FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsFinished", FilterValueArray = "0" });

                return List(filters).Count != 0;
            }
        }

        public bool IsInitial()
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();

            }

            using (DB.Connection)
            {
                return Convert.ToInt32(DB.ExecScalar("select count(*) from " + TableName)) == 0;
            }


        }


    }






}
