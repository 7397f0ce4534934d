/*
 * Runs HTTP requests for a filing host and turns each response into either a parsed document or
 * raw bytes. Get, Post and Put set the URL, perform the request and then route by response content
 * type. A type containing "xml" goes into the HttpSession, one containing "json" into the
 * JsonDomParser, and anything else is handed to the host as bytes. The xmlMode flag records which
 * parser took the last response, and the query accessors read from that parser. If a pending token
 * names a node in the parsed response, that node's text is thrown as an EngineException, and
 * connection and parser callbacks are forwarded to the owning FilingHost when there is one.
 */
using System;

namespace MimeCore
{
	internal class FilingSession : HttpConnection, IParserCallbacks, ILabelWriter
	{
		protected internal HttpSession session;
		private JsonDomParser jsonParser;
		/// <summary>
		/// Null when the owner is not a FilingHost, in which case every forwarding method below
		/// does nothing.
		/// </summary>
		private FilingHost host;
		/// <summary>
		/// A node path that is checked after each parsed response; while it is empty, no check is
		/// made.
		/// </summary>
		private string pendingToken;
		/// <summary>
		/// Starts true and is flipped by ThrowOnError and ParseJson to match whichever parser last
		/// loaded a response.
		/// </summary>
		protected internal bool xmlMode = true;

		/// <summary>
		/// Both parsers are created before Initialize, which resets them. An EngineException from
		/// Initialize is caught here, so construction completes, while other exception types still
		/// propagate.
		/// </summary>
		public FilingSession(object owner, object context) : base (owner, context)
		{
			if (owner is FilingHost) host = (FilingHost)owner;

			session = new HttpSession(this, runtimeLicense);
			jsonParser = new JsonDomParser(this, runtimeLicense);
			try
			{
				this.Initialize();
			}
			catch (EngineException)
			{
			}
		}

		/// <summary>
		/// Disposes the two parsers before handing off to the base release, skipping any that were
		/// never created.
		/// </summary>
		public override void Release(bool disposing)
		{
			bool isNull = session == null;
			if (!isNull) session.Dispose();

			isNull = jsonParser == null;
			if (!isNull) jsonParser.Dispose();
			
			base.Release(disposing);
		}

		/// <summary>
		/// Handles four setting names before deferring to the base class. For From, CacheContent
		/// and AttachedFile, a query returns the current value as text and otherwise the setting's
		/// value is stored. Every handled case that is not a query returns an empty string.
		/// </summary>
		protected internal override string GetSetting(FieldReader setting)
		{
			bool skip = !setting.IsNamed("From");
			if(!skip)
			{
				skip = !setting.IsQuery();
				if(!skip)	return ("" + GetFromHeader());

				SetFromHeader(setting.StringValue());
			}
			else
			{	
				skip = !setting.IsNamed("CacheContent");
				if(!skip)
				{
					skip = !setting.IsQuery();
					if(!skip)	return (""+session.GetCacheContent());
					
					session.SetCacheContent(setting.BoolValue());
				}
				else
				{	
					skip = !setting.IsNamed("ParseJSON");
					if(!skip)
					{
						// The test is inverted here: a ParseJSON query does nothing, and only a
						// set re-parses the last transferred data as JSON, which can throw if the
						// pending token matches.
						skip = setting.IsQuery();
						if(!skip)
						{
							this.ParseJson();
						}
					}
					else
					{			
						skip = !setting.IsNamed("AttachedFile");
						if(!skip)
						{
							skip = !setting.IsQuery();
							if(!skip)	return (GetAttachedFile());
							this.SetAttachedFile(setting.TextValue());
						}
						else return base.GetSetting(setting);
					}
				}
			}
			return "";
		}	

		/// <summary>
		/// Resets the request state and both parsers. Clearing pendingToken here means no error
		/// node is looked for until SetPendingToken is called again.
		/// </summary>
		public virtual void Initialize()
		{
			this.SetTransferredDataLimit(-1L);
			pendingToken = "";
			this.SetPostData(LicenseChecker.DefaultPostData);
			this.Perform(4);
			this.SetContentType("text/xml");
			session.Reset();
			jsonParser.ResetAll();
		}
		
		/// <summary>
		/// Get, Post and Put differ only in the method code they pass through SendRequest to
		/// Perform.
		/// </summary>
		public override void Get(string url)
		{
			this.SendRequest(url, 1);
		}

		public override void Post(string url)
		{
			this.SendRequest(url, 2);
		}

		public override void Put(string url)
		{
			this.SendRequest(url, 5);
		}

