using System;
using System.Linq;
using System.Text.RegularExpressions;
using FenneNix.Master;
using MSMQ;
using Newtonsoft.Json.Linq;
using Tests.Services;
using Xunit;

namespace Tests.Web
{
    /// <summary>The sync job list's new-job link (syncjob/createJob): the job is scheduled in the master database for the
    /// company's QuickBooks order source and its schedule goes to the job queue (MSMQ on RabbitMQ).</summary>
    [Collection("site")]
    public class SyncJobPagesTests : IClassFixture<RabbitMqFixture>
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SyncJobPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        [Fact]
        public void NewSyncJob_IsScheduledAndQueued()
        {
            string config = System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Web.config"));
            using (var db = new FenneNix.DBConn(Regex.Match(config, "name=\"DatabaseConnection\" connectionString=\"([^\"]*)\"").Groups[1].Value))
                db.ExecNonQuery("UPDATE SyncJob SET IsFinished = 1");   // a job of another test would refuse a new one
            IMessageHandler queue = MessageHandlerFactory.GetMessageHandler(false);
            while (queue.ReceiveMessage("jobqueue", TimeSpan.FromMilliseconds(300)) != null) { }

            Assert.Equal("/lists/fl/SyncJob", site.Get("/syncjob/createJob", "", cookies).Location);

            MessageDto sent = queue.ReceiveMessage("jobqueue", TimeSpan.FromSeconds(10));
            Assert.NotNull(sent);
            int jobId = (int)((JObject)sent.Body)["JobId"];
            FenneNix.Properties.Settings.Default["MasterContr"] = Regex.Match(config, "name=\"MasterContr\"[^<]*<value>([^<]*)<").Groups[1].Value;
            JobSchedule schedule = new JobScheduleService().List(" JobId = " + jobId).Single();
            Assert.Equal(1, schedule.TennantAppId);
            Assert.Equal(DateTime.MinValue, schedule.StartedDateTime);
        }
    }
}
