/*
 * Stores two text values in separate TextBuffers, with get and set access and an equality-only
 * compare.
 */
using System;
namespace MimeCore
{
	internal sealed class ValuePair : System.ICloneable
    {
  private TextBuffer firstValue = new TextBuffer();
  private TextBuffer secondValue = new TextBuffer();

  public ValuePair()
  {
  }
  public string GetFirstValue()
  {
    return firstValue.q();
  }
  public string GetSecondValue()
  {
    return secondValue.q();
  }
  public void SetFirstValue(string value)
  {
    this.firstValue.SetText(value);
  }
  public void SetSecondValue(string value)
  {
    secondValue.SetText(value);
  }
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
    // Builds a fresh ValuePair and copies both values through the setters, so the copy has its own
    // buffers.
    ValuePair copy = new ValuePair();
    copy.SetFirstValue(GetFirstValue());
    copy.SetSecondValue(GetSecondValue());
    return copy;
  }
    }
}
