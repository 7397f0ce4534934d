/*
 * Bridges a filing session's callbacks to an optional ParserEventSource host and adds collected
 * name/value parameters to outgoing requests, with small holders for request, connection and
 * cookie data. ParserEventRelay overrides the inherited event methods and forwards each one to the
 * host only when the host passed to the constructor is a ParserEventSource. Pairs added with
 * AddResponseHeader are stored in a shared list. Get and ProcessResponse URL-encode that list into
 * the request before sending, then run the inherited error check. RequestRecord, ConnectionOptions
 * and CookieEntry keep their text in TextBuffer fields behind getter/setter pairs and copy
 * themselves with MemberwiseClone.
 */
using System;
using MimeCore;
using nsoftware;

namespace MimeCore 
{
	#region InShip_Data

	/// <summary>
	/// Subclass of ExtendedFilingSession. The constructor resets state through InitData, the
	/// dispatcher overrides route events to the host, and AppendParameters shapes every request
	/// sent through Get or ProcessResponse.
	/// </summary>
	internal sealed class ParserEventRelay : ExtendedFilingSession
	{
		/// <summary>
		/// Stays null unless the host is a ParserEventSource. Every dispatcher checks it first, so
		/// with any other host the events are dropped without error.
		/// </summary>
		private ParserEventSource externControl = null;
		/// <summary>
		/// Filled by AddResponseHeader and emptied by InitData. AppendParameters encodes the
		/// entries in the order they were added.
		/// </summary>
		private ObjectList httpParamCol = new ObjectList();
		/// <summary>
		/// Reused by GetText on every call, so each call overwrites the previous contents.
		/// </summary>
		internal TextBuffer requestBuffer = new TextBuffer();

		public ParserEventRelay(object host, object socket) : base(host, socket) 
		{
			if (host is ParserEventSource) {
				externControl = (ParserEventSource)host;
			}
			// Only EngineException is caught here, which leaves the object constructed even if
			// initialisation fails. Any other exception type still propagates to the caller.
			try 
			{
				InitData();
			} 
			catch (EngineException) 
			{
			}
		}

		/// <summary>
		/// Returns the live parameter list rather than a copy, so changes made by the caller affect
		/// the next request.
		/// </summary>
		public ObjectList ThrowOnError() {
			return httpParamCol;
		}

		#region Event Dispatcher Methods.

		/// <summary>
		/// The dispatchers forward to host methods whose names often differ from the override's own
		/// name. Keep each pairing exactly as written when changing one.
		/// </summary>
		public override void RaiseError(int connected, string desc)
		{
			if (externControl != null) externControl.FireConnected(connected, desc);
		}
		public override void RaiseConnected(string frame, int statusCode, string description, string serverVersion) 
		{
			if (externControl != null) externControl.FireConnectionStatus(frame, statusCode, description);
		}
		/// <summary>
		/// The cancel array is passed by reference, so any element the host sets is visible to the
		/// code that raised the event. The accept and replacementText arrays below work the same
		/// way.
		/// </summary>
		public override void OnRedirect(string location, bool[] cancel) 
		{
			if (externControl != null) externControl.FireRedirect(location, cancel);
		}
		public override void RaiseLog(int b, string desc)
		{
			if (externControl != null) externControl.FireDisconnected(b, desc);
		}
		public override void OnHeader(string field, string value) 
		{
			// Headers are forwarded only while the inherited field mt is null. Otherwise they are
			// not passed to the host.
			if (externControl != null && mt == null) externControl.FireHeader(field, value);
		}
		public override void Append(int c, string desc) 
		{
			if (externControl != null) externControl.FireError(c, desc);
		}
		public override void OnCookie(string name, string value, string expires, string domain, string path, bool secure) 
		{
			if (externControl != null) externControl.FireSetCookie(name, value, expires, domain, path, secure);
		}
		public override void OnStatus(string frame, int statusCode, string description) 
		{
			if (externControl != null) externControl.FireStatus(frame, statusCode, description);
		}
		public override void WriteBytes(byte [] data)
		{
			if (externControl != null) externControl.FireCharacters(data);
		}
		public override void OnStatus(string data)
		{
			if (externControl != null) externControl.FireComment(data);
		}
		public override void OnEndElement(string uri, string localName, string name, bool isEmptyTag)
		{
			if (externControl != null) externControl.FireEndElement(uri, localName, name, isEmptyTag);
		}
		/// <summary>
		/// Forwards as an end element whose uri and qualified name are empty, with the name passed
		/// as localName and isEmptyTag false.
		/// </summary>
		public override void WriteText(string name)
		{
			if (externControl != null) externControl.FireEndElement("", name, "", false);
		}
		public override void OnWarning(string Prefix)
		{
			if (externControl != null) externControl.FireEndPrefixMapping(Prefix);
		}
		public override void OnEvalEntity(string name, string[] replacementText)
		{
			if (externControl != null) externControl.FireEvalEntity(name, replacementText);
		}
		public override void WriteLine(string whitespace)
		{
			if (externControl != null) externControl.FireIgnorableWhitespace(whitespace);
		}
		public override void OnError(string rawHTML)
		{
			if (externControl != null) externControl.FireMeta(rawHTML);
		}
		public override void OnFailure(string target)
		{
			if (externControl != null) externControl.FirePI(target);
		}
		public override void OnSpecialSection(string name, string baseURI)
		{
			if (externControl != null) externControl.FireSpecialSection(name, baseURI);
		}
		public override void OnStartElement(string uri, string localName, string name, bool isEmptyTag)
		{
			if (externControl != null) externControl.FireStartElement(uri, localName, name, isEmptyTag);
		}
		/// <summary>
		/// Mirrors WriteText: it raises a start element with empty uri and qualified name and
		/// isEmptyTag false.
		/// </summary>
		public override void WriteField(string name)
		{
			if (externControl != null) externControl.FireStartElement("", name, "", false);
		}
		public override void OnStartPrefixMapping(string Prefix, string uri)
		{
			if (externControl != null) externControl.FireStartPrefixMapping(Prefix, uri);
		}
		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (externControl != null) externControl.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}

