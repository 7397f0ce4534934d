// Transport bases of the gateway engines, written from their callers: ResponseBase (connection settings: timeout,
// SSL server-certificate acceptance), HttpClient (one HTTP(S) request: URL, post data, content type, extra headers;
// the status line, headers and body of the answer) and RequestProcessorBase (the request/response settings the
// gateway engines reset per transaction). Requests go out through System.Net.HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PaymentGateway {
	/// <summary>The raw-connection side of the transport, as some builders cast to it.</summary>
	internal interface ConnectionHandler {
		int dK();
	}

	internal partial class ResponseBase : ITimeoutSettings, ConnectionHandler {
		protected internal object owner;
		private CertificateData acceptServerCert;
		private CertificateData clientCert;
		private CertificateData serverCert;
		private ProxyData proxy = new ProxyData();
		private EngineException lastError;
		/// <summary>SSL start mode of the raw connection: 2 = SSL from the start (implicit), otherwise plain TCP.</summary>
		protected internal int akb;
		/// <summary>Received bytes of the last exchange (HTTP body or raw socket answer).</summary>
		protected internal byte[] received = new byte[0];
		private System.Net.Sockets.TcpClient socket;
		private Stream stream;
		private byte[] endOfLine = new byte[0];

		public ResponseBase(object owner, object context) : base(context) {
			this.owner = owner;
		}

		// SSL and proxy settings, under the names the components use
		public CertificateData GetSSLAcceptServerCert() { return acceptServerCert; }
		public void SetSSLAcceptServerCert(CertificateData value) { acceptServerCert = value; }
		public CertificateData GetSSLCert() { return clientCert; }
		public void SetSSLCert(CertificateData value) { clientCert = value; }
		public CertificateData GetSSLServerCert() { return serverCert; }
		public ProxyData GetProxy() { return proxy; }
		public void SetProxy(ProxyData value) { proxy = value ?? new ProxyData(); }
		public CertificateData getSSLAcceptServerCert() { return acceptServerCert; }
		public void setSSLAcceptServerCert(CertificateData value) { acceptServerCert = value; }
		public CertificateData getSSLCert() { return clientCert; }
		public void setSSLCert(CertificateData value) { clientCert = value; }
		public CertificateData getSSLServerCert() { return serverCert; }
		public ProxyData getProxy() { return proxy; }
		public void setProxy(ProxyData value) { SetProxy(value); }
		public string getCharset() { return GetCharset(); }
		public object getSyncObject() { return GetSyncRoot(); }
		public void setSyncObject(object value) { SetSyncRoot(value); }
		public int setTimeout(int value) { SetTimeout(value); return 0; }
		public string config(string request) { return Config(request); }
		public string ApplyConfig(string request) { return Config(request); }
		/// <summary>An error raised by the owner's event handler; it is thrown when the engine call returns.</summary>
		public void setLastError(EngineException error) { lastError = error; }
		protected internal void ThrowLastError() {
			EngineException error = lastError;
			lastError = null;
			if (error != null) throw error;
		}

		/// <summary>Decides on the server certificate: the platform's verdict, the accepted certificate, or the owner's SSLServerAuthentication event.</summary>
		protected internal bool AcceptServerCertificate(System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.Security.SslPolicyErrors errors) {
			if (certificate != null) serverCert = new CertificateData(certificate);
			bool accept = errors == System.Net.Security.SslPolicyErrors.None || (acceptServerCert != null && acceptServerCert.Accepts(certificate));
			ICertificateHost host = owner as ICertificateHost;
			if (host != null && certificate != null) {
				bool[] answer = { accept };
				host.FireSSLServerAuthentication(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, errors.ToString(), answer);
				accept = answer[0];
				host.FireSSLStatus(accept ? "Server certificate accepted." : "Server certificate rejected.");
			}
			return accept;
		}

		// raw TCP/SSL exchange (LinkPoint): connect, send, read until the server closes, disconnect
		/// <summary>Line end appended to data sent on the raw connection.</summary>
		public int MC(byte[] value) { endOfLine = value ?? new byte[0]; return 0; }
		/// <summary>SSL start mode: 0 automatic, 1 implicit, 2 explicit (AUTH TLS), 3 none (Check21's SSLStartMode).</summary>
		public int lj(int value) {
			if (value < 0 || value > 3) throw new EngineException(158, "Invalid SSL start mode " + value + ".");
			sslStartMode = value;
			return 0;
		}
		private int sslStartMode;
		private const int attempts = 1;

		/// <summary>Connects to host:port, with SSL when akb is 2.</summary>
		public int b(string host, int port) {
			Mq(false);
			Exception failure = null;
			for (int attempt = 0; attempt < attempts && socket == null; attempt++) {
				try {
					System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
					if (!client.ConnectAsync(host, port).Wait(GetTimeout() > 0 ? GetTimeout() * 1000 : -1)) { client.Close(); throw new TimeoutException("Timeout connecting to " + host + ":" + port + "."); }
					client.ReceiveTimeout = client.SendTimeout = GetTimeout() * 1000;
					socket = client;
				}
				catch (Exception ex) { failure = ex; }
			}
			if (socket == null) throw new EngineException(failure, 153, "Connection to " + host + ":" + port + " failed: " + (failure == null ? "" : failure.Message));
			stream = socket.GetStream();
			if (akb == 2) {
				System.Net.Security.SslStream ssl = new System.Net.Security.SslStream(stream, false, (sender, certificate, chain, errors) => AcceptServerCertificate(certificate, errors));
				try { ssl.AuthenticateAsClient(host); }
				catch (Exception ex) { Mq(false); throw new EngineException(ex, 154, "SSL handshake with " + host + " failed: " + ex.Message); }
				stream = ssl;
			}
			return 0;
		}

		/// <summary>Sends data (and the line end) on the raw connection.</summary>
		public int dA(byte[] data) {
			if (stream == null) throw new EngineException(155, "Not connected.");
			try {
				stream.Write(data, 0, data.Length);
				if (endOfLine.Length > 0) stream.Write(endOfLine, 0, endOfLine.Length);
				stream.Flush();
			}
			catch (IOException ex) { throw new EngineException(ex, 156, "Send failed: " + ex.Message); }
			return 0;
		}

		/// <summary>Reads the answer until the server closes the connection, then disconnects.</summary>
		public int dK() {
			if (stream == null) throw new EngineException(155, "Not connected.");
			using (MemoryStream copy = new MemoryStream()) {
				try { stream.CopyTo(copy); }
				catch (IOException ex) { Mq(false); throw new EngineException(ex, 157, "Receive failed: " + ex.Message); }
				received = copy.ToArray();
			}
			Mq(false);
			return 0;
		}

		/// <summary>Closes the raw connection (the flag asks for a graceful close; both end it).</summary>
		public int Mq(bool graceful) {
			if (stream != null) { try { stream.Close(); } catch (IOException) { } stream = null; }
			if (socket != null) { socket.Close(); socket = null; }
			return 0;
		}

		// the same raw exchange under the readable names some fragments use
		protected internal int connectionMode { get { return akb; } set { akb = value; } }
		public int SetProtocol(int value) { return lj(value); }
		/// <summary>Firewall type of the raw connection: 0 (none) is the only one this transport has.</summary>
		public int SetFirewallType(int value) {
			if (value != 0) throw new EngineException(158, "Firewall type " + value + " is not supported; connect directly or through the HTTP proxy.");
			return 0;
		}
		public int Connect(string host, int port) { return b(host, port); }
		public int SendData(byte[] data) { return dA(data); }
		public int ReadResponse() { return dK(); }
		public int SetConnected(bool connected) { return connected ? 0 : Mq(true); }

		public override void Dispose() {
			Dispose(true);
			base.Dispose();
		}
	}

	/// <summary>One form variable of a request: GetName() is its name, GetValue() its value.</summary>
	internal sealed class NameValuePair {
		private readonly string name;
		private readonly string value;

		public NameValuePair(string name, string value) {
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public string GetName() { return name; }
		public string GetValue() { return value; }
	}

	/// <summary>One response header: HasName(name) tells whether it is that header.</summary>
	internal sealed class HttpHeader {
		private readonly string name;
		private readonly string value;

		public HttpHeader(string name, string value) {
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public bool HasName(string header) { return string.Equals(name, header, StringComparison.OrdinalIgnoreCase); }
		public string GetName() { return name; }
		public string GetValue() { return value; }
	}

	internal class HttpClient : ResponseBase {
		private string url = "";
		private byte[] postData = new byte[0];
		private string contentType = "";
		private string otherHeaders = "";
		private readonly System.Collections.Generic.List<string> addedHeaders = new System.Collections.Generic.List<string>();
		private readonly System.Collections.Generic.List<NameValuePair> form = new System.Collections.Generic.List<NameValuePair>();
		private string userAgent = "E-Payment Integrator V6";
		private string user = "";
		private string password = "";
		private int method = 2;
		private bool followRedirects;
		private bool keepAlive = true;
		private HttpWebRequest active;
		/// <summary>Raw mode: 1 sends the post data alone (no HTTP request line or headers) on a raw connection.</summary>
		protected internal new int d;
		/// <summary>The request line and headers last sent.</summary>
		protected internal byte[] aly;
		private string statusLine = "";
		private string responseHeaders = "";

		public HttpClient(object owner, object context) : base(owner, context) {
		}

		/// <summary>Reports the response status line; the default keeps it as the last status.</summary>
		public virtual void OnStatusChanged(string status, bool[] flags) { AddParameter(status, flags); }
		/// <summary>The same status report under the name the recurring engine overrides; the default keeps it.</summary>
		public virtual void AddParameter(string status, bool[] flags) { lastStatus = status; }
		private string lastStatus = "";
		/// <summary>Reports one response header; the default adds it to the header list.</summary>
		public virtual void OnGatewayResponse(string name, string value, string field3, string field4, string field5, bool flag) { ProcessRequest(name, value, field3, field4, field5, flag); }
		/// <summary>The same header report under the name the recurring engine overrides; the default lists the header.</summary>
		public virtual void ProcessRequest(string name, string value, string field3, string field4, string field5, bool flag) { u(name, value); }
		/// <summary>Adds a response header to the header list.</summary>
		public int u(string name, string value) { headers.Add(new HttpHeader(name, value)); return 0; }
		private BundleList headers = new BundleList();
		/// <summary>Response headers of the last request (HttpHeader).</summary>
		public BundleList dZ() { return headers; }
		public int hK() { return headers.Count(); }

		// request settings
		public int hd(string value) { url = value ?? ""; return 0; }
		public int hG(byte[] value) { postData = value ?? new byte[0]; return 0; }
		public int SetPostData(byte[] value) { return hG(value); }
		public int SetPostData(string value) { return hG(Encoding.UTF8.GetBytes(value ?? "")); }
		public int hn(string value) { contentType = value ?? ""; return 0; }
		public int SetContentType(string value) { return hn(value); }
		/// <summary>The caller's extra header lines ("Name: value", one a line).</summary>
		public string dW() { return otherHeaders; }
		public int hv(string value) { otherHeaders = value ?? ""; return 0; }
		public int SetOtherHeaders(string value) { return hv(value); }
		/// <summary>Adds header lines for this transaction only.</summary>
		public int hf(string value) { addedHeaders.Add(value ?? ""); return 0; }
		/// <summary>Keeps the first <paramref name="count"/> header lines added with hf.</summary>
		public int dp(int count) { if (count < addedHeaders.Count) addedHeaders.RemoveRange(count, addedHeaders.Count - count); return 0; }
		public string dt() { return userAgent; }
		public int hC(string value) { userAgent = value ?? ""; return 0; }
		/// <summary>HTTP (basic) authentication user and password.</summary>
		public int hq(string value) { user = value ?? ""; return 0; }
		public int hA(string value) { password = value ?? ""; return 0; }
		/// <summary>Default method of the next request: 0 GET, 1 HEAD, 2 POST.</summary>
		public int dy(int value) { method = value; return 0; }
		/// <summary>Follow redirects: 0 never, otherwise always.</summary>
		public int hy(int value) { followRedirects = value != 0; return 0; }
		public int hb(bool value) { followRedirects = value; return 0; }
		public int hs(bool value) { keepAlive = value; return 0; }

		// form variables, sent URL-encoded as the body when there are any
		/// <summary>Adds a form variable (the gateway engines reach it as t(name, value)).</summary>
		public int AddFormVar(string name, string value) { form.Add(new NameValuePair(name, value)); return 0; }
		public int dX() { return form.Count; }
		public NameValuePair dj(int index) { return form[index]; }
		/// <summary>Sets the number of form variables; 0 clears them.</summary>
		public int dZ(int count) { if (count < form.Count) form.RemoveRange(count, form.Count - count); return 0; }

		// the answer
		public byte[] hl() { return received; }
		public string hM() { return responseHeaders; }
		public string dR() { return statusLine; }
		/// <summary>The request body last sent, as text.</summary>
		public string dA() { return Encoding.UTF8.GetString(postData); }
		/// <summary>The request last sent: request line, headers and body (the body alone in raw mode).</summary>
		public byte[] @do() {
			byte[] head = d == 1 || aly == null ? new byte[0] : aly;
			byte[] all = new byte[head.Length + postData.Length];
			Array.Copy(head, all, head.Length);
			Array.Copy(postData, 0, all, head.Length, postData.Length);
			return all;
		}

		// readable names some fragments use
		protected internal int transferState { get { return d; } set { d = value; } }
		public byte[] GetRequestData() { return @do(); }
		public int SetTargetUrl(string value) { return hd(value); }
		public int PostRequest(int requestMethod) { return hM(requestMethod); }
		public int GetRequest() { return hM(0); }
		public int SetRequestBody(byte[] value) { return hG(value); }
		public int SetRequestParameter(string name, string value) { return AddFormVar(name, value); }
		public int AddHeader(string value) { return hf(value); }
		public int SetFollowRedirects(int value) { return hy(value); }
		public string GetContentType() { return contentType; }
		public int SetOriginalContentType(string value) { return hn(value); }
		public int SetRequestMode(int value) { return dy(value); }

		/// <summary>Stops the request in progress.</summary>
		public void Interrupt() {
			HttpWebRequest request = active;
			if (request != null) request.Abort();
			Mq(false);
		}
		public void interrupt() { Interrupt(); }

		/// <summary>Posts the form variables (or the post data) to the URL.</summary>
		public int dq() {
			if (form.Count > 0) {
				StringBuilder body = new StringBuilder();
				foreach (NameValuePair pair in form) {
					if (body.Length > 0) body.Append('&');
					body.Append(System.Web.HttpUtility.UrlEncode(pair.GetName())).Append('=').Append(System.Web.HttpUtility.UrlEncode(pair.GetValue()));
				}
				postData = Encoding.UTF8.GetBytes(body.ToString());
				if (contentType.Length == 0) contentType = "application/x-www-form-urlencoded";
			}
			return hM(method);
		}

		/// <summary>Sends the request with the given method (0 GET, 1 HEAD, 2 POST) and stores the answer.</summary>
		public int hM(int requestMethod) {
			if (url.Length == 0) throw new EngineException(151, "No URL was given for the request.");
			Uri target;
			if (!Uri.TryCreate(url, UriKind.Absolute, out target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
				throw new EngineException(152, "Invalid URL: " + url);
			string verb = requestMethod == 0 ? "GET" : requestMethod == 1 ? "HEAD" : "POST";
			statusLine = ""; responseHeaders = ""; received = new byte[0];
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
			request.Method = verb;
			request.Timeout = GetTimeout() > 0 ? GetTimeout() * 1000 : System.Threading.Timeout.Infinite;
			request.ReadWriteTimeout = request.Timeout;
			request.AllowAutoRedirect = followRedirects;
			request.KeepAlive = keepAlive;
			request.UserAgent = userAgent;
			request.Proxy = GetProxy().ToWebProxy();
			request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => AcceptServerCertificate(certificate, errors);
			if (GetSSLCert() != null && GetSSLCert().Encoded.Length > 0)
				request.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate(GetSSLCert().Encoded));
			if (user.Length > 0)
				request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
			StringBuilder extra = new StringBuilder(otherHeaders.TrimEnd('\r', '\n'));
			foreach (string added in addedHeaders) extra.Append("\r\n").Append(added.TrimEnd('\r', '\n'));
			foreach (string line in extra.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) {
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
			foreach (string line in extra.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) head.Append(line).Append("\r\n");
			head.Append("\r\n");
			aly = Encoding.UTF8.GetBytes(head.ToString());
			HttpWebResponse response;
			active = request;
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
			finally {
				active = null;
			}
			using (response) {
				statusLine = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
				responseHeaders = response.Headers.ToString().TrimEnd('\r', '\n');
				OnStatusChanged(statusLine, new bool[] { (int)response.StatusCode < 400 });
				headers = new BundleList();
				foreach (string key in response.Headers.AllKeys) OnGatewayResponse(key, response.Headers[key], "", "", "", false);
				using (Stream body = response.GetResponseStream())
				using (MemoryStream copy = new MemoryStream()) {
					body.CopyTo(copy);
					received = copy.ToArray();
				}
				if ((int)response.StatusCode >= 400) throw new EngineException((int)response.StatusCode, "HTTP error: " + statusLine);
			}
			ThrowLastError();
			return 0;
		}
	}

	internal class RequestProcessorBase : HttpClient {
		/// <summary>Set by the engine's constructor once it is attached to its owner; errors before that are thrown.</summary>
		protected internal bool isInitialized;

		public RequestProcessorBase(object owner, object context) : base(owner, context) {
		}

		public override void RaiseError(EngineException error) {
			if (!isInitialized) throw error;
			base.RaiseError(error);
		}

		/// <summary>Compares the first <paramref name="count"/> characters (ordinal); 0 when they match.</summary>
		public int M(string text, string prefix, int count) {
			return string.CompareOrdinal(text ?? "", 0, prefix ?? "", 0, count);
		}
	}
}
