using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Production and inventory actions offered by their pages, worked through the links and forms as rendered: a BOM's
    /// steps, components, phantom flag and pricing; a kit's rules and the kit wizard applying them; status changes and revisions;
    /// an added cost on a receiver; a value adjustment's entries; a reorder analysis's values written to its items; units.</summary>
    [Collection("site")]
    public class ProductionInventoryPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ProductionInventoryPagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser sends it (by its method): text and
        /// hidden fields, checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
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
            string sent = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return Regex.IsMatch(form, "^<form[^>]*method=\"get\"") ? Get(to + "?" + sent) : site.Post(to, sent, cookies);
        }

        /// <summary>The href of the page's first link to the address starting so, HTML-decoded.</summary>
        private static string Link(string page, string start, string text = null)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + (text == null ? "" : Regex.Escape(text) + "<"));
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        /// <summary>The NewId of a notice a form's save answered with.</summary>
        private static int Saved(SiteResponse answer)
        {
            int id = (int)JToken.Parse(answer.Body)["NewId"];
            Assert.True(id > 0, answer.Body);
            return id;
        }

        private int NewItem(string name, string group = "Parts", params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", new[] { "Name", name }.Concat(set).ToArray()).Body, "/item/Details/");
        }

        [Fact]
        public void BomOpensFromItsListAndItemListsAndAddsItsStepsAndComponentsIsMadePhantomAndPriced()
        {
            string name = "Cabinet " + tag;
            int assembly = NewItem(name, "Assemblies"), part = NewItem("Door " + tag, "Parts", "StdCost", "3");
            string bomPage = Link(Open("/item/Details/" + assembly), "/bom/Detail/");
            string page = Open(Link(Open("/lists/fl/BOM"), "/utils/redirectThroughLink/" + NewId(bomPage, "/bom/Detail/") + "?"));   // its list row
            Assert.Contains("<tr><th>ItemRef</th><td>" + name + "</td></tr>", page);
            Assert.DoesNotContain("class=\"edit\"", page);
            // a step of its own (profile/e, rectype Step) added through the page's step editor, then a component through its
            string stepName = "Varnish " + tag;
            Open("/profile/e?rectype=Step&id=0", Submit(Open("/profile/e?rectype=Step&id=0"), "", "Name", stepName, "LocationRef", "1"));
            string stepEditor = Open(Link(page, "/bom/EditBOMStep/", "Add step"));
            Saved(Submit(stepEditor, "", "StepRef", Regex.Match(stepEditor, "<option value=\"(\\d+)\">" + stepName + "<").Groups[1].Value, "TimeToComplete", "2"));
            page = Open(bomPage);
            Assert.Contains("<h3>" + stepName + "</h3>", page);
            Saved(Submit(Open(Link(page, "/bom/EditBOMComponent/", "Add component")), "", "ItemRef", part.ToString(), "QuantityPer", "2"));
            page = Open(bomPage);
            Assert.Matches("<td>Door " + tag + "</td><td>2[.0]*</td>", page);
            Assert.Contains("Edit component", page);
            Assert.Contains("\"Type\":", Submit(page, "UpdatePhantom", "isPhantom", "true").Body);
            Assert.Contains("<tr><th>IsPhantom</th><td>True</td></tr>", Open(bomPage));
            JToken priced = JToken.Parse(Submit(Open(bomPage), "UpdateItemPricing", "value", "100", "type", "MarkupPercent").Body);
            Assert.Equal(new[] { 6m, 12m }, new[] { (decimal)priced["Cost"], (decimal)priced["Price"] });
            JToken read = JToken.Parse(Get(Link(Open(bomPage), "/bom/RefreshBOM/")).Body);
            Assert.Equal(new object[] { true, 12m }, new object[] { (bool)read["IsPhantom"], (decimal)read["Price"] });
        }
    }
}
