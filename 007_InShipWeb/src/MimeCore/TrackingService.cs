using System;
using System.Windows.Forms;
using System.Web;

namespace MimeCore{
internal sealed class TrackingService : UpsRequest {
public static string GetServiceLabel(int index){return CodeTables.GetDeliveryTypeCode(index);}
public static string GetDestinationLabel(int index){return CodeTables.GetReturnTypeCode(index);}
protected internal ObjectList Activities = new ObjectList();

private CodeList statusMessages = new CodeList();
private CodeList referenceNumbers = new CodeList();
private CodeList rescheduledDates = new CodeList();
private CodeList rescheduledTimes = new CodeList();
private CodeList returnAddresses1 = new CodeList();
private CodeList returnAddresses2 = new CodeList();
private CodeList returnAddresses3 = new CodeList();
private CodeList returnCities = new CodeList();
private CodeList returnCountryCodes = new CodeList();
private CodeList returnStates = new CodeList();
private CodeList returnZipCodes = new CodeList();
private CodeList signedForByNames = new CodeList();
private CodeList signatureImages = new CodeList();
private CodeList signatureFiles = new CodeList();
private CodeList podImages = new CodeList();
private CodeList podFiles = new CodeList();
private CodeList trackingNumbers = new CodeList();
private CodeList packageWeights = new CodeList();

private CodeList bookmarks = new CodeList();

private TextBuffer shipmentIdentificationNumber = new TextBuffer();
private TextBuffer requestOption = new TextBuffer();
private TextBuffer serviceDescription = new TextBuffer();
private TextBuffer scheduledDeliveryDate = new TextBuffer();
private TextBuffer scheduledDeliveryTime = new TextBuffer();
private TextBuffer pickupDate = new TextBuffer();
private TextBuffer endDate = new TextBuffer();
private TextBuffer beginDate = new TextBuffer();
private TextBuffer referenceNumber = new TextBuffer();
private TextBuffer shipperNumber = new TextBuffer();
private TextBuffer shipmentWeight = new TextBuffer();
private TextBuffer signatureRequired = new TextBuffer();

private int identifierType = 0;
private int packageCount = 0;
private int packageIndex = 0;
private int shipmentCount = 0;
private int shipmentIndex = 0;
private int bookmarkIndex = -1;
private int shipmentType = 0;

internal TextBuffer signatureBuffer = new TextBuffer();

internal TextBuffer podBuffer = new TextBuffer();

public TrackingService(object owner, object host) : base(owner, host) {
  try {
    Reset();
  }
  catch (EngineException) {
  }
}

public ObjectList GetPackages(){return Activities;}

public int GetBillToAddress(){return identifierType;}

public string GetShipFromAddress(){return shipmentIdentificationNumber.q();}

public int GetShipToAddress(){return packageCount;}

public int GetCredentials(){return packageIndex;}

public string IsCertified(){return statusMessages.Lr(packageIndex);}

public string GetRawPayload(){return referenceNumbers.Lr(packageIndex);}

public string GetAccessLicense(){return rescheduledDates.Lr(packageIndex);}

public string GetCodAmount(){return rescheduledTimes.Lr(packageIndex);}

public string GetCodFundsCode(){return returnAddresses1.Lr(packageIndex);}

public string GetCurrencyCode(){return returnAddresses2.Lr(packageIndex);}

public string ShouldIncludeDetails(){return returnCities.Lr(packageIndex);}

public string GetResponseXml(){return returnCountryCodes.Lr(packageIndex);}

public string GetRequestXml(){return returnStates.Lr(packageIndex);}

public string GetPickupType(){return returnZipCodes.Lr(packageIndex);}

public string GetShipToName(){return signedForByNames.Lr(packageIndex);}

public string GetShipToCity(){return signatureFiles.Lr(packageIndex);}

public string GetShipToState(){return podFiles.Lr(packageIndex);}

public string GetShipToPostalCode(){return trackingNumbers.Lr(packageIndex);}

public string GetShipToCountry(){return packageWeights.Lr(packageIndex);}

public string GetShipToPhone(){return scheduledDeliveryDate.q();}

public string GetShipFromName(){return scheduledDeliveryTime.q();}

public string GetShipFromCity(){return serviceDescription.q();}

public string GetShipFromState(){return pickupDate.q();}

public string GetShipFromPostalCode(){return endDate.q();}

public string GetShipFromCountry(){return beginDate.q();}

public string GetShipFromPhone(){return referenceNumber.q();}

public string GetServiceOption(){return shipperNumber.q();}

public string GetSpecialServices(){return shipmentWeight.q();}

public string GetContainerLabel(int packageNumber) {
  signatureRequired.Clear();
  signatureRequired.SetText(GetPackageValue("/PackageServiceOptions/SignatureRequired/Code", packageNumber));
  signatureRequired.Trim();
  if (I(signatureRequired.q(), "A") == 0) {
    signatureRequired.SetText("Adult Signature Required");
  }
  else if (I(signatureRequired.q(), "S") == 0) {
    signatureRequired.SetText("Signature Required");
  }
  return signatureRequired.q();
}

public byte[] GetAccessLicenseNumber() {signatureBuffer.SetText(signatureImages.Lr(packageIndex)); return signatureBuffer.GetBytes();}

public byte[] GetPassword() {podBuffer.SetText(podImages.Lr(packageIndex)); return podBuffer.GetBytes();}

public void SetSignatureFile(string fileName) {
  signatureBuffer.SetText(signatureImages.Lr(packageIndex));
  signatureBuffer.DecodeIfBase64();
  Mv(fileName, signatureBuffer);
  signatureFiles.I(packageIndex, fileName);
}

public void SetPodFile(string fileName) {
  podBuffer.SetText(podImages.Lr(packageIndex));
  podBuffer.DecodeIfBase64();
  Mv(fileName, podBuffer);
  podFiles.I(packageIndex, fileName);
}

public void GetRegionLabel(int type) {
  if (type < 0 || type >= 4) {
    throw new EngineException(528, "Identifier Type is invalid.");
  }
  identifierType = type;
}

public void GetTypeLabel(int index) {
  packageIndex = index;
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]/");
  LoadActivities(path);
}

public void SetEndDate(string value) {endDate.SetText(value);}

public void SetBeginDate(string value) {beginDate.SetText(value);}

public void SetShipperNumber(string value) {shipperNumber.SetText(value);}

private string GetResponseRoot() {
  if (UseSoap) {
    return "/Envelope/Body/TrackResponse/";
  }
  else {
    return "/TrackResponse/";
  }
}

private void LoadShipFromAddress() {
  if (UseSoap) {
    TextBuffer path = new TextBuffer();
    path.SetText(GetResponseRoot());
    path.Append("Shipment[");
    path.AppendNumber(shipmentIndex + 1);
    path.Append("]");
    int address = FindResponseIndex(path.q(), "ShipmentAddress", "01") - 1;
    ShipFromAddress.FC(S(path.q(), address, "/Address/AddressLine[1]"));
    ShipFromAddress.FO(S(path.q(), address, "/Address/AddressLine[2]"));
    ShipFromAddress.Fr(S(path.q(), address, "/Address/City"));
    ShipFromAddress.Fv(S(path.q(), address, "/Address/StateProvinceCode"));
    ShipFromAddress.Fy(S(path.q(), address, "/Address/PostalCode"));
    ShipFromAddress.Fq(S(path.q(), address, "/Address/CountryCode"));
  }
  else {
    ShipFromAddress.FC(GetShipmentValue("/Shipper/Address/AddressLine1"));
    ShipFromAddress.FO(GetShipmentValue("/Shipper/Address/AddressLine2"));
    ShipFromAddress.Fr(GetShipmentValue("/Shipper/Address/City"));
    ShipFromAddress.Fv(GetShipmentValue("/Shipper/Address/StateProvinceCode"));
    ShipFromAddress.Fy(GetShipmentValue("/Shipper/Address/PostalCode"));
    ShipFromAddress.Fq(GetShipmentValue("/Shipper/Address/CountryCode"));
  }
}

private void LoadShipToAddress() {
  if (UseSoap) {
    TextBuffer path = new TextBuffer();
    path.SetText(GetResponseRoot());
    path.Append("Shipment[");
    path.AppendNumber(shipmentIndex + 1);
    path.Append("]");
    int address = FindResponseIndex(path.q(), "ShipmentAddress", "02") - 1;
    ShipToAddress.FC(S(path.q(), address, "/Address/AddressLine[1]"));
    ShipToAddress.FO(S(path.q(), address, "/Address/AddressLine[2]"));
    ShipToAddress.Fr(S(path.q(), address, "/Address/City"));
    ShipToAddress.Fv(S(path.q(), address, "/Address/StateProvinceCode"));
    ShipToAddress.Fy(S(path.q(), address, "/Address/PostalCode"));
    ShipToAddress.Fq(S(path.q(), address, "/Address/CountryCode"));
  }
  else {
    ShipToAddress.FC(GetShipmentValue("/ShipTo/Address/AddressLine1"));
    ShipToAddress.FO(GetShipmentValue("/ShipTo/Address/AddressLine2"));
    ShipToAddress.Fr(GetShipmentValue("/ShipTo/Address/City"));
    ShipToAddress.Fv(GetShipmentValue("/ShipTo/Address/StateProvinceCode"));
    ShipToAddress.Fy(GetShipmentValue("/ShipTo/Address/PostalCode"));
    ShipToAddress.Fq(GetShipmentValue("/ShipTo/Address/CountryCode"));
  }
}

private string GetShipmentValue(string field) {
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]");
  return MO(path.q(), field);
}

