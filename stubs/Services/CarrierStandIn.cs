// Stand-in for the carrier rate services 002's ShippingRateEstimator reaches through nsoftware InShip (007): the FedEx
// web services (SOAP RateRequest, rate/v*), UPS XOLTWS Rate (Shop or one service) and TimeInTransit, and USPS Web Tools
// (ShippingAPI.dll?API=RateV4 / IntlRateV2, form POST or query). One endpoint for all three; the request document says
// which service is asked (FedEx / UPS namespace, USPS API name). It reads the account credentials, the origin and
// destination postal codes and the packages' weights from the request and answers in the carrier's reply format with
// rates computed per service: base + per-pound charge on the billable weight (whole pounds), raised by the zone the
// postal codes give (2..8); transit days by service and zone. Reached through the company preferences FedExAPIServer,
// UPSAPIServer, UPSAPITimeServer and USPSAPIServer (seeded to http://127.0.0.1:19596/...). Tracking (UPS Track, FedEx
// TrackRequest, USPS TrackV2) and address validation (UPS XAV, USPS Verify) are answered in CarrierStandIn.Track.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Stubs.Services
{
    public sealed partial class CarrierStandIn : HttpStandIn
    {
        private const string Soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>";
        private const string SoapEnd = "</soapenv:Body></soapenv:Envelope>";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A carrier service: code, name, base charge, charge per pound, business days in zone 2 (one more per two zones
        /// for ground services).</summary>
        private sealed class Service
        {
            public string Code, Name; public decimal Base, PerPound; public int Days; public bool Ground;
            public Service(string code, string name, decimal baseCharge, decimal perPound, int days, bool ground)
            { Code = code; Name = name; Base = baseCharge; PerPound = perPound; Days = days; Ground = ground; }
        }

        private static readonly Service[] Ups =
        {
            new Service("03", "UPS Ground", 8.50m, 0.95m, 2, true), new Service("12", "UPS 3 Day Select", 14.20m, 1.60m, 3, false),
            new Service("02", "UPS 2nd Day Air", 19.80m, 2.35m, 2, false), new Service("01", "UPS Next Day Air", 32.40m, 4.10m, 1, false)
        };
        private static readonly Dictionary<string, string> UpsTransitCodes = new Dictionary<string, string> { { "03", "GND" }, { "12", "3DS" }, { "02", "2DA" }, { "01", "1DA" } };
        private static readonly Service[] Fedex =
        {
            new Service("FEDEX_GROUND", "FedEx Ground", 8.20m, 0.90m, 2, true), new Service("FEDEX_2_DAY", "FedEx 2Day", 19.10m, 2.30m, 2, false),
            new Service("STANDARD_OVERNIGHT", "FedEx Standard Overnight", 29.60m, 3.70m, 1, false), new Service("PRIORITY_OVERNIGHT", "FedEx Priority Overnight", 34.90m, 4.30m, 1, false)
        };
        private static readonly Service[] Usps =
        {
            new Service("1", "Priority Mail 2-Day", 7.90m, 0.85m, 2, false), new Service("3", "Priority Mail Express 1-Day", 26.35m, 2.90m, 1, false),
            new Service("4", "USPS Retail Ground", 7.20m, 0.70m, 3, true)
        };
        private static readonly Service[] UspsIntl =
        {
            new Service("1", "Priority Mail Express International", 44.50m, 4.60m, 4, false), new Service("2", "Priority Mail International", 33.10m, 3.20m, 7, false),
            new Service("15", "First-Class Package International Service", 15.75m, 3.90m, 12, false)
        };
        private static readonly string[] Days = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        private static readonly string[] FedexDays = { "", "ONE_DAY", "TWO_DAYS", "THREE_DAYS", "FOUR_DAYS", "FIVE_DAYS", "SIX_DAYS", "SEVEN_DAYS", "EIGHT_DAYS", "NINE_DAYS", "TEN_DAYS" };

        public string LastBody = "";

        public CarrierStandIn(int port) : base(port) { }

        protected override void Handle(HttpListenerContext ctx)
        {
            string body = Encoding.UTF8.GetString(ReadBody(ctx.Request));
            LastBody = body;
            NameValueCollection form = System.Web.HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            if (body.TrimStart().StartsWith("API=", StringComparison.Ordinal) || body.Contains("&XML=")) form.Add(System.Web.HttpUtility.ParseQueryString(body));
            if (form["API"] != null) { SendText(ctx, 200, "text/xml", UspsAnswer(form["API"], form["XML"] ?? "")); return; }
            XDocument request;
            try { request = XDocument.Parse(body); }
            catch (System.Xml.XmlException) { SendText(ctx, 400, "text/plain", "The request is no XML document"); return; }
            string ns = Descendant(request, "Body") != null && Descendant(request, "Body").Elements().Any()
                ? Descendant(request, "Body").Elements().First().Name.NamespaceName : request.Root.Name.NamespaceName;
            if (ns.Contains("fedex.com") && ns.Contains("/track/")) SendText(ctx, 200, "text/xml", FedexTrackAnswer(request, ns));
            else if (ns.Contains("fedex.com")) SendText(ctx, 200, "text/xml", FedexAnswer(request, ns));
            else if (ns.Contains("ups.com") && ns.Contains("/tnt/")) SendText(ctx, 200, "text/xml", UpsTransitAnswer(request));
            else if (ns.Contains("ups.com") && ns.Contains("/Track/")) SendText(ctx, 200, "text/xml", UpsTrackAnswer(request));
            else if (ns.Contains("ups.com") && ns.Contains("/xav/")) SendText(ctx, 200, "text/xml", UpsXavAnswer(request));
            else if (ns.Contains("ups.com")) SendText(ctx, 200, "text/xml", UpsRateAnswer(request));
            else SendText(ctx, 404, "text/plain", "No carrier service for " + ns);
        }

        // ---- reading the request
        private static XElement Descendant(XContainer node, string name) { return node.Descendants().FirstOrDefault(e => e.Name.LocalName == name); }
        private static string Value(XContainer node, string name) { var e = node == null ? null : Descendant(node, name); return e == null ? "" : e.Value.Trim(); }
        private static decimal Number(string text) { decimal d; return decimal.TryParse(text, NumberStyles.Number, Inv, out d) ? d : 0m; }
        private static string Money(decimal d) { return d.ToString("0.00", Inv); }

        /// <summary>Zone 2..8 from the first three digits of the two postal codes (8 between countries).</summary>
        private static int Zone(string from, string to, bool international)
        {
            if (international) return 8;
            int a, b;
            if (from.Length < 3 || to.Length < 3 || !int.TryParse(from.Substring(0, 3), out a) || !int.TryParse(to.Substring(0, 3), out b)) return 5;
            return Math.Min(8, 2 + Math.Abs(a - b) / 150);
        }

        private static decimal Charge(Service s, decimal pounds, int zone)
        {
            decimal billable = Math.Max(1m, Math.Ceiling(pounds));
            return Math.Round((s.Base + s.PerPound * billable) * (1m + 0.08m * (zone - 2)), 2);
        }

        private static int TransitDays(Service s, int zone) { return s.Ground ? s.Days + (zone - 2) / 2 : s.Days; }

        private static DateTime AddBusinessDays(DateTime day, int days)
        {
            while (days > 0) { day = day.AddDays(1); if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday) days--; }
            return day;
        }

        // ---- UPS
        private static string UpsFault(string code, string text)
        {
            return Soap + "<soapenv:Fault><faultcode>Client</faultcode><faultstring>An exception has been raised as a result of client data.</faultstring>" +
                "<detail><err:Errors xmlns:err=\"http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1\"><err:ErrorDetail><err:Severity>Hard</err:Severity>" +
                "<err:PrimaryErrorCode><err:Code>" + code + "</err:Code><err:Description>" + text + "</err:Description></err:PrimaryErrorCode>" +
                "</err:ErrorDetail></err:Errors></detail></soapenv:Fault>" + SoapEnd;
        }

        private static string UpsResponseStatus()
        {
            return "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                "<common:Code>1</common:Code><common:Description>Success</common:Description></common:ResponseStatus></common:Response>";
        }

        private static string UpsRateAnswer(XDocument request)
        {
            if (Value(request, "AccessLicenseNumber") == "" || Value(request, "Username") == "") return UpsFault("250003", "Invalid Access License number");
            var shipment = Descendant(request, "Shipment");
            var packages = shipment == null ? new List<XElement>() : shipment.Descendants().Where(e => e.Name.LocalName == "Package").ToList();
            if (packages.Count == 0) return UpsFault("120802", "Missing or invalid package weight");
            decimal pounds = packages.Sum(p => Number(Value(Descendant(p, "PackageWeight"), "Weight")));
            var from = Descendant(shipment, "ShipFrom") ?? Descendant(shipment, "Shipper");
            var to = Descendant(shipment, "ShipTo");
            string toCountry = Value(to, "CountryCode");
            int zone = Zone(Value(from, "PostalCode"), Value(to, "PostalCode"), toCountry != "" && toCountry != (Value(from, "CountryCode") == "" ? "US" : Value(from, "CountryCode")));
            var serviceElement = shipment.Elements().FirstOrDefault(e => e.Name.LocalName == "Service");
            string asked = Value(request, "RequestOption").Equals("Shop", StringComparison.OrdinalIgnoreCase) || serviceElement == null ? "" : Value(serviceElement, "Code");
            var services = Ups.Where(s => asked == "" || s.Code == asked).ToList();
            if (services.Count == 0) return UpsFault("111210", "The requested service is unavailable between the selected locations.");
            var reply = new StringBuilder(Soap + "<rate:RateResponse xmlns:rate=\"http://www.ups.com/XMLSchema/XOLTWS/Rate/v1.1\">" + UpsResponseStatus());
            foreach (var s in services)
            {
                string total = Money(Charge(s, pounds, zone));
                reply.Append("<rate:RatedShipment><rate:Service><rate:Code>" + s.Code + "</rate:Code></rate:Service>")
                    .Append("<rate:BillingWeight><rate:UnitOfMeasurement><rate:Code>LBS</rate:Code></rate:UnitOfMeasurement><rate:Weight>" + Math.Max(1m, Math.Ceiling(pounds)).ToString("0.0", Inv) + "</rate:Weight></rate:BillingWeight>")
                    .Append("<rate:TransportationCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>" + total + "</rate:MonetaryValue></rate:TransportationCharges>")
                    .Append("<rate:ServiceOptionsCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>0.00</rate:MonetaryValue></rate:ServiceOptionsCharges>")
                    .Append("<rate:TotalCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>" + total + "</rate:MonetaryValue></rate:TotalCharges>")
                    .Append(s.Ground ? "" : "<rate:GuaranteedDelivery><rate:BusinessDaysInTransit>" + TransitDays(s, zone) + "</rate:BusinessDaysInTransit></rate:GuaranteedDelivery>")
                    .Append("</rate:RatedShipment>");
            }
            return reply.Append("</rate:RateResponse>" + SoapEnd).ToString();
        }

        private static string UpsTransitAnswer(XDocument request)
        {
            if (Value(request, "AccessLicenseNumber") == "" || Value(request, "Username") == "") return UpsFault("250003", "Invalid Access License number");
            var from = Descendant(request, "ShipFrom");
            var to = Descendant(request, "ShipTo");
            DateTime pickup;
            if (!DateTime.TryParseExact(Value(request, "Pickup") == "" ? "" : Value(Descendant(request, "Pickup"), "Date"), "yyyyMMdd", Inv, DateTimeStyles.None, out pickup)) pickup = DateTime.Today;
            int zone = Zone(Value(from, "PostalCode"), Value(to, "PostalCode"), Value(from, "CountryCode") != Value(to, "CountryCode"));
            var reply = new StringBuilder(Soap + "<tnt:TimeInTransitResponse xmlns:tnt=\"http://www.ups.com/XMLSchema/XOLTWS/tnt/v1.0\">" + UpsResponseStatus()
                + "<tnt:TransitResponse><tnt:PickupDate>" + pickup.ToString("yyyyMMdd", Inv) + "</tnt:PickupDate>");
            foreach (var s in Ups)
            {
                int days = TransitDays(s, zone);
                DateTime arrival = AddBusinessDays(pickup, days);
                reply.Append("<tnt:ServiceSummary><tnt:Service><tnt:Code>" + UpsTransitCodes[s.Code] + "</tnt:Code><tnt:Description>" + s.Name + "</tnt:Description></tnt:Service>")
                    .Append(s.Ground ? "" : "<tnt:GuaranteedIndicator/>")
                    .Append("<tnt:EstimatedArrival><tnt:Arrival><tnt:Date>" + arrival.ToString("yyyyMMdd", Inv) + "</tnt:Date><tnt:Time>" + (s.Ground ? "230000" : "103000") + "</tnt:Time></tnt:Arrival>")
                    .Append("<tnt:BusinessDaysInTransit>" + days + "</tnt:BusinessDaysInTransit><tnt:DayOfWeek>" + Days[(int)arrival.DayOfWeek] + "</tnt:DayOfWeek></tnt:EstimatedArrival></tnt:ServiceSummary>");
            }
            return reply.Append("</tnt:TransitResponse></tnt:TimeInTransitResponse>" + SoapEnd).ToString();
        }

        // ---- FedEx
        private static string FedexAnswer(XDocument request, string ns)
        {
            string v = ns.Substring(ns.LastIndexOf('/') + 1);
            var reply = new StringBuilder(Soap + "<v:RateReply xmlns:v=\"" + ns + "\">");
            var detail = Descendant(request, "WebAuthenticationDetail");
            if (Value(detail, "Key") == "" || Value(request, "AccountNumber") == "")
                return reply.Append("<v:HighestSeverity>ERROR</v:HighestSeverity><v:Notifications><v:Severity>ERROR</v:Severity><v:Source>prof</v:Source><v:Code>1000</v:Code>" +
                    "<v:Message>Authentication Failed</v:Message></v:Notifications></v:RateReply>" + SoapEnd).ToString();
            var shipment = Descendant(request, "RequestedShipment");
            var items = shipment == null ? new List<XElement>() : shipment.Descendants().Where(e => e.Name.LocalName == "RequestedPackageLineItems").ToList();
            decimal pounds = items.Count > 0 ? items.Sum(i => Number(Value(Descendant(i, "Weight"), "Value")) * Math.Max(1m, Number(Value(i, "GroupPackageCount"))))
                : Number(Value(Descendant(shipment ?? (XContainer)request, "TotalWeight"), "Value"));
            if (Value(Descendant(shipment ?? (XContainer)request, "TotalWeight"), "Units") == "KG" || (items.Count > 0 && Value(Descendant(items[0], "Weight"), "Units") == "KG")) pounds *= 2.20462m;
            var from = Descendant(shipment ?? (XContainer)request, "Shipper");
            var to = Descendant(shipment ?? (XContainer)request, "Recipient");
            int zone = Zone(Value(from, "PostalCode"), Value(to, "PostalCode"), Value(from, "CountryCode") != Value(to, "CountryCode"));
            string asked = Value(shipment ?? (XContainer)request, "ServiceType");
            var services = Fedex.Where(s => asked == "" || s.Code == asked).ToList();
            if (services.Count == 0)
                return reply.Append("<v:HighestSeverity>ERROR</v:HighestSeverity><v:Notifications><v:Severity>ERROR</v:Severity><v:Source>crs</v:Source><v:Code>556</v:Code>" +
                    "<v:Message>There are no valid services available.</v:Message></v:Notifications></v:RateReply>" + SoapEnd).ToString();
            reply.Append("<v:HighestSeverity>SUCCESS</v:HighestSeverity><v:Notifications><v:Severity>SUCCESS</v:Severity><v:Source>crs</v:Source><v:Code>0</v:Code>" +
                "<v:Message>Request was successfully processed.</v:Message></v:Notifications>");
            foreach (var s in services)
            {
                int days = TransitDays(s, zone);
                decimal net = Charge(s, pounds, zone), surcharge = Math.Round(net * 0.1m, 2);
                reply.Append("<v:RateReplyDetails><v:ServiceType>" + s.Code + "</v:ServiceType><v:PackagingType>YOUR_PACKAGING</v:PackagingType>")
                    .Append("<v:DeliveryDayOfWeek>" + Days[(int)AddBusinessDays(DateTime.Today, days).DayOfWeek] + "</v:DeliveryDayOfWeek><v:TransitTime>" + FedexDays[Math.Min(days, 10)] + "</v:TransitTime>")
                    .Append("<v:RatedShipmentDetails><v:ShipmentRateDetail><v:RateType>PAYOR_ACCOUNT_SHIPMENT</v:RateType>")
                    .Append("<v:TotalBaseCharge><v:Currency>USD</v:Currency><v:Amount>" + Money(net - surcharge) + "</v:Amount></v:TotalBaseCharge>")
                    .Append("<v:TotalSurcharges><v:Currency>USD</v:Currency><v:Amount>" + Money(surcharge) + "</v:Amount></v:TotalSurcharges>")
                    .Append("<v:TotalNetCharge><v:Currency>USD</v:Currency><v:Amount>" + Money(net) + "</v:Amount></v:TotalNetCharge>")
                    .Append("</v:ShipmentRateDetail></v:RatedShipmentDetails></v:RateReplyDetails>");
            }
            return reply.Append("</v:RateReply>" + SoapEnd).ToString();
        }

        // ---- USPS
        private static string UspsError(string text)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Number>80040B1A</Number><Description>" + text + "</Description><Source>USPSCOM::DoAuth</Source></Error>";
        }

        private static string UspsAnswer(string api, string xml)
        {
            XDocument request;
            try { request = XDocument.Parse(xml); } catch (System.Xml.XmlException) { return UspsError("Invalid XML document."); }
            if (string.IsNullOrEmpty((string)request.Root.Attribute("USERID"))) return UspsError("Authorization failure.  Perhaps username and/or password is incorrect.");
            if (api == "TrackV2") return UspsTrackAnswer(request);
            if (api == "Verify") return UspsVerifyAnswer(request);
            bool intl = api == "IntlRateV2";
            if (api != "RateV4" && !intl) return UspsError("API " + api + " is not served here.");
            var reply = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + api + "Response>");
            foreach (var package in request.Root.Elements().Where(e => e.Name.LocalName == "Package"))
            {
                decimal pounds = Number(Value(package, "Pounds")) + Number(Value(package, "Ounces")) / 16m;
                string id = (string)package.Attribute("ID") ?? "0";
                if (intl)
                {
                    reply.Append("<Package ID=\"" + id + "\"><Prohibitions></Prohibitions><Restrictions></Restrictions>");
                    foreach (var s in UspsIntl)
                        reply.Append("<Service ID=\"" + s.Code + "\"><Pounds>" + Value(package, "Pounds") + "</Pounds><Ounces>" + Value(package, "Ounces") + "</Ounces>")
                            .Append("<Postage>" + Money(Charge(s, pounds, 8)) + "</Postage><SvcCommitments>" + s.Days + " business days</SvcCommitments>")
                            .Append("<SvcDescription>" + s.Name + "</SvcDescription></Service>");
                    reply.Append("</Package>");
                    continue;
                }
                string from = Value(package, "ZipOrigination"), to = Value(package, "ZipDestination");
                int zone = Zone(from, to, false);
                string asked = Value(package, "Service").ToUpperInvariant();
                var services = Usps.Where(s => asked == "" || asked == "ALL" || asked == "ONLINE" || s.Name.ToUpperInvariant().StartsWith(asked.Replace(" COMMERCIAL", ""), StringComparison.Ordinal)).ToList();
                reply.Append("<Package ID=\"" + id + "\"><ZipOrigination>" + from + "</ZipOrigination><ZipDestination>" + to + "</ZipDestination>")
                    .Append("<Pounds>" + Value(package, "Pounds") + "</Pounds><Ounces>" + Value(package, "Ounces") + "</Ounces><Zone>" + zone + "</Zone>");
                if (services.Count == 0) reply.Append("<Error><Number>-2147219401</Number><Description>Invalid service.</Description></Error>");
                foreach (var s in services)
                    reply.Append("<Postage CLASSID=\"" + s.Code + "\"><MailService>" + s.Name + "</MailService><Rate>" + Money(Charge(s, pounds, zone)) + "</Rate></Postage>");
                reply.Append("</Package>");
            }
            return reply.Append("</" + api + "Response>").ToString();
        }
    }
}
