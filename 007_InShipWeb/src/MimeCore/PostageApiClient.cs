/*
 * Sends requests to a postage web service, keeps the reply and turns error replies into
 * exceptions, together with helpers that build request elements and read the reply. Settings,
 * flags and the certify, test and escape switches live in fields that ResetState puts back to
 * defaults, and ProcessRequest reads or writes several of them by name. SendXmlRequest and
 * SendFormRequest clear ResponseBuffer, post to the endpoint kept in Settings, copy the reply into
 * ResponseBuffer and parse it into RequestXml. The GetXml helpers, ThrowOnErrorAt and the XPath
 * setting read that same parsed reply, so they only reflect the most recent request. The remaining
 * helpers parse weight text, write mailpiece shape and dimension elements, and map two-letter
 * country codes to names.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;


namespace MimeCore {
	/// <summary>
	/// Keeps all request state in instance fields (buffers, parsed reply, flags), so one instance
	/// serves one request at a time and each send overwrites the previous reply.
	/// </summary>
	internal class PostageApiClient : ServiceBase {
		protected internal bool Certify;
		protected internal bool TestMode;
		protected internal bool EscapeXml;
		protected internal bool UseStandardPost;
		protected internal int RetryCount;
		protected internal int PostageProvider;
		/// <summary>
		/// Bit set tested by the HasFlag methods against the static Flag masks at the end of the
		/// class; ResetState sets it back to zero.
		/// </summary>
		protected internal long Flags;
		/// <summary>
		/// Despite its name this holds the parsed reply: each send loads ResponseBuffer's text into
		/// it, and the error checks and GetXml helpers query it.
		/// </summary>
		protected internal HttpSession RequestXml;
		protected internal TextBuffer InputBuffer = new TextBuffer();
		protected internal TextBuffer ResponseBuffer = new TextBuffer();
		protected internal TextBuffer RequesterId = new TextBuffer();
		/// <summary>
		/// Helper that runs every path lookup of the GetXml methods, either against RequestXml or
		/// against a session passed by the caller.
		/// </summary>
		protected internal SessionState XmlHelperInstance = new SessionState();
		/// <summary>
		/// Besides the address data, this object carries the service endpoint, stored and read back
		/// through its state/province code accessors by ResetState and both send methods.
		/// </summary>
		protected internal ShipAddress Settings = new ShipAddress();
		public PostageApiClient(object owner, object context) : base(owner, context) {
			RequestXml = new HttpSession(null, context);
		}
		#region Package Interface Properties
		public ShipAddress GetSettings() {
			return Settings;
		}

		public void SetSettings(ShipAddress settings) {
			Settings = settings;
		}
		#endregion
		public bool GetCertify() {
			return Certify;
		}

		public string GetResponseText() {
			// Returns the raw reply text of the last send; it is empty after ResetState or at the
			// start of a new send, because both clear the buffer.
			return ResponseBuffer.q();
		}

		public string GetRequestText() {
			// Converts the bytes returned by the base class's Lu into text; ProcessRequest returns
			// this for the FullRequest and RawRequest names.
			return TextHelper.BytesToString(this.Lu());
		}

		public int GetPostageProvider() {
			return PostageProvider;
		}

		public long GetFlags() {
			return Flags;
		}

		public void SetCertify(bool value) {
			Certify = value;
		}

		/// <summary>
		/// Only 0, 1 and 2 are accepted; for example, 3 or -1 throws error 528 and leaves the
		/// stored provider unchanged.
		/// </summary>
		public void SetPostageProvider(int value) {
			if (value < 0 || value >= 3) {
				throw new EngineException(528, "Invalid postage provider.");
			}
			PostageProvider = value;
		}

		public void SetFlags(long value) {
			Flags = value;
		}

		/// <summary>
		/// Each HasFlag check ANDs Flags with one static mask and is true when any bit of that mask
		/// is set, so it follows whatever value the mask field holds when it is called.
		/// </summary>
		protected internal bool HasFlagAud() {
			return (Flags & FlagAud) != 0L;
		}

		protected internal bool HasFlagCnc() {
			return (Flags & FlagCnc) != 0L;
		}

		protected internal bool HasFlagBnd() {
			return (Flags & FlagBnd) != 0L;
		}

		protected internal bool HasFlagBne() {
			return (Flags & FlagBne) != 0L;
		}

		protected internal bool HasFlagBms() {
			return (Flags & FlagBms) != 0L;
		}

		protected internal bool HasFlagMo() {
			return (Flags & FlagMo) != 0L;
		}

		protected internal bool HasFlagMu() {
			return (Flags & FlagMu) != 0L;
		}

		protected internal bool HasFlagMr() {
			return (Flags & FlagMr) != 0L;
		}

		protected internal bool HasFlagMy() {
			return (Flags & FlagMy) != 0L;
		}

		protected internal bool HasFlagMq() {
			return (Flags & FlagMq) != 0L;
		}

		protected internal bool HasFlagMv() {
			return (Flags & FlagMv) != 0L;
		}

		/// <summary>
		/// Restores defaults in a fixed order: switches off, Settings reset before the endpoint is
		/// written into it, reply buffer and parsed reply cleared, requester id restored, flags,
		/// certify and retry count zeroed, and then the base calls Z and ES.
		/// </summary>
		public virtual void ResetState() {
			TestMode = false;
			EscapeXml = false;
			UseStandardPost = false;
			// Settings.Reset runs before the endpoint is stored, so the default endpoint survives
			// the reset instead of being cleared by it.
			Settings.Reset();
			ResponseBuffer.Clear();
			RequestXml.LO();
			RequestXml.Ld(true);
			Settings.SetStateProvinceCode("https://secure.shippingapis.com/ShippingAPI.dll");
			RequesterId.SetText("YOUR_REQUESTER_ID");
			Flags = 0L;
			this.SetCertify(false);
			RetryCount = 0;
			Z(60);
			ES();
		}

		/// <summary>
		/// Posts the XML body for the named API to the endpoint in Settings, parses the reply and
		/// throws if it contains a top-level Error element; OnCompleted runs only when no exception
		/// was thrown.
		/// </summary>
		public void SendXmlRequest(string xml, string api) {
			Lb(0);
			// Both parameters are passed under the keys API and XML before the post is made.
			I("API", api);
			I("XML", xml);
			xG(0L);
			// Clearing the buffer and resetting the parsed reply first keeps a failed post from
			// leaving the previous request's reply behind for the error check.
			ResponseBuffer.Clear();
			RequestXml.LO();
			RequestXml.Ld(true);
			// The post runs while mw is held, so concurrent calls that lock the same object post
			// one at a time; copying and parsing the reply happen after the lock is released.
			lock (mw) {
				Lr(Settings.GetStateProvinceCode());
				r(false, false);
			}
			ResponseBuffer.AppendBytes(base.Fv());
			RequestXml.LI(ResponseBuffer.q());
			// A reply without an /Error element passes silently; one that has it raises error 527
			// through ThrowIfError.
			this.ThrowOnErrorAt("/Error");
			OnCompleted();
		}

		/// <summary>
		/// Posts one url-encoded form field to the endpoint plus a method name, parses the reply
		/// and throws only when the element named by messagePath has text; OnCompleted is not
		/// called here.
		/// </summary>
		public void SendFormRequest(string fieldName, string fieldValue, string method, bool useQueryMethod, string codePath, string messagePath) {
			Lb(0);
			I(fieldName, fieldValue);
			Fq("application/x-www-form-urlencoded");
			xG(0L);
			ResponseBuffer.Clear();
			RequestXml.EZ();
			RequestXml.Ld(true);
			TextBuffer url = new TextBuffer();
			url.SetText(Settings.GetStateProvinceCode());
			TextBuffer code, message, error;
			if (useQueryMethod) {
				url.Append("?method=");
			}
			else if (!url.EndsWith("/")) {
				url.Append("/");
			}
			url.Append(method);
			Lr(url.q());
			// Unlike SendXmlRequest, the reply is appended as decoded text through GetServiceText
			// rather than as raw bytes.
			ResponseBuffer.Append(GetServiceText());
			RequestXml.LI(ResponseBuffer.q());
			EF(false);
			code = new TextBuffer();
			message = new TextBuffer();
			error = new TextBuffer();
			// Both lookups use an empty path with the given names against the parsed reply, so
			// codePath and messagePath must name elements that reply can resolve.
			code.SetText(GetXmlText("", codePath));
			message.SetText(GetXmlText("", messagePath));
			// An empty message means success even if a code is present; for example, code "12"
			// with message "Bad address" throws 527 with the text "[12] Bad address".
			if (message.Length() > 0) {
				error.AppendChar('[');
				error.Append(code.q());
				error.Append("] ");
				error.Append(message.q());
				throw new EngineException(527, error.q());
			}
		}

		public string GetServiceText() {
			// Decodes the bytes returned by the base class's Fv into a string; the form send uses
			// this to fill ResponseBuffer.
			return TextHelper.BytesToString(base.Fv());
		}
		#region "Country Codes"
		/// <summary>
		/// Compares the code against each two-letter entry in turn and returns the first matching
		/// name; a code that passes the alpha-2 check but matches no entry comes back unchanged, as
		/// does any other code.
		/// </summary>
		public string GetCountryName(string code) {
			if (((LicenseChecker)this).Lv(code) != 2) return code; //Only translate alpha2
			if (K("AD", code) == 0) return "Andorra";
			if (K("AE", code) == 0) return "United Arab Emirates";
			if (K("AF", code) == 0) return "Afghanistan";
			if (K("AI", code) == 0) return "Anguilla";
			if (K("AL", code) == 0) return "Albania";
			if (K("AM", code) == 0) return "Armenia";
			if (K("AN", code) == 0) return "Netherlands Antilles";
			if (K("AO", code) == 0) return "Angola";
			if (K("AR", code) == 0) return "Argentina";
			if (K("AS", code) == 0) return "American Samoa";
			if (K("AT", code) == 0) return "Austria";
			if (K("AU", code) == 0) return "Australia";
			if (K("AW", code) == 0) return "Aruba";
			if (K("AZ", code) == 0) return "Azerbaijan";
			if (K("BA", code) == 0) return "Bosnia-Herzegovina";
			if (K("BB", code) == 0) return "Barbados";
			if (K("BD", code) == 0) return "Bangladesh";
			if (K("BE", code) == 0) return "Belgium";
			if (K("BF", code) == 0) return "Burkina Faso";
			if (K("BG", code) == 0) return "Bulgaria";
			if (K("BH", code) == 0) return "Bahrain";
			if (K("BI", code) == 0) return "Burundi";
			if (K("BJ", code) == 0) return "Benin";
			if (K("BM", code) == 0) return "Bermuda";
			if (K("BN", code) == 0) return "Brunei Darussalam";
			if (K("BO", code) == 0) return "Bolivia";
			if (K("BR", code) == 0) return "Brazil";
			if (K("BS", code) == 0) return "Bahamas";
			if (K("BT", code) == 0) return "Bhutan";
			if (K("BW", code) == 0) return "Botswana";
			if (K("BY", code) == 0) return "Belarus";
			if (K("BZ", code) == 0) return "Belize";
			if (K("CA", code) == 0) return "Canada";
			if (K("CD", code) == 0) return "Congo, Democratic";
			if (K("CG", code) == 0) return "Congo";
			if (K("CH", code) == 0) return "Switzerland";
			if (K("CI", code) == 0) return "Ivory Coast";
			if (K("CK", code) == 0) return "Cook Islands";
			if (K("CL", code) == 0) return "Chile";
			if (K("CM", code) == 0) return "Cameroon";
			if (K("CN", code) == 0) return "China";
			if (K("CO", code) == 0) return "Colombia";
			if (K("CR", code) == 0) return "Costa Rica";
			if (K("CS", code) == 0) return "Serbia, Montenegro";
			if (K("CV", code) == 0) return "Cape Verde";
			if (K("CY", code) == 0) return "Cyprus";
			if (K("CZ", code) == 0) return "Czech Republic";
			if (K("DE", code) == 0) return "Germany";
			if (K("DJ", code) == 0) return "Djibouti";
			if (K("DK", code) == 0) return "Denmark";
			if (K("DM", code) == 0) return "Dominica";
			if (K("DO", code) == 0) return "Dominican Republic";
			if (K("EC", code) == 0) return "Ecuador";
			if (K("EE", code) == 0) return "Estonia";
			if (K("EG", code) == 0) return "Egypt";
			if (K("ER", code) == 0) return "Eritrea";
			if (K("ES", code) == 0) return "Spain";
			if (K("ET", code) == 0) return "Ethiopia";
			if (K("FI", code) == 0) return "Finland";
			if (K("FJ", code) == 0) return "Fiji";
			if (K("FM", code) == 0) return "Micronesia";
			if (K("FR", code) == 0) return "France";
			if (K("GA", code) == 0) return "Gabon";
			if (K("GB", code) == 0) return "United Kingdom";
			if (K("GD", code) == 0) return "Grenada";
			if (K("GE", code) == 0) return "Georgia";
			if (K("GF", code) == 0) return "French Guiana";
			if (K("GH", code) == 0) return "Ghana";
			if (K("GI", code) == 0) return "Gibraltar";
			if (K("GL", code) == 0) return "Greenland";
			if (K("GM", code) == 0) return "Gambia";
			if (K("GN", code) == 0) return "Guinea";
			if (K("GP", code) == 0) return "Guadeloupe";
			if (K("GQ", code) == 0) return "Equatorial Guinea";
			if (K("GR", code) == 0) return "Greece";
			if (K("GT", code) == 0) return "Guatemala";
			if (K("GU", code) == 0) return "Guam";
			if (K("GY", code) == 0) return "Guyana";
			if (K("HK", code) == 0) return "Hong Kong";
			if (K("HN", code) == 0) return "Honduras";
			if (K("HR", code) == 0) return "Croatia";
			if (K("HT", code) == 0) return "Haiti";
			if (K("HU", code) == 0) return "Hungary";
			if (K("ID", code) == 0) return "Indonesia";
			if (K("IE", code) == 0) return "Ireland";
			if (K("IL", code) == 0) return "Israel";
			if (K("IN", code) == 0) return "India";
			if (K("IQ", code) == 0) return "Iraq";
			if (K("IS", code) == 0) return "Iceland";
			if (K("IT", code) == 0) return "Italy";
			if (K("JM", code) == 0) return "Jamaica";
			if (K("JO", code) == 0) return "Jordan";
			if (K("JP", code) == 0) return "Japan";
			if (K("KE", code) == 0) return "Kenya";
			if (K("KG", code) == 0) return "Kyrgyzstan";
			if (K("KH", code) == 0) return "Cambodia";
			if (K("KN", code) == 0) return "Nevis";
			if (K("KR", code) == 0) return "South Korea";
			if (K("KW", code) == 0) return "Kuwait";
			if (K("KY", code) == 0) return "Cayman Islands";
			if (K("KZ", code) == 0) return "Kazakhstan";
			if (K("LA", code) == 0) return "Laos";
			if (K("LB", code) == 0) return "Lebanon";
			if (K("LC", code) == 0) return "Saint Lucia";
			if (K("LI", code) == 0) return "Liechtenstein";
			if (K("LK", code) == 0) return "Sri Lanka";
			if (K("LR", code) == 0) return "Liberia";
			if (K("LS", code) == 0) return "Lesotho";
			if (K("LT", code) == 0) return "Lithuania";
			if (K("LU", code) == 0) return "Luxembourg";
			if (K("LV", code) == 0) return "Latvia";
			if (K("MA", code) == 0) return "Morocco";
			if (K("MC", code) == 0) return "Monaco";
			if (K("MD", code) == 0) return "Moldova";
			if (K("MG", code) == 0) return "Madagascar";
			if (K("MH", code) == 0) return "Marshall Islands";
			if (K("MK", code) == 0) return "Macedonia";
			if (K("ML", code) == 0) return "Mali";
			if (K("MN", code) == 0) return "Mongolia";
			if (K("MO", code) == 0) return "Macau";
			if (K("MP", code) == 0) return "Northern Mariana Islands";
			if (K("MQ", code) == 0) return "Martinique";
			if (K("MR", code) == 0) return "Mauritania";
			if (K("MS", code) == 0) return "Montserrat";
			if (K("MT", code) == 0) return "Malta";
			if (K("MU", code) == 0) return "Mauritius";
			if (K("MV", code) == 0) return "Maldives";
			if (K("MW", code) == 0) return "Malawi";
			if (K("MX", code) == 0) return "Mexico";
			if (K("MY", code) == 0) return "Malaysia";
			if (K("MZ", code) == 0) return "Mozambique";
			if (K("NA", code) == 0) return "Namibia";
			if (K("NC", code) == 0) return "New Caledonia";
			if (K("NE", code) == 0) return "Niger";
			if (K("NG", code) == 0) return "Nigeria";
			if (K("NI", code) == 0) return "Nicaragua";
			if (K("NL", code) == 0) return "Netherlands";
			if (K("NO", code) == 0) return "Norway";
			if (K("NP", code) == 0) return "Nepal";
			if (K("NZ", code) == 0) return "New Zealand";
			if (K("OM", code) == 0) return "Oman";
			if (K("PA", code) == 0) return "Panama";
			if (K("PE", code) == 0) return "Peru";
			if (K("PF", code) == 0) return "French Polynesia";
			if (K("PG", code) == 0) return "Papua New Guinea";
			if (K("PH", code) == 0) return "Philippines";
			if (K("PK", code) == 0) return "Pakistan";
			if (K("PL", code) == 0) return "Poland";
			if (K("PR", code) == 0) return "Puerto Rico";
			if (K("PT", code) == 0) return "Portugal";
			if (K("PW", code) == 0) return "Palau";
			if (K("PY", code) == 0) return "Paraguay";
			if (K("QA", code) == 0) return "Qatar";
			if (K("RE", code) == 0) return "Reunion";
			if (K("RO", code) == 0) return "Romania";
			if (K("RU", code) == 0) return "Russia";
			if (K("RW", code) == 0) return "Rwanda";
			if (K("SA", code) == 0) return "Saudi Arabia";
			if (K("SC", code) == 0) return "Seychelles";
			if (K("SE", code) == 0) return "Sweden";
			if (K("SG", code) == 0) return "Singapore";
			if (K("SI", code) == 0) return "Slovenia";
			if (K("SK", code) == 0) return "Slovak Republic";
			if (K("SN", code) == 0) return "Senegal";
			if (K("SR", code) == 0) return "Suriname";
			if (K("SV", code) == 0) return "El Salvador";
			if (K("SZ", code) == 0) return "Swaziland";
			if (K("TC", code) == 0) return "Turks and Caicos Islands";
			if (K("TD", code) == 0) return "Chad";
			if (K("TG", code) == 0) return "Togo";
			if (K("TH", code) == 0) return "Thailand";
			if (K("TL", code) == 0) return "East Timor";
			if (K("TM", code) == 0) return "Turkmenistan";
			if (K("TN", code) == 0) return "Tunisia";
			if (K("TO", code) == 0) return "Tonga";
			if (K("TR", code) == 0) return "Turkey";
			if (K("TT", code) == 0) return "Trinidad and Tobago";
			if (K("TW", code) == 0) return "Taiwan";
			if (K("TZ", code) == 0) return "Tanzania";
			if (K("UA", code) == 0) return "Ukraine";
			if (K("UG", code) == 0) return "Uganda";
			if (K("US", code) == 0) return "United States";
			if (K("UY", code) == 0) return "Uruguay";
			if (K("UZ", code) == 0) return "Uzbekistan";
			if (K("VC", code) == 0) return "Saint Vincent and the Grenadines";
			if (K("VE", code) == 0) return "Venezuela";
			if (K("VG", code) == 0) return "British Virgin Islands";
			if (K("VI", code) == 0) return "Virgin Islands (US)";
			if (K("VN", code) == 0) return "Vietnam";
			if (K("VU", code) == 0) return "Vanuatu";
			if (K("WF", code) == 0) return "Wallis and Futuna Islands";
			if (K("WS", code) == 0) return "Samoa";
			if (K("YE", code) == 0) return "Yemen";
			if (K("ZA", code) == 0) return "South Africa";
			if (K("ZM", code) == 0) return "Zambia";
			if (K("ZW", code) == 0) return "Zimbabwe";
			return code;
		}
		#endregion
		/// <summary>
		/// Treats path as a template with one placeholder and fills it with index + 1, so index 0
		/// checks the first element; for example, "/Package[%d]/Error" with index 0 becomes
		/// "/Package[1]/Error".
		/// </summary>
		public void ThrowFormatted(string path, int index, HttpSession session) {
			string format = path;
			string resolved;
			resolved = FormatWithIndices(format, new int[] { index + 1 });
			ThrowIfError(resolved, session);
		}

		public void ThrowOnErrorAt(string path) {
			ThrowIfError(path, RequestXml);
		}

		/// <summary>
		/// Does nothing when path is absent from the session; otherwise it always throws error 527,
		/// with a message built from whatever Number and Description children can be read.
		/// </summary>
		public void ThrowIfError(string path, HttpSession session) {
			long number = 0L;
			string message;
			if (!session.LK(path)) {
				return;
			}
			// This default survives only when the Number lookup itself throws; once Number is
			// found, the message is rebuilt from it.
			message = "Error response returned from server, but no error number or description given.";
			try {
				session.LT(path + "/Number");
				// If Number is found but cannot be converted by FF, the message keeps the "[n] "
				// prefix and number stays 0, so the Description branch still runs.
				message = "[" + session.Lb() + "] ";
				number = ((LicenseChecker)this).FF(session.Lb());
			} catch (EngineException) {
			}
			// This one number replaces the server description with a fixed text about package
			// dimensions; every other number, including 0, uses the Description child.
			if (number == -2147219494L) {
				message += "Package dimensions exceed maximum allowed.";
			} else {
				try {
					session.LT(path + "/Description");
					// A missing Description leaves only the "[n] " prefix, or the default text
					// plus nothing if Number was also missing; a Description without Number is
					// appended to the default text.
					message += session.Lb();
				} catch (EngineException) {
				}
			}
			throw new EngineException(527, message);
		}

		public string GetXmlValue(string path) {
			return XmlHelperInstance.Eq(RequestXml, path);
		}

		public string GetXmlValueFrom(string path, HttpSession session) {
			return XmlHelperInstance.Eq(session, path);
		}

		/// <summary>
		/// Reads the indexed value as text and converts it through FF, so a value FF cannot convert
		/// fails here rather than returning a number.
		/// </summary>
		public int GetXmlInt(string path, int index, HttpSession session) {
			return ((LicenseChecker)this).FF(XmlHelperInstance.K(session, path, index));
		}

		public string GetXmlValueAt(string path, int index) {
			return XmlHelperInstance.K(RequestXml, path, index);
		}

		public string GetXmlValueOf(string path, int index, HttpSession session) {
			return XmlHelperInstance.K(session, path, index);
		}

		public string GetXmlText(string path, string name) {
			return XmlHelperInstance.n(RequestXml, path, name);
		}

		public string GetXmlFormatted(string path, int index, int subIndex, HttpSession session) {
			return XmlHelperInstance.y(session, path, index, subIndex);
		}

		/// <summary>
		/// Empty hook run at the end of a successful SendXmlRequest; subclasses override it to read
		/// the parsed reply.
		/// </summary>
		public virtual void OnCompleted() {}

		/// <summary>
		/// True only when both "lbs" and "oz" occur after position 0; a unit at the very start, or
		/// a plain number, sends the caller down the total-ounces path.
		/// </summary>
		private bool HasPoundsAndOunces(string weight) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(weight);
			return buffer.IndexOf("lbs") > 0 && buffer.IndexOf("oz") > 0;
		}

		/// <summary>
		/// Reads the whole text as a total in ounces and divides by 16, for example "35" gives 2.
		/// </summary>
		private int GetWholePounds(string weight) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(weight);
			int ounces = buffer.ToInt();
			return ounces / 16;
		}

		/// <summary>
		/// Companion of GetWholePounds on the same total, for example "35" gives 3.
		/// </summary>
		private int GetRemainderOunces(string weight) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(weight);
			int ounces = buffer.ToInt();
			return ounces % 16;
		}

		/// <summary>
		/// For text like "2 lbs 3 oz" the words are split on spaces and the word just before the
		/// first one containing "lbs" is parsed, giving 2; that number must be its own word,
		/// because "2lbs" leaves the previous word empty and int.Parse throws.
		/// </summary>
		protected internal int GetWeightPounds(string weight) {
			StringTokenizer tokens;
			TextBuffer previous, token;

			if (!this.HasPoundsAndOunces(weight)) return this.GetWholePounds(weight);
			tokens = new StringTokenizer();
			previous = new TextBuffer();
			tokens.I(weight, " ");
			while (tokens.EP()) {
				token = new TextBuffer();
				token.SetText(tokens.Ew());
				if (token.IndexOf("lbs") > -1) {
					return int.Parse(previous.q());
				}
				previous.SetText(token.q());
			}
			// Reached only if no space-separated word contains "lbs", which the earlier check
			// makes unlikely but does not rule out.
			return 0;
		}

		protected internal int GetTotalOunces(string weight) {
			// Combines both parts, so "2 lbs 3 oz" and "35" both give 2 × 16 + 3 = 35.
			return this.GetWeightPounds(weight) * 16 + this.GetWeightOunces(weight);
		}

		/// <summary>
		/// Mirror of GetWeightPounds for the "oz" word: "2 lbs 3 oz" gives 3, and plain "35" gives
		/// the remainder 3.
		/// </summary>
		protected internal int GetWeightOunces(string weight) {
			StringTokenizer tokens;
			TextBuffer previous, token;

			if (!this.HasPoundsAndOunces(weight)) return this.GetRemainderOunces(weight);
			tokens = new StringTokenizer();
			previous = new TextBuffer();
			tokens.I(weight, " ");
			while (tokens.EP()) {
				token = new TextBuffer();
				token.SetText(tokens.Ew());
				if (token.IndexOf("oz") > -1) {
					return int.Parse(previous.q());
				}
				previous.SetText(token.q());
			}
			return 0;
		}

		/// <summary>
		/// Writes a single MailpieceShape element chosen by the package's filing type; types not
		/// listed here, such as 27, write nothing.
		/// </summary>
		protected internal void WriteMailpieceShape(XmlRequestWriter writer, ExportRecord package) {
			int shape = package.FilingType();
			switch (shape) {
				case 1:
					writer.Ev("MailpieceShape", "Card");
					break;
				case 2:
					writer.Ev("MailpieceShape", "Letter");
					break;
				case 3:
					writer.Ev("MailpieceShape", "Flat");
					break;
				case 4:
					writer.Ev("MailpieceShape", "FlatRateEnvelope");
					break;
				case 19:
					writer.Ev("MailpieceShape", "SmallFlatRateBox");
					break;
				case 20:
					writer.Ev("MailpieceShape", "MediumFlatRateBox");
					break;
				case 21:
					writer.Ev("MailpieceShape", "LargeFlatRateBox");
					break;
				case 5:
					writer.Ev("MailpieceShape", "FlatRateLegalEnvelope");
					break;
				case 6:
					writer.Ev("MailpieceShape", "FlatRatePaddedEnvelope");
					break;
				case 7:
					writer.Ev("MailpieceShape", "FlatRateGiftCardEnvelope");
					break;
				case 8:
					writer.Ev("MailpieceShape", "FlatRateWindowEnvelope");
					break;
				case 9:
					writer.Ev("MailpieceShape", "FlatRateCardboardEnvelope");
					break;
				case 10:
					writer.Ev("MailpieceShape", "SmallFlatRateEnvelope");
					break;
				case 22:
					writer.Ev("MailpieceShape", "DVDFlatRateBox");
					break;
				case 23:
					writer.Ev("MailpieceShape", "LargeVideoFlatRateBox");
					break;
				case 24:
					writer.Ev("MailpieceShape", "RegionalRateBoxA");
					break;
				case 25:
					writer.Ev("MailpieceShape", "RegionalRateBoxB");
					break;
				case 31:
					// Filing type 31 is refined by the package's ErrorCount value, 0 to 3, into
					// the parcel variants; any other value writes no shape element.
					shape = package.ErrorCount();
					switch (shape) {
						case 0:
							writer.Ev("MailpieceShape", "Parcel");
							break;
						case 1:
							writer.Ev("MailpieceShape", "LargeParcel");
							break;
						case 2:
							writer.Ev("MailpieceShape", "OversizedParcel");
							break;
						case 3:
							writer.Ev("MailpieceShape", "IrregularParcel");
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Values 1 and 2 both give "LARGE"; 0 and anything else, including negatives, give
		/// "REGULAR".
		/// </summary>
		protected internal string GetSizeName(int size) {
			switch (size) {
				case 0:
					return "REGULAR";
				case 1:
					return "LARGE";
				case 2:
					return "LARGE";
				default:
					return "REGULAR";
			}
		}

		/// <summary>
		/// Writes Size first and then Width, Length, Height and Girth, each required only when the
		/// size is LARGE; Girth is required only for LARGE packages of filing type 27 or 31.
		/// </summary>
		protected internal void WriteDimensions(ExportRecord package, XmlRequestWriter writer) {
			string size = this.GetSizeName(package.ErrorCount());
			writer.Ev("Size", size);
			this.WriteDimension(writer, "Width", package.Priority(), ((LicenseChecker)this).I(size, "LARGE") == 0);
			this.WriteDimension(writer, "Length", package.LineCount(), ((LicenseChecker)this).I(size, "LARGE") == 0);
			this.WriteDimension(writer, "Height", package.VersionNumber(), ((LicenseChecker)this).I(size, "LARGE") == 0);
			bool girthRequired = ((LicenseChecker)this).I(size, "LARGE") == 0 && (package.FilingType() == 27 || package.FilingType() == 31);
			// An explicit girth wins when positive; otherwise it is computed from width and
			// height, for example width 10 and height 6 give 2 × 10 + 2 × 6 = 32.
			if (package.SequenceNumber() > 0) {
				WriteDimension(writer, "Girth", package.SequenceNumber(), girthRequired);
			}
			else {
				int girth = 2 * package.Priority() + 2 * package.VersionNumber();
				WriteDimension(writer, "Girth", girth, girthRequired);
			}
		}

		/// <summary>
		/// An optional dimension is written only when positive, so zero or negative values are left
		/// out; a required one is always written, even when it is 0.
		/// </summary>
		protected internal void WriteDimension(XmlRequestWriter writer, string name, int value, bool required) {
			if (!required) {
				if (value > 0) {
					writer.T(name, value, required);
				}
			}
			else {
				writer.T(name, value, required);
			}
		}

		/// <summary>
		/// Handles the setting names below and passes every other name to the base class; when
		/// field.y() holds the current value is returned as text, otherwise the value from the
		/// field is stored and "" is returned.
		/// </summary>
		protected internal override string ProcessRequest(FieldReader field) {
			if (field.A("FullRequest") || field.A("RawRequest")) {
				if (field.y()) {
					return this.GetRequestText();
				}
			}
			else if (field.A("FullRequestFriendly")) {
				if (field.y()) {
					return TextHelper.Decode(3, this.GetRequestText());
				}
			}
			else if (field.A("FullResponse") || field.A("RawResponse")) {
				if (field.y()) {
					return this.GetResponseText();
				}
			}
			else if (field.A("XPath")) {
				// An XPath setting whose path is not in the parsed reply falls through to the
				// final empty return rather than throwing.
				if (field.y()) {
					return "";
				}
				if (RequestXml.LK(field.d())) {
					RequestXml.LT(field.d());
					return RequestXml.Lb();
				}
			}
			else if (field.A("Certify")) {
				if (field.y()) {
					return this.GetCertify() ? "True" : "False";
				}
				this.SetCertify(field.I());
			}
			else if (field.A("TESTMODE")) {
				if (field.y()) {
					return this.TestMode ? "True" : "False";
				}
				this.TestMode = field.I();
			}
			else if (field.A("EscapeEndiciaXML")) {
				if (field.y()) {
					return this.EscapeXml ? "True" : "False";
				}
				this.EscapeXml = field.I();
			}
			else if (field.A("RequesterId")) {
				if (field.y()) {
					return RequesterId.q();
				}
				RequesterId.SetText(field.b());
			}
			else if (field.A("UseStandardPost")) {
				if (field.y()) {
					return this.UseStandardPost ? "True" : "False";
				}
				this.UseStandardPost = field.I();
			}
			else {
				return base.ProcessRequest(field);
			}
			return "";
		}

		/// <summary>
		/// Converts each integer to decimal text and fills the placeholders in order, for example
		/// "/A[%d]/B[%d]" with {1, 2} gives "/A[1]/B[2]".
		/// </summary>
		public string FormatWithIndices(string format, int[] values) {
			string[] texts = new string[values.Length];
			for (int i = 0; i < values.Length; i++) {
				texts[i] = "" + values[i];
			}
			return this.FormatWithPlaceholders(format, texts);
		}

		/// <summary>
		/// Each '%' and the single character after it are replaced by the next value; once the
		/// values run out, further placeholders are dropped, and a trailing '%' simply consumes the
		/// next value.
		/// </summary>
		public string FormatWithPlaceholders(string format, string[] values) {
			string result = "";
			int next = 0;
			for (int i = 0; i < format.Length; i++) {
				if (format[i] == '%') {
					if (next < values.Length) result += values[next];
					i++;
					next++;
				} else {
					result += format[i];
				}
			}
			return result;
		}

		/// <summary>
		/// Bit masks combined into Flags and tested by the HasFlag methods; they are static but not
		/// read-only, so changing one affects every instance.
		/// </summary>
		public static long FlagGeneral = FlagValues.G;
		public static long FlagMail = FlagValues.M;
		public static long FlagAud = FlagValues.aud;
		public static long FlagL = FlagValues.L;
		public static long FlagF = FlagValues.F;
		public static long FlagX = FlagValues.x;
		public static long FlagC = FlagValues.C;
		public static long FlagO = FlagValues.O;
		public static long FlagU = FlagValues.u;
		public static long FlagR = FlagValues.aue;
		public static long FlagQ = FlagValues.auf;
		public static long FlagBmr = FlagValues.aug;
		public static long FlagY = FlagValues.auh;
		public static long FlagH = FlagValues.aui;
		public static long FlagD = FlagValues.auj;
		public static long FlagBms = FlagValues.auk;
		public static long FlagBmt = FlagValues.aum;
		public static long FlagBmu = FlagValues.aun;
		public static long FlagN = FlagValues.auo;
		public static long FlagT = FlagValues.aup;
		public static long FlagBmv = FlagValues.auq;
		public static long FlagA = FlagValues.aur;
		public static long FlagS = FlagValues.aus;
		public static long FlagP = FlagValues.aut;
		public static long FlagBmw = FlagValues.auu;
		public static long FlagBmx = FlagValues.auv;
		public static long FlagBmy = FlagValues.auw;
		public static long FlagBmz = FlagValues.aux;
		public static long FlagBna = FlagValues.auy;
		public static long FlagBnb = FlagValues.auz;
		public static long FlagCnc = FlagValues.ava;
		public static long FlagBnd = FlagValues.avb;
		public static long FlagBne = FlagValues.avc;
		public static long FlagMo = FlagValues.avd;
		public static long FlagMu = FlagValues.ave;
		public static long FlagMr = FlagValues.avf;
		public static long FlagMq = FlagValues.avg;
		public static long FlagMv = FlagValues.avh;
		public static long FlagMy = FlagValues.MH;
	}
}
