using System;
using System.IO;
using System.Linq;
using System.Xml;
using QBXMLRP2Lib;
using Xunit;
using ZALVARIA;

namespace Tests.Small
{
    // The tray connector's sync side: QBDWrapper against the QuickBooks stand-in, and its Config.xml.
    public class ZalvariaTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zalvaria-" + Guid.NewGuid().ToString("N")) + "/";

        public ZalvariaTests()
        {
            Common.ConfigPath = _dir;
            Common.QBConfig = new Config();
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        private static XmlNode Query(string rq)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<QBXML><QBXMLMsgsRq onError=\"stopOnError\">" + rq + "</QBXMLMsgsRq></QBXML>");
            return doc.DocumentElement;
        }

        [Fact]
        public void ProcessQueryRq_FollowsTheIteratorOverTwoPages()
        {
            var qb = new QBDWrapper(RequestProcessor2.OpenCompanyFile);
            qb.OpenCompany();
            try
            {
                Assert.Equal("13.0", qb.SDKVersion);
                var pages = qb.ProcessQueryRq(Query("<CustomerQueryRq iterator=\"Start\"><MaxReturned>3</MaxReturned></CustomerQueryRq>"));

                Assert.Equal(2, pages.Count);
                Assert.Equal(new[] { 3, 1 }, pages.Select(p => p.SelectNodes("//CustomerRet").Count).ToArray());
                Assert.Equal("0", pages[1].SelectSingleNode("//CustomerQueryRs/@iteratorRemainingCount").Value);
                var ids = pages.SelectMany(p => p.SelectNodes("//CustomerRet/ListID").Cast<XmlNode>()).Select(n => n.InnerText).ToList();
                Assert.Equal(4, ids.Distinct().Count());
            }
            finally { qb.CloseCompany(); }
        }

        [Fact]
        public void ProcessQueryRq_ThrowsOnAnErrorStatus_AndStopsOnNoMatch()
        {
            var qb = new QBDWrapper(RequestProcessor2.OpenCompanyFile);
            qb.OpenCompany();
            try
            {
                var none = qb.ProcessQueryRq(Query("<InvoiceQueryRq iterator=\"Start\"><MaxReturned>5</MaxReturned><RefNumber>9999</RefNumber></InvoiceQueryRq>"));
                Assert.Single(none);
                Assert.Equal("1", none[0].SelectSingleNode("//InvoiceQueryRs/@statusCode").Value);

                var ex = Assert.Throws<Exception>(() => qb.ProcessQueryRq(Query("<ItemQueryRq iterator=\"Continue\" iteratorID=\"{gone}\"><MaxReturned>2</MaxReturned></ItemQueryRq>")));
                Assert.StartsWith("An error occurred while trying to export Item Error message: ", ex.Message);
            }
            finally { qb.CloseCompany(); }
        }

        [Fact]
        public void OpenCompany_RefusesAnotherOpenCompanyFile()
        {
            var qb = new QBDWrapper("/elsewhere/Other.qbw");
            var ex = Assert.Throws<Exception>(() => qb.OpenCompany());
            Assert.Contains("the file expected is /elsewhere/Other.qbw", ex.Message);
        }

        [Fact]
        public void Config_SavesAndReloads_AndFillsMissingSettings()
        {
            Config cfg = Common.QBConfig;
            Assert.Equal(SyncStatus.None, cfg.LastSyncStatus);
            Assert.True(cfg.IsTimeToCheckForJob);
            cfg.ApiKey = "1b2c3d4e-0000-4000-8000-123456789abc";
            cfg.QBFile = @"C:\QB\Rock & Castle.qbw";
            cfg.UseOpenQuickBooksFile = false;
            cfg.LastJobCheck = DateTime.Now;
            cfg.LastSyncStatus = SyncStatus.Success;
            cfg.Save();

            var back = new Config();
            Assert.Equal(cfg.ApiKey, back.ApiKey);
            Assert.Equal(@"C:\QB\Rock & Castle.qbw", back.QBFile);
            Assert.False(back.UseOpenQuickBooksFile);
            Assert.Equal(SyncStatus.Success, back.LastSyncStatus);
            Assert.False(back.IsTimeToCheckForJob);
            Assert.InRange(back.RemainingCheckTime, 9, 10);

            // a Config.xml of an older connector gets the settings it lacks, with their defaults
            File.WriteAllText(_dir + "Config.xml", "<Config><ApiKey>k</ApiKey></Config>");
            var old = new Config();
            Assert.Equal("k", old.ApiKey);
            Assert.Equal(10, old.RunFrequencyMinutes);
            Assert.True(old.UseOpenQuickBooksFile);
            Assert.Equal("1.1", old.ConfigVersion);
        }

        [Fact]
        public void Config_KeepsSyncPathsWithAnAmpersand()
        {
            Common.QBConfig.LocalSyncRequestPath = @"C:\Sync\R&D\request.xml";
            Common.QBConfig.LocalSyncResponsePath = @"C:\Sync\R&D\SyncResponse.zip";
            Common.QBConfig.Save();
            var back = new Config();
            Assert.Equal(@"C:\Sync\R&D\request.xml", back.LocalSyncRequestPath);
            Assert.Equal(@"C:\Sync\R&D\SyncResponse.zip", back.LocalSyncResponsePath);
        }
    }
}
