/*
 * Carries one record of party data: name, contact, phone and postal fields as text, seven integer
 * fields, and two AddressData plus two Address2 objects for primary and secondary addresses and
 * contacts. The constructor calls ResetRecord so each field starts cleared or zero, and the
 * address and contact accessors forward to the nested objects. Clone replaces every buffer and
 * clones each nested object for the copy.
 */
using System;
namespace MimeCore
{
    internal sealed partial class TrackingRecord : System.ICloneable
    {
  /// <summary>
  /// These seven integers take any value with no range checks; ResetRecord sets all of them to 0.
  /// </summary>
  private int recordId;
  private int priority;
  private int level;
  private int mode;
  private int rank;
  private int index;
  private int total;
  /// <summary>
  /// Text fields are private TextBuffer instances, reached only through the string getters and
  /// setters below.
  /// </summary>
  private TextBuffer name = new TextBuffer();
  private TextBuffer referenceText = new TextBuffer();
  private TextBuffer contact = new TextBuffer();
  private TextBuffer phone = new TextBuffer();
  private TextBuffer street = new TextBuffer();
  private TextBuffer city = new TextBuffer();
  private TextBuffer state = new TextBuffer();
  private TextBuffer postalCode = new TextBuffer();
  private TextBuffer country = new TextBuffer();
  private TextBuffer email = new TextBuffer();
  private TextBuffer note = new TextBuffer();
  /// <summary>
  /// The nested address and contact objects are created once per record; ResetRecord clears them in
  /// place through Fq and ClearAll rather than replacing them.
  /// </summary>
  private AddressData primaryAddress = new AddressData();
  private AddressData secondaryAddress = new AddressData();
  private Address2 primaryContact = new Address2();
  private Address2 secondaryContact = new Address2();

