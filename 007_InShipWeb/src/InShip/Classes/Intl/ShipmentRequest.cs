/*
 * Builds and posts a Canada Post shipment request for one package, adding customs data to the
 * ShipmentRequest3 base. The added data is a CommodityItem list, currency and CAD conversion text,
 * an export-reason index and description, and two display flags, set through the indexed accessors
 * or through ProcessOption by option name. CreateShipment hands off to SubmitShipment.
 * SubmitShipment validates, writes the XML in either a contract or a non-contract form, picks the
 * matching media type and path, posts, and checks the reply. Reset restores currency "CAD" and
 * reason index 0.
 */
using MimeCore;
using nsoftware.InShip;
namespace MimeCore{
	sealed class ShipmentRequest:ShipmentRequest3{
		
		#region Private fields

		TextBuffer currencyCode=new TextBuffer();
		TextBuffer conversionFromCad=new TextBuffer();
		TextBuffer reasonForExportDescription=new TextBuffer();
		/// <summary>
		/// Holds CommodityItem objects; WriteSkuList writes one item element per entry, in list
		/// order.
		/// </summary>
		ObjectList commodities=new ObjectList();
		int reasonForExport;
		int serviceType;
		bool showInsuredValue;
		bool showPostageRate;

		internal IPickupErrorNotifier client;

		#endregion

		#region Public fields
		/// <summary>
		/// Returns the live commodities list itself, so entries added or removed through it are
		/// what SubmitShipment later writes.
		/// </summary>
		public ObjectList GetConfig(){
			return commodities;
		} // GetConfig
		/// <summary>
		/// The index goes straight to commodities.Z and the result is cast to CommodityItem, so the
		/// list must hold only CommodityItem objects.
		/// </summary>
		public string GetProvinceOfOrigin(int index){
			return ((CommodityItem)commodities.Z(index)).GetProvinceOfOrigin();
		} // GetProvinceOfOrigin
		public string GetSku(int index){
			return ((CommodityItem)commodities.Z(index)).GetSku();
		} // GetSku
		/// <summary>
		/// Returns the stored export-reason index, which GetReasonForExportCode turns into the code
		/// written in the customs block.
		/// </summary>
		public int GetTickCount(){
			return reasonForExport;
		} // GetTickCount
		/// <summary>
		/// Returns the stored service code, which ValidateShipment and SubmitShipment pass to
		/// GetProductCode.
		/// </summary>
		public int GetUsername(){
			return serviceType;
		} // GetUsername

		public void SetProvinceOfOrigin(int index,string value){
			((CommodityItem)commodities.Z(index)).SetProvinceOfOrigin(value);
		} // SetProvinceOfOrigin
		public void SetSku(int index,string value){
			((CommodityItem)commodities.Z(index)).SetSku(value);
		} // SetSku

		public void SetReasonForExportIndex(int index){
			reasonForExport=index;
		} // SetReasonForExportIndex
		
		
		/// <summary>
		/// Accepts 0 or any code from 95 to 110 inclusive. A code of 100 is stored, while 94 or 111
		/// throws EngineException 528 and keeps the previous value.
		/// </summary>
		public void SetServiceCode(int code){
			if (!(code==0 || (code>=95 && code<=110))){
				throw new EngineException(528,"Only international services for Canada Post are supported.");
			}
			serviceType=code;
		} // SetServiceCode
		
		
		#endregion
		
		#region Public methods

		/// <summary>
		/// Keeps owner as client only when it implements IPickupErrorNotifier; otherwise client
		/// stays null. Reset runs inside a try that discards EngineException, so a failing reset
		/// cannot stop construction.
		/// </summary>
		public ShipmentRequest(object owner,object context):base(owner,context){
			
			if (owner is IPickupErrorNotifier){
				client=(IPickupErrorNotifier)owner;
			}
			
			try{
				Reset();
			}catch (EngineException){
			}
		} // new ShipmentRequest

