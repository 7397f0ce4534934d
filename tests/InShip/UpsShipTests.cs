using System;
using System.IO;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // UPS shipping labels (Upsship): the licence gate, and behind it the label engine (ShipmentClient) posting the
    // Ship v1.0 request to the account's server and taking the shipment's charges, the tracking numbers and the labels
    // (base64 images, decoded and written to each package's label file) from the reply.
    public class UpsShipTests
    {
        [Fact]
        public void GetShipmentLabels_WithoutLicense_IsRefusedBeforeAnyRequest()   // Upsship and Upsshipintl
        {
            using (var server = new CarrierServer())
            {
                var ship = new Upsship();
                ship.UPSAccount.Server = server.Url + "Ship";
                Assert.Equal(LicenseHelper.NoLicenseCode, Assert.Throws<InShipUpsshipException>(() => ship.GetShipmentLabels()).Code);
                Assert.Throws<InShipUpsshipException>(() => ship.CancelShipment("1Z999AA10123456784"));
                var intl = new Upsshipintl();
                intl.UPSAccount.Server = server.Url + "Ship";
                Assert.Equal(LicenseHelper.NoLicenseCode, Assert.Throws<InShipUpsshipintlException>(() => intl.GetShipmentLabels()).Code);
                Assert.Equal("", server.LastMethod);
            }
        }

        private static string PackageResult(string tracking, byte[] label)
        {
            return "<ship:PackageResults><ship:TrackingNumber>" + tracking + "</ship:TrackingNumber>" +
                "<ship:ServiceOptionsCharges><ship:CurrencyCode>USD</ship:CurrencyCode><ship:MonetaryValue>1.25</ship:MonetaryValue></ship:ServiceOptionsCharges>" +
                "<ship:ShippingLabel><ship:ImageFormat><ship:Code>GIF</ship:Code></ship:ImageFormat><ship:GraphicImage>" +
                Convert.ToBase64String(label) + "</ship:GraphicImage></ship:ShippingLabel></ship:PackageResults>";
        }

        [Fact]
        public void Ship_RequestBuiltAndEachPackagesLabelDecoded()
        {
            byte[] label1 = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x00, 0xFF, 0x80, 0x0A };
            byte[] label2 = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0xC3, 0x28, 0x0D };
            string labelFile = Path.Combine(Path.GetTempPath(), "upsship-" + Guid.NewGuid().ToString("N") + ".gif");
            using (var server = new CarrierServer())
            try
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<ship:ShipmentResponse xmlns:ship=\"http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0\">" +
                    "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                    "<common:Code>1</common:Code><common:Description>Success</common:Description></common:ResponseStatus></common:Response>" +
                    "<ship:ShipmentResults><ship:ShipmentCharges>" +
                    "<ship:TransportationCharges><ship:MonetaryValue>28.20</ship:MonetaryValue></ship:TransportationCharges>" +
                    "<ship:ServiceOptionsCharges><ship:MonetaryValue>2.50</ship:MonetaryValue></ship:ServiceOptionsCharges>" +
                    "<ship:TotalCharges><ship:MonetaryValue>30.70</ship:MonetaryValue></ship:TotalCharges></ship:ShipmentCharges>" +
                    "<ship:ShipmentIdentificationNumber>1Z2220060290602143</ship:ShipmentIdentificationNumber>" +
                    PackageResult("1Z2220060290602143", label1) + PackageResult("1Z2220060291994175", label2) +
                    "</ship:ShipmentResults></ship:ShipmentResponse></soapenv:Body></soapenv:Envelope>";

                var engine = new ShipmentClient(null, new object());
                engine.Reset();
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetExpires("upsuser");
                account.SetDomain("secret");
                account.SetValue("A1B2C3");
                account.SetCookiePath(server.Url + "Ship");
                engine.SetCredentials(account);
                var sender = new ContactDetail { Company = "Fenne Supply", FirstName = "Ann", LastName = "Lee", Phone = "3125550100" };
                var recipient = new ContactDetail { Company = "Beverly Retail", Phone = "3105550199" };
                engine.SetFromContact(sender.Unwrap());
                engine.SetToContact(recipient.Unwrap());
                engine.SetShipFromAddress(new AddressDetail { Address1 = "1 Main St", City = "Chicago", State = "IL", ZipCode = "60601", CountryCode = "US" }.Unwrap());
                engine.SetShipToAddress(new AddressDetail { Address1 = "9 Rodeo Dr", City = "Beverly Hills", State = "CA", ZipCode = "90210", CountryCode = "US" }.Unwrap());
                var first = new ExportRecord();
                first.SetDefaultFormat("4.5");
                first.SetFilingType((int)TPackagingTypes.ptYourPackaging);
                first.SetInstructions(labelFile);
                var second = new ExportRecord();
                second.SetDefaultFormat("12");
                second.SetFilingType((int)TPackagingTypes.ptYourPackaging);
                engine.Packages.Add(first);
                engine.Packages.Add(second);

                engine.GetShipFromPhone();
                engine.GetSpecialServices();

                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/Ship", server.LastPath);
                string request = server.LastBody;
                Assert.NotNull(System.Xml.Linq.XDocument.Parse(request));
                Assert.Contains("<ShipmentRequest xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0\">", request);
                Assert.Contains("<AccessLicenseNumber>ACCESSKEY1</AccessLicenseNumber>", request);
                Assert.Contains("<Name>Fenne Supply</Name>", request);
                Assert.Contains("<ShipperNumber>A1B2C3</ShipperNumber>", request);
                Assert.Contains("<BillShipper>\r\n<AccountNumber>A1B2C3</AccountNumber>", request);
                Assert.Contains("<PostalCode>90210</PostalCode>", request);
                Assert.Contains("<Weight>12</Weight>", request);
                Assert.Contains("<LabelImageFormat>\r\n<Code>GIF</Code>", request);

                Assert.Equal("1Z2220060290602143", engine.GetShipToCountry());
                Assert.Equal("28.20", engine.GetShipFromName());
                Assert.Equal("30.70", engine.GetShipFromCity());
                var packages = new PackageDetailList(engine.Packages, false);
                Assert.Equal("1Z2220060290602143", packages[0].TrackingNumber);
                Assert.Equal("1Z2220060291994175", packages[1].TrackingNumber);
                Assert.Equal("1.25", packages[1].TotalSurcharges);
                Assert.Equal(label1, packages[0].ShippingLabelB);
                Assert.Equal(label2, packages[1].ShippingLabelB);
                Assert.Equal(label1, File.ReadAllBytes(labelFile));
            }
            finally
            {
                File.Delete(labelFile);
            }
        }

        [Fact]
        public void Ship_PackageReferenceSentAsReferenceNumber()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<ship:ShipmentResponse xmlns:ship=\"http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0\"></ship:ShipmentResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new ShipmentClient(null, new object());
                engine.Reset();
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetValue("A1B2C3");
                account.SetCookiePath(server.Url + "Ship");
                engine.SetCredentials(account);
                engine.SetShipFromAddress(new AddressDetail { Address1 = "1 Main St", City = "Chicago", State = "IL", ZipCode = "60601", CountryCode = "US" }.Unwrap());
                engine.SetShipToAddress(new AddressDetail { Address1 = "9 Rodeo Dr", City = "Beverly Hills", State = "CA", ZipCode = "90210", CountryCode = "US" }.Unwrap());
                var package = new PackageDetail((int)TPackagingTypes.ptYourPackaging, "4.5") { Reference = "PO:12345" };
                engine.Packages.Add(package.Unwrap());

                engine.GetShipFromPhone();
                engine.GetSpecialServices();

                Assert.Equal("PO:12345", package.Reference);
                Assert.Contains("<ReferenceNumber>\r\n<Code>PO</Code>", server.LastBody);
            }
        }

        [Fact]
        public void Ship_ClonedPackageGivenItsOwnReference()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<ship:ShipmentResponse xmlns:ship=\"http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0\"></ship:ShipmentResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new ShipmentClient(null, new object());
                engine.Reset();
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetValue("A1B2C3");
                account.SetCookiePath(server.Url + "Ship");
                engine.SetCredentials(account);
                engine.SetShipFromAddress(new AddressDetail { Address1 = "1 Main St", City = "Chicago", State = "IL", ZipCode = "60601", CountryCode = "US" }.Unwrap());
                engine.SetShipToAddress(new AddressDetail { Address1 = "9 Rodeo Dr", City = "Beverly Hills", State = "CA", ZipCode = "90210", CountryCode = "US" }.Unwrap());
                var package = new PackageDetail((int)TPackagingTypes.ptYourPackaging, "4.5") { Reference = "PO:12345" };
                var second = (PackageDetail)package.Clone();
                second.Reference = "PO:67890";
                engine.Packages.Add(package.Unwrap());
                engine.Packages.Add(second.Unwrap());

                engine.GetShipFromPhone();
                engine.GetSpecialServices();

                Assert.Equal("PO:12345", package.Reference);
                Assert.Equal("PO:67890", second.Reference);
                Assert.Contains("<Value>12345", server.LastBody);
                Assert.Contains("<Value>67890", server.LastBody);
            }
        }

        [Fact]
        public void ClonedPayorSedAndReferenceKeepTheirOwnValues()   // Upsshipintl's Payor and SED, Upsfreightship's References
        {
            var payor = new PayorDetail { AccountNumber = "A1B2C3", Name = "Acme" };
            var sed = new SEDDetail { PointOfOrigin = "IL", ECCNNumber = "EAR99" };
            var reference = new ReferenceDetail { Number = "BOL-1001", Weight = "12" };
            var payorCopy = (PayorDetail)payor.Clone();
            var sedCopy = (SEDDetail)sed.Clone();
            var referenceCopy = (ReferenceDetail)reference.Clone();
            payorCopy.AccountNumber = "X9Y8Z7";
            sedCopy.PointOfOrigin = "CA";
            referenceCopy.Number = "BOL-2002";

            Assert.Equal("A1B2C3", payor.AccountNumber);
            Assert.Equal("Acme", payorCopy.Name);
            Assert.Equal("IL", sed.PointOfOrigin);
            Assert.Equal("EAR99", sedCopy.ECCNNumber);
            Assert.Equal("BOL-1001", reference.Number);
            Assert.Equal("12", referenceCopy.Weight);
            Assert.Equal("X9Y8Z7", payorCopy.AccountNumber);
            Assert.Equal("CA", sedCopy.PointOfOrigin);
            Assert.Equal("BOL-2002", referenceCopy.Number);
        }

        [Fact]
        public void ClonedDocumentKeepsItsOwnFileName()   // Upsfreightship's Documents
        {
            var document = new DocumentInfo { FileName = "bol.pdf" };
            var copy = (DocumentInfo)document.Clone();
            copy.FileName = "label.pdf";

            Assert.Equal("bol.pdf", document.FileName);
            Assert.Equal("label.pdf", copy.FileName);
        }

        [Fact]
        public void CancelPickup_RequestWellFormedAndCarrierFaultBecomesError()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><soapenv:Fault>" +
                    "<faultcode>Client</faultcode><detail><err:Errors xmlns:err=\"http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1\"><err:ErrorDetail>" +
                    "<err:Severity>Hard</err:Severity><err:PrimaryErrorCode><err:Code>9510113</err:Code><err:Description>Invalid PRN</err:Description>" +
                    "</err:PrimaryErrorCode></err:ErrorDetail></err:Errors></detail></soapenv:Fault></soapenv:Body></soapenv:Envelope>";
                var engine = new ShipmentClient(null, new object());
                engine.Reset();
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetExpires("upsuser");
                account.SetDomain("secret");
                account.SetCookiePath(server.Url + "Pickup");
                engine.SetCredentials(account);

                var ex = Assert.Throws<EngineException>(() => engine.CancelPickup("2929602E9CP"));
                Assert.Contains("[9510113] Invalid PRN", ex.Message);
                Assert.Contains("<PRN>2929602E9CP</PRN>", server.LastBody);
                Assert.NotNull(System.Xml.Linq.XDocument.Parse(server.LastBody));
            }
        }
    }
}