private string GetPackageValue(string field, int packageNumber) {
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]/");
  return S(path.q(), T(path.q(), "Package", packageNumber + 1) - 1, field);
}

private string GetReferenceValue(string field, int referenceIndex, int packageNumber) {
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]/");
  int package = T(path.q(), "Package", packageNumber + 1);
  TraceLog.LT(path.q());
  TextBuffer trace = new TextBuffer();
  trace.SetText("[");
  trace.AppendNumber(package);
  trace.Append("]");
  TraceLog.LT(trace.q());
  return j(path.q(), package - 1, d(path.q(), package, "ReferenceNumber", referenceIndex + 1) - 1, field);
}

private string GetActivityValue(string field, int activity, int packageNumber) {
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]/");
  int package = T(path.q(), "Package", packageNumber + 1);
  TraceLog.LT(path.q());
  TextBuffer trace = new TextBuffer();
  trace.SetText("[");
  trace.AppendNumber(package);
  trace.Append("]");
  TraceLog.LT(trace.q());
  return j(path.q(), package - 1, d(path.q(), package, "Activity", activity + 1) - 1, field);
}

private void LoadPackages(TextBuffer path) {
  packageCount = MM(path.q(), "Package");
  statusMessages.Ly(packageCount);
  referenceNumbers.Ly(packageCount);
  rescheduledDates.Ly(packageCount);
  rescheduledTimes.Ly(packageCount);
  returnAddresses1.Ly(packageCount);
  returnAddresses2.Ly(packageCount);
  returnAddresses3.Ly(packageCount);
  returnCities.Ly(packageCount);
  returnCountryCodes.Ly(packageCount);
  returnStates.Ly(packageCount);
  returnZipCodes.Ly(packageCount);
  signedForByNames.Ly(packageCount);
  signatureImages.Ly(packageCount);
  signatureFiles.Ly(packageCount);
  podImages.Ly(packageCount);
  podFiles.Ly(packageCount);
  trackingNumbers.Ly(packageCount);
  packageWeights.Ly(packageCount);
  int i = 0;
  while (i < packageCount) {
    if (Lv(GetPackageValue("/Message/Description", i)) == 0) {
      if (I(GetPackageValue("/Message/Code", i), "01") == 0) {
        statusMessages.I(i, "On Time: Your package is in the UPS system and is On-Time with a scheduled delivery date.");
      }
      else if (I(GetPackageValue("/Message/Code", i), "02") == 0) {
        statusMessages.I(i, "Rescheduled: Your package is in the UPS system and has a rescheduled delivery date.");
      }
      else if (I(GetPackageValue("/Message/Code", i), "03") == 0) {
        statusMessages.I(i, "Returned: Your package has been returned to shipper.");
      }
    }
    else {
      statusMessages.I(i, GetPackageValue("/Message/Description", i));
    }
    if (UseSoap) {
      int package = T(path.q(), "Package", i + 1) - 1;
      int address = FindResponseIndex(path.q(), "PackageAddress", "04");
      rescheduledDates.I(i, FormatDate(GetPackageValue("/DeliveryDetail/Date", i)));
      rescheduledTimes.I(i, FormatTime(GetPackageValue("/DeliveryDetail/Time", i)));
      returnAddresses1.I(i, K(path.q(), package, address, "/Address/AddressLine[1]"));
      returnAddresses2.I(i, K(path.q(), package, address, "/Address/AddressLine[2]"));
      returnAddresses3.I(i, K(path.q(), package, address, "/Address/AddressLine[3]"));
      returnCities.I(i, K(path.q(), package, address, "/Address/City"));
      returnCountryCodes.I(i, K(path.q(), package, address, "/Address/CountryCode"));
      returnStates.I(i, K(path.q(), package, address, "/Address/StateProvinceCode"));
      returnZipCodes.I(i, K(path.q(), package, address, "/Address/PostalCode"));
      int current = T(path.q(), "Package", i + 1) - 1;
      int activity = d(path.q(), current, "Activity", 1) - 1;
      int signatureDocument = FindIndexInPath(path.q(), current + 1, activity + 1, "Document", "01") - 1;
      int podDocument = FindIndexInPath(path.q(), current + 1, activity + 1, "Document", "02") - 1;
      signatureImages.I(i, r(path.q(), current, activity, signatureDocument, "/Content"));
      podImages.I(i, r(path.q(), current, activity, podDocument, "/Content"));
    }
    else {
      rescheduledDates.I(i, FormatDate(GetPackageValue("/RescheduledDeliveryDate", i)));
      rescheduledTimes.I(i, FormatTime(GetPackageValue("/RescheduledDeliveryTime", i)));
      returnAddresses1.I(i, GetPackageValue("/ReturnTo/Address/AddressLine1", i));
      returnAddresses2.I(i, GetPackageValue("/ReturnTo/Address/AddressLine2", i));
      returnAddresses3.I(i, GetPackageValue("/ReturnTo/Address/AddressLine3", i));
      returnCities.I(i, GetPackageValue("/ReturnTo/Address/City", i));
      returnCountryCodes.I(i, GetPackageValue("/ReturnTo/Address/CountryCode", i));
      returnStates.I(i, GetPackageValue("/ReturnTo/Address/StateProvinceCode", i));
      returnZipCodes.I(i, GetPackageValue("/ReturnTo/Address/PostalCode", i));
      signatureImages.I(i, GetActivityValue("/ActivityLocation/SignatureImage/GraphicImage", 0, i));
      podImages.I(i, GetActivityValue("/ActivityLocation/PODLetter/HTMLImage", 0, i));
    }
    signedForByNames.I(i, GetActivityValue("/ActivityLocation/SignedForByName", 0, i));
    trackingNumbers.I(i, GetPackageValue("/TrackingNumber", i));
    packageWeights.I(i, GetPackageValue("/PackageWeight/Weight", i));
    TextBuffer packagePath = new TextBuffer();
    packagePath.SetText(path.q());
    packagePath.Append("Package");
    int referenceCount = MM(packagePath.q(), "ReferenceNumber");
    TextBuffer references = new TextBuffer();
    int k = 0;
    while (k < referenceCount) {
      references.Append(GetReferenceValue("/Value", k, i));
      if (k < referenceCount - 1) {
        references.Append(", ");
      }
      k++;
    }
    referenceNumbers.I(i, references.q());
    i++;
  }
}

