/*
 * Builds carrier shipping requests as XML and handles their replies, keeping all per-request state
 * in fields that GetOptionValue reads and writes by option name. ResetRequest restores the
 * defaults. The Write* methods add credential, address, timestamp, freight, SmartPost, dry-ice and
 * envelope sections to an XmlRequestWriter. SendRequest checks the account settings, switches the
 * endpoint's last path segment between "xml" and "web-services" to match the SOAP setting, then
 * keeps the request text and the reply text in their buffers. ThrowIfFault and ParseNotifications
 * turn fault or notification content of the reply into EngineException errors or into warning text
 * passed to OnNotificationText.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
namespace MimeCore {
	/// <summary>
	/// Request state lives in fields, so a caller sets options, writes the request through the
	/// Write* helpers and then calls SendRequest; ResetRequest must run between requests, because
	/// most of these fields are only cleared there.
	/// </summary>
	internal class FedExShipRequest : FlagValues{
		//
		//Private Data Members
		//
		private bool certify; //Certify
		/// <summary>
		/// Set by SendRequest when the reply was an HTTP 500 error, and cleared by ResetRequest.
		/// While it is true, ThrowIfFault reads the con:fault detail paths instead of the plain
		/// detail/code, detail/cause and detail/desc paths.
		/// </summary>
		private bool soapFault; //Fault returned with an HTTP 500 error

		//
		//Protected internal Data Members
		//
		protected internal bool testMode; //UseTestServer
		/// <summary>
		/// Chooses both the envelope shape written by WriteSoapEnvelopeStart and
		/// WriteSoapEnvelopeEnd and the endpoint segment SendRequest forces, so it must not change
		/// between writing a request and sending it.
		/// </summary>
		protected internal bool useSoap; //Use SOAP 1.1
		protected internal int shipmentCounter;
		/// <summary>
		/// SmartPost codes picked through the "SmartPost..." options. WriteSmartPostDetail maps
		/// indicia 0 to 4 and endorsement 1 to 5 onto their text values; an endorsement of 0 leaves
		/// that element out.
		/// </summary>
		protected internal int smartPostEndorsement; //SmartPostAncillaryEndorsement
		protected internal int smartPostIndicia; //SmartPostIndicia
		protected internal int smartPostPhysicalPackaging; //SmartPostPhysicalPackaging
		protected internal int codReferenceIndicator; //CODReferenceIndicator

		/// <summary>
		/// Bit mask built up by AddSpecialServiceFlag. Bits are only ever OR'd in, and only
		/// ResetRequest sets the mask back to zero.
		/// </summary>
		protected internal long specialServiceFlags; //SpecialServiceTypes

		/// <summary>
		/// Currency used for every declared-value and liability amount written in
		/// WriteFreightBilling; ResetRequest sets it to "USD".
		/// </summary>
		protected internal TextBuffer currencyCode = new TextBuffer();

		/// <summary>
		/// Kept as text. SetPackageCount rewrites it from an int, and GetPackageCount converts it
		/// back with ToInt.
		/// </summary>
		protected internal TextBuffer packageCount = new TextBuffer(); //Dry ice package count
		protected internal TextBuffer dryIceWeight = new TextBuffer(); //Dry ice weight
		/// <summary>
		/// Holds the last request handed to SendRequest. It is filled before the call goes out, so
		/// GetRequestXml and the FullRequest option still return it when sending fails.
		/// </summary>
		protected internal TextBuffer requestBuffer = new TextBuffer(); //Request xml
		/// <summary>
		/// Cleared at the start of each SendRequest and then filled with the reply text, including
		/// the body of an HTTP 500 fault.
		/// </summary>
		protected internal TextBuffer responseBuffer = new TextBuffer(); //Response xml
		protected internal TextBuffer shipDate = new TextBuffer(); //ShipDate
		protected internal TextBuffer shipTime = new TextBuffer(); //ShipTime
		protected internal TextBuffer lengthUnit = new TextBuffer(); //SizeUnit
		protected internal TextBuffer customerManifestId = new TextBuffer(); //SmartPostCustomerManifestId
		protected internal TextBuffer hubId = new TextBuffer(); //SmartPostHubId
		protected internal TextBuffer apiVersion = new TextBuffer(); //Version
		protected internal TextBuffer volumeUnit = new TextBuffer(); //VolumeUnit
		/// <summary>
		/// Notices gathered by ParseNotifications across calls. Only ResetRequest clears it, so
		/// text from earlier replies stays until the next reset.
		/// </summary>
		protected internal TextBuffer notificationText = new TextBuffer(); //Raw Warning;
		protected internal TextBuffer weightUnit = new TextBuffer(); //WeightUnit

		
		/// <summary>
		/// Source of every value WriteFreightBilling writes: the freight account, billing contact
		/// and address, alternate billing, declared value, liability, pallet and dimension details.
		/// </summary>
		protected internal TrackingRecord freightAccount = new TrackingRecord();

		/// <summary>
		/// Carries the connection settings in reused slots: Address1 is the server URL, Company the
		/// developer key, Email the password, Name the account number and Phone the meter number.
		/// Address2 and City hold the CSP user key and password, and PostalCode and State hold the
		/// CSP product id and version.
		/// </summary>
		protected internal ShipmentRecord clientAccount = new ShipmentRecord();

		
		/// <summary>
		/// Package list. The dry-ice methods and the PackageDryIceWeight option cast every entry to
		/// ExportRecord, so any other type placed here fails with an InvalidCastException.
		/// </summary>
		protected internal ObjectList packages = new ObjectList();
			
		/// <summary>
		/// Scratch buffer that ParseNotifications empties before it builds the HighestSeverity
		/// lookup.
		/// </summary>
		TextBuffer xpathBuffer = new TextBuffer();

		/// <summary>
		/// Collects WARNING or NOTE notices from ParseNotifications. Nothing shown here clears it,
		/// not even ResetRequest.
		/// </summary>
		public TextBuffer resultBuffer = new TextBuffer();

		//
		//Constructor Methods
		//
		public FedExShipRequest(object owner, object host):base(owner,host){
		}

		/// <summary>
		/// Each of these one-line wrappers forwards to ShipEnumLabels. The called method, not the
		/// wrapper's name, decides which label table is used, so check the target before relying on
		/// a wrapper.
		/// </summary>
		public string ServiceTypeName(int value){
			return ShipEnumLabels.BrokerOptionName(value);
		}

		public string DropoffTypeName(int value){
			return ShipEnumLabels.PaymentMethodName(value);
		}

		public string CountryName(int value){
			return ShipEnumLabels.CarrierCodeName(value);
		}

		public int CountryCodeValue(string value){
			return ShipEnumLabels.ParseCarrierCode(value);
		}

		public string ServiceName(int value){
			return ShipEnumLabels.CustomsAuthorizationName(value);
		}

		public string ReferenceTypeName(int value){
			return ShipEnumLabels.PickupTypeName(value);
		}

		public int WeightUnitCode(string value){
			return ShipEnumLabels.ParseUploadErrorCode(value);
		}

		public string ClientProductName(int value){
			return ShipEnumLabels.TradeDocumentName(value);
		}

		public string PackageTypeName(int value){
			return ShipEnumLabels.DeliveryOptionName(value);
		}

		public string SpecialServiceName(int value){
			return ShipEnumLabels.NotificationFormatName(value);
		}

		public string FreightClassName(int value){
			return ShipEnumLabels.FreightClassName(value);
		}

		public int FreightClassCode(string value){
			return ShipEnumLabels.ParseFreightClass(value);
		}

		public string PaymentTypeName(int value){
			return ShipEnumLabels.RecourseName(value);
		}

		public string ShipmentTypeName(int value){
			return ShipEnumLabels.GuaranteeTypeName(value);
		}

		public string PackagingName(int value){
			return ShipEnumLabels.PackageTypeName(value);
		}

		public string RoleName(int value){
			return ShipEnumLabels.ContactRoleName(value);
		}

		public string CollectTypeName(int value){
			return ShipEnumLabels.DocumentTypeName(value);
		}
		
		public string ValueTypeName(int value){
			return ShipEnumLabels.LabelImageTypeName(value);
		}

		
		public string BillingTypeName(int value){
			return ShipEnumLabels.PrintOrientationName(value);
		}
		
		public string DimensionUnitName(int value){
			return ShipEnumLabels.LabelStockName(value);
		}
		
		public string CoverageTypeName(int value){
			return ShipEnumLabels.ConditionName(value);
		}
		
		public string CountryCodeName(int value){
			return ShipEnumLabels.ImporterTypeName(value);
		}
		
		public string AccountTypeName(int value){
			return ShipEnumLabels.ShipmentFlagName(value);
		}
		
		public string HazmatTypeName(int value){
			return ShipEnumLabels.LetterCodeName(value);
		}
		
		public string PackageUnitName(int value){
			return ShipEnumLabels.BatchNumberName(value);
		}
		
		public string SizeUnitName(int value){
			return ShipEnumLabels.PositionName(value);
		}
		
		public string StateCodeName(int value){
			return ShipEnumLabels.PackagingTypeName(value);
		}
		
		public string HazmatPackagingName(int value){
			return ShipEnumLabels.HandlingUnitName(value);
		}
		
		public string RegionCodeName(int value){
			return ShipEnumLabels.PaymentResponsibilityName(value);
		}
		
		public string PostalCodeName(int value){
			return ShipEnumLabels.ShipmentScopeName(value);
		}
		
		public string ShippingOptionName(int value){
			return ShipEnumLabels.ShipmentPaymentName(value);
		}
		
		public string ContainerTypeName(int value){
			return ShipEnumLabels.ShipmentPurposeName(value);
		}
		
		public string ReservedName(int value){
			return ShipEnumLabels.AccountTypeName(value);
		}
		
		public string ServiceLabelName(int value){
			return ShipEnumLabels.PartyRoleName(value);
		}
		
		public string ServiceOptionName(int value){
			return ShipEnumLabels.SpecialHandlingName(value);
		}
		
		public string ContactTypeName(int value){
			return ShipEnumLabels.ServiceTypeName(value);
		}

		public int PackagingCodeValue(string value){
			return ShipEnumLabels.ParseServiceType(value);
		}
		
		public string PackageCodeName(int value){
			return ShipEnumLabels.ReferenceTypeName(value);
		}
		
		public string ShipmentCodeName(int value){
			return ShipEnumLabels.SignatureOptionName(value);
		}
		
		public int FreightCodeValue(string value){
			return ShipEnumLabels.ParseSignatureOption(value);
		}
	
		public string ContactNameName(int value){
			return ShipEnumLabels.IncotermName(value);
		}
		
		public string EmailTypeName(int value){
			return ShipEnumLabels.TrailerTypeName(value);
		}
		
		public string DeliveryTypeName(int value){
			return ShipEnumLabels.TransitDaysName(value);
		}
		
		public int CountryCodeLookup(string value){
			return ShipEnumLabels.ParseTransitDays(value);
		}
		
		public string SignatureTypeName(int value){
			return ShipEnumLabels.AccessOptionName(value);
		}

		/// <summary>
		/// Passes both arguments to ShipEnumLabels.FormatAccountType unchanged.
		/// </summary>
		public string FormatNumber(int value, bool flag){
			return ShipEnumLabels.FormatAccountType(value,flag);
		}



		/// <summary>
		/// Maps 1 to 4 onto fixed reference codes; 0 and every other value give an empty string.
		/// </summary>
		public string ReferenceCodeValue(int value){
			switch(value){
				case 0:return "";
				case 1:return "INVOICE";
				case 2:return "PO";
				case 3:return "REFERENCE";
				case 4:return "TRACKING";
				default:return "";
			}
		}

		/// <summary>
		/// Returns the live record, not a copy, so changes made by the caller reach the credentials
		/// this object writes and checks.
		/// </summary>
		public ShipmentRecord GetClientAccount(){
			return clientAccount;
		}

		/// <summary>
		/// Replaces the record outright. ResetRequest afterwards clears whichever record is
		/// current, and that record may be shared with the caller.
		/// </summary>
		public void SetClientAccount(ShipmentRecord account){
			clientAccount = account;
		}

		public bool IsCertify(){
			return certify;
		}

		public string GetCurrencyCode(){
			return currencyCode.q();
		}

		/// <summary>
		/// Returns clientAccount's City slot, the same slot SetCspUserPassword fills and the one
		/// WriteWebAuthenticationDetail sends as the UserCredential password in CSP mode.
		/// </summary>
		public string GetServerUrl(){
			return clientAccount.GetCity();
		}

		public string GetAlternateKey(){
			return clientAccount.GetAddress2();
		}

		public string GetAlternatePassword(){
			return clientAccount.GetPostalCode();
		}

		public string GetAlternateProductId(){
			return clientAccount.GetState();
		}

		public string GetRequestXml(){
			return requestBuffer.q();
		}

		public string GetResponseXml(){
			return responseBuffer.q();
		}

		public string GetShipDate(){
			return shipDate.q();
		}

		public string GetShipTime(){
			return shipTime.q();
		}

		public string GetLengthUnit(){
			return lengthUnit.q();
		}

		public string GetApiVersion(){
			return apiVersion.q();
		}

		public string GetWeightUnit(){
			return weightUnit.q();
		}

		public string GetVolumeUnit(){
			return volumeUnit.q();
		}

		public string GetNotificationText(){
			return notificationText.q();
		}

		public int GetPackageCount(){
			return packageCount.ToInt();
		}

		public string GetDryIceWeight(){
			return dryIceWeight.q();
		}

		public long GetSpecialServiceFlags(){
			return specialServiceFlags;
		}
		
		public ObjectList GetPackages(){
			return packages;
		}


		public void SetCertify(bool value){
			certify = value;
		}

		public void SetCurrencyCode(string value){
			currencyCode.SetText(value);
		}

		/// <summary>
		/// The four CSP setters store into the clientAccount slots that
		/// WriteWebAuthenticationDetail checks: City and Address2 for the user credential,
		/// PostalCode and State for the client product.
		/// </summary>
		public void SetCspUserPassword(string value){
			clientAccount.SetCity(value);
		}

		public void SetCspUserKey(string value){
			clientAccount.SetAddress2(value);
		}

		public void SetCspProductId(string value){
			clientAccount.SetPostalCode(value);
		}

		public void SetCspProductVersion(string value){
			clientAccount.SetState(value);
		}

		public void SetShipDate(string value){
			shipDate.SetText(value);
		}

		public void SetShipTime(string value){
			shipTime.SetText(value);
		}

		public void SetApiVersion(string value){
			apiVersion.SetText(value);
		}

		/// <summary>
		/// Clears the buffer first so the number replaces the old count instead of being added
		/// after it.
		/// </summary>
		public void SetPackageCount(int value){
			packageCount.Clear();
			packageCount.AppendNumber(value);
		}

		public void SetDryIceWeight(string value){
			dryIceWeight.SetText(value);
		}

		/// <summary>
		/// Adds bits only. For example, adding 0x4 when the mask holds 0x1 gives 0x5; adding a bit
		/// twice changes nothing.
		/// </summary>
		public void AddSpecialServiceFlag(long flag){
			specialServiceFlags |= flag;
		}

		/// <summary>
		/// The value is stored as given, but the two other units are derived case-insensitively:
		/// "in" gives LB and CUBIC_FT, and "cm" gives KG and CUBIC_M. Any other value changes only
		/// the length unit and leaves weight and volume as they were.
		/// </summary>
		public void SetSizeUnit(string value){
			TextBuffer a = new TextBuffer();
			a.SetText(value);
			lengthUnit.SetText(a.q());
			if(a.EqualsIgnoreCase("IN")){
				weightUnit.SetText("LB");
				volumeUnit.SetText("CUBIC_FT");
			}else if(a.EqualsIgnoreCase("CM")){
				weightUnit.SetText("KG");
				volumeUnit.SetText("CUBIC_M");
			}
		}

		/// <summary>
		/// Same pairing as SetSizeUnit, driven by weight: LB sets IN and CUBIC_FT, KG sets CM and
		/// CUBIC_M, and an unrecognised unit is stored without touching the others.
		/// </summary>
		public void SetWeightUnit(string value){
			TextBuffer a = new TextBuffer();
			a.SetText(value);
			weightUnit.SetText(a.q());
			if(a.EqualsIgnoreCase("LB")){
				lengthUnit.SetText("IN");
				volumeUnit.SetText("CUBIC_FT");
			}else if(a.EqualsIgnoreCase("KG")){
				lengthUnit.SetText("CM");
				volumeUnit.SetText("CUBIC_M");
			}
		}

		/// <summary>
		/// Volume drives the pairing here: CUBIC_FT sets LB and IN, CUBIC_M sets KG and CM.
		/// </summary>
		public void SetVolumeUnit(string value){
			TextBuffer a = new TextBuffer();
			a.SetText(value);
			volumeUnit.SetText(a.q());
			if(a.EqualsIgnoreCase("CUBIC_FT")){
				weightUnit.SetText("LB");
				lengthUnit.SetText("IN");
			}else if(a.EqualsIgnoreCase("CUBIC_M")){
				weightUnit.SetText("KG");
				lengthUnit.SetText("CM");
			}
		}

		/// <summary>
		/// Must run before each new request. It restores transport flags, credentials, currency,
		/// units, buffers, SmartPost and dry-ice settings and packages. Subclasses that override it
		/// should call this version so the shared state is still reset.
		/// </summary>
		public virtual void ResetRequest(){
			FE(4);

			testMode = false; 

			useSoap = true;

			avk = true;

			clientAccount.Clear();

			// USD and LB are the defaults; because SetWeightUnit runs, LB also forces the length
			// unit to IN and the volume unit to CUBIC_FT.
			currencyCode.SetText("USD");
				
			this.Fb(""); 
			this.SetWeightUnit("LB");  
			
			// Both XML buffers are emptied so the raw request and response options report nothing
			// until the next send.
			requestBuffer.Clear();
			responseBuffer.Clear();

			notificationText.Clear();
				
			// A new HttpSession is created on every reset, so state from the previous session is
			// not carried forward.
			avi = new HttpSession(null,mw);
				
			avi.EZ();
			avi.Ld(true);

			Z(60);
				
			smartPostPhysicalPackaging = 0;
			customerManifestId.Clear();
			hubId.Clear();
			smartPostIndicia = 0;
			smartPostEndorsement = 0;
			codReferenceIndicator = 0;
			// apiVersion goes back to "1.0" even though other fields are cleared to empty.
			apiVersion.SetText("1.0");
			packageCount.Clear();
			dryIceWeight.Clear();
			specialServiceFlags = 0;
			packages.Clear();
			// Clearing soapFault here means a fault from the last send cannot change how
			// ThrowIfFault reads the next reply.
			soapFault = false;
			freightAccount.ResetRecord();
			EA();
		}

		/// <summary>
		/// The caller's buffer is overwritten and also holds the result afterwards. Input of ten or
		/// more characters goes through Crop(0,10); shorter input comes back unchanged.
		/// </summary>
		public static string TruncateToTen(string value, TextBuffer buffer){
			buffer.SetText("");
			buffer.SetText(value);
			if(buffer.Length()>=10)
				buffer.Crop(0,10);
			return buffer.q();
		}

		/// <summary>
		/// Like TruncateToTen, this reuses the caller's buffer. RemoveFirst(11) runs only for input
		/// longer than ten characters, so a bare ten-character date is returned as is.
		/// </summary>
		public static string TruncateToEleven(string value, TextBuffer buffer){
			buffer.SetText("");
			buffer.SetText(value);
			if(buffer.Length()>10){
				buffer.RemoveFirst(11);//lets get rid of any current time since we'll replace it.
			}
			return buffer.q();
		}


		/// <summary>
		/// Writes the credential block, then ClientDetail. When both CSP user slots (Address2 and
		/// City) pass the Lv check, Company and Email go into CspCredential and Address2 and City
		/// into UserCredential. Otherwise Company and Email are the UserCredential themselves.
		/// </summary>
		protected internal void WriteWebAuthenticationDetail(XmlRequestWriter writer){
			writer.n("<WebAuthenticationDetail>\r\n");
			if(this.Lv(clientAccount.GetAddress2())>0 && this.Lv(clientAccount.GetCity())>0){
				writer.n("<CspCredential>\r\n");
				writer.Ev("Key",clientAccount.GetCompany());
				writer.Ev("Password",clientAccount.GetEmail());
				writer.n("</CspCredential>\r\n<UserCredential>\r\n");
				writer.Ev("Key",clientAccount.GetAddress2());
				writer.Ev("Password",clientAccount.GetCity());
			}else{
				writer.n("<UserCredential>\r\n");
				writer.Ev("Key",clientAccount.GetCompany());
				writer.Ev("Password",clientAccount.GetEmail());
			}
			writer.n("</UserCredential>\r\n</WebAuthenticationDetail>\r\n<ClientDetail>\r\n");
			writer.Ev("AccountNumber",clientAccount.GetName());
			writer.Ev("MeterNumber",clientAccount.GetPhone());
			// ClientProductId and ClientProductVersion are written only as a pair, when both
			// PostalCode and State pass the Lv check; one of them alone writes neither.
			if(this.Lv(clientAccount.GetPostalCode())>0 && this.Lv(clientAccount.GetState())>0){
				writer.Ev("ClientProductId",clientAccount.GetPostalCode());
				writer.Ev("ClientProductVersion",clientAccount.GetState());
			}
			// Localization is always written with fixed en/us codes, whatever the other settings
			// are.
			writer.n("<Localization>\r\n");
			writer.Ev("LanguageCode","en");
			writer.Ev("LocaleCode","us");
			writer.n("</Localization>\r\n");
			writer.n("</ClientDetail>\r\n");
		}

		/// <summary>
		/// The address is written as two StreetLines entries followed by city, state, postal and
		/// country code. Residential is always present as "true" or "false".
		/// </summary>
		protected internal void WriteAddress(XmlRequestWriter writer, AddressData address, string element){
			writer.Eq(element,true);
			writer.Ev("StreetLines",address.Lw());
			writer.Ev("StreetLines",address.LZ());
			writer.Ev("City",address.FM());
			writer.Ev("StateOrProvinceCode",address.FL());
			writer.Ev("PostalCode",address.FF());
			writer.Ev("CountryCode",address.FE());
			writer.Ev("Residential",address.Fu()?"true":"false");
			writer.xI(element);
		}

		/// <summary>
		/// Writes a full date-time with its UTC offset; WriteTimestampDetailed holds the logic.
		/// </summary>
		protected internal void WriteTimestamp(XmlRequestWriter writer, string element, bool useCurrent){
			WriteTimestampDetailed(writer,element,useCurrent,false);
		}
		/// <summary>
		/// Fills missing parts of the stored ship date and time before writing, so calling it
		/// changes the object's state. With dateOnly the element carries only yyyy-MM-dd; otherwise
		/// it carries date, "T", time and the local UTC offset.
		/// </summary>
		protected internal void  WriteTimestampDetailed (XmlRequestWriter writer, string element, bool useCurrent, bool dateOnly)
		{
			// useCurrent always replaces the date with today, but the time is replaced only when
			// none is stored, so an explicit time survives a refresh.
			if(this.Lv(GetShipDate())==0 || useCurrent){
				SetShipDate(DateTime.Now.ToString("yyyy-MM-dd"));
			}
			// Without a stored time, useCurrent writes the current clock time and otherwise writes
			// midnight. For example, date 2024-07-01 with no time and useCurrent false is written
			// as 2024-07-01T00:00:00 plus the offset.
			if(!dateOnly && Lv(GetShipTime())==0)
			{
				if(useCurrent)
					SetShipTime(DateTime.Now.ToString("HH:mm:ss"));
				else
					SetShipTime("00:00:00");
			}
			if (dateOnly)
			{
				writer.Eq(element,false);
                writer.n(GetShipDate());
				writer.xI(element);
			}
			else
			{
				// The stored date and time must match yyyy-MM-dd and HH:mm:ss exactly; other text,
				// such as "7/1/2024", makes ParseExact throw a FormatException.
				DateTime date = DateTime.ParseExact(GetShipDate() + GetShipTime(),"yyyy-MM-ddHH:mm:ss",System.Globalization.DateTimeFormatInfo.InvariantInfo);
				// The offset is worked out for the ship date itself rather than for now, so
				// daylight saving on that date is taken into account.
				string offset = GetUtcOffsetString(date);
				writer.Eq(element,false);
				writer.n(GetShipDate());
				writer.n("T");
				writer.n(GetShipTime());
				writer.n(offset);
				writer.xI(element);
			}
		}


		public string GetUtcOffsetString(DateTime date){
			System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
			TimeSpan currentOffset = localZone.GetUtcOffset(date);
			// The sign comes from the whole span, and hours and minutes are then written as
			// absolute values. For example, -5:30 has Hours -5 and Minutes -30 and becomes
			// "-05:30"; +1:00 becomes "+01:00".
			string s =(currentOffset < TimeSpan.Zero?"-":"+")+ Math.Abs(currentOffset.Hours).ToString("D2")+":"+ Math.Abs(currentOffset.Minutes).ToString("D2");
			return s;
		}

		/// <summary>
		/// Writes nothing unless the service code is 23, 24, 30 or 31. For those codes it writes
		/// billing details and one LineItems block per entry, and every entry in items must be a
		/// CommodityItem.
		/// </summary>
		protected internal void WriteBasicFreightItems(XmlRequestWriter writer, int service, ObjectList items){
			if(service==30||service==31||service==24||service==23){
				writer.Eq("FreightShipmentDetail",true);
				WriteFreightBilling(writer);
				for(int i=0;i<items.H();i++){
					CommodityItem s = (CommodityItem)items.Z(i);
					writer.Eq("LineItems",true);
					// The commodity code text is first turned into a freight class code and then
					// turned back into a label.
					writer.Ev("FreightClass",FreightClassName(FreightClassCode(s.GetCommodityCode())));
					writer.Ev("Packaging",PackagingName(s.GetItemCount()));
					writer.EH("Pieces",s.GetNumberOfUnits());
					writer.Ev("Description",s.GetDescription());
					writer.Eq("Weight",true);
					writer.Ey("Units",weightUnit);
					writer.Ev("Value",s.GetUnitWeight());
					writer.xI("Weight");
					writer.Eq("Dimensions",true);
					writer.EH("Length",s.GetHsCodeCount());
					writer.EH("Width",s.GetSequenceNumber());
					writer.EH("Height",s.GetPriority());
					writer.Ey("Units",lengthUnit);
					writer.xI("Dimensions");

					// Volume is written only when the importer-reference value passes the Lv
					// check, and it is given in the current volume unit.
					if(Lv(s.GetImporterReference())>0){
						writer.Eq("Volume",true);
						writer.Ey("Units",volumeUnit);
						writer.Ev("Value",s.GetImporterReference());
						writer.xI("Volume");
					}
					writer.xI("LineItems");
				}
				writer.xI("FreightShipmentDetail");
			}
		}

		/// <summary>
		/// A narrower variant that writes only for service codes 30 and 31 and expects
		/// PackageLineItem entries. Weight and dimensions use the current unit fields, so set the
		/// units before writing.
		/// </summary>
		protected internal void WriteFreightItems(XmlRequestWriter writer, int service, ObjectList items){
			if(service==31||service==30){
				writer.Eq("FreightShipmentDetail",true);
				WriteFreightBilling(writer);
				for(int i=0;i<items.H();i++){
					PackageLineItem s = (PackageLineItem)items.Z(i);
					writer.Eq("LineItems",true);
					writer.Ev("FreightClass",FreightClassName(s.GetLength()));
					writer.EH("HandlingUnits",s.GetHeight());
					writer.Ev("Packaging",HazmatPackagingName(s.GetWidth()));
					writer.EH("Pieces",s.GetQuantity());
					writer.Ev("NmfcCode",s.GetUnits());
					// One HazardousMaterials entry is written for each of the five option flags,
					// and a flag that is off passes an empty value.
					writer.Ev("HazardousMaterials",s.HasOptionA()?"HAZARDOUS_MATERIALS":"");
					writer.Ev("HazardousMaterials",s.HasOptionB()?"LITHIUM_BATTERY_EXCEPTION":"");
					writer.Ev("HazardousMaterials",s.HasOptionC()?"ORM_D":"");
					writer.Ev("HazardousMaterials",s.HasOptionD()?"REPORTABLE_QUANTITIES":"");
					writer.Ev("HazardousMaterials",s.HasOptionE()?"SMALL_QUANTITY_EXCEPTION":"");
					writer.Ev("PurchaseOrderNumber",s.GetPackageType());
					writer.Ev("Description",s.GetDescription());
					writer.Eq("Weight",true);
					writer.Ey("Units",weightUnit);
					writer.Ev("Value",s.GetInsuredValue());
					writer.xI("Weight");
					writer.Eq("Dimensions",true);
					writer.EH("Length",s.GetWeightWhole());
					writer.EH("Width",s.GetWeightFraction());
					writer.EH("Height",s.GetPrecision());
					writer.Ey("Units",lengthUnit);
					writer.xI("Dimensions");
					if(Lv(s.GetDimensionsText())>0){
						writer.Eq("Volume",true);
						writer.Ey("Units",volumeUnit);
						writer.Ev("Value",s.GetDimensionsText());
						writer.xI("Volume");
					}
					writer.xI("LineItems");
				}
				writer.xI("FreightShipmentDetail");
			}

		}

		/// <summary>
		/// Called from both freight writers inside FreightShipmentDetail. The optional sections
		/// appear only when their source value is present: alternate billing needs ReferenceText,
		/// declared value needs City, liability needs Email and pallet weight needs Note.
		/// </summary>
		protected internal void WriteFreightBilling(XmlRequestWriter writer){
			writer.Ev("FedExFreightAccountNumber",freightAccount.GetName());
			writer.Eq("FedExFreightBillingContactAndAddress",true);
			writer.Eq("Contact",true);
			writer.Ev("PersonName",freightAccount.GetPrimaryContactName());
			writer.Ev("CompanyName",freightAccount.GetPrimaryContactPhone());
			writer.Ev("PhoneNumber",freightAccount.GetPrimaryContactEmail());
			writer.Ev("EMailAddress",freightAccount.GetPrimaryContactReference());
			writer.xI("Contact");
			writer.Eq("Address",true);
			writer.Ev("StreetLines",freightAccount.GetPrimaryAddressLine1());
			writer.Ev("StreetLines",freightAccount.GetPrimaryAddressCity());
			writer.Ev("City",freightAccount.GetPrimaryAddressState());
			writer.Ev("StateOrProvinceCode",freightAccount.GetPrimaryAddressCountry());
			writer.Ev("PostalCode",freightAccount.GetPrimaryAddressKind());
			writer.Ev("CountryCode",freightAccount.GetPrimaryAddressPostalCode());
			writer.xI("Address");
			writer.xI("FedExFreightBillingContactAndAddress");

			if(Lv(freightAccount.GetReferenceText())>0){
				writer.Eq("AlternateBilling",true);
				writer.Ev("AccountNumber",freightAccount.GetReferenceText());
				writer.Eq("Contact",true);
				writer.Ev("PersonName",freightAccount.GetSecondaryContactName());
				writer.Ev("CompanyName",freightAccount.GetSecondaryContactPhone());
				writer.xI("Contact");
				writer.Eq("Address",true);
				writer.Ev("StreetLines",freightAccount.GetSecondaryAddressLine1());
				writer.Ev("City",freightAccount.GetSecondaryAddressCity());
				writer.Ev("StateOrProvinceCode",freightAccount.GetSecondaryAddressState());
				writer.Ev("PostalCode",freightAccount.GetSecondaryAddressPostalCode());
				writer.Ev("CountryCode",freightAccount.GetSecondaryAddressCountry());
				writer.xI("Address");
				writer.xI("AlternateBilling");
			}

			// Role and collect terms are turned into text through the RoleName and PaymentTypeName
			// wrappers, so their numeric codes follow the tables those wrappers call.
			writer.Ev("Role",RoleName(freightAccount.GetLevel()));
			writer.Ev("CollectTermsType",PaymentTypeName(freightAccount.GetRecordId()));

			if(Lv(freightAccount.GetCity())>0){
				writer.Eq("DeclaredValuePerUnit",true);
				writer.Ey("Currency",currencyCode);
				writer.Ev("Amount",freightAccount.GetCity());
				writer.xI("DeclaredValuePerUnit");
				writer.Ev("DeclaredValueUnits",freightAccount.GetState());
			}
			if(Lv(freightAccount.GetEmail())>0){
				writer.Eq("LiabilityCoverageDetail",true);
				writer.Ev("CoverageType",CoverageTypeName(freightAccount.GetPriority()));
				writer.Eq("CoverageAmount",true);
				writer.Ey("Currency",currencyCode);
				writer.Ev("Amount",freightAccount.GetEmail());
				writer.xI("CoverageAmount");
				writer.xI("LiabilityCoverageDetail");

			}
			writer.EH("TotalHandlingUnits",freightAccount.GetMode());
			writer.Ev("ClientDiscountPercent",freightAccount.GetContact());

			if(Lv(freightAccount.GetNote())>0){
				writer.Eq("PalletWeight",true);
				writer.Ey("Units",weightUnit);
				writer.Ev("Value",freightAccount.GetNote());
				writer.xI("PalletWeight");
			}

			// Shipment dimensions need all three of Rank, Index and Total to be above zero; one
			// zero or negative value leaves the whole block out.
			if(freightAccount.GetRank()>0 && freightAccount.GetIndex()>0 && freightAccount.GetTotal()>0 ){
				writer.Eq("ShipmentDimensions",true);
				writer.EH("Length",freightAccount.GetRank());
				writer.EH("Width",freightAccount.GetIndex());
				writer.EH("Height",freightAccount.GetTotal());
				writer.Ey("Units",lengthUnit);
				writer.xI("ShipmentDimensions");
			}

			writer.Ev("Comment",freightAccount.GetStreet());
			writer.Ev("HazardousMaterialsEmergencyContactNumber",freightAccount.GetPostalCode());
			writer.Ev("HazardousMaterialsOfferor",freightAccount.GetCountry());

		}

		/// <summary>
		/// Indicia values outside 0 to 4 leave the Indicia element empty. A non-zero endorsement
		/// also adds the USPS_DELIVERY_CONFIRMATION special service, and endorsement values outside
		/// 1 to 5 leave that element empty.
		/// </summary>
		protected internal void WriteSmartPostDetail(XmlRequestWriter writer){
			writer.xb("SmartPostDetail");
			writer.Eq("Indicia",false);
			switch(smartPostIndicia){
				case 0:
					writer.n("MEDIA_MAIL");
					break;
				case 4:
					writer.n("PARCEL_RETURN");
					break;
				case 1:
					writer.n("PARCEL_SELECT");
					break;
				case 2:
					writer.n("PRESORTED_BOUND_PRINTED_MATTER");
					break;
				case 3:
					writer.n("PRESORTED_STANDARD");
					break;
			}
			writer.xI("Indicia");
			if(smartPostEndorsement!=0){
				writer.Eq("AncillaryEndorsement",false);
				switch(smartPostEndorsement){
					case 1:
						writer.n("ADDRESS_CORRECTION");
						break;
					case 2:
						writer.n("CARRIER_LEAVE_IF_NO_RESPONSE");
						break;
					case 3:
						writer.n("CHANGE_SERVICE");
						break;
					case 4:
						writer.n("FORWARDING_SERVICE");
						break;
					case 5:
						writer.n("RETURN_SERVICE");
						break;
				}
				writer.xI("AncillaryEndorsement");
				writer.Ev("SpecialServices", "USPS_DELIVERY_CONFIRMATION");
			}
			// HubId and CustomerManifestId are always written, even when their buffers are empty.
			writer.Ev("HubId",hubId.q());
			writer.Ev("CustomerManifestId",customerManifestId.q());
			writer.xI("SmartPostDetail");
		}


		/// <summary>
		/// Chooses between two dry-ice styles. When no package has its own dry-ice weight, the
		/// shipment-level count and weight are used. Otherwise, as long as the special-service flag
		/// FlagValues.O is set, the package count and the total of the package weights are written
		/// in KG.
		/// </summary>
		protected internal void WriteDryIceDetail(XmlRequestWriter writer)
		{
			if (this.CountDryIcePackages()==0)
			{
				this.WriteDryIceShipmentTotals(writer);
				return;
			}

			if((specialServiceFlags & FlagValues.O)!=0){
				writer.n("<ShipmentDryIceDetail>\r\n");
				int dryIcePackages=this.CountDryIcePackages();
				if(dryIcePackages>0){
					TextBuffer totalWeight=new TextBuffer();
					this.WriteDryIceTotalWeight(totalWeight);
					writer.EH("PackageCount",dryIcePackages);
					writer.n("<TotalWeight>\r\n");
					writer.Ev("Units","KG");
					writer.Ev("Value",totalWeight.q());
					writer.n("</TotalWeight>\r\n");
				}
				writer.n("</ShipmentDryIceDetail>\r\n");
			}
		}

		/// <summary>
		/// Per-package counterpart of WriteDryIceDetail, using the same test: with no package
		/// weights anywhere the weight is taken from the shipment total, otherwise only packages
		/// that have their own weight get a DryIceWeight element.
		/// </summary>
		protected internal void WriteDryIcePackageWeight(XmlRequestWriter writer, int index)
		{
			if (this.CountDryIcePackages()==0)
			{
				this.WriteDryIceWeightFromTotal(writer, index);
				return;
			}

			// index must be a valid position in packages, and that entry must be an ExportRecord.
			ExportRecord wf = (ExportRecord)this.packages.Z(index);
			if(Lv(wf.ReportHash())>0)
			{
				writer.n("<DryIceWeight>\r\n");
				writer.Ev("Units","KG");
				writer.Ev("Value",wf.ReportHash());
				writer.n("</DryIceWeight>\r\n");
			}
		}

		/// <summary>
		/// Used when no package has its own dry-ice weight. It starts the DryIceWeight element
		/// before checking for a value, so when it throws, the element has been opened but not
		/// closed.
		/// </summary>
		private void WriteDryIceWeightFromTotal(XmlRequestWriter writer, int index){
			ExportRecord wf = (ExportRecord)this.packages.Z(index);
			writer.n("<DryIceWeight>\r\n");
			TextBuffer vef = new TextBuffer();
			// The factor is 454 when the weight unit is LB and 1 otherwise, and it is then
			// multiplied by Fq's result for the chosen weight text.
			int mult = 1;
			if(this.I(this.GetWeightUnit(),"LB") == 0){
				mult = 454 ;
			}
			// In a one-package shipment that has a shipment dry-ice weight and no package value,
			// the shipment weight is handed to the package through wf.xI.
			if (packages.H() == 1 && Lv(GetDryIceWeight()) != 0 && Lv(wf.DefaultFormat()) == 0){
				wf.xI((this.GetDryIceWeight()));
			}
			// The shipment-level weight wins when it is set; the package's DefaultFormat value is
			// used only when it is not.
			string value = "";
			if(Lv(GetDryIceWeight())!= 0)
				value = this.GetDryIceWeight();
			else
				value = wf.DefaultFormat();

			if(Lv(value) != 0){
				vef.SetText(value);
				mult *= this.Fq(vef);
				vef.Clear();
				this.ML(mult,vef);
				writer.Ev("Units","KG");
				writer.Ev("Value",vef.q());
				writer.n("</DryIceWeight>\r\n");
			}
			else{
				// Error 593 is thrown when neither the shipment nor the package supplies a weight.
				throw new EngineException(593,"Dry Ice Weight is required to be provided for package containing Dry Ice in a MPS shipment request.");
			}
		}

		/// <summary>
		/// Writes only when flag FlagValues.O is set. PackageCount appears only when above zero,
		/// and TotalWeight uses the current weight unit rather than the fixed KG used by the
		/// per-package path.
		/// </summary>
		private void WriteDryIceShipmentTotals(XmlRequestWriter writer)
		{
			if((specialServiceFlags & FlagValues.O)!=0){
				writer.n("<ShipmentDryIceDetail>\r\n");
				if(GetPackageCount()>0){
					writer.EH("PackageCount",GetPackageCount());
				}
				if(Lv(GetDryIceWeight())==0 && GetPackageCount()==packages.H()){
                    this.SetDryIceWeight(this.GetApiVersion());
				}

				if(Lv(GetDryIceWeight())!=0){
					writer.n("<TotalWeight>\r\n");
					writer.Ev("Units",GetWeightUnit());
					writer.K("Value",GetDryIceWeight(),true);
					writer.n("</TotalWeight>\r\n");
				}
				writer.n("</ShipmentDryIceDetail>\r\n");
			}
		}

		/// <summary>
		/// Opens either a SOAP 1.1 envelope with an empty Header and the request element in the
		/// Body, or a plain XML declaration with the request element carrying the namespace plus
		/// the xsi and xsd prefixes. ns becomes the default namespace in both cases.
		/// </summary>
		protected internal void WriteSoapEnvelopeStart(XmlRequestWriter writer, string element, string ns){
			if(useSoap){
				writer.n("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"");
				writer.n(ns);
				writer.n("\">\r\n");
				writer.n("   <soapenv:Header/>\r\n");
				writer.n("   <soapenv:Body>\r\n");
				writer.n("     <");
				writer.n(element);
				writer.n(">\r\n");
			}else{
				writer.n("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
				writer.n("<");
				writer.n(element);
				writer.n(" xmlns=\"");
				writer.n(ns);
				writer.n("\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n");
			}
		}

		/// <summary>
		/// Must be called with the same element name and the same useSoap setting as the matching
		/// start call, or the closing tags will not match the opening ones.
		/// </summary>
		protected internal void WriteSoapEnvelopeEnd(XmlRequestWriter writer, string element){
			if(useSoap){
				writer.n("     </");
				writer.n(element);
				writer.n(">\r\n");
				writer.n("   </soapenv:Body>\r\n");
				writer.n("</soapenv:Envelope>\r\n");
			}else{
				writer.n("     </");
				writer.n(element);
				writer.n(">\r\n");
			}
		}

		/// <summary>
		/// Checks run in this order and the first failure throws error 593: a legacy GatewayDC URL,
		/// a missing URL, a missing password (Email), a missing developer key (Company), then a
		/// missing account number (Name).
		/// </summary>
		public virtual void ValidateRequest(){
			// The legacy-URL test runs before the empty-URL test, so an empty URL gets past it and
			// is then caught by the next check.
			if(K(clientAccount.GetAddress1(),"https://gateway.fedex.com:443/GatewayDC")==0 || K(clientAccount.GetAddress1(),"https://gatewaybeta.fedex.com:443/GatewayDC")==0){
				throw new EngineException(593,"The specified URL is invalid for this version of the FedEx API.");
			}
			if(Lv(clientAccount.GetAddress1())==0)
				throw new EngineException(593,"You must specify the Server URL.");
			if(Lv(clientAccount.GetEmail())==0)
				throw new EngineException(593,"Authentication failed. Password is missing.");
			if(Lv(clientAccount.GetCompany())==0)
				throw new EngineException(593,"Authentication failed. Developer Key is missing.");
			if(Lv(clientAccount.GetName())==0)
				throw new EngineException(593,"You must specify the Account Number.");
		}


		/// <summary>
		/// The order matters: validate, correct the endpoint, store the request, clear the
		/// response, prepare the session, call EZ with the URL, and finally keep the reply.
		/// Skipping ValidateRequest would let a missing URL reach the rewrite step.
		/// </summary>
		protected internal void SendRequest(string request){	
			ValidateRequest();
			
			if(useSoap){
				TextBuffer url = new TextBuffer();
				url.SetText(clientAccount.GetAddress1());
				int ind = url.LastIndexOf("/");
				url.RemoveFirst(ind+1);
				if (I(url.q(),"xml")==0){
					url.SetText(clientAccount.GetAddress1());
					url.Crop(0,ind+1);
					url.Append("web-services");
					clientAccount.SetAddress1(url.q());
				}
			}else{
				// The reverse case for non-SOAP requests: a final "web-services" segment is
				// replaced by "xml".
				TextBuffer url = new TextBuffer();
				url.SetText(clientAccount.GetAddress1());
				int ind = url.LastIndexOf("/");
				url.RemoveFirst(ind+1);
				if (I(url.q(),"web-services")==0){
					url.SetText(clientAccount.GetAddress1());
					url.Crop(0,ind+1);
					url.Append("xml");
					clientAccount.SetAddress1(url.q());
				}
			}


			// The request is stored before the session call, so it can still be inspected if that
			// call fails.
			requestBuffer.SetText(request);
			Fr(requestBuffer);
			base.xG(0L);

			responseBuffer.Clear();

			avi.EZ();
			avi.Ld(true);
			avi.LH(true);
			try{
				EZ(clientAccount.GetAddress1());
			}
			catch(EngineException ex){
				// Only an error with code 151 whose text is the HTTP 500 message is treated as a
				// fault reply. The body is kept and parsed, and any fault detail found is thrown
				// as error 527. When none is found, the original error is thrown again; every
				// other error is rethrown unchanged.
				if(ex.v() == 151 && this.I(ex.y(),"HTTP protocol error. 500 Internal Server Error.")==0){
					soapFault=true;
					
					responseBuffer.Append(FM());
					avi.LI(responseBuffer.q());
					EF(false);
					// The fault path depends on useSoap, and soapFault, set just above, makes
					// ThrowIfFault read the con:fault entries under that path.
					ThrowIfFault(this.useSoap?"/Envelope/Body/Fault/":"/soapenv:Fault/");
					throw ex;
				}else{
					throw ex;
				}
			}
			// For a normal reply the text is appended to the freshly cleared responseBuffer and
			// passed to the session.
			responseBuffer.Append(FM());
			avi.LI(responseBuffer.q());
			EF(false);			
		}

		/// <summary>
		/// Reads code, cause and description under faultPath and throws error 527 with the text
		/// "cause: [code] description". For example, cause "Bad input", code "1000" and description
		/// "Invalid" give "Bad input: [1000] Invalid". It returns normally when neither a code nor
		/// any text is found.
		/// </summary>
		public void ThrowIfFault(string faultPath){
			TextBuffer code = new TextBuffer();
			TextBuffer text = new TextBuffer();
			TextBuffer message = new TextBuffer();
			if(this.useSoap && !soapFault)
			{
				code.SetText(MO(faultPath,"detail/code"));
				message.SetText(MO(faultPath,"detail/cause"));
				text.SetText(MO(faultPath,"detail/desc"));
			}
			else
			{
				// For HTTP 500 faults, and for any non-SOAP call, the reason and the first
				// validation-failure message are joined into one text and no cause is read.
				code.SetText(MO(faultPath,"detail/con:fault/con:errorCode"));
				text.SetText(MO(faultPath,"detail/con:fault/con:reason"));
				text.Append(MO(faultPath,"detail/con:fault/con:details/con1:ValidationFailureDetail/con1:message"));
			}
			// When a code exists but no description, the generic faultstring is used as the text.
			if(code.Length()>0 && text.Length()==0)
			{
				text.SetText(MO(faultPath,"faultstring"));
			}
			if(code.Length()>0 || text.Length()>0)
			{
				if(message.Length()>0)
					message.Append(": ");
				message.AppendChar('[');  
				message.Append(code.q());
				message.Append("] ");
				message.Append(text.q());
				throw new EngineException(527,message.q());
			}
		}
		
		/// <summary>
		/// Reads HighestSeverity under path. SUCCESS, or a first Notification whose severity is
		/// SUCCESS, means no error. WARNING or NOTE adds the notices to resultBuffer and
		/// notificationText and raises OnNotificationText. Any other non-empty severity throws
		/// error 527 with the notices, and an EngineException during reading ends the method
		/// silently.
		/// </summary>
		public void ParseNotifications(string path){
			xpathBuffer.Clear();

			TextBuffer severity = new TextBuffer();
			TextBuffer severityShortMsg = new TextBuffer(); ;
			TextBuffer message = new TextBuffer();
			TextBuffer ctx = new TextBuffer();
			TextBuffer notices = new TextBuffer();

			bool warning =false;

			try{
				avi.LT(path);
				xpathBuffer.Append("HighestSeverity");
				severity.SetText(Fv(xpathBuffer.q()));
				if(this.I(severity.q(),"SUCCESS")==0){
					warning = true;
				} else { // non SUCCESS result. iterate through the notifications
					avi.LT(path);
					// Only the first Notifications entry is examined; its Severity, Code and
					// Message form the notice text.
					if(avi.LK("Notifications")){ // move down to Notifications
						avi.LT("Notifications");
						ctx.SetText(Fv("Severity"));
						if(this.I(ctx.q(),"SUCCESS")==0){// Notifications.Severity indicated SUCCESS, just set warning to true and move on.
							warning = true;
						} else {
							avi.LT("../");
							severityShortMsg.SetText(Fv("Code"));
							avi.LT("../");
							message.SetText(Fv("Message"));
						}
					} 
					// A notice reads "Severity: [Code] Message" followed by two spaces. For
					// example, WARNING, 123 and "Address changed" give "WARNING: [123] Address
					// changed  ".
					if(this.I(ctx.q(),"SUCCESS")!=0 && (severityShortMsg.Length()>0 || message.Length()>0 || ctx.Length()>0)) {
						notices.Append(ctx.q());
						notices.Append(": ");
						notices.AppendChar('[');  
						notices.Append(severityShortMsg.q());
						notices.Append("] ");
						notices.Append(message.q());
						notices.Append("  ");
					}
					ctx.Clear();
					severityShortMsg.Clear();
					message.Clear();
				}
				avi.LT("..");
			}	
			catch(EngineException){
				return;
			}

			// An empty severity also takes the final branch, so nothing is thrown for a reply that
			// lacks HighestSeverity.
			if(!warning && severity.Length() > 0){
				if(this.I(severity.q(),"WARNING") ==0 || this.I(severity.q(),"NOTE") ==0){
					resultBuffer.AppendBuffer(notices);
					notificationText.AppendBuffer(notices);
					if(notificationText.Length()>0){
						OnNotificationText(notificationText.q());
					}
				}else{
					throw new EngineException(527,notices.q());
				}
			}else
				notificationText.Append(notices.q());


		}

		/// <summary>
		/// Reads year, month and day from offsets 0, 5 and 8, which fits yyyy-MM-dd text, adds the
		/// day count parsed by CountryCodeLookup, carries at most one month over, and returns the
		/// first three letters of the weekday in upper case. For example, 2023-12-30 plus 5 becomes
		/// 2024-01-04, a Thursday, giving "THU".
		/// </summary>
		public void ComputeDayOfWeek(TextBuffer result, TextBuffer date, TextBuffer days){
			TextBuffer W = new TextBuffer();
			W.SetLimited(date.SubstringFrom(0),4);
			int Year = W.ToInt();
			W.SetLimited(date.SubstringFrom(5),2);
			int Month = W.ToInt();
			W.SetLimited(date.SubstringFrom(8),2);
			int Day = W.ToInt();

			int addDays = CountryCodeLookup(days.q());

			int y = Year;
			int m = Month;
			int d = Day + addDays;

			// December is handled first so the year can roll over; the January check that follows
			// then sees the already reduced day.
			if (m == 12 && d > 31){
				y++;
				m = 1;
				d -= 31;
			}

			if (m==1||m == 3||m == 5||m == 7||m == 8||m == 10){
				if (d > 31){
					m++;
					d -= 31;
				}
			} 
			if (m == 4||m == 6||m == 9||m == 11){
				if (d > 30){
					m++;
					d -= 30;
				}
			} 
			if (m == 2){
				if (y % 4 == 0 && d > 29){
					m++;
					d -= 29;
				}
				else if (y % 4 != 0 && d > 28){
					m++;
					d -= 28;
				}
			}
		
			// building a generic DateTime object that we can use to extract the 
			// dayOfWeek after applying adjustments.
			DateTime dt = new DateTime(y,m,d,0,0,0);
			// DayOfWeek.ToString() gives the English enum name, so the result is always a code
			// such as MON or SAT, whatever the culture.
			result.SetText(dt.DayOfWeek.ToString().Substring(0,3).ToUpper());
		}

		/// <summary>
		/// Uses the same parsing and single month carry as ComputeDayOfWeek but returns the date as
		/// yyyy-MM-dd. For example, 2024-01-30 plus 5 gives d = 35 in January, which becomes
		/// 2024-02-04.
		/// </summary>
		public void AddDaysToDate(TextBuffer result, TextBuffer date, TextBuffer days)
		{
			// calculate the year, month, and day
			TextBuffer W = new TextBuffer();
			W.SetLimited(date.SubstringFrom(0),4);
			int Year = W.ToInt();
			W.SetLimited(date.SubstringFrom(5),2);
			int Month = W.ToInt();
			W.SetLimited(date.SubstringFrom(8),2);
			int Day = W.ToInt();

			int addDays = CountryCodeLookup(days.q());

			int y = Year;
			int m = Month;
			int d = Day + addDays;

			if (m == 12 && d > 31)
			{
				y++;
				m = 1;
				d -= 31;
			}

			if (m==1||m == 3||m == 5||m == 7||m == 8||m == 10)
			{
				if (d > 31)
				{
					m++;
					d -= 31;
				}
			} 
			if (m == 4||m == 6||m == 9||m == 11)
			{
				if (d > 30)
				{
					m++;
					d -= 30;
				}
			} 
			if (m == 2)
			{
				if (y % 4 == 0 && d > 29)
				{
					m++;
					d -= 29;
				}
				else if (y % 4 != 0 && d > 28)
				{
					m++;
					d -= 28;
				}
			}
		
			DateTime dt = new DateTime(y,m,d,0,0,0);
			result.SetText(dt.ToString("yyyy-MM-dd"));

		}

		/// <summary>
		/// Parses both dates from offsets 0, 5 and 8 and reads a time from offsets 11, 14 and 17
		/// only when the text is longer than 11 characters; otherwise the time is midnight. The
		/// whole-day difference is then turned into text through DeliveryTypeName.
		/// </summary>
		public void ComputeDaysBetween(TextBuffer result, TextBuffer start, TextBuffer finish)
		{
			TextBuffer W = new TextBuffer();
			W.SetLimited(start.SubstringFrom(0),4);
			int Year = W.ToInt();
			W.SetLimited(start.SubstringFrom(5),2);
			int Month = W.ToInt();
			W.SetLimited(start.SubstringFrom(8),2);
			int LateDay = W.ToInt();

			int Hour;
			int Minute;
			int Seconds;
			bool LTime = start.Length() > 11;

			if (LTime) {
				W.SetLimited(start.SubstringFrom(11),2);
				Hour = W.ToInt();

				W.SetLimited(start.SubstringFrom(14),2);
				Minute = W.ToInt();

				W.SetLimited(start.SubstringFrom(17),2);
				Seconds = W.ToInt();
			} 
			else 
			{
				Hour = 0;
				Minute = 0;
				Seconds = 0;
			}

			W.SetLimited(finish.SubstringFrom(0),4);
			int year = W.ToInt();
			W.SetLimited(finish.SubstringFrom(5),2);
			int month = W.ToInt();
			W.SetLimited(finish.SubstringFrom(8),2);
			int endDay = W.ToInt();


			int endHour;
			int endMinute;
			int endSeconds;
			bool endTime = finish.Length() > 11;

			if (endTime) {
				W.SetLimited(finish.SubstringFrom(11),2);
				endHour =W.ToInt();

				W.SetLimited(finish.SubstringFrom(14),2);
				endMinute = W.ToInt();

				W.SetLimited(finish.SubstringFrom(17),2);
				endSeconds = W.ToInt();
			} 
			else
			{
				endHour = 0;
				endMinute = 0;
				endSeconds = 0;
			}

			DateTime startDate=new DateTime(Year,Month,LateDay,Hour,Minute,Seconds);
			DateTime end=new DateTime(year,month,endDay,endHour,endMinute,endSeconds);



			// TimeSpan.Days drops partial days. For example, 2024-03-01 to 2024-03-04T10:00:00 is
			// 3 days and 10 hours, so diff is 3; a finish before the start gives a negative count.
			int diff = end.Subtract(startDate).Days;
		
			result.SetText(DeliveryTypeName(diff));
		}

		/// <summary>
		/// Counts the packages whose ReportHash value passes the Lv check; the dry-ice writers use
		/// a count of zero to pick the shipment-total path.
		/// </summary>
		protected internal int CountDryIcePackages()
		{
			int num = 0;
			for (int i = 0; i < packages.H(); i++)
			{
				ExportRecord wf = (ExportRecord)packages.Z(i);
				if (Lv(wf.ReportHash()) > 0)
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Adds up the package weights in grams through ToGrams, then appends whole kilograms and,
		/// when there is a remainder, a dot and exactly three digits. For example, 12.5 and 0.75
		/// give 13250 grams, written as "13.250"; exactly 2000 grams gives "2".
		/// </summary>
		protected internal void WriteDryIceTotalWeight(TextBuffer result)
		{
			int num = 0;
			for (int i = 0; i < packages.H(); i++)
			{
				ExportRecord wf = (ExportRecord)packages.Z(i);
				num += ToGrams(wf.ReportHash());
			}
			result.AppendNumber(num / 1000);
			num %= 1000;
			if (num > 0)
			{
				result.Append(".");
				result.Append(num.ToString("000"));
			}
		}

		/// <summary>
		/// Trims the text and turns decimal text into whole grams by moving the point three places.
		/// For example, "12.5" becomes "12" plus "5" plus two zeros, which is 12500, and "1.2345"
		/// keeps only three decimals, giving 1234. Empty text gives 0.
		/// </summary>
		private int ToGrams(string weight)
		{
			TextBuffer spot = new TextBuffer();
			spot.SetText(weight);
			spot.Trim();
			if (spot.Length() == 0)
			{
				return 0;
			}
			TextBuffer num = new TextBuffer();
			int num2 = spot.IndexOf('.');
			if (num2 < 0)
			{
				num.Append("000");
			}
			else
			{
				num.SetLimited(spot.q(),num2);
				int num3 = spot.Length() - num2 - 1;
				if (num3 >= 3)
				{
					num.AppendLimited(spot.SubstringFrom(num2 + 1),3);
				}
				else
				{
					num.Append(spot.SubstringFrom(num2 + 1));
					for (int i = 0; i < 3 - num3; i++)
					{
						num.Append("0");
					}
				}
			}
			return num.ToInt();
		}

		/// <summary>
		/// Takes the text from avi.Lb(), decodes it when DecodeIfBase64 applies, and passes it with
		/// fileName to Mv.
		/// </summary>
		private void ExportXmlToFile(string fileName)
		{
			TextBuffer spot = new TextBuffer();
			spot.SetText(avi.Lb());
			spot.DecodeIfBase64();
			Mv(fileName,spot);
		}

		/// <summary>
		/// Handles options by name. In each branch, when option.y() is true the current value is
		/// returned as text; otherwise the supplied value is applied and the method ends with an
		/// empty string. Names not listed here go to the base class.
		/// </summary>
		protected internal override string GetOptionValue(FieldReader option)
		{
			if(option.A("FullRequest") ||option.A("RawRequest")){
				if(option.y())
					return GetRequestXml();
				else 
					return "";
			}
			else if(option.A("FullResponse") ||option.A("RawResponse")){
				if(option.y())
					return GetResponseXml();
				else 
					return "";
			}
			else if(option.A("HasXPath")&&!option.y())
				return avi.LK(option.d())?"True":"False";
			else if(option.A("ExportFile")&&!option.y())
			{
				// ExportFile and HasXPath act only when option.y() is false; when it is true they
				// fall through to the later branches and then to the base class.
				ExportXmlToFile(option.d());
				return "";
			}
			else if(option.A("XPath"))
				if(option.y())
					return "";
				else
				{
					// An XPath that is not found returns an empty string instead of an error.
					if(avi.LK(option.d()))
					{
						avi.LT(option.d());
						return avi.Lb();
					}
				}
			else if(option.A("Warning"))
				if(option.y())
					return GetNotificationText();
				else 
					return "";
			else if(option.A("Certify"))
				if(option.y())
					return IsCertify()?"True":"False";
				else
					SetCertify(option.I());
			else if(option.A("UseSOAP"))
				if(option.y())
					return useSoap?"True":"False";
				else
					useSoap = option.I();
			else if(option.A("TESTMODE"))
				if(option.y())
					return testMode?"True":"False";
				else
					testMode = option.I();

			else if(option.A("SmartPostAncillaryEndorsement"))
				if(option.y())
					return "" + smartPostEndorsement;
				else
					smartPostEndorsement = option.K();
			else if(option.A("SmartPostCustomerManifestID"))
				if(option.y())
					return customerManifestId.q();
				else
					customerManifestId.SetText(option.b());
			else if(option.A("SmartPostHubId"))
				if(option.y())
					return hubId.q();
				else
					hubId.SetText(option.b());
			else if(option.A("SmartPostIndicia"))
				if(option.y())
					return "" + smartPostIndicia;
				else
					smartPostIndicia = option.K();
			else if(option.A("SmartPostPhysicalPackaging"))
				if(option.y())
					return "" + smartPostPhysicalPackaging;
				else
					smartPostPhysicalPackaging = option.K();
			else if(option.A("CSPUserKey"))
				if(option.y())
					return GetAlternateKey();
				else
					SetCspUserKey(option.b());
			else if(option.A("CSPUserPassword"))
				if(option.y())
					return GetServerUrl();
				else
					SetCspUserPassword(option.b());
			else if(option.A("CSPProductId"))
				if(option.y())
					return GetAlternatePassword();
				else
					SetCspProductId(option.b());
			else if(option.A("CSPProductVersion"))
				if(option.y())
					return GetAlternateProductId();
				else
					SetCspProductVersion(option.b());
			else if(option.A("CODReferenceIndicator"))
				if(option.y())
					return "" + codReferenceIndicator;
				else
					codReferenceIndicator = option.K();
			else if(option.A("PackageDryIceWeight"))
				if(option.y())
					return ((ExportRecord)this.packages.Z(option.v())).ReportHash();
				else
					((ExportRecord)this.packages.Z(option.v())).xK(option.b());
			else if(option.A("WeightUnit"))
				if(option.y())
					return GetWeightUnit();
				else
					SetWeightUnit(option.d());
			else if(option.A("SizeUnit"))
				if(option.y())
					return GetLengthUnit();
				else
					SetSizeUnit(option.d());
			else if(option.A("VolumeUnit"))
				if(option.y())
					return GetVolumeUnit();
				else
					SetVolumeUnit(option.d());
			else
				return base.GetOptionValue(option);
			// Every branch that sets a value, and every XPath lookup that fails, ends here.
			return "";
		}

		/// <summary>
		/// Called by ParseNotifications with all collected notification text after WARNING or NOTE
		/// notices; the default does nothing, so subclasses override it to receive warnings.
		/// </summary>
		public virtual void OnNotificationText(string text)
		{
		}
	}
}
