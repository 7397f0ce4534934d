using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>The line-item lists (purchase order, ship doc, receiver, adjustment, value adjustment, transfer lines, work order
    /// and repair order components) and the menu's other lists, as a signed-in user opens them: the full list (lists/fl) and
    /// its rows as the list page asks lists/getData for them, without an error notice or a server error.</summary>
    [Collection("site")]
    public class LineItemListPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public LineItemListPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>What is wrong with a page ("" when it opened): a redirect to a notice, another status, the error page or an
        /// error in the JSON.</summary>
        private string Check(string what, SiteResponse page)
        {
            string body = page.Body ?? "";
            if (page.Status == 302 && page.Location != null && page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase))
            {
                string[] to = page.Location.Split('?');
                body = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies).Body ?? "";
                return what + ": notice " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim() + "\n";
            }
            if (page.Status != 200 || body.Contains("<h1>Error</h1>") || body.Contains("\"Title\":\"Error\""))
                return what + ": " + page.Status + " " + body.Substring(0, Math.Min(300, body.Length)) + "\n";
            return "";
        }

        [Fact]
        public void EachLineItemListAndItsDataOpen()
        {
            string problems = "";
            // the line-item lists, the document statuses, the sync jobs and the sales order lines of the menu
            foreach (string type in new[] { "PurchaseOrderLineItem", "ShipDocLineItem", "ReceiverLineItem", "AdjustmentLineItem",
                "ValueAdjustmentLineItem", "WorkOrderComponent", "TransferLineItem", "RepairOrderItemComponent", "DocStatus", "SyncJob", "SalesOrderLineItem" })
            {
                SiteResponse list = site.Get("/lists/fl/" + type, "", cookies);
                problems += Check("lists/fl/" + type, list);
                string column = Regex.Match(list.Body ?? "", "<table class=\"list-table\">[\\s\\S]*?<th data-property=\"([^\"]+)\"").Groups[1].Value;
                if (column == "")
                {
                    problems += "lists/fl/" + type + ": no list columns\n";
                    continue;
                }
                if (type == "DocStatus" && !list.Body.Contains("<tr class=\"list-row\" data-id=\""))
                    problems += "lists/fl/DocStatus: no row of the seeded statuses\n";
                // the rows as the list page asks for them, sorted by its first column
                problems += Check("lists/getData " + type, site.Post("/lists/getData", "Type=" + type + "&LayoutType=Default&Filters.FilterLogic="
                    + "&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + column + "&Sorts.Fields[0].PropertyName=" + column
                    + "&Pagings.PageNumber=1&Pagings.RecordsPerPage=10", cookies));
            }
            // a fulfilment batch's page lists its sales orders (FulfillmentSalesOrder, FulFillmentSOListSummary) in their own
            // layout: without a batch it shows the program's notice, never a database error
            string batch = Check("fulfillmentbatch/Details/1", site.Get("/fulfillmentbatch/Details/1", "", cookies));
            if (!batch.Contains(": notice ") || batch.Contains("Critical error")) problems += batch;
            Assert.True(problems == "", problems);
        }
    }
}
