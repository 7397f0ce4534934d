// Stand-in for the Authorize.Net AIM card gateway (secure.authorize.net/gateway/transact.dll): form POST in, delimited
// answer out, for cards (sale, auth, capture, credit, void) and eCheck debits. It checks the merchant credentials
// (login "merchant", key "secret"), the card number (Luhn) or bank routing number (ABA check digit), declines amounts
// over 1000.00, honours the delimiter and encapsulation the request asks for, and answers in the AIM layout: code,
// subcode, reason code, text, approval code, AVS, transaction id, invoice, ..., amount at 9.
// Reached through the gateway URL (Icharge/Echeck GatewayURL; in 002 the PaymentGateway's EmulatorURL).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.Services
{
    public sealed class AimGatewayStandIn : HttpStandIn
    {
        private int _nextTransaction = 1000;
        public NameValueCollection LastRequest;
        public int Requests;

        public AimGatewayStandIn(int port) : base(port) { }

        /// <summary>Started on a free 127.0.0.1 port (for a test).</summary>
        public AimGatewayStandIn() : base(FreePort()) { Start(); }

        public string Url { get { return Endpoint + "/gateway/transact.dll"; } }

        protected override void Handle(HttpListenerContext ctx)
        {
            NameValueCollection form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(ReadBody(ctx.Request)));
            LastRequest = form;
            Interlocked.Increment(ref Requests);
            SendText(ctx, 200, "text/plain", Answer(form));
        }

        private string Answer(NameValueCollection form)
        {
            string[] fields = new string[40];
            for (int i = 0; i < fields.Length; i++) fields[i] = "";
            fields[7] = form["x_invoice_num"] ?? "";
            fields[9] = form["x_amount"] ?? "";
            string type = (form["x_type"] ?? "AUTH_CAPTURE").ToUpperInvariant();
            bool followUp = type == "VOID" || type == "PRIOR_AUTH_CAPTURE" || type == "CREDIT";
            decimal amount;
            if (form["x_login"] != "merchant" || form["x_tran_key"] != "secret") Set(fields, "3", "13", "The merchant login ID or password is invalid.");
            else if (followUp && string.IsNullOrEmpty(form["x_trans_id"])) Set(fields, "3", "33", "x_trans_id is required.");
            else if (!followUp && form["x_bank_aba_code"] != null && !CardRules.AbaValid(form["x_bank_aba_code"])) Set(fields, "3", "9", "The ABA code is invalid.");
            else if (!followUp && form["x_bank_aba_code"] == null && !CardRules.LuhnValid(form["x_card_num"])) Set(fields, "3", "6", "The credit card number is invalid.");
            else if (type != "VOID" && !decimal.TryParse(form["x_amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount)) Set(fields, "3", "5", "A valid amount is required.");
            else if (type != "VOID" && !CardRules.Approves(form["x_amount"])) Set(fields, "2", "2", "This transaction has been declined.");
            else
            {
                Set(fields, "1", "1", "This transaction has been approved.");
                int id = Interlocked.Increment(ref _nextTransaction) - 1;
                fields[4] = "A" + id;
                fields[5] = "P";
                fields[6] = followUp ? form["x_trans_id"] : id.ToString(CultureInfo.InvariantCulture);
            }
            string delimiter = form["x_delim_char"] ?? form["x_ADC_Delim_Character"] ?? ",";
            string encapsulation = form["x_encap_char"] ?? "";
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < fields.Length; i++) line.Append(i > 0 ? delimiter : "").Append(encapsulation).Append(fields[i]).Append(encapsulation);
            return line.ToString();
        }

        private static void Set(string[] fields, string code, string reason, string text)
        {
            fields[0] = code; fields[1] = "1"; fields[2] = reason; fields[3] = text;
        }
    }

    /// <summary>The approval rules all card-gateway stand-ins share: a card number must pass the Luhn check, a bank
    /// routing number the ABA check digit, and an amount is approved up to 1000.00.</summary>
    public static class CardRules
    {
        public const decimal Limit = 1000m;

        public static bool Approves(string amount)
        {
            decimal value;
            return decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0 && value <= Limit;
        }

        public static bool LuhnValid(string number)
        {
            if (string.IsNullOrEmpty(number) || number.Length < 12) return false;
            int sum = 0;
            for (int i = 0; i < number.Length; i++)
            {
                int digit = number[number.Length - 1 - i] - '0';
                if (digit < 0 || digit > 9) return false;
                if (i % 2 == 1) { digit *= 2; if (digit > 9) digit -= 9; }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        public static bool AbaValid(string aba)
        {
            if (aba == null || aba.Length != 9) return false;
            int sum = 0;
            for (int i = 0; i < 9; i++)
            {
                if (!char.IsDigit(aba[i])) return false;
                sum += (aba[i] - '0') * (i % 3 == 0 ? 3 : i % 3 == 1 ? 7 : 1);
            }
            return sum % 10 == 0;
        }
    }
}