private void LoadActivities(TextBuffer path) {
  int package = 0, activity = 0, packageOffset = 0;
  int first = T(path.q(), "Package", GetCredentials() + 1) + 1;
  int count = K(path.q(), "Activity", first - 1);
  Activities.Clear();
  int i = 0;
  while (i < count) {
    package = T(path.q(), "Package", GetCredentials() + 1);
    packageOffset = package - 1;
    TraceLog.LT(path.q());
    TextBuffer trace = new TextBuffer();
    trace.SetText("[");
    trace.AppendNumber(package);
    trace.Append("]");
    TraceLog.LT(trace.q());
    activity = d(path.q(), package, "Activity", i + 1) - 1;
    RequestRecord record = new RequestRecord();
    record.SetQuery(FormatDate(j(path.q(), packageOffset, activity, "/Date")));
    record.SetBoundary(FormatTime(j(path.q(), packageOffset, activity, "/Time")));
    record.SetReferer(j(path.q(), packageOffset, activity, "/ActivityLocation/Description"));
    record.SetCharset(j(path.q(), packageOffset, activity, (UseSoap ? "/Status/Description" : "/Status/StatusType/Description")));
    record.SetNonce(j(path.q(), packageOffset, activity, (UseSoap ? "/Status/Code" : "/Status/StatusType/Code")));
    record.SetUsername(j(path.q(), packageOffset, activity, (UseSoap ? "/ActivityLocation/Address/AddressLine[1]" : "/ActivityLocation/Address/AddressLine1")));
    record.SetPassword(j(path.q(), packageOffset, activity, (UseSoap ? "/ActivityLocation/Address/AddressLine[2]" : "/ActivityLocation/Address/AddressLine2")));
    record.SetHost(j(path.q(), packageOffset, activity, "/ActivityLocation/Address/City"));
    record.SetCookie(j(path.q(), packageOffset, activity, "/ActivityLocation/Address/StateProvinceCode"));
    record.SetPath(j(path.q(), packageOffset, activity, "/ActivityLocation/Address/CountryCode"));
    record.SetRealm(j(path.q(), packageOffset, activity, "/ActivityLocation/Address/PostalCode"));
    Activities.Add(record);
    i++;
  }
}

