using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>References an editor shows and saves back: one its layout gives no lookup type is picked by name
    /// from the record type its NCJoinField names (_RefPicker), and a read-only one (an item's preferred vendor) is kept.</summary>
    [Collection("site")]
    public class EditorReferencesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public EditorReferencesPagesTests(SiteFixture site)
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

        /// <summary>The id of the record the editor's picker of the field offers under that name, as its lookup answers what is typed.</summary>
        private string Picked(string editor, string field, string name)
        {
            Match picker = Regex.Match(editor, "<input type=\"text\" id=\"" + field + "\" class=\"ref-picker\" data-for=\"" + field + "\" data-record-type=\"(\\d+)\"");
            Assert.True(picker.Success, field + " is no picker");
            var offered = JArray.Parse(Open("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + picker.Groups[1].Value + "&searchTerm=" + Uri.EscapeDataString(name.Substring(0, 3))));
            return (string)offered.Single(o => (string)o["label"] == name)["value"];
        }

        [Fact]
        public void ActivityIsAssignedToAUserPickedByNameAndAPaymentShowsItsCustomerByName()
        {
            string editor = Open("/activity/Edit?actType=2");
            Assert.Matches("id=\"AssignedToRef\" class=\"ref-picker\"[^>]* value=\"admin\"", editor);
            Assert.Matches("id=\"StatusRef\" class=\"ref-picker\"[^>]* value=\"Open\"", editor);
            int activity = IdIn(Submit(editor, "Subject", "Call back " + tag, "AssignedToRef", Picked(editor, "AssignedToRef", "admin"), "StatusRef", Picked(editor, "StatusRef", "Closed")).Body, "/activity/Details/");
            string page = Open("/activity/Details/" + activity + "?actType=2");
            Assert.Matches("Assigned to ref</th>\\s*<td>admin</td>", page);
            Assert.Matches("Status ref</th>\\s*<td>Closed</td>", page);

            string customer = "Harbor Foods " + tag;
            int id = IdIn(Submit(Open("/customer/Edit/0"), "Name", customer, "FullName", customer, "CompanyName", customer).Body, "/customer/Details/");
            int order = IdIn(Submit(Open("/salesorder/AddFromCustomer?custId=" + id), "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            string payment = Open(Link(Open("/salesorder/Details/" + order), "Receive payment"));
            Assert.Matches("id=\"CustomerRef\" class=\"ref-picker\"[^>]* value=\"" + customer + "\"", payment);
            Assert.Equal("1", Picked(payment, "PaymentMethodRef", "Check"));   // the seeded method
        }

        [Fact]
        public void ItemSavedUnchangedFromItsEditorKeepsItsPreferredVendor()
        {
            string add = Open("/item/Add");
            int item = IdIn(Submit(Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value)), "Name", "Bracket " + tag).Body, "/item/Details/");
            string vendor = "HD Vend " + tag;
            int vendorId = IdIn(Submit(Open("/vendor/Edit/0"), "Name", vendor).Body, "/vendor/Details/");
            Submit(Open(Link(Open("/item/Details/" + item), "Add vendor")), "VendorRef", vendorId.ToString(), "Cost", "2", "IsDefault", "true");
            string preferred = "<th data-property=\"PrefVendorRef\">Pref vendor ref</th><td>" + vendor + "</td>";
            Assert.Contains(preferred, Open("/item/Details/" + item));

            SiteResponse saved = Submit(Open("/item/Edit/" + item));
            Assert.Equal(item, IdIn(saved.Body, "/item/Details/"));
            Assert.Contains(preferred, Open("/item/Details/" + item));
        }
    }
}
