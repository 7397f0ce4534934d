/*
 * Builds shipment and manifest requests for a postal web service and reads back the results, on
 * top of the request and response handling inherited from PostalServiceClient. Sender, receiver,
 * return and COD-recipient addresses, label settings, shipment records, notifications and manifest
 * records live in fields. The Write* helpers turn these into XML through an XmlRequestWriter, and
 * ProcessOption lets callers read or set several of them by name. After a shipment response,
 * ReadShipmentResults and ReadShipmentPrice walk links in the parsed response held in avi,
 * download each linked document with SendWithRetry and store it on the ExportRecord or in the
 * class's text buffers. TransmitShipments and FetchManifests fill Manifests with link records that
 * ApplyManifestDetails later follows, so one of them must run first.
 */
using System;

namespace MimeCore{
/// <summary>
/// State persists across calls: Reset restores defaults, and results of one request (ShipmentId,
/// Manifests, label buffers) are read by later calls.
/// </summary>
internal class ShipmentRequest3 : PostalServiceClient{
  /// <summary>
  /// Set to 1 by Reset; nothing else in this class reads it.
  /// </summary>
  protected internal int Mode;
  protected internal int PaymentMethod;
  /// <summary>
  /// Kept in 0..2: SetImageType throws EngineException 528 for any other value, and Reset goes
  /// through that setter to store 1.
  /// </summary>
  protected internal int ImageType;
  protected internal int LabelSize;
  /// <summary>
  /// Drives WriteShipmentContentType and WriteShipmentNamespace and gates ImageFormatName at 6;
  /// Reset sets 2, and the ShipmentVersion option stores any integer unchecked.
  /// </summary>
  protected internal int ShipmentVersion;
  protected internal bool CodIncludePostage;
  protected internal bool ShowPackagingInstructions;
	/// <summary>
	/// Filled only through the CODRecipient* options in ProcessOption; Reset does not clear it.
	/// </summary>
	protected internal PostalAddress2 CodRecipient=new PostalAddress2();
	protected internal Address2 CodRecipientContact=new Address2();
	protected internal PostalAddress2 SenderAddress=new PostalAddress2();
	protected internal Address2 SenderContact=new Address2();
	protected internal PostalAddress2 ReceiverAddress=new PostalAddress2();
	protected internal Address2 ReceiverContact=new Address2();
	protected internal PostalAddress2 ReturnAddress=new PostalAddress2();
	protected internal Address2 ReturnContact=new Address2();
	/// <summary>
	/// Holds ScheduleRecord entries whose Comment is a link href and whose Reference is its media
	/// type. FetchManifests and TransmitShipments rebuild it, and ApplyManifestDetails consumes it.
	/// </summary>
	protected internal ObjectList Manifests=new ObjectList();
	/// <summary>
	/// Holds ExportRecord entries addressed by the index arguments of WriteOptions,
	/// ReadShipmentResults and ReadShipmentPrice; an entry of another type fails the cast there.
	/// </summary>
	protected internal ObjectList Shipments=new ObjectList();
	/// <summary>
	/// WriteNotifications casts each entry to StatusRecord.
	/// </summary>
	protected internal ObjectList Notifications=new ObjectList();
	/// <summary>
	/// PrimaryLabel and ReferenceLabels are filled by the codRemittanceLabel link in
	/// ReadShipmentResults: a non-empty ReferenceLabels sends the download to Mv, otherwise the
	/// content lands in PrimaryLabel.
	/// </summary>
	protected internal TextBuffer PrimaryLabel=new TextBuffer();
	protected internal TextBuffer ReferenceLabels=new TextBuffer();
	protected internal TextBuffer AuxiliaryText=new TextBuffer();
	protected internal TextBuffer CommercialInvoice=new TextBuffer();
	/// <summary>
	/// When non-empty, the commercial invoice download goes to Mv with this text instead of into
	/// CommercialInvoice.
	/// </summary>
	protected internal TextBuffer ManifestLink=new TextBuffer();
	/// <summary>
	/// Comma-separated list split into group-id elements by TransmitShipments.
	/// </summary>
	protected internal TextBuffer GroupIds=new TextBuffer();
	/// <summary>
	/// Comma-separated list of shipment ids, set through the ExcludedShipments option and split the
	/// same way as GroupIds.
	/// </summary>
	protected internal TextBuffer ExcludedShipments=new TextBuffer();
	protected internal TextBuffer ManifestArtifact=new TextBuffer();
	/// <summary>
	/// When non-empty, the manifest artifact download in ApplyManifestDetails goes to Mv with this
	/// text instead of into ManifestArtifact.
	/// </summary>
	protected internal TextBuffer ManifestDetailsLink=new TextBuffer();
	/// <summary>
	/// Overwritten from the shipment-id of each response read by ReadShipmentResults, so it
	/// reflects the last shipment read.
	/// </summary>
	protected internal TextBuffer ShipmentId=new TextBuffer();
	protected internal TextBuffer RequestedShippingPoint=new TextBuffer();
	protected internal TextBuffer SpareText=new TextBuffer();
	protected internal TextBuffer Reserved=new TextBuffer();
	protected internal TextBuffer D2poOfficeId=new TextBuffer();

  public ShipmentRequest3(object owner,object state):base(owner,state){}   

