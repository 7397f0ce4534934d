/*
 * Defines two internal classes. GatewayWrapper forwards every getter and setter to one
 * CardNumberParser instance, and Execute runs that parser's Validate. PaymentGatewayBase holds
 * request settings in TextBuilder fields. It keeps request data as parallel key and value
 * CsvBuilders that convert to and from a BundleList of NamedValue pairs, and it parses responses
 * from form-encoded, delimited or XML text. Each parse method fills one store
 * (fieldNames/fieldValues, inputValues or xmlReader) and hands selected fields to the overridable
 * OnFieldParsed hook. GetResponseValue reads back from the first non-empty store in that order,
 * and ResetState empties the stores.
 */
using System;
using System.Windows.Forms;

namespace PaymentGateway
{
	internal sealed class GatewayWrapper : ITimeoutSettings
	{
	/// <summary>
	/// Set only when the owner implements IErrorListener; otherwise stays null and FireError does
	/// nothing.
	/// </summary>
	private IErrorListener errorListener;
	/// <summary>
	/// When true, Execute wraps and rethrows validation failures; when false, it passes them to df
	/// instead. Initialize sets it to true, and RenderField can change it.
	/// </summary>
	private bool exceptionsOnValidate;

	private CardNumberParser parser = new CardNumberParser();

	/// <summary>
	/// An EngineException thrown by Initialize is swallowed, so construction succeeds even if the
	/// parser reset fails.
	/// </summary>
	public GatewayWrapper(object owner, object context) : base(context) {
		if(owner is IErrorListener) {
			this.errorListener = (IErrorListener)owner;
		}

		try {
				this.Initialize( );
		}
		catch(EngineException) {
		}
	}
	  
	public override void FireError(int code, string description) { if (errorListener != null) errorListener.FireError(code, description); } 

	public void Initialize() {
		 
		this.parser.Reset( );
		exceptionsOnValidate = true;
	}

	public void Execute() {
		 
		try {
		 
			this.parser.Validate( );
		}
		catch(EngineException ex) {
			 // The rethrow happens before df, so df runs only when exceptionsOnValidate is false.
			 if (exceptionsOnValidate) throw new EngineException(ex);  
			this.df(ex);
		}
	}

	/// <summary>
	/// The getters below expose parser results under different names: this one returns the parser's
	/// card type, IsApproved returns its digit check, HasResult its date check, GetTransactionId
	/// and GetSequenceNumber its expiry month and year.
	/// </summary>
	public int GetStatusCode() {
		 
		return this.parser.GetCardType( );
	}

	public string GetMessage() {
		 
		return this.parser.GetDescription( );
	}

	public bool IsApproved() {
		 
		return this.parser.GetDigitCheckPassed( );
	}

	public bool HasResult() {
		 
		return this.parser.GetDateCheckPassed( );
	}

	public int GetResultCode() {
		 
		return this.parser.GetTrackType( );
	}

	public string GetAuthCode() {
		 
		return this.parser.GetNumber( );
	}

	public int GetTransactionId() {
		 
		return this.parser.GetExpMonth( );
	}

	public int GetSequenceNumber() {
		 
		return this.parser.GetExpYear( );
	}

	public string GetReference() {
		 
		return this.parser.GetTrackData( );
	}

	/// <summary>
	/// The setters feed parser inputs: SetReference sets the number, the currency setters set the
	/// expiry month and year, and SetTerminalId sets the track data.
	/// </summary>
	public void SetReference(string value) {
		 
		this.parser.SetNumber(value);
	}

	public void SetCurrencyCode(int value) {
		 
		this.parser.SetExpMonth(value);
	}

	public void SetCurrencyExponent(int value) {
		 
		this.parser.SetExpYear(value);
	}

	public void SetTerminalId(string value) {
		 
		this.parser.SetTrackData(value);
	}

