// Stand-in for the card gateways 002's PaymentGatewayTypeEnum names besides Authorize.Net: PayflowPro
// (payflowpro.paypal.com), USAePay (www.usaepay.com/gate.php), QuickBooks Merchant Services
// (merchantaccount.quickbooks.com) and BluePay (secure.bluepay.com/interfaces/bp20post), one path each:
// /payflowpro, /usaepay, /qbms, /bluepay. It reads the card number (Luhn check) or bank routing number (ABA check
// digit) and the amount from the request in that gateway's own fields, approves amounts up to 1000.00 (a capture, refund or
// void when it refers to a transaction this stand-in approved), and answers in
// the gateway's format with its own success marker (RESULT=0, UMstatus=Approved, statusCode="0", STATUS=1).
// Reached through the gateway URL (Icharge/Echeck GatewayURL; in 002 the PaymentGateway's EmulatorURL).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs.Services
{
    public sealed class CardGatewayStandIn : HttpStandIn
    {
        public enum Format { PayflowPro, USAePay, Qbms, BluePay }

        private int _nextTransaction = 5000;
        private readonly System.Collections.Generic.HashSet<string> _approved = new System.Collections.Generic.HashSet<string>();
        private readonly Format _format;
        public string LastBody = "";

        /// <summary>Serves every format, each on its own path.</summary>
        public CardGatewayStandIn(int port) : base(port) { }

        /// <summary>Started on a free 127.0.0.1 port (for a test); Url names the format's path.</summary>
        public CardGatewayStandIn(Format format) : base(FreePort()) { _format = format; Start(); }

        public string Url { get { return UrlOf(_format); } }

        public string UrlOf(Format format) { return Endpoint + "/" + format.ToString().ToLowerInvariant(); }

        protected override void Handle(HttpListenerContext ctx)
        {
            Format format;
            if (!Enum.TryParse(ctx.Request.Url.AbsolutePath.Trim('/'), true, out format))
            {
                SendText(ctx, 404, "text/plain", "No gateway at " + ctx.Request.Url.AbsolutePath);
                return;
            }
            string body = Encoding.UTF8.GetString(ReadBody(ctx.Request));
            LastBody = body;
            SendText(ctx, 200, format == Format.Qbms ? "application/x-qbmsxml" : "text/plain", Answer(format, body));
        }

        private static string Tag(string body, string name)
        {
            Match match = Regex.Match(body, "<" + name + ">([^<]*)</" + name + ">");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The amount, card number, bank routing number and (capture, refund, void) the earlier transaction of the
        /// request, in the gateway's fields.</summary>
        private static string[] Read(Format format, string body)
        {
            if (format == Format.Qbms)
                return new[] { Tag(body, "Amount"), Tag(body, "CreditCardNumber"), null, Tag(body, "CreditCardNumber") == null ? Tag(body, "CreditCardTransID") : null };
            NameValueCollection form = System.Web.HttpUtility.ParseQueryString(body);
            switch (format)
            {
                case Format.PayflowPro:  // a check (TENDER=K) carries routing + account number in MICR
                    string micr = form["MICR"] ?? "";
                    return new[] { form["AMT"], form["ACCT"], form["TENDER"] == "K" ? micr.Substring(0, Math.Min(9, micr.Length)) : null, form["ORIGID"] };
                case Format.USAePay:
                    string command = (form["UMcommand"] ?? "sale").ToLowerInvariant();
                    bool followUp = command == "capture" || command == "refund" || command == "void" || command == "creditvoid";
                    return new[] { form["UMamount"], form["UMcard"], form["UMrouting"], followUp ? form["UMrefNum"] : null };
                default:  // ACH: PAYMENT_ACCOUNT = type:routing:account
                    string[] account = (form["PAYMENT_ACCOUNT"] ?? "").Split(':');
                    bool ach = form["PAYMENT_TYPE"] == "ACH";
                    return new[] { form["AMOUNT"], ach ? null : form["PAYMENT_ACCOUNT"], ach ? (account.Length == 3 ? account[1] : "") : null, form["MASTER_ID"] };
            }
        }

        private string Answer(Format format, string body)
        {
            string[] read = Read(format, body);
            bool accountValid, approve;
            if (!string.IsNullOrEmpty(read[3]))  // capture, refund or void of a transaction this gateway approved
            {
                lock (_approved) accountValid = _approved.Contains(read[3]);
                approve = accountValid && (string.IsNullOrEmpty(read[0]) || CardRules.Approves(read[0]));
            }
            else
            {
                accountValid = read[2] != null ? CardRules.AbaValid(read[2]) : read[1] == null || CardRules.LuhnValid(read[1]);
                approve = accountValid && CardRules.Approves(read[0]);
            }
            string reason = !accountValid ? (string.IsNullOrEmpty(read[3]) ? "Invalid account number" : "Original transaction not found") : "Declined";
            string id = (Interlocked.Increment(ref _nextTransaction) - 1).ToString(CultureInfo.InvariantCulture);
            if (approve) lock (_approved) _approved.Add(format == Format.PayflowPro ? "V" + id : format == Format.Qbms ? "Q" + id : id);
            string qbmsReply = Regex.Match(body, @"<(CustomerCreditCard\w*Rq)>").Groups[1].Value.Replace("Rq", "Rs");
            if (qbmsReply == "") qbmsReply = "CustomerCreditCardChargeRs";
            switch (format)
            {
                case Format.PayflowPro:
                    return approve ? "RESULT=0&PNREF=V" + id + "&RESPMSG=Approved&AUTHCODE=P" + id : "RESULT=" + (accountValid ? "12" : "23") + "&PNREF=V" + id + "&RESPMSG=" + reason;
                case Format.USAePay:
                    return approve ? "UMversion=2.9&UMstatus=Approved&UMauthCode=U" + id + "&UMrefNum=" + id + "&UMresult=A"
                        : "UMversion=2.9&UMstatus=Declined&UMerror=" + Uri.EscapeDataString(reason) + "&UMrefNum=" + id + "&UMresult=D";
                case Format.Qbms:
                    return "<?xml version=\"1.0\"?><QBMSXML><QBMSXMLMsgsRs><" + qbmsReply + " statusCode=\"" + (approve ? "0" : accountValid ? "10401" : "10301")
                        + "\" statusMessage=\"" + (approve ? "Status OK" : reason) + "\"><CreditCardTransID>Q" + id + "</CreditCardTransID>"
                        + (approve ? "<AuthorizationCode>Q" + id + "</AuthorizationCode>" : "") + "</" + qbmsReply + "></QBMSXMLMsgsRs></QBMSXML>";
                default:
                    return approve ? "STATUS=1&MESSAGE=Approved&TRANS_ID=" + id + "&AUTH_CODE=B" + id : "STATUS=0&MESSAGE=" + Uri.EscapeDataString(reason) + "&TRANS_ID=" + id;
            }
        }
    }
}