		/// <summary>
		/// The xml test comes first, and matching is case-sensitive. "application/xml" goes to
		/// ThrowOnError, "application/json" to ParseJson and "text/html" to WriteBytes, and a
		/// content type containing both words is treated as XML.
		/// </summary>
		private void SendRequest(string url, int method)
		{
			this.SetUrl(url);
			this.Perform(method);
			
			bool skip = this.GetResponseContentType().IndexOf("xml") < 0;
			if (!skip)
			{
				this.ThrowOnError();
			}
			else 
			{
				skip = this.GetResponseContentType().IndexOf("json") < 0;
				if(!skip)
				{
					this.ParseJson();
				}
				else
				{
					this.WriteBytes(base.GetTransferredData());
				}
			}
		}


		/// <summary>
		/// Switches xmlMode on and reloads the session from the transferred bytes before the token
		/// check, so the accessors read this response even when nothing is thrown. The exception
		/// carries code 0 and the token node's text.
		/// </summary>
		protected internal void ThrowOnError()
		{
			xmlMode = true;
			session.Reset();
			session.WriteString(TextHelper.BytesToString(base.GetTransferredData()));

			bool skip = pendingToken.Length <= 0;
			if(!skip)
			{	
				skip = !session.HasNode(pendingToken);
				if(!skip)
				{
					session.SelectOrThrow(pendingToken);
					throw new EngineException(0, session.GetSelectedText());
				}				
			}
		}

		/// <summary>
		/// Mirrors ThrowOnError for JSON. It sets xmlMode to false first, so the accessors switch
		/// to the JSON parser even if the token check then throws.
		/// </summary>
		private void ParseJson()
		{
			xmlMode = false;
			jsonParser.ResetAll();
			jsonParser.WriteString(TextHelper.BytesToString(base.GetTransferredData()));

			bool skip = pendingToken.Length <= 0;
			if(!skip)
			{				
				skip = !jsonParser.HasNode(pendingToken);
				if(!skip)
				{
					jsonParser.SelectOrThrow(pendingToken);
					throw new EngineException(0, jsonParser.GetSelectedText());
				}
			}
		}


		/// <summary>
		/// In JSON mode this returns an empty string without any lookup.
		/// </summary>
		public string GetText(string name)
		{
			return xmlMode ? session.GetAttributeValue(name) : "";
		}

		/// <summary>
		/// Returns the session's validate setting, whatever xmlMode holds.
		/// </summary>
		public bool IsXmlMode()
		{
			return session.GetValidate();
		}

		public void SetValidate(bool value)
		{
			session.SetValidate(value);
		}

		public bool GetUsePlatformClient()
		{
			return xmlMode ? session.GetBuildDom() : jsonParser.GetBuildDom();
		}

		/// <summary>
		/// Writes to both parsers, so the setting applies to whichever one takes the next response.
		/// </summary>
		public void SetBuildDom(bool value)
		{
			session.SetBuildDom(value);
			jsonParser.SetBuildDom(value);
		}

		public ObjectList GetHttpVersion()
		{
			return xmlMode ? session.GetNamespaceList() : new ObjectList();
		}

		/// <summary>
		/// In JSON mode, each child is wrapped in an XmlElementNode that carries only its name and
		/// text, with empty lists for the rest. Callers therefore get the same element type from
		/// both modes.
		/// </summary>
		public ObjectList GetFollowRedirects()
		{
			bool skip = !xmlMode;
			if(!skip)
			{
				return session.GetChildNodes();
			}
			ObjectList children = jsonParser.GetChildNodes();
			ObjectList result = new ObjectList();
			for (int i = 0; i < children.Count(); i++)
			{
				DomNode child = (DomNode)children.Get(i);
				XmlElementNode element = new XmlElementNode(null, "", child.GetName(), "", "", new ObjectList(), new ObjectList(), 0, 0);
				element.SetText(child.GetText());

				result.Add(element);
			}
			return result;
		}

		public string GetTransferredDataLimit()
		{
			return xmlMode ? session.GetSelectedName() : jsonParser.GetSelectedName();
		}

		public string GetResponseHeaders()
		{
			return xmlMode ? session.GetSelectedNamespace() : "";
		}

		public string GetOverrideUrl()
		{
			return xmlMode ? session.GetSelectedParentName() : jsonParser.GetSelectedParentName();
		}

		/// <summary>
		/// This no-argument method returns the active parser's current path; the raw response bytes
		/// are read through base.GetTransferredData().
		/// </summary>
		public string GetTransferredData()
		{
			return xmlMode ? session.GetCurrentPath() : jsonParser.GetCurrentPath();
		}

		public void SetCurrentPath(string path)
		{
			if(xmlMode)
				session.SelectOrThrow(path);
			else
				jsonParser.SelectOrThrow(path);
		}

