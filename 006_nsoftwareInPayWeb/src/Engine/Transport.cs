// Transport bases of the gateway engines, written from their callers: ResponseBase (connection settings: timeout,
// SSL server-certificate acceptance), HttpClient (one HTTP(S) request: URL, post data, content type, extra headers;
// the status line, headers and body of the answer) and RequestProcessorBase (the request/response settings the
// gateway engines reset per transaction). Requests go out through System.Net.HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PaymentGateway {
	internal class ResponseBase : ITimeoutSettings {
		protected internal object owner;
		private bool acceptAnyServerCert;
		private string acceptedServerCert = "";

		public ResponseBase(object owner, object context) : base(context) {
			this.owner = owner;
		}

		/// <summary>Accept any server certificate (true), or only the one whose thumbprint or encoding is given.</summary>
		public void SetSSLAcceptServerCert(bool anyCertificate, string certificate) {
			acceptAnyServerCert = anyCertificate;
			acceptedServerCert = certificate ?? "";
		}

		/// <summary>Decides on a server certificate the platform did not trust.</summary>
		protected internal bool AcceptServerCertificate(System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.Security.SslPolicyErrors errors) {
			if (errors == System.Net.Security.SslPolicyErrors.None || acceptAnyServerCert) return true;
			if (certificate == null || acceptedServerCert.Length == 0) return false;
			return string.Equals(certificate.GetCertHashString(), acceptedServerCert.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)
				|| acceptedServerCert == Convert.ToBase64String(certificate.GetRawCertData());
		}
	}

	internal class HttpClient : ResponseBase {
		private string url = "";
		private byte[] postData = new byte[0];
		private string contentType = "";
		private string otherHeaders = "";
		private int method = 2;
		private int formVarCount;
		private bool followRedirects;
		private bool keepAlive = true;
		/// <summary>The request line and headers last sent.</summary>
		protected internal byte[] aly;
		private string statusLine = "";
		private string responseHeaders = "";
		private byte[] responseBody = new byte[0];

		public HttpClient(object owner, object context) : base(owner, context) {
		}

		// request settings
		public int hd(string value) { url = value ?? ""; return 0; }
		public int hG(byte[] value) { postData = value ?? new byte[0]; return 0; }
		public int SetPostData(byte[] value) { return hG(value); }
		public int hn(string value) { contentType = value ?? ""; return 0; }
		public int SetContentType(string value) { return hn(value); }
		public int SetOtherHeaders(string value) { otherHeaders = value ?? ""; return 0; }
		/// <summary>Default method of the next request: 0 GET, 1 HEAD, 2 POST.</summary>
		public int dy(int value) { method = value; return 0; }
		/// <summary>Number of form variables to encode as the body; 0 sends the post data as it is.</summary>
		public int dZ(int value) { formVarCount = value; return 0; }
		public int hb(bool value) { followRedirects = value; return 0; }
		public int hs(bool value) { keepAlive = value; return 0; }

		// the answer
		public byte[] hl() { return responseBody; }
		public string hM() { return responseHeaders; }
		public string dR() { return statusLine; }
		/// <summary>The request body last sent, as text.</summary>
		public string dA() { return Encoding.UTF8.GetString(postData); }
		/// <summary>The request last sent: request line, headers and body.</summary>
		public byte[] @do() {
			byte[] head = aly ?? new byte[0];
			byte[] all = new byte[head.Length + postData.Length];
			Array.Copy(head, all, head.Length);
			Array.Copy(postData, 0, all, head.Length, postData.Length);
			return all;
		}

		/// <summary>Posts the post data to the URL.</summary>
		public int dq() { return hM(2); }

		/// <summary>Sends the request with the given method (0 GET, 1 HEAD, 2 POST) and stores the answer.</summary>
		public int hM(int requestMethod) {
			if (url.Length == 0) throw new EngineException(151, "No URL was given for the request.");
			Uri target;
			if (!Uri.TryCreate(url, UriKind.Absolute, out target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
				throw new EngineException(152, "Invalid URL: " + url);
			string verb = requestMethod == 0 ? "GET" : requestMethod == 1 ? "HEAD" : "POST";
			statusLine = ""; responseHeaders = ""; responseBody = new byte[0];
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
			request.Method = verb;
			request.Timeout = GetTimeout() > 0 ? GetTimeout() * 1000 : System.Threading.Timeout.Infinite;
			request.ReadWriteTimeout = request.Timeout;
			request.AllowAutoRedirect = followRedirects;
			request.KeepAlive = keepAlive;
			request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => AcceptServerCertificate(certificate, errors);
			foreach (string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) {
				int colon = line.IndexOf(':');
				if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			StringBuilder head = new StringBuilder();
			head.Append(verb).Append(' ').Append(target.PathAndQuery).Append(" HTTP/1.1\r\nHost: ").Append(target.Authority).Append("\r\n");
			if (verb == "POST") {
				request.ContentType = contentType.Length > 0 ? contentType : "application/x-www-form-urlencoded";
				request.ContentLength = postData.Length;
				head.Append("Content-Type: ").Append(request.ContentType).Append("\r\nContent-Length: ").Append(postData.Length).Append("\r\n");
			}
			if (otherHeaders.Length > 0) head.Append(otherHeaders.TrimEnd('\r', '\n')).Append("\r\n");
			head.Append("\r\n");
			aly = Encoding.UTF8.GetBytes(head.ToString());
			HttpWebResponse response;
			try {
				if (verb == "POST") {
					using (Stream body = request.GetRequestStream()) body.Write(postData, 0, postData.Length);
				}
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) {
				response = ex.Response as HttpWebResponse;
				if (response == null) throw new EngineException(ex, 153, "Connection to " + target.Authority + " failed: " + ex.Message);
			}
			using (response) {
				statusLine = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
				responseHeaders = response.Headers.ToString().TrimEnd('\r', '\n');
				using (Stream body = response.GetResponseStream())
				using (MemoryStream copy = new MemoryStream()) {
					body.CopyTo(copy);
					responseBody = copy.ToArray();
				}
				if ((int)response.StatusCode >= 400) throw new EngineException((int)response.StatusCode, "HTTP error: " + statusLine);
			}
			return 0;
		}
	}

	internal class RequestProcessorBase : HttpClient {
		public RequestProcessorBase(object owner, object context) : base(owner, context) {
		}

		/// <summary>Compares the first <paramref name="count"/> characters (ordinal); 0 when they match.</summary>
		public int M(string text, string prefix, int count) {
			return string.CompareOrdinal(text ?? "", 0, prefix ?? "", 0, count);
		}
	}
}