public override void Reset() {
  base.Reset();
  identifierType = 0;
  shipmentIdentificationNumber.Clear();
  requestOption.SetText("Activity");
  shipmentIndex = shipmentCount = packageIndex = packageCount = 0;
  statusMessages.ES();
  referenceNumbers.ES();
  rescheduledDates.ES();
  rescheduledTimes.ES();
  returnAddresses1.ES();
  returnAddresses2.ES();
  returnAddresses3.ES();
  returnCities.ES();
  returnCountryCodes.ES();
  returnStates.ES();
  returnZipCodes.ES();
  signedForByNames.ES();
  signatureImages.ES();
  signatureFiles.ES();
  podImages.ES();
  podFiles.ES();
  trackingNumbers.ES();
  packageWeights.ES();
  serviceDescription.Clear();
  scheduledDeliveryDate.Clear();
  scheduledDeliveryTime.Clear();
  pickupDate.Clear();
  endDate.Clear();
  beginDate.Clear();
  bookmarks.ES();
  referenceNumber.Clear();
  shipperNumber.Clear();
  Activities.Clear();
  shipmentWeight.Clear();
  shipmentType = 0;
}

public void GetServiceCode(string inquiry) {
  XmlRequestWriter request = new XmlRequestWriter();
  WriteRequestHeader(request, "TrackRequest", "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0");
  request.n("<TransactionReference>\r\n");
  request.n("<CustomerContext>Track</CustomerContext>\r\n");
  request.n("</TransactionReference>\r\n");
  request.n((UseSoap ? "" : "<RequestAction>Track</RequestAction>\r\n"));
  request.n("<RequestOption>");
  request.n(requestOption.q());
  request.n("</RequestOption>\r\n");
  request.n("</Request>\r\n");
  WriteInquiry(request, inquiry);
  request.n("<IncludeFreight>02</IncludeFreight>\r\n");
  WriteRequestFooter(request, "TrackRequest");
  ProcessRequest(request.q());
  ParseErrors((UseSoap ? "/Envelope/Body/Fault/detail/Errors/" : "/TrackResponse/Response/"));
  shipmentCount = MM(GetResponseRoot(), "Shipment");
  bookmarks.Ly(shipmentCount);
  int i = 0;
  while (i < shipmentCount) {
    bookmarks.I(i, S(GetResponseRoot(), T(GetResponseRoot(), "Shipment", i + 1) - 1, "/CandidateBookmark"));
    i++;
  }
  shipmentIndex = 0;
  bookmarkIndex = -1;
  LoadShipment();
}

