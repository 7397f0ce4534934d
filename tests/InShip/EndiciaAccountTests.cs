using MimeCore;
using Xunit;

namespace Tests.InShip
{
    // Uspsmgr's postage account (Endicia form API) behind the licence gate: the PostageAccount engine.
    public class EndiciaAccountTests
    {
        [Fact]
        public void AccountStatus_FormPostedAndBalanceRead()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><AccountStatusResponse><Status>0</Status><RequesterID>lxxx</RequesterID>" +
                                   "<CertifiedIntermediary><AccountID>2500334</AccountID><SerialNumber>1234</SerialNumber>" +
                                   "<PostageBalance>120.50</PostageBalance><AscendingBalance>879.50</AscendingBalance>" +
                                   "<AccountStatus>A</AccountStatus></CertifiedIntermediary></AccountStatusResponse>";
                var engine = new PostageAccount(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url.TrimEnd('/'));
                account.SetCity("2500334");
                account.SetCountryCode("passphrase");
                account.SetPostalCode("lxxx");
                engine.SetSettings(account);

                engine.GetRequestText();

                Assert.Equal("/GetAccountStatusXML", server.LastPath);
                string xml = server.FormField("accountStatusRequestXML");
                Assert.Contains("<AccountID>2500334</AccountID>", xml);
                Assert.Contains("<PassPhrase>passphrase</PassPhrase>", xml);
                Assert.Contains("<RequesterID>lxxx</RequesterID>", xml);
                Assert.Equal("120.50", engine.GetResponseText());
            }
        }
    }
}
