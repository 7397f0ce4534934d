using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Stubs.Services;
using Xunit;

namespace Tests.Web
{
    /// <summary>The e-mail jobs as a signed-in user does them: the company's e-mail setting changed on its page and used by
    /// forgot password, a sales order e-mailed with its stored PDF through an e-mail template, a mail sent through a
    /// connected Gmail or Outlook account; each reaching a stand-in of stubs/Services on a free port.</summary>
    [Collection("site")]
    public class MailPagesTests : IDisposable
    {
        private const string SettingEditor = "/profile/e?rectype=EmailSettings&id=0";
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));

        public MailPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("notification-error"), path + ": " + page.Status + " " + page.Location);
            return page.Body;
        }

        /// <summary>Posts the page's form as a browser does (its text and hidden fields, checked boxes, selected options), with
        /// the given fields changed, to its action, or to the address given: a profile editor's own (profile/e reads rectype
        /// and id from it; its form's action gets them).</summary>
        private SiteResponse Submit(string page, string to, params string[] changes)
        {
            var fields = new List<string>();
            Match form = Regex.Match(page, "<form [^>]*?action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\""
                + "|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\"|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\""
                + "|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                string name = f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value;
                fields.Add(name + "=" + Uri.EscapeDataString(f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.StartsWith(changes[i] + "="));
                fields.Add(changes[i] + "=" + Uri.EscapeDataString(changes[i + 1]));
            }
            string[] target = (to ?? WebUtility.HtmlDecode(form.Groups[1].Value)).Split('?');
            return site.Host.Send("POST", target[0], target.Length > 1 ? target[1] : "", string.Join("&", fields), cookies);
        }

        /// <summary>An SMTP stand-in on a free port, which the company's e-mail setting names once changed on its page.</summary>
        private SmtpStandIn Smtp()
        {
            var smtp = new SmtpStandIn(HttpStandIn.FreePort(), folder);
            smtp.Start();
            SiteResponse saved = Submit(Open(SettingEditor), SettingEditor, "SmtpHost", "127.0.0.1", "SmtpPort", smtp.Port.ToString(), "SmtpPassword", "secret");
            Assert.True((saved.Location ?? "").StartsWith("/profile/e/EmailSettings/"), saved.Status + " " + saved.Location + " " + Regex.Replace(saved.Body ?? "", "<[^>]*>|\\s+", " "));
            Assert.Contains("name=\"SmtpPort\" id=\"SmtpPort\" value=\"" + smtp.Port + "\"", Open(SettingEditor));
            return smtp;
        }

        /// <summary>The text of the message of the stand-in's folder (a file name starting so) that holds the marker.</summary>
        private string Mail(string prefix, string marker)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                foreach (string file in Directory.GetFiles(folder, prefix + "*"))
                    if (File.ReadAllText(file).Contains(marker)) return File.ReadAllText(file);
            throw new Xunit.Sdk.XunitException("no message holding \"" + marker + "\" in " + folder + ": " + string.Join(", ", Directory.GetFiles(folder)));
        }

        [Fact]
        public void ForgotPassword_MailsTheResetLinkThroughTheCompanysSetting()
        {
            using (Smtp())
            {
                SiteResponse form = site.Get("/account/ForgotPassword", "", cookies);
                site.Post("/account/ForgotPassword", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(form.Body)) + "&Email=admin%40elvodex.local", cookies + "; " + form.Cookies);
                string eml = Mail("", "/account/ResetPassword?id=");
                Assert.Contains("X-Envelope-To: admin@elvodex.local", eml);
            }
        }

        [Fact]
        public void SalesOrder_EmailedWithItsPdfThroughATemplate_LandsWithTheAttachment()
        {
            using (Smtp())
            {
                string name = "Cust " + Guid.NewGuid().ToString("N").Substring(0, 6), po = "PO-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                string customer = Regex.Match(Submit(Open("/customer/Edit/0"), null, "FullName", name, "Name", name, "CompanyName", name).Body, "/customer/Details/(\\d+)").Groups[1].Value;
                string so = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), null, "CustomerPO", po, "LocationRef", "10").Location, "/salesorder/Details/(\\d+)").Groups[1].Value;
                // the e-mail template, made in its editor; merge fields name the order the template processor loads
                string template = "Order mail " + po;
                Submit(Open("/profile/e?rectype=MailTemplate&id=0"), "/profile/e?rectype=MailTemplate&id=0", "Name", template, "RecordType", "SalesOrder",
                    "Subject", "Order [SalesOrder.DocNo]", "TemplateText", "Your order [SalesOrder.DocNo], PO [SalesOrder.CustomerPO].");
                // the order's PDF kept as its attachment (attachment/Save, a file uploaded as the attachment form does)
                string pdf = "%PDF-1.4\n1 0 obj<<>>endobj\n%%EOF\n", b = "----mail" + po;
                string upload = string.Join("\r\n", "--" + b, "Content-Disposition: form-data; name=\"TranType\"", "", "7", "--" + b, "Content-Disposition: form-data; name=\"EntityId\"", "", so,
                    "--" + b, "Content-Disposition: form-data; name=\"Id\"", "", "0", "--" + b, "Content-Disposition: form-data; name=\"file\"; filename=\"SO-" + so + ".pdf\"", "Content-Type: application/pdf", "", pdf, "--" + b + "--", "");
                string attachment = (string)Newtonsoft.Json.Linq.JObject.Parse(site.Post("/attachment/Save", upload, cookies).Body)["NewId"];
                // the order's send-e-mail dialog with that attachment, posted with the template chosen and subject and message left empty
                string dialog = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(site.Get("/apphome/gSendEmail", "id=" + so + "&type=SalesOrder&defaultAttachments=" + attachment, cookies).Body);
                Assert.Contains("name=\"SystemFileIds\" value=\"" + attachment + "\"", dialog);
                string templateId = Regex.Match(dialog, "<option value=\"(\\d+)\">" + template + "<").Groups[1].Value;
                SiteResponse sent = Submit(dialog, null, "Contact", "", "AdditionalTo", "buyer@example.com", "EmailTemplateId", templateId, "Subject", "", "Body", "");
                Assert.NotEqual("0", (string)Newtonsoft.Json.Linq.JObject.Parse(sent.Body)["NewId"]);
                string eml = Mail("", "Subject: Order " + so);
                Assert.Contains("Your order " + so + ", PO " + po + ".", eml);
                Assert.Contains("filename=SO-" + so + ".pdf", eml);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes(pdf)), eml);
            }
        }

        [Theory]
        [InlineData(FenneNix.EmailIntTypeEnum.Gmail, "gmail-")]
        [InlineData(FenneNix.EmailIntTypeEnum.Outlook365, "outlook-")]
        public void ConnectedAccount_GetsItsTokenAndSendsTheMail(FenneNix.EmailIntTypeEnum type, string stored)
        {
            using (var web = new WebStandIn(new Uri(site.WebEndpoint).Port, folder, new string[0]))
            {
                web.Start();
                // the OAuth token URL of the integration's data file names the stand-in too
                string data = Path.Combine(site.Root, "Content", "emailIntEncodedXml.txt");
                File.WriteAllText(data, FenneNix.CryptoHelper.EncryptData(Regex.Replace(FenneNix.CryptoHelper.DecryptData(File.ReadAllText(data).Trim(), "<encryption-key>"),
                    "http://127.0.0.1:\\d+", site.WebEndpoint), "<encryption-key>"));
                try
                {
                    string state = Regex.Match(Open("/emailint"), "<option value=\"([^\"]*)\">" + type + "<").Groups[1].Value; // the account chosen on its page
                    Assert.Equal("/companypref", site.Get("/emailInt/ac", "code=consent-code&state=" + Uri.EscapeDataString(state), cookies).Location);
                    string subject = "Connected " + type + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
                    site.Post("/apphome/sendEmail", "ParentId=0&ParentType=0&Contact=&AdditionalTo=buyer%40example.com&CC=&BCC=&EmailTemplateId=&Subject=" + Uri.EscapeDataString(subject) + "&Body=Hello", cookies);
                    Assert.Contains("buyer@example.com", Mail(stored, subject));
                }
                finally
                {
                    site.Get("/emailInt/Disconnect", "", cookies);
                }
            }
        }
    }
}