  /// <summary>
  /// These accessors return the stored objects under the names shown; GetConfig, for example,
  /// yields SenderAddress. The parameterless CheckErrors here returns Notifications, while
  /// FetchManifests and TransmitShipments call base.CheckErrors explicitly.
  /// </summary>
  public PostalAddress2 GetConfig(){return SenderAddress;}
  public Address2 GetTickCount(){return SenderContact;}
  public PostalAddress2 GetUsername(){return ReceiverAddress;}
  public Address2 GetPassword(){return ReceiverContact;}
  public PostalAddress2 GetLanguage(){return ReturnAddress;}
  public Address2 GetResponseText(){return ReturnContact;}
  public ObjectList GetRequestText(){return Manifests;}
  public ObjectList CheckErrors(){return Notifications;}
  public ObjectList GetFormattedError(){return Shipments;}
  public string GetCommercialInvoice(){return CommercialInvoice.q();}
  public string GetManifestLink(){return ManifestLink.q();}
  public bool GetCodIncludePostage(){return CodIncludePostage;}
  public string GetGroupIds(){return GroupIds.q();}
  public int GetImageType(){return ImageType;}
  public string GetManifestArtifact(){return ManifestArtifact.q();}
  public string GetManifestDetailsLink(){return ManifestDetailsLink.q();}
  public int GetPaymentMethod(){return PaymentMethod;}
  public string GetRequestedShippingPoint(){return RequestedShippingPoint.q();}
  /// <summary>
  /// Sender and return field getters read through to the current address and contact objects, so
  /// they reflect any object swapped in by the setters below.
  /// </summary>
  public string GetSenderStreet(){return SenderAddress.GetStreet();}
  public string GetSenderCity(){return SenderAddress.GetCity();}
  public string GetSenderCountry(){return SenderAddress.GetCountry();}
  public string GetSenderProvince(){return SenderAddress.GetProvince();}
  public string GetSenderPostalCode(){return SenderAddress.GetPostalCode();}
  public string GetReturnStreet(){return ReturnAddress.GetStreet();}
  public string GetReturnCity(){return ReturnAddress.GetCity();}
  public string GetReturnPhone(){return ReturnContact.GetPhone();}
  public string GetReturnCompany(){return ReturnContact.GetCompany();}
  public string GetReturnProvince(){return ReturnAddress.GetProvince();}
  public string GetReturnPostalCode(){return ReturnAddress.GetPostalCode();}
  public string GetShipmentId(){return ShipmentId.q();}
  public string GetD2poOfficeId(){return D2poOfficeId.q();}
  public int GetLabelSize(){return LabelSize;}
    
  /// <summary>
  /// The Set* methods replace the stored object, while CopySenderAddress and CopyReturnAddress call
  /// CopyFrom on the existing one.
  /// </summary>
  public void SetSenderAddress(PostalAddress2 address){SenderAddress=address;}
  public void SetSenderContact(Address2 contact){SenderContact=contact;}
  public void SetReceiverAddress(PostalAddress2 address){ReceiverAddress=address;}
  public void SetReceiverContact(Address2 contact){ReceiverContact=contact;}
  public void SetReturnAddress(PostalAddress2 address){ReturnAddress=address;}
  public void SetReturnContact(Address2 contact){ReturnContact=contact;}
  public void CopySenderAddress(AddressData address){SenderAddress.CopyFrom(address);}
  public void CopyReturnAddress(AddressData address){ReturnAddress.CopyFrom(address);}
  public void SetCodIncludePostage(bool value){CodIncludePostage=value;}
  public void SetManifestLink(string value){ManifestLink.SetText(value);}
  public void SetGroupIds(string value){GroupIds.SetText(value);}
  /// <summary>
  /// Accepts 0, 1 or 2, which ImageFormatName maps for versions 6 and up; anything else throws
  /// before the field changes.
  /// </summary>
  public void SetImageType(int value){if(value<0||value>=3)throw new EngineException(528,"Invalid Image Type");ImageType=value;}
  /// <summary>
  /// No range check here; LabelSizeName treats any value other than 1 like 0.
  /// </summary>
  public void SetLabelSize(int value){LabelSize=value;}
  public void SetManifestDetailsLink(string value){ManifestDetailsLink.SetText(value);}
  public void SetPaymentMethod(int value){PaymentMethod=value;}
  public void SetRequestedShippingPoint(string value){RequestedShippingPoint.SetText(value);}
  public void SetShipmentId(string value){ShipmentId.SetText(value);}
  public void SetD2poOfficeId(string value){D2poOfficeId.SetText(value);}
    
	/// <summary>
	/// Writes one element named by tag holding name, company and address-details children; the tag
	/// decides which phone element is added and whether country-code appears.
	/// </summary>
	protected internal void WriteAddress(XmlRequestWriter writer,PostalAddress2 address,Address2 contact,string tag){
  	writer.xb(tag);
  	writer.Ev("name",contact.GetFullName());
  	writer.Ev("company",contact.GetPhone());
  	
  	// Only the sender and destination tags get a phone element, each under a different element
  	// name and writer call; return-recipient and cod-remittance get none.
  	if(I(tag,"sender")==0){
  		writer.K("contact-phone",contact.GetCompany());
  	}else if(I(tag,"destination")==0){
	  	writer.Ev("client-voice-number",contact.GetCompany());
  	}
  	
  	writer.xb("address-details");
  	writer.K("address-line-1",address.GetStreet());
  	writer.Ev("address-line-2",address.GetUnit());
  	writer.Ev("city",address.GetCity());
  	writer.Ev("prov-state",address.GetProvince());
  	
  	// Country code is skipped where I(tag, ...) is 0 for return-recipient or cod-remittance, and
  	// for the sender tag unless Lv(Config.LZ()) is positive; a destination tag always gets it.
  	if((I(tag,"sender")!=0||Lv(Config.LZ())>0) && I(tag,"return-recipient")!=0 && I(tag,"cod-remittance")!=0)
	  	writer.K("country-code",address.GetCountry());
	  	
  	writer.Ev("postal-zip-code",address.GetPostalCode());
  	  		
  	// address-details is closed before the outer tag, keeping the nesting opened above.
  	writer.xI("address-details");
  	
  	writer.xI(tag);
	}
	
	/// <summary>
	/// Emits one notification element per Notifications entry, in list order, and nothing for an
	/// empty list; each flag becomes the literal text true or false.
	/// </summary>
	protected internal void WriteNotifications(XmlRequestWriter writer){
		for(int index=0;index<Notifications.H();index++){
			StatusRecord notification=(StatusRecord)Notifications.Z(index);
			writer.xb("notification");
			writer.Ev("email",notification.GetDetail());
			writer.Ev("on-shipment",notification.IsFlagOne()?"true":"false");
			writer.Ev("on-exception",notification.IsFlagTwo()?"true":"false");
			writer.Ev("on-delivery",notification.IsFlagFour()?"true":"false");
			writer.xI("notification");
		}
	}
	
