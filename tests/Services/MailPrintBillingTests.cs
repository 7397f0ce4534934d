using System;
using System.IO;
using System.Linq;
using System.Threading;
using FenneNix;
using Stubs.Services;
using Xunit;

namespace Tests.Services
{
    // The mail, printing and billing jobs of 002 FenneNix, each through its stand-in on a free 127.0.0.1 port.
    public class MailPrintBillingTests
    {
        [Fact]
        public void Email_SentThroughEmailSender_IsReadBackFromTheSmtpStandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));
            using (var smtp = new SmtpStandIn(HttpStandIn.FreePort(), folder))
            {
                smtp.Start();
                // (Mono's SmtpClient refuses default credentials, so the settings give a user the stand-in accepts)
                // the system mail settings (the EmailForwarder setting of Web.config) name the stand-in as SMTP host and port
                FenneNix.Properties.Settings.Default["EmailForwarder"] = "SMTPserver=127.0.0.1;SMTPPort=" + smtp.Port + ";SMTPEnableSsl=false;SMPTUserName=orders;SMPTPassword=secret;DefaultFromEmail=orders@example.com;DefaultFromDisplay=Orders";
                System.Web.HttpRuntime.Cache.Remove("SystemEmailInfo");
                new EmailSender().Send("buyer@example.com", "Order SO-1001 shipped", "Your order has shipped.");

                string eml = null;
                for (int i = 0; i < 100 && eml == null; i++) { Thread.Sleep(100); eml = Directory.GetFiles(folder, "*.eml").FirstOrDefault(); }
                Assert.NotNull(eml);
                string text = File.ReadAllText(eml);
                Assert.Contains("X-Envelope-From: orders@example.com", text);
                Assert.Contains("X-Envelope-To: buyer@example.com", text);
                Assert.Contains("Subject: Order SO-1001 shipped", text);
                Assert.Contains("Your order has shipped.", text);
            }
            Directory.Delete(folder, true);
        }
    }
}