	protected internal override string RenderField(PropertyRequest request) {
		bool skip;
		// Handles two property names. NameOnCard is returned only when request.X() holds;
		// otherwise control reaches base.RenderField. ExceptionsOnValidate returns "True" or
		// "False" when X() holds; otherwise it stores request.f() and returns "".
		skip = (request.p("NameOnCard") == false);
		if(!skip) {
		   skip = (request.X() == false);
		   if(!skip) return this.parser.GetNameOnCard( );
		}
		else {
		   skip = (request.p("ExceptionsOnValidate") == false);
		   if(!skip) {
			  skip = (request.X() == false);
			  if(!skip) return exceptionsOnValidate ? "True" : "False" ;
			  exceptionsOnValidate = request.f( );
			  return "";
		   }
		}
		return base.RenderField(request);
	}



	}

	internal class PaymentGatewayBase : RequestProcessorBase
	{
	/// <summary>
	/// Stays within 0 to 90 when set through SetGatewayCode.
	/// </summary>
	protected internal int gatewayCode;
	private TextBuilder nameOnCard = new TextBuilder();
	private TextBuilder authorisationCode = new TextBuilder();
	private TextBuilder cardType = new TextBuilder();
	/// <summary>
	/// requestKeys and requestValues are parallel lists: entry i of one pairs with entry i of the
	/// other, which FindRequestValue and RebuildRequestPairs rely on.
	/// </summary>
	protected internal CsvBuilder requestKeys = new CsvBuilder();

	protected internal CsvBuilder requestValues = new CsvBuilder();

	protected internal BundleList requestPairs = new BundleList();
	protected internal TextBuilder rawRequest = new TextBuilder();
	protected internal TextBuilder unencryptedRequest = new TextBuilder();
	private TextBuilder hashSecret = new TextBuilder();
	private TextBuilder merchantAlias = new TextBuilder();
	private TextBuilder terminalId = new TextBuilder();
	private TextBuilder currencyCode = new TextBuilder();
	private TextBuilder currencyExponent = new TextBuilder();
	  
	protected internal FieldFormatter valueWriter = new FieldFormatter();

	/// <summary>
	/// Filled by SplitValuesWithQuotes; GetResponseValue consults it only when fieldNames is empty.
	/// </summary>
	protected internal CsvBuilder inputValues = new CsvBuilder();

	/// <summary>
	/// fieldNames and fieldValues are filled by ParseFormFields and evened to the same count at the
	/// end of each parse. They keep growing across calls until ResetState clears them.
	/// </summary>
	protected internal CsvBuilder fieldNames = new CsvBuilder();

	protected internal CsvBuilder fieldValues = new CsvBuilder();

	/// <summary>
	/// Holds the DOM built by ParseXmlFields, which GetResponseValue queries when neither list
	/// store has entries.
	/// </summary>
	protected internal XmlDocument xmlReader = new XmlDocument(null, new Object());
	  
	protected internal TextBuilder outputBuffer = new TextBuilder();

	public PaymentGatewayBase(object owner, object context) : base(owner, context) {
		this.hb(false);
		this.hs(true);
	}

	  

	public int GetGatewayCode() {
		 
		return this.gatewayCode;
	}

	public string GetNameOnCard() {
		 
		return nameOnCard.q( );
	}

	public string GetAuthorisationCode() {
		 
		return this.authorisationCode.q( );
	}

	public string GetCardType() {
		 
		return this.cardType.q( );
	}

	public int GetFieldCount() {
		 
		return requestKeys.Count( );
	}

	public string GetRequestKey(int index) {
		 
		return requestKeys.Get(index);
	}

	public string GetRequestValue(int index) {
		 
		return requestValues.Get(index);
	}

	/// <summary>
	/// Linear scan that returns the value at the first key for which e(key, name) is 0. It returns
	/// "" when nothing matches, including when there are no keys.
	/// </summary>
	public string FindRequestValue(string name) {
		 
		int index = 0;
		while(index < requestKeys.Count()) {
			if(this.e(requestKeys.Get(index), name) == 0) {
				return requestValues.Get(index);
			}
			index++;
		}
		return "";
	}

	public string GetCurrencyCode() {
		 
		return this.currencyCode.q( );
	}

	public string GetCurrencyExponent() {
		 
		return this.currencyExponent.q( );
	}
	 
	public string GetHashSecret() {
		 
		return this.hashSecret.q( );
	}