private void LoadShipment() {
  TextBuffer path = new TextBuffer();
  path.SetText(GetResponseRoot());
  path.Append("Shipment[");
  path.AppendNumber(shipmentIndex + 1);
  path.Append("]/");
  shipperNumber.SetText(GetShipmentValue((UseSoap ? "/ShipperNumber" : "/Shipper/ShipperNumber")));
  LoadShipFromAddress();
  LoadShipToAddress();
  WeightUnit.SetText(GetShipmentValue("/ShipmentWeight/UnitOfMeasurement/Code"));
  if (Lv(GetWeightUnit()) == 0) {
    WeightUnit.SetText(GetPackageValue("/PackageWeight/UnitOfMeasurement/Code", 0));
  }
  LoadActivities(path);
  LoadPackages(path);
  serviceDescription.SetText(GetShipmentValue("/Service/Description"));
  pickupDate.SetText(FormatDate(GetShipmentValue("/PickupDate")));
  if (UseSoap) {
    int detail = FindResponseIndex(path.q(), "DeliveryDetail", "03");
    scheduledDeliveryDate.SetText(FormatDate(S(path.q(), detail, "/Date")));
    scheduledDeliveryTime.SetText(FormatTime(S(path.q(), detail, "/Time")));
  }
  else {
    scheduledDeliveryDate.SetText(FormatDate(GetShipmentValue("/ScheduledDeliveryDate")));
    scheduledDeliveryTime.SetText(FormatTime(GetShipmentValue("/ScheduledDeliveryTime")));
  }
  shipmentWeight.SetText(GetShipmentValue("/ShipmentWeight/Weight"));
  shipmentIdentificationNumber.SetText(GetShipmentValue((UseSoap ? "/InquiryNumber/Value" : "/ShipmentIdentificationNumber")));
  referenceNumber.SetText(GetShipmentValue("/ReferenceNumber/Value"));
}

