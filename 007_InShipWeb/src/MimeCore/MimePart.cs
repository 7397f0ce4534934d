/*
 * Represents one MIME body part. It holds the part's header fields, parameters and body, and
 * converts them to header lines and back. Setting a Content-Type or Content-Disposition value
 * splits the main value off at the first semicolon and parses the rest: name, filename, boundary
 * and charset go into their own fields, and any other parameters are kept as text. BuildHeaders
 * later reassembles those fields into HeaderList, which GetHeaders fills only when it is empty.
 * The body is held either as text or as bytes; setting one clears the other and may guess a type
 * and transfer encoding, and a part created unloaded with an owner pulls its body from that owner
 * on first access.
 */
using System;
using System.Collections;
using System.Text;

namespace MimeCore 
{
	internal class MimePart : MimeEntity 
    {
        /// <summary>
        /// Order matters: positions in this array are the EncodingIndex values, so 1 is
        /// quoted-printable and 2 is base64, as used by the extension table and SetContentBytes.
        /// </summary>
        private static string[] TransferEncodings = new string[]{"7bit", "quoted-printable", "base64", "8bit", "binary"};
        /// <summary>
        /// SanitizeFileName replaces these characters with an underscore, along with every
        /// character whose code is 31 or lower.
        /// </summary>
        private static char[] InvalidFileNameChars = new char[]{'\\', '/', '"', ':', '?', '*', '<', '>', '|'};
        /// <summary>
        /// Maps a lower-case file extension to a two-element array: content type first, then
        /// transfer encoding.
        /// </summary>
        private static Hashtable ExtensionTypes = new Hashtable();
        static MimePart()
        {
            // Each entry pairs a type with TransferEncodings[1] or TransferEncodings[2];
            // AssignFileName reads entry[0] as the type and entry[1] as the encoding.
            CollectionUtil.E(ExtensionTypes, "avi", new string[]{"video/avi", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "bmp", new string[]{"image/bmp", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "com", new string[]{"application/octet-stream", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "css", new string[]{"text/css", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "doc", new string[]{"application/msword", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "exe", new string[]{"application/octet-stream", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "gif", new string[]{"image/gif", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "htm", new string[]{"text/html", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "html", new string[]{"text/html", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "jpg", new string[]{"image/jpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "jpeg", new string[]{"image/jpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mid", new string[]{"audio/midi", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "midi", new string[]{"audio/midi", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mjpg", new string[]{"video/x-motion-jpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mov", new string[]{"video/quicktime", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mp2", new string[]{"audio/mpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mp3", new string[]{"audio/mpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mpeg", new string[]{"video/mpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "mpg", new string[]{"video/mpeg", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "pdf", new string[]{"application/pdf", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "png", new string[]{"image/png", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "ppt", new string[]{"application/mspowerpoint", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "sgm", new string[]{"text/sgml", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "sgml", new string[]{"text/sgml", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "swf", new string[]{"application/x-shockwave-flash", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "tar", new string[]{"application/x-tar", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "tif", new string[]{"image/tiff", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "tiff", new string[]{"image/tiff", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "txt", new string[]{"text/plain", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "wav", new string[]{"audio/wav", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "wma", new string[]{"audio/x-ms-wma", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "wmv", new string[]{"video/x-ms-wmv", MimePart.TransferEncodings[2]});
            CollectionUtil.E(ExtensionTypes, "xml", new string[]{"text/xml", MimePart.TransferEncodings[1]});
            CollectionUtil.E(ExtensionTypes, "zip", new string[]{"application/x-compressed", MimePart.TransferEncodings[2]});
        }
		/// <summary>
		/// Here the content counts as already loaded and there is no owner, so EnsureLoaded never
		/// fetches anything.
		/// </summary>
		public MimePart() : this(true, null) {}
		protected internal ObjectList HeaderList = new ObjectList();  
		protected internal ObjectList ParsedHeaders = new ObjectList();  
		protected internal string ContentType = "";  
		protected internal string ContentTypeParams = "";  
		protected internal string ContentId = "";  
		protected internal string ContentDisposition = "";  
		protected internal string DispositionParams = "";  
		protected internal string TransferEncoding = "";  
		protected internal string FileName = "";  
		protected internal string FieldName = "";  
		protected internal string TextContent = "";  
		protected internal string Boundary = "";  
		protected internal string Charset = "";  
		/// <summary>
		/// When non-null, GetContentSize reports this source's length ahead of the text or byte
		/// body.
		/// </summary>
		protected internal ByteSource ContentSource = null;  
		protected internal ByteSource BackupSource = null;  
		public byte[] Content = MimeConstants.G;  
		/// <summary>
		/// -1 means the transfer encoding is not one of TransferEncodings; otherwise it is that
		/// encoding's index.
		/// </summary>
		public int EncodingIndex = -1;  
		/// <summary>
		/// False means the body has not been fetched yet, and EnsureLoaded asks the owner for it.
		/// </summary>
		protected internal bool ContentLoaded = true;  
		private MimeMessageBuilder owner = null;  
		public long StartOffset = -1;  
		/// <summary>
		/// GetContentSize reports this value while the body is not loaded; EnsureLoaded resets it
		/// to the loaded Content length.
		/// </summary>
		public long CachedLength = -1;  
		private bool streamed = false;  
		/// <summary>
		/// With an owner, the streamed flag and the starting charset come from it; with loaded
		/// false, the first GetText or GetContent call fetches the body through that owner.
		/// </summary>
		public MimePart(bool loaded, MimeMessageBuilder owner) 
		{
			ContentLoaded = loaded;
			this.owner = owner;
			if (owner != null) 
			{
				this.SetStreamed(owner.GetAutoJapaneseCharset());
				this.Charset = owner.b();
			}
		}
		public bool IsStreamed() 
		{
			return streamed;
		}
		public void SetStreamed(bool value) 
		{
			streamed = value;
		}
		public string GetBoundary() 
		{
			return Boundary;
		}
		public void SetBoundary(string value) 
		{
			Boundary = value != null ? value : "";
		}
		public void SetContentDisposition(string value) 
		{
			// The index must be above zero, so a value that starts with ';' is stored whole.
			// Example: 'attachment; filename=a.txt' gives 'attachment' and parses '
			// filename=a.txt' as parameters.
			int index = value.IndexOf(";");
			if (index > 0) 
			{
				this.ContentDisposition = TextHelper.Slice(value, 0, index);
				this.ParseDispositionParams(TextHelper.SubstringFrom(value, index + 1));
			}
			else 
			{
				this.ContentDisposition = value;
			}
		}
		public string GetContentDisposition() 
		{
			return this.ContentDisposition;
		}
		public void ParseDispositionParams(string value) 
		{
			// DispositionParams is rebuilt from scratch, and filename and name go to their own
			// fields instead of this string, so BuildDispositionParams can write them back out
			// without duplicates.
			this.DispositionParams = "";
			ObjectList fields = HeaderField.MM(value);
			for (int i = 0; i < fields.H(); i++) 
			{
				HeaderField field = (HeaderField)fields.w(i);
				if (field.MF("filename")) 
				{
					this.FileName = MimeHelper.LG(field.S());
					// Sanitizing happens only when an owner exists and asks for it; otherwise the
					// name is kept as received.
					this.FileName = this.ApplyFileNamePolicy(this.FileName);
				}
				else if (field.MF("name")) 
				{
					this.FieldName = MimeHelper.LG(field.S());
				}
				else 
				{
					if (this.DispositionParams.Length > 0) 
					{
						this.DispositionParams += "; ";
					}
					this.DispositionParams += field.ToString();
				}
			}
		}
		private string ApplyFileNamePolicy(string fileName) 
		{
			if (!(owner != null ? owner.GetSanitizeFilename() : false)) return fileName;
			return SanitizeFileName(fileName);
		}
		/// <summary>
		/// Replaces each invalid character with '_' in place, so the result keeps the same length.
		/// Example: 'a/b:c.txt' becomes 'a_b_c.txt'.
		/// </summary>
		public static string SanitizeFileName(string fileName) 
		{
			RequestBuilder buffer = new RequestBuilder(fileName);
			for (int i = 0; i < buffer.b(); i++) 
			{
				char ch = buffer.P(i);
				bool invalid = false;  
				if (ch <= 31) 
				{
					invalid = true;
				}
				if (!invalid) 
				{
					for (int k = 0; k < InvalidFileNameChars.Length; k++) 
					{
						if (InvalidFileNameChars[k] == ch) 
						{
							invalid = true;
							break;
						}
					}
				}
				if (invalid) 
				{
					buffer.x(i, '_');
				}
			}
			return buffer.K();
		}
		public string GetDispositionHeaderValue() 
		{
			return this.BuildDispositionParams();
		}
		public void SetContentId(string value) 
		{
			this.ContentId = value;
		}
		public string GetContentId() 
		{
			return this.ContentId;
		}
		public void SetContentType(string value) 
		{
			// Uses the same split rule as SetContentDisposition; without a semicolon after
			// position 0, the whole value becomes ContentType and the earlier parameters stay as
			// they were.
			int index = value.IndexOf(";");
			if (index > 0) 
			{
				ContentType = TextHelper.Slice(value, 0, index);
				this.ParseContentType(TextHelper.SubstringFrom(value, index + 1));
			}
			else 
			{
				ContentType = value;
			}
		}
		public string GetContentType() 
		{
			return ContentType;
		}
		public string GetContentTypeHeader() 
		{
			return this.BuildContentTypeHeader();
		}
		public void ParseContentType(string value) 
		{
			// Parameters and charset are cleared first, so a charset from an earlier header does
			// not survive. Boundary and name are pulled out, while charset is both kept in
			// ContentTypeParams and copied to Charset.
			ContentTypeParams = "";
			this.Charset = "";
			ObjectList fields = HeaderField.MM(value);
			for (int i = 0; i < fields.H(); i++) 
			{
				HeaderField field = (HeaderField)fields.w(i);
				if (field.MF("name")) 
				{
					this.FieldName = MimeHelper.LG(field.S());
				}
				else if (field.MF("boundary")) 
				{
					Boundary = field.S();
				}
				else 
				{
					if (ContentTypeParams.Length > 0) 
					{
						ContentTypeParams += "; ";
					}
					ContentTypeParams += field.ToString();
					if (field.MF("charset")) 
					{
						this.Charset = field.S();
					}
				}
			}
		}
		public void SetEncodingIndex(int index) 
		{
			EncodingIndex = index;
			// An index outside TransferEncodings leaves TransferEncoding empty, while
			// EncodingIndex keeps the value it was given.
			this.TransferEncoding = (index >= 0 && index < MimePart.TransferEncodings.Length) ? MimePart.TransferEncodings[index] : "";
		}
		public int GetEncodingIndex() 
		{
			return EncodingIndex;
		}
		public void SetTransferEncoding(string value) 
		{
			this.TransferEncoding = value;  
			EncodingIndex = -1;  
			// The match ignores case, so 'BASE64' gives index 2; an unknown value keeps its text
			// but leaves EncodingIndex at -1.
			for (int i = 0; i < MimePart.TransferEncodings.Length; i++) 
			{
				if (TextHelper.EqualsIgnoreCase(MimePart.TransferEncodings[i], value)) 
				{
					EncodingIndex = i;
					return;
				}
			}
		}
		public string GetTransferEncoding() 
		{
			return this.TransferEncoding;
		}
		public virtual void SetFileName(string value) 
		{
			this.AssignFileName(value);
		}
		private void AssignFileName(string value) 
		{
			this.FileName = value;  
			int dot = value.LastIndexOf('.');
			// A type is guessed only when none is set and the name contains a dot. The extension
			// after the last dot is lower-cased, so 'Photo.JPG' gives image/jpeg with base64, and
			// an unknown extension gives application/octet-stream with the encoding left
			// unchanged.
			if (ContentType.Length == 0 && dot > -1) 
			{
				try 
				{
					string extension = TextHelper.SubstringFrom(value, dot + 1).ToLower();
					string[] entry;
					if ((entry = (string[])CollectionUtil.O(ExtensionTypes, extension)) != null) 
					{
						this.SetContentType(entry[0]);
						this.SetTransferEncoding(entry[1]);
					}
					else 
					{
						this.SetContentType("application/octet-stream");
					}
				}
				catch (Exception) 
				{
				}
			}
			// Assigning any file name drops extra disposition parameters left from an earlier
			// parse.
			this.DispositionParams = "";
		}
		public virtual string GetFileName() 
		{
			return this.FileName;
		}
		public virtual void SetFieldName(string value) 
		{
			this.FieldName = value;
		}
		public string GetFieldName() 
		{
			return this.FieldName;
		}
		public void ReadHeaders(ObjectList headers) 
		{
			this.ParseHeaders(headers, true);
		}
		public void ParseHeaders(ObjectList headers, bool applyFields) 
		{
			// This form always passes false for keepMimeVersion.
			this.ParseHeadersCore(headers, applyFields, false);
		}
		public void ParseHeadersCore(ObjectList headers, bool applyFields, bool keepMimeVersion) 
		{
			// Both lists are cleared first, so each call replaces the stored headers instead of
			// adding to them. With applyFields false, the Content-* headers are stored but not
			// parsed into fields.
			this.ParsedHeaders.Clear();
			HeaderList.Clear();
			for (int i = 0; i < headers.H(); i++) 
			{
				HeaderEntry header = (HeaderEntry)headers.w(i);
				bool keep = true;
				if (header.MF("Content-Type")) 
				{
					if (applyFields) 
					{
						this.SetContentType(header.S());
					}
				}
				else if (header.MF("Content-ID")) 
				{
					if (applyFields) 
					{
						this.SetContentId(header.S());
					}
				}
				else if (header.MF("Content-Disposition")) 
				{
					if (applyFields) 
					{
						this.SetContentDisposition(header.S());
					}
				}
				else if (header.MF("Content-Transfer-Encoding")) 
				{
					if (applyFields) 
					{
						this.SetTransferEncoding(header.S());
					}
				}
				else if (header.MF("MIME-Version") && !keepMimeVersion) 
				{
					keep = true;
				}
				if (keep) 
				{
					HeaderList.Add(header);
				}
				else 
				{
					this.ParsedHeaders.S(header);
				}
			}
		}
		public ObjectList GetHeaders() 
		{
			// An empty list triggers BuildHeaders, so headers stored by ReadHeaders come back as
			// read, while a part built through setters gets headers derived from its fields.
			if (HeaderList.H() == 0) 
			{
				this.BuildHeaders();
			}
			return HeaderList;
		}
		public void SetHeaderText(string value) 
		{
			ObjectList headers = new ObjectList();
			// Parses the raw header text into entries, then applies them the same way ReadHeaders
			// does.
			MimeHelper.v(headers, value);
			this.ReadHeaders(headers);
		}
		public string GetHeaderText() 
		{
			return MimeHelper.EZ(this.GetHeaders());
		}
		public void SetTextContent(string value) 
		{
			this.SetText(value, false);
		}
		public void SetText(string value, bool force) 
		{
			// A null value only clears the text. If a byte body exists, it is dropped together
			// with its type and encoding, which lets the following check pass.
			if (value == null) 
			{
				this.TextContent = "";
			}
			else 
			{
				this.TextContent = value;
				if (Content.Length != 0) 
				{
					Content = MimeConstants.G;
					this.TransferEncoding = "";
					ContentType = "";
				}
				// With force, the attachment setup runs even when a type or encoding is already
				// present. AssignFileName runs last, so when ContentType is empty a known
				// extension can replace the base64 encoding set just before it.
				if (force || (this.TransferEncoding.Length == 0 && ContentType.Length == 0)) 
				{
					string name = new FileContent(value).H();
					this.SetEncodingIndex(2);
					this.SetFieldName(name);
					this.SetContentDisposition("attachment");
					this.AssignFileName(name);
				}
			}
		}
		public string GetText() 
		{
			// Passing true tells the owner, if a load is pending, that the body is wanted as text.
			this.EnsureLoaded(true);
			return this.TextContent;
		}
		public void SetContentBytes(byte[] bytes) 
		{
			Content = bytes != null ? bytes : MimeConstants.G;
			// Setting bytes over a text body first resets name, disposition, file name, type and
			// encoding, so the type is then guessed again from the bytes.
			if (this.TextContent.Length != 0) 
			{
				this.SetFieldName("");
				this.SetContentDisposition("");
				this.SetFileName("");
				this.TransferEncoding = "";
				ContentType = "";
				this.TextContent = "";
			}
			if (this.TransferEncoding.Length == 0 && ContentType.Length == 0) 
			{
				bool highChars = false;  
				bool binary = false;  
				// The scan runs from the end and stops at the first control character other than
				// CR, LF or tab, which marks the data as binary. Example: ASCII with one 0xE9 byte
				// gives quoted-printable and text/plain; any 0x00 byte gives base64 and
				// application/octet-stream; plain printable ASCII gives base64 and text/plain.
				for (int i = Content.Length - 1; i >= 0; i--) 
				{
					char ch = (char)Content[i];
					if (ch < 32 && ch != '\r' && ch != '\n' && ch != '\t') 
					{
						highChars = false;  
						binary = true;  
						break;
					}
					if (ch > 126) 
					{
						highChars = true;  
					}
				}
				this.SetEncodingIndex(highChars ? 1 : 2);
				ContentType = binary ? "application/octet-stream" : "text/plain";
			}
			ContentLoaded = true;  
		}
		public byte[] GetContent() 
		{
			this.EnsureLoaded(false);
			return Content;
		}
		private void EnsureLoaded(bool asText) 
		{
			// The body is fetched only when it is not loaded and an owner is present. WritePart
			// gets this part and the text flag. The charset is filled from the owner if still
			// empty, and the owner link is then cleared so the fetch happens once.
			if (!(ContentLoaded || owner == null)) 
			{
				owner.WritePart(this, asText);
				ContentLoaded = true;  
				if (TextHelper.IsNullOrEmpty(this.Charset)) 
				{
					this.Charset = owner.b();
				}
				owner = null;  
				StartOffset = 0;  
				CachedLength = Content.Length;
			}
		}
		public int GetContentSize() 
		{
			// Sources are checked in order: CachedLength while unloaded, then ContentSource (0 if
			// reading its length throws), then the text's length through FileContent, then the
			// byte array, then a positive CachedLength.
			if (!ContentLoaded) 
			{
				return (int)CachedLength;
			}
			if (ContentSource != null) 
			{
				try 
				{
					return (int)ContentSource.I();
				}
				catch (Exception) 
				{
					return 0;
				}
			}
			if (this.TextContent.Length > 0) 
			{
				return (int)new FileContent(TextContent).I();
			}
			if (Content != null && Content.Length > 0) 
			{
				return Content.Length;
			}
			if (CachedLength > 0) 
			{
				return (int)CachedLength;
			}
			return 0;
		}
		protected internal virtual string BuildContentTypeHeader() 
		{
			RequestBuilder buffer = new RequestBuilder();
			// Builds only the parameter part of Content-Type, in the order boundary, name, other
			// parameters, joined by '; '. With no owner, the boundary is written in quotes.
			if (Boundary.Length > 0) 
			{
				if (owner != null && owner.IsQuotingBoundary()) 
				{
					buffer.A("boundary=" + Boundary);
				}
				else 
				{
					buffer.A("boundary=" + "\"" + Boundary + "\"");
				}
			}
			if (this.FieldName.Length > 0) 
			{
				if (buffer.b() > 0) 
				{
					buffer.A("; ");
				}
				buffer.A("name=" + "\"" + this.FieldName + "\"");
			}
			if (ContentTypeParams.Length > 0) 
			{
				if (buffer.b() > 0) 
				{
					buffer.A("; ");
				}
				buffer.A(ContentTypeParams);
			}
			return buffer.K();
		}
		protected internal virtual string BuildDispositionParams() 
		{
			// Builds the parameter part of Content-Disposition: name, then filename, then the
			// remaining parameters. Example: FieldName 'f' and FileName 'a.txt' give name="f";
			// filename="a.txt".
			string name = this.FieldName;
			string fileName = this.FileName;
			RequestBuilder buffer = new RequestBuilder();
			if (name.Length > 0) 
			{
				buffer.A("name=" + "\"" + name + "\"");
			}
			if (fileName.Length > 0) 
			{
				if (buffer.b() > 0) 
				{
					buffer.A("; ");
				}
				buffer.A("filename=" + "\"" + fileName + "\"");
			}
			if (this.DispositionParams.Length > 0) 
			{
				if (buffer.b() > 0) 
				{
					buffer.A("; ");
				}
				buffer.A(this.DispositionParams);
			}
			return buffer.K();
		}
		protected internal virtual void BuildHeaders() 
		{
			// Headers come out in the order Content-Id, Content-Disposition, Content-Type,
			// Content-Transfer-Encoding, then ParsedHeaders. Each one is written only when its
			// main value is non-empty, so parameters alone never produce a header.
			HeaderList.Clear();
			string contentId = this.GetContentId();
			if (contentId.Length > 0) 
			{
				HeaderList.S(new HeaderEntry("Content-Id", contentId));
			}
			string disposition = this.GetContentDisposition();
			if (disposition.Length > 0) 
			{
				string dispositionParams = this.GetDispositionHeaderValue();
				if (dispositionParams.Length > 0) 
				{
					disposition = disposition + "; " + dispositionParams;
				}
				HeaderList.S(new HeaderEntry("Content-Disposition", disposition));
			}
			string contentType = this.GetContentType();
			if (contentType.Length > 0) 
			{
				string typeParams = this.GetContentTypeHeader();
				if (typeParams.Length > 0) 
				{
					contentType = contentType + "; " + typeParams;
				}
				HeaderList.S(new HeaderEntry("Content-Type", contentType));
			}
			string encoding = this.GetTransferEncoding();
			if (encoding.Length > 0) 
			{
				HeaderList.S(new HeaderEntry("Content-Transfer-Encoding", encoding));
			}
			for (int i = 0; i < this.ParsedHeaders.H(); i++) 
			{
				HeaderEntry header = (HeaderEntry)this.ParsedHeaders.w(i);
				HeaderList.S(header);
			}
		}
		public ByteSource GetContentSource() 
		{
			return ContentSource;
		}
		public override object Clone() 
		{
			// MemberwiseClone makes a shallow copy, so the clone shares HeaderList, ParsedHeaders,
			// the Content array and the owner with the original.
			return MemberwiseClone();
		}
		public override string r() 
		{
			// An empty charset on a streamed part falls back to TextHelper.A applied to the
			// content bytes. Calling GetContent here can trigger the deferred load from the owner.
			if (TextHelper.IsNullOrEmpty(this.Charset) && this.IsStreamed()) 
			{
				byte[] bytes = this.GetContent();
				if (bytes != null && bytes.Length > 0) 
				{
					return TextHelper.A(bytes);
				}
			}
			return this.Charset;
		}
	}
}