	public string GetMerchantAlias() {
		 
		return this.merchantAlias.q( );
	}

	public string GetTerminalId() {
		 
		return this.terminalId.q( );
	}

	public BundleList GetRequestPairs() {
		 
		return requestPairs;
	}

	public virtual int SetGatewayCode(int code) {
		 
		// The valid range is 0 to 90 inclusive: 90 is stored, while 91 or -1 throws error 503 and
		// leaves the previous code in place.
		if(!(code >= 0 && code < 91)) throw new EngineException(503, "Invalid Gateway (Please see help file for valid values).");
		this.gatewayCode = code;
		return 0;
	}

	public int FindNameOnCard(string value) {
		 
		return this.nameOnCard.Set(value);
	}

	public int FindAuthCode(string value) {
		 
		return this.authorisationCode.Set(value);
	}

	public int FindCardType(string value) {
		 
		return this.cardType.Set(value);
	}

	public int FindCurrencyCode(string value) {
		 
		return this.currencyCode.Set(value);
	}

	public int FindCurrencyExponent(string value) {
		 
		return this.currencyExponent.Set(value);
	}

	public int FindHashSecret(string value) {
		 
		return this.hashSecret.Set(value);
	}

	public int FindMerchantAlias(string value) {
		 
		return this.merchantAlias.Set(value);
	}
	  
	public int FindTerminalId(string value) {
		 
		return this.terminalId.Set(value);
	}

	  
	/// <summary>
	/// Empties the response stores and most settings, but resets currencyExponent to "2" rather
	/// than emptying it. It leaves requestKeys, requestValues, requestPairs, nameOnCard,
	/// authorisationCode, cardType and gatewayCode untouched.
	/// </summary>
	public virtual void ResetState() {
		 
		this.dy(2);
		this.dZ(0);
		inputValues.Clear();
		fieldNames.Clear();
		fieldValues.Clear();
		xmlReader.Reset();
		this.rawRequest.X();
		this.unencryptedRequest.X();
		this.currencyCode.X();
		currencyExponent.Set("2");
		this.hashSecret.X();
		this.merchantAlias.X();
		this.terminalId.X();
	}

	/// <summary>
	/// Each branch returns the current value when request.X() holds. Writable properties otherwise
	/// store request.u() and return "". Read-only ones (FullRequest, RawResponse,
	/// TransferredHeaders) fall through to base.RenderField when X() is false.
	/// </summary>
	protected internal override string RenderField(PropertyRequest request) {
		if(request.p("FullRequest")) {
		   // A null aly is treated as an empty byte array, so only the dA() text is returned.
		   if(request.X()) return ByteArrayCopier.ToLatin1String(this.aly == null ? new byte[0] : this.aly) + ((HttpClient)this).dA();
		}
		else if(request.p("FullResponse")) {
			  // Unlike the other branches, this one does not test request.X() and always returns
			  // the combined text: dR(), a CRLF, hM(), a CRLF, then hl() decoded as Latin-1.
			  return 
					 this.dR()
				  + "\r\n"
				  + this.hM()
				  + "\r\n"
				  + ByteArrayCopier.ToLatin1String(this.hl());
		}
		else if(request.p("RawRequest")) {
		   if(request.X()) return ByteArrayCopier.ToLatin1String(((HttpClient)this).@do( ));
		   this.rawRequest.Set(request.u());
		   return "";
		}
		else if(request.p("RawResponse")) {
		   if(request.X()) return ByteArrayCopier.ToLatin1String(this.hl( ));
		}
		else if(request.p("UnencryptedRequest")) {
		   // A write to UnencryptedRequest is accepted but ignored, returning "" without changing
		   // the field.
		   if(request.X()) return this.unencryptedRequest.q( );
		   return "";
		}
		else if(request.p("TransferredHeaders")) {
		   if(request.X()) return this.hM( );
		}
		else if(request.p("CurrencyCode")) {
		   if(request.X()) return this.GetCurrencyCode( );
		   this.FindCurrencyCode(request.u());
		   return "";
		}
		else if(request.p("CurrencyExponent")) {
		   if(request.X()) return this.GetCurrencyExponent( );
		   this.FindCurrencyExponent(request.u());
		   return "";
		}
		else if(request.p("HashSecret")) {
		   if(request.X()) return this.GetHashSecret( );
		   this.FindHashSecret(request.u());
		   return "";
		}
		else if(request.p("MerchantAlias")) {
		   if(request.X()) return this.GetMerchantAlias( );
		   this.FindMerchantAlias(request.u());
		   return "";
		}
		else if(request.p("TerminalID")) {
		   if(request.X()) return this.GetTerminalId( );
		   this.FindTerminalId(request.u());
		   return "";
		}
		return base.RenderField(request);
	}

	  
	/// <summary>
	/// Upsert by name: IndexOf is probed with a pair that has the requested name and an empty
	/// value. A non-negative index replaces that slot in place; otherwise the pair is appended. The
	/// method always returns 0.
	/// </summary>
	public int AddRequestPair(string name, string value) {
		 
		int result = 0;
		if(requestPairs == null) requestPairs = new BundleList();
		int index;
		index = requestPairs.IndexOf(new NamedValue(name, ""));
		if(index >= 0) requestPairs.Replace(new NamedValue(name, value), index); else requestPairs.Add(new NamedValue(name, value));
		return result;
	}

	  