  public TrackingRecord()
  {
    ResetRecord();
  }
  /// <summary>
  /// Clears every text field, resets the four nested objects, and zeroes all seven integers.
  /// </summary>
  public void ResetRecord()
  {
    name.Clear();
    contact.Clear();
    street.Clear();
    city.Clear();
    state.Clear();
    country.Clear();
    postalCode.Clear();
    email.Clear();
    note.Clear();
    phone.Clear();
    referenceText.Clear();
    primaryAddress.Fq();
    secondaryAddress.Fq();
    primaryContact.ClearAll();
    secondaryContact.ClearAll();
    recordId = 0;
    priority = 0;
    level = 0;
    mode = 0;
    rank = 0;
    index = 0;
    total = 0;
  }
  public string GetName()
  {
    return name.q();
  }
  public string GetContact()
  {
    return contact.q();
  }
  public int GetRecordId()
  {
    return recordId;
  }
  public string GetStreet()
  {
    return street.q();
  }
  public string GetPhone()
  {
    return phone.q();
  }
  public string GetCity()
  {
    return city.q();
  }
  public string GetState()
  {
    return state.q();
  }
  public string GetPostalCode()
  {
    return postalCode.q();
  }
  public string GetCountry()
  {
    return country.q();
  }
  public string GetEmail()
  {
    return email.q();
  }
  public int GetPriority()
  {
    return priority;
  }
  public string GetNote()
  {
    return note.q();
  }
  public int GetLevel()
  {
    return level;
  }
  public int GetRank()
  {
    return rank;
  }
  public int GetIndex()
  {
    return index;
  }
  public int GetTotal()
  {
    return total;
  }
  public int GetMode()
  {
    return mode;
  }
  public string GetPrimaryContactName()
  {
    return primaryContact.GetFullName();
  }
  public string GetPrimaryContactPhone()
  {
    return primaryContact.GetPhone();
  }
  /// <summary>
  /// The primary contact accessors store by these Address2 members: email in Company, company in
  /// Reference and reference in Email, and the matching setters below use the same pairs.
  /// </summary>
  public string GetPrimaryContactEmail()
  {
    return primaryContact.GetCompany();
  }
  public string GetPrimaryContactCompany()
  {
    return primaryContact.GetReference();
  }
  public string GetPrimaryContactReference()
  {
    return primaryContact.GetEmail();
  }
  public string GetPrimaryAddressLine1()
  {
    return primaryAddress.LZ();
  }
  public string GetPrimaryAddressCity()
  {
    return primaryAddress.Lw();
  }
  public string GetPrimaryAddressState()
  {
    return primaryAddress.FM();
  }
  public string GetPrimaryAddressCountry()
  {
    return primaryAddress.FL();
  }
  public string GetPrimaryAddressPostalCode()
  {
    return primaryAddress.FE();
  }
  public string GetPrimaryAddressKind()
  {
    return primaryAddress.FF();
  }
  public string GetReferenceText()
  {
    return referenceText.q();
  }
  /// <summary>
  /// Only the secondary contact's name and phone have accessors.
  /// </summary>
  public string GetSecondaryContactName()
  {
    return secondaryContact.GetFullName();
  }
  public string GetSecondaryContactPhone()
  {
    return secondaryContact.GetPhone();
  }
  public string GetSecondaryAddressLine1()
  {
    return secondaryAddress.LZ();
  }
  public string GetSecondaryAddressCity()
  {
    return secondaryAddress.FM();
  }
  public string GetSecondaryAddressState()
  {
    return secondaryAddress.FL();
  }
  public string GetSecondaryAddressCountry()
  {
    return secondaryAddress.FE();
  }
  public string GetSecondaryAddressPostalCode()
  {
    return secondaryAddress.FF();
  }
  /// <summary>
  /// Each string setter writes into the field's existing buffer through SetText rather than
  /// replacing the buffer.
  /// </summary>
  public void SetName(string value)
  {
    this.name.SetText(value);
  }
  public void SetContact(string value)
  {
    contact.SetText(value);
  }
  public void SetRecordId(int value)
  {
    recordId = value;
  }
  public void SetStreet(string value)
  {
    street.SetText(value);
  }
  public void SetPhone(string value)
  {
    phone.SetText(value);
  }
  public void SetCity(string value)
  {
    city.SetText(value);
  }
  public void SetState(string value)
  {
    state.SetText(value);
  }
  public void SetPostalCode(string value)
  {
    postalCode.SetText(value);
  }
  public void SetCountry(string value)
  {
    country.SetText(value);
  }
  public void SetEmail(string value)
  {
    email.SetText(value);
  }
  public void SetPriority(int value)
  {
    priority = value;
  }
  public void SetNote(string value)
  {
    note.SetText(value);
  }
  public void SetLevel(int value)
  {
    level = value;
  }
  public void SetRank(int value)
  {
    rank = value;
  }
  public void SetIndex(int value)
  {
    index = value;
  }
  public void SetTotal(int value)
  {
    total = value;
  }
  public void SetMode(int value)
  {
    mode = value;
  }
  public void SetPrimaryContactName(string value)
  {
    primaryContact.SetFirstName(value);
  }
  public void SetPrimaryContactPhone(string value)
  {
    primaryContact.SetPhone(value);
  }
  public void SetPrimaryContactEmail(string value)
  {
    primaryContact.SetCompany(value);
  }
  public void SetPrimaryContactCompany(string value)
  {
    primaryContact.SetReference(value);
  }
  public void SetPrimaryContactReference(string value)
  {
    primaryContact.SetEmail(value);
  }
  public void SetPrimaryAddressLine1(string value)
  {
    primaryAddress.FC(value);
  }
  public void SetPrimaryAddressCity(string value)
  {
    primaryAddress.FO(value);
  }
  public void SetPrimaryAddressState(string value)
  {
    primaryAddress.Fr(value);
  }
  public void SetPrimaryAddressCountry(string value)
  {
    primaryAddress.Fv(value);
  }
  public void SetPrimaryAddressPostalCode(string value)
  {
    primaryAddress.Fq(value);
  }
  public void SetPrimaryAddressKind(string value)
  {
    primaryAddress.Fy(value);
  }
  public void SetReferenceText(string value)
  {
    referenceText.SetText(value);
  }
  public void SetSecondaryContactName(string value)
  {
    secondaryContact.SetFirstName(value);
  }
  public void SetSecondaryContactPhone(string value)
  {
    secondaryContact.SetPhone(value);
  }
  public void SetSecondaryAddressLine1(string value)
  {
    secondaryAddress.FC(value);
  }
  public void SetSecondaryAddressCity(string value)
  {
    secondaryAddress.Fr(value);
  }
  public void SetSecondaryAddressState(string value)
  {
    secondaryAddress.Fv(value);
  }
  public void SetSecondaryAddressCountry(string value)
  {
    secondaryAddress.Fq(value);
  }
  public void SetSecondaryAddressPostalCode(string value)
  {
    secondaryAddress.Fy(value);
  }
  /// <summary>
  /// Returns 0 for an ordinal match and -1 otherwise, never a positive value, so callers can use it
  /// only to test equality; a null first argument throws NullReferenceException.
  /// </summary>
  public int CompareValues(string first, string second)
  {
    if (first.Equals(second))
    {
      return 0;
    }
    return -1;
  }
  public System.Object Clone()
  {
    // MemberwiseClone copies the seven integers; every TextBuffer is then rebuilt from its text
    // and each nested address and contact is replaced by its own Clone result, so the copy does
    // not share these objects with the original.
    TrackingRecord copy = (TrackingRecord)MemberwiseClone();
    copy.name = new TextBuffer(name.q());
    copy.referenceText = new TextBuffer(referenceText.q());
    copy.contact = new TextBuffer(contact.q());
    copy.phone = new TextBuffer(phone.q());
    copy.street = new TextBuffer(street.q());
    copy.city = new TextBuffer(city.q());
    copy.state = new TextBuffer(state.q());
    copy.postalCode = new TextBuffer(postalCode.q());
    copy.country = new TextBuffer(country.q());
    copy.email = new TextBuffer(email.q());
    copy.note = new TextBuffer(note.q());
    copy.primaryAddress = (AddressData)primaryAddress.Clone();
    copy.secondaryAddress = (AddressData)secondaryAddress.Clone();
    copy.primaryContact = (Address2)primaryContact.Clone();
    copy.secondaryContact = (Address2)secondaryContact.Clone();
    return copy;
  }
    }
}