		public override void FireSSLStatus(string message)
		{
			if (externControl != null) externControl.FireSSLStatus(message);
		}
		#endregion

		/// <summary>
		/// Public way to rerun InitData. It also discards every parameter added so far.
		/// </summary>
		public void Initialize() {
			InitData();
		}

		/// <summary>
		/// Clears the parameter list, then calls the base Reset, ClearUploadLog and Initialize in
		/// that order.
		/// </summary>
		private void InitData() {
			httpParamCol.Clear();
			base.Reset();
			base.ClearUploadLog();
			base.Initialize();
		}

		/// <summary>
		/// Duplicate names are kept as separate entries. Adding ("a","1") twice later encodes as
		/// "a=1&amp;a=1".
		/// </summary>
		public void AddResponseHeader(string name, string value)
		{
			FilingNote param = new FilingNote();

			param.SetKey(name);
			param.SetText(value);
			httpParamCol.Add(param);
		}
		
		/// <summary>
		/// Clears the shared buffer, loads the text, calls DecodeIfBase64 on it and returns the
		/// buffer's bytes.
		/// </summary>
		public byte[] GetText(string URL)
		{
			this.requestBuffer.Clear();
			this.requestBuffer.SetText(URL);
			this.requestBuffer.DecodeIfBase64();
			return this.requestBuffer.GetBytes();
		}

		/// <summary>
		/// bhe is cleared before the request and checked afterwards. CheckError runs only if the
		/// request left bhe false.
		/// </summary>
		public override void Get(string FORM)
		{
			TextBuffer URLString = new TextBuffer();

			bhe = false;
			URLString.SetText(FORM);
			// The parameters must be appended before the base call, because the URL string is read
			// right after this line.
			this.AppendParameters(URLString);
			base.Get(URLString.q());
			if (!bhe)
			{
				this.CheckError();
			}
		}

		/// <summary>
		/// Same sequence as Get, but sends the request through Post.
		/// </summary>
		public void ProcessResponse(string URL)
		{
			TextBuffer URLString = new TextBuffer();

			bhe = false;
			URLString.SetText(URL);
			this.AppendParameters(URLString);
			this.Post(URLString.q());
			if (!bhe)
			{
				this.CheckError();
			}
		}

