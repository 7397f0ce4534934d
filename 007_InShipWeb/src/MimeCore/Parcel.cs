/*
 * Holds a parcel's quantity and description text, with getters, setters, an equality-only string
 * comparison and a clone.
 */
using System;

namespace MimeCore

{

internal sealed class Parcel

  : System.ICloneable

{

  private int quantity;

  private TextBuffer description = new TextBuffer();


  public Parcel(

    )

  {


  }


  public int GetQuantity(

    )

  {

    return quantity;

  }


  public string GetDescription(

    )

  {

    return this.description.GetText();

  }


  public void SetQuantity(

    int value)

  {

    quantity = value;

  }


  public void SetDescription(

    string value)

  {

    this.description.Assign(value);

  }


  public int CompareValues(

    string first,

    string second)

  {

    // Returns 0 when the strings are equal and -1 otherwise, so it never returns a positive value.
    if (first.Equals(second))

      return 0;

    else

      return -1;

  }


  public object Clone(

    )

  {

    Parcel copy = (Parcel)MemberwiseClone();

    // MemberwiseClone would leave both objects sharing one description buffer, so the copy gets
    // its own new TextBuffer and a later SetDescription on either object leaves the other
    // unchanged.
    copy.description = new TextBuffer(this.description.q());

    return copy;

  }


}


} // End namespace
