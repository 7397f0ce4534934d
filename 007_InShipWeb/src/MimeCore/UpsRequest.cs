/*
 * Holds the settings, addresses, credentials, packages and raw XML for one shipping-carrier
 * request, and turns them into request XML in either SOAP or plain XML form, chosen by UseSoap.
 * Callers fill the fields or use the setters, then use WriteRequestHeader, the element writers
 * (WritePhone, WriteCod, WriteSpecialServices) and WriteRequestFooter around their own body, and
 * pass the finished text to ProcessRequest. ProcessRequest stores the request and the reply text
 * in RequestXml and ResponseXml, which ParseErrors and the Find* methods then read through
 * XmlNavigator. Static tables convert between internal service numbers, carrier service codes and
 * display names. Resolve exposes a few of these values as named fields, and Reset restores the
 * defaults between requests.
 */
using System;

namespace MimeCore
{
  internal class UpsRequest : FlagValues
  {

	/// <summary>
	/// When read back through Resolve as "TESTMODE", this is reported as the text "True" or
	/// "False".
	/// </summary>
	public bool TestMode;   //TestMode
	public bool Certify;   //Certify
	public bool IncludeDetails;
	/// <summary>
	/// Chooses between the two wire formats in every writer below and in ParseErrors. Reset sets it
	/// back to true, so SOAP is the default.
	/// </summary>
	public bool UseSoap;   //SOAP useSOAP protocol
	/// <summary>
	/// Used for the COD funds element only on the request-level COD path of WriteCod, and only when
	/// UseSoap is set. Package-level COD takes its code from the package record instead.
	/// </summary>
	public int CodFundsCode;
	/// <summary>
	/// SetPickupType keeps this within 0 to 5. Direct writes to the public field skip that check.
	/// </summary>
	public int PickupType;   //Pickup Type
	public int ServiceOption;
	/// <summary>
	/// Bit set of the FlagValues flags that WriteSpecialServices tests. AddSpecialService only adds
	/// bits; Reset is what clears it.
	/// </summary>
	public long SpecialServices;

	/// <summary>
	/// CookieEntry is used here as a credential holder. Its Name is the access license number, its
	/// Domain is the password and its Expires is the user name, as the getters and both header
	/// writers read them.
	/// </summary>
	protected internal CookieEntry Credentials = new CookieEntry();   //Credentials
	protected internal AddressData BillToAddress = new AddressData();   //Address
 	protected internal AddressData ShipToAddress = new AddressData();   //Ship-To Address
 	protected internal AddressData ShipFromAddress = new AddressData();   //Ship-From Address
	/// <summary>
	/// Read back as bytes by GetRawPayload. No other member shown here writes to it.
	/// </summary>
	public TextBuffer RawPayload = new TextBuffer();
	public TextBuffer AccessLicense = new TextBuffer();
	/// <summary>
	/// Kept as text. WriteCod emits a request-level COD block from it only when it is non-empty and
	/// passes the Z(..., 2) test.
	/// </summary>
	public TextBuffer CodAmount = new TextBuffer();   //COD Value
	public TextBuffer CurrencyCode = new TextBuffer();   //CurrencyCode
	public TextBuffer Reference = new TextBuffer();
	/// <summary>
	/// Set by ProcessRequest before the request is sent. Resolve returns it for "FullRequest" and
	/// "RawRequest".
	/// </summary>
	public TextBuffer RequestXml = new TextBuffer();   //RawRequest
	/// <summary>
	/// Cleared and refilled by ProcessRequest, then handed to XmlNavigator.LI. The Find* methods
	/// and ParseErrors read that loaded reply.
	/// </summary>
	public TextBuffer ResponseXml = new TextBuffer();   //RawResponse
	public TextBuffer Options = new TextBuffer();
	/// <summary>
	/// ParseErrors appends messages whose severity is "Warning" here instead of throwing. Only
	/// Reset clears it, so warnings build up across several ParseErrors calls.
	/// </summary>
	public TextBuffer Warnings = new TextBuffer();
	public TextBuffer WeightUnit = new TextBuffer();   //Weight Units
	/// <summary>
	/// Holds one entry per package. WriteCod casts the entry at packageIndex to ExportRecord, so an
	/// entry of any other type fails that cast.
	/// </summary>
	public ObjectList Packages = new ObjectList();

	/// <summary>
	/// Scratch buffers that FormatDate and FormatTime clear and refill on each call, so each call
	/// overwrites the one before it.
	/// </summary>
	internal TextBuffer DateBuffer = new TextBuffer();
	internal TextBuffer TimeBuffer = new TextBuffer();

    public UpsRequest(object parent, object context) : base(parent, context) {} 
    
	/// <summary>
	/// Returns the list itself, so callers that add packages change this request directly.
	/// </summary>
	public ObjectList GetPackages()
	{
      return Packages;
	}

	/// <summary>
	/// These label getters each pass the code straight to one CodeTables lookup. They add no checks
	/// of their own, so an unknown code gets whatever that lookup returns.
	/// </summary>
	public string GetServiceLabel(int code)
	{
      return CodeTables.GetDeclaredValueLabel(code);
	}
	
	public string GetDestinationLabel(int code)
	{
      return CodeTables.GetDeliveryNoteText(code);
	}

	public string GetContainerLabel(int code)
	{
      return CodeTables.GetCommodityTypeCode(code);
	}
    
  	public string GetPackageLabel(int code)
	{
      return CodeTables.GetImageTypeCode(code);
	}

    public string GetCountryLabel(int code)
	{
      return CodeTables.GetPayerTypeCode(code);
	}

	public string GetRegionLabel(int code)
	{
      return CodeTables.GetPackageTypeCode(code);
	}

	public string GetTypeLabel(int code)
	{
      return CodeTables.GetPackagingCode(code);
	}

	public string GetCodeLabel(int code)
	{
      return CodeTables.GetPackagingDescription(code);
	}

	public string GetStatusLabel(int code)
	{
      return CodeTables.GetLabelFormatCode(code);
	}

