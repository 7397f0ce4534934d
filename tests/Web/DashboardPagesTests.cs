using System;
using System.Linq;
using System.Text.RegularExpressions;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.Web
{
    /// <summary>The dashboards (sales, purchasing, production and the production center) as the signed-in admin opens them
    /// from the menu: each loads the charts linked to its menu entry (refChartAppMenu) with their data, without an error
    /// notice or a server error.</summary>
    [Collection("site")]
    public class DashboardPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DashboardPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        [Fact]
        public void EachDashboardOpensWithItsCharts()
        {
            string problems = "";
            var charts = new[] { "/sales", "Sales Orders by Month", "/purchasing", "Purchase Orders by Month",
                "/production", "Work Orders by Month", "/production/IndexC", "Work Orders by Month" };
            for (int i = 0; i < charts.Length; i += 2)
            {
                string path = charts[i];
                SiteResponse page = site.Get(path, "", cookies);
                // a dashboard hands on to its IndexC with a key
                if (page.Status == 302 && page.Location != null && page.Location.IndexOf("/IndexC", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    string[] to = page.Location.Split('?');
                    page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                }
                string body = page.Body ?? "";
                if (page.Status == 302 && page.Location != null && page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase))
                {
                    string[] to = page.Location.Split('?');
                    body = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies).Body ?? "";
                    problems += path + ": notice " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim() + "\n";
                }
                else if (page.Status != 200 || body.Contains("<h1>Error</h1>"))
                    problems += path + ": " + page.Status + " " + body.Substring(0, Math.Min(300, body.Length)) + "\n";
                else if (!body.Contains("<h3>" + charts[i + 1] + "</h3>") || !body.Contains("<div class=\"chart\""))
                    problems += path + ": no chart " + charts[i + 1] + "\n";
            }
            Assert.True(problems == "", problems);
        }
    }

    /// <summary>A dashboard chart as DashBoardModel.Load gets it: the charts of the menu entry, each filled from its saved
    /// report by month over the chart's period; an order of this month is that month's bar.</summary>
    public class DashboardChartTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture fx;
        public DashboardChartTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void SalesChart_ThisMonthsOrder_IsThisMonthsBar()
        {
            using (var db = fx.Connect())
                db.ExecNonQuery("INSERT INTO tblSalesOrder (SOTranTypeID, SOOrderDate, SOAmount) VALUES (7, GETDATE(), 1234), (6, GETDATE(), 99)");
            // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("QtyDecimal", typeof(int), 2); } catch (NullReferenceException) { }
            var service = new ChartService(fx.Session());
            var chart = service.GetChartsForPage(3).Single();
            service.GetData(chart);

            Assert.Equal("Sales Orders by Month", chart.Title);
            Assert.Equal(12, chart.Data.Count);
            Assert.Equal(1234m, chart.Data.Single(d => d.Date.Year == DateTime.Now.Year && d.Date.Month == DateTime.Now.Month).Value);
            Assert.Equal(1234m, chart.Data.Sum(d => d.Value));
        }
    }
}