private void WriteInquiry(XmlRequestWriter request, string inquiry) {
  if (UseSoap) {
    if (GetBillToAddress() != 2) {
      request.Ev("InquiryNumber", inquiry);
      request.Ev("TrackingOption", GetServiceLabel(GetBillToAddress()));
    }
    if (bookmarkIndex >= 0) {
      request.Ev("CandidateBookMark", bookmarks.Lr(bookmarkIndex));
    }
    if (GetBillToAddress() == 2) {
      request.n("<ReferenceNumber>\r\n");
      request.Ev("Value", inquiry);
      request.n("</ReferenceNumber>\r\n");
      if (Lv(GetShipFromCountry()) > 0) {
        request.n("<PickupDateRange>\r\n");
        request.K("BeginDate", GetShipFromCountry(), true);
        request.K("EndDate", GetShipFromPostalCode(), true);
        request.n("</PickupDateRange>\r\n");
      }
      if (Lv(GetServiceOption()) != 0) {
        request.K("ShipperNumber", GetServiceOption(), true);
      }
      if (Lv(ShipFromAddress.FF()) > 0) {
        request.n("<ShipFrom>\r\n");
        request.n("<Address>\r\n");
        request.Ev("PostalCode", ShipFromAddress.FF());
        request.Ev("CountryCode", ShipFromAddress.FE());
        request.n("</Address>\r\n");
        request.n("</ShipFrom>\r\n");
      }
      if (Lv(ShipToAddress.FF()) > 0) {
        request.n("<ShipTo>\r\n");
        request.n("<Address>\r\n");
        request.Ev("PostalCode", ShipToAddress.FF());
        request.Ev("CountryCode", ShipToAddress.FE());
        request.n("</Address>\r\n");
        request.n("</ShipTo>\r\n");
      }
    }
  }
  else {
    if (GetBillToAddress() == 0) {
      request.K("TrackingNumber", inquiry, true);
    }
    if (GetBillToAddress() == 1) {
      request.K("ShipmentIdentificationNumber", inquiry, true);
    }
    if (bookmarkIndex >= 0) {
      request.Ev("CandidateBookMark", bookmarks.Lr(bookmarkIndex));
    }
    if (GetBillToAddress() == 2) {
      request.n("<ReferenceNumber>\r\n");
      request.K("Value", inquiry, true);
      request.n("</ReferenceNumber>\r\n");
    }
    if (Lv(GetShipFromCountry()) > 0) {
      request.n("<PickupDateRange>\r\n");
      request.K("BeginDate", GetShipFromCountry(), true);
      request.K("EndDate", GetShipFromPostalCode(), true);
      request.n("</PickupDateRange>\r\n");
    }
    if (Lv(GetServiceOption()) != 0) {
      request.K("ShipperNumber", GetServiceOption(), true);
    }
    if (Lv(ShipToAddress.FF()) > 0) {
      request.K("DestinationPostalCode", ShipToAddress.FF(), true);
      request.K("DestinationCountryCode", ShipToAddress.FE(), true);
    }
  }
  request.n("<ShipmentType>\r\n");
  request.Ev("Code", GetDestinationLabel(shipmentType));
  request.n("</ShipmentType>\r\n");
}

