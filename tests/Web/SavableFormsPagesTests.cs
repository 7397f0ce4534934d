using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FenneNix.Resources;
using Xunit;

namespace Tests.Web
{
    /// <summary>Forms saved with what a user can give them. A part's accounts and unit are required only
    /// while its item group is missing (NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")): not marked while it is given,
    /// their choices offering a blank, so a part with its group and no accounts saves, while a discount's Income account stays
    /// required. An e-mail template's record type is its RecordType choice: RecordTypeRef, neither loaded nor saved, is not
    /// required, so a template saves and reopens with the record type chosen by name; an empty Name stays refused.</summary>
    [Collection("site")]
    public class SavableFormsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public SavableFormsPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (or the address an editor answers); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(to).Body);
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's form (the first, else the one whose tag matches) as a browser posts it: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string page, string formTag, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*" + formTag + "[^>]*>[\\s\\S]*?</form>").Value;
            Assert.False(form == "", formTag + " not in " + page);
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(form, "<input (?:name=\"(__RequestVerificationToken)\" )?type=\"(text|hidden|checkbox)\" (?:name=\"([^\"]+)\" )?(?:id=\"[^\"]*\" )?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[2].Value != "checkbox" || m.Groups[5].Value.Contains("checked")) fields[m.Groups[1].Value + m.Groups[3].Value] = WebUtility.HtmlDecode(m.Groups[4].Value);
            foreach (Match m in Regex.Matches(form, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields[m.Groups[1].Value] = (chosen.Success ? chosen : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value;
            }
            fields.Remove("");
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            string data = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value), data, cookies);
        }

        private static string Required(string label)
        {
            return "data-val-required=\"" + string.Format(ValidationErrors.Required, label) + "\"";
        }

        [Fact]
        public void PartWithItsItemGroupAndNoAccountsSaves()
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            // the part's group is given (Parts): its accounts are not required, and each choice offers a blank
            Assert.Matches("<select name=\"COGSAccountRef\" id=\"COGSAccountRef\">\\s*<option value=\"\"></option>", edit);
            Assert.DoesNotContain(Required("Asset account ref"), edit);
            Assert.DoesNotContain(Required("Income account ref"), edit);
            string name = "Plain part " + tag;
            Assert.Contains("Item Detail - " + name, Open("/item/Add", Submit(edit, "editor-form", "Name", name, "COGSAccountRef", "", "AssetAccountRef", "", "IncomeAccountRef", "")));
            Assert.DoesNotContain("/item/Details/", Submit(edit, "editor-form", "Name", "").Body ?? "");
            // a discount's Income account, plainly required, stays so
            Assert.Contains(Required("Income account ref"), Open("/profile/e/Discount/0"));
        }

        [Fact]
        public void EmailTemplateSavesWithItsRecordTypeChosenByName()
        {
            string form = Open("/profile/e?rectype=MailTemplate&id=0");
            Assert.DoesNotContain(Required("Record type ref"), form);
            Assert.Contains(Required("Name"), form);
            string salesOrder = Regex.Match(form, "<option value=\"(\\d+)\">SalesOrder<").Groups[1].Value;
            string reopened = Open("/profile/e?rectype=MailTemplate&id=0", Submit(form, "editor-form", "Name", "Order note " + tag, "Subject", "Order [SalesOrder.DocNo]",
                "TemplateText", "Your order.", "RecordType", salesOrder));
            Assert.Contains("value=\"Order note " + tag + "\"", reopened);
            Assert.Contains("<option value=\"" + salesOrder + "\" selected=\"selected\">SalesOrder</option>", reopened);
        }
    }
}
