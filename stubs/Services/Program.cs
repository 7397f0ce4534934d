// Runs the outside-service stand-ins of this folder on 127.0.0.1 until Enter or the process is stopped.
// Usage: mono ServicesStandIn.exe [s3=PORT] [smtp=PORT] [web=PORT] [mail=FOLDER] [printers=NAME,NAME]
//                                 [aim=PORT] [arb=PORT] [cards=PORT] [carriers=PORT]
//   S3:   point AWSSDK.S3 at it with AWS_ENDPOINT_URL_S3=http://127.0.0.1:PORT (plus any AWS_ACCESS_KEY_ID/AWS_SECRET_ACCESS_KEY)
//   web:  PrintNode, OAuth token, Gmail, Outlook REST, Authorize.Net XML API (tenant billing), Growsumo, at http://127.0.0.1:PORT
//         (appSettings PrintNodeApiUrl, GmailApiBaseUri, AuthorizeNetSandboxUrl / AuthorizeNetProductionUrl point at it)
//   card gateways (006 Icharge/Echeck/Recurringbilling): aim = Authorize.Net AIM at /gateway/transact.dll, arb = Authorize.Net
//         ARB at /xml/v1/request.api, cards = PayflowPro / USAePay / QBMS / BluePay at /payflowpro, /usaepay, /qbms, /bluepay
//         (a payment gateway's Emulator URL points at it); merchant login "merchant", key "secret"
//   carriers: FedEx rate + track, UPS Rate + TimeInTransit + Track + XAV, USPS RateV4 / IntlRateV2 / TrackV2 / Verify (company preferences FedExAPIServer, UPSAPIServer,
//         UPSAPITimeServer, USPSAPIServer point at it)
//   SMTP: set the company's EmailSetting SmtpHost=127.0.0.1, SmtpPort=PORT, SSL off; messages land in FOLDER as .eml files
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Stubs.Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var opt = args.Where(a => a.Contains("=")).ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1));
            var running = new List<IDisposable>();
            string v;
            if (opt.TryGetValue("s3", out v)) { var s = new S3StandIn(int.Parse(v)); s.Start(); running.Add(s); Console.WriteLine("S3 stand-in on " + s.Endpoint); }
            if (opt.TryGetValue("smtp", out v))
            {
                string folder;
                var s = new SmtpStandIn(int.Parse(v), opt.TryGetValue("mail", out folder) ? folder : "mail");
                s.Start(); running.Add(s); Console.WriteLine("SMTP stand-in on 127.0.0.1:" + s.Port + ", messages in " + s.Folder);
            }
            if (opt.TryGetValue("web", out v))
            {
                string folder, printers;
                var s = new WebStandIn(int.Parse(v), opt.TryGetValue("mail", out folder) ? folder : "mail",
                    (opt.TryGetValue("printers", out printers) ? printers : "PDF").Split(','));
                s.Start(); running.Add(s); Console.WriteLine("PrintNode/OAuth/Gmail/Outlook/Authorize.Net/Growsumo stand-in on " + s.Endpoint);
            }
            if (opt.TryGetValue("aim", out v)) { var s = new AimGatewayStandIn(int.Parse(v)); s.Start(); running.Add(s); Console.WriteLine("Authorize.Net AIM stand-in at " + s.Url); }
            if (opt.TryGetValue("arb", out v)) { var s = new ArbGatewayStandIn(int.Parse(v)); s.Start(); running.Add(s); Console.WriteLine("Authorize.Net ARB stand-in at " + s.Url); }
            if (opt.TryGetValue("cards", out v)) { var s = new CardGatewayStandIn(int.Parse(v)); s.Start(); running.Add(s); Console.WriteLine("PayflowPro/USAePay/QBMS/BluePay stand-in on " + s.Endpoint); }
            if (opt.TryGetValue("carriers", out v)) { var s = new CarrierStandIn(int.Parse(v)); s.Start(); running.Add(s); Console.WriteLine("FedEx/UPS/USPS rate, tracking and address stand-in on " + s.Endpoint); }
            if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
            Console.ReadLine();
            running.ForEach(r => r.Dispose());
        }
    }
}