	public string GetOriginLabel(int code)
	{
      return CodeTables.GetAccessCode(code);
	}
   
	public string GetFundsLabel(int code)
	{
      return CodeTables.GetTaxCode(code);
	}   
    
	public string GetPickupLabel(int code)
	{
      return CodeTables.GetPaymentCode(code);
	}

	public string GetPaymentLabel(int code)
	{
      return CodeTables.GetPaymentModeCode(code);
	}

	public string GetLocalizedName(int code, bool flag)
	{
      return CodeTables.GetPrintOrientationCode(code, flag);
	}

	/// <summary>
	/// Runs XmlNavigator.LT on path, then uses LH() as the count and checks each child "[1]" to
	/// "[count]". A child matches when I(...) returns 0 for value against either Lr() or Lq(), and
	/// then its "Type/Code" value Lb() is tested against code the same way. Returns the 1-based
	/// position of the first child that passes both tests. Returns 0 when none does, when count is
	/// 0, or when an EngineException is thrown. The matches counter is counted but never returned.
	/// </summary>
	public int FindResponseIndex(string path, string value, string code)
	{
      int matches = 0;
      int found = 0;
      int count = 0;
      
      try 
      {
        XmlNavigator.LT(path);
        count = XmlNavigator.LH();

        for (int i = 1; i <= count; i++) 
        {
          string gbResult = "[" + i + "]";
          XmlNavigator.LT(gbResult);          
	  
          if (I(XmlNavigator.Lr(), value) == 0 || I(XmlNavigator.Lq(), value) == 0)
          {
	    matches++;
	    // On a value match the navigator steps into "Type/Code". "../.." is only issued when the
	    // code test fails; on success the loop breaks without it, so the navigator is left
	    // wherever that step put it.
	    XmlNavigator.LT("Type/Code");
            if (I(XmlNavigator.Lb(), code) == 0 )
            {
              found = i;
	      break;
            }
            XmlNavigator.LT("../..");
          }

	  // Issued after every child that does not end the loop, before the next "[i]" step.
	  XmlNavigator.LT("..");
	}
	return found;
	}
	catch (EngineException) { return 0; }
	}

	/// <summary>
	/// Same search as FindResponseIndex, but it starts from "[index]" rather than an absolute path.
	/// Instead of catching EngineException, it checks with XmlNavigator.LK before each step and
	/// returns 0 as soon as a check fails. For index 2 the first step is "[2]". It is virtual, so a
	/// subclass can replace the search.
	/// </summary>
	public virtual int FindIndex(int index, string value, string code)
	{
      int matches = 0;
      int found = 0;
      int count = 0;
      TextBuffer xpath = new TextBuffer();			//xpath to try.
      xpath.SetText("[");
      xpath.AppendNumber(index);
      xpath.Append("]"); 

	if (!XmlNavigator.LK(xpath.q()))
	{
	   return 0;
	}

	XmlNavigator.LT(xpath.q());
      count = XmlNavigator.LH();

        for (int i = 1; i <= count; i++)
        {
          xpath.SetText("[");
          xpath.AppendNumber(i);
	  xpath.Append("]"); 

	  // A child that fails the LK check ends the whole search with 0, even if an earlier child
	  // matched on value but not on code.
	  if (!XmlNavigator.LK(xpath.q()))
	  {
	     return 0;
	  }
	  XmlNavigator.LT(xpath.q());
          
          if (I(XmlNavigator.Lr(), value) == 0 || I(XmlNavigator.Lq(), value) == 0)
          {
	    matches++;
	    XmlNavigator.LT("Type/Code");
            if (I(XmlNavigator.Lb(), code) == 0 )
            {
              found = i;
	      break;
            }
            XmlNavigator.LT("../..");
          }

	  XmlNavigator.LT("..");
	}
	return found;
	}

	/// <summary>
	/// Runs LT on path and then on a two-level child built from outer and inner. For example, outer
	/// 2 and inner 3 give "[2]/[3]". The children of that element are then searched exactly as in
	/// FindResponseIndex. Returns the 1-based hit or 0, and an EngineException also gives 0.
	/// </summary>
	public int FindIndexInPath(string path, int outer, int inner, string value, string code)
	{
      int matches = 0;
      int found = 0;
      int count = 0;
      try 
      {
        XmlNavigator.LT(path);
        string gbResult;
        int i = 0;
        gbResult = "[" + outer + "]/[" + inner + "]";
        XmlNavigator.LT(gbResult);
        count = XmlNavigator.LH();

	for (i = 1; i <= count; i++)
	{
          gbResult = "[" + i + "]";
          XmlNavigator.LT(gbResult);

          if (I(XmlNavigator.Lr(), value) == 0 || I(XmlNavigator.Lq(), value) == 0)
          {
	    matches++;
	    XmlNavigator.LT("Type/Code");
            if (I(XmlNavigator.Lb(), code) == 0 )
            {
              found = i;
	      break;
            }
            XmlNavigator.LT("../..");
          }

	  XmlNavigator.LT("..");
	}
	return found;
      }
      catch (EngineException) { return 0; }
	}

	/// <summary>
	/// With nested true, writes a Phone wrapper holding Number, but only when Lv(phone) is positive
	/// or required is set; otherwise nothing is written. With nested false, it always passes
	/// PhoneNumber to writer.K with the required flag and leaves the decision to writer.K.
	/// </summary>
	protected internal  void WritePhone(string phone, XmlRequestWriter writer, bool required, bool nested)
	{ 
	  if (nested)
	  {
	     if (this.Lv(phone) > 0 || required)
	     {
	        writer.n("<Phone>\r\n");
		writer.K("Number", phone, required);
	        writer.n("</Phone>\r\n");
	     }
	  }
	  else
	  {
             writer.K("PhoneNumber", phone, required);
	  }
	}