	/// <summary>
	/// Turns every exception from GetResponseValue, including the 593 and 599 errors, into an empty
	/// string.
	/// </summary>
	public string TryGetResponseValue(string name) {
		 
		try {
		   return this.GetResponseValue(name);
		}
		catch(System.Exception) {
		   return "";
		}
	}

	  
	public string GetResponseValue(string name) {
		 
		// Store precedence: form fields first, then delimited values, then XML. A name missing
		// from fieldNames still reaches fieldValues.Get with whatever IndexOf returned.
		if(fieldNames != null && fieldNames.Count() > 0) return fieldValues.Get(fieldNames.IndexOf(name));
		if(inputValues != null && inputValues.Count() > 0) return inputValues.Get(this.de(name));

		if(xmlReader == null) throw new EngineException(593, "Empty response or this feature is has not available for this gateway.");

		TextBuilder attribute;
		TextBuilder path;
		int atIndex;
		attribute = new TextBuilder();
		path = new TextBuilder();
		path.Set(name);
		atIndex = path.IndexOf("@");

		// Splits "path@attr" into an element path and an attribute name. An '@' at position 0 is
		// not split because atIndex must be greater than 0, so the whole name is used as the path.
		if(atIndex > 0) {
		   path.RemoveStart(atIndex + 1);
		   attribute.Set(path.q());
		   path.Set(name);
		   path.Crop(0, atIndex);
		}

		try {
		   xmlReader.SelectPath(path.q());
		   if(attribute.Length() > 0) return xmlReader.dt(attribute.q( ));
		   return xmlReader.GetText( );
		}
		catch(System.Exception) {
		   // Any failure while selecting or reading, not only a missing path, is reported as error
		   // 599.
		   throw new EngineException(599, "Invalid property name");
		}
	}
	  