		public string GetTransferredHeaders()
		{
			return xmlMode ? session.GetSelectedPrefix() : "";
		}

		public string ClearUploadLog()
		{
			return xmlMode ? session.GetSelectedSource() : jsonParser.GetSelectedSource();
		}

		public string GetSelectedText()
		{
			return xmlMode ? session.GetSelectedText() : jsonParser.GetSelectedText();
		}

		public ObjectList GetAttributeList()
		{
			return xmlMode ? session.GetAttributeList() : new ObjectList();
		}

		public string PendingToken()
		{
			return pendingToken;
		}

		public void SetPendingToken(string value)
		{
			pendingToken = value;
		}

		/// <summary>
		/// Each override below passes its event to the host only when one exists, so events are
		/// dropped for an owner that is not a FilingHost.
		/// </summary>
		public override void RaiseError(int code, string description)
		{
			if(host != null)
			{
				host.FireError(code, description);
			}
		}

		/// <summary>
		/// The detail argument is not passed on; the host receives only the address, port and
		/// status.
		/// </summary>
		public override void RaiseConnected(string address, int port, string status, string detail)
		{
			if (host != null)
			{
				host.FireConnected(address, port, status);
			}
		}

		public override void OnRedirect(string location, bool[] accept)
		{
			if (host != null) host.FireRedirect(location, accept);
		}

		public override void RaiseLog(int level, string message)
		{
			if (host != null)
			{
				host.FireLog(level, message);
			}
		}

		/// <summary>
		/// OnHeader and OnCookie also require innerConnection to be null, so headers and cookies
		/// seen while it is set are not reported.
		/// </summary>
		public override void OnHeader(string field, string value)
		{
			if (host != null && innerConnection == null)
			{
				host.FireHeader(field, value);
			}
		}

		public override void OnCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (host != null && innerConnection == null)
			{
				host.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		public override void Append(int direction, string text)
		{
			if (host != null)
			{
				host.FireTransfer(direction, text);
			}
		}

		public override void OnStatus(string version, int code, string description)
		{
			if (host != null)
			{
				host.FireStatus(version, code, description);
			}
		}

		public virtual void WriteBytes(byte[] data)
		{
			if (host != null)
			{
				host.FireBytes(data);
			}
		}

		public virtual void OnStatus(string text)
		{
			if (host != null)
			{
				host.FireStatusMessage(text);
			}
		}

		public virtual void OnEndElement(string ns, string element, string qualifiedName, bool isEmpty)
		{
			if (host != null)
			{
				host.FireEndElement(ns, element, qualifiedName, isEmpty);
			}
		}

		/// <summary>
		/// Reports the text as the element name of an end-element event, with an empty namespace
		/// and qualified name.
		/// </summary>
		public virtual void WriteText(string text)
		{
			if (host != null)
			{
				host.FireEndElement("", text, "", false);
			}
		}

		public virtual void OnWarning(string text)
		{
			if (host != null)
			{
				host.FireWarning(text);
			}
		}

		public virtual void OnEvalEntity(string entity, string[] value)
		{
			if (host != null)
			{
				host.FireEvalEntity(entity, value);
			}
		}

		public virtual void WriteLine(string text)
		{
			if (host != null)
			{
				host.FireLine(text);
			}
		}

		public virtual void OnError(string text)
		{
			if (host != null)
			{
				host.FireErrorText(text);
			}
		}

		public virtual void OnFailure(string text)
		{
			if (host != null)
			{
				host.FireFailure(text);
			}
		}

		public virtual void OnSpecialSection(string sectionId, string text)
		{
			if (host != null)
			{
				host.FireSpecialSection(sectionId, text);
			}
		}

		public virtual void OnStartElement(string ns, string element, string qualifiedName, bool isEmpty)
		{
			if (host != null)
			{
				host.FireStartElement(ns, element, qualifiedName, isEmpty);
			}
		}

		/// <summary>
		/// Reports the text as the element name of a start-element event, the counterpart of
		/// WriteText.
		/// </summary>
		public virtual void WriteField(string text)
		{
			if (host != null)
			{
				host.FireStartElement("", text, "", false);
			}
		}

		public virtual void OnStartPrefixMapping(string prefix, string uri)
		{
			if (host != null)
			{
				host.FireStartPrefixMapping(prefix, uri);
			}
		}
	};

	/// <summary>
	/// Adds no members, so it behaves exactly like FilingSession built with the same owner and
	/// context.
	/// </summary>
	internal class ExtendedFilingSession : FilingSession
	{
		public ExtendedFilingSession(object owner, object context) : base(owner, context)
		{
		}
	};
}