	/// <summary>
	/// Uses the nested Phone/Number form for SOAP requests and the flat PhoneNumber form otherwise,
	/// never marked as required.
	/// </summary>
	protected internal  void WritePhoneElement(string phone, XmlRequestWriter writer)
	{
	   WritePhone(phone, writer, false, UseSoap);
	}

	/// <summary>
	/// Maps internal service numbers 35 to 65 to carrier service code strings. Numbers 41, 44, 45,
	/// 46 and 50 depend on origin, destination and flag. For example, 44 from "CA" to "US" gives
	/// "001" when flag is false and "007" when flag is true. The country comparisons ignore case.
	/// Any number without a case, such as 58, gives an empty string.
	/// </summary>
	public static string GetServiceIdentifier(int service, string originCountry, string destCountry, bool flag)
	{
	   TextBuffer origin = new TextBuffer();
	   TextBuffer dest = new TextBuffer();
	   origin.SetText(originCountry);
	   dest.SetText(destCountry);
	   switch(service) 
	   {
		case 40:
		   return "001";
		case 42:
		   return "002";
		case 43:
		   return "003";
		case 41:
		   // For 41, any Canadian origin gives "001", whatever the flag or destination.
		   if (origin.EqualsIgnoreCase("CA")) 
		   {
		      return "001";
		   }
		      return "007";
		case 44:
		   if (!flag && origin.EqualsIgnoreCase("CA") )
		   {
		      if (dest.EqualsIgnoreCase("US")|| dest.EqualsIgnoreCase("MX")) 
		      {
		         return "001";
		      } 
		   }
		      return "007";
		case 46:
		   // For 46, "002" needs flag set, a Canadian origin and a destination of CA, US or MX.
		   // Everything else falls to "008".
		   if (flag && origin.EqualsIgnoreCase("CA")) 
		   {
		      if (dest.EqualsIgnoreCase("CA") || dest.EqualsIgnoreCase("US") || dest.EqualsIgnoreCase("MX")) 
		      {
		         return "002";
		      }
		   }
		      return "008";
		case 45:
		   if (flag && origin.EqualsIgnoreCase("CA")) 
		   {
		      return "002";
		   }
		      return "008";
		case 47:
		   return "011";
		case 48:
		   return "012";
		case 49:
		   return "013";
		case 51:
		   return "014";
		case 52:
		   return "014";
		case 53:
		   return "054";
		case 54:
		   return "054";
		case 55:
		   return "059";
		case 50:
		   if (flag && origin.EqualsIgnoreCase("CA")) 
		   {
		      return "013";
		   }
		      return "065";		
		case 56:
		   return "082";
		case 57:
		   return "083";
		case 59:
		   return "085";
		case 60:
		   return "086";
		case 62:
		   return "092";
		case 63:
		   return "093";
		case 64:
		   return "094";
		case 65:
		   return "095";
		case 61:
		   return "096";
		case 35:
		   return "M2";
		case 36:
		   return "M3";
		case 37:
		   return "M4";
		case 38:
		   return "M5";
		case 39:
		   return "M6";
		default:
		   return "";
	   }
	}

	/// <summary>
	/// Turns short letter codes into internal service numbers, ignoring case. "1DM" and "1DMS" both
	/// give 51, and "2DA" and "2DAS" both give 42. Any code not listed, including an empty one,
	/// gives 0.
	/// </summary>
	public static int GetServiceCode(string value)
	{
	   TextBuffer code = new TextBuffer();
	   code.SetText(value);

	   if (code.EqualsIgnoreCase("1DM") || code.EqualsIgnoreCase("1DMS"))
	   {
	      return 51;
	   }
	   if (code.EqualsIgnoreCase("1DA") || code.EqualsIgnoreCase("1DAS"))
	   {
	      return 40;
	   }
	   if (code.EqualsIgnoreCase("1DP"))
	   {
	      return 49;
	   }
	   if (code.EqualsIgnoreCase("2DM"))
	   {
	      return 55;
	   }
	   if (code.EqualsIgnoreCase("2DA"))
	   {
	     return 42;
	   }
	   if (code.EqualsIgnoreCase("2DAS"))
	   {
	      return 42;
	   }
	   if (code.EqualsIgnoreCase("3DS"))
	   {
	      return 48;
	   }
	   if (code.EqualsIgnoreCase("GND"))
	   {
	      return 43;
	   }
	   if (code.EqualsIgnoreCase("EP"))
	   {
	      return 53;
	   }
	   if (code.EqualsIgnoreCase("ES"))
	   {
	       return 44;
	   }
	   if (code.EqualsIgnoreCase("SV"))
	   {
	      return 50;
	   }
	   if (code.EqualsIgnoreCase("EX"))
	   {
	      return 45;
	   }
	   if (code.EqualsIgnoreCase("ST"))
	   {
	      return 47;
	   }
	   if (code.EqualsIgnoreCase("ND"))
	   {
	      return 41;
	   }
	   return 0;
	}
	
