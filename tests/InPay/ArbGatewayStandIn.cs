// Test stand-in for an Authorize.Net ARB-style recurring-billing XML API on 127.0.0.1 and a free port: it reads the
// request document, checks the merchant credentials, creates subscriptions (declining amounts over 1000.00),
// cancels existing ones, and answers with the API's messages/resultCode layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Tests.InPay {
	internal sealed class ArbGatewayStandIn : IDisposable {
		private readonly HttpListener listener = new HttpListener();
		private readonly HashSet<string> subscriptions = new HashSet<string>();
		private int nextSubscription = 7000;
		public readonly string Url;
		public XmlDocument LastRequest;

		public ArbGatewayStandIn() {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/xml/v1/request.api";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve() {
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				byte[] answer = Encoding.UTF8.GetBytes(Answer(body));
				context.Response.ContentType = "text/xml";
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		private static string Text(XmlDocument document, string name) {
			XmlNodeList nodes = document.GetElementsByTagName(name);
			return nodes.Count == 0 ? "" : nodes[0].InnerText;
		}

		private string Answer(string body) {
			XmlDocument request = new XmlDocument();
			try { request.LoadXml(body); } catch (XmlException) { return Reply("ErrorResponse", "Error", "E00003", "The request could not be parsed.", ""); }
			LastRequest = request;
			string kind = request.DocumentElement.LocalName.Replace("Request", "Response");
			if (Text(request, "name") != "merchant" || Text(request, "transactionKey") != "secret")
				return Reply(kind, "Error", "E00007", "User authentication failed due to invalid authentication values.", "");
			if (kind == "ARBCreateSubscriptionResponse") {
				decimal amount;
				if (!decimal.TryParse(Text(request, "amount"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount) || amount > 1000m)
					return Reply(kind, "Error", "E00027", "The transaction was unsuccessful.", "");
				string id = (nextSubscription++).ToString();
				subscriptions.Add(id);
				return Reply(kind, "Ok", "I00001", "Successful.", "<subscriptionId>" + id + "</subscriptionId>");
			}
			if (kind == "ARBCancelSubscriptionResponse") {
				return subscriptions.Remove(Text(request, "subscriptionId"))
					? Reply(kind, "Ok", "I00001", "Successful.", "")
					: Reply(kind, "Error", "E00035", "The subscription cannot be found.", "");
			}
			return Reply(kind, "Error", "E00045", "The root node does not reference a valid XML namespace.", "");
		}

		private static string Reply(string kind, string result, string code, string text, string extra) {
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + kind + "><messages><resultCode>" + result + "</resultCode><message><code>"
				+ code + "</code><text>" + text + "</text></message></messages>" + extra + "</" + kind + ">";
		}

		public void Dispose() {
			listener.Stop();
			listener.Close();
		}
	}
}