protected internal override string Resolve(FieldReader field) {
  if (field.A("PackageReturnAddress1")) {
    if (field.y()) {
      return GetCodFundsCode();
    }
  }
  else if (field.A("PackageReturnAddress2")) {
    if (field.y()) {
      return GetCurrencyCode();
    }
  }
  else if (field.A("PackageReturnCity")) {
    if (field.y()) {
      return ShouldIncludeDetails();
    }
  }
  else if (field.A("PackageReturnState")) {
    if (field.y()) {
      return GetRequestXml();
    }
  }
  else if (field.A("PackageReturnCountryCode")) {
    if (field.y()) {
      return GetResponseXml();
    }
  }
  else if (field.A("PackageReturnZipCode")) {
    if (field.y()) {
      return GetPickupType();
    }
  }
  else if (field.A("PackageRescheduledDeliveryDate")) {
    if (field.y()) {
      return GetAccessLicense();
    }
  }
  else if (field.A("PackageRescheduledDeliveryTime")) {
    if (field.y()) {
      return GetCodAmount();
    }
  }
  else if (field.A("PackageSignature")) {
    if (field.y()) {
      return TextHelper.BytesToString(GetAccessLicenseNumber());
    }
  }
  else if (field.A("PackagePOD")) {
    if (field.y()) {
      return TextHelper.BytesToString(GetPassword());
    }
  }
  else if (field.A("PackagePODFile")) {
    if (field.y()) {
      return GetShipToState();
    }
    SetPodFile(field.d());
  }
  else if (field.A("PackageSignatureFile")) {
    if (field.y()) {
      return GetShipToCity();
    }
    SetSignatureFile(field.d());
  }
  else if (field.A("WeightUnit")) {
    if (field.y()) {
      return GetWeightUnit();
    }
  }
  else if (field.A("ShipmentCount")) {
    if (field.y()) {
      return LicenseChecker.Fr(shipmentCount);
    }
  }
  else if (field.A("ShipmentIndex")) {
    if (field.y()) {
      return LicenseChecker.Fr(shipmentIndex);
    }
    shipmentIndex = field.K();
    LoadShipment();
  }
  else if (field.A("ShipmentBookmarkIndex")) {
    if (field.y()) {
      if (bookmarkIndex < 0) {
        return "";
      }
      return LicenseChecker.Fr(bookmarkIndex);
    }
    bookmarkIndex = field.K();
    LoadShipment();
  }
  else if (field.A("ShipmentBookmark")) {
    if (field.y()) {
      if (shipmentIndex == -1) {
        return "";
      }
      return bookmarks.Lr(shipmentIndex);
    }
  }
  else if (field.A("RequestOption")) {
    if (field.y()) {
      return requestOption.q();
    }
    requestOption.SetText(field.b());
  }
  else {
    if (field.A("SignatureRequired") && field.y()) {
      return GetContainerLabel(field.v());
    }
    if (field.A("EventStatusCode") && field.y()) {
      return ((RequestRecord)Activities.Z(field.v())).GetNonce();
    }
    return base.Resolve(field);
  }
  return "";
}

}
}