	/// <summary>
	/// Turns a carrier service code back into an internal number. This mostly reverses
	/// GetServiceIdentifier, with the same country and flag rules. For each code the narrower
	/// country test comes before the plain fallback for that code, so the two must stay in this
	/// order. For example, "08" with origin "DE" passes IsEuCountry and gives 46, while "08" from
	/// "US" gives 45. Unknown codes give 0.
	/// </summary>
	public static int GetServiceCodeForCountry(string serviceCode, string originCountry, string destCountry, bool flag)
	{
	   TextBuffer code = new TextBuffer();
	   TextBuffer origin = new TextBuffer();
	   TextBuffer dest = new TextBuffer();

	   code.SetText(serviceCode);
	   origin.SetText(originCountry);
	   dest.SetText(destCountry);
	   // For "01" from "CA": destination US or MX with flag false gives 44, and every other
	   // Canadian case gives 41. Only a non-Canadian origin reaches the plain "01" check and gets
	   // 40.
	   if (code.EqualsIgnoreCase("01") && origin.EqualsIgnoreCase("CA"))
	   {
	      if (!flag && (dest.EqualsIgnoreCase("US") || dest.EqualsIgnoreCase("MX")))
	      {
	         return 44;
	      }
	      return 41;
	   }
	   if (code.EqualsIgnoreCase("01"))
	   {
	      return 40;
	   }
	   if (code.EqualsIgnoreCase("02") && origin.EqualsIgnoreCase("CA") && flag)
	   {
	      if (dest.EqualsIgnoreCase("CA") || dest.EqualsIgnoreCase("US") || dest.EqualsIgnoreCase("MX"))
	      {
	         return 46;
	      }
	      return 45;
	   }
	   if (code.EqualsIgnoreCase("02"))
	   {
	      return 42;
	   }
	   if (code.EqualsIgnoreCase("03"))
	   {
	      return 43;
	   }      
	   // For "07", an origin of US or PR, or a Canadian origin with flag set heading to US or MX,
	   // gives 44. Any other "07" gives 41.
	   if (code.EqualsIgnoreCase("07") && (origin.EqualsIgnoreCase("US") || origin.EqualsIgnoreCase("PR") || (flag && origin.EqualsIgnoreCase("CA") && (dest.EqualsIgnoreCase("US") || dest.EqualsIgnoreCase("MX")))))
	   {
	      return 44;
	   }
	   if (code.EqualsIgnoreCase("07"))
	   {
	      return 41;
	   }
	   // Unlike the other checks, this one passes the raw originCountry string to IsEuCountry
	   // rather than the buffer, though both hold the same text.
	   if (code.EqualsIgnoreCase("08") && (origin.EqualsIgnoreCase("MX") || IsEuCountry(originCountry) || (!flag && origin.EqualsIgnoreCase("CA") && (dest.EqualsIgnoreCase("CA") || dest.EqualsIgnoreCase("US") || dest.EqualsIgnoreCase("MX")))))
	   {
	      return 46;
	   }
	   if (code.EqualsIgnoreCase("08"))
	   {
	      return 45;
	   }
	   if (code.EqualsIgnoreCase("11"))
	   {
	      return 47;
	   }
	   if (code.EqualsIgnoreCase("12"))
	   {
	      return 48;
	   }
	   if (code.EqualsIgnoreCase("13") && origin.EqualsIgnoreCase("CA") && flag)
	   {
	      return 50;
	   }
	   if (code.EqualsIgnoreCase("13"))
	   {
	      return 49;
	   }
	   if (code.EqualsIgnoreCase("14") && origin.EqualsIgnoreCase("CA"))
	   {
	      return 52;
	   }
	   if (code.EqualsIgnoreCase("14"))
	   {
	      return 51;
	   }
	   // For "54", origin MX or PL gives 54 and any other origin gives 53.
	   if (code.EqualsIgnoreCase("54") && (origin.EqualsIgnoreCase("MX") || origin.EqualsIgnoreCase("PL")))
	   {
	      return 54;
	   }
	   if (code.EqualsIgnoreCase("54"))
	   {
	      return 53;
	   }
	   if (code.EqualsIgnoreCase("59"))
	   {
	      return 55;
	   }
	   // "65" gives 50 without the Canadian and flag condition that "13" needs to give 50.
	   if (code.EqualsIgnoreCase("65"))
	   {
	      return 50;
	   }
	   if (code.EqualsIgnoreCase("82"))
	   {
	      return 56;
	   }
	   if (code.EqualsIgnoreCase("83"))
	   {
	      return 57;
	   }
	   if (code.EqualsIgnoreCase("84"))
	   {
	      return 58;
	   }
	   if (code.EqualsIgnoreCase("85"))
	   {
	      return 59;
	   }
	   if (code.EqualsIgnoreCase("86"))
	   {
	      return 60;
	   }
	   if (code.EqualsIgnoreCase("92"))
	   {
	      return 62;
	   }
	   if (code.EqualsIgnoreCase("93"))
	   {
	      return 63;
	   }
	   if (code.EqualsIgnoreCase("94"))
	   {
	      return 64;
	   }
	   if (code.EqualsIgnoreCase("95"))
	   {
	      return 65;
	   }
	   if (code.EqualsIgnoreCase("96"))
	   {
	      return 61;
	   }
	   if (code.EqualsIgnoreCase("M2"))
	   {
	      return 35;
	   }
	   if (code.EqualsIgnoreCase("M3"))
	   {
	      return 36;
	   }
	   if (code.EqualsIgnoreCase("M4"))
	   {
	      return 37;
	   }
	   if (code.EqualsIgnoreCase("M5"))
	   {
	      return 38;
	   }	    
	   if (code.EqualsIgnoreCase("M6"))
	   {
	      return 39;
	   }
	   return 0;
	}

