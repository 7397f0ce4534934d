// Tracking and address validation of the carrier stand-in (CarrierStandIn.cs): UPS XOLTWS Track v2.0 and XAV v1.0, the FedEx
// web services TrackRequest (track/v*), USPS Web Tools TrackV2 (field or summary request) and Verify. A tracking number is
// known when its check digit holds (UPS 1Z: mod 10; FedEx 12 digits: mod 11 with weights 1,3,7, 15 digits: mod 10; USPS 20
// or 22 digits: mod 10 with weights 3,1, S10 international: mod 11); its history is computed from the number: origin and
// destination hub, business days since pickup, the service's transit days (UPS from the service code in the number), dated
// back from today, newest event first, delivered once the transit days have passed. An address is answered as sent,
// normalised (upper case, street words abbreviated, ZIP+4 from the ZIP and the house number); a missing city or ZIP is the
// carrier's error, a street without a house number is not found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Stubs.Services
{
    public sealed partial class CarrierStandIn
    {
        private sealed class Hub
        {
            public string City, State, Zip;
            public Hub(string city, string state, string zip) { City = city; State = state; Zip = zip; }
        }

        private static readonly Hub[] Hubs =
        {
            new Hub("CHICAGO", "IL", "60666"), new Hub("ATLANTA", "GA", "30320"), new Hub("DALLAS", "TX", "75261"), new Hub("MEMPHIS", "TN", "38118"),
            new Hub("LOUISVILLE", "KY", "40209"), new Hub("DENVER", "CO", "80249"), new Hub("NEWARK", "NJ", "07114"), new Hub("ONTARIO", "CA", "91761")
        };

        /// <summary>One scan of a package: its step (0 picked up, 1 departed, 2 arrived, 3 out for delivery, 4 delivered), time and hub.</summary>
        private sealed class Scan
        {
            public int Step; public DateTime At; public Hub Hub;
            public Scan(int step, DateTime at, Hub hub) { Step = step; At = at; Hub = hub; }
        }

        /// <summary>A known package's history computed from its number and transit days.</summary>
        private sealed class History
        {
            public Hub Origin, Destination; public DateTime Pickup, Due; public bool Delivered; public List<Scan> Scans = new List<Scan>();
        }

        private static readonly string[] UpsSteps = { "PICKUP SCAN", "DEPARTURE SCAN", "ARRIVAL SCAN", "OUT FOR DELIVERY", "DELIVERED" };
        private static readonly string[] UpsStepTypes = { "P", "I", "I", "I", "D" }, UpsStepCodes = { "PU", "DP", "AR", "OT", "KB" };
        private static readonly string[] FedexSteps = { "Picked up", "Departed FedEx location", "Arrived at FedEx location", "On FedEx vehicle for delivery", "Delivered" };
        private static readonly string[] FedexStepTypes = { "PU", "DP", "AR", "OD", "DL" };
        private static readonly string[] UspsSteps = { "Accepted at USPS Origin Facility", "Departed USPS Regional Facility", "Arrived at USPS Regional Facility", "Out for Delivery", "Delivered, In/At Mailbox" };
        private static readonly string[] UspsStepCodes = { "OA", "EF", "10", "OF", "01" };

        // ---- tracking numbers
        private static int Digit(char c) { return c >= '0' && c <= '9' ? c - '0' : -1; }

        /// <summary>UPS 1Z number: shipper (6), service (2), package (7), check digit = mod 10 of the 15 characters after 1Z (letters (c - 63) % 10, every second one doubled).</summary>
        private static bool UpsNumberValid(string n)
        {
            if (n.Length != 18 || !n.StartsWith("1Z", StringComparison.Ordinal)) return false;
            int sum = 0;
            for (int i = 2; i < 17; i++)
            {
                int v = char.IsLetter(n[i]) ? (n[i] - 63) % 10 : Digit(n[i]);
                if (v < 0) return false;
                sum += (i - 2) % 2 == 0 ? v : 2 * v;
            }
            return Digit(n[17]) == (10 - sum % 10) % 10;
        }

        /// <summary>Mod 10 with weights 3,1 from the right (USPS IMpb, FedEx Ground 15 digits).</summary>
        private static bool Mod10Valid(string n)
        {
            if (n.Length < 2 || n.Any(c => Digit(c) < 0)) return false;
            int sum = 0;
            for (int i = n.Length - 2, w = 3; i >= 0; i--, w = 4 - w) sum += w * Digit(n[i]);
            return Digit(n[n.Length - 1]) == (10 - sum % 10) % 10;
        }

        /// <summary>FedEx Express 12 digits: weights 1,3,7 from the right over the first 11, sum mod 11 (10 counts as 0).</summary>
        private static bool FedexNumberValid(string n)
        {
            if (n.Length == 15) return Mod10Valid(n);
            if (n.Length != 12 || n.Any(c => Digit(c) < 0)) return false;
            int[] weights = { 1, 3, 7 };
            int sum = 0;
            for (int i = 10, k = 0; i >= 0; i--, k++) sum += weights[k % 3] * Digit(n[i]);
            return Digit(n[11]) == sum % 11 % 10;
        }

        /// <summary>USPS: 20 or 22 digits (mod 10), or S10 international (two letters, 8 digits, check digit mod 11, country).</summary>
        private static bool UspsNumberValid(string n)
        {
            if (n.Length == 20 || n.Length == 22) return Mod10Valid(n);
            if (n.Length != 13 || !char.IsLetter(n[0]) || !char.IsLetter(n[1]) || !char.IsLetter(n[11]) || !char.IsLetter(n[12])) return false;
            int[] weights = { 8, 6, 4, 2, 3, 5, 9, 7 };
            int sum = 0;
            for (int i = 0; i < 8; i++) { if (Digit(n[2 + i]) < 0) return false; sum += weights[i] * Digit(n[2 + i]); }
            int check = 11 - sum % 11;
            return Digit(n[10]) == (check == 10 ? 0 : check == 11 ? 5 : check);
        }

        private static DateTime BusinessDaysBack(DateTime day, int days)
        {
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(-1);
            while (days > 0) { day = day.AddDays(-1); if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday) days--; }
            return day;
        }

        /// <summary>The package's history: hubs and days since pickup (0..5) from an FNV hash of the number, transit days of the
        /// service between the hubs' zone; pickup and departure on the pickup day, arrival on the day before the last transit
        /// day (or the next day), out for delivery and delivered on it; scans up to today.</summary>
        private static History Track(string number, Service service)
        {
            uint hash = 2166136261;
            foreach (char c in number) hash = (hash ^ c) * 16777619;
            var h = new History { Origin = Hubs[hash % 8] };
            h.Destination = Hubs[(hash % 8 + 1 + hash / 8 % 7) % 8];
            int transitDays = TransitDays(service, Zone(h.Origin.Zip, h.Destination.Zip, false));
            int elapsed = (int)(hash / 64 % 6);
            h.Pickup = BusinessDaysBack(DateTime.Today, elapsed);
            h.Due = AddBusinessDays(h.Pickup, transitDays);
            h.Delivered = elapsed >= transitDays;
            DateTime arrival = AddBusinessDays(h.Pickup, Math.Max(1, transitDays - 1));
            var all = new[]
            {
                new Scan(0, h.Pickup.AddHours(17).AddMinutes(30), h.Origin), new Scan(1, h.Pickup.AddHours(21).AddMinutes(40), h.Origin),
                new Scan(2, arrival.AddHours(4).AddMinutes(15), h.Destination), new Scan(3, h.Due.AddHours(8).AddMinutes(5), h.Destination),
                new Scan(4, h.Due.AddHours(14).AddMinutes(20), h.Destination)
            };
            h.Scans = all.Where(s => s.At.Date <= DateTime.Today && (s.Step < 3 || h.Delivered)).OrderByDescending(s => s.At).ToList();
            return h;
        }

        // ---- UPS Track
        private static string UpsTrackAnswer(XDocument request)
        {
            if (Value(request, "AccessLicenseNumber") == "" || Value(request, "Username") == "") return UpsFault("250003", "Invalid Access License number");
            string number = Value(request, "InquiryNumber").ToUpperInvariant();
            if (number == "") return UpsFault("151044", "No tracking information available");
            if (!UpsNumberValid(number)) return UpsFault("151018", "Invalid tracking number");
            var service = Ups.FirstOrDefault(s => s.Code == number.Substring(8, 2)) ?? Ups[0];
            var h = Track(number, service);
            var reply = new StringBuilder(Soap + "<trk:TrackResponse xmlns:trk=\"http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0\">" + UpsResponseStatus())
                .Append("<trk:Shipment><trk:InquiryNumber><trk:Code>01</trk:Code><trk:Description>ShipmentIdentificationNumber</trk:Description><trk:Value>" + number + "</trk:Value></trk:InquiryNumber>")
                .Append("<trk:ShipperNumber>" + number.Substring(2, 6) + "</trk:ShipperNumber>")
                .Append(UpsShipmentAddress("01", "Shipper Address", h.Origin)).Append(UpsShipmentAddress("02", "ShipTo Address", h.Destination))
                .Append("<trk:Service><trk:Code>" + service.Code + "</trk:Code><trk:Description>" + service.Name.ToUpperInvariant() + "</trk:Description></trk:Service>")
                .Append("<trk:PickupDate>" + h.Pickup.ToString("yyyyMMdd", Inv) + "</trk:PickupDate>")
                .Append(h.Delivered ? "" : "<trk:DeliveryDetail><trk:Type><trk:Code>03</trk:Code><trk:Description>Scheduled Delivery</trk:Description></trk:Type><trk:Date>" + h.Due.ToString("yyyyMMdd", Inv) + "</trk:Date></trk:DeliveryDetail>")
                .Append("<trk:Package><trk:TrackingNumber>" + number + "</trk:TrackingNumber>");
            foreach (var s in h.Scans)
                reply.Append("<trk:Activity><trk:ActivityLocation><trk:Address><trk:City>" + s.Hub.City + "</trk:City><trk:StateProvinceCode>" + s.Hub.State + "</trk:StateProvinceCode>")
                    .Append("<trk:PostalCode>" + s.Hub.Zip + "</trk:PostalCode><trk:CountryCode>US</trk:CountryCode></trk:Address>" + (s.Step == 4 ? "<trk:Description>FRONT DOOR</trk:Description>" : "") + "</trk:ActivityLocation>")
                    .Append("<trk:Status><trk:Type>" + UpsStepTypes[s.Step] + "</trk:Type><trk:Description>" + UpsSteps[s.Step] + "</trk:Description><trk:Code>" + UpsStepCodes[s.Step] + "</trk:Code></trk:Status>")
                    .Append("<trk:Date>" + s.At.ToString("yyyyMMdd", Inv) + "</trk:Date><trk:Time>" + s.At.ToString("HHmmss", Inv) + "</trk:Time></trk:Activity>");
            return reply.Append("</trk:Package></trk:Shipment></trk:TrackResponse>" + SoapEnd).ToString();
        }

        private static string UpsShipmentAddress(string code, string description, Hub hub)
        {
            return "<trk:ShipmentAddress><trk:Type><trk:Code>" + code + "</trk:Code><trk:Description>" + description + "</trk:Description></trk:Type><trk:Address>" +
                "<trk:City>" + hub.City + "</trk:City><trk:StateProvinceCode>" + hub.State + "</trk:StateProvinceCode><trk:PostalCode>" + hub.Zip + "</trk:PostalCode>" +
                "<trk:CountryCode>US</trk:CountryCode></trk:Address></trk:ShipmentAddress>";
        }

        // ---- FedEx Track
        private static string FedexTrackAnswer(XDocument request, string ns)
        {
            var reply = new StringBuilder(Soap + "<v:TrackReply xmlns:v=\"" + ns + "\">");
            string number = Value(Descendant(request, "PackageIdentifier"), "Value");
            string error = Value(Descendant(request, "WebAuthenticationDetail"), "Key") == "" || Value(request, "AccountNumber") == "" ? "1000|prof|Authentication Failed"
                : !FedexNumberValid(number) ? "9040|trck|This tracking number cannot be found. Please check the number or contact the sender." : null;
            if (error != null)
                return reply.Append("<v:HighestSeverity>ERROR</v:HighestSeverity><v:Notifications><v:Severity>ERROR</v:Severity><v:Source>" + error.Split('|')[1] + "</v:Source>" +
                    "<v:Code>" + error.Split('|')[0] + "</v:Code><v:Message>" + error.Split('|')[2] + "</v:Message></v:Notifications></v:TrackReply>" + SoapEnd).ToString();
            bool ground = number.Length == 15;
            var service = ground ? Fedex[0] : Fedex[1];
            var h = Track(number, service);
            reply.Append("<v:HighestSeverity>SUCCESS</v:HighestSeverity><v:Notifications><v:Severity>SUCCESS</v:Severity><v:Source>trck</v:Source><v:Code>0</v:Code>")
                .Append("<v:Message>Request was successfully processed.</v:Message></v:Notifications><v:TrackDetails>")
                .Append("<v:TrackingNumber>" + number + "</v:TrackingNumber><v:StatusCode>" + (h.Delivered ? "DL" : "IT") + "</v:StatusCode>")
                .Append("<v:StatusDescription>" + (h.Delivered ? "Delivered" : "In transit") + "</v:StatusDescription><v:CarrierCode>" + (ground ? "FDXG" : "FDXE") + "</v:CarrierCode>")
                .Append("<v:ServiceInfo>" + service.Name + "</v:ServiceInfo><v:PackageCount>1</v:PackageCount><v:ShipTimestamp>" + FedexStamp(h.Scans.Last().At) + "</v:ShipTimestamp>")
                .Append(FedexAddress("OriginLocationAddress", h.Origin)).Append(FedexAddress("DestinationAddress", h.Destination))
                .Append(h.Delivered ? "<v:ActualDeliveryTimestamp>" + FedexStamp(h.Scans[0].At) + "</v:ActualDeliveryTimestamp>"
                    : "<v:EstimatedDeliveryTimestamp>" + FedexStamp(h.Due.AddHours(16).AddMinutes(30)) + "</v:EstimatedDeliveryTimestamp>");
            foreach (var s in h.Scans)
                reply.Append("<v:Events><v:Timestamp>" + FedexStamp(s.At) + "</v:Timestamp><v:EventType>" + FedexStepTypes[s.Step] + "</v:EventType>")
                    .Append("<v:EventDescription>" + FedexSteps[s.Step] + "</v:EventDescription>" + FedexAddress("Address", s.Hub) + "</v:Events>");
            return reply.Append("</v:TrackDetails></v:TrackReply>" + SoapEnd).ToString();
        }

        private static string FedexStamp(DateTime at) { return at.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv) + "-06:00"; }

        private static string FedexAddress(string tag, Hub hub)
        {
            return "<v:" + tag + "><v:City>" + hub.City + "</v:City><v:StateOrProvinceCode>" + hub.State + "</v:StateOrProvinceCode><v:PostalCode>" + hub.Zip +
                "</v:PostalCode><v:CountryCode>US</v:CountryCode><v:Residential>false</v:Residential></v:" + tag + ">";
        }

        // ---- USPS TrackV2 (TrackFieldRequest: one element per field; TrackRequest: one text line per event)
        private static string UspsTrackAnswer(XDocument request)
        {
            bool fields = request.Root.Name.LocalName == "TrackFieldRequest";
            var reply = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><TrackResponse>");
            foreach (var id in request.Root.Elements().Where(e => e.Name.LocalName == "TrackID"))
            {
                string number = ((string)id.Attribute("ID") ?? "").Trim().ToUpperInvariant();
                reply.Append("<TrackInfo ID=\"" + System.Security.SecurityElement.Escape(number) + "\">");
                if (!UspsNumberValid(number))
                {
                    reply.Append("<Error><Number>-2147219302</Number><Description>The Postal Service could not locate the tracking information for your request. " +
                        "Please verify your tracking number and try again later.</Description></Error></TrackInfo>");
                    continue;
                }
                var h = Track(number, number.Length == 13 ? UspsIntl[1] : Usps[0]);
                for (int i = 0; i < h.Scans.Count; i++)
                {
                    var s = h.Scans[i];
                    string tag = i == 0 ? "TrackSummary" : "TrackDetail", date = s.At.ToString("MMMM d, yyyy", Inv), time = s.At.ToString("h:mm tt", Inv).ToLowerInvariant();
                    if (fields)
                        reply.Append("<" + tag + "><EventTime>" + time + "</EventTime><EventDate>" + date + "</EventDate><Event>" + UspsSteps[s.Step] + "</Event>")
                            .Append("<EventCity>" + s.Hub.City + "</EventCity><EventState>" + s.Hub.State + "</EventState><EventZIPCode>" + s.Hub.Zip + "</EventZIPCode>")
                            .Append("<EventCountry/><FirmName/><Name/><AuthorizedAgent>false</AuthorizedAgent><EventCode>" + UspsStepCodes[s.Step] + "</EventCode></" + tag + ">");
                    else if (i == 0)
                        reply.Append("<TrackSummary>Your item " + (s.Step == 4 ? "was delivered" : "had the status " + UspsSteps[s.Step]) + " at " + time + " on " + date +
                            " in " + s.Hub.City + ", " + s.Hub.State + " " + s.Hub.Zip + ".</TrackSummary>");
                    else
                        reply.Append("<TrackDetail>" + UspsSteps[s.Step] + ", " + date + ", " + time + ", " + s.Hub.City + ", " + s.Hub.State + " " + s.Hub.Zip + "</TrackDetail>");
                }
                reply.Append("</TrackInfo>");
            }
            return reply.Append("</TrackResponse>").ToString();
        }

        // ---- addresses
        private static readonly Dictionary<string, string> StreetWords = new Dictionary<string, string>
        {
            { "STREET", "ST" }, { "AVENUE", "AVE" }, { "ROAD", "RD" }, { "DRIVE", "DR" }, { "LANE", "LN" }, { "BOULEVARD", "BLVD" }, { "COURT", "CT" },
            { "PLACE", "PL" }, { "PARKWAY", "PKWY" }, { "HIGHWAY", "HWY" }, { "CIRCLE", "CIR" }, { "TERRACE", "TER" }, { "SUITE", "STE" },
            { "APARTMENT", "APT" }, { "FLOOR", "FL" }, { "NORTH", "N" }, { "SOUTH", "S" }, { "EAST", "E" }, { "WEST", "W" },
            { "NORTHEAST", "NE" }, { "NORTHWEST", "NW" }, { "SOUTHEAST", "SE" }, { "SOUTHWEST", "SW" }
        };

        /// <summary>Upper case, without punctuation, single spaces, street words abbreviated as the postal services print them.</summary>
        private static string AddressLine(string line)
        {
            string s;
            return string.Join(" ", Regex.Replace(line.ToUpperInvariant(), "[.,]", " ").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => StreetWords.TryGetValue(w, out s) ? s : w));
        }

        /// <summary>The ZIP+4 add-on of a street address: from the 5-digit ZIP and the house number (its block of 100).</summary>
        private static string Zip4(string zip5, string street)
        {
            string digits = Regex.Match(street, "^[0-9]{1,6}").Value;
            int house = digits == "" ? 0 : int.Parse(digits, Inv);
            return ((int.Parse(zip5, Inv) * 37 + house / 100 * 11 + (house % 2) * 5) % 9999 + 1).ToString("0000", Inv);
        }

        /// <summary>Why an address can't be matched (null when it can): "city", "zip" or "street".</summary>
        private static string AddressFault(string street, string city, string zip5)
        {
            if (city.Trim() == "") return "city";
            if (!Regex.IsMatch(zip5, "^[0-9]{5}$")) return "zip";
            return Regex.IsMatch(street, "^[0-9]+ +[A-Z0-9]") ? null : "street";
        }

        private static string UspsVerifyAnswer(XDocument request)
        {
            var reply = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><AddressValidateResponse>");
            foreach (var a in request.Root.Elements().Where(e => e.Name.LocalName == "Address"))
            {
                string firm = Value(a, "FirmName").ToUpperInvariant(), unit = AddressLine(Value(a, "Address1")), street = AddressLine(Value(a, "Address2"));
                string city = Value(a, "City").ToUpperInvariant(), zip5 = Value(a, "Zip5");
                reply.Append("<Address ID=\"" + ((string)a.Attribute("ID") ?? "0") + "\">");
                switch (AddressFault(street, city, zip5))
                {
                    case "city": reply.Append("<Error><Number>-2147219400</Number><Source>clsAMS</Source><Description>Invalid City.  </Description></Error>"); break;
                    case "zip": reply.Append("<Error><Number>-2147219399</Number><Source>clsAMS</Source><Description>Invalid Zip Code.  </Description></Error>"); break;
                    case "street": reply.Append("<Error><Number>-2147219401</Number><Source>clsAMS</Source><Description>Address Not Found.  </Description></Error>"); break;
                    default:
                        reply.Append(firm == "" ? "" : "<FirmName>" + firm + "</FirmName>").Append(unit == "" ? "" : "<Address1>" + unit + "</Address1>")
                            .Append("<Address2>" + street + "</Address2><City>" + city + "</City><State>" + Value(a, "State").ToUpperInvariant() + "</State>")
                            .Append("<Zip5>" + zip5 + "</Zip5><Zip4>" + Zip4(zip5, street) + "</Zip4>");
                        break;
                }
                reply.Append("</Address>");
            }
            return reply.Append("</AddressValidateResponse>").ToString();
        }

        // ---- UPS XAV (street level): a fault for a missing city or postal code, no candidate for a street without a house
        // number, else the normalised address (classified commercial when a suite or floor is named, else residential)
        private static string UpsXavAnswer(XDocument request)
        {
            if (Value(request, "AccessLicenseNumber") == "" || Value(request, "Username") == "") return UpsFault("250003", "Invalid Access License number");
            var key = Descendant(request, "AddressKeyFormat");
            var lines = key == null ? new List<string>() : key.Elements().Where(e => e.Name.LocalName == "AddressLine").Select(e => AddressLine(e.Value)).Where(l => l != "").ToList();
            string street = lines.FirstOrDefault(l => char.IsDigit(l[0])) ?? lines.FirstOrDefault() ?? "";
            string city = Value(key, "PoliticalDivision2").ToUpperInvariant(), zip5 = Value(key, "PostcodePrimaryLow");
            string fault = AddressFault(street, city, zip5);
            if (fault == "city") return UpsFault("264005", "Missing or invalid City");
            if (fault == "zip") return UpsFault("264006", "Missing or invalid Postal Code");
            var reply = new StringBuilder(Soap + "<xav:XAVResponse xmlns:xav=\"http://www.ups.com/XMLSchema/XOLTWS/xav/v1.0\">" + UpsResponseStatus());
            if (fault == "street") return reply.Append("<xav:NoCandidatesIndicator/></xav:XAVResponse>" + SoapEnd).ToString();
            bool commercial = lines.Any(l => Regex.IsMatch(l, "^(STE|FL) "));
            string option = Value(request, "RequestOption"), classification = "<xav:AddressClassification><xav:Code>" + (commercial ? "1" : "2") +
                "</xav:Code><xav:Description>" + (commercial ? "Commercial" : "Residential") + "</xav:Description></xav:AddressClassification>";
            reply.Append("<xav:ValidAddressIndicator/>").Append(option == "1" ? "" : classification)
                .Append("<xav:Candidate>" + (option == "1" ? "" : classification) + "<xav:AddressKeyFormat><xav:AddressLine>" + street + "</xav:AddressLine>");
            foreach (var l in lines.Where(l => l != street)) reply.Append("<xav:AddressLine>" + l + "</xav:AddressLine>");
            string zip4 = Zip4(zip5, street), state = Value(key, "PoliticalDivision1").ToUpperInvariant();
            reply.Append("<xav:PoliticalDivision2>" + city + "</xav:PoliticalDivision2><xav:PoliticalDivision1>" + state + "</xav:PoliticalDivision1>")
                .Append("<xav:PostcodePrimaryLow>" + zip5 + "</xav:PostcodePrimaryLow><xav:PostcodeExtendedLow>" + zip4 + "</xav:PostcodeExtendedLow>")
                .Append("<xav:Region>" + city + " " + state + " " + zip5 + "-" + zip4 + "</xav:Region><xav:CountryCode>US</xav:CountryCode></xav:AddressKeyFormat></xav:Candidate>");
            return reply.Append("</xav:XAVResponse>" + SoapEnd).ToString();
        }
    }
}
