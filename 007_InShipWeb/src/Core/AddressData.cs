// Own engine record (missing from the tree): a postal address as the carrier engines read and write it.
// The engines use the obfuscated accessors (FE country, FF postal code, FL state, FM city, LZ/Lw street lines, Fu
// residential); the public AddressDetail the readable ones. AddressFlags bit 2 = residential (as 002 sets it).
namespace MimeCore {
  using System;

  internal class AddressData : ICloneable {
    public const int ResidentialFlag = 2;
    private string address1 = "", address2 = "", city = "", state = "", zipCode = "", countryCode = "US";
    private int addressFlags;

    public AddressData() { }

    public string GetAddress1() { return address1; }
    public void SetAddress1(string v) { address1 = v ?? ""; }
    public string GetAddress2() { return address2; }
    public void SetAddress2(string v) { address2 = v ?? ""; }
    public string GetCity() { return city; }
    public void SetCity(string v) { city = v ?? ""; }
    public string GetState() { return state; }
    public void SetState(string v) { state = v ?? ""; }
    public string GetZipCode() { return zipCode; }
    public void SetZipCode(string v) { zipCode = v ?? ""; }
    public string GetCountryCode() { return countryCode; }
    public void SetCountryCode(string v) { countryCode = v ?? ""; }
    public int GetAddressFlags() { return addressFlags; }
    public void SetAddressFlags(int v) { addressFlags = v; }
    public bool IsResidential() { return (addressFlags & ResidentialFlag) != 0; }
    // a PO box address (the USPS label's ToPOBoxFlag)
    public const int PoBoxFlag = 8;
    public bool FO() { return (addressFlags & PoBoxFlag) != 0; }
    // a FedEx location's address (LocationDetail: street, city, state, country, ZIP)
    public string GetCode() { return address1; }
    public void SetCode(string v) { SetAddress1(v); }
    public string GetPartOne() { return city; }
    public void SetPartOne(string v) { SetCity(v); }
    public string GetPartTwo() { return state; }
    public void SetPartTwo(string v) { SetState(v); }
    public string GetPartThree() { return countryCode; }
    public void SetPartThree(string v) { SetCountryCode(v); }
    public string GetPartFour() { return zipCode; }
    public void SetPartFour(string v) { SetZipCode(v); }
    // ZIP+4 parts of a US zip code ("12345-6789")
    public string GetZip5() { return zipCode.Length > 5 ? zipCode.Substring(0, 5) : zipCode; }
    public string GetZip4() { int i = zipCode.IndexOf('-'); return i >= 0 ? zipCode.Substring(i + 1) : (zipCode.Length == 9 ? zipCode.Substring(5) : ""); }

    // engine names
    public string LZ() { return address1; }
    public string Lw() { return address2; }
    public string FM() { return city; }
    public string FL() { return state; }
    public string FF() { return zipCode; }
    public string FE() { return countryCode; }
    public bool Fu() { return IsResidential(); }
    public void FH(bool residential) { addressFlags = residential ? addressFlags | ResidentialFlag : addressFlags & ~ResidentialFlag; }
    public string ZipCode() { return zipCode; }
    public string PostalCode() { return zipCode; }
    public string CountryCode() { return countryCode; }
    public void Fr(string v) { SetCity(v); }
    public void Fv(string v) { SetState(v); }
    public void Fq(string v) { SetCountryCode(v); }
    public void Fy(string v) { SetZipCode(v); }
    public void FC(string v) { SetAddress1(v); }
    public void FO(string v) { SetAddress2(v); }
    // ZIP+4 parts as the UPS address validation request sends them
    public string Fx() { return GetZip5(); }
    public string FC() { return GetZip4(); }
    // a country code is set
    public bool Fr() { return countryCode.Length > 0; }
    // clears the address (country back to US)
    public void Fq() { Reset(); }
    public void Clear() { Reset(); }
    public void Reset() { address1 = address2 = city = state = zipCode = ""; countryCode = "US"; addressFlags = 0; }

    public object Clone() { return MemberwiseClone(); }
  }
}