	protected internal int WriteTimestamp(CsvBuilder output, bool useParts, bool twoDigit) {
		 
		int result = 0;
		SessionIdGenerator clock = SessionIdGenerator.Now();
		int month = clock.Month();
		int day = clock.Day();
		int year = clock.Year();
		int hour = clock.Hour();
		int minute = clock.Minute();
		int second = clock.Second();

		// Without parts, the stamp is cut into one 4-character piece followed by 2-character
		// pieces. A 14-character stamp yields 6 pieces; an odd trailing character is dropped by
		// the loop bound.
		if(useParts == false) {
		   String stamp = clock.Stamp("");
		   output.Clear();
		   int pos = 0;
		   output.dp(ByteArrayCopier.Slice(stamp, pos, pos + 4));
		   pos += 4;
		   while(pos + 2 <= stamp.Length) {
			  output.dp(ByteArrayCopier.Slice(stamp, pos, pos + 2));
			  pos += 2;
		   }
		   return 0;
		}

		output.Clear();
		// With twoDigit, the year is added as a number and each later field is zero-padded from
		// its tens and units digits. For example, month 7 becomes "07" and minute 45 becomes "45".
		// Without twoDigit, all six values are added as unpadded numbers.
		if(twoDigit == true) {
		   TextBuilder pair = new TextBuilder();
		   output.Add(year);
		   pair.X();
		   pair.AppendNumber(month / 10);
		   pair.AppendNumber(month % 10);
		   output.dp(pair.q());
		   pair.X();
		   pair.AppendNumber(day / 10);
		   pair.AppendNumber(day % 10);
		   output.dp(pair.q());
		   pair.X();
		   pair.AppendNumber(hour / 10);
		   pair.AppendNumber(hour % 10);
		   output.dp(pair.q());
		   pair.X();
		   pair.AppendNumber(minute / 10);
		   pair.AppendNumber(minute % 10);
		   output.dp(pair.q());
		   pair.X();
		   pair.AppendNumber(second / 10);
		   pair.AppendNumber(second % 10);
		   output.dp(pair.q());
		}
		else
		{
			output.Add(year);
			output.Add(month);
			output.Add(day);
			output.Add(hour);
			output.Add(minute);
			output.Add(second);
		}
		return result;
	}

	  
	/// <summary>
	/// Accepts only 9-character input. Digits are weighted 3, 7, 1 by position modulo 3, and the
	/// total must end in 0. Example: "100000007" gives sum1 = 1 and sum3 = 7, so 3*1 + 7 = 10 and
	/// the check passes. "123456789" gives 3*12 + 7*15 + 18 = 159 and fails.
	/// </summary>
	protected internal bool ValidateCheckDigit(string value) {
		 
		TextBuilder digit = new TextBuilder();
		digit.Set(value);

		if(digit.Length() != 9) return false;

		int sum1;
		int sum2;
		int sum3;
		int pos;
		int check;
		sum1 = sum2 = sum3 = pos = 0;
		while(pos < 9) {
		   digit.Set(value);
		   digit.Crop(pos, pos + 1);
		   if(pos % 3 == 0) sum1 += digit.ToInt( );
		   else if(pos % 3 == 1) sum2 += digit.ToInt( );
		   else if(pos % 3 == 2) sum3 += digit.ToInt( );
		   pos++;
		}
		check = (3 * sum1 + 7 * sum2 + sum3) % 10;

		if(check == 0) return true;

		return false;
	}

	  
	/// <summary>
	/// Decodes hl() as UTF-8, whereas the raw views in RenderField decode the same kind of bytes as
	/// Latin-1.
	/// </summary>
	protected internal string GetEncodedResponse() {
		 
		return ByteArrayCopier.ToUtf8String(this.hl());
	}
	  
	/// <summary>
	/// Copies source into output character by character. Where this.M returns 0 at pos for the
	/// token, replacement is appended instead and pos advances by tokenLength in total (tokenLength
	/// - 1 here plus the loop's increment). The return value is always 0.
	/// </summary>
	protected internal  int AppendMatchingFields(TextBuilder output, string source, string token, string replacement) {
		 
		int result = 0;
		TextBuilder text = new TextBuilder();
		text.Set(source);
		int tokenLength = this.dt(token);
		output.X();
		int pos = 0;
		while(pos < text.Length()) {
		   if(this.M(text.SliceFrom(pos), token, tokenLength) == 0) {
			  output.AppendFirst(replacement, this.dt(replacement));
			  pos +=  tokenLength - 1;
		   }
		   else output.AppendChar(text.CharAt(pos));
		   pos++;
		}
		return result;
	}

	  
	protected internal virtual int WriteBytes(Byte[] data) {
		 
		return 0;
	}

	/// <summary>
	/// Hook that the parse methods call with the caller's field slot (index plus offset) and the
	/// extracted text; the base version ignores both and returns 0.
	/// </summary>
	protected internal virtual int OnFieldParsed(int index, string value) {
		 
		return 0;
	}
	  
	protected internal int ProcessChar(int index, char value) {
		 
		TextBuilder text = new TextBuilder();
		text.AppendChar(value);
		return this.OnFieldParsed(index, text.q());
	}

	  
	protected internal int ParseQueryString(CsvBuilder names, string text) {
		 
		return this.ParseFormFields(names, text, 0);
	}

