/*
 * Builds a SOAP rate request from the current shipment state, sends it, and checks the reply.
 * IsCertify drives the whole run: it requires at least one package, lets GetClientAccount reject
 * or adjust the service mode and packaging, writes the XML envelope through the inherited writer
 * helpers, then sends it and raises EngineException on a fault or an error result. GetOptionValue
 * exposes payor, freight-account and per-item freight settings by property name and defers any
 * other name to the base class. The freightItems list is shared: GetOptionValue fills it,
 * ResetRequest empties it, and IsCertify writes it into the request.
 */
using System;
using System.Text;
namespace MimeCore{
/// <summary>
/// Adds freight-item storage, rate-request assembly and notification forwarding on top of
/// RateReplyXmlWriter.
/// </summary>
internal sealed class RateRequestBuilder2:RateReplyXmlWriter{
    //This instance variable will hold a reference to the 
    // Notification Event (if a component is passed in).

   internal IRateErrorNotifier notifier;

   /// <summary>
   /// Holds CommodityItem entries. Only the FreightItemCount branch of GetOptionValue adds to it,
   /// ResetRequest clears it, and IsCertify passes it to WriteBasicFreightItems.
   /// </summary>
   protected internal ObjectList freightItems=new ObjectList();
    /// <summary>
    /// Keeps the component as the notifier when it has the right type, then resets the request so
    /// it starts from base defaults with no freight items.
    /// </summary>
    public RateRequestBuilder2(object component,object context):base(component,context) {
        if(component is IRateErrorNotifier) {
          notifier=(IRateErrorNotifier)component;
        }
        try{
          this.ResetRequest();
        }catch(EngineException){
        }
    }
   /// <summary>
   /// Checks and adjusts ShipmentMode and the first package's FilingType before they are written
   /// into the request. It throws 528 for combinations it rejects and otherwise reports each change
   /// through OnNotificationText.
   /// </summary>
   protected internal void GetClientAccount(){
    // Rejects the request when both I() checks against "US" return zero and ShipmentMode is any of
    // 20 through 25.
    if((this.I(this.Sender.FE(),"US")==0)&&(this.I(this.Recipient.FE(),"US")==0)&&((this.ShipmentMode==21)||(this.ShipmentMode==24)||(this.ShipmentMode==22)||(this.ShipmentMode==20)||(this.ShipmentMode==23)||(this.ShipmentMode==25))) {
      throw new EngineException(528,"The selected service type is not valid for U.S. domestic shipments.");
    }
    // Only the first package from packages.Z(0) is checked and changed here; later packages are
    // left as they are.
    ExportRecord package=(ExportRecord)this.packages.Z(0);
    // This branch runs first because it may switch ShipmentMode to 16. The check at the next mode
    // test then sees 16, and because this branch has already set the packaging to 31, it adds no
    // second message.
    if((this.specialServiceFlags&FlagValues.aum)!=0) {
      if(this.ShipmentMode!=16) {
        this.ShipmentMode=16;
        // SetText starts notificationText over, while the later steps Append to it. A notice
        // raised here is therefore sent again, together with any packaging notice that follows.
        this.notificationText.SetText("HD special service you selected is available for Ground Home Delivery Premium service type only. Service type was automatically changed to Ground Home Delivery type. \r\n");
        this.OnNotificationText(this.notificationText.q());
      }
      if(!this.Recipient.Fu()) {
        throw new EngineException(528,"Ground Home Delivery must be designated as residential delivery.");
      }
      // Reached only after the mode has been forced to 16 and the recipient check has passed.
      // FilingType 31 is the single packaging value this method accepts under these conditions.
      if(package.FilingType()!=31) {
        package.xG(31);
        this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Ground Home Delivery. ");
        this.OnNotificationText(this.notificationText.q());
      }
    }
    // Modes 15 and 16 also force FilingType 31, even when the aum flag is not set.
    if((this.ShipmentMode==15||this.ShipmentMode==16)&&package.FilingType()!=31) {
      package.xG(31);
      this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for FedEx Ground. \r\n");
      this.OnNotificationText(this.notificationText.q());
    }
    // With the O special-service flag set, the packaging is forced to 31 whatever the mode is.
    if((((this.specialServiceFlags&FlagValues.O)!=0))&&package.FilingType()!=31) {
      package.xG(31);
      this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Dry Ice shipment(s). \r\n");
      this.OnNotificationText(this.notificationText.q());
    }
   }
   /// <summary>
   /// Clears freightItems before running the base reset, so a reused instance does not carry items
   /// into the next request.
   /// </summary>
   public override void ResetRequest() {
    this.freightItems.Clear();
    base.ResetRequest();
   }
   /// <summary>
   /// Performs the rate call despite its name. It validates, writes the whole RateRequest document
   /// in the element order below, sends it, and converts faults or empty results into
   /// EngineException.
   /// </summary>
   public void IsCertify() {
    XmlRequestWriter request=new XmlRequestWriter();
    int i;
    if(this.packages.H()==0) {
      throw new EngineException(530,"Please add and specify at least one package before calling GetRates method.");
    }
    // Must run before any element is written, because it can change ShipmentMode and the first
    // package's FilingType, which ServiceType and PackagingType then take as their values.
    this.GetClientAccount();
    // A non-empty hubId forces ShipmentMode 26. This overrides anything GetClientAccount set and
    // also causes WriteSmartPostDetail to be called further down.
    if(this.hubId.Length()>0) {
      this.ShipmentMode=26;
    }
    ExportRecord firstPackage=(ExportRecord)this.packages.Z(0);
    TextBuffer rateNamespace=new TextBuffer();
    // The namespace is the fixed prefix followed by ApiVersion. The same version text is then
    // written as Major, with Intermediate and Minor fixed at 0.
    rateNamespace.Append("http://fedex.com/ws/rate/v");
    rateNamespace.Append(this.ApiVersion.q());
    this.WriteSoapEnvelopeStart(request,"RateRequest",rateNamespace.q());
    this.WriteWebAuthenticationDetail(request);
    request.n("<TransactionDetail>\r\n");
    request.Ev("CustomerTransactionId",(this.CustomerTransactionId.Length()>0)?this.GetNotificationText():"test rates");
    request.n("</TransactionDetail>\r\n<Version>\r\n<ServiceId>crs</ServiceId>\r\n<Major>");
    request.n(this.ApiVersion.q());
    request.n("</Major>\r\n");
    request.n("<Intermediate>0</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
    request.n("<ReturnTransitAndCommit>true</ReturnTransitAndCommit>\r\n");
    request.n("<RequestedShipment>\r\n");
    this.WriteTimestamp(request,"ShipTimestamp",false);
    request.Ev("DropoffType",((FedExShipRequest)this).ReferenceTypeName(this.GetResponseXml()));
    request.Ev("ServiceType",this.ContactTypeName(this.ShipmentMode));
    request.Ev("PackagingType",this.StateCodeName(firstPackage.FilingType()));
    request.n("<TotalWeight>\r\n");
    request.K("Units",((FedExShipRequest)this).GetWeightUnit(),true);
    request.K("Value",((FedExShipRequest)this).GetApiVersion(),true);
    request.n("</TotalWeight>\r\n");
    request.n("<TotalInsuredValue>\r\n");
    request.K("Currency",this.CurrencyCode.q(),true);
    request.n("Amount",this.DeclaredValue,true);
    request.n("</TotalInsuredValue>\r\n");
    request.Ev("PreferredCurrency",this.CurrencyCode.q());
    request.n("<Shipper>\r\n");
    this.WriteAddress(request,this.Sender,"Address");
    request.n("</Shipper>\r\n<Recipient>\r\n");
    this.WriteAddress(request,this.Recipient,"Address");
    request.n("</Recipient>\r\n");
    this.WriteShippingChargesPayment(request);
    // The SpecialServicesRequested element is always opened and closed. Its contents come only
    // from the helpers and from the auw flag branch, so it may be written empty.
    request.n("<SpecialServicesRequested>\r\n");
    this.WriteSpecialServiceTypes(request);
    this.WriteCodDetail(request);
    // When the auw flag is set, a fixed return-shipment block is added with label type
    // PRINT_RETURN_LABEL and reason "Return".
    if(((this.specialServiceFlags&FlagValues.auw)!=0)) {
      request.n("<ReturnShipmentDetail>\r\n");
      request.n("<ReturnType>PRINT_RETURN_LABEL</ReturnType>\r\n");
      request.n("<Rma>\r\n<Reason>Return</Reason>\r\n</Rma>\r\n");
      request.n("</ReturnShipmentDetail>\r\n");
    }
    this.WriteDryIceDetail(request);
    this.WriteHomeDeliveryPremiumDetail(request);
    this.WriteFreightGuaranteeDetail(request);
    request.n("</SpecialServicesRequested>\r\n");
    this.WriteBasicFreightItems(request,this.ShipmentMode,this.freightItems);
    if(this.hubId.Length()>0) {
      this.WriteSmartPostDetail(request);
    }
    // The second argument to FormatNumber is true when FF of ApiVersion is 16 or more.
    request.Ev("RateRequestTypes",this.FormatNumber(this.GetWeightUnit(),(((LicenseChecker)this).FF(this.ApiVersion.q())>=16)));
    request.T("PackageCount",this.packages.H(),true);
    // Writes one RequestedPackageLineItem for each package index, starting at 0, after the
    // PackageCount element.
    for(i=0;i<this.packages.H();i++){
      this.WriteRequestedPackageLineItem(request,i);
    }
    request.n("</RequestedShipment>");
    this.WriteSoapEnvelopeEnd(request,"RateRequest");
    if(this.packages.H()==0) {
      throw new EngineException(530,"Please add and specify at least one package before calling GetRates method.");
    }
    // These per-package weight checks run after the XML has been built but before anything is
    // sent. A failure raises 528 and no network call is made.
    if(this.ShipmentMode!=0) {
      for(i=1;i<this.packages.H();i++){
        ExportRecord package=(ExportRecord)this.packages.Z(i);
        if(((LicenseChecker)this).Lv(package.DefaultFormat())==0) {
          throw new EngineException(528,"In a MPS request, package weight is required to be provided for each package contained in the shipment being rated.");
        }
      }
    }
    this.SendRequest(request.q());
    // The fault path passed to ThrowIfFault depends on useSoap, so the fault element is searched
    // for in the layout that matches the reply format.
    this.ThrowIfFault(((FedExShipRequest)this).useSoap?"/Envelope/Body/Fault/":"/soapenv:Fault/");
    if(TraceLog.LK(this.GetPackageCount())) {
      this.ParseNotifications(this.GetPackageCount());
      this.ValidateRequest();
    }
    // A reply with no RateReplies entries is an error only when resultBuffer has text. That text
    // becomes the message of EngineException 527.
    if(((this.RateReplies.H()==0)&&this.resultBuffer.Length()>0)) {
      throw new EngineException(527,this.resultBuffer.q());
    }
  }
  /// <summary>
  /// Handles each named property the same way: when field.y() holds, the branch returns a value
  /// from Payor, freightAccount or the selected freight item. Otherwise it passes field.d() or
  /// field.K() to the matching setter and ends at the empty-string return. Numeric values are
  /// turned into strings with StringBuilder.Append.
  /// </summary>
  protected internal override string GetOptionValue(FieldReader field) {
    if((field.A("PayorAccountNumber"))) {
      if((field.y())) {
        return this.Payor.FM();
      }
      else{
        this.Payor.Fu(field.d());
      }
    }
    else if((field.A("PayorName"))) {
      if((field.y())) {
        return this.Payor.Fr();
      }
      else{
        this.Payor.FI(field.d());
      }
    }
    else if((field.A("PayorAddress1"))) {
      if((field.y())) {
        return this.Payor.Fx();
      }
      else{
        this.Payor.Fy(field.d());
      }
    }
    else if((field.A("PayorAddress2"))) {
      if((field.y())) {
        return this.Payor.FC();
      }
      else{
        this.Payor.FH(field.d());
      }
    }
    else if((field.A("PayorCity"))) {
      if((field.y())) {
        return this.Payor.FO();
      }
      else{
        this.Payor.Fd(field.d());
      }
    }
    else if((field.A("PayorState"))) {
      if((field.y())) {
        return this.Payor.Fu();
      }
      else{
        this.Payor.Fb(field.d());
      }
    }
    else if((field.A("PayorZipCode"))) {
      if((field.y())) {
        return this.Payor.FF();
      }
      else{
        this.Payor.Fv(field.d());
      }
    }
    else if((field.A("PayorCountryCode"))) {
      if((field.y())) {
        return this.Payor.FE();
      }
      else{
        this.Payor.Fr(field.d());
      }
    }
    else if((field.A("FreightAccountNumber"))) {
      if((field.y())) {
        return this.freightAccount.FE();
      }
      else{
        this.freightAccount.Fu(field.d());
      }
    }
    else if((field.A("FreightClientDiscountPercent"))) {
      if((field.y())) {
        return this.freightAccount.FL();
      }
      else{
        this.freightAccount.Fr(field.d());
      }
    }
    else if((field.A("FreightCollectTermsType"))) {
      if((field.y())) {
        // FreightCollectTermsType and the other integer-valued freight settings take their input
        // from field.K(), not field.d().
        return new StringBuilder("").Append(this.freightAccount.FF()).ToString();
      }
      else{
        this.freightAccount.Fq(field.K());
      }
    }
    else if((field.A("FreightComment"))) {
      if((field.y())) {
        return this.freightAccount.Fx();
      }
      else{
        this.freightAccount.Fv(field.d());
      }
    }
    else if((field.A("FreightDeclaredValue"))) {
      if((field.y())) {
        return this.freightAccount.FO();
      }
      else{
        this.freightAccount.FH(field.d());
      }
    }
    else if((field.A("FreightDeclaredValueUnits"))) {
      if((field.y())) {
        return this.freightAccount.Fu();
      }
      else{
        this.freightAccount.Fd(field.d());
      }
    }
    else if((field.A("FreightHazardousMaterialsOfferor"))) {
      if((field.y())) {
        return this.freightAccount.Fq();
      }
      else{
        this.freightAccount.FI(field.d());
      }
    }
    else if((field.A("FreightLiabilityCoverageAmount"))) {
      if((field.y())) {
        return this.freightAccount.Fv();
      }
      else{
        this.freightAccount.FK(field.d());
      }
    }
    else if((field.A("FreightLiabilityCoverageType"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.Fy()).ToString();
      }
      else{
        this.freightAccount.Fn(field.K());
      }
    }
    else if((field.A("FreightPalletWeight"))) {
      if((field.y())) {
        return this.freightAccount.FH();
      }
      else{
        this.freightAccount.FT(field.d());
      }
    }
    else if((field.A("FreightRole"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.Fd()).ToString();
      }
      else{
        this.freightAccount.Fj(field.K());
      }
    }
    else if((field.A("FreightShipmentLength"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.Fb()).ToString();
      }
      else{
        this.freightAccount.FA(field.K());
      }
    }
    else if((field.A("FreightShipmentWidth"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.FI()).ToString();
      }
      else{
        this.freightAccount.FS(field.K());
      }
    }
    else if((field.A("FreightShipmentHeight"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.FK()).ToString();
      }
      else{
        this.freightAccount.FP(field.K());
      }
    }
    else if((field.A("FreightTotalHandlingUnits"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightAccount.Fn()).ToString();
      }
      else{
        this.freightAccount.Fw(field.K());
      }
    }
    else if((field.A("FreightBillingPersonName"))) {
      if((field.y())) {
        return this.freightAccount.FT();
      }
      else{
        this.freightAccount.FZ(field.d());
      }
    }
    else if((field.A("FreightBillingCompanyName"))) {
      if((field.y())) {
        return this.freightAccount.Fj();
      }
      else{
        this.freightAccount.xG(field.d());
      }
    }
    else if((field.A("FreightBillingPhone"))) {
      if((field.y())) {
        return this.freightAccount.FA();
      }
      else{
        this.freightAccount.xM(field.d());
      }
    }
    else if((field.A("FreightBillingFax"))) {
      if((field.y())) {
        return this.freightAccount.FS();
      }
      else{
        this.freightAccount.xE(field.d());
      }
    }
    else if((field.A("FreightBillingEmail"))) {
      if((field.y())) {
        return this.freightAccount.FP();
      }
      else{
        this.freightAccount.xL(field.d());
      }
    }
    else if((field.A("FreightBillingAddress1"))) {
      if((field.y())) {
        return this.freightAccount.Fw();
      }
      else{
        this.freightAccount.xF(field.d());
      }
    }
    else if((field.A("FreightBillingAddress2"))) {
      if((field.y())) {
        return this.freightAccount.FZ();
      }
      else{
        this.freightAccount.xx(field.d());
      }
    }
    else if((field.A("FreightBillingCity"))) {
      if((field.y())) {
        return this.freightAccount.xG();
      }
      else{
        this.freightAccount.xC(field.d());
      }
    }
    else if((field.A("FreightBillingState"))) {
      if((field.y())) {
        return this.freightAccount.xM();
      }
      else{
        this.freightAccount.xO(field.d());
      }
    }
    else if((field.A("FreightBillingCountryCode"))) {
      if((field.y())) {
        return this.freightAccount.xE();
      }
      else{
        this.freightAccount.xu(field.d());
      }
    }
    else if((field.A("FreightBillingZipCode"))) {
      if((field.y())) {
        return this.freightAccount.xL();
      }
      else{
        this.freightAccount.xr(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingAccountNumber"))) {
      if((field.y())) {
        return this.freightAccount.xF();
      }
      else{
        this.freightAccount.xq(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingPersonName"))) {
      if((field.y())) {
        return this.freightAccount.xx();
      }
      else{
        this.freightAccount.xv(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingCompanyName"))) {
      if((field.y())) {
        return this.freightAccount.xC();
      }
      else{
        this.freightAccount.xy(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingStreetAddress"))) {
      if((field.y())) {
        return this.freightAccount.xO();
      }
      else{
        this.freightAccount.xH(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingCity"))) {
      if((field.y())) {
        return this.freightAccount.xu();
      }
      else{
        this.freightAccount.xd(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingState"))) {
      if((field.y())) {
        return this.freightAccount.xr();
      }
      else{
        this.freightAccount.xb(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingCountryCode"))) {
      if((field.y())) {
        return this.freightAccount.xq();
      }
      else{
        this.freightAccount.xI(field.d());
      }
    }
    else if((field.A("FreightAlternateBillingZipCode"))) {
      if((field.y())) {
        return this.freightAccount.xv();
      }
      else{
        this.freightAccount.xK(field.d());
      }
    }
    else if((field.A("FreightItemCount"))) {
      if((field.y())) {
        return new StringBuilder("").Append(this.freightItems.H()).ToString();
      }
      int current=this.freightItems.H();
      int requested=field.K();
      if(current>requested) {
        this.freightItems.A(field.K());
      }
      else{
        for(int n=requested;n>current;n--){
          CommodityItem item=new CommodityItem();
          this.freightItems.Add(item);
        }
      }
    }
    else if((field.A("FreightItemClass"))) {
      if((field.y())) {
        return ((CommodityItem)this.freightItems.Z(field.v())).GetCommodityCode();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetCommodityCode(field.d());
      }
    }
    else if((field.A("FreightItemPackagingType"))) {
      // Reads and writes the item's ItemCount property.
      if((field.y())) {
        return new StringBuilder("").Append(((CommodityItem)this.freightItems.Z(field.v())).GetItemCount()).ToString();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetItemCount(field.K());
      }
    }
    else if((field.A("FreightItemDescription"))) {
      if((field.y())) {
        return ((CommodityItem)this.freightItems.Z(field.v())).GetDescription();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetDescription(field.d());
      }
    }
    else if((field.A("FreightItemWeight"))) {
      if((field.y())) {
        return ((CommodityItem)this.freightItems.Z(field.v())).GetUnitWeight();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetUnitWeight(field.d());
      }
    }
    else if((field.A("FreightItemLength"))) {
      // The length, height, width and volume names map to HsCodeCount, Priority, SequenceNumber
      // and ImporterReference in turn; code that reads these values must use the same mapping.
      if((field.y())) {
        return new StringBuilder("").Append(((CommodityItem)this.freightItems.Z(field.v())).GetHsCodeCount()).ToString();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetHsCodeCount(field.K());
      }
    }
    else if((field.A("FreightItemHeight"))) {
      if((field.y())) {
        return new StringBuilder("").Append(((CommodityItem)this.freightItems.Z(field.v())).GetPriority()).ToString();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetPriority(field.K());
      }
    }
    else if((field.A("FreightItemWidth"))) {
      if((field.y())) {
        return new StringBuilder("").Append(((CommodityItem)this.freightItems.Z(field.v())).GetSequenceNumber()).ToString();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetSequenceNumber(field.K());
      }
    }
    else if((field.A("FreightItemVolume"))) {
      if((field.y())) {
        return new StringBuilder("").Append(((CommodityItem)this.freightItems.Z(field.v())).GetImporterReference()).ToString();
      }
      else{
        ((CommodityItem)this.freightItems.Z(field.v())).SetImporterReference(field.d());
      }
    }
    else{
    // Any property name not matched above goes to the base class, and its result is returned as
    // is.
    return base.GetOptionValue(field);
    }
    return "";
  }
  /// <summary>
  /// Sends a message only when mt is null and a notifier was captured in the constructor; in every
  /// other case the message is dropped.
  /// </summary>
  public override void OnNotificationText(string message) {
    if(this.mt==null && this.notifier!=null) {
      this.notifier.FireNotification(message);
    }
  }
}
}