		/// <summary>
		/// Writes hs-tariff-code and country-of-origin through Ev and the other item fields through
		/// K or T with a true flag. The province-of-origin element is added only when I, comparing
		/// the item's country of origin with "CA", returns 0.
		/// </summary>
		void WriteSkuList(XmlRequestWriter writer){
			
			writer.Eq("sku-list",true);
			
			for (int i=0;i<commodities.H();i++){
				CommodityItem item=(CommodityItem)commodities.Z(i);
				writer.Eq("item",true);
				
				writer.Ev("hs-tariff-code",item.GetHsTariffCode());
				writer.K("sku",item.GetSku(),true);
				writer.K("customs-description",item.GetDescription(),true);
				writer.K("unit-weight",item.GetUnitWeight(),true);
				writer.K("customs-value-per-unit",item.GetUnitValue(),true);
				writer.T("customs-number-of-units",item.GetNumberOfUnits(),true);

				writer.Ev("country-of-origin",item.GetCountryOfOrigin());
				
				if (I(item.GetCountryOfOrigin(),"CA")==0){
					writer.K("province-of-origin",item.GetProvinceOfOrigin(),true);
				}
				
				writer.xI("item");
			}
			writer.xI("sku-list");
		} // WriteSkuList
		/// <summary>
		/// Maps indexes 0 to 5 to the six codes below, so 3 gives "REP". Any other index, negatives
		/// included, gives an empty string, which is still written as reason-for-export.
		/// </summary>
		string GetReasonForExportCode(int reason){
			switch (reason) {
				
				case 0:
					return "GIF";
				case 1:
					return "DOC";
				case 2:
					return "SAM";
				case 3:
					return "REP";
				case 4:
					return "SOG";
				case 5:
					return "OTH";
				default:
					return "";
			}
		} // GetReasonForExportCode
		/// <summary>
		/// Calls base.Reset first, then restores this class's customs state. The commodity list,
		/// conversion text and reason description are cleared, the currency becomes "CAD", the
		/// reason index 0 and both display flags false. serviceType is not among the values reset
		/// here.
		/// </summary>
		public override void Reset(){
			
			base.Reset();
			
			commodities.Clear();
			
			CommercialInvoice.y();
			
			ManifestLink.y();
			conversionFromCad.Clear();
			reasonForExportDescription.Clear();
			
			currencyCode.SetText("CAD");
			
			reasonForExport=0;
			showInsuredValue=false;
			showPostageRate=false;
		} // Reset
		
		/// <summary>
		/// The returned value is Attempts as read after the post.
		/// </summary>
		public int CreateShipment(int index)
		{
			return SubmitShipment(index);
		} // CreateShipment

		/// <summary>
		/// Checks run in a fixed order, and the first value failing the Lv test throws
		/// EngineException 593, so one call reports only one missing field. The UserId, Password
		/// and AccountNumber settings come first, then the service code, sender, recipient and
		/// finally the package weight from shipment.DefaultFormat().
		/// </summary>
		void ValidateShipment(ExportRecord shipment){
			
			if (((LicenseChecker)this).Lv(Config.FE())==0){
				throw new EngineException(593,"UserId is a required property.");
			}
			if (((LicenseChecker)this).Lv(Config.FG())==0){
				throw new EngineException(593,"Password is a required property.");
			}
			if (((LicenseChecker)this).Lv(Config.Lw())==0){
				throw new EngineException(593,"AccountNumber is a required property.");
			}
			
			if (((LicenseChecker)this).Lv(GetProductCode(GetUsername()))==0){
				throw new EngineException(593,"You must specify a ServiceType.");
			}
			if (((LicenseChecker)this).Lv(FZ())==0){
				throw new EngineException(593,"You must specify a SenderCompany.");
			}
			if (((LicenseChecker)this).Lv(xG())==0){
				throw new EngineException(593,"You must specify a SenderPhone.");
			}
			if (((LicenseChecker)this).Lv(FP())==0){
				throw new EngineException(593,"You must specify a SenderAddress1.");
			}
			if (((LicenseChecker)this).Lv(Fw())==0){
				throw new EngineException(593,"You must specify a SenderCity.");
			}
			if (((LicenseChecker)this).Lv(xM())==0){
				throw new EngineException(593,"You must specify a SenderProvince.");
			}
			if (((LicenseChecker)this).Lv(xE())==0){
				throw new EngineException(593,"You must specify a SenderPostalCode.");
			}
			
			if (((LicenseChecker)this).Lv(Fn())==0){
				throw new EngineException(593,"You must specify a RecipientAddress1.");
			}
			if (((LicenseChecker)this).Lv(FT())==0){
				throw new EngineException(593,"You must specify a RecipientCity.");
			}
			if (((LicenseChecker)this).Lv(Fj())==0){
				throw new EngineException(593,"You must specify a RecipientCountryCode.");
			}
			
			if (((LicenseChecker)this).Lv(shipment.DefaultFormat())==0){
				throw new EngineException(593,"You must specify a weight for this package in kilograms (i.e. 99.999).");
			}
		} // ValidateShipment

