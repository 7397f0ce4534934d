/*
 * Holds a postal address as six text fields, and each setter also passes its value to a matching
 * call on an AddressData object. Clear empties the fields but leaves the country as "CA" and
 * passes "CA" to the AddressData. CopyFrom loads the fields from an AddressData, and Clone builds
 * a separate copy through the setters.
 */
using System;

namespace MimeCore {
internal sealed class PostalAddress2 : ICloneable {
  // private members
  private TextBuffer street = new TextBuffer();
  private TextBuffer unit = new TextBuffer();
  private TextBuffer city = new TextBuffer();
  private TextBuffer country = new TextBuffer();
  private TextBuffer province = new TextBuffer();
  private TextBuffer postalCode = new TextBuffer();
  private AddressData addressInfo = new AddressData();

  public PostalAddress2() {
    Clear();
  }

  // public methods
  public AddressData GetAddressInfo() {
    return addressInfo;
  }
  public string GetStreet() {
    return street.q();
  }
  public string GetUnit() {
    return unit.q();
  }
  public string GetCity() {
    return city.q();
  }
  public string GetCountry() {
    return country.q();
  }
  public string GetProvince() {
    return province.q();
  }
  public string GetPostalCode() {
    return postalCode.q();
  }
  public void SetStreet( string value ) {
    this.street.SetText( value );
    addressInfo.FC( value );
  }
  public void SetUnit( string value ) {
    unit.SetText( value );
    addressInfo.FO( value );
  }
  public void SetCity( string value ) {
    city.SetText( value );
    addressInfo.Fr( value );
  }
  public void SetCountry( string value ) {
    country.SetText( value );
    addressInfo.Fq( value );
  }
  public void SetProvince( string value ) {
    province.SetText( value );
    addressInfo.Fv( value );
  }
  public void SetPostalCode( string value ) {
    postalCode.SetText( value );
    addressInfo.Fy( value );
  }
  /// <summary>
  /// The constructor calls this, so a new address starts with the country "CA".
  /// </summary>
  public void Clear() {
    street.Clear();
    unit.Clear();
    city.Clear();
    country.SetText( "CA" );
    province.Clear();
    postalCode.Clear();
    addressInfo.Fq();
    addressInfo.Fq( "CA" );
  }
  public PostalAddress2 CopyFrom( AddressData source ) {
    SetStreet( source.Lw() );
    SetUnit( source.LZ() );
    SetCity( source.FM() );
    SetProvince( source.FL() );
    SetPostalCode( source.FF() );

    // When Fr() is false, the source itself is changed with Fq("CA") before its country is read
    // through FE().
    if( !source.Fr() ) source.Fq( "CA" );
    SetCountry( source.FE() );

    return this;
  }
  public object Clone() {
    // The copy gets its own AddressData, filled through the setters instead of sharing this one.
    // Country is set last and replaces the "CA" from the copy's constructor.
    PostalAddress2 copy = new PostalAddress2();
    copy.SetStreet( GetStreet() );
    copy.SetUnit( GetUnit() );
    copy.SetCity( GetCity() );
    copy.SetProvince( GetProvince() );
    copy.SetPostalCode( GetPostalCode() );
    copy.SetCountry( GetCountry() );
    return copy;
  }
}
}