	protected internal int ParseFormFields(CsvBuilder names, string text, int offset) {
		 
		int result = 0;
		TextBuilder source = new TextBuilder();
		source.Set(text);
		bool inValue = false;
		TextBuilder part = new TextBuilder();
		int pos;
		int start;
		pos = start = 0;
		while(pos < source.Length()) {
		   part.Set(source.q());
		   switch(source.CharAt(pos)) {
			  case '=':
				 if(!inValue) {
					inValue = true;
					part.Crop(start, pos);
					this.fieldNames.dp(part.q());
					start = pos + 1;
				 }
				 break;
			  case '&':
				 if(this.M(part.SliceFrom(pos), "&amp;", 5) != 0 && this.M(part.SliceFrom(pos), "&apos;", 6) != 0 && this.M(part.SliceFrom(pos), "&quot;", 6) != 0) {
					inValue = false;
					part.Crop(start, pos);
					this.fieldValues.dp(part.q());
					start = pos + 1;
				 }
				 break;
			  case '\n':
			  case '\u001C':
				 inValue = false;
				 part.Crop(start, pos);
				 this.fieldValues.dp(part.q());
				 start = pos + 1;
				 break;
			  default:
				 break;
		   }
		   pos++;
		}

		// Leftover text after the last delimiter becomes a value if a name is waiting for one,
		// otherwise a new name.
		if(start != pos) {
		   part.Set(source.q());
		   if(this.fieldNames.Count() > this.fieldValues.Count()) {
			  part.Crop(start, pos);
			  this.fieldValues.dp(part.q());
		   }
		   else {
			  part.Crop(start, pos);
			  this.fieldNames.dp(part.q());
		   }
		}

		// Pads the shorter list so that names and values keep aligned indexes for the lookup below
		// and for GetResponseValue.
		if(this.fieldValues.Count() < this.fieldNames.Count()) this.fieldValues.SetSize(this.fieldNames.Count());
		else if(this.fieldValues.Count() > this.fieldNames.Count()) this.fieldNames.SetSize(this.fieldValues.Count());

		pos = 0;
		while(pos < this.fieldNames.Count()) {
		   int index;
		   index = 0;
		   // Every requested name matching this field triggers the hook with that name's slot,
		   // after valueWriter.ApplyEncoding has transformed the value.
		   while(index < names.Count()) {
			  if(this.e(names.Get(index), this.fieldNames.Get(pos)) == 0) {
				  part.Set(fieldValues.Get(pos));
				  this.valueWriter.ApplyEncoding(part);
				  this.OnFieldParsed(index + offset, part.q());
			  }
			  index++;
		   }
		   pos++;
		}

		return result;
	}

	protected internal int SplitValues(CsvBuilder indexes, string text, char separator, bool quoted) {
		 
		return this.SplitValuesWithQuotes(indexes, text, separator, quoted, 0);
	}

	/// <summary>
	/// Splits text on separator into inputValues. When quoted, an opening quote is skipped at the
	/// start and after each separator, and a quote just before a separator is trimmed. Text ending
	/// in a separator adds no empty final piece, because start then equals pos.
	/// </summary>
	protected internal int SplitValuesWithQuotes(CsvBuilder indexes, string text, char separator, bool quoted, int offset) {
		 
		int result = 0;
		TextBuilder source = new TextBuilder();
		source.Set(text);
		int start = 0;
		int pos = start;
		int length = 0;

		if(quoted && source.CharAt(start) == '"') {
			pos++;
			start++;
		}

		TextBuilder part = new TextBuilder();
		while(pos < source.Length()) {
		   if(source.CharAt(pos) == separator) {
			  length = pos - start;
			  if(quoted && pos > 0 && source.CharAt(pos - 1) == '"' && length > 0) length--;
			  part.Set(source.q());
			  part.Crop(start, start + length);
			  this.inputValues.dp(part.q());
			  start = pos + 1;
			  if(quoted && start < source.Length() && source.CharAt(start) == '"') {
				 pos++;
				 start++;
			  }
		   }
		   pos++;
		}

		if(start != pos) {
		   part.Set(source.q());
		   part.Crop(start, pos);
		   this.inputValues.dp(part.q());
		}

		int index;
		index = 0;
		// indexes maps each output slot to a column position, and -1 skips the slot. Example:
		// "a,b,c" with indexes [2, -1, 0] calls OnFieldParsed(offset, "c") and
		// OnFieldParsed(offset + 2, "a").
		while(index < indexes.Count()) {
		   pos = indexes.GetInt(index);
		   if(pos != -1) {
			// A position beyond the count stops the whole method early, returning 0 without
			// processing the remaining slots.
			if(pos > this.inputValues.Count()) {
				return 0;
			}

			this.OnFieldParsed(index + offset, this.inputValues.Get(pos));
		   }
		   index++;
		}

		return result;
	}

