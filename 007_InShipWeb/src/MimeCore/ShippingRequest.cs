/*
 * Holds a shipping request's sender, reference, destination, return and note text, plus a
 * recipient address, a return flag and a list of Parcel objects reached through a selected index.
 * EnsureParcelCount sizes the list and SelectParcel picks an entry. The parcel getters and setters
 * then act on that entry. The recipient accessors read and write fields of one PostalAddress2
 * object.
 */
using System;

namespace MimeCore

{

internal sealed class ShippingRequest

  : System.ICloneable

{

  private bool returnRequested;

  /// <summary>
  /// Index into parcels that the parcel accessors use; only SelectParcel and Reset change it.
  /// </summary>
  private int selectedIndex;

  private TextBuffer reference = new TextBuffer();

  private TextBuffer destination = new TextBuffer();

  private TextBuffer returnTo = new TextBuffer();

  private TextBuffer sender = new TextBuffer();

  private TextBuffer note = new TextBuffer();

  private PostalAddress2 recipient = new PostalAddress2();

  private ObjectList parcels = new ObjectList();


  public ShippingRequest(

    )

  {

    this.Reset();

  }



  /// <summary>
  /// Clears the text, the recipient and the flag and sets the selection to 0, but leaves the
  /// parcels list as it is.
  /// </summary>
  public void Reset(

    )

  {

    recipient.Clear();


    returnRequested = false;

    this.reference.Clear();

    this.destination.Clear();

    this.returnTo.Clear();

    this.sender.Clear();

    selectedIndex = 0;

    this.note.Clear();

  }


  public string GetSender(

    )

  {

    return this.sender.GetText();

  }


  public bool IsReturnRequested(

    )

  {

    return returnRequested;

  }


  public string GetRecipientName(

    )

  {

    return recipient.GetCity();

  }


  public string GetDestination(

    )

  {

    return this.destination.GetText();

  }


  public string GetReturnTo(

    )

  {

    return this.returnTo.GetText();

  }


  public int GetParcelCount(

    )

  {

    return parcels.GetCount();

  }


  public int GetSelectedIndex(

    )

  {

    return selectedIndex;

  }


  public string GetReference(

    )

  {

    return this.reference.GetText();

  }


  public string GetNote(

    )

  {

    return this.note.GetText();

  }


  /// <summary>
  /// The recipient name, address, phone and company accessors map onto the city, province, postal
  /// code and street fields of recipient.
  /// </summary>
  public string GetRecipientAddress(

    )

  {

    return recipient.GetProvince();

  }


  public string GetRecipientPhone(

    )

  {

    return recipient.GetPostalCode();

  }


  public string GetRecipientCompany(

    )

  {

    return recipient.GetStreet();

  }


  public int GetParcelQuantity(

    )

  {

    // Uses the selected parcel, so SelectParcel must point at an existing entry first.
    return ((Parcel)parcels.Get(selectedIndex)).GetQuantity();

  }


  public string GetParcelDescription(

    )

  {

    return ((Parcel)parcels.Get(selectedIndex)).GetDescription();

  }


  public void SetSender(

    string value)

  {

    this.sender.Assign(value);

  }


  public void SetRecipientName(

    string value)

  {

    recipient.SetCity(value);

  }


  public void SetReturnRequested(

    bool value)

  {

    returnRequested = value;

  }


  public void SetDestination(

    string value)

  {

    this.destination.Assign(value);

  }


  public void SetReturnTo(

    string value)

  {

    this.returnTo.Assign(value);

  }


  public void SetReference(

    string value)

  {

    this.reference.Assign(value);

  }


  public void SetNote(

    string value)

  {

    this.note.Assign(value);

  }


  public void SetRecipientAddress(

    string value)

  {

    recipient.SetProvince(value);

  }


  public void SetRecipientPhone(

    string value)

  {

    recipient.SetPostalCode(value);

  }


  public void SetRecipientCompany(

    string value)

  {

    recipient.SetStreet(value);

  }


  public void SetParcelQuantity(

    int value)

  {

    ((Parcel)parcels.Get(selectedIndex)).SetQuantity(value);

  }


  public void SetParcelDescription(

    string value)

  {

    ((Parcel)parcels.Get(selectedIndex)).SetDescription(value);

  }


  /// <summary>
  /// Example: with 2 parcels, a value of 5 adds 3 new Parcel objects, a value of 1 truncates the
  /// list to 1, and a value of 2 changes nothing.
  /// </summary>
  public void EnsureParcelCount(

    int value)

  {

    int current=parcels.GetCount();


    if (current>value) parcels.Truncate(value);

    else for(int i=value; i>current; i--)

    {

      Parcel parcel=new Parcel();


      parcels.Add(parcel);

    }

  }


  public void SelectParcel(

    int value)

  {

    // Valid indexes run from 0 to the parcel count minus 1; any other value throws EngineException
    // 432 and keeps the current selection.
    if (!(value>=0 &&

      value<parcels.GetCount()))

    {

      throw new EngineException(432, "No NormalHours exist for the specified index.");

    }


    selectedIndex=value;

  }


  public int CompareValues(

    string first,

    string second)

  {

    // Returns 0 for equal strings and -1 otherwise, never a positive value, and a null first
    // argument throws.
    if (first.Equals(second))

      return 0;

    else

      return -1;

  }


  public object Clone(

    )

  {

    // MemberwiseClone copies only the bool and int fields by value, so the copy shares the text
    // buffers, the recipient and the parcel list with the original.
    return MemberwiseClone();

  }


}


} // End namespace
