// Test stand-in for an Authorize.Net-style AIM gateway (form POST in, delimited answer out), on 127.0.0.1 and a
// free port. It checks the merchant credentials, the bank routing number (ABA check digit) or card number (Luhn),
// honours the delimiter and encapsulation the request asks for, declines amounts
// over 1000.00, and answers in the AIM layout: code, subcode, reason code, text, approval code, AVS, transaction id,
// invoice, ..., amount at 9, card code at 38.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.InPay {
	internal sealed class AimGatewayStandIn : IDisposable {
		private readonly HttpListener listener = new HttpListener();
		private readonly Thread worker;
		private int nextTransaction = 1000;
		public readonly string Url;
		public NameValueCollection LastRequest;
		public int Requests;

		public AimGatewayStandIn() {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/gateway/transact.dll";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			worker = new Thread(Serve) { IsBackground = true };
			worker.Start();
		}

		private void Serve() {
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				NameValueCollection form = System.Web.HttpUtility.ParseQueryString(body);
				LastRequest = form;
				Interlocked.Increment(ref Requests);
				byte[] answer = Encoding.UTF8.GetBytes(Answer(form));
				context.Response.ContentType = "text/plain";
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		private string Answer(NameValueCollection form) {
			string[] fields = new string[40];
			for (int i = 0; i < fields.Length; i++) fields[i] = "";
			fields[7] = form["x_invoice_num"] ?? "";
			fields[9] = form["x_amount"] ?? "";
			decimal amount;
			if (form["x_login"] != "merchant" || form["x_tran_key"] != "secret") Set(fields, "3", "13", "The merchant login ID or password is invalid.");
			else if (form["x_bank_aba_code"] != null && !AbaValid(form["x_bank_aba_code"])) Set(fields, "3", "9", "The ABA code is invalid.");
			else if (form["x_bank_aba_code"] == null && !LuhnValid(form["x_card_num"])) Set(fields, "3", "6", "The credit card number is invalid.");
			else if (!decimal.TryParse(form["x_amount"], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount)) Set(fields, "3", "5", "A valid amount is required.");
			else if (amount > 1000m) Set(fields, "2", "2", "This transaction has been declined.");
			else {
				Set(fields, "1", "1", "This transaction has been approved.");
				fields[4] = "A" + nextTransaction;
				fields[6] = (nextTransaction++).ToString();
				fields[5] = "P";
			}
			string delimiter = form["x_delim_char"] ?? form["x_ADC_Delim_Character"] ?? ",";
			string encapsulation = form["x_encap_char"] ?? "";
			StringBuilder line = new StringBuilder();
			for (int i = 0; i < fields.Length; i++) line.Append(i > 0 ? delimiter : "").Append(encapsulation).Append(fields[i]).Append(encapsulation);
			return line.ToString();
		}

		private static void Set(string[] fields, string code, string reason, string text) {
			fields[0] = code; fields[1] = "1"; fields[2] = reason; fields[3] = text;
		}

		private static bool LuhnValid(string number) {
			if (string.IsNullOrEmpty(number)) return false;
			int sum = 0;
			for (int i = 0; i < number.Length; i++) {
				int digit = number[number.Length - 1 - i] - '0';
				if (digit < 0 || digit > 9) return false;
				if (i % 2 == 1) { digit *= 2; if (digit > 9) digit -= 9; }
				sum += digit;
			}
			return sum % 10 == 0;
		}

		private static bool AbaValid(string aba) {
			if (aba == null || aba.Length != 9) return false;
			int sum = 0;
			for (int i = 0; i < 9; i++) {
				if (!char.IsDigit(aba[i])) return false;
				sum += (aba[i] - '0') * (i % 3 == 0 ? 3 : i % 3 == 1 ? 7 : 1);
			}
			return sum % 10 == 0;
		}

		public void Dispose() {
			listener.Stop();
			listener.Close();
		}
	}
}
