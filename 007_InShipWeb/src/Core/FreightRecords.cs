// The FedEx freight settings the rate engine keeps in its records, under the names RateRequestBuilder2 and the FedEx
// request writer use (Config "Payor*" on the payor address, "Freight*" on the freight account record).
namespace MimeCore {
  internal sealed partial class PostalAddress {
    private string payorAccountNumber = "";
    public string FM() { return payorAccountNumber; }
    public void Fu(string value) { payorAccountNumber = value ?? ""; }
    private string payorName = "";
    public string Fr() { return payorName; }
    public void FI(string value) { payorName = value ?? ""; }
    private string payorAddress1 = "";
    public string Fx() { return payorAddress1; }
    public void Fy(string value) { payorAddress1 = value ?? ""; }
    private string payorAddress2 = "";
    public string FC() { return payorAddress2; }
    public void FH(string value) { payorAddress2 = value ?? ""; }
    private string payorCity = "";
    public string FO() { return payorCity; }
    public void Fd(string value) { payorCity = value ?? ""; }
    private string payorState = "";
    public string Fu() { return payorState; }
    public void Fb(string value) { payorState = value ?? ""; }
    private string payorZipCode = "";
    public string FF() { return payorZipCode; }
    public void Fv(string value) { payorZipCode = value ?? ""; }
    private string payorCountryCode = "";
    public string FE() { return payorCountryCode; }
    public void Fr(string value) { payorCountryCode = value ?? ""; }
  }

  internal sealed partial class TrackingRecord {
    private string freightAccountNumber = "";
    public string FE() { return freightAccountNumber; }
    public void Fu(string value) { freightAccountNumber = value ?? ""; }
    private string freightClientDiscountPercent = "";
    public string FL() { return freightClientDiscountPercent; }
    public void Fr(string value) { freightClientDiscountPercent = value ?? ""; }
    private int freightCollectTermsType;
    public int FF() { return freightCollectTermsType; }
    public void Fq(int value) { freightCollectTermsType = value; }
    private string freightComment = "";
    public string Fx() { return freightComment; }
    public void Fv(string value) { freightComment = value ?? ""; }
    private string freightDeclaredValue = "";
    public string FO() { return freightDeclaredValue; }
    public void FH(string value) { freightDeclaredValue = value ?? ""; }
    private string freightDeclaredValueUnits = "";
    public string Fu() { return freightDeclaredValueUnits; }
    public void Fd(string value) { freightDeclaredValueUnits = value ?? ""; }
    private string freightHazardousMaterialsOfferor = "";
    public string Fq() { return freightHazardousMaterialsOfferor; }
    public void FI(string value) { freightHazardousMaterialsOfferor = value ?? ""; }
    private string freightLiabilityCoverageAmount = "";
    public string Fv() { return freightLiabilityCoverageAmount; }
    public void FK(string value) { freightLiabilityCoverageAmount = value ?? ""; }
    private int freightLiabilityCoverageType;
    public int Fy() { return freightLiabilityCoverageType; }
    public void Fn(int value) { freightLiabilityCoverageType = value; }
    private string freightPalletWeight = "";
    public string FH() { return freightPalletWeight; }
    public void FT(string value) { freightPalletWeight = value ?? ""; }
    private int freightRole;
    public int Fd() { return freightRole; }
    public void Fj(int value) { freightRole = value; }
    private int freightShipmentLength;
    public int Fb() { return freightShipmentLength; }
    public void FA(int value) { freightShipmentLength = value; }
    private int freightShipmentWidth;
    public int FI() { return freightShipmentWidth; }
    public void FS(int value) { freightShipmentWidth = value; }
    private int freightShipmentHeight;
    public int FK() { return freightShipmentHeight; }
    public void FP(int value) { freightShipmentHeight = value; }
    private int freightTotalHandlingUnits;
    public int Fn() { return freightTotalHandlingUnits; }
    public void Fw(int value) { freightTotalHandlingUnits = value; }
    private string freightBillingPersonName = "";
    public string FT() { return freightBillingPersonName; }
    public void FZ(string value) { freightBillingPersonName = value ?? ""; }
    private string freightBillingCompanyName = "";
    public string Fj() { return freightBillingCompanyName; }
    public void xG(string value) { freightBillingCompanyName = value ?? ""; }
    private string freightBillingPhone = "";
    public string FA() { return freightBillingPhone; }
    public void xM(string value) { freightBillingPhone = value ?? ""; }
    private string freightBillingFax = "";
    public string FS() { return freightBillingFax; }
    public void xE(string value) { freightBillingFax = value ?? ""; }
    private string freightBillingEmail = "";
    public string FP() { return freightBillingEmail; }
    public void xL(string value) { freightBillingEmail = value ?? ""; }
    private string freightBillingAddress1 = "";
    public string Fw() { return freightBillingAddress1; }
    public void xF(string value) { freightBillingAddress1 = value ?? ""; }
    private string freightBillingAddress2 = "";
    public string FZ() { return freightBillingAddress2; }
    public void xx(string value) { freightBillingAddress2 = value ?? ""; }
    private string freightBillingCity = "";
    public string xG() { return freightBillingCity; }
    public void xC(string value) { freightBillingCity = value ?? ""; }
    private string freightBillingState = "";
    public string xM() { return freightBillingState; }
    public void xO(string value) { freightBillingState = value ?? ""; }
    private string freightBillingCountryCode = "";
    public string xE() { return freightBillingCountryCode; }
    public void xu(string value) { freightBillingCountryCode = value ?? ""; }
    private string freightBillingZipCode = "";
    public string xL() { return freightBillingZipCode; }
    public void xr(string value) { freightBillingZipCode = value ?? ""; }
    private string freightAlternateBillingAccountNumber = "";
    public string xF() { return freightAlternateBillingAccountNumber; }
    public void xq(string value) { freightAlternateBillingAccountNumber = value ?? ""; }
    private string freightAlternateBillingPersonName = "";
    public string xx() { return freightAlternateBillingPersonName; }
    public void xv(string value) { freightAlternateBillingPersonName = value ?? ""; }
    private string freightAlternateBillingCompanyName = "";
    public string xC() { return freightAlternateBillingCompanyName; }
    public void xy(string value) { freightAlternateBillingCompanyName = value ?? ""; }
    private string freightAlternateBillingStreetAddress = "";
    public string xO() { return freightAlternateBillingStreetAddress; }
    public void xH(string value) { freightAlternateBillingStreetAddress = value ?? ""; }
    private string freightAlternateBillingCity = "";
    public string xu() { return freightAlternateBillingCity; }
    public void xd(string value) { freightAlternateBillingCity = value ?? ""; }
    private string freightAlternateBillingState = "";
    public string xr() { return freightAlternateBillingState; }
    public void xb(string value) { freightAlternateBillingState = value ?? ""; }
    private string freightAlternateBillingCountryCode = "";
    public string xq() { return freightAlternateBillingCountryCode; }
    public void xI(string value) { freightAlternateBillingCountryCode = value ?? ""; }
    private string freightAlternateBillingZipCode = "";
    public string xv() { return freightAlternateBillingZipCode; }
    public void xK(string value) { freightAlternateBillingZipCode = value ?? ""; }
  }
}