		/// <summary>
		/// The shipment at index is validated before any XML is written, so a failed check sends
		/// nothing.
		/// </summary>
		int SubmitShipment(int index)
		{
			ExportRecord shipment=(ExportRecord)Shipments.Z(index);
			
			ValidateShipment(shipment);
			
			XmlRequestWriter writer=new XmlRequestWriter();
			
			// The Lv test on Config.LZ() picks the contract form, with a namespaced shipment root
			// plus group-id, requested-shipping-point and expected-mailing-date, or the
			// non-contract form with a fixed namespace. The same test is repeated below for the
			// document flag, print preferences, return spec, closing tag, media type and path, so
			// all of them must keep one condition.
			if (((LicenseChecker)this).Lv(Config.LZ())>0) {
				TextBuffer root=new TextBuffer();
				TextBuffer ns=new TextBuffer();
				WriteShipmentNamespace(ns);
				
				// The namespace is spliced into the element text itself: a namespace value N gives
				// the opening text shipment xmlns="N".
				root.SetText("shipment xmlns=\"");
				root.Append(ns.q());
				root.Append("\"");
				
				writer.Eq(root.q(),true);
				writer.Ev("group-id",Fy());
				writer.Ev("requested-shipping-point",FK());
				writer.Ev("expected-mailing-date",Language.q());
			} else {
				writer.Eq("non-contract-shipment xmlns=\"http://www.canadapost.ca/ws/ncshipment\"",true);
			}
			
			writer.Eq("delivery-spec",true);
			writer.Ev("service-code",GetProductCode(serviceType));
			
			// The sender element is written from ReturnAddress and ReturnContact, and the
			// destination element from SenderAddress and SenderContact.
			WriteAddress(writer,ReturnAddress,ReturnContact,"sender");
			WriteAddress(writer,SenderAddress,SenderContact,"destination");
			
			WriteOptions(writer,index);
			
			writer.xb("parcel-characteristics");
			writer.Ev("weight",shipment.DefaultFormat());
			// Dimensions are written only when all three values are above zero; with 30, 20 and 0
			// the whole dimensions element is left out.
			if (shipment.LineCount()>0 && shipment.Priority()>0 && shipment.VersionNumber()>0) {
				writer.xb("dimensions");
				writer.EH("length",shipment.LineCount());
				writer.EH("width",shipment.Priority());
				writer.EH("height",shipment.VersionNumber());
				writer.xI("dimensions");
			}
			// The document flag is written only in the non-contract form. FilingType 2 makes
			// document true, 0 makes unpackaged true and 28 makes mailing-tube true; any other
			// value writes these flags as false.
			if (((LicenseChecker)this).Lv(Config.LZ())==0) {
				writer.Ev("document",(shipment.FilingType()==2) ? "true" : "false");
			}
			writer.Ev("unpackaged",(shipment.FilingType()==0) ? "true" : "false");
			writer.Ev("mailing-tube",(shipment.FilingType()==28) ? "true" : "false");
			writer.xI("parcel-characteristics");
			
			Fw(writer);
			
			if (((LicenseChecker)this).Lv(Config.LZ())>0) {
				writer.xb("print-preferences");
				writer.Ev("output-format",(xL(xx())));
				writer.xI("print-preferences");
			}
			
			writer.xb("preferences");
			writer.Ev("show-packing-instructions",(ShowPackagingInstructions) ? "true" : "false");
			writer.Ev("show-postage-rate",(showPostageRate) ? "true" : "false");
			writer.Ev("show-insured-value",(showInsuredValue) ? "true" : "false");
			writer.xI("preferences");
			
			WriteReferences(writer,shipment.PortOfExit());
			
			// The customs block appears only when commodities.H() is above zero.
			// conversion-from-cad is added when I, comparing the currency with "CAD", is non-zero:
			// after Reset the currency is "CAD" and the element is omitted, while "USD" would
			// include it.
			if (commodities.H()>0) {
				writer.Eq("customs",true);
				writer.K("currency",currencyCode.q(),true);
				if (I(currencyCode.q(),"CAD")!=0) {
					writer.K("conversion-from-cad",conversionFromCad.q(),true);
				}
				writer.K("reason-for-export",GetReasonForExportCode(reasonForExport),true);
				writer.Ev("other-reason",reasonForExportDescription.q());
				
				WriteSkuList(writer);
				
				writer.xI("customs");
			}
			
			FZ(writer);
			
			// The cod-remittance address is written only when the aud bit is set in TickCount and
			// all five CodRecipient and CodRecipientContact values pass the Lv test.
			if ((TickCount & FlagValues.aud)!=0 && ((LicenseChecker)this).Lv(CodRecipient.FM())>0 && ((LicenseChecker)this).Lv(CodRecipient.FL())>0 && ((LicenseChecker)this).Lv(CodRecipient.Fx())>0 && ((LicenseChecker)this).Lv(CodRecipient.FC())>0 && ((LicenseChecker)this).Lv(CodRecipientContact.FG())>0) {
				WriteAddress(writer,CodRecipient,CodRecipientContact,"cod-remittance");
			}
			
			writer.xI("delivery-spec");
			
			// The return spec is written only in the contract form with the auw bit set in
			// TickCount. If any of the four ReceiverAddress values fails the Lv test,
			// ReceiverAddress is replaced by ReturnAddress, and ReceiverContact by ReturnContact
			// in the same way. These assignments remain after the call.
			if ((TickCount & FlagValues.auw)!=0 && ((LicenseChecker)this).Lv(Config.LZ())>0) {
				if (((LicenseChecker)this).Lv(ReceiverAddress.FM())==0 || ((LicenseChecker)this).Lv(ReceiverAddress.FL())==0 || ((LicenseChecker)this).Lv(ReceiverAddress.Fx())==0 || ((LicenseChecker)this).Lv(ReceiverAddress.FC())==0) {
					ReceiverAddress=ReturnAddress;
				}
				if (((LicenseChecker)this).Lv(ReceiverContact.FC())==0) {
					ReceiverContact=ReturnContact;
				}
				
				writer.Eq("return-spec",true);
				writer.Ev("service-code",GetProductCode(serviceType));
				
				WriteAddress(writer,ReceiverAddress,ReceiverContact,"return-recipient");
				
				writer.Ev("return-notification",ReceiverContact.FM());
				writer.xI("return-spec");
			}
			
			if (((LicenseChecker)this).Lv(Config.LZ())>0) {
				writer.xI("shipment");
			} else {
				writer.xI("non-contract-shipment");
			}
			
			// The contract path repeats Config.Lw(), the value the AccountNumber check tests, so a
			// value 123 gives rs/123/123/shipment with the media type from
			// WriteShipmentContentType. The non-contract form gives rs/123/ncshipment with fixed
			// ncshipment media types.
			TextBuffer url=new TextBuffer();
			if (((LicenseChecker)this).Lv(Config.LZ())>0) {
				TextBuffer contentType=new TextBuffer();
				WriteShipmentContentType(contentType);
				
				SetAccept(contentType.q());
				SetContentType(contentType.q());
				
				url.SetText("rs/");
				url.Append(Config.Lw());
				url.Append("/");
				url.Append(Config.Lw());
				url.Append("/shipment");
			} else {
				SetAccept("application/vnd.cpc.ncshipment+xml");
				SetContentType("application/vnd.cpc.ncshipment+xml");
				url.SetText("rs/");
				url.Append(Config.Lw());
				url.Append("/ncshipment");
			}
			
			// CheckErrors runs right after the post and before xG(index) is called.
			ExecutePost(url.q(),writer.q());
			CheckErrors();
			
			xG(index);
			
			return Attempts;
		} // SubmitShipment



