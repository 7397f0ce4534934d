// The FedEx freight settings the rate engine keeps in its records, under the names RateRequestBuilder2 and the FedEx
// request writer use (Config "Payor*" on the payor address, "Freight*" on the freight account record), and the get_/set_
// names the public PayorDetail uses.
namespace MimeCore {
  // the payor: the FedEx engine's names and PayorDetail's get_/set_ names, on the fields PayorDetail reads
  internal partial class PostalAddress {
    public string FM() { return TaxId(); }
    public void Fu(string value) { SetTaxId(value); }
    public string get_AccountNumber() { return TaxId(); }
    public void set_AccountNumber(string value) { SetTaxId(value); }
    public string Fr() { return Company(); }
    public void FI(string value) { SetCompany(value); }
    public string get_Name() { return Company(); }
    public void set_Name(string value) { SetCompany(value); }
    public string Fx() { return City(); }
    public void Fy(string value) { SetCity(value); }
    public void set_Address1(string value) { SetCity(value); }
    public string FC() { return State(); }
    public void FH(string value) { SetState(value); }
    public void set_Address2(string value) { SetState(value); }
    public string FO() { return PostalCode(); }
    public void Fd(string value) { SetPostalCode(value); }
    public void set_City(string value) { SetPostalCode(value); }
    public string Fu() { return Name(); }
    public void Fb(string value) { SetName(value); }
    public void set_State(string value) { SetName(value); }
    public string FF() { return Street(); }
    public void Fv(string value) { SetStreet(value); }
    public void set_ZipCode(string value) { SetStreet(value); }
    public string FE() { return Country(); }
    public void Fr(string value) { SetCountry(value); }
    public void set_CountryCode(string value) { SetCountry(value); }
    public void set_PayorType(int value) { SetCode(value); }
    // the UPS label engine's names (the payor's account number, cleared on Reset)
    public string AccountNumber() { return TaxId(); }
    public void SetAccountNumber(string value) { SetTaxId(value); }
    public void Clear() { Reset(); }
    public void Fv() { Reset(); }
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
