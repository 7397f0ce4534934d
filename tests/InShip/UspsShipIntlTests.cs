using System;
using System.IO;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // USPS international labels (Uspsshipintl): the licence gate, and behind it the label engine (PostageLabelRequest)
    // sending the Web Tools PriorityMailIntl request and taking the postage, the barcode number and the label image
    // (base64, decoded into the package's label file) from the reply.
    public class UspsShipIntlTests
    {
        [Fact]
        public void GetPackageLabel_WithoutLicense_IsRefusedBeforeAnyRequest()
        {
            using (var server = new CarrierServer())
            {
                var ship = new Uspsshipintl();
                ship.USPSAccount.Server = server.Url;
                Assert.Equal(LicenseHelper.NoLicenseCode, Assert.Throws<InShipUspsshipintlException>(() => ship.GetPackageLabel()).Code);
                Assert.Equal("", server.LastMethod);
            }
        }

        [Fact]
        public void PriorityMailIntl_RequestBuiltAndLabelSaved()
        {
            byte[] label = { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x00, 0xFF, 0xE2, 0x0A };
            string labelFile = Path.Combine(Path.GetTempPath(), "uspsintl-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var server = new CarrierServer())
            try
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><PriorityMailIntlResponse><Postage>45.75</Postage>" +
                    "<BarcodeNumber>LZ123456785US</BarcodeNumber><LabelImage>" + Convert.ToBase64String(label) +
                    "</LabelImage></PriorityMailIntlResponse>";
                var engine = new PostageLabelRequest(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url);
                account.SetPostalCode("USER1");
                engine.SetSettings(account);
                engine.SetInternationalServiceType(84);
                engine.FromName = new ContactDetail { FirstName = "Ann", LastName = "Lee", Company = "Fenne Supply", Phone = "3125550100" }.Unwrap();
                engine.Recipient = new ContactDetail { FirstName = "Marc", LastName = "Roy", Phone = "5145550111" }.Unwrap();
                engine.FromAddress = new AddressDetail { Address1 = "1 Main St", City = "Chicago", State = "IL", ZipCode = "60601" }.Unwrap();
                engine.ToAddress = new AddressDetail { Address1 = "200 Rue Sainte-Catherine", City = "Montreal", State = "QC", ZipCode = "H2X 1L4", CountryCode = "CA" }.Unwrap();
                var package = new ExportRecord();
                package.SetDefaultFormat("2 lbs 8 oz");
                package.SetInstructions(labelFile);
                engine.Errors.Clear();
                engine.Errors.Add(package);

                engine.RequestPostage();

                Assert.Equal("PriorityMailIntl", server.FormField("API"));
                string request = server.FormField("XML");
                Assert.NotNull(System.Xml.Linq.XDocument.Parse(request));
                Assert.StartsWith("<PriorityMailIntlRequest USERID=\"USER1\"", request);
                Assert.Contains("<FromFirm>Fenne Supply</FromFirm>", request);
                Assert.Contains("<ToFirstName>Marc</ToFirstName>", request);
                Assert.Contains("<ToCountry>Canada</ToCountry>", request);
                Assert.Contains("<ToPOBoxFlag>N</ToPOBoxFlag>", request);
                Assert.Contains("<GrossPounds>2</GrossPounds>", request);

                Assert.Equal("LZ123456785US", package.ContactEmail());
                Assert.Equal("45.75", package.Comment());
                Assert.Equal(label, File.ReadAllBytes(labelFile));
            }
            finally
            {
                File.Delete(labelFile);
            }
        }

        [Fact]
        public void PriorityMailIntl_RecipientClonedFromTheSenderKeepsItsOwnName()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><PriorityMailIntlResponse><Postage>45.75</Postage></PriorityMailIntlResponse>";
                var engine = new PostageLabelRequest(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url);
                account.SetPostalCode("USER1");
                engine.SetSettings(account);
                engine.SetInternationalServiceType(84);
                var sender = new ContactDetail { FirstName = "Ann", LastName = "Lee", Phone = "3125550100" };
                var recipient = (ContactDetail)sender.Clone();
                recipient.FirstName = "Marc";
                engine.FromName = sender.Unwrap();
                engine.Recipient = recipient.Unwrap();
                engine.FromAddress = new AddressDetail { Address1 = "1 Main St", City = "Chicago", State = "IL", ZipCode = "60601" }.Unwrap();
                engine.ToAddress = new AddressDetail { Address1 = "200 Rue Sainte-Catherine", City = "Montreal", State = "QC", ZipCode = "H2X 1L4", CountryCode = "CA" }.Unwrap();
                var package = new ExportRecord();
                package.SetDefaultFormat("2 lbs 8 oz");
                engine.Errors.Clear();
                engine.Errors.Add(package);

                engine.RequestPostage();

                string request = server.FormField("XML");
                Assert.Contains("<FromFirstName>Ann</FromFirstName>", request);
                Assert.Contains("<ToFirstName>Marc</ToFirstName>", request);
            }
        }

        [Fact]
        public void GlobalExpressGuaranteedThroughUsps_IsRefusedNotGivenTheLastPostage()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><PriorityMailIntlResponse><Postage>45.75</Postage></PriorityMailIntlResponse>";
                var engine = new PostageLabelRequest(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url);
                engine.SetSettings(account);
                engine.SetInternationalServiceType(84);
                engine.FromName = new ContactDetail { FirstName = "Ann", LastName = "Lee" }.Unwrap();
                engine.Recipient = new ContactDetail { FirstName = "Marc", LastName = "Roy" }.Unwrap();
                engine.Errors.Clear();
                engine.Errors.Add(new ExportRecord());
                engine.RequestPostage();
                var package = new ExportRecord();
                engine.Errors.Clear();
                engine.Errors.Add(package);
                engine.SetInternationalServiceType(78);

                Assert.Equal(528, Assert.Throws<EngineException>(() => engine.RequestPostage()).GetCode());
                Assert.Equal("", package.Comment());
            }
        }

        [Fact]
        public void Dazzle_LabelFileIsWellFormedXml()
        {
            string file = Path.Combine(Path.GetTempPath(), "dazzle-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var engine = new PostageLabelRequest(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(file);
                engine.SetSettings(account);
                ((PostageApiClient)engine).SetPostageProvider(1);
                engine.Recipient = new ContactDetail { FirstName = "Marc", LastName = "Roy" }.Unwrap();
                engine.Errors.Clear();
                engine.Errors.Add(new ExportRecord());

                engine.RequestPostage();

                Assert.Equal("1", System.Xml.Linq.XDocument.Load(file).Root.Element("Package").Attribute("ID").Value);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EndiciaLabel_CustomsValueTotalledInDollarsAndCents()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<LabelRequestResponse><Status>0</Status><Label></Label><FinalPostage>45.75</FinalPostage></LabelRequestResponse>";
                var engine = new PostageLabelRequest(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url);
                engine.SetSettings(account);
                ((PostageApiClient)engine).SetPostageProvider(1);
                engine.SetInternationalServiceType(84);
                engine.Recipient = new ContactDetail { FirstName = "Marc", LastName = "Roy" }.Unwrap();
                engine.GetSettings().Add(new CommodityDetail { Description = "Gloves", Value = "12.5" }.Unwrap());
                engine.GetSettings().Add(new CommodityDetail { Description = "Scarf", Value = "7.25" }.Unwrap());
                engine.Errors.Clear();
                engine.Errors.Add(new ExportRecord());

                engine.RequestPostage();

                Assert.Contains("<Value>19.75</Value>", server.FormField("labelRequestXML"));
            }
        }
    }
}