	/// <summary>
	/// Splits references at semicolons into customer-ref-1 and customer-ref-2, and text after a
	/// second semicolon is dropped. Example: "A12;B34;C" gives "A12" and "B34", while "A12" alone
	/// gives "A12" and an empty second reference.
	/// </summary>
	protected internal void WriteReferences(XmlRequestWriter writer,string references){
		TextBuffer buffer=new TextBuffer();
		TextBuffer firstReference=new TextBuffer();
		TextBuffer secondReference=new TextBuffer();
		int separator=0;
		int end=0;
		
		buffer.SetText(references);
		separator=buffer.IndexOf(";");
		
		// A missing separator gets a semicolon appended so the crop below has an end, making the
		// separator 3 for "A12". A leading semicolon still yields 0 and so an empty first
		// reference.
		if(separator<=0){
			buffer.Append(";");
			separator=0;
			separator=buffer.IndexOf(";");
		}
		
		buffer.Crop(0,separator);
		firstReference.SetText(buffer.q());
		
		// The second reference is read only when text remains after the first separator; the
		// buffer is reloaded because the crop above cut it down.
		if(Lv(references)>separator+1){
			buffer.SetText(references);
			end=buffer.C(";",separator+1);
		
			// Without a closing semicolon one is appended, so "A12;B34" still yields "B34".
			if(end<=0){
				buffer.Append(";");
				end=0;
				end=buffer.C(";",separator+1);
			}
	
			buffer.Crop(separator+1,end);
			secondReference.SetText(buffer.q());
		}
		
		// The references element is always written, even when both parts are empty.
		writer.Eq("references",true);
		writer.Ev("customer-ref-1",firstReference.q());
		writer.Ev("customer-ref-2",secondReference.q());
		writer.xI("references");
	}
	
	/// <summary>
	/// Writes settlement-info only when Lv(Config.LZ()) is positive, using that value as
	/// contract-id and PaymentMethodName for the payment method; otherwise the request has no
	/// settlement block.
	/// </summary>
	protected internal void WriteSettlementInfo(XmlRequestWriter writer){
		if(Lv(Config.LZ())>0){
			writer.xb("settlement-info");
			writer.Ev("contract-id",Config.LZ());
			writer.Ev("intended-method-of-payment",PaymentMethodName(GetPaymentMethod()));
			writer.xI("settlement-info");
		}
	}
	
