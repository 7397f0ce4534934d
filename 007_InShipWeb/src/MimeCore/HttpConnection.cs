/*
 * Runs HTTP requests for an owner object and forwards status, header, cookie, redirect and
 * progress events to the owner when it implements IResponseHandler. The verb methods store a URL
 * through ApplyUrl and call Perform, whose loop in PerformAction builds authorization, sends
 * through ProcessRequest and retries while a redirect or an authentication challenge can be
 * answered. ProcessRequest either hands the request to HttpWebRequest or writes the text from
 * BuildRequestText to the inherited transport and waits in ReadResponse, while ReceiveData parses
 * each status line, header line and body block it is given. The fields readState, bodyState and
 * remainingLength hold the parsing state these methods share, and currentAction lets only one
 * action run at a time.
 */
namespace MimeCore {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Text;

    /// <summary>
    /// Request settings live in the fields below and persist across calls until ResetFields clears
    /// them. Per-response state is cleared at the start of each pass of the PerformAction loop.
    /// </summary>
    internal class HttpConnection : TransportBase {
        /// <summary>
        /// Action in progress: 0 idle, 1 GET, 2 POST, 3 HEAD, 4 reset only, 5 PUT, 6 DELETE,
        /// matching the switch in PerformAction. CheckResponseStatus rewrites it to 1 on a 303, or
        /// on a 302 when getOn302Redirect is set, so the redirected request becomes a GET.
        /// </summary>
        private int currentAction = 0;
        /// <summary>
        /// Response phase used by ReadResponse and ReceiveData: 0 waiting for a status line, 1
        /// reading header lines, 2 reading the body, 3 response complete.
        /// </summary>
        protected internal int readState = 0;
        /// <summary>
        /// Body framing: 0 no length known, 1 Content-Length known, 2 chunked and expecting a size
        /// line, 3 inside a chunk's data, 4 reading trailer lines after the zero-size chunk.
        /// </summary>
        private int bodyState = 0;
        /// <summary>
        /// Where body bytes go: 1 appends them to transferredData, 2 passes them to C instead, and
        /// 0 (set after C fails) drops them while counting still goes on.
        /// </summary>
        protected internal int receiveMode = 0;
        /// <summary>
        /// Bytes still expected for the current Content-Length body or the current chunk;
        /// UpdateReadState switches modes when it reaches zero.
        /// </summary>
        private long remainingLength = 0;
        /// <summary>
        /// Counts body bytes as they arrive on the wire, before decompression, and is compared with
        /// transferredDataLimit.
        /// </summary>
        private long bytesReceived = 0;
        private bool keepAlive = false;
        /// <summary>
        /// When true, HTTP/1.1 requests omit "Connection: close". ParseAuthChallenge sets it for
        /// any challenge, and ResetFields and SetAuthScheme set it for auth schemes 4 and 5.
        /// </summary>
        private bool persistentAuth = false;
        private bool allowCompression = true;
        private bool useChunked = false;
        private string url = "";
        private string scheme = "";
        private string host = "";
        private string path = "";
        private UrlEncoder urlEncoder = null;
        /// <summary>
        /// encodeUrl applies to URLs set directly and encodeRedirectLocation to redirect targets;
        /// ParseUrl picks one of them by its relative argument.
        /// </summary>
        private bool encodeUrl = false;
        private bool encodeQueryString = true;
        private bool encodeRedirectLocation = false;
        private bool getOn302Redirect = false;
        /// <summary>
        /// 0 ignores Location headers, 1 follows any redirect, 2 follows only when the target keeps
        /// the current scheme (see TryRedirect).
        /// </summary>
        private int followRedirects = 0;
        /// <summary>
        /// Filled only when a Location header arrives on a 3xx status and following is enabled.
        /// While it is non-empty, the body is counted but discarded and the progress start and end
        /// events are skipped.
        /// </summary>
        private string redirectLocation = "";
        private string user = "";
        private string password = "";
        private string authorization = "";
        private string accept = "";
        private string acceptEncoding = "gzip, deflate";
        private string from = "";
        private string ifModifiedSince = "";
        private string referer = "";
        private string pragma = "";
        private string otherHeaders = "";
        private string statusLine = "";
        private string httpVersion = "1.1";
        private string userAgent = "IPWorks HTTP/S Component - www.vendor.example";
        private bool usePlatformClient = false;
        private bool aborted = false;
        private int authAttempts = 0;
        private string wwwAuthenticate = "";
        private string proxyAuthenticate = "";
        /// <summary>
        /// Replaced by the first token of an NTLM or Negotiate challenge and passed to u when the
        /// next token is built.
        /// </summary>
        private string authMechanism = "NTLM";
        /// <summary>
        /// Server token that followed the mechanism name in the latest challenge; an empty value
        /// means the server sent the bare mechanism name.
        /// </summary>
        private string authChallenge = "";
        /// <summary>
        /// When true, NTLM and Negotiate headers are built only after the server has sent a
        /// challenge; when false, the first request already carries one. The platform client uses
        /// its inverse for PreAuthenticate.
        /// </summary>
        private bool authenticateAfterHeader = true;
        /// <summary>
        /// When true, ShouldSendBody holds the request body back until the authentication handshake
        /// has reached a leg the server will accept.
        /// </summary>
        private bool postDataAfterNegotiate = true;
        private bool keepCookiesOnUrlChange = false;
        private bool proxyAuthenticateAfterHeader = true;
        /// <summary>
        /// Separate digest state for the origin server and for the proxy, since each keeps its own
        /// challenge; both restart whenever the URL changes.
        /// </summary>
        private DigestAuthenticator digest = new DigestAuthenticator();
        private DigestAuthenticator proxyDigest = new DigestAuthenticator();
        private int port = 80;
        /// <summary>
        /// Port applied when a URL gives none; ApplyUrl sets it to 80 or 443 from the URL's scheme
        /// prefix, and ResetFields restores port from it.
        /// </summary>
        private int defaultPort = 80;
        protected internal string defaultScheme = "http";
        private byte[] postData = LicenseChecker.mj;
        private string range = "";
        private string contentType = "";
        private string responseContentType = "";
        private string systemProxyScheme = "";
        private string methodOverride = "";
        private string currentMethod = "";
        /// <summary>
        /// Cap on body bytes kept in transferredData; 0 means no cap.
        /// </summary>
        private long transferredDataLimit = 0;
        /// <summary>
        /// Full request header text from the most recent send, returned by the SentHeaders setting.
        /// </summary>
        protected internal byte[] sentRequestBytes = null;
        /// <summary>
        /// Non-null only while the TransferredRequest log is enabled; RaiseBytes and the platform
        /// upload loops append to it.
        /// </summary>
        protected internal ByteBuffer uploadLog = null;
        private ObjectList cookies = new ObjectList();
        private string cookieHeader = "";
        private ByteBuffer transferredHeaders = new ByteBuffer();
        private ByteBuffer transferredData = new ByteBuffer();
        protected internal ProxyEntry proxySettings = new ProxyEntry();
        private IResponseHandler handler = null;
        /// <summary>
        /// For maxCookies and maxHeaders, -1 means unlimited; once a list reaches the limit new
        /// entries are no longer stored.
        /// </summary>
        private int maxCookies = -1;
        private int maxHeaders = -1;
        protected internal ObjectList responseHeaderList = new ObjectList();
        private InflateStream inflater = null;
        /// <summary>
        /// -1 when the response is not compressed, otherwise the CompressionTypes value picked from
        /// Content-Encoding; the inflater fields below exist only while it is set.
        /// </summary>
        private int compressionType = -1;
        private OutputBuffer inflatedData = null;
        private byte[] inflateBuffer = LicenseChecker.mj;
        /// <summary>
        /// gzipHeaderDone and gzipHeader let a gzip header that spans several body blocks be
        /// collected before inflation starts.
        /// </summary>
        private bool gzipHeaderDone = false;
        private ByteBuffer gzipHeader = new ByteBuffer();
        /// <summary>
        /// When true, the request line carries the whole stored URL instead of the path, and no
        /// Host header is generated.
        /// </summary>
        private bool absoluteUri = false;
        /// <summary>
        /// Starting count for redirectsLeft in PerformAction; each followed redirect uses one.
        /// </summary>
        private int maxRedirects = 20;
        /// <summary>
        /// Upload buffer size in chunked mode, which also sets the largest chunk written; 0 or less
        /// falls back to 8192.
        /// </summary>
        private int chunkSize = 16384;
        protected internal string httpScheme = "HTTP";
        protected internal string httpsScheme = "HTTPS";
        private bool allowIdenticalRedirect = false;
        /// <summary>
        /// Set by BuildAuthorization for scheme 5 when the Negotiate token marks the handshake
        /// done, letting ShouldSendBody release the body.
        /// </summary>
        private bool negotiateComplete = false;
        /// <summary>
        /// The owner receives events only when it implements IResponseHandler; otherwise every
        /// Raise and On method below does nothing. ResetFields runs last so URL, header and
        /// credential fields start from their empty defaults.
        /// </summary>
        public HttpConnection(object owner, object context) : base(owner, context) {
            if (owner is IResponseHandler) {
                handler = (IResponseHandler)owner;
            }
            urlEncoder = new UrlEncoder(null, context);
            urlEncoder.EZ(3);
            urlEncoder.H('&', true);
            this.EC(false);
            aav = 80;
            this.ResetFields();
            this.EI(262144);
            this.EK(262144);
        }
        /// <summary>
        /// Disposes the URL encoder before the base class releases its own resources.
        /// </summary>
        public override void Release(bool disposing) {
            if (urlEncoder != null) {
                urlEncoder.Dispose();
            }
            base.Release(disposing);
        }
        /// <summary>
        /// Turning keep-alive off while EC() returns true also calls MI through ITimeoutSettings;
        /// turning it on never does.
        /// </summary>
        public void SetKeepAlive(bool value) {
            keepAlive = value;
            if (!(value ? true : !this.EC())) {
                ((ITimeoutSettings)this).MI();
            }
        }
        public bool GetKeepAlive() {
            return keepAlive;
        }
        /// <summary>
        /// Each verb stores the URL first, so host, path and credentials are parsed before Perform
        /// runs the action whose code is given.
        /// </summary>
        public virtual void Delete(string address) {
            this.SetUrl(address);
            this.Perform(6);
        }
        public virtual void Get(string address) {
            this.SetUrl(address);
            this.Perform(1);
        }
        /// <summary>
        /// Only the platform-client path reads this flag, through CheckAbort; the base Abort
        /// handles the socket path.
        /// </summary>
        public override void Abort() {
            aborted = true;
            base.Abort();
        }
        public virtual void Post(string address) {
            this.SetUrl(address);
            this.Perform(2);
        }
        public virtual void Put(string address) {
            this.SetUrl(address);
            this.Perform(5);
        }
        /// <summary>
        /// Action 4 sends nothing: PerformAction calls Reset for it and returns, skipping
        /// authorization building.
        /// </summary>
        public void Send() {
            this.Perform(4);
        }
        /// <summary>
        /// Linear search using Cookie.Equals; returns -1 when no stored cookie matches. AddCookie
        /// uses it to replace a matching cookie in place.
        /// </summary>
        public int IndexOfCookie(Cookie cookie) {
            int index = 0;
            while (index < cookies.H()) {
                if (cookie.Equals(cookies.w(index))) {
                    return index;
                }
                index++;
            }
            return -1;
        }
        /// <summary>
        /// Keeps only cookies whose IsDefault() returns true and replaces the list with them. It
        /// returns at once when keepCookiesOnUrlChange is set or the list is empty. ApplyUrl calls
        /// it when a directly set URL changes host or port.
        /// </summary>
        public void RemoveExpiredCookies() {
            ObjectList kept;
            int index;
            Cookie cookie;
            if (keepCookiesOnUrlChange || !(cookies.H() != 0)) {
                return;
            }
            kept = new ObjectList();
            index = 0;
            while (index < cookies.H()) {
                cookie = (Cookie)cookies.Z(index);
                if (cookie.IsDefault()) {
                    kept.S(cookie);
                }
                index++;
            }
            cookies = kept;
        }
        /// <summary>
        /// Loads host and port for one proxy scheme from the system proxy string into pr, creating
        /// pr on first use. Moving from a previously configured scheme to an empty one first calls
        /// Reset, which clears URL, header and credential fields.
        /// </summary>
        private void ConfigureSystemProxy(string proxyScheme) {
            string proxyHost;
            int proxyPort;
            if (!(this.systemProxyScheme.Length == 0 || proxyScheme.Length != 0)) {
                this.Reset();
            }
            this.systemProxyScheme = proxyScheme;
            if (pr == null) {
                pr = new FirewallData();
            }
            pr.ME(this.GetSystemProxyHost(proxyScheme));
            pr.MF(this.GetSystemProxyPort(proxyScheme));
            proxyHost = pr.S();
            proxyPort = pr.w();
            // A missing host or a zero port leaves mode 0 whatever the scheme; otherwise the
            // case-sensitive scheme name selects the value passed to Mx, and unknown names also
            // get 0.
            if (proxyHost.Length == 0 || proxyPort == 0) {
                pr.Mx(0);
            } else if (proxyScheme.Equals("http")) {
                pr.Mx(7);
            } else if (proxyScheme.Equals("https")) {
                pr.Mx(1);
            } else if (proxyScheme.Equals("socks")) {
                pr.Mx(3);
            } else {
                pr.Mx(0);
            }
        }
        /// <summary>
        /// Reads the semicolon-separated system proxy list. An entry without "=" applies to every
        /// scheme except socks; an entry "scheme=host:port" applies to that scheme, and the first
        /// match in list order wins. For "http=p1:8080;socks=s:1080" and scheme "http" the result
        /// is "p1"; for "p2:3128" and "socks" it is "".
        /// </summary>
        private string GetSystemProxyHost(string proxyScheme) {
            Tokenizer entries;
            string entry;
            int equalsIndex, colonIndex;
            if (!ProxyEntry.IsSystemProxyEnabled(sg)) {
                return "";
            }
            entries = new Tokenizer(ProxyEntry.GetSystemProxyServer(sg), ";");
            while (entries.I()){
                entry = entries.K();
                equalsIndex = entry.IndexOf("=");
                colonIndex = entry.IndexOf(":");
                // Entries without a colon are skipped by both tests, so a host given without a
                // port never matches.
                if (equalsIndex < 0 && colonIndex > -1 && !proxyScheme.Equals("socks")) {
                    return TextHelper.Slice(entry, 0, colonIndex);
                }
                if (colonIndex > -1 && entry.StartsWith(proxyScheme + "=")) {
                    return TextHelper.Slice(entry, equalsIndex + 1, colonIndex);
                }
            }
            return "";
        }
        /// <summary>
        /// Uses the same matching as GetSystemProxyHost and parses the text after the colon. For
        /// "socks=s:1080" and "socks" it returns 1080; a non-numeric port makes int.Parse throw,
        /// and no match gives 0.
        /// </summary>
        private int GetSystemProxyPort(string proxyScheme) {
            Tokenizer entries;
            int result;
            string entry;
            int equalsIndex, colonIndex;
            if (!ProxyEntry.IsSystemProxyEnabled(sg)) {
                return 0;
            }
            entries = new Tokenizer(ProxyEntry.GetSystemProxyServer(sg), ";");
            result = 0;
            while (entries.I()){
                entry = entries.K();
                equalsIndex = entry.IndexOf("=");
                colonIndex = entry.IndexOf(":");
                if (colonIndex > -1 && (equalsIndex < 0 && !proxyScheme.Equals("socks") || entry.StartsWith(proxyScheme + "="))) {
                    return int.Parse(TextHelper.SubstringFrom(entry, colonIndex + 1));
                }
            }
            return result;
        }
        /// <summary>
        /// Tries the given scheme first and falls back to the socks entry when the mode value Z()
        /// comes back 0. For an "http" match, host and port are copied into proxySettings and the
        /// mode in pr is reset to 0, so the request goes to the proxy with an absolute request line
        /// built by BuildRequestText.
        /// </summary>
        public void ApplyProxy(string proxyScheme) {
            this.ConfigureSystemProxy(proxyScheme);
            if (pr.Z() == 0) {
                this.ConfigureSystemProxy("socks");
            }
            else if (proxyScheme.Equals("http")) {
                proxySettings.SetHost(pr.S());
                proxySettings.SetPort(pr.w());
                pr.Mx(0);
            }
        }
        /// <summary>
        /// Checks the URL and chooses where to connect before the socket path opens a connection.
        /// https is accepted only when sf is true; any other scheme throws 153.
        /// </summary>
        private void PrepareConnection() {
            if (host.Length == 0) {
                throw new EngineException(152, "No server specified in URL.");
            }
            if (!TextHelper.EqualsIgnoreCase(scheme, this.httpScheme)) {
                if (!TextHelper.EqualsIgnoreCase(scheme, this.httpsScheme)) {
                    throw new EngineException(153, "Specified URLScheme (" + scheme + ") is invalid.");
                }
                if (!sf) {
                    throw new EngineException(153, "Specified URLScheme (" + scheme + ") is invalid: this edition does not support SSL URLs.");
                }
            }
            // proxySettings.IsEnabled() turns on lookup of the system proxy for the current
            // scheme.
            if (proxySettings.IsEnabled()) {
                this.ApplyProxy(scheme);
            }
            // When a proxy host is set and its effective mode is not 3, the socket connects to the
            // proxy itself; with mode 3, or with no proxy, it connects to the origin host and
            // port.
            if (proxySettings.GetHost().Length > 0 && proxySettings.GetEffectiveMode(TextHelper.EqualsIgnoreCase(scheme, this.httpsScheme)) != 3) {
                pr.Mx(0);
                this.EE(proxySettings.GetHost());
                this.EL(proxySettings.GetPort());
            }
            else {
                this.EE(host);
                this.EL(port);
            }
            // MI(3) for http and MI(1) for https; BuildRequestText relies on MI() returning 3 for
            // http when it decides which port counts as the default.
            if (TextHelper.EqualsIgnoreCase(scheme, this.httpScheme)) {
                this.MI(3);
            } else if (sf && TextHelper.EqualsIgnoreCase(scheme, this.httpsScheme)) {
                this.MI(1);
            }
            else {
                throw new EngineException(153, "Specified URLScheme is invalid.");
            }
            // Effective proxy modes 1 and 2 replace the MI value chosen above. Mode 3 instead
            // fills pr with a value chosen by the proxy auth state, plus the proxy host, port and
            // credentials; state 1 also hands the request path to pr.
            if (proxySettings.GetHost().Length > 0) {
                int mode = proxySettings.GetEffectiveMode(TextHelper.EqualsIgnoreCase(scheme, this.httpsScheme));
                switch (mode) {
                    case 1:
                        this.MI(1);
                        break;
                    case 2:
                        this.MI(3);
                        break;
                    case 3:
                        mode = proxySettings.GetState();
                        switch (mode) {
                            case 0:
                            case 3:
                                pr.Mx(1);
                                break;
                            case 1:
                                pr.Mx(8);
                                pr.Mu(this.GetRequestPath());
                                break;
                            case 4:
                                pr.Mx(4);
                                break;
                            case 5:
                                pr.Mx(5);
                                break;
                        }
                        pr.ME(proxySettings.GetHost());
                        pr.MF(proxySettings.GetPort());
                        pr.MC(proxySettings.GetUserName());
                        pr.ML(proxySettings.GetPassword());
                        break;
                }
            }
        }
        /// <summary>
        /// Builds the full request header text including the request line.
        /// </summary>
        public string BuildRequest(string method) {
            return this.BuildRequestText(method, true);
        }
        /// <summary>
        /// Assembles the request header text from the stored fields; SendWithPlatformClient also
        /// calls it without the request line to copy headers into HttpWebRequest. currentMethod is
        /// stored first because the digest builders use it as the method.
        /// </summary>
        public string BuildRequestText(string method, bool includeRequestLine) {
            this.currentMethod = method;
            bool defaultPortUsed = port == 80;
            if (this.MI() != 3) {
                defaultPortUsed = port == 443;
            }
            RequestBuilder builder = new RequestBuilder();
            if (includeRequestLine) {
                builder.A(method + " ");
                if (proxySettings.GetHost().Length > 0) {
                    builder.A(scheme + "://" + host);
                    if (!defaultPortUsed) {
                        builder.A(":" + port);
                    }
                }
                if (absoluteUri) {
                    builder.A(url);
                }
                else {
                    builder.A(path);
                }
                builder.A(" HTTP/" + httpVersion + "\r\n");
            }
            // A Host header is generated unless otherHeaders begins with "host:" (any case) or
            // absoluteUri is set; only the first five characters of otherHeaders are checked.
            string hostPrefix = this.otherHeaders.Length > 4 ? TextHelper.Slice(this.otherHeaders, 0, 5) : "";
            if (!(TextHelper.EqualsIgnoreCase(hostPrefix, "host:") || absoluteUri)) {
                builder.A("Host: " + host);
                if (!defaultPortUsed) {
                    builder.A(":" + port);
                }
                builder.A("\r\n");
            }
            if (authorization.Length > 0) {
                builder.A("Authorization: " + authorization + "\r\n");
            }
            if (proxySettings.GetAuthHeader().Length > 0) {
                builder.A("Proxy-Authorization: " + proxySettings.GetAuthHeader() + "\r\n");
            }
            if (this.accept.Length > 0) {
                builder.A("Accept: " + this.accept + "\r\n");
            }
            if (allowCompression && acceptEncoding.Length > 0) {
                builder.A("Accept-Encoding: " + acceptEncoding + "\r\n");
            }
            if (from.Length > 0) {
                builder.A("From: " + from + "\r\n");
            }
            if (userAgent.Length > 0) {
                builder.A("User-Agent: " + userAgent + "\r\n");
            }
            if (ifModifiedSince.Length > 0) {
                builder.A("If-Modified-Since: " + ifModifiedSince + "\r\n");
            }
            if (referer.Length > 0) {
                builder.A("Referer: " + referer + "\r\n");
            }
            if (this.pragma.Length > 0) {
                builder.A("Pragma: " + this.pragma + "\r\n");
            }
            // Range and "Connection: close" are written only for version 1.1, and close only when
            // neither keep-alive, persistent authentication nor a proxy is in use. Version 1.0
            // asks for Keep-Alive explicitly instead.
            if (httpVersion.Equals("1.1")) {
                if (range.Length > 0) {
                    builder.A("Range: bytes=" + range + "\r\n");
                }
                if (!keepAlive && !persistentAuth && proxySettings.GetHost().Length == 0) {
                    builder.A("Connection: close\r\n");
                }
            }
            else if (httpVersion.Equals("1.0")) {
                if (keepAlive) builder.A("Connection: Keep-Alive\r\n");
            } 
            // A cookie string given through the HttpCookies setting takes precedence and is used
            // for one request only, being cleared here; otherwise every stored cookie is joined
            // with "; " into one Cookie line.
            if (this.cookieHeader.Length > 0) {
                builder.A("Cookie: ").A(this.cookieHeader).A("\r\n");
                this.cookieHeader = "";
            }
            else if (cookies.H() > 0) {
                builder.A("Cookie: ").A(this.GetCookie(0).ToString());
                int count = cookies.H();
                for (int k = 1; k < count; k++) {
                    builder.A("; ").A(this.GetCookie(k).ToString());
                }
                builder.A("\r\n");
            }
            // Hook for subclasses to add headers; it runs before the body headers and before
            // otherHeaders.
            this.AddHeaders(builder);
            // Body headers are written when any body source exists (postData, the upload stream
            // aan, the file path aao) or the action is POST (2) or PUT (5), so an empty POST still
            // gets a Content-Length.
            if (!((postData == null || postData.Length <= 0) && aan == null && (aao == null || aao.Length <= 0) && currentAction != 2 && currentAction != 5)){
                // While the authentication handshake is still on a leg that will be rejected, the
                // body is withheld and the header announces zero length so the server does not
                // wait for bytes.
                if (!this.ShouldSendBody()) {
                    builder.A("Content-Length: 0\r\n");
                }
                else {
                    if (contentType.Length > 0) {
                        builder.A("Content-Type: " + contentType + "\r\n");
                    }
                    if (useChunked) {
                        builder.A("Transfer-Encoding: chunked\r\n");
                    }
                    else {
                        // Declared length is postData plus the count from base.EZ(); for 10 bytes
                        // of postData and EZ() of 90 the header reads "Content-Length: 100".
                        // ProcessRequest uses the same sum to decide how much to upload.
                        long length = postData.Length + base.EZ();
                        builder.A("Content-Length: " + length + "\r\n");
                    }
                }
            }
            // otherHeaders is appended exactly as stored, after all generated headers, followed by
            // the empty line that ends the header block.
            if (this.otherHeaders.Length > 0){
                builder.A(this.otherHeaders);
            }
            builder.A("\r\n");
            return builder.K();
        }
        /// <summary>
        /// Decides whether the body goes with this attempt. With postDataAfterNegotiate off it
        /// always does. For scheme 1 it waits until one authentication retry has happened; for 4
        /// and 5 it waits until the server has sent a challenge token, or for 5 until
        /// negotiateComplete is set. Every other scheme sends at once.
        /// </summary>
        private bool ShouldSendBody() {
            if (!postDataAfterNegotiate) {
                return true;
            }
            switch (aas) {
                case 1:
                    return authAttempts > 0;
                case 4:
                case 5:
                    if (aas == 5 && negotiateComplete) {
                        return true;
                    }
                    else {
                        return authChallenge != null && authChallenge.Length > 0;
                    }
            }
            return true;
        }
        protected internal byte[] EncodeRequest(string method) {
            return HeaderCodec.MM(this.BuildRequest(method));
        }
        protected internal virtual void AddHeaders(RequestBuilder builder) {
        }
        /// <summary>
        /// Sends the request through HttpWebRequest instead of the inherited socket transport and
        /// feeds the response into the same fields and events the socket path fills. The timeout
        /// from My() times oi is used for both request timeouts and for each wait step below.
        /// </summary>
        private void SendWithPlatformClient(string method, bool sendBody) {
            int timeout = ((ITimeoutSettings)this).My() * oi;
            // The URL always carries an explicit port, so default ports are written out as well.
            string requestUrl = scheme + "://" + host + ":" + port + path;
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new System.Uri(requestUrl));
            request.Method = method;
            bool passAuthorization = false;
            // Scheme 2 (set by SetAuthorization) copies the stored authorization value as a header
            // verbatim.
            if (aas == 2) {
                request.Headers["Authorization"] = authorization;
            }
            // With a user name, explicit credentials are given with pl as the domain. Without one,
            // schemes 4 and 5 use the process's default credentials, and other schemes except 2
            // let the Authorization header built by BuildRequestText pass through.
            if (user != null && user.Length > 0 || aas != 4 && aas != 5) {
                if (user != null && user.Length > 0) {
                    request.Credentials = new System.Net.NetworkCredential(user, password, pl);
                }
                else if (aas != 2) {
                    passAuthorization = true;
                }
            }
            else {
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }
            // Any non-zero followRedirects, including the same-scheme mode 2, is handed to the
            // platform's own redirect handling.
            request.AllowAutoRedirect = followRedirects != 0;
            request.SendChunked = useChunked;
            request.KeepAlive = keepAlive;
            request.PreAuthenticate = !authenticateAfterHeader;
            if (allowCompression) {
                request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
            }
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            if (contentType != null && contentType.Length > 0) {
                request.ContentType = contentType;
            }
            // With write buffering off, HttpWebRequest needs ContentLength or SendChunked set
            // before the body is written; the header loop below sets ContentLength from the built
            // headers.
            request.AllowWriteStreamBuffering = false;
            // The complete socket-style request text is still recorded for the SentHeaders
            // setting, although HttpWebRequest writes its own.
            sentRequestBytes = this.EncodeRequest(method);
            ObjectList headers = new ObjectList();
            // Headers are rebuilt without the request line and mapped one by one: those
            // HttpWebRequest exposes as properties go to the property, those it manages itself are
            // skipped, and the rest are copied into Headers after the switch. A "continue" skips
            // that copy; the "break" for Authorization reaches it.
            MimeHelper.v(headers, this.BuildRequestText(method, false));
            foreach (HeaderEntry entry in headers) {
                switch (entry.A()) {
                    case "Authorization":
                        if (passAuthorization) {
                            break;
                        }
                        continue;
                    case "Connection":
                    case "Host":
                    case "Proxy-Authorization":
                    case "Transfer-Encoding":
                        continue;
                    case "Accept":
                        request.Accept = entry.S();
                        continue;
                    case "Content-Type":
                        request.ContentType = entry.S();
                        continue;
                    case "Content-Length":
                        request.ContentLength = long.Parse(entry.S());
                        continue;
                    case "If-Modified-Since":
                        // The header text must parse as a DateTime, otherwise the FormatException
                        // leaves this method.
                        request.IfModifiedSince = DateTime.Parse(entry.S());
                        continue;
                    case "Referer":
                        request.Referer = entry.S();
                        continue;
                    case "User-Agent":
                        request.UserAgent = entry.S();
                        continue;
                    case "Range":
                        // The range field is parsed, not the header entry, because the entry
                        // carries the "bytes=" prefix.
                        this.AddRangeHeader(request, range);
                        continue;
                }
                request.Headers[entry.A()] = entry.S();
            }
            // pr.ME() selects the system default proxy. Otherwise Z() values 1, 4 and 5 build an
            // explicit proxy with pr's host, port and credentials (default credentials when no
            // user name is set), 0 means no proxy, and any other value throws 118.
            if (pr.ME()) {
                request.Proxy = WebProxy.GetDefaultProxy();
            }
            else {
                switch (pr.Z()) {
                    case 1:
                    case 4:
                    case 5:
                        request.Proxy = new System.Net.WebProxy(pr.S(), pr.w());
                        if (pr.MG() != null && pr.MG().Length > 0) request.Proxy.Credentials = new System.Net.NetworkCredential(pr.MG(), pr.P());
                        else request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        break;
                    case 0:
                        break;
                    default:
                        throw new EngineException(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
                }
            }
            IAsyncResult result = null;
            // IsEnabled on the RequestOptions object is the completion flag: OnAsyncCompleted sets
            // it from the callback while this thread polls, checking for Abort and calling MA on
            // each pass before waiting up to the timeout on the handle.
            RequestOptions state = new RequestOptions();
            if (sendBody) {
                System.IO.Stream requestStream = null;
                try {
                    result = request.BeginGetRequestStream(new AsyncCallback(OnAsyncCompleted), state);
                    while (!state.IsEnabled){
                        this.CheckAbort(request);
                        ((ITimeoutSettings)this).MA();
                        result.AsyncWaitHandle.WaitOne(timeout);
                    }
                    requestStream = request.EndGetRequestStream(result);
                }
                catch(WebException webError) {
                    throw new EngineException(webError, 151, "Cannot get HTTP request stream: " + EngineException.A(webError));
                }
                // The request stream is disposed when the block ends. The upload stream aan is
                // used when present and closed only when qk is set; otherwise the file path aao is
                // opened read-only and always closed.
                using (requestStream) {
                    System.IO.Stream upload = aan;
                    bool closeUpload = qk;
                    string sourceName = "UploadStream";
                    if (upload == null && aao != null && aao.Length > 0) {
                        try {
                            upload = System.IO.File.Open(aao, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            sourceName = "AttachedFile";
                            closeUpload = true;
                        }
                        catch (System.IO.IOException ioError) {
                            throw new EngineException(ioError, 151, "Cannot open AttachedFile: " + EngineException.A(ioError));
                        }
                    }
                    // aau[0].G receives the total upload size, postData plus stream length, and
                    // RaiseData later reports aau[0].LM(count) as the percent figure.
                    aat = 0;
                    aau[0].G = 0;
                    if (postData != null) aau[0].G += postData.Length;
                    if (upload != null) aau[0].G += upload.Length;
                    // postData goes out in slices of at most 4096 bytes: 10000 bytes are written
                    // as 4096, 4096 and 1808. Each slice is logged, counted in aat and reported,
                    // and progress events carry the whole postData array rather than the slice.
                    if (postData != null) {
                        try {
                            int remaining = postData.Length;
                            int offset = 0;
                            int count = (int)Math.Min(remaining, 4096);
                            while (count > 0){
                                this.CheckAbort(request);
                                requestStream.Write(postData, offset, count);
                                if (uploadLog != null){
                                    uploadLog.Write(postData, offset, count);
                                }
                                aat += count;
                                this.RaiseData(0, aat, postData);
                                remaining -= count;
                                offset += count;
                                count = Math.Min(remaining, 4096);
                            }
                        }
                        catch (System.IO.IOException ioError) {
                            throw new EngineException(ioError, 151, "Cannot upload data: " + EngineException.A(ioError));
                        }
                    }
                    // The stream or file is copied in 4096-byte reads until Read returns 0, with
                    // the same abort checks, logging and progress counting as postData.
                    if (upload != null) {
                        try {
                            int read;
                            byte[] buffer = new byte[4096];
                            while ((read = upload.Read(buffer, 0, buffer.Length)) > 0){
                                this.CheckAbort(request);
                                requestStream.Write(buffer, 0, read);
                                if (uploadLog != null){
                                    uploadLog.Write(buffer, 0, read);
                                }
                                aat += read;
                                this.q(0, aat, buffer, 0, read);
                            }
                        }
                        catch (System.IO.IOException ioError) {
                            throw new EngineException(ioError, 151, "Cannot upload " + sourceName + ": " + EngineException.A(ioError));
                        }
                        finally {
                            if (closeUpload) upload.Close();
                        }
                    }
                }
            }
            int statusCode = 0;
            string statusText = "";
            // The flag is cleared before being reused for the response wait, otherwise the loop
            // below would end at once.
            state.IsEnabled = false;
            System.Net.HttpWebResponse response = null;
            try {
                result = request.BeginGetResponse(new AsyncCallback(OnAsyncCompleted), state);
                while (!state.IsEnabled){
                    this.CheckAbort(request);
                    ((ITimeoutSettings)this).MA();
                    result.AsyncWaitHandle.WaitOne(timeout);
                }
                response = (System.Net.HttpWebResponse)request.EndGetResponse(result);
            }
            catch (WebException webError) {
                // A WebException carrying a response (a non-success status) is processed like a
                // normal response so status, headers and body are still seen; only a failure
                // without any response becomes error 151.
                if (webError.Response != null){
                    response = (System.Net.HttpWebResponse)webError.Response;
                }
                else {
                    throw new EngineException(webError, 151, "Cannot retrieve HTTP response: " + EngineException.A(webError));
                }
            }
            catch (EngineException engineError) {
                throw engineError;
            }
            catch (Exception error) {
                throw new EngineException(error, 151, "Cannot retrieve HTTP response: " + EngineException.A(error));
            }
            using (response) {
                // The status is reported with the configured httpVersion, not the server's, and
                // statusLine is rebuilt in "HTTP/version code text" form so ParseStatusCode can
                // read it later.
                statusCode = (int)response.StatusCode;
                statusText = response.StatusDescription;
                this.OnStatus(this.GetHttpVersion(), statusCode, statusText);
                this.statusLine = "HTTP/" + this.GetHttpVersion() + " " + statusCode + " " + statusText;
                headers.Clear();
                transferredHeaders.Clear();
                // Each value of a multi-valued header is recorded and processed separately, giving
                // one "name: value" line per value in transferredHeaders.
                foreach (string key in response.Headers.Keys) {
                    foreach (string value in response.Headers.GetValues(key)) {
                        transferredHeaders.Write(TextHelper.GetBytes(key + ": " + value + "\r\n", HeaderCodec.H()));
                        this.ProcessHeader(key, value);
                    }
                }
                System.IO.Stream responseStream;
                try {
                    responseStream = response.GetResponseStream();
                    using (responseStream) {
                        // When base.Ew() is true the body goes to C (receiveMode 2), with LH(0L)
                        // called first when base.E is non-empty; otherwise it collects in
                        // transferredData.
                        base.LG();
                        transferredData.Clear();
                        if (base.Ew()) {
                            receiveMode = 2;
                            if (base.E != null && base.E.Length > 0) {
                                this.LH(0L);
                            }
                        }
                        else {
                            receiveMode = 1;
                        }
                        int read;
                        byte[] buffer = new byte[4096];
                        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0){
                            this.CheckAbort(request);
                            // bytesReceived is raised before the limit is applied, so the kept
                            // amount is the limit minus the bytes before this block. With a limit
                            // of 5000, 4096 bytes already read and 4096 more arriving,
                            // bytesReceived becomes 8192 and 5000 - 8192 + 4096 = 904 bytes are
                            // kept; later blocks compute a negative value and keep none.
                            bytesReceived += read;
                            if (receiveMode == 1){
                                if (transferredDataLimit > 0) {
                                    read = (int)Math.Max(0, Math.Min(read, transferredDataLimit - bytesReceived + read));
                                }
                                if (read > 0){
                                    transferredData.Write(buffer, 0, read);
                                }
                                this.RaiseData(1, bytesReceived, TextHelper.CopyRange(buffer, 0, read));
                            }
                            else if (receiveMode == 2) {
                                // If C fails, receiveMode drops to 0 so later blocks are counted
                                // but discarded, and the error is recorded through w and Lq
                                // instead of ending the read.
                                try {
                                    this.C(buffer, 0, read, LicenseChecker.mj);
                                    this.RaiseData(1, bytesReceived, LicenseChecker.mj);
                                }
                                catch(EngineException fileError) {
                                    receiveMode = 0;
                                    this.w(fileError);
                                    ((LicenseChecker)this).Lq(fileError);
                                }
                            }
                        }
                    }
                }
                catch (Exception error) {
                    throw new EngineException(error, 151, "HTTP protocol error. Cannot read reply: " + EngineException.A(error));
                }
                finally {
                    // Runs even when reading failed, so a non-success status is turned into its
                    // exception; an exception thrown here replaces any exception from the read.
                    this.CheckResponseStatus();
                }
            }
        }
        /// <summary>
        /// Each comma-separated part becomes one AddRange call: "-500" asks for the last 500 bytes,
        /// "100-" for byte 100 to the end, and "0-99" for bytes 0 through 99. Non-numeric parts
        /// make long.Parse throw.
        /// </summary>
        private void AddRangeHeader(System.Net.HttpWebRequest request, string value) {
            foreach (string part in value.Split(',')) {
                string spec = part.Trim();
                int dash = spec.IndexOf('-');
                if (dash == 0) {
                    request.AddRange(-long.Parse(spec.Substring(1).Trim()));
                }
                else if (dash == spec.Length - 1) {
                    request.AddRange(long.Parse(spec.Substring(0, dash).Trim()));
                }
                else {
                    request.AddRange(long.Parse(spec.Substring(0, dash).Trim()), long.Parse(spec.Substring(dash + 1).Trim()));
                }
            }
        }
        /// <summary>
        /// Runs on the callback thread; it only raises the flag the polling loops in
        /// SendWithPlatformClient wait for.
        /// </summary>
        private void OnAsyncCompleted(IAsyncResult result) {
            RequestOptions state = result.AsyncState as RequestOptions;
            state.IsEnabled = true;
        }
        /// <summary>
        /// Aborting the HttpWebRequest makes a pending EndGetRequestStream or EndGetResponse end
        /// with a WebException; K() is called afterwards.
        /// </summary>
        private void CheckAbort(System.Net.HttpWebRequest request) {
            if (aborted) {
                request.Abort();
                this.K();
            }
        }
        /// <summary>
        /// Sends one request and reads its response. The status line, challenge headers, header
        /// list and captured headers are cleared first so a failed attempt leaves nothing from the
        /// previous one. PrepareConnection runs only when EC() returns false.
        /// </summary>
        protected internal void ProcessRequest(string method, bool sendBody) {
            aau[1].G = 0;
            this.statusLine = "";
            wwwAuthenticate = "";
            proxyAuthenticate = "";
            responseHeaderList.Clear();
            transferredHeaders.Clear();
            Exception error;
            long length;
            if (!this.EC()) {
                this.PrepareConnection();
            }
            // A non-empty override replaces the verb chosen by PerformAction, for both transport
            // paths.
            if (this.methodOverride.Length > 0) {
                method = this.methodOverride;
            }
            if (usePlatformClient) {
                aborted = false;
                this.SendWithPlatformClient(method, sendBody);
            }
            else {
                if (!this.EC()) {
                    base.EP();
                }
                // The header text goes out first with I; in chunked mode Ex(true) is called before
                // any body bytes.
                sentRequestBytes = this.EncodeRequest(method);
                error = null;
                try {
                    try {
                        this.I(sentRequestBytes, 1);
                        if (useChunked) this.Ex(true);
                        length = 0;
                        // The body length stays 0 for GET, HEAD and DELETE and while
                        // ShouldSendBody holds the body back; a chunked upload from aan is sent
                        // even when that length is 0.
                        if (sendBody && this.ShouldSendBody()) {
                            length = base.EZ() + postData.Length;
                        }
                        if (length > 0 || useChunked && aan != null) {
                            aau[0].G = length;
                            aat = 0;
                            if (redirectLocation.Length == 0) {
                                this.RaiseState(0);
                            }
                            // Upload order is postData first, then either the stream aan or the
                            // file aao, never both. When qk is set the stream has been closed by
                            // UploadSource, so the field is cleared.
                            if (postData.Length != 0) {
                                this.UploadSource(new ByteArrayStream(postData), "PostData", true);
                            }
                            if (aan != null) {
                                this.UploadSource(aan, "UploadStream", qk);
                                if (qk) {
                                    aan = null;
                                }
                            }
                            else if (aao != null && aao.Length > 0) {
                                try {
                                    this.UploadSource(new ReadBufferedStream(new MemorySource(aao)), "AttachedFile", true);
                                }
                                catch (IOException ioError) {
                                    throw new EngineException(ioError, 151, "Cannot open AttachedFile: " + EngineException.A(ioError));
                                }
                            }
                            // A zero-size chunk followed by an empty line ends a chunked body.
                            if (useChunked) {
                                base.I("0\r\n\r\n", 1);
                            }
                            if (redirectLocation.Length == 0) {
                                this.RaiseCode(0);
                            }
                        }
                    }
                    catch (Exception sendError) {
                        error = sendError;
                    }
                }
                finally {
                    this.ReadResponse(error);
                    this.Ex(false);
                }
                // Reached only when ReadResponse did not throw, so the send failure still surfaces
                // after a response was read.
                if (error != null) {
                    throw new EngineException(error);
                }
            }
        }
        /// <summary>
        /// Copies one body source to the transport. In chunked mode every read becomes one chunk:
        /// the size from TextHelper.ToHex and a line end, the data, then LicenseChecker.mm. Any
        /// failure becomes error 151 naming the source, and the source is closed afterwards when
        /// closeSource is set, ignoring IOException from closing.
        /// </summary>
        private void UploadSource(ByteSource source, string sourceName, bool closeSource) {
            int read;
            byte[] buffer;
            string message;
            try {
                read = 0;
                buffer = null;
                if (useChunked && chunkSize > 0) {
                    buffer = new byte[chunkSize];
                }
                else {
                    buffer = new byte[8192];
                }
                while ((read = source.L(buffer, 0, buffer.Length)) > 0){
                    if (useChunked) {
                        base.I((TextHelper.ToHex(read) + "\r\n"), 1);
                    }
                    this.L(buffer, 0, read, 2);
                    if (useChunked) {
                        this.I(LicenseChecker.mm, 1);
                    }
                }
            }
            catch (Exception error) {
                message = "Cannot upload " + sourceName + ": " + EngineException.A(error);
                throw new EngineException(error, 151, message);
            }
            finally {
                if (closeSource) {
                    try {
                        source.n();
                    }
                    catch (System.IO.IOException) {
                    }
                }
            }
        }
        /// <summary>
        /// Returns the second token of the status line, the status code. Any exception while
        /// tokenizing, such as a line with fewer than two tokens, becomes error 151 quoting the
        /// line.
        /// </summary>
        protected internal string ParseStatusCode(string line) {
            try {
                Tokenizer tokens = new Tokenizer(line);
                tokens.K();
                return tokens.K();
            }
            catch (Exception) {
                string message = "Http protocol error. Cannot parse status line";
                if (line != null) {
                    message = message + " \"" + line + "\"";
                }
                message += ".";
                throw new EngineException(151, message);
            }
        }
        /// <summary>
        /// Returns the text after the status code and the one character that follows it: if the
        /// code token is 404 in "HTTP/1.1 404 Not Found", the result is "Not Found". Any failure
        /// yields an empty string instead of an error.
        /// </summary>
        protected internal string ParseStatusText(string line) {
            try {
                Tokenizer tokens = new Tokenizer(line);
                tokens.K();
                string code = tokens.K();
                return TextHelper.SubstringFrom(line, line.IndexOf(code) + code.Length + 1);
            }
            catch(Exception) {
                return "";
            }
        }
        /// <summary>
        /// Waits for the response the transport delivers to ReceiveData. The first loop reads
        /// status lines and then spins while headers arrive; it repeats when ReceiveData sets
        /// readState back to 0 after an interim 1xx response. The second loop waits for readState
        /// 3, or only for the body phase (2) on HEAD, since a HEAD response carries no body.
        /// </summary>
        private void ReadResponse(Exception error) {
            string code, text, message;
            try {
                pk.MT(true);
                readState = 0;
                this.ResetStream(true, 0);
                while (this.EC() && readState == 0){
                    // After the status is parsed and reported, statusLine is replaced by sb; the
                    // value from u is used only for parsing.
                    this.statusLine = this.u(0, this.Mu());
                    try {
                        code = this.ParseStatusCode(this.statusLine);
                        text = this.ParseStatusText(this.statusLine);
                        this.OnStatus(this.GetHttpVersion(), Int32.Parse(code), text);
                    }
                    catch (FormatException) {
                        message = "Http protocol error. Cannot parse response code in \"" + sb + "\".";
                        throw new EngineException(151, message);
                    }
                    this.statusLine = sb;
                    transferredHeaders.Clear();
                    responseHeaderList.Clear();
                    readState = 1;
                    // EC(true) lets header lines flow to ReceiveData, and the loop calls MA until
                    // ReceiveData moves readState off 1.
                    this.EC(true);
                    while (this.EC() && readState == 1){
                        ((ITimeoutSettings)this).MA();
                    }
                }
                while (this.EC()) {
                    if (readState == 3 || (currentAction == 3 && readState == 2)) {
                        break;
                    }
                    ((ITimeoutSettings)this).MA();
                }
                // A send error kept by ProcessRequest is rethrown only when no status line was
                // read; when the server answered, its status takes precedence.
                if (error != null && TextHelper.IsNullOrEmpty(this.statusLine)) {
                    throw new EngineException(error);
                }
                this.CheckResponseStatus();
            }
            finally {
                this.EC(false);
                pk.MT(false);
            }
            // The end-of-response event is skipped while a redirect is pending, since the
            // redirected request raises its own.
            if (redirectLocation.Length == 0) {
                this.RaiseCode(1);
            }
        }
        /// <summary>
        /// Turns the status into an exception for PerformAction to act on. A challenge under scheme
        /// 3, or a proxy challenge under proxy state 3, throws 160; a requested range without 206
        /// throws 155; any other status outside 2xx except 101 throws 151. Redirects and
        /// authentication challenges also throw 151, and PerformAction catches that and decides
        /// whether to retry.
        /// </summary>
        private void CheckResponseStatus() {
            string code = this.ParseStatusCode(this.statusLine);
            string message;
            if (wwwAuthenticate.Length > 0 && aas == 3) {
                throw new EngineException(160, "Server requires authentication and AuthScheme was set to authNone.");
            }
            if (proxyAuthenticate.Length > 0 && proxySettings.GetState() == 3) {
                throw new EngineException(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
            }
            if (range.Length > 0 && !code.Equals("206")) {
                message = "Range operation is not supported by server. Set range to empty to retrieve the entire page.";
                throw new EngineException(155, message);
            }
            if (!code.StartsWith("2") && !code.Equals("101")) {
                // For GET and HEAD, a 304 or 305 cancels any redirect target picked up from a
                // Location header.
                if ((currentAction == 1 || currentAction == 3) && (code.Equals("304") || code.Equals("305"))) {
                    redirectLocation = "";
                }
                // 303, and 302 when getOn302Redirect is set, turn the next request into a GET with
                // no body, closing the upload stream when qk marks it as owned.
                if (code.Equals("303") || (code.Equals("302") && getOn302Redirect)) {
                    currentAction = 1;
                    postData = LicenseChecker.mj;
                    if (qk && aan != null) {
                        try {
                            aan.n();
                        }
                        catch(System.IO.IOException) {
                        }
                    }
                    aan = null;
                }
                // The message keeps the status line after its first space: "HTTP/1.1 404 Not
                // Found" gives "HTTP protocol error. 404 Not Found.".
                message = "HTTP protocol error. " + TextHelper.SubstringFrom(this.statusLine, this.statusLine.IndexOf(' ') + 1) + ".";
                throw new EngineException(151, message);
            }
        }
        /// <summary>
        /// Parses a length in base 10 or in another radix (16 for chunk sizes): "1A" in radix 16
        /// gives 26. Negative or unparsable values become error 151; in radix 16 a value with the
        /// top bit set, such as "FFFFFFFFFFFFFFFF", converts to -1 and is rejected by the sign
        /// check.
        /// </summary>
        private long ParseLength(string text, int radix) {
            long value;
            try {
                value = radix != 10 ? System.Convert.ToInt64(text, radix) : long.Parse(text);
                if (!(value < 0)) {
                    return value;
                }
            }
            catch (Exception) {
            }
            string message = "HTTP protocol error. Value " + text + " not valid.";
            throw new EngineException(151, message);
        }
        /// <summary>
        /// Any non-empty challenge turns on persistentAuth. For NTLM and Negotiate, the first token
        /// becomes the mechanism and the second, if present, the server token: "Negotiate abc"
        /// gives mechanism "Negotiate" and challenge "abc", while a bare "NTLM" gives an empty
        /// challenge. Other schemes change nothing else.
        /// </summary>
        private void ParseAuthChallenge(string challenge) {
            string lower;
            Tokenizer tokens;
            if (challenge.Length == 0) {
                return;
            }
            persistentAuth = true;
            lower = challenge.ToLower();
            if (lower.StartsWith("ntlm") || lower.StartsWith("negotiate")) {
                tokens = new Tokenizer(challenge);
                authMechanism = tokens.K();
                if (tokens.I()) {
                    authChallenge = tokens.K();
                }
                else {
                    authChallenge = "";
                }
            }
        }
        /// <summary>
        /// Every header is stored and reported first; the lowercased name is then matched by prefix
        /// to update redirect, authentication, compression, framing, content-type and cookie state.
        /// </summary>
        private void ProcessHeader(string name, string value) {
            this.AddResponseHeader(name, value);
            name = name.ToLower();
            // Location is kept only when following is enabled and the current status starts with
            // 3; a status line that cannot be parsed leaves no redirect.
            if (name.StartsWith("location") && followRedirects != 0) {
                try {
                    if (this.ParseStatusCode(this.statusLine).StartsWith("3")) {
                        redirectLocation = value;
                    }
                }
                catch(EngineException) {
                }
            }
            else if (name.StartsWith("www-authenticate")) {
                string lower = value.ToLower();
                if ((aas == 7 || aas == 0) && lower.IndexOf("basic") > -1) {
                    wwwAuthenticate = value;
                    this.ParseAuthChallenge(wwwAuthenticate);
                }
                else if ((aas == 7 || aas == 1) && lower.IndexOf("digest") > -1) {
                    wwwAuthenticate = value;
                    digest.ES(wwwAuthenticate);
                }
                else if ((aas == 7 || aas == 4) && lower.IndexOf("ntlm") > -1) {
                    wwwAuthenticate = value;
                    this.ParseAuthChallenge(wwwAuthenticate);
                }
                else if ((aas == 7 || aas == 5) && lower.IndexOf("negotiate") > -1) {
                    wwwAuthenticate = value;
                    this.ParseAuthChallenge(wwwAuthenticate);
                }
            }
            else if (name.StartsWith("proxy-authenticate")) {
                // Proxy challenges follow the same rule with the proxy auth state, where 6 accepts
                // any and 4 accepts either NTLM or Negotiate.
                int proxyScheme = proxySettings.GetState();
                string lower = value.ToLower();
                if ((proxyScheme == 6 || proxyScheme == 0) && lower.IndexOf("basic") > -1) {
                    proxyAuthenticate = value;
                    this.ParseAuthChallenge(proxyAuthenticate);
                }
                else if ((proxyScheme == 6 || proxyScheme == 1) && lower.IndexOf("digest") > -1) {
                    proxyAuthenticate = value;
                    proxyDigest.ES(proxyAuthenticate);
                }
                else if ((proxyScheme == 6 || proxyScheme == 4) && (lower.IndexOf("ntlm") > -1 || lower.IndexOf("negotiate") > -1)) {
                    proxyAuthenticate = value;
                    this.ParseAuthChallenge(proxyAuthenticate);
                }
            }
            else if (allowCompression && name.StartsWith("content-encoding")) {
                // gzip is checked before deflate; buffers are created only when one of them
                // matched, and PerformAction clears them again before the next attempt.
                if (value.IndexOf("gzip") > -1) {
                    compressionType = CompressionTypes.Gzip;
                }
                else if (value.IndexOf("deflate") > -1) {
                    compressionType = CompressionTypes.Deflate;
                }
                if (compressionType != -1) {
                    inflater = new InflateStream();
                    inflatedData = new OutputBuffer();
                    inflateBuffer = new byte[65536];
                    gzipHeaderDone = false;
                }
            }
            else if (name.StartsWith("content-length") && bodyState == 0) {
                try {
                    remainingLength = this.ParseLength(value.Trim(), 10);
                    aau[1].G = remainingLength;
                    bodyState = 1;
                }
                catch (EngineException lengthError) {
                    ((LicenseChecker)this).Lq(lengthError);
                    try {
                        this.EF(false);
                    }
                    catch (EngineException) {
                    }
                    this.w(lengthError);
                }
            }
            else if (name.StartsWith("transfer-encoding")) {
                bodyState = 2;
            }
            else if (name.StartsWith("content-type")) {
                // Parameters after ";" are dropped: "text/html; charset=utf-8" is stored as
                // "text/html".
                int end = value.IndexOf(";");
                if (end == -1) {
                    end = value.Length;
                }
                this.responseContentType = TextHelper.Slice(value, 0, end);
            }
            else if (name.StartsWith("set-cookie")) {
                // A cookie that Cookie.Parse cannot read (null) is ignored.
                Cookie cookie = Cookie.Parse(value);
                if (cookie != null) {
                    this.AddCookie(cookie);
                }
            }
        }
        /// <summary>
        /// Parses what the transport reads: in line mode one line without its terminator, otherwise
        /// one block of body bytes. readState decides whether the data is a header line or body
        /// data.
        /// </summary>
        public override void ReceiveData(byte[] data, bool lineMode) {
            switch (readState) {
                case 1:
                    if (data.Length > 0) {
                        // Raw header lines are kept with LicenseChecker.mm appended for the
                        // TransferredHeaders setting before the line is split into name and value.
                        transferredHeaders.Write(data).Write(LicenseChecker.mm);
                        string line = TextHelper.BytesToString(data);
                        string headerName = MimeHelper.EP(line);
                        string headerValue = MimeHelper.Ew(line);
                        this.ProcessHeader(headerName, headerValue);
                    }
                    else {
                        try {
                            // The empty line ends a header block. With no status line, or an
                            // interim 1xx status other than 101, the state returns to 0 and
                            // EC(false) hands control back to the status-line loop in
                            // ReadResponse.
                            if (!(this.statusLine.Length != 0 && (!this.ParseStatusCode(this.statusLine).StartsWith("1") || this.ParseStatusCode(this.statusLine).StartsWith("101")))) {
                                bodyState = 0;
                                readState = 0;
                                this.EC(false);
                                break;
                            }
                        }
                        catch(EngineException statusError) {
                            ((LicenseChecker)this).Lq(statusError);
                        }
                        int code = Int32.Parse(this.ParseStatusCode(this.statusLine));
                        // Content-Length 0 and statuses 204, 304 and 101 have no body, so the
                        // response is complete and the transport goes back to line mode.
                        if ((bodyState == 1 && remainingLength == 0) || code == 204 || code == 304 || code == 101) {
                            readState = 3;
                            this.ResetStream(true, 0);
                            break;
                        }
                        readState = 2;
                        // The body sink is chosen only when not redirecting: base.Ew() selects C,
                        // but only for 200, 206 or a ranged request, so error pages always collect
                        // in memory.
                        if (redirectLocation.Length == 0){
                            bool toFile = base.Ew();
                            if (!(code == 200 || code == 206 || range.Length != 0)) {
                                toFile = false;
                            }
                            if (toFile) {
                                receiveMode = 2;
                                if (base.E.Length != 0) {
                                    try {
                                        this.LH(0L);
                                    }
                                    catch (EngineException fileError) {
                                        this.w(fileError);
                                        ((LicenseChecker)this).Lq(fileError);
                                    }
                                }
                            }
                            else {
                                receiveMode = 1;
                            }
                            this.RaiseState(1);
                        }
                        // Length-delimited and unknown-length bodies switch to block mode: the
                        // next read is remainingLength bytes when that is below Eq(), otherwise
                        // Eq(). A chunked body stays in line mode to read its first size line.
                        if (bodyState != 2) {
                            if (bodyState == 1 && remainingLength < this.Eq()) {
                                this.ResetStream(false, remainingLength);
                            }
                            else {
                                this.ResetStream(false, this.Eq());
                            }
                        }
                    }
                    break;
                case 2:
                    // Chunk size line: extensions after ";" are cut and the rest is parsed as hex,
                    // so "1a;x=y" gives 26. Size 0 moves to trailers in line mode; any other size
                    // switches to block mode for exactly that many bytes. The empty line that ends
                    // each chunk's data reaches here with no bytes and is ignored.
                    if (bodyState == 2 && lineMode) {
                        if (data.Length > 0) {
                            try {
                                string sizeLine = TextHelper.BytesToString(data).Trim();
                                int semicolon = sizeLine.IndexOf(";");
                                if (semicolon > 0) {
                                    sizeLine = TextHelper.Slice(sizeLine, 0, semicolon);
                                }
                                remainingLength = this.ParseLength(sizeLine, 16);
                                if (remainingLength == 0) {
                                    bodyState = 4;
                                }
                                else {
                                    bodyState = 3;
                                    this.ResetStream(false, remainingLength);
                                }
                            }
                            catch(EngineException chunkError) {
                                try {
                                    this.r(false, false);
                                }
                                catch (EngineException) {
                                }
                                this.w(chunkError);
                            }
                        }
                    }
                    else if (bodyState == 4) {
                        if (data.Length > 0) {
                            transferredHeaders.Write(data).Write(LicenseChecker.mm);
                            string trailerLine = TextHelper.BytesToString(data);
                            string trailerName = MimeHelper.EP(trailerLine);
                            string trailerValue = MimeHelper.Ew(trailerLine);
                            if (redirectLocation.Length == 0) {
                                this.AddResponseHeader(trailerName, trailerValue);
                            }
                        }
                        else {
                            readState = 3;
                        }
                    }
                    else {
                        if (redirectLocation.Length == 0) {
                            int length = data.Length;
                            // Length-delimited data is cut to the bytes still expected: with 100
                            // remaining and a 4096-byte block only 100 are used. consumed keeps
                            // that wire count, because decompression changes length below.
                            if (bodyState == 3 || bodyState == 1){
                                length = (int)Math.Min(length, remainingLength);
                                remainingLength -= length;
                            }

                            int consumed = length;
                            if (inflater != null){
                                // The gzip header is collected across blocks until it is complete;
                                // each early break still calls UpdateReadState so the transport
                                // keeps reading, and parsing restarts from the collected bytes
                                // next time.
                                if (compressionType == CompressionTypes.Gzip && !gzipHeaderDone){
                                    gzipHeader.Write(data);
                                    int pos = 0;
                                    byte[] header = gzipHeader.ToArray();
                                    if (pos + 3 > header.Length){
                                        this.UpdateReadState(data.Length);
                                        break;
                                    }
                                    // The first three bytes must be the gzip identification bytes
                                    // 31 and 139 and compression method 8 (deflate).
                                    if (header[pos++] != 31 || header[pos++] != 139 || header[pos++] != 8){
                                        throw new EngineException(102, "The GZIP header is invalid.");
                                    }
                                    if (pos + 7 > header.Length){
                                        this.UpdateReadState(data.Length);
                                        break;
                                    }
                                    // Any flag bit in the mask 208 makes the header rejected. The
                                    // four modification-time bytes and the extra-flags and OS
                                    // bytes are then skipped.
                                    int flags = header[pos++];
                                    if ((flags & 208) != 0){
                                        throw new EngineException(102, "The GZIP header is invalid.");
                                    }
                                    pos += 4;
                                    pos++;
                                    pos++;
                                    // FEXTRA (4): a little-endian 2-byte length, then that many
                                    // bytes are skipped; for bytes 5 and 1 the length is 5 + (1 <<
                                    // 8) = 261.
                                    if ((flags & 4) != 0){
                                        if (pos + 2 > header.Length){
                                            this.UpdateReadState(data.Length);
                                            break;
                                        }
                                        byte lowByte = header[pos++];
                                        byte highByte = header[pos++];
                                        int extraLength = lowByte + (highByte << 8);
                                        if (pos + extraLength > header.Length){
                                            this.UpdateReadState(data.Length);
                                            break;
                                        }
                                        int skipped = 0;
                                        while (skipped < extraLength){
                                            pos++;
                                            skipped++;
                                        }
                                    }
                                    // FNAME (8) and FCOMMENT (16) are zero-terminated strings
                                    // skipped up to and including the zero byte.
                                    if ((flags & 8) != 0){
                                        do{}
                                        while (pos < header.Length && header[pos++] != 0) ;
                                        if (pos >= header.Length){
                                            this.UpdateReadState(data.Length);
                                            break;
                                        }
                                    }
                                    if ((flags & 16) != 0){
                                        do{}
                                        while (pos < header.Length && header[pos++] != 0) ;
                                        if (pos >= header.Length){
                                            this.UpdateReadState(data.Length);
                                            break;
                                        }
                                    }
                                    // FHCRC (2): a 2-byte header checksum that is skipped, not
                                    // verified.
                                    if ((flags & 2) != 0){
                                        if (pos + 2 > header.Length){
                                            this.UpdateReadState(data.Length);
                                            break;
                                        }
                                        pos++;
                                        pos++;
                                    }
                                    // Whatever follows the header in the collected bytes is the
                                    // first compressed data, and the collector is emptied.
                                    gzipHeaderDone = true;
                                    data = TextHelper.CopyRange(header, pos, header.Length - pos);
                                    length = data.Length;
                                    gzipHeader.Clear();
                                }
                                // The block is fed to the inflater and drained in 65536-byte steps
                                // while EA() returns a positive value, so one compressed block can
                                // yield output larger than the buffer; data and length then
                                // describe the inflated bytes.
                                inflater.v(data, 0, length);
                                int inflated = 0;
                                do{
                                    inflated = inflater.y(inflateBuffer, 0, inflateBuffer.Length);
                                    inflatedData.F(inflateBuffer, 0, inflated);
                                }
                                while (inflater.EA() > 0);
                                data = inflatedData.A();
                                length = data.Length;
                                inflatedData.S();
                            }
                            // The limit is checked against bytesReceived before this block is
                            // added, using the decoded length: with a limit of 1000, 800 bytes
                            // already received and 500 decoded, 200 are kept. A zero or negative
                            // result stores nothing.
                            if (receiveMode == 1 && transferredDataLimit > 0) {
                                length = Math.Min(length, (int)(transferredDataLimit - bytesReceived));
                            }
                            bytesReceived += consumed;
                            if (receiveMode == 1){
                                if (length > 0){
                                    transferredData.Write(data, 0, length);
                                }
                                // Progress events get the whole decoded array even when the limit
                                // stored fewer bytes.
                                this.RaiseData(1, bytesReceived, data);
                            }
                            else if (receiveMode == 2) {
                                try {
                                    this.C(data, 0, length, LicenseChecker.mj);
                                    this.RaiseData(1, bytesReceived, LicenseChecker.mj);
                                }
                                catch(EngineException bodyError) {
                                    receiveMode = 0;
                                    this.w(bodyError);
                                    ((LicenseChecker)this).Lq(bodyError);
                                }
                            }
                        }
                        else {
                            // While redirecting, the body is only counted so the connection can be
                            // drained for reuse.
                            bytesReceived += data.Length;
                        }
                        this.UpdateReadState(data.Length);
                    }
                    break;
            }
        }
        /// <summary>
        /// Advances framing after a body block. Other bodyState values change nothing here, so a
        /// body with no length ends only when the connection does.
        /// </summary>
        private void UpdateReadState(int length) {
            switch (bodyState) {
                case 3:
                    // A finished chunk returns to line mode to read the line that ends its data
                    // and then the next size line.
                    if (remainingLength == 0) {
                        bodyState = 2;
                        this.ResetStream(true, 0);
                    }
                    else if (remainingLength < this.Eq()) {
                        this.ResetStream(false, remainingLength);
                    }
                    break;
                case 1:
                    // A finished Content-Length body completes the response; when less than one
                    // block remains, the next read is shortened to exactly the remaining bytes.
                    if (remainingLength == 0) {
                        readState = 3;
                        this.ResetStream(true, 0);
                    }
                    else if (remainingLength < this.Eq()){
                        this.ResetStream(false, remainingLength);
                    }

                    // While redirecting, the response is treated as complete once bytesReceived
                    // plus this block reaches remainingLength.
                    if (redirectLocation.Length > 0 && bytesReceived + length >= remainingLength) {
                        readState = 3;
                    }
                    break;
            }
        }
        /// <summary>
        /// Switches the transport between line mode, using LicenseChecker.mm as the delimiter, and
        /// block mode of count bytes. The value from EO() is saved first, EC(false) is called while
        /// the mode changes, and the saved value is then passed to EC.
        /// </summary>
        protected internal void ResetStream(bool lineMode, long count) {
            bool connected = this.EO();
            this.EC(false);
            this.My(lineMode);
            this.EO(lineMode ? LicenseChecker.mm : LicenseChecker.mj);
            pk.Mn((int)count);
            this.EC(connected);
        }
        /// <summary>
        /// Virtual so subclasses can clear their own state as well; Send (action 4) and
        /// ConfigureSystemProxy call it.
        /// </summary>
        protected internal virtual void Reset() {
            this.ResetFields();
        }
        /// <summary>
        /// Restores URL, header, credential, proxy credential, cookie and decompression state to
        /// defaults. Settings such as keep-alive, HTTP version, user agent, Accept-Encoding,
        /// redirect mode and proxy host and port are left unchanged. persistentAuth stays on for
        /// schemes 4 and 5.
        /// </summary>
        private void ResetFields() {
            port = defaultPort;
            scheme = defaultScheme;
            postData = LicenseChecker.mj;
            this.currentMethod = range = redirectLocation = methodOverride = base.E = aao = statusLine = otherHeaders = pragma = referer = ifModifiedSince = from = accept = responseContentType = contentType = path = host = url = "";
            digest.ET();
            proxyDigest.ET();
            persistentAuth = aas == 4 || aas == 5;
            proxyAuthenticate = wwwAuthenticate = authChallenge = "";
            authAttempts = 0;
            proxySettings.SetUserName("");
            proxySettings.SetPassword("");
            proxySettings.AuthHeader = "";
            authorization = password = user = "";
            cookies.Clear();
            responseHeaderList.Clear();
            this.ResetDecompression();
        }
        private void ResetDecompression() {
            inflater = null;
            compressionType = -1;
            inflatedData = null;
            inflateBuffer = LicenseChecker.mj;
            gzipHeaderDone = false;
            gzipHeader.Clear();
        }
        /// <summary>
        /// Clears the counters and framing for one attempt; the upload log is emptied too, so
        /// GetTransferredRequest shows only the latest attempt.
        /// </summary>
        internal void ResetRequestState() {
            base.ES();
            remainingLength = 0;
            bytesReceived = 0;
            bodyState = 0;
            receiveMode = 0;
            if (uploadLog != null) {
                uploadLog.Clear();
            }
        }
        public bool IsIdle() {
            return currentAction == 0;
        }
        /// <summary>
        /// Decides whether the pending redirect is followed. Mode 2 parses the target relative to
        /// the current URL into scratch arrays and follows only when the scheme is unchanged, so an
        /// http page redirecting to https is not followed. With redirects left, the handler may
        /// veto through OnRedirect; when none are left, error 310 is passed to w and false is
        /// returned.
        /// </summary>
        private bool TryRedirect(int redirectsLeft) {
            if (redirectLocation.Length != 0) {
                bool follow = false;
                switch (followRedirects) {
                    case 1:
                        follow = true;
                        break;
                    case 2:
                        string[] schemeOut = new string[1] {
                            scheme
                        }
                        ;
                        string[] hostOut = new string[1] {
                            host
                        }
                        ;
                        int[] portOut = new int[1] {
                            port
                        }
                        ;
                        string[] pathOut = new string[1] {
                            path
                        }
                        ;
                        string[] userOut = new string[1] {
                            user
                        }
                        ;
                        string[] passwordOut = new string[1] {
                            password
                        }
                        ;
                        this.ParseUrl(redirectLocation, schemeOut, hostOut, pathOut, userOut, passwordOut, portOut, true);
                        follow = TextHelper.EqualsIgnoreCase(scheme, schemeOut[0]);
                        break;
                    default:
                        follow = false;
                        break;
                }
                if (follow) {
                    if (redirectsLeft > 0) {
                        bool[] accepted = new bool[1] { true };
                        this.OnRedirect(redirectLocation, accepted);
                        if (accepted[0]) {
                            // w(null) is called before ApplyUrl, which may itself throw when the
                            // target equals the current URL.
                            this.w(null);
                            this.ApplyUrl(redirectLocation, true);
                        }
                        return accepted[0];
                    }
                    else {
                        this.w(null);
                        this.w(new EngineException(310, "There were too many redirects."));
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Decides whether a challenge is answered by retrying. A server challenge takes precedence
        /// over a proxy challenge.
        /// </summary>
        private bool TryAuthenticate(bool[] closeConnection) {
            if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0) {
                bool forProxy = wwwAuthenticate.Length == 0;
                string challenge = forProxy ? proxyAuthenticate.ToLower() : wwwAuthenticate.ToLower();
                switch (forProxy ? proxySettings.GetState() : aas) {
                    case 0:
                    case 2:
                    case 6:
                        break;
                    case 1:
                        // Digest: only the first challenge is answered, since a second one after a
                        // digest reply means the credentials failed.
                        if (challenge.StartsWith("digest") && authAttempts == 0) {
                            this.w(null);
                        }
                        break;
                    case 4:
                    case 5:
                        // NTLM and Negotiate: the retry is set up unless a header was already sent
                        // and the server answered with no token, which marks the handshake as
                        // refused. For the server the connection is kept open, because these
                        // handshakes continue on the same connection; for a proxy it closes only
                        // when Proxy-Connection says "close".
                        if (challenge.StartsWith("ntlm") || challenge.StartsWith("negotiate")) {
                            if (forProxy) {
                                if (!(proxySettings.AuthHeader.Length != 0 && authChallenge.Length == 0)) {
                                    this.w(null);
                                }
                                HeaderEntry proxyConnection = MimeHelper.H(responseHeaderList, "Proxy-Connection");
                                closeConnection[0] = proxyConnection != null && TextHelper.EqualsIgnoreCase(proxyConnection.S(), "close");
                            }
                            else {
                                if (!(authorization.Length != 0 && authChallenge.Length == 0)) {
                                    this.w(null);
                                    closeConnection[0] = false;
                                }
                            }
                        }
                        break;
                    case 7:
                        break;
                }
            }
            // True only when mt is null after the calls above.
            return mt == null;
        }
        /// <summary>
        /// authAttempts is reset after every action, including one that throws, so the next
        /// action's ShouldSendBody and digest logic start fresh.
        /// </summary>
        public void Perform(int action) {
            try {
                this.PerformAction(action);
            }
            finally {
                authAttempts = 0;
            }
        }
        /// <summary>
        /// Runs one action to completion, repeating the request for each followed redirect and each
        /// answered authentication challenge. Action 0 only calls MI through ITimeoutSettings. A
        /// second action while one is running throws 143.
        /// </summary>
        public void PerformAction(int action) {
            if (action == 0) {
                ((ITimeoutSettings)this).MI();
            }
            else {
                if (currentAction != 0) {
                    throw new EngineException(143, "Busy performing other action.");
                }
                currentAction = action;
                int redirectsLeft = maxRedirects;
                try {
                    do{
                        // Every retry starts from empty response state so headers, body, redirect
                        // target and decompression from the previous attempt cannot leak into this
                        // one.
                        this.ResetRequestState();
                        responseHeaderList.Clear();
                        this.ResetDecompression();
                        this.statusLine = "";
                        redirectLocation = "";
                        this.responseContentType = "";
                        readState = 0;
                        transferredHeaders.Clear();
                        transferredData.Clear();
                        try {
                            // Headers are built before each attempt so a challenge from the
                            // previous response is answered now. A challenge that still yields no
                            // header records error 160 instead of sending a request that would
                            // fail the same way.
                            if (currentAction != 4) {
                                this.BuildAuthorization();
                                this.BuildProxyAuthorization();
                            }
                            if (currentAction != 4 && wwwAuthenticate.Length > 0 && authorization.Length == 0) {
                                this.w(new EngineException(160, "Server requires authentication but valid authorization credentials could not be found."));
                            }
                            else if (currentAction != 4 && proxyAuthenticate.Length > 0 && proxySettings.AuthHeader.Length == 0) {
                                this.w(new EngineException(160, "Server requires proxy authentication but valid proxy authorization credentials could not be found."));
                            }
                            else {
                                switch (currentAction) {
                                    case 1:
                                        this.ProcessRequest("GET", false);
                                        break;
                                    case 2:
                                        this.ProcessRequest("POST", true);
                                        break;
                                    case 3:
                                        this.ProcessRequest("HEAD", false);
                                        break;
                                    case 4:
                                        this.Reset();
                                        return;
                                    case 5:
                                        this.ProcessRequest("PUT", true);
                                        break;
                                    case 6:
                                        this.ProcessRequest("DELETE", false);
                                        break;
                                }
                            }
                        }
                        catch (EngineException requestError) {
                            // Request errors, including the 151 that CheckResponseStatus throws
                            // for redirects and challenges, are wrapped and passed to w so the
                            // redirect and authentication checks below can run.
                            this.w(new EngineException(requestError));
                        }
                        // The connection stays open only when keep-alive is on and the server did
                        // not answer "Connection: close".
                        bool keepOpen = keepAlive;
                        if (keepOpen) {
                            HeaderEntry connection = MimeHelper.H(responseHeaderList, "Connection");
                            keepOpen = connection == null || !TextHelper.EqualsIgnoreCase(connection.S(), "close");
                        }
                        bool[] closeConnection = new bool[1] { !keepOpen };
                        bool retry = false;
                        bool authRetry = false;
                        // Error codes 151 and 32000 first try a redirect, which resets
                        // authAttempts, and otherwise an authentication retry, which increments
                        // it. Error 201 forces the connection closed.
                        if (mt != null) {
                            switch (mt.v()) {
                                case 151:
                                case 32000:
                                    if (this.TryRedirect(redirectsLeft)) {
                                        redirectsLeft--;
                                        authAttempts = 0;
                                        retry = true;
                                    }
                                    else if (this.TryAuthenticate(closeConnection)) {
                                        authAttempts++;
                                        retry = true;
                                        authRetry = true;
                                    }
                                    break;
                                case 201:
                                    closeConnection[0] = true;
                                    break;
                            }
                        }
                        // Without keep-alive the loop waits for the connection to end unless an
                        // authentication retry needs it; an explicit close calls r(false, false)
                        // and always waits, spinning MA while EC() or pr.MM() is true.
                        bool waitForClose = !keepOpen && !closeConnection[0] && !authRetry;
                        if (closeConnection[0]) {
                            this.r(false, false);
                            waitForClose = true;
                        }
                        if (waitForClose) {
                            while (this.EC() || (pr != null && pr.MM())) {
                                ((ITimeoutSettings)this).MA();
                            }
                        }
                        if (retry) {
                            continue;
                        }
                        break;
                    }
                    while (true);
                }
                finally {
                    currentAction = 0;
                    this.Mr();
                    redirectLocation = "";
                    wwwAuthenticate = "";
                    proxyAuthenticate = "";
                    this.ResetDecompression();
                    base.LG();
                }
                this.K();
            }
        }
        public string GetRequestUrl() {
            return url;
        }
        public void SetUrl(string value) {
            this.ApplyUrl(value, false);
        }
        /// <summary>
        /// Splits a URL into scheme, host, port, path and credentials. An empty URL restores
        /// defaults. A redirect resolves against the current scheme, host, port and path, so
        /// relative locations work; a URL set directly starts from the default scheme and a default
        /// port chosen by its prefix.
        /// </summary>
        private void ApplyUrl(string newUrl, bool redirect) {
            int[] portOut;
            string[] schemeOut, hostOut, pathOut, userOut, passwordOut;
            string oldHost;
            int oldPort;
            string message, upper;
            portOut = new int[1];
            schemeOut = new string[1] {
                ""
            }
            ;
            hostOut = new string[1] {
                ""
            }
            ;
            pathOut = new string[1] {
                ""
            }
            ;
            userOut = new string[1] {
                ""
            }
            ;
            passwordOut = new string[1] {
                ""
            }
            ;
            oldHost = host;
            oldPort = port;
            if (newUrl.Length == 0) {
                url = "";
                scheme = defaultScheme;
                host = "";
                port = defaultPort;
                path = "";
                user = "";
                password = "";
            }
            else {
                if (redirect) {
                    // Redirecting to the URL already requested calls r(false, false) and throws
                    // 151 unless allowIdenticalRedirect is set.
                    if (!allowIdenticalRedirect && newUrl.Equals(url)) {
                        this.r(false, false);
                        message = "Attempting to redirect to identical URL.  Aborting connection.";
                        throw new EngineException(151, message);
                    }
                    schemeOut[0] = scheme;
                    hostOut[0] = host;
                    portOut[0] = port;
                    pathOut[0] = path;
                }
                else {
                    // The prefix test is case-insensitive because httpScheme and httpsScheme hold
                    // uppercase names; defaultPort keeps the value and ResetFields later uses it.
                    upper = newUrl.ToUpper();
                    if (upper.StartsWith(this.httpScheme + ":")) {
                        defaultPort = 80;
                    }
                    else if (upper.StartsWith(this.httpsScheme + ":")) {
                        defaultPort = 443;
                    }
                    portOut[0] = defaultPort;
                    schemeOut[0] = defaultScheme;
                }
                url = newUrl;
                this.ParseUrl(newUrl, schemeOut, hostOut, pathOut, userOut, passwordOut, portOut, redirect);
                path = pathOut[0];
                // A change of scheme, host or port calls r(false, false).
                if (!(TextHelper.EqualsIgnoreCase(scheme, schemeOut[0]) && TextHelper.EqualsIgnoreCase(host, hostOut[0]) && port == portOut[0])) {
                    this.r(false, false);
                }
                if (schemeOut[0].Length > 0) {
                    scheme = schemeOut[0];
                }
                if (hostOut[0].Length > 0) {
                    host = hostOut[0];
                }
                if (portOut[0] != 0) {
                    port = portOut[0];
                }
                // Digest state restarts for the new target; scheme, host and port then take the
                // parsed values.
                digest.ET();
                proxyDigest.ET();
                scheme = schemeOut[0];
                host = hostOut[0];
                port = portOut[0];
                // Credentials from the URL always replace the stored ones. A URL without
                // credentials keeps them when set directly or when followRedirects is 1, and
                // clears them on a redirect under any other mode.
                if (!((!redirect || followRedirects == 1) && userOut[0].Length == 0 && passwordOut[0].Length == 0)){
                    user = userOut[0];
                    password = passwordOut[0];
                }
                if (!redirect) {
                    // Cookies are filtered only when a directly set URL moves to another host or
                    // port, not on redirects.
                    if (port != oldPort || !TextHelper.EqualsIgnoreCase(host, oldHost)) {
                        this.RemoveExpiredCookies();
                    }
                }
                // Authorization is rebuilt because digest headers include the path and Basic
                // headers the new credentials.
                this.BuildAuthorization();
                authAttempts = 0;
            }
        }
        /// <summary>
        /// Parses address into the one-element output arrays, leaving an output unchanged when the
        /// URL lacks that part. With relative set, a URL without "://" is resolved against the path
        /// already in pathOut.
        /// </summary>
        private void ParseUrl(string address, string[] schemeOut, string[] hostOut, string[] pathOut, string[] userOut, string[] passwordOut, int[] portOut, bool relative) {
            string query = "";
            string bracketHost = null;
            int index = address.IndexOf("[");
            if (index > -1) {
                string prefix = TextHelper.Slice(address, 0, index).Trim();
                if (prefix.EndsWith("://") || prefix.Length == 0) {
                    int close = address.IndexOf("]", index);
                    bracketHost = TextHelper.Slice(address, index, close + 1);
                    address = TextHelper.Slice(address, 0, index) + TextHelper.SubstringFrom(address, close + 1);
                }
            }
            // The query is cut off at the first "?" and appended again after the path is encoded.
            index = address.IndexOf("?");
            if (index > -1) {
                query = TextHelper.SubstringFrom(address, index + 1);
                address = TextHelper.Slice(address, 0, index);
            }
            index = address.IndexOf("://");
            // Only http and https set a default port; other schemes keep the port passed in.
            if (index > -1) {
                string parsedScheme = schemeOut[0] = TextHelper.Slice(address, 0, index);
                if (TextHelper.EqualsIgnoreCase(parsedScheme, this.httpScheme)) {
                    portOut[0] = 80;
                } else if (TextHelper.EqualsIgnoreCase(parsedScheme, this.httpsScheme)) {
                    portOut[0] = 443;
                }
                address = TextHelper.SubstringFrom(address, index + 3);
                pathOut[0] = "";
            }
            // Relative resolution: an absolute path replaces the old one, a leading "./" is
            // dropped, and anything else replaces the last segment of the current path, so
            // "/a/b/c" with "d" gives "/a/b/d" and an old path with no "/" gives "/d".
            if (index < 0 && relative) {
                if (address[0] == '/') {
                    pathOut[0] = address;
                }
                else {
                    if (address[0] == '.' && address[1] == '/') {
                        address = TextHelper.SubstringFrom(address, 2);
                    }
                    int end = pathOut[0].Length;
                    while (end > 0 && pathOut[0][end - 1] != '/') {
                        end--;
                    }
                    if (end == 0) {
                        pathOut[0] = "/" + address;
                    }
                    else {
                        pathOut[0] = pathOut[0].Substring(0, end) + address;
                    }
                }
            }
            else {
                index = address.IndexOf("/");
                if (index > -1) {
                    pathOut[0] = TextHelper.SubstringFrom(address, index);
                    address = TextHelper.Slice(address, 0, index);
                }
                // A ":" followed later by "@" separates user and password, so the port is the next
                // ":": "user:pw@host:81" gives port 81, host "host", user "user", password "pw". A
                // non-numeric port makes Int32.Parse throw.
                index = address.IndexOf(":");
                if (index > -1 && address.IndexOf("@", index) > -1) {
                    index = address.IndexOf(":", index + 1);
                }
                if (index > -1) {
                    portOut[0] = Int32.Parse(TextHelper.SubstringFrom(address, index + 1));
                    address = TextHelper.Slice(address, 0, index);
                }
                hostOut[0] = address;
                index = address.IndexOf("@");
                if (index > -1) {
                    hostOut[0] = TextHelper.SubstringFrom(address, index + 1);
                    address = TextHelper.Slice(address, 0, index);
                    index = address.IndexOf(":");
                    if (index > -1) {
                        passwordOut[0] = TextHelper.SubstringFrom(address, index + 1);
                        address = TextHelper.Slice(address, 0, index);
                    }
                    userOut[0] = address;
                }
            }
            if (bracketHost != null) {
                hostOut[0] = bracketHost;
                this.Mv(true);
            }
            // The encoding choice depends on relative: redirect targets follow
            // encodeRedirectLocation and direct URLs follow encodeUrl; an empty path becomes "/"
            // before encoding.
            bool encode = relative ? encodeRedirectLocation : encodeUrl;
            if (pathOut[0].Length == 0) {
                pathOut[0] = "/";
            }
            if (encode) {
                if (pathOut[0].Length > 0) {
                    pathOut[0] = this.EncodeUrlPart(pathOut[0], false);
                }
                if (query.Length > 0) {
                    if (encodeQueryString) {
                        query = this.EncodeUrlPart(query, true);
                    }
                }
            }
            if (query.Length > 0) {
                pathOut[0] = pathOut[0] + "?" + query;
            }
        }
        /// <summary>
        /// Sets the encoder's handling of '/' and '=' differently for a path and for a query before
        /// encoding the text.
        /// </summary>
        protected internal string EncodeUrlPart(string text, bool isQuery) {
            urlEncoder.H('/', !isQuery);
            urlEncoder.H('=', isQuery);
            urlEncoder.EP(TextHelper.GetBytes(text));
            urlEncoder.ET();
            return TextHelper.BytesToString(urlEncoder.EA());
        }
        public string GetRequestPath() {
            return path;
        }
        public ProxyEntry GetProxySettings() {
            return proxySettings;
        }
        public void SetProxySettings(ProxyEntry value) {
            proxySettings = value;
        }
        public byte[] GetPostData() {
            return postData;
        }
        public void SetPostData(byte[] value) {
            postData = TextHelper.CopyBytes(value);
        }
        public string GetContentType() {
            return contentType;
        }
        public void SetContentType(string value) {
            contentType = value != null ? value : "";
        }
        public string GetResponseContentType() {
            return this.responseContentType;
        }
        /// <summary>
        /// Enabling always starts a new empty log; disabling drops the existing one.
        /// </summary>
        public void EnableUploadLog(bool enable) {
            if (enable) {
                uploadLog = new ByteBuffer();
            }
            else {
                uploadLog = null;
            }
        }
        public string GetTransferredRequest() {
            if (uploadLog == null) {
                return "";
            }
            else return TextHelper.BytesToString(uploadLog.ToArray());
        }
        public bool GetAllowCompression() {
            return allowCompression;
        }
        public void SetAllowCompression(bool value) {
            allowCompression = value;
        }
        public bool GetUseChunked() {
            return useChunked;
        }
        public void SetUseChunked(bool value) {
            useChunked = value;
        }
        /// <summary>
        /// Rebuilds the header from the current scheme and credentials before returning it; schemes
        /// the builder does not handle, such as 2, keep the stored value.
        /// </summary>
        public string GetAuthorization() {
            this.BuildAuthorization();
            return authorization;
        }
        /// <summary>
        /// Builds the proxy authorization header for the proxy auth state: 0 Basic whenever a user
        /// name or password is set; 1 digest only after a proxy challenge, hashing the current
        /// method, path and post data; 4 an NTLM or Negotiate token when sending before a challenge
        /// is allowed or a challenge exists. Any other state leaves a manually set header in place.
        /// </summary>
        private void BuildProxyAuthorization() {
            switch (proxySettings.GetState()) {
                case 0:
                    proxySettings.AuthHeader = "";
                    if (proxySettings.GetUserName().Length != 0 || proxySettings.GetPassword().Length != 0) {
                        proxySettings.AuthHeader = "Basic " + TextHelper.Encode(1, proxySettings.GetUserName() + ":" + proxySettings.GetPassword());
                    }
                    break;
                case 1:
                    proxySettings.AuthHeader = "";
                    if ((proxySettings.GetUserName().Length != 0 || proxySettings.GetPassword().Length != 0) && proxyAuthenticate.Length > 0) {
                        proxyDigest.v(proxySettings.GetUserName(), proxySettings.GetPassword());
                        proxyDigest.u(this.currentMethod, this.GetRequestPath(), this.GetPostData());
                        proxySettings.AuthHeader = proxyDigest.EA();
                    }
                    break;
                case 4:
                    proxySettings.AuthHeader = "";
                    if (!proxyAuthenticateAfterHeader || proxyAuthenticate.Length != 0) {
                        proxySettings.AuthHeader = authMechanism + " " + this.u(authMechanism, proxySettings.GetUserName(), proxySettings.GetPassword(), host, authChallenge);
                    }
                    break;
            }
        }
        /// <summary>
        /// Builds the Authorization header in the same way for the server: 0 Basic, 1 digest after
        /// a challenge, 4 the mechanism from the latest challenge, 5 Negotiate. Other schemes leave
        /// the stored value unchanged. negotiateComplete is cleared first so it reflects only this
        /// call.
        /// </summary>
        private void BuildAuthorization() {
            negotiateComplete = false;
            switch (aas) {
                case 0:
                    authorization = "";
                    if (user.Length != 0 || password.Length != 0) {
                        authorization = "Basic " + TextHelper.Encode(1, user + ":" + password);
                    }
                    break;
                case 1:
                    authorization = "";
                    if ((user.Length != 0 || password.Length != 0) && wwwAuthenticate.Length > 0) {
                        digest.v(user, password);
                        digest.u(this.currentMethod, this.GetRequestPath(), this.GetPostData());
                        authorization = digest.EA();
                    }
                    break;
                case 4:
                    authorization = "";
                    if (!authenticateAfterHeader || wwwAuthenticate.Length > 0) {
                        authorization = authMechanism + " " + this.u(authMechanism, user, password, host, authChallenge);
                    }
                    break;
                case 5:
                    authorization = "";
                    if (!authenticateAfterHeader || wwwAuthenticate.Length > 0) {
                        // The service principal comes from MH() or defaults to "HTTP/" plus the
                        // host, so host "srv" gives "HTTP/srv"; completion is checked on the token
                        // before the "Negotiate " prefix is added.
                        string servicePrincipal = this.MH();
                        if (servicePrincipal == null || servicePrincipal.Length == 0) servicePrincipal = "HTTP/" + host;
                        authorization = this.u("Negotiate", user, password, servicePrincipal, authChallenge);
                        negotiateComplete = WindowsSecurityContext.IsNegotiateComplete(authorization);
                        authorization = "Negotiate " + authorization;
                    }
                    break;
            }
        }
        public string GetUserName() {
            return user;
        }
        public void SetUserName(string value) {
            user = TextHelper.NullToEmpty(value);
        }
        public string GetPassword() {
            return password;
        }
        public void SetPassword(string value) {
            password = TextHelper.NullToEmpty(value);
        }
        /// <summary>
        /// A manually set header switches the scheme to 2, unless it is already 2 or 6, so
        /// BuildAuthorization stops overwriting it.
        /// </summary>
        public void SetAuthorization(string value) {
            authorization = TextHelper.NullToEmpty(value);
            if (aas != 2 && aas != 6) {
                aas = 2;
            }
        }
        /// <summary>
        /// Changing the scheme clears credentials and any built header so a header from the old
        /// scheme is not sent under the new one.
        /// </summary>
        public void SetAuthScheme(int authScheme) {
            if (aas != authScheme) {
                aas = authScheme;
                authorization = password = user = "";
            }
            persistentAuth = aas == 4 || aas == 5;
        }
        public void SetAccept(string value) {
            this.accept = value != null ? value : "";
        }
        public string GetFromHeader() {
            return from;
        }
        public void SetFromHeader(string value) {
            from = value != null ? value : "";
        }
        public string GetUserAgent() {
            return userAgent;
        }
        public void SetUserAgent(string value) {
            userAgent = value != null ? value : "";
        }
        public string GetIfModifiedSince() {
            return ifModifiedSince;
        }
        public void SetIfModifiedSince(string value) {
            ifModifiedSince = value != null ? value : "";
        }
        public string GetOtherHeaders() {
            return this.otherHeaders;
        }
        public void SetOtherHeaders(string value) {
            this.otherHeaders = TransportBase.Ly(value);
        }
        public string GetStatusLine() {
            return this.statusLine;
        }
        public bool GetUsePlatformClient() {
            return usePlatformClient;
        }
        public void SetUsePlatformClient(bool value) {
            usePlatformClient = value;
        }
        public string GetHttpVersion() {
            return httpVersion;
        }
        public void SetHttpVersion(string value) {
            httpVersion = value != null ? value : "";
        }
        public int GetFollowRedirects() {
            return followRedirects;
        }
        public void SetFollowRedirects(int value) {
            followRedirects = value;
        }
        public long GetTransferredDataLimit() {
            return transferredDataLimit;
        }
        /// <summary>
        /// Negative limits become 0, which means no limit.
        /// </summary>
        public void SetTransferredDataLimit(long value) {
            transferredDataLimit = value >= 0 ? value : 0;
        }
        public Cookie GetCookie(int index) {
            this.EnsureCookie(index);
            return (Cookie)cookies.w(index);
        }
        /// <summary>
        /// Throws 156 for an index outside the list and fills an empty slot with a new Cookie so
        /// GetCookie never returns null.
        /// </summary>
        internal void EnsureCookie(int index) {
            if (index < 0 || index >= cookies.H()) {
                throw new EngineException(156, "Invalid cookie index.");
            }
            if (cookies.w(index) == null) {
                cookies.C(new Cookie(), index);
            }
        }
        /// <summary>
        /// Returns the live list, which is cleared at the start of the next request.
        /// </summary>
        public ObjectList GetResponseHeaders() {
            return responseHeaderList;
        }
        public string GetOverrideUrl() {
            return this.methodOverride;
        }
        public void SetOverrideUrl(string value) {
            this.methodOverride = TextHelper.NullToEmpty(value);
        }
        public byte[] GetTransferredData() {
            return transferredData.ToArray();
        }
        public string GetTransferredHeaders() {
            return transferredHeaders.GetText();
        }
        /// <summary>
        /// Empties transferredData, the buffer that holds the response body.
        /// </summary>
        protected internal void ClearUploadLog() {
            transferredData.Clear();
        }
        /// <summary>
        /// Runs a two-step SOAP token exchange against the current URL: each step posts an envelope
        /// carrying a token from the security context through Perform(2) and parses the reply as
        /// XML. The result joins five values with ";": the decrypted key in base64, the first
        /// attribute of SecurityContextToken, its Identifier text, the Expires text and the first
        /// attribute of the response element. postData is left holding the second envelope
        /// afterwards.
        /// </summary>
        private string GetSpnegoSecurityData() {
            WindowsSecurityContext security = new WindowsSecurityContext(false, false, false);
            security.SetSslMode(this.MC());
            security.SetKeepContext(true);
            HttpSession parser = new HttpSession(null, mw);
            parser.Ld(true);
            string firstToken = TextHelper.ToBase64(security.GetToken("NTLM", user, "", password, "", LicenseChecker.mj, null));
            string messageId = TextHelper.NewId();
            string contextId = TextHelper.NewId();
            string firstRequest = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + this.GetRequestUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + firstToken + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
            this.SetPostData(HeaderCodec.MM(firstRequest));
            this.Perform(2);
            string firstResponse = HeaderCodec.MG(this.GetTransferredData());
            parser.LI(firstResponse);
            parser.LT("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
            byte[] serverToken = TextHelper.FromBase64(parser.Lb());
            string secondToken = TextHelper.ToBase64(security.GetToken("NTLM", user, "", password, "", serverToken, null));
            messageId = TextHelper.NewId();
            string secondRequest = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + this.GetRequestUrl() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + secondToken + "</t:BinaryExchange>    </t:RequestSecurityTokenResponse>  </s:Body></s:Envelope>";
            this.SetPostData(HeaderCodec.MM(secondRequest));
            this.Perform(2);
            string secondResponse = HeaderCodec.MG(this.GetTransferredData());
            // The parser is cleared before the second reply is loaded, so paths from the first
            // document no longer apply.
            parser.LO();
            parser.LI(secondResponse);
            bool[] secure = new bool[1] { TextHelper.EqualsIgnoreCase(scheme, this.httpsScheme) };
            parser.LT("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            byte[] cipherValue = TextHelper.FromBase64(parser.Lb());
            string result = TextHelper.ToBase64(security.Decrypt(cipherValue, 0, secure));
            parser.LT("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            result = result + ";" + ((MarkupAttribute)parser.LM().Z(0)).GetValue();
            parser.LT("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            result = result + ";" + parser.Lb();
            parser.LT("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            result = result + ";" + parser.Lb();
            parser.LT("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            result = result + ";" + ((MarkupAttribute)parser.LM().Z(0)).GetValue();
            return result;
        }
        /// <summary>
        /// Reads or writes a setting by name: when y() is true the value is returned, otherwise the
        /// value from the setting is stored and "" returned. Names not handled here go to the base
        /// class, and so do writes to read-only names such as TransferredData, because their branch
        /// also requires y().
        /// </summary>
        protected internal override string GetSetting(FieldReader setting) {
            if (setting.A("UsePlatformHTTPClient")) {
                if (setting.y()) {
                    return "" + this.GetUsePlatformClient();
                }
                this.SetUsePlatformClient(setting.I());
            }
            else if (setting.A("HttpVersion")) {
                if (setting.y()) {
                    return this.GetHttpVersion();
                }
                this.SetHttpVersion(setting.b());
            }
            else if (setting.A("UseChunkedEncoding")) {
                if (setting.y()) {
                    return "" + this.GetUseChunked();
                }
                this.SetUseChunked(setting.I());
            }
            else if (setting.A("IgnoreInvalidChunkHeaders")) {
            }
            else if (setting.A("AllowHTTPCompression")) {
                if (setting.y()) {
                    return "" + this.GetAllowCompression();
                }
                this.SetAllowCompression(setting.I());
            }
            else if (setting.A("UserAgent")) {
                if (setting.y()) {
                    return this.GetUserAgent();
                }
                this.SetUserAgent(setting.b());
            }
            else if (setting.A("Authorization")) {
                if (setting.y()) {
                    return this.GetAuthorization();
                }
                this.SetAuthorization(setting.b());
            }
            else if (setting.A("TransferredDataLimit") || setting.A("MaxTransferredData")) {
                if (setting.y()) {
                    return "" + transferredDataLimit;
                }
                transferredDataLimit = setting.n();
            }
            else if (setting.A("TransferredData") && setting.y()) {
                return TextHelper.BytesToString(this.GetTransferredData());
            }
            else if (setting.A("TransferredHeaders") && setting.y()) {
                return this.GetTransferredHeaders();
            }
            else if (setting.A("StatusLine") && setting.y()) {
                return this.GetStatusLine();
            }
            else if (setting.A("TransferredRequest")) {
                if (setting.y()) {
                    return "" + this.GetTransferredRequest();
                }
                // Writing "On" (any case) enables the request log; any other value disables it.
                this.EnableUploadLog(TextHelper.EqualsIgnoreCase(setting.d(), "On"));
            }
            else if (setting.A("SentHeaders") && setting.y()) {
                return sentRequestBytes == null ? "" : TextHelper.BytesToString(sentRequestBytes);
            }
            else if (setting.A("ReturnedContentType") && setting.y()) {
                return this.GetResponseContentType();
            }
            else if (setting.A("KeepAlive")) {
                if (setting.y()) {
                    return "" + this.GetKeepAlive();
                }
                this.SetKeepAlive(setting.I());
            }
            else if (setting.A("ProxyAuthScheme")) {
                if (setting.y()) {
                    return "" + proxySettings.GetState();
                }
                proxySettings.SetState(setting.K());
            }
            else if (setting.A("ProxyAuthorization")) {
                if (setting.y()) {
                    return proxySettings.GetAuthHeader();
                }
                proxySettings.SetAuthHeader(setting.b());
            }
            else if (setting.A("ProxyPassword")) {
                if (setting.y()) {
                    return proxySettings.GetPassword();
                }
                proxySettings.SetPassword(setting.b());
            }
            else if (setting.A("ProxyUser")) {
                if (setting.y()) {
                    return proxySettings.GetUserName();
                }
                proxySettings.SetUserName(setting.b());
            }
            else if (setting.A("ProxyServer")) {
                if (setting.y()) {
                    return proxySettings.GetHost();
                }
                proxySettings.SetHost(setting.b());
            }
            else if (setting.A("ProxyPort")) {
                if (setting.y()) {
                    return "" + proxySettings.GetPort();
                }
                proxySettings.SetPort(setting.K());
            }
            else if (setting.A("ProxySSL") && sf) {
                if (setting.y()) {
                    return "" + proxySettings.GetProxyMode();
                }
                proxySettings.SetProxyMode(setting.K());
            }
            else if (setting.A("IfModifiedSince")) {
                if (setting.y()) {
                    return this.GetIfModifiedSince();
                }
                this.SetIfModifiedSince(setting.d());
            }
            else if (setting.A("LocalFile")) {
                if (setting.y()) {
                    return base.Ej();
                }
                base.Lq(setting.d());
            }
            else if (setting.A("MaxHTTPCookies")) {
                if (setting.y()) {
                    return "" + maxCookies;
                }
                maxCookies = setting.K();
            }
            else if (setting.A("MaxHeaders")) {
                if (setting.y()) {
                    return "" + maxHeaders;
                }
                maxHeaders = setting.K();
            }
            else if (setting.A("AcceptEncoding")) {
                if (setting.y()) {
                    return "" + acceptEncoding;
                }
                acceptEncoding = setting.b();
            }
            else if (setting.A("EncodeURL")) {
                if (setting.y()) {
                    return "" + encodeUrl;
                }
                encodeUrl = setting.I();
            }
            else if (setting.A("EncodeQueryString")) {
                if (setting.y()) {
                    return "" + encodeQueryString;
                }
                encodeQueryString = setting.I();
            }
            else if (setting.A("EncodeRedirectLocation")) {
                if (setting.y()) {
                    return "" + encodeRedirectLocation;
                }
                encodeRedirectLocation = setting.I();
            }
            else if (setting.A("GetOn302Redirect")) {
                if (setting.y()) {
                    return "" + getOn302Redirect;
                }
                getOn302Redirect = setting.I();
            }
            else if (setting.A("AbsoluteURI")) {
                if (setting.y()) {
                    return "" + absoluteUri;
                }
                absoluteUri = setting.I();
            }
            else if (setting.A("AuthenticateAfterHeader")) {
                if (setting.y()) {
                    return "" + authenticateAfterHeader;
                }
                authenticateAfterHeader = setting.I();
            }
            else if (setting.A("PostDataAfterNegotiate")) {
                if (setting.y()) {
                    return "" + postDataAfterNegotiate;
                }
                postDataAfterNegotiate = setting.I();
            }
            else if (setting.A("DontClearCookiesOnUrlChange")) {
                if (setting.y()) {
                    return "" + keepCookiesOnUrlChange;
                }
                keepCookiesOnUrlChange = setting.I();
            }
            else if (setting.A("FollowRedirects")) {
                if (setting.y()) {
                    return "" + this.GetFollowRedirects();
                }
                this.SetFollowRedirects(setting.K());
            }
            else if (setting.A("MaxRedirectAttempts")) {
                if (setting.y()) {
                    return "" + maxRedirects;
                }
                maxRedirects = setting.K();
            }
            else if (setting.A("HttpCookies")) {
                if (setting.y()) {
                    return "" + this.cookieHeader;
                }
                this.cookieHeader = setting.b();
            }
            else if (setting.A("BytesTransferred") && setting.y()) {
                return "" + bytesReceived;
            }
            else if (setting.A("ChunkSize")) {
                if (setting.y()) {
                    return "" + chunkSize;
                }
                chunkSize = setting.K();
            }
            else if (setting.A("AllowIdenticalRedirectURL")) {
                if (setting.y()) {
                    return "" + allowIdenticalRedirect;
                }
                allowIdenticalRedirect = setting.I();
            }
            else if (setting.A("ProxyAuthenticateAfterHeader")) {
                if (setting.y()) {
                    return "" + proxyAuthenticateAfterHeader;
                }
                proxyAuthenticateAfterHeader = setting.I();
            }
            else if (setting.A("SpnegoSecurityData") && setting.y()) {
                return this.GetSpnegoSecurityData();
            }
            else if (setting.A("OtherHeaders")) {
                if (setting.y()) {
                    return "" + this.GetOtherHeaders();
                }
                this.SetOtherHeaders(setting.b());
            }
            else {
                return base.GetSetting(setting);
            }
            return "";
        }
        /// <summary>
        /// Each event method below passes its arguments to the matching handler method and does
        /// nothing when the owner is not an IResponseHandler.
        /// </summary>
        public override void RaiseError(int code, string message) {
            if (handler != null) {
                handler.Notify(code, message);
            }
        }
        public override void RaiseConnected(string text, int code, string description, string detail) {
            if (handler != null) {
                handler.NotifyDetailed(text, code, description);
            }
        }
        public override void RaiseLog(int level, string message) {
            if (handler != null) {
                handler.Warn(level, message);
            }
        }
        public override void RaiseState(int direction) {
            if (handler != null) {
                handler.Dismiss(direction);
            }
        }
        public override void RaiseData(int direction, long count, byte[] data) {
            // The percent value comes from aau[direction].LM(count), which measures against the
            // total stored for that direction.
            this.RaiseProgress(direction, count, aau[direction].LM(count), data);
        }
        public virtual void RaiseProgress(int direction, long count, int percentDone, byte[] data) {
            if (handler != null) {
                handler.WriteChunk(direction, count, percentDone, data);
            }
        }
        /// <summary>
        /// Bytes in either direction are appended to the request log when it is enabled, before the
        /// base class handles them.
        /// </summary>
        public override void RaiseBytes(int direction, byte[] data) {
            if (uploadLog != null) {
                uploadLog.Write(data, 0, data.Length);
            }
            base.RaiseBytes(direction, data);
        }
        public override void RaiseCode(int direction) {
            if (handler != null) {
                handler.Acknowledge(direction);
            }
        }
        public override void Append(int code, string message) {
            if (handler != null) {
                handler.Fail(code, message);
            }
        }
        /// <summary>
        /// A header with an empty name is a continuation and goes to ML on the last stored entry; a
        /// named header is stored only while the list is below maxHeaders. With maxHeaders 2 the
        /// third header is not stored. OnHeader fires in every case.
        /// </summary>
        public void AddResponseHeader(string name, string value) {
            if (name.Length == 0 && !(maxHeaders != -1 && responseHeaderList.H() > maxHeaders)) {
                ((HeaderEntry)responseHeaderList.d()).ML(value);
            }
            else if (!(maxHeaders != -1 && !(responseHeaderList.H() < maxHeaders))) {
                responseHeaderList.S(new HeaderEntry(name, value));
            }
            this.OnHeader(name, value);
        }
        public virtual void OnHeader(string name, string value) {
            // Header and cookie events are suppressed while mt is non-null.
            if (handler != null && mt == null) {
                handler.Log(name, value);
            }
        }
        public virtual void OnStatus(string version, int code, string description) {
            if (handler != null) {
                handler.Reject(version, code, description);
            }
        }
        /// <summary>
        /// A cookie equal to a stored one replaces it in place, even at the limit; a new cookie is
        /// dropped once maxCookies is reached. OnCookie fires in every case.
        /// </summary>
        public void AddCookie(Cookie cookie) {
            int index = this.IndexOfCookie(cookie);
            if (index != -1) {
                cookies.C(cookie, index);
            }
            else if (!(maxCookies != -1 && !(cookies.H() < maxCookies))) {
                cookies.S(cookie);
            }
            this.OnCookie(cookie.GetName(), cookie.GetValue(), cookie.GetExpires(), cookie.GetDomain(), cookie.GetPath(), cookie.IsSecure());
        }
        public virtual void OnCookie(string name, string value, string expires, string domain, string cookiePath, bool secure) {
            if (handler != null && mt == null) {
                handler.Submit(name, value, expires, domain, cookiePath, secure);
            }
        }
        /// <summary>
        /// accept[0] arrives set to true from TryRedirect; the handler sets it to false to stop the
        /// redirect.
        /// </summary>
        public virtual void OnRedirect(string location, bool[] accept) {
            if (handler != null) {
                handler.SetFlags(location, accept);
            }
        }
    }
}