	protected internal int ParseXmlResponse(CsvBuilder paths, string xml, string root) {
		 
		return this.ParseXmlFields(paths, xml, root, 0);
	}

	protected internal int ParseXmlFields(CsvBuilder paths, string xml, string root, int offset) {
		 
		int result = 0;
		try {
		   this.xmlReader.Reset();
		   this.xmlReader.SetBuildDom(true);
		   this.xmlReader.de(xml);
		}
		catch(EngineException ex) {
		   throw new EngineException(ex.A(), "Unable to parse response XML.");
		}
		int index = 0;
		while(index < paths.Count()) {
		   try {
			  TextBuilder path;
			  path = new TextBuilder();

			  // When t("/[1]/", root) returns 0, each path is based at the document's top element
			  // name. Otherwise root is prefixed only when this.M(path, "/", 1) is nonzero.
			  if(this.t("/[1]/", root) == 0) {
				 this.xmlReader.SelectPath("/");
				 path.Set("/");
				 path.e(this.xmlReader.ElementName());
				 path.e("/");
			  }
			  else
			  {
				 if(this.M(paths.Get(index), "/", 1) != 0) path.Set(root);
			  }

			  path.e(paths.Get(index));
			  TextBuilder attribute = new TextBuilder();
			  int atIndex = path.IndexOf("@");

			  // Unlike GetResponseValue, this accepts '@' at any position, including the first.
			  if(atIndex != -1) {
				 TextBuilder temp = new TextBuilder();
				 temp.Set(path.q());
				 temp.RemoveStart(atIndex + 1);
				 attribute.Set(temp.q());
				 temp.Set(path.q());
				 temp.Crop(0, atIndex);
				 path.Set(temp.q());
			  }

			  this.xmlReader.SelectPath(path.q());
			  if(attribute.Length() > 0) this.OnFieldParsed(index + offset, this.xmlReader.df(attribute.q()));
			  else this.OnFieldParsed(index + offset, this.xmlReader.GetText());
		   }
		   catch(EngineException) {
		   }
		   index++;
		}

		// Leaves the reader selected at "/" after the loop.
		this.xmlReader.SelectPath("/");
		return result;
	}

	  
	/// <summary>
	/// Rebuilds requestPairs from the parallel lists in order, so requestValues needs at least as
	/// many entries as requestKeys.
	/// </summary>
	protected internal void RebuildRequestPairs() {
		 
		requestPairs.Clear();
		for(int index = 0; index < requestKeys.Count(); index++) {
		   requestPairs.Add(new NamedValue(requestKeys.Get(index), requestValues.Get(index)));
		}
	}

	  
	/// <summary>
	/// Inverse of RebuildRequestPairs: replaces both parallel lists with the names and values from
	/// pairs, keeping their order. Each entry is cast to NamedValue.
	/// </summary>
	protected internal void LoadRequestPairs(BundleList pairs) {
		 
		requestKeys.Clear();
		requestValues.Clear();
		for(int index = 0; index < pairs.Count(); index++) {
		   NamedValue pair = (NamedValue)pairs.Get(index);
		   this.requestKeys.dp(pair.GetName( ));
		   this.requestValues.dp(pair.GetValue());
		}
	}



	}
}