	/// <summary>
	/// Returns true only for the two-letter codes listed below, ignoring case, and false for
	/// anything else, including the empty string. GetServiceCodeForCountry uses it to choose the
	/// "08" result.
	/// </summary>
	public static bool IsEuCountry(string country)
	{
	   TextBuffer code = new TextBuffer();
	   code.SetText(country);

	   if (code.EqualsIgnoreCase("AT"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("BE"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("BG"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("CY"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("CZ"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("DK"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("DE"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("EE"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("ES"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("FI"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("FR"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("GR"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("HU"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("IE"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("IT"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("LV"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("LT"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("LU"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("MT"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("NL"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("PL"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("PT"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("RO"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("SE"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("SK"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("SI"))
	   {
	      return true;
	   }
	   else if (code.EqualsIgnoreCase("GB"))
	   {
	      return true;
	   }

	   return false;
	}
		
	/// <summary>
	/// Display names for the internal service numbers that GetServiceIdentifier uses, plus 58. Any
	/// other number gives an empty string.
	/// </summary>
	public static string GetServiceName(int service)
	{        
	   switch(service) 
	   {
		case 40:
		   return "UPS Next Day Air®"; // #174;
		case 41:
		   return "UPS Express";
		case 42:
		   return "UPS 2nd Day Air®"; // #174;
		case 43:
		   return "UPS Ground";
		case 44:
		   return "UPS Worlwide Express";
		case 45:
		   return "UPS Worldwide Expedited";
		case 46:
		   return "UPS Expedited";
		case 47:
		   return "UPS Standard";
		case 48:
		   return "UPS 3-Day Select®"; // #174;
		case 49:
		   return "UPS Next Day Air Saver®"; //  #174;
		case 50:
		   return "UPS Saver";
		case 51:
		   return "UPS Next Day Air® Early A.M."; // #174; 
		case 52:
		   return "UPS Express Early A.M.";
		case 53:
		   return "UPS Worldwide Express Plus";
		case 54:
		   return "UPS Express Plus";
		case 55:
		   return "UPS 2nd Day Air A.M.®"; // #174;
		case 56:
		   return "UPS Today Standard";
		case 57:
		   return "UPS Today Dedicated Courrier";
		case 58:
		   return "UPS Today Intercity";
		case 59:
		   return "UPS Today Express";
		case 60:
		   return "UPS Today Express Saver";
		case 62:
		   return "UPS SurePost® Less than 1 lb"; // #174;
		case 63:
		   return "UPS SurePost® 1 lb or Greater"; // #174;
		case 64:
		   return "UPS SurePost® BPM";
		case 65:
		   return "UPS SurePost® Media";
		case 61:
		   return "UPS Worldwide Express Freight";
		case 35:
		   return "UPS First-Class Mail";
		case 36:
		   return "UPS Priority Mail";
		case 37:
		   return "UPS Expedited Mail Innovations";
		case 38:
		   return "UPS Priority Mail Innovations";
		case 39:
		   return "UPS Economy Mail Innovations";
		default:
		   return "";
	   } 
	}

	/// <summary>
	/// Writes at most one COD block. A non-negative packageIndex takes the amount from that package
	/// record's Fx() and the funds code from GetFundsLabel of its RecordId(). A negative
	/// packageIndex uses the request-level CodAmount. Either way the block is written only when the
	/// amount passes the Lv and Z(..., 2) tests. Non-SOAP output also gets a fixed CODCode of 3.
	/// </summary>
	protected internal  void WriteCod(XmlRequestWriter writer, int packageIndex)
	{
	   if (packageIndex >= 0)
	   {
		ExportRecord record;
		// Packages.Z(packageIndex) must hold an ExportRecord; any other type makes this cast throw
		// InvalidCastException.
		record = (ExportRecord)Packages.Z(packageIndex);

	   	if (this.Lv(record.Fx()) > 0 && (this.Z(record.Fx(), 2) != 0)) 
		{
	 		 writer.n("<COD>\r\n");
			 writer.n (UseSoap ? "" : "<CODCode>3</CODCode>\r\n");
			 writer.Ev("CODFundsCode", this.GetFundsLabel(record.RecordId()));
			 writer.n("<CODAmount>\r\n");
			 writer.Ev("CurrencyCode", this.GetCurrencyCode());
			 writer.K("MonetaryValue", record.Fx(), true);
			 writer.n("</CODAmount>\r\n</COD>\r\n");
	   	}
        }
	else
	{
	   	if (CodAmount.Length() > 0 && (this.Z(CodAmount.q(), 2) != 0)) 
	   	{
	 		 writer.n("<COD>\r\n");
			 writer.n (UseSoap ? "" : "<CODCode>3</CODCode>\r\n");
			 // On the request-level path, SOAP takes the funds label from CodFundsCode, while
			 // plain XML always sends the fixed funds code "9".
			 writer.Ev("CODFundsCode", UseSoap ? this.GetPaymentLabel(CodFundsCode) : "9");
			 writer.n("<CODAmount>\r\n");
			 writer.Ev("CurrencyCode", this.GetCurrencyCode());
			 writer.K("MonetaryValue", CodAmount.q(), true);
			 writer.n("</CODAmount>\r\n</COD>\r\n");
	   	}
        }
	}

	/// <summary>
	/// Rebuilds an eight-character year-first stamp by joining the slices 4–6, 6–8 and 0–4 with
	/// hyphens, so the result reads as two digits, two digits, then the four-digit year. Input that
	/// is empty under Lv gives an empty string.
	/// </summary>
	public string FormatDate(string value)
	{   
	   DateBuffer.Clear();
           if (this.Lv(value) > 0) 
	   {
	      DateBuffer.SetText(TextHelper.Slice(value, 4, 6));
	      DateBuffer.Append("-");
	      DateBuffer.Append(TextHelper.Slice(value, 6, 8));
	      DateBuffer.Append("-");
	      DateBuffer.Append(TextHelper.Slice(value, 0, 4));
	   }
	   return DateBuffer.q();
	}

	/// <summary>
	/// Takes the first four characters of an hour-and-minute stamp and puts a colon between the
	/// slices 0–2 and 2–4. Input that is empty under Lv gives an empty string.
	/// </summary>
	public string FormatTime(string value)
	{   
	   TimeBuffer.Clear();
           if (this.Lv(value) > 0) 
	   {
	      TimeBuffer.SetText(TextHelper.Slice(value, 0, 2));
	      TimeBuffer.Append(":");
	      TimeBuffer.Append(TextHelper.Slice(value, 2, 4));
	   }
	   return TimeBuffer.q();
	   
	}

	public AddressData GetBillToAddress()
	{
	   return BillToAddress;
	}

	/// <summary>
	/// The setters below replace the stored object outright, and Reset then runs Fq on whatever
	/// object was set.
	/// </summary>
	public void SetBillToAddress(AddressData address) 
	{
	   BillToAddress = address;
	}

	public AddressData GetShipFromAddress()
	{
	   return this.ShipFromAddress;
	}

	public void SetShipFromAddress(AddressData address) 
	{
	   this.ShipFromAddress = address;
	}

	public AddressData GetShipToAddress()
	{
	   return this.ShipToAddress;
	}

	public void SetShipToAddress(AddressData address) 
	{
	   this.ShipToAddress = address;
	}

	public CookieEntry GetCredentials()
	{
	   return this.Credentials;
	}

	public void SetCredentials(CookieEntry credentials) 
	{
	   this.Credentials = credentials;
	}

	//Property Accessors
	public bool IsCertified() 
	{
           return Certify;
	}

	public byte[] GetRawPayload() 
	{
           return RawPayload.GetBytes();
	}

	public string GetAccessLicense() 
	{
           return AccessLicense.q();
	}

	public string GetCodAmount() 
	{
           return CodAmount.q();
	}

	public int GetCodFundsCode() 
	{
           return CodFundsCode;
	}

	public string GetCurrencyCode() 
	{
           return this.CurrencyCode.q();
	}

	public bool ShouldIncludeDetails() 
	{
           return IncludeDetails;
	}

	public string GetResponseXml() 
	{
           return this.ResponseXml.q();
	}

	public string GetRequestXml() 
	{
           return this.RequestXml.q();
	}

	public int GetPickupType() 
	{
           return PickupType;
	}

	public string GetShipToName() 
	{
           return this.ShipToAddress.Lw();
	}

	public string GetShipToCity() 
	{
           return this.ShipToAddress.LZ();
	}

	public string GetShipToState() 
	{
           return this.ShipToAddress.FM();
	}

	public string GetShipToPostalCode() 
	{
           return this.ShipToAddress.FE();
	}

	public string GetShipToCountry() 
	{
           return this.ShipToAddress.FL();
	}

	public string GetShipToPhone()
	{
           return this.ShipToAddress.FF();
	}

	public string GetShipFromName() 
	{
           return this.ShipFromAddress.Lw();
	}

	public string GetShipFromCity() 
	{
           return this.ShipFromAddress.LZ();
	}

	public string GetShipFromState() 
	{
           return this.ShipFromAddress.FM();
	}

	public string GetShipFromPostalCode() 
	{
           return this.ShipFromAddress.FE();
	}

	public string GetShipFromCountry() 
	{
           return this.ShipFromAddress.FL();
	}

	public string GetShipFromPhone() 
	{
           return this.ShipFromAddress.FF();
	}

	public int GetServiceOption() 
	{
           return ServiceOption;
	}

	public long GetSpecialServices() 
	{
           return SpecialServices;
	}

	/// <summary>
	/// Reads the license number from the credential's Name. The AccessLicense field filled by
	/// SetAccessLicense is separate from it.
	/// </summary>
	public string GetAccessLicenseNumber() 
	{
           return this.Credentials.GetName();
	}

	/// <summary>
	/// The password is kept in the credential's Domain slot.
	/// </summary>
	public string GetPassword() 
	{
           return this.Credentials.GetDomain();
	}

	/// <summary>
	/// The user name is kept in the credential's Expires slot.
	/// </summary>
	public string GetUsername() 
	{
           return this.Credentials.GetExpires();
	}

	public string GetWarnings() 
	{
           return this.Warnings.q();
	}

	public string GetWeightUnit() 
	{
           return WeightUnit.q();
	}

	public void SetCertify(bool value) //Certify
	{ 
	   Certify = value;
	}

	public void SetAccessLicense(string value) //AccessLicenseNumber
	{
	   AccessLicense.SetText(value);
	}

	public void SetCodAmount(string value)
	{
	   CodAmount.SetText(value);
	}

	public void SetCodFundsCode(int value)
	{
	   CodFundsCode = value;
	}

	public void SetCurrencyCode(string value)
	{
	   // Stored through the inherited w helper rather than a direct SetText, unlike SetWeightUnit.
	   this.w(this.CurrencyCode, value);
	}

	/// <summary>
	/// Accepts 0 through 5 only. For example, 6 or -1 throws EngineException 528 and leaves
	/// PickupType unchanged.
	/// </summary>
	public void SetPickupType(int value)
	{
	   if (!((value >= 0) && (value < 6))) 
	   {
		throw new EngineException(528, "Pickup Type is invalid.");
	   }
	   PickupType = value;
	}

	/// <summary>
	/// ORs the flag into SpecialServices. Adding a flag twice changes nothing, and there is no
	/// matching call here to remove one bit.
	/// </summary>
	public void AddSpecialService(long value)
	{
	   SpecialServices |= value;
	}

	public void SetWeightUnit(string value)
	{
	   WeightUnit.SetText(value);
	}

	/// <summary>
	/// Cleanup
	/// </summary>
	public virtual void Reset()
	{
	   // Restores the defaults: SOAP on, test mode and details off, weight unit "LBS" and currency
	   // "USD". It also clears the credentials, the request, response, options and warnings
	   // buffers, and all three addresses. CodAmount, Reference and Packages are not touched here.
	   TestMode = false;
	   avk = true;
	   IncludeDetails = false;
	   UseSoap = true; 

	   this.Credentials.ClearAll();

	   //Zero Everything Clean House
	   this.RequestXml.Clear();
	   this.Options.Clear();
	   this.ResponseXml.Clear();
	   this.Warnings.Clear();

	   XmlNavigator.EZ();      
	   XmlNavigator.Ld(true);
	   BillToAddress.Fq();
	   this.ShipFromAddress.Fq();
	   this.ShipToAddress.Fq();

	   ServiceOption = 0;
	   PickupType = 0;
	   CodFundsCode = 0;
	   SpecialServices = 0;

	   // These go through the public setters, so any work those setters do also happens on reset.
	   this.SetWeightUnit("LBS");
	   this.SetCurrencyCode("USD");

	   this.Z(60);
	   this.EA(); 
	}

	/// <summary>
	/// For SOAP, opens the envelope, writes the security header, opens the body, then opens
	/// elementName in namespaceUri and a Request element. For plain XML, writes a complete
	/// AccessRequest document holding the credentials, followed by a second XML declaration and the
	/// opening elementName and Request tags. In both forms the Request element is left open for the
	/// caller to close before WriteRequestFooter.
	/// </summary>
	protected internal void WriteRequestHeader(XmlRequestWriter writer, string elementName, string namespaceUri)
	{
	   if (UseSoap)
	   {
	      writer.n("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n");
	      this.WriteSecurityHeader(writer);
	      writer.n("<soap:Body>\r\n");
	      writer.n("<");
	      writer.n(elementName);
	      writer.n(" xmlns=\"");
	      writer.n(namespaceUri);
	      writer.n("\">\r\n");
	      writer.n("<Request xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\">\r\n");
	   }
	   else 
	   {
	      // The plain form sends the credentials in the same Name, Expires and Domain slots that
	      // the getters use: license number, user id, then password.
	      writer.n("<?xml version=\"1.0\"?>\r\n<AccessRequest xml:lang=\"en-US\">\r\n");
	      writer.Ev("AccessLicenseNumber", this.Credentials.GetName());
	      writer.Ev("UserId", this.Credentials.GetExpires());
	      writer.Ev("Password", this.Credentials.GetDomain());
	      writer.n("</AccessRequest>\r\n");
	      writer.n("<?xml version=\"1.0\"?>\r\n");
	      writer.n("<");
	      writer.n(elementName);
	      writer.n(" xml:lang=\"en-US\">\r\n");
	      writer.n("<Request>\r\n");
	   }
	}

	/// <summary>
	/// Closes only elementName, plus the body and envelope for SOAP. It must be paired with
	/// WriteRequestHeader using the same elementName and the same UseSoap setting.
	/// </summary>
	protected internal void WriteRequestFooter(XmlRequestWriter writer, string elementName)
	{
	   if (UseSoap)
	   {
	      writer.n("     </");
	      writer.n(elementName);
	      writer.n(">\r\n");
	      writer.n("   </soap:Body>\r\n");
	      writer.n("</soap:Envelope>\r\n");
	   }
	   else 
	   {
	      writer.n("     </");
	      writer.n(elementName);
	      writer.n(">\r\n");
	   }
	}

	/// <summary>
	/// Writes one empty indicator element for each bit set in SpecialServices, always in this fixed
	/// order. Only Saturday delivery is named differently for SOAP and plain XML.
	/// </summary>
	protected internal void WriteSpecialServices(XmlRequestWriter writer)
	{      
	   if ((SpecialServices & FlagValues.aux) != 0)
	   { 
	      writer.n(UseSoap ? "<SaturdayDeliveryIndicator/>\r\n" :  "<SaturdayDelivery/>\r\n");
	   }

           if ((SpecialServices & FlagValues.Mb) != 0) 
	   { 
	      writer.n("<ReturnOfDocumentIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.MI) != 0) 
	   { 
	      writer.n("<ImportControlIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.MK) != 0) 
	   { 
	      writer.n("<CommercialInvoiceRemovalIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.CarbonNeutral) != 0) 
	   { 
	      writer.n("<UPScarbonneutralIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.Mn) != 0) 
	   { 
	      writer.n("<ExchangeForwardIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.auk) != 0) 
	   { 
	      writer.n("<HoldForPickupIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.DropoffAtFacility) != 0) 
	   { 
	      writer.n("<DropoffAtUPSFacilityIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.auq) != 0) 
	   { 
	      writer.n("<LiftGateForPickUpIndicator/>\r\n");
	   }

           if ((SpecialServices & FlagValues.aup) != 0) 
	   { 
	      writer.n("<LiftGateForDeliveryIndicator/>\r\n");
	   }
	}

	/// <summary>
	/// Called only from the SOAP branch of WriteRequestHeader. It sends user name and password in a
	/// UsernameToken and the license number in a ServiceAccessToken.
	/// </summary>
	protected internal void WriteSecurityHeader(XmlRequestWriter writer)
	{
	   writer.n("<soap:Header>\r\n");
           writer.n("<UPSSecurity xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0\">\r\n");
	   writer.Eq("UsernameToken", true);
	   writer.Ev("Username", this.GetUsername());
	   writer.Ev("Password", this.GetPassword());
	   writer.xI("UsernameToken");
	   writer.Eq("ServiceAccessToken", true);
	   writer.Ev("AccessLicenseNumber", this.GetAccessLicenseNumber());
	   writer.xI("ServiceAccessToken");
	   writer.n("</UPSSecurity>\r\n");
	   writer.n("</soap:Header>\r\n");
	}

	/// <summary>
	/// Stores the request text before the send calls, so GetRequestXml returns it even if a later
	/// step throws. ResponseXml is cleared before it is refilled from FM(), so no earlier reply is
	/// left in it. The new reply text is then loaded into XmlNavigator through LI, which the Find*
	/// methods and ParseErrors rely on.
	/// </summary>
	public void ProcessRequest(string request)
	{
	   this.RequestXml.SetText(request);
	   this.Fr(this.RequestXml);
	   this.xG(0);
	   this.ResponseXml.Clear();
	   XmlNavigator.EZ();
	   XmlNavigator.Ld(true);
	   XmlNavigator.LH(true);

	   this.EZ(this.Credentials.GetCookiePath());

	   this.ResponseXml.Append(this.FM());
	   XmlNavigator.LI(this.ResponseXml.q());       
	   this.EF(false);
	}

	/// <summary>
	/// Reads error details under path, which needs a trailing separator because "ErrorDetail/" or
	/// "Error/" is appended to it directly. Plain XML counts as an error unless the
	/// ResponseStatusCode test against "1" returns 0 and the severity test against "Warning" does
	/// not. SOAP counts as an error whenever the Severity test against "Success" returns non-zero.
	/// </summary>
	public void ParseErrors(string path)
	{
	   // A missing path throws 527 only for plain XML; for SOAP the method goes on and reads
	   // whatever MO returns.
	   if (!(XmlNavigator.LK(path) || UseSoap))
           {
              throw new EngineException(527, "Unable to parse response from server.");
           }

	   TextBuffer errorPath;
	   errorPath = new TextBuffer();
	   errorPath.SetText(path);
	   errorPath.Append(UseSoap ? "ErrorDetail/" : "Error/");

	   bool hasError;
	   hasError = false;
	   if (!(UseSoap || ((this.I(this.MO(errorPath.q(), "ResponseStatusCode"), "1") == 0) && this.I(this.MO(errorPath.q(), "ErrorSeverity"), "Warning") != 0)))
	   {
	      hasError = true;
	   }
	   else if (UseSoap && (this.I(this.MO(errorPath.q(), "Severity"), "Success") != 0))
	   {
	      hasError = true;
	   }
           if (hasError)
	   {	
	      TextBuffer severity;
	      TextBuffer code;
	      TextBuffer description;
	      TextBuffer digest;
	      TextBuffer message;
	      TextBuffer location;
	      TextBuffer attribute;
	      TextBuffer retrySeconds;
	      severity = new TextBuffer();
	      code = new TextBuffer();
	      description = new TextBuffer();
	      digest = new TextBuffer();
	      message = new TextBuffer();
	      location = new TextBuffer();
	      attribute = new TextBuffer();
	      retrySeconds = new TextBuffer();

	      severity.SetText(this.MO(errorPath.q(), UseSoap ? "Severity" : "ErrorSeverity"));
	      code.SetText(this.MO(errorPath.q(), UseSoap ? "PrimaryErrorCode/Code" : "ErrorCode"));
	      description.SetText(this.MO(errorPath.q(), UseSoap ? "PrimaryErrorCode/Description" : "ErrorDescription"));
	      digest.SetText(this.MO(errorPath.q(), UseSoap ? "PrimaryErrorCode/Digest" : "ErrorDigest"));
	      location.SetText(this.MO(errorPath.q(), UseSoap ? "Location/XPathOfElement" : "ErrorLocation/ErrorLocationElementName"));
	      attribute.SetText(this.MO(errorPath.q(), UseSoap ? "Location/LocationElementName" : "ErrorLocation/ErrorLocationAttributeName")); 
	      retrySeconds.SetText(this.MO(errorPath.q(), "MinimumRetrySeconds"));

	      // Builds severity, "Error:", the bracketed code, the description and a period, then adds
	      // digest, retry seconds and location when present. For example, severity "Hard", code
	      // "120" and description "Missing" give "HardError:[120] Missing.".
	      if (code.Length() > 0 || description.Length() > 0 || severity.Length() > 0)
	      { 
	         message.Append(severity.q());
	         message.Append("Error:");
	         message.AppendChar('[');
	         message.Append(code.q());
	         message.Append("] ");
	         message.Append(description.q());
	         message.AppendChar('.');
	         if (digest.Length() > 0)
		 {
		    digest.Trim();
		    message.Append(" ");
		    message.Append(digest.q());
		 }
                 if (retrySeconds.Length() > 0)
		 {
		    message.Append(" Number of seconds to wait until retry: ");
		    message.Append(retrySeconds.q());
		    message.AppendChar('.');
		 }
		 if (location.Length() > 0)
		 {
		    message.Append("\n Error occurred on: ");
		    message.Append(location.q());
		    if (attribute.Length() > 0)
		    {
		      message.Append(" (Attribute Name: ");
		      message.Append(attribute.q());
		      message.AppendChar(')');
		    }
		 }
		 if (message.Length() > 0)
		 {
		    // Any severity other than "Warning" throws 527 with the message, so only warnings
		    // reach the Warnings buffer.
		    if (this.I(severity.q(), "Warning") != 0)
		    {
		       throw new EngineException(527, message.q());
		    }
		    this.Warnings.AppendBuffer(message);
		 }
	      }
	   }
	}
    
	/// <summary>
	/// Handles a fixed set of field names. In each branch, when field.y() is true the current value
	/// is returned as text; otherwise the value from field.I() or field.d() is stored and "" is
	/// returned. Names not listed go to base.Resolve. The request, response and warning fields
	/// return "" in the other branch and store nothing.
	/// </summary>
	protected internal override string Resolve(FieldReader field)
	{
		if (field.A("FullRequest") || field.A("RawRequest"))
		{
		   if (field.y())
		   {
		     return this.GetRequestXml();
		   }
		   else 
		   {
		     return "";
		   }
        	}
	        else if (field.A("FullResponse") || field.A("RawResponse"))
	        {
		   if (field.y())
		   {
		      return this.GetResponseXml();
		   }
		   else
		   {
		      return "";
		   }
	        }
	        else if (field.A("Warning"))
	        {
		   if (field.y())
		   {
		      return this.GetWarnings();
		   }
		   else
		   {
		      return "";
		   }
 	        }
	        else if (field.A("XPath"))
	        {
		   // The XPath branch returns "" when field.y() is true. Otherwise it runs LT on field.d()
		   // and returns Lb(), but only if LK accepts that path; if not, control reaches the final
		   // empty return.
		   if (field.y())
		   { 
		      return "";
		   }
		   else if (XmlNavigator.LK(field.d()))
		   {
		      XmlNavigator.LT(field.d());
		      return XmlNavigator.Lb();
	           }
	        }
	        else if (field.A("Certify"))
	        {
		   if (field.y())
		   {
		      return this.IsCertified()? "True" : "False";
		   }
		   else 
		   {
		      this.SetCertify(field.I()); 
		   }
	        }
	        else if (field.A("TESTMODE"))
	        { 
		   if (!field.y())
		   {
		      TestMode = field.I();
		   }
		   else 
		   {
		      return TestMode? "True" : "False";
	           }
	        }
	        else if (field.A("UseSOAP"))
	        {
		   if (!field.y())
		   {
		      UseSoap = field.I();
		   }
		   else
		   {
		      return UseSoap? "True" : "False";
		   }
	        }
	        else if (field.A("CurrencyCode"))
	        {
		   if (field.y()) 
		   {
		      return this.GetCurrencyCode();
		   }
		   else
		   {
		      this.SetCurrencyCode(field.d());
		   }
	        }
	        else 
	        { 
		   return base.Resolve(field);
	        }

	      return "";
	    }

  }
}
