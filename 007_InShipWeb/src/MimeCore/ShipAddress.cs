namespace MimeCore {

internal sealed class ShipAddress : System.ICloneable {
private TextBuffer city = new TextBuffer();
private TextBuffer countryCode = new TextBuffer();
private TextBuffer stateProvinceCode = new TextBuffer();
private TextBuffer postalCode = new TextBuffer();

public ShipAddress() {}

public string GetCity() {return city.q();}

public string GetCountryCode() {return countryCode.q();}

public string GetStateProvinceCode() {return stateProvinceCode.q();}

public string GetPostalCode() {return postalCode.q();}

public void SetCity(string value) {city.SetText(value);}

public void SetCountryCode(string value) {countryCode.SetText(value);}

public void SetStateProvinceCode(string value) {stateProvinceCode.SetText(value);}

public void SetPostalCode(string value) {postalCode.SetText(value);}

// the same record as the USPS account: AccountNumber = city, Password = countryCode, Server = stateProvinceCode, UserId = postalCode
public string GetAccountId() {return city.q();}
public string GetPassword() {return countryCode.q();}
public string GetServer() {return stateProvinceCode.q();}
public void Fv(string value) {stateProvinceCode.SetText(value);}  // Server (AddressValidator2 test mode)
public string GetUserId() {return postalCode.q();}
public string FC() {return postalCode.q();}
public string FL() {return city.q();}
public string FF() {return countryCode.q();}
public string Fx() {return stateProvinceCode.q();}  // Server (a URL, or a DAZzle file for Endicia's desktop client)

public void Reset() {city.Clear(); countryCode.Clear(); stateProvinceCode.Clear(); postalCode.Clear();}

public object Clone() {
ShipAddress copy = new ShipAddress();
copy.SetCity(GetCity());
copy.SetCountryCode(GetCountryCode());
copy.SetStateProvinceCode(GetStateProvinceCode());
copy.SetPostalCode(GetPostalCode());
return copy;
}

}
}
