// Test stand-in for the card gateways FenneNix names besides Authorize.Net (PayflowPro, USAePay, QuickBooks Merchant
// Services, BluePay), on 127.0.0.1 and a free port. It reads the amount from the request in the gateway's own field,
// approves amounts up to 1000.00 and declines larger ones, and answers in that gateway's format.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests.InPay {
	public sealed class CardGatewayStandIn : IDisposable {
		public enum Format { PayflowPro, USAePay, Qbms, BluePay }

		private readonly HttpListener listener = new HttpListener();
		private readonly Format format;
		private int nextTransaction = 5000;
		public readonly string Url;
		public string LastBody = "";

		internal CardGatewayStandIn(Format format) {
			this.format = format;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/gateway";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve() {
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) LastBody = reader.ReadToEnd();
				byte[] answer = Encoding.UTF8.GetBytes(Answer(LastBody));
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		private string Amount(string body) {
			string pattern = format == Format.PayflowPro ? @"AMT(\[\d+\])?=([0-9.]+)" : format == Format.USAePay ? @"UMamount=([0-9.]+)"
				: format == Format.Qbms ? @"<Amount>([0-9.]+)</Amount>" : @"AMOUNT=([0-9.]+)";
			Match match = Regex.Match(body, pattern);
			return match.Success ? match.Groups[match.Groups.Count - 1].Value : "";
		}

		private string Answer(string body) {
			decimal amount;
			bool approve = decimal.TryParse(Amount(body), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount) && amount <= 1000m;
			string id = (nextTransaction++).ToString();
			switch (format) {
				case Format.PayflowPro:
					return approve ? "RESULT=0&PNREF=V" + id + "&RESPMSG=Approved&AUTHCODE=P" + id : "RESULT=12&PNREF=V" + id + "&RESPMSG=Declined";
				case Format.USAePay:
					return approve ? "UMversion=2.9&UMstatus=Approved&UMauthCode=U" + id + "&UMrefNum=" + id + "&UMresult=A" : "UMversion=2.9&UMstatus=Declined&UMerror=Card+Declined&UMrefNum=" + id + "&UMresult=D";
				case Format.Qbms:
					return "<?xml version=\"1.0\"?><QBMSXML><QBMSXMLMsgsRs><CustomerCreditCardChargeRs statusCode=\"" + (approve ? "0" : "10401")
						+ "\" statusMessage=\"" + (approve ? "Status OK" : "Declined") + "\"><CreditCardTransID>Q" + id + "</CreditCardTransID>"
						+ (approve ? "<AuthorizationCode>Q" + id + "</AuthorizationCode>" : "") + "</CustomerCreditCardChargeRs></QBMSXMLMsgsRs></QBMSXML>";
				default:
					return approve ? "STATUS=1&MESSAGE=Approved&TRANS_ID=" + id + "&AUTH_CODE=B" + id : "STATUS=0&MESSAGE=Declined&TRANS_ID=" + id;
			}
		}

		public void Dispose() {
			listener.Stop();
			listener.Close();
		}
	}
}