		/// <summary>
		/// Handles seven option names. For each, when option.y() is true the current value comes
		/// back as a string; otherwise the value is stored and an empty string returned. The two
		/// commodity options use option.v() as the list index, and unmatched names go to
		/// base.ProcessOption.
		/// </summary>
		protected internal override string ProcessOption(FieldReader option){

			if (option.A("CommodityOriginProvince")){
				if (option.y()){
					return GetProvinceOfOrigin(option.v());
				}else{
					SetProvinceOfOrigin(option.v(),option.d());
					return "";
				}
			}else if (option.A("CommoditySKU")){
				if (option.y()){
					return GetSku(option.v());
				}else{
					SetSku(option.v(),option.d());
					return "";
				}
			}else if (option.A("ConversionFromCAD")){
				if (option.y()){
					return conversionFromCad.q();
				}else{
					conversionFromCad.SetText(option.d());
					return "";
				}
			}else if (option.A("CurrencyCode")){
				if (option.y()){
					return currencyCode.q();
				}else{
					currencyCode.SetText(option.d());
					return "";
				}
			}else if (option.A("ReasonForExportDescription")){
				if (option.y()){
					return reasonForExportDescription.q();
				}else{
					reasonForExportDescription.SetText(option.d());
					return "";
				}
			}else if (option.A("ShowInsuredValue")){
				if (option.y()){
					// Concatenating a bool yields "True" or "False"; the same holds for
					// ShowPostageRate.
					return ""+showInsuredValue;
				}else{
					showInsuredValue=option.I();
					return "";
				}
			}else if (option.A("ShowPostageRate")){
				if (option.y()){
					return ""+showPostageRate;
				}else{
					showPostageRate=option.I();
					return "";
				}

			}else return base.ProcessOption(option);

		}

		#endregion
		
		
	}
}