	/// <summary>
	/// Writes the options block for the shipment at index from its ItemCount, Destination, Fx and
	/// RecordId values and the TickCount bit flags.
	/// </summary>
	protected internal void WriteOptions(XmlRequestWriter writer,int index){
		ExportRecord shipment=(ExportRecord)Shipments.Z(index);
		
		// The options element is opened only when this guard holds, and flag-driven options below
		// are written only inside it. A TickCount equal to FlagValues.auw, with no item-count or
		// Destination trigger, therefore writes none of them.
		if((TickCount>0 && TickCount!=FlagValues.auw) || shipment.ItemCount()==2||shipment.ItemCount()==1||shipment.ItemCount()==4||Lv(shipment.Destination())>0){
			writer.Eq("options",true);
			// An ItemCount of 1 writes both the SO and PA18 options, 2 writes only SO and 4 writes
			// LAD; other counts add none of these.
			if(shipment.ItemCount()==2||shipment.ItemCount()==1){
				writer.Eq("option",true);
					writer.Ev("option-code","SO");
				writer.xI("option");
			}
			
			if(shipment.ItemCount()==1){
				writer.Eq("option",true);
					writer.Ev("option-code","PA18");
				writer.xI("option");
			}
			
			if(shipment.ItemCount()==4){
				writer.Eq("option",true);
					writer.Ev("option-code","LAD");
				writer.xI("option");
			}
			
			// A non-empty Destination value becomes the COV option-amount.
			if(Lv(shipment.Destination())>0){
				writer.Eq("option",true);
					writer.Ev("option-code","COV");
					writer.Ev("option-amount",shipment.Destination());
				writer.xI("option");
			}
			
			// Each remaining option is added independently when its FlagValues bit is set in
			// TickCount, so several can appear together in this fixed order.
			if((TickCount & FlagValues.aud)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","COD");
					// COD takes the shipment's Fx value as amount, CodIncludePostage as
					// qualifier-1 and CodMethodName(RecordId) as qualifier-2; RecordId 3 and 4
					// both map to CHQ.
					writer.Ev("option-amount",shipment.Fx());
					writer.Ev("option-qualifier-1",CodIncludePostage ? "true" : "false");
					writer.Ev("option-qualifier-2",CodMethodName(shipment.RecordId()));
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.MA)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","HFP");
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.MS)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","DNS");
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.MP)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","D2PO");
					// The office id comes from D2poOfficeId, set by SetD2poOfficeId or the
					// D2POOfficeID option.
					writer.Ev("option-qualifier-2",GetD2poOfficeId());
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.Mw)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","RASE");
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.MZ)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","RTS");
				writer.xI("option");
			}
			
			if((TickCount & FlagValues.EG)!=0){
				writer.Eq("option",true);
					writer.Ev("option-code","ABAN");
				writer.xI("option");
			}
			
			writer.xI("options");
		}
	}
	
	/// <summary>
	/// Reads the shipment response held in avi for the shipment at index. It stores the tracking
	/// pins and ShipmentId, then downloads each linked label or invoice the response lists, and
	/// finishes with ReadShipmentPrice.
	/// </summary>
	protected internal void ReadShipmentResults(int index){
		ExportRecord shipment=(ExportRecord)Shipments.Z(index);
		
		long deadline;
		TextBuffer mediaType;
		TextBuffer href;
		TextBuffer path;
		TextBuffer content;
		
		// The contract form also records the return tracking pin; the non-contract form has only
		// the tracking pin and shipment id.
		if(Lv(Config.LZ())>0){
			shipment.xb(Fv("/shipment-info/tracking-pin"));
			shipment.xx(Fv("/shipment-info/return-tracking-pin"));
			SetShipmentId(Fv("/shipment-info/shipment-id"));
		}else {
			shipment.xb(Fv("/non-contract-shipment-info/tracking-pin"));
			SetShipmentId(Fv("/non-contract-shipment-info/shipment-id"));
		}
		
		// Busy-waits calling Mj() until Clock.H() has moved 500 past its starting value, before
		// any link is fetched.
		deadline=Clock.H()+500;
		while(Clock.H()<deadline)
			Mj();
		
		mediaType=new TextBuffer();
		href=new TextBuffer();
		path=new TextBuffer();
		content=new TextBuffer();
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='label']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='label']");
		
		// Each link block follows the same steps. If avi.LK finds the path, avi.LT selects it, the
		// href and media-type attributes are read, and SendWithRetry fills content. The result
		// goes to Mv when the target value is non-empty and is stored otherwise, while a missing
		// link leaves the target untouched.
		if(avi.LK(path.q())){
			avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
		
			SendWithRetry(href,mediaType,content);
			
			// A non-empty shipment Instructions value routes the label to Mv; otherwise MG stores
			// the text with false.
			if(Lv(shipment.Instructions())>0){
				Mv(shipment.Instructions(),content);
			}else {
				shipment.MG(content.q(),false);
			}
		}
		
		// The buffers are cleared between links so a missing link cannot reuse the previous href
		// or content.
		mediaType.Clear();
		href.Clear();
		content.Clear();
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='returnLabel']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='returnLabel']");
		
		if(avi.LK(path.q())){
			avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
		
			SendWithRetry(href,mediaType,content);
			// The return label follows the same rule using the shipment's Origin value and Z.
			if(Lv(shipment.Origin())>0){
				Mv(shipment.Origin(),content);
			}else {
				shipment.Z(content.q(),false);
			}
		}
		
		mediaType.Clear();
		href.Clear();
		content.Clear();
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='codRemittanceReturnLabel']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='codRemittanceReturnLabel']");
		
		if(avi.LK(path.q())){
			avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
		
			SendWithRetry(href,mediaType,content);
			// The COD return label uses the shipment's FC value and Fd.
			if(Lv(shipment.FC())>0){
				Mv(shipment.FC(),content);
			}else {
				shipment.Fd(content.q());
			}
		}
		
		mediaType.Clear();
		href.Clear();
		content.Clear();
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='codRemittanceLabel']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='codRemittanceLabel']");
		
		if(avi.LK(path.q())){
			avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
		
			SendWithRetry(href,mediaType,content);
			// This label goes to the class-level buffers rather than the shipment, so with several
			// shipments the last one read overwrites PrimaryLabel.
			if(ReferenceLabels.Length()>0){
				Mv(ReferenceLabels.q(),content);
			}else {
				PrimaryLabel.SetText(content.q());
			}
		}
		
		mediaType.Clear();
		href.Clear();
		content.Clear();
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='commercialInvoice']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='commercialInvoice']");
		
		if(avi.LK(path.q())){
			avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
		
			SendWithRetry(href,mediaType,content);
			
			if(ManifestLink.Length()>0){
				Mv(ManifestLink.q(),content);
			}else {
				// The invoice is copied as bytes rather than text, unlike the labels above.
				CommercialInvoice.SetBytes(content.GetBytes());
			}
		}
		
		// Pricing is read last and issues its own download.
		ReadShipmentPrice(index);
	}
	
	/// <summary>
	/// Fills the shipment's price fields. It downloads the price (contract) or receipt
	/// (non-contract) document into a separate HttpSession and reads five amounts from it, then
	/// totals priced options and adjustments into charges and discounts.
	/// </summary>
	protected internal void ReadShipmentPrice(int index){
		TextBuffer mediaType=new TextBuffer();
		TextBuffer href=new TextBuffer();
		TextBuffer path=new TextBuffer();
		TextBuffer content=new TextBuffer();
		
		ExportRecord shipment=(ExportRecord)Shipments.Z(index);
		
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-info/links/link[@rel='price']");
		else
			path.SetText("/non-contract-shipment-info/links/link[@rel='receipt']");
	    
	    if(avi.LK(path.q())){
	    	avi.LT(path.q());
			href.SetText(avi.Lq("href"));
			mediaType.SetText(avi.Lq("media-type"));
	    }
	    
	    // Parsing of the downloaded document is skipped when no price link was found; the option
	    // and adjustment totals below still run and pass zero totals to FormatDecimal when nothing
	    // matches.
	    if(href.Length()>0){
		    SendWithRetry(href,mediaType,content);
		    
			HttpSession priceXml=new HttpSession(null,new object());
			priceXml.EZ();
			priceXml.Ld(true);
			priceXml.LH(true);
			priceXml.LI(content.q());
			priceXml.LT("/");
				    
		    // The whole parsed document from Lu() is stored on the shipment before the individual
		    // amounts.
		    shipment.xM(priceXml.Lu());
	    
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/pre-tax-amount");
			else
				path.SetText("/non-contract-shipment-receipt/cc-receipt-details/base-amount");
				
			// Contract and non-contract documents name the amounts differently: the first is
			// pre-tax-amount versus base-amount, and the last is due-amount versus charge-amount.
			shipment.Fu(Mx(priceXml,path.q()));
			
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/gst-amount");
			else
				path.SetText("/non-contract-shipment-receipt/cc-receipt-details/gst-amount");
			
			shipment.Fr(Mx(priceXml,path.q()));
		
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/hst-amount");
			else
				path.SetText("/non-contract-shipment-receipt/cc-receipt-details/hst-amount");
				
			shipment.Fq(Mx(priceXml,path.q()));
			
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/pst-amount");
			else
				path.SetText("/non-contract-shipment-receipt/cc-receipt-details/pst-amount");
				
			shipment.Fv(Mx(priceXml,path.q()));
			
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/due-amount");
			else
				path.SetText("/non-contract-shipment-receipt/cc-receipt-details/charge-amount");
				
			shipment.FZ(Mx(priceXml,path.q()));
	    }
	    
		// Amounts are totalled as integers with the decimal point removed. Totals start at 0 and
		// position starts at 1 because the paths use one-based indexes.
		TextBuffer amount=new TextBuffer();
		TextBuffer discountText=new TextBuffer();
		TextBuffer chargeText=new TextBuffer();

		int discounts=0;
		int charges=0;
		int position=1;

		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-price/priced-options/priced-option[");
		else
			path.SetText("/non-contract-shipment-receipt/priced-options/priced-option[");
			
		path.AppendNumber(position);
		path.Append("]/option-price");
		
		// Loops over priced-option[1], [2] and onward while avi.LK finds the path. path is
		// borrowed to hold the raw amount text and rebuilt at the bottom, so the rebuild must stay
		// last.
		while(avi.LK(path.q())){
			amount.SetText(Fv(path.q()));
			path.SetText(amount.q());
			
			int dot=0;
			
			// Drops the point: for "12.34" dot is 2, amount is cropped to "12" and gets "34" from
			// the copy in path, giving 1234 added to charges.
			dot=amount.IndexOf(".");
			amount.Crop(0,dot);
			
			amount.Append(path.SubstringFrom(dot+1));
			charges+=amount.ToInt();
			
			position++;
			
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/priced-options/priced-option[");
			else
				path.SetText("/non-contract-shipment-receipt/priced-options/priced-option[");
			path.AppendNumber(position);
			path.Append("]/option-price");
		}
	
		position=1;
	
		if(Lv(Config.LZ())>0)
			path.SetText("/shipment-price/adjustments/adjustment[");
		else
			path.SetText("/non-contract-shipment-receipt/adjustments/adjustment[");
			
		path.AppendNumber(position);
		path.Append("]/adjustment-cost");
		
		// Adjustments are read the same way, but a value starting with "-" goes, after MH(1), into
		// discounts; others, such as "2.00" adding 200, go into charges.
		while(avi.LK(path.q())){
			amount.SetText(Fv(path.q()));
			path.SetText(amount.q());
			
			int dot=0;
			
			dot=amount.IndexOf(".");
			amount.Crop(0,dot);
			
			amount.Append(path.SubstringFrom(dot+1));
			
			if(amount.StartsWith("-")){
				amount.MH(1);
				discounts+=amount.ToInt();
			}else{
				charges+=amount.ToInt();
			}
			
			position++;
			
			if(Lv(Config.LZ())>0)
				path.SetText("/shipment-price/adjustments/adjustment[");
			else
				path.SetText("/non-contract-shipment-receipt/adjustments/adjustment[");
			path.AppendNumber(position);
			path.Append("]/adjustment-cost");
	    }
	    
		// Both totals go through FormatDecimal before being stored with xH and xd.
		FormatDecimal(discounts,discountText);
		FormatDecimal(charges,chargeText);
		shipment.xH(discountText.q());
		shipment.xd(chargeText.q());
	}
	
	/// <summary>
	/// Returns "" for every version below 6; from 6 on it maps 1 to PDF, 2 to ZPL and anything else
	/// to "".
	/// </summary>
	protected internal string ImageFormatName(int type){
		if(ShipmentVersion>=6){
			switch(type){
				case 0:
					return "";
				case 1:
					return "PDF";
				case 2:
					return "ZPL";
			}
			
			return "";
		}
		
		return "";	
	}
	
	/// <summary>
	/// Only 1 maps to 4x6; 0 and any unknown size give 8.5x11.
	/// </summary>
	protected internal string LabelSizeName(int size){
		switch(size){
			case 0:
				return "8.5x11";
			case 1:
				return "4x6";
		}
		return "8.5x11";
	}
	
	/// <summary>
	/// Only 1 gives CreditCard; every other value falls back to Account.
	/// </summary>
	protected internal string PaymentMethodName(int method){
		switch(method){
			case 0:
				return "Account";
			case 1:
				return "CreditCard";
		}
		return "Account";
	}
	
	/// <summary>
	/// 0 and unknown values give an empty code; 3 and 4 both give CHQ.
	/// </summary>
	protected internal string CodMethodName(int method){
		switch(method){
			case 0:
				return "";
			case 1:
				return "CSH";
			case 2:
				return "MOCC";
			case 3:
				return "CHQ";
			case 4:
				return "CHQ";
		}
		return "";
	}
	
  /// <summary>
  /// Restores request settings to defaults and then calls base.Reset. This method does not clear
  /// the receiver address and contact, the COD recipient, ExcludedShipments, D2poOfficeId or the
  /// label, link and invoice buffers.
  /// </summary>
  public override void Reset(){
  	GroupIds.Clear();
  	CodIncludePostage=false;
  	AuxiliaryText.Clear();
  	Mode=1;
  	SenderAddress.Clear();
  	SenderContact.ClearAll();
  	ReturnAddress.Clear();
  	ReturnContact.ClearAll();
  	ShowPackagingInstructions=false;
  	// Goes through SetImageType, which accepts 1.
  	SetImageType(1);
  	Shipments.Clear();
  	PaymentMethod=0;
  	ManifestArtifact.Clear();
  	Manifests.Clear();
  	ManifestDetailsLink.Clear();
  	Notifications.Clear();
  	RequestedShippingPoint.Clear();
  	avk=true;
  	ShipmentId.Clear();
  	Reserved.Clear();
  	LabelSize=0;
  	ShipmentVersion=2;
  	base.Reset();
  }
	
/// <summary>
/// Sends an HTTP DELETE for the shipment id to the configured base plus rs/, Config.Lw() twice and
/// shipment/, authenticated with Config.FE() and Config.FG(); returns 0 when no exception escapes.
/// </summary>
public int VoidShipment(string shipmentId){
	int result=0;
	
	RequestContext client=new RequestContext(this,new object());
	
	TextBuffer contentType=new TextBuffer();
	WriteShipmentContentType(contentType);
	client.SetAccept(contentType.q());
	
	client.SetTransferredDataLimit(0);
	client.SetAuthScheme(0);
	client.SetUserName(Config.FE());
	client.SetPassword(Config.FG());
	
	TextBuffer url=new TextBuffer();
	url.SetText(Config.FM());
	
	// A slash is added only when missing, so a base already ending in "/" does not get a doubled
	// one.
	if(!url.EndsWith("/"))
		url.Append("/");
	url.Append("rs/");
	url.Append(Config.Lw());
	url.Append("/");
	url.Append(Config.Lw());
	url.Append("/shipment/");

	url.Append(shipmentId);
	
	// Two error texts are rethrown as EngineException 527 with explanatory messages, chosen when
	// E(..., error.y(), n) gives 0; any other EngineException is rethrown unchanged.
	try{
		client.Delete(url.q());
	}catch(EngineException error){
		if(E("HTTP protocol error. 404",error.y(),24)==0)
			throw new EngineException(527,"The resource was not found so the shipment id is incorrect or the shipment has already been voided.");

		if(E("HTTP protocol error. 8064",error.y(),25)==0)
			throw new EngineException(527,"The shipment has been transmitted and cannot be voided.");
			
		throw error;
	}
	
	return result;
}

/// <summary>
/// Follows the link stored in the record at index in Manifests and keeps the manifest response in
/// RequestUrl, ResponseText and avi. It then downloads the artifact, parses the details document
/// and copies its fields onto the ScheduleRecord.
/// </summary>
public int ApplyManifestDetails(int index){
	int result=0;
	
	TextBuffer content=new TextBuffer();
	TextBuffer mediaType=new TextBuffer();
	TextBuffer href=new TextBuffer();
	
	ScheduleRecord manifest=(ScheduleRecord)Manifests.Z(index);
	
	href.SetText(manifest.GetComment());
	mediaType.SetText(manifest.GetReference());
	
	SendWithRetry(href,mediaType,content);
	
	base.RequestUrl.SetText(href.q());
	base.ResponseText.SetText(content.q());
	
	// The manifest document is loaded into avi because the artifact and details link lookups below
	// read from it.
	avi.EZ();
	avi.Ld(true);
	avi.LH(true);
	avi.LI(content.q());
	
	href.Clear();
	mediaType.Clear();
	content.Clear();
	
	if(avi.LK("/manifest/links/link[@rel='artifact']")){
		avi.LT("/manifest/links/link[@rel='artifact']");
		href.SetText(avi.Lq("href"));
		mediaType.SetText(avi.Lq("media-type"));
		
		SendWithRetry(href,mediaType,content);
		
		// A non-empty ManifestDetailsLink sends the artifact to Mv; otherwise its bytes are kept
		// in ManifestArtifact.
		if(ManifestDetailsLink.Length()>0){
			Mv(ManifestDetailsLink.q(),content);
		}else{
			ManifestArtifact.SetBytes(content.GetBytes());
		}
	}
	
	// Because of this clearing, content is empty when parsed below if there is no details link.
	href.Clear();
	mediaType.Clear();
	content.Clear();
	
	if(avi.LK("/manifest/links/link[@rel='details']")){
		avi.LT("/manifest/links/link[@rel='details']");	
		href.SetText(avi.Lq("href"));
		mediaType.SetText(avi.Lq("media-type"));
	
		SendWithRetry(href,mediaType,content);
	}
    
	// A separate HttpSession parses the details, so avi keeps the manifest document.
	HttpSession details=new HttpSession(null,new object());
	details.EZ();
	details.Ld(true);
	details.LH(true);
	details.LI(content.q());
	
	// Setter names do not match the XML fields (po-number goes to SetTaxCode, manifest-date to
	// SetEmail), so readers of ScheduleRecord must follow this mapping.
	manifest.SetTaxCode(Mx(details,"/manifest-details/po-number"));
	manifest.SetFax(Mx(details,"/manifest-details/final-shipping-point"));
	manifest.SetEndDate(Mx(details,"/manifest-details/shipping-point-name"));
	manifest.SetStartDate(Mx(details,"/manifest-details/shipping-point-id"));
	manifest.SetRecordId(Mx(details,"/manifest-details/mailed-by-customer"));
	manifest.SetRate(Mx(details,"/manifest-details/mailed-on-behalf-of"));
	manifest.SetAmount(Mx(details,"/manifest-details/paid-by-customer"));
	manifest.SetMobile(Mx(details,"/manifest-details/customer-ref"));
	manifest.SetEmail(Mx(details,"/manifest-details/manifest-date"));
	manifest.SetTier(Mx(details,"/manifest-details/manifest-time"));
	manifest.SetPhone(Mx(details,"/manifest-details/contract-id"));
	manifest.SetTown(Mx(details,"/manifest-details/cc-receipt-details/merchant-name"));
	manifest.SetPostcode(Mx(details,"/manifest-details/cc-receipt-details/merchant-url"));
	manifest.SetStreet(Mx(details,"/manifest-details/cc-receipt-details/name-on-card"));
	manifest.SetRegion(Mx(details,"/manifest-details/cc-receipt-details/auth-code"));
	manifest.SetDistrict(Mx(details,"/manifest-details/cc-receipt-details/auth-timestamp"));
	manifest.SetSourceName(Mx(details,"/manifest-details/manifest-pricing-info/base-cost"));
	manifest.SetCategory(Mx(details,"/manifest-details/manifest-pricing-info/automation-discount"));
	manifest.SetGroup(Mx(details,"/manifest-details/manifest-pricing-info/options-and-surcharges"));
	manifest.SetWebsite(Mx(details,"/manifest-details/manifest-pricing-info/gst"));
	manifest.SetNotes(Mx(details,"/manifest-details/manifest-pricing-info/hst"));
	manifest.SetUnit(Mx(details,"/manifest-details/manifest-pricing-info/pst"));
	manifest.SetStatus(Mx(details,"/manifest-details/manifest-pricing-info/total-due-cpc"));
	manifest.SetCounty(Mx(details,"/manifest-details/manifest-address/manifest-name"));
	manifest.SetAuxCode(Mx(details,"/manifest-details/manifest-address/address-line-1"));
	manifest.SetAuxTotal(Mx(details,"/manifest-details/manifest-address/address-line-2"));
	manifest.SetAuxKind(Mx(details,"/manifest-details/manifest-address/city"));
	manifest.SetAuxLabel(Mx(details,"/manifest-details/manifest-address/prov-state"));
	manifest.SetAuxNumber(Mx(details,"/manifest-details/manifest-address/country-code"));
	manifest.SetAuxFlag(Mx(details,"/manifest-details/manifest-address/postal-zip-code"));
	
	return result;
}

/// <summary>
/// Requests manifests between start and end, which are appended to the query as given, and rebuilds
/// Manifests from the link entries of the reply.
/// </summary>
public int FetchManifests(string start,string end){
	int result=0;
	
	TextBuffer url=new TextBuffer();
	
	url.SetText("rs/");
	url.Append(Config.Lw());
	url.Append("/");
	url.Append(Config.Lw());
	url.Append("/manifest?start=");
	url.Append(start);
	url.Append("&end=");
	url.Append(end);

	ExecuteGet(url.q());
	
	// base.CheckErrors runs before Manifests is cleared, so if it throws, the previous list
	// survives.
	base.CheckErrors();
	
	TextBuffer path=new TextBuffer();
	url.Clear();
	
	Manifests.Clear();
	
	// MM gives the count of link entries under /manifests/, and each index from 1 gets a record.
	// An empty record is still added when a path is missing, so list positions match the count.
	int count=MM("/manifests/","link");
	
	for(int i=1;i<=count;i++){
		ScheduleRecord manifest=new ScheduleRecord();
		
		path.SetText("/manifests/[");
		path.AppendNumber(i);
		path.Append("]");
		
		if(avi.LK(path.q())){
			avi.LT(path.q());
			manifest.SetComment(avi.Lq("href"));
			manifest.SetReference(avi.Lq("media-type"));
		}
		
		Manifests.Add(manifest);
	}
	
	return result;
}

/// <summary>
/// Posts a transmit-set document for the groups in GroupIds, using the return contact and address
/// as the manifest address. It then rebuilds Manifests from the reply's links for later
/// ApplyManifestDetails calls.
/// </summary>
public int TransmitShipments(){
	XmlRequestWriter writer=new XmlRequestWriter();
	TextBuffer buffer=new TextBuffer();
	int result=0;

	writer.Eq("transmit-set xmlns=\"http://www.canadapost.ca/ws/manifest-v3\"",true);
	
	writer.Eq("group-ids",true);
	buffer.SetText(GroupIds.q());
	int next=buffer.IndexOf(",");
	int previous=-1;
	
	// With no comma the whole GroupIds text, even an empty one, becomes one group-id.
	if(next<0){
			writer.K("group-id",GroupIds.q());
	}else{
		// Splits on commas: for "A,B,C", A and B come from crops between commas and C from
		// RemoveFirst after the last comma. Empty pieces, as in "A,,B", are skipped by the
		// previous+1<next test.
		while(next>=0){
		
			if(previous+1<next){
				buffer.Crop(previous+1,next);
				writer.Ev("group-id",buffer.q());
			}
			
			// The buffer is reloaded each round because Crop and RemoveFirst change it.
			buffer.SetText(GroupIds.q());
			previous=next;
			next=buffer.C(",",previous+1);
			
			if(next<0){
				buffer.RemoveFirst(previous+1);
				writer.K("group-id",buffer.q());
			}
				
		}
	}
	
	writer.xI("group-ids");
	
	writer.Ev("requested-shipping-point",RequestedShippingPoint.q());
	writer.Ev("detailed-manifests","true");
	writer.Ev("method-of-payment",PaymentMethodName(PaymentMethod));

	writer.Eq("manifest-address",true);
	
	// Manifest name, company and phone come from ReturnContact, and the address from
	// ReturnAddress, with the same getter pairing as WriteAddress.
	writer.Ev("manifest-name",ReturnContact.GetFullName());
	writer.K("manifest-company",ReturnContact.GetPhone());
	writer.K("phone-number",ReturnContact.GetCompany());

	
	writer.Eq("address-details",true);
	writer.K("address-line-1",ReturnAddress.GetStreet());
	writer.Ev("address-line-2",ReturnAddress.GetUnit());
	writer.K("city",ReturnAddress.GetCity());
	writer.K("prov-state",ReturnAddress.GetProvince());
	writer.Ev("country-code",ReturnAddress.GetCountry());
	writer.K("postal-zip-code",ReturnAddress.GetPostalCode());
	writer.xI("address-details");
	
	writer.xI("manifest-address");
	
	// Excluded shipments are split exactly like group ids, and the element is left out entirely
	// when the list is empty.
	if(ExcludedShipments.Length()>0){
		writer.Eq("excluded-shipments",true);
		buffer.SetText(ExcludedShipments.q());
		
		next=buffer.IndexOf(",");
		previous=-1;
		
		if(next<0){
			writer.K("shipment-id",ExcludedShipments.q());
		}else{
			while(next>=0){
			
				if(previous+1<next){
					buffer.Crop(previous+1,next);
					writer.Ev("shipment-id",buffer.q());
				}
				
				buffer.SetText(ExcludedShipments.q());
				previous=next;
				next=buffer.C(",",previous+1);
				
				if(next<0){
					buffer.RemoveFirst(previous+1);
					writer.K("shipment-id",buffer.q());
				}
					
			}
		}
		
		writer.xI("excluded-shipments");
	}
	
	writer.xI("transmit-set");
	
	TextBuffer url=new TextBuffer();
	
	// Accept and content type are set to the manifest media type before the POST.
	SetAccept("application/vnd.cpc.manifest-v3+xml");
	SetContentType("application/vnd.cpc.manifest-v3+xml");
	
	url.SetText("rs/");
	url.Append(Config.Lw());
	url.Append("/");
	url.Append(Config.Lw());
	url.Append("/manifest");

	ExecutePost(url.q(),writer.q());
	
	base.CheckErrors();
	
	// The reply is read as in FetchManifests, replacing any earlier list.
	Manifests.Clear();
	
	int count=MM("/manifests/","link");
	
	for(int i=1;i<=count;i++){
		ScheduleRecord manifest=new ScheduleRecord();
		
		buffer.SetText("/manifests/[");
		buffer.AppendNumber(i);
		buffer.Append("]");
		
		if(avi.LK(buffer.q())){
			avi.LT(buffer.q());
			manifest.SetComment(avi.Lq("href"));
			manifest.SetReference(avi.Lq("media-type"));
		}
		
		Manifests.Add(manifest);
	}
	
	return result;
}

/// <summary>
/// Builds the shipment media type from ShipmentVersion, so version 2 gives
/// application/vnd.cpc.shipment-v2+xml; always returns 0.
/// </summary>
protected internal int WriteShipmentContentType(TextBuffer contentType){
	int result=0;
	
	contentType.SetText("application/vnd.cpc.shipment-v");
	contentType.AppendNumber(ShipmentVersion);
	contentType.Append("+xml");
	
	return result;
}

/// <summary>
/// Versions below 3 get the bare namespace; from 3 up, "-v" plus the version is appended, so 8 adds
/// "-v8".
/// </summary>
protected internal int WriteShipmentNamespace(TextBuffer ns){
	int result=0;
	
	ns.SetText("http://www.canadapost.ca/ws/shipment");
	
	if(ShipmentVersion>=3)
		ns.Append("-v"+ShipmentVersion);
		
	return result;
}

/// <summary>
/// When option.y() is true the current value is returned as text; otherwise the value from the
/// reader is stored and "" is returned. Names not listed here go to base.ProcessOption.
/// </summary>
protected internal override string ProcessOption(FieldReader option){
	// The per-shipment options index Shipments by option.v() and return "" when option.y() is
	// false, so they cannot be set.
	if(option.A("CanadaGstAmount"))
		return option.y() ? ((ExportRecord)Shipments.Z(option.v())).ConsigneeName() : "";
	else if(option.A("CanadaHstAmount"))
		return option.y() ? ((ExportRecord)Shipments.Z(option.v())).FL() : "";
	else if(option.A("CanadaPstAmount"))
		return option.y() ? ((ExportRecord)Shipments.Z(option.v())).FF() : "";		
	else if(option.A("CODIncludePostage")){
		if(option.y())
			return ""+GetCodIncludePostage();
		SetCodIncludePostage(option.I());
		return "";
	}else if(option.A("CODRecipientAddress1")){
		if(option.y())
			return CodRecipient.GetStreet();
		CodRecipient.SetStreet(option.d());
		return "";
	}else if(option.A("CODRecipientAddress2")){
		if(option.y())
			return CodRecipient.GetUnit();
		CodRecipient.SetUnit(option.d());
		return "";
	}else if(option.A("CODRecipientCity")){
		if(option.y())
			return CodRecipient.GetCity();
		CodRecipient.SetCity(option.d());
		return "";
	}else if(option.A("CODRecipientCompany")){
		if(option.y())
			return CodRecipientContact.GetPhone();
		CodRecipientContact.SetPhone(option.d());
		return "";
	}else if(option.A("CODRecipientName")){
		// Setting CODRecipientName stores the value as the first name, while reading returns
		// GetFullName.
		if(option.y())
			return CodRecipientContact.GetFullName();
		CodRecipientContact.SetFirstName(option.d());
		return "";
	}else if(option.A("CODRecipientPhone")){
		if(option.y())
			return CodRecipientContact.GetCompany();
		CodRecipientContact.SetCompany(option.d());
		return "";
	}else if(option.A("CODRecipientProvince")){
		if(option.y())
			return CodRecipient.GetProvince();
		CodRecipient.SetProvince(option.d());
		return "";
	}else if(option.A("CODRecipientPostalCode")){
		if(option.y())
			return CodRecipient.GetPostalCode();
		CodRecipient.SetPostalCode(option.d());
		return "";
	}else if(option.A("ExcludedShipments")){
		if(option.y())
			return ExcludedShipments.q();
		ExcludedShipments.SetText(option.d());
		return "";
	}else if(option.A("PackageReturnTrackingNumber"))
		return option.y() ? ((ExportRecord)Shipments.Z(option.v())).TransportMode() : "";
	else if(option.A("ShowPackagingInstructions")){
		if(option.y())
			return ""+ShowPackagingInstructions;
		ShowPackagingInstructions=option.I();
		return "";
	}else if(option.A("LabelSize")){
		if(option.y())
			return ""+GetLabelSize();
		SetLabelSize(option.K());
		return "";
	}else if(option.A("LabelImageType")){
		if(option.y())
			return ""+GetImageType();
		// Goes through SetImageType, so values outside 0..2 throw.
		SetImageType(option.K());
		return "";
	}else if(option.A("ShipmentVersion")){
		if(option.y())
			return ""+ShipmentVersion;
		// Stored without a range check; it changes the content type, namespace and image-format
		// mapping used afterwards.
		ShipmentVersion=option.K();
		return "";
	}else if(option.A("D2POOfficeID")){
		if(option.y())
			return GetD2poOfficeId();
		SetD2poOfficeId(option.d());
		return "";
	}
		
	return base.ProcessOption(option);
}
}
}