		protected internal override string GetSetting(FieldReader retval)
		{
			return base.GetSetting(retval);
		}
		private void AppendParameters(TextBuffer URLString)
		{
			TextBuffer sb;
			int i;
			FilingNote tempParam;
            TextBuffer query;

            // With no parameters the URL and post data are left untouched, and no '?' is added.
            if (!(httpParamCol.H() > 0)) return;

            sb = new TextBuffer();
            i = 0;
            // Builds "key=value" pairs joined by '&'. For entries (a,1) and (b,2) the result is
            // "a=1&b=2", with no trailing '&'.
            while (i < httpParamCol.H())
            {
                tempParam = (FilingNote)httpParamCol.Z(i);
                sb.AppendUrlEncoded(tempParam.Key());
                sb.AppendChar('=');
                sb.AppendUrlEncoded(tempParam.Text());
                if (i < (httpParamCol.H() - 1))
                {
                    sb.AppendChar('&');
                }
                i++;
            }

            // When K returns 0 for the content type and the form-urlencoded string, the pairs go
            // into the request body. Otherwise they go onto the URL.
            if (this.K(this.GetContentType(), "application/x-www-form-urlencoded") == 0)
            {
                query = new TextBuffer();
                // The existing post data comes first and the encoded pairs are appended directly
                // after it. No separator is inserted between the two.
                query.SetBytes(this.GetPostData());
                query.AppendBytes(sb.GetBytes());
                this.SetPostData(query.GetBytes());
            }
            else
            {
                if (URLString.IndexOf("?") <= 0)
                {
                    URLString.AppendChar('?');
                }
                else 
                {
                    URLString.AppendChar('&');
                }
                URLString.Append(sb.q());
            }
		}
		private void CheckError()
		{
			// The base. prefix matters: this class's own ThrowOnError only returns the parameter
			// list, so dropping the prefix would skip the inherited check.
			base.ThrowOnError();
		}
	}
	#endregion

	#region Class_Utility_Data

	/// <summary>
	/// Holds the parts of a request and its authentication values as text. Each getter returns the
	/// q() result of its buffer and each setter replaces the buffer's text.
	/// </summary>
	internal class RequestRecord : System.ICloneable
	{
		TextBuffer username = new TextBuffer();
		TextBuffer password = new TextBuffer();
		TextBuffer host = new TextBuffer();
		TextBuffer port = new TextBuffer();
		TextBuffer _path = new TextBuffer();
		TextBuffer query = new TextBuffer();
		TextBuffer fragment = new TextBuffer();
		TextBuffer referer = new TextBuffer();
		TextBuffer accept = new TextBuffer();
		TextBuffer cookie = new TextBuffer();
		TextBuffer charset = new TextBuffer();
		TextBuffer boundary = new TextBuffer();
		TextBuffer realm = new TextBuffer();
		TextBuffer nonce = new TextBuffer();

		public RequestRecord() {}
		public string GetUsername() 
		{
			return this.username.q();
		}
		public string GetPassword() 
		{
			return this.password.q();
		}
		public string GetHost() 
		{
			return this.host.q();
		}
		public string GetPort() 
		{
			return this.port.q();
		}
		public string GetPath() 
		{
			return this._path.q();
		}
		public string GetQuery() 
		{
			return this.query.q();
		}
		public string GetFragment() 
		{
			return this.fragment.q();
		}
		public string GetReferer() 
		{
			return this.referer.q();
		}
		public string GetAccept() 
		{
			return this.accept.q();
		}
		public string GetCookie() 
		{
			return this.cookie.q();
		}
		public string GetCharset() 
		{
			return this.charset.q();
		}
		public string GetBoundary() 
		{
			return this.boundary.q();
		}
		public string GetRealm() 
		{
			return this.realm.q();
		}
		public string GetNonce() 
		{
			return this.nonce.q();
		}
		public void SetUsername(string v) 
		{
			this.username.SetText(v);
		}
		public void SetPassword(string v) 
		{
			this.password.SetText(v);
		}
		public void SetHost(string v) 
		{
			this.host.SetText(v);
		}
		public void SetPort(string v) 
		{
			this.port.SetText(v);
		}
		public void SetPath(string v) 
		{
			this._path.SetText(v);
		}
		public void SetQuery(string v) 
		{
			this.query.SetText(v);
		}
		public void SetFragment(string v) 
		{
			this.fragment.SetText(v);
		}
		public void SetReferer(string v) 
		{
			this.referer.SetText(v);
		}
		public void SetAccept(string v) 
		{
			this.accept.SetText(v);
		}
		public void SetCookie(string v) 
		{
			this.cookie.SetText(v);
		}
		public void SetCharset(string v) 
		{
			this.charset.SetText(v);
		}
		public void SetBoundary(string v) 
		{
			this.boundary.SetText(v);
		}
		public void SetRealm(string v) 
		{
			this.realm.SetText(v);
		}
		public void SetNonce(string v) 
		{
			this.nonce.SetText(v);
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy: each field's value is copied, so for
		/// reference-type fields the clone and the original refer to the same buffer objects.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Holds connection settings. The constructor sets all three sizes to zero, keepAlive to true
	/// and isSecure to false.
	/// </summary>
	internal sealed class ConnectionOptions : System.ICloneable
	{
		int bufferSize;
		int chunkSize;
		int maxLength;
		bool keepAlive;
		bool isSecure;
		TextBuffer proxyHost = new TextBuffer();
		TextBuffer proxyUser = new TextBuffer();
		TextBuffer cacheKey = new TextBuffer();
		TextBuffer contentType = new TextBuffer();
		TextBuffer userAgent = new TextBuffer();

		public ConnectionOptions() 
		{
			bufferSize = 0;
			chunkSize = 0;
			maxLength = 0;
			keepAlive = true;
			isSecure = false;
		}
		public int GetBufferSize()
		{
			return bufferSize;
		}
		public int GetChunkSize()
		{
			return chunkSize;
		}
		public string GetProxyHost() 
		{
			return this.proxyHost.q();
		}
		public string GetProxyUser() 
		{
			return this.proxyUser.q();
		}
		public string GetCacheKey() 
		{
			return this.cacheKey.q();
		}
		public bool GetKeepAlive() 
		{
			return keepAlive;
		}
		public string GetContentType() 
		{
			return this.contentType.q();
		}
		public bool GetIsSecure()
		{
			return this.isSecure;
		}
		public string GetUserAgent() 
		{
			return this.userAgent.q();
		}
		public void SetBufferSize(int v)
		{
			bufferSize = v;
		}
		public void SetChunkSize(int v)
		{
			chunkSize = v;
		}
		public void SetProxyHost(string v) 
		{
			this.proxyHost.SetText(v);
		}
		public void SetProxyUser(string v) 
		{
			this.proxyUser.SetText(v);
		}
		public void SetCacheKey(string v) 
		{
			this.cacheKey.SetText(v);
		}
		public void SetKeepAlive(bool v) 
		{
			keepAlive = v;
		}
		public void SetContentType(string v) 
		{
			this.contentType.SetText(v);
		}
		public void SetMaxLength(int v)
		{
			maxLength = v;
		}
		public void SetIsSecure(bool v) 
		{
			this.isSecure = v;
		}
		public void SetUserAgent(string v) 
		{
			this.userAgent.SetText(v);
		}
		/// <summary>
		/// Uses string.Equals, which is ordinal and case-sensitive. It returns 0 on a match and -1
		/// otherwise, never a positive value. A null issuer throws NullReferenceException.
		/// </summary>
		public int CompareValues(string issuer, string first) 
		{
			return issuer.Equals(first) ? 0 : -1;
		}
		/// <summary>
		/// Shallow copy, like RequestRecord.Clone: the int and bool fields are copied by value, and
		/// the TextBuffer fields share whatever their values refer to.
		/// </summary>
		public object Clone() 
		{
			return this.MemberwiseClone();
		}
	}

	internal sealed partial class CookieEntry : System.ICloneable
	{
		/// <summary>
		/// Each cookie attribute sits in its own buffer. ClearAll empties all five but keeps the
		/// buffer objects themselves.
		/// </summary>
		TextBuffer name = new TextBuffer();
		TextBuffer value = new TextBuffer();
		TextBuffer domain = new TextBuffer();
		TextBuffer cookiePath = new TextBuffer();
		TextBuffer expires = new TextBuffer();

		public CookieEntry() {}
		public string GetName() 
		{
			return this.name.q();
		}
		public string GetValue() 
		{
			return this.value.q();
		}
		public string GetDomain()
		{
			return this.domain.q();
		}
		public string GetCookiePath() 
		{
			return cookiePath.q();
		}
		public string GetExpires() 
		{
			return expires.q();
		}
		public void SetName(string v)
		{
			this.name.SetText(v);
		}
		public void SetValue(string v)
		{
			this.value.SetText(v);
		}
		public void SetDomain(string v)
		{
			this.domain.SetText(v);
		}
		public void SetCookiePath(string v)
		{
			cookiePath.SetText(v);
		}
		public void SetExpires(string v)
		{
			expires.SetText(v);
		}
		/// <summary>
		/// Resets every attribute in place, so one entry can be reused for the next cookie.
		/// </summary>
		public void ClearAll()
		{
			this.name.Clear();
			this.value.Clear();
			this.domain.Clear();
			cookiePath.Clear();
			expires.Clear();
		}
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
	#endregion
}
