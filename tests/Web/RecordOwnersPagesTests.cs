using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FenneNix.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The record a contact or a lot belongs to is picked by name (_RefPicker), as their editors post it:
    /// a contact from Sales > Contact > New gets its customer (required, the join it is listed by) and is on the Contact list and
    /// its customer's page, one from the customer's page comes with it; a lot's item is picked by name and reopened with it.</summary>
    [Collection("site")]
    public class RecordOwnersPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public RecordOwnersPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form as a browser sends it (text and hidden fields, checked boxes, chosen options, else a
        /// list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[\\s\\S]*?</form>").Value;
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"").Groups[1].Value));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The number in the page's first address starting so (a link, a saved record's page).</summary>
        private static int IdIn(string body, string start)
        {
            Match id = Regex.Match(body ?? "", Regex.Escape(start) + "(\\d+)");
            Assert.True(id.Success, start + " not in " + body);
            return int.Parse(id.Groups[1].Value);
        }

        private static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</a>");
            Assert.True(link.Success, "no link " + text);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The id of the record the editor's picker of the field offers under that name, as its lookup answers what is
        /// typed.</summary>
        private string Picked(string editor, string field, string name)
        {
            Match picker = Regex.Match(editor, "<input type=\"text\" id=\"" + field + "\" class=\"ref-picker\" data-for=\"" + field + "\" data-record-type=\"(\\d+)\"");
            Assert.True(picker.Success, field + " is no picker");
            var offered = JArray.Parse(Open("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + picker.Groups[1].Value + "&searchTerm=" + Uri.EscapeDataString(name)));
            return (string)offered.Single(o => (string)o["label"] == name)["value"];
        }

        [Fact]
        public void ContactFromSalesContactNewGetsItsCustomerPickedByName()
        {
            Assert.Contains("[data-val-required]", File.ReadAllText(Path.Combine(site.Root, "Scripts", "pageAnswers.js")));   // the page refuses it empty
            string customer = "HE Cust " + tag, contact = "HE Contact " + tag;
            int id = IdIn(Submit(Open("/customer/Edit/0"), "Name", customer, "FullName", customer, "CompanyName", customer).Body, "/customer/Details/");

            string editor = Open(Link(Open("/contact"), "New"));   // the id its picker posts carries the program's required mark
            Assert.Contains("<input type=\"hidden\" name=\"CustomerRef\" value=\"\" data-val-required=\"" + string.Format(ValidationErrors.Required, "Customer ref") + "\" />", editor);
            int saved = IdIn(Submit(editor, "Name", contact, "CustomerRef", Picked(editor, "CustomerRef", customer)).Location, "/contact/Details/");
            Assert.Matches("id=\"CustomerRef\" class=\"ref-picker\"[^>]* value=\"" + customer + "\"", Open("/contact/Edit/" + saved));
            Assert.Contains(contact, site.Post("/lists/getData", "Type=Contact&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Name"
                + "&Sorts.Fields[0].PropertyName=Name&Pagings.PageNumber=1&Pagings.RecordsPerPage=1000", cookies).Body);
            string contacts = Open("/contact/ChildList?nameId=" + id);
            Assert.Contains(contact, contacts);

            // one started from the customer's page comes with its customer
            Assert.Contains("<input type=\"hidden\" name=\"CustomerRef.Id\" value=\"" + id + "\" />", Open(Link(contacts, "New")));
        }

        [Fact]
        public void LotSavedWithItsItemPickedByNameReopensWithIt()
        {
            string add = Open("/item/Add"), item = "HE Nut " + tag;
            IdIn(Submit(Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value)), "Name", item).Body, "/item/Details/");

            string editor = Open("/lotorserial/edit");
            int lot = IdIn(Submit(editor, "LotOrSerialNo", "HE LOT " + tag, "ItemRef", Picked(editor, "ItemRef", item)).Location, "/lotorserial/Details/");
            Assert.Matches("id=\"ItemRef\" class=\"ref-picker\"[^>]* value=\"" + item + "\"", Open("/lotorserial/Edit/" + lot));
        }
    }
}
