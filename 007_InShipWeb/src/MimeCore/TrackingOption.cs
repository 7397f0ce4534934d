/*
 * Holds an integer option code with its text; ResetOption, run by the constructor, sets the code
 * to 0 and clears the text.
 */
using System;
namespace MimeCore
{
	internal sealed class TrackingOption : System.ICloneable
    {
  private int optionCode;
  private TextBuffer optionText = new TextBuffer();


  public TrackingOption()
  {
    ResetOption();
  }
  public void ResetOption()
  {
    optionCode = 0;
    optionText.Clear();
  }
  public string GetOptionText()
  {
    return optionText.q();
  }
  public int GetOptionCode()
  {
    return optionCode;
  }
  public void SetOptionText(string value)
  {
    this.optionText.SetText(value);
  }
  public void SetOptionCode(int v)
  {
    optionCode = v;
  }
  /// <summary>
  /// Returns 0 on an ordinal match, otherwise -1.
  /// </summary>
  public int CompareOption(string first, string second)
  {
    if (first.Equals(second))
    {
      return 0;
    }
    return -1;
  }
  public System.Object Clone()
  {
    // The copy gets its own TextBuffer, so later SetOptionText calls on either object stay
    // separate.
    TrackingOption copy = (TrackingOption)MemberwiseClone();
    copy.optionText = new TextBuffer(optionText.q());
    return copy;
  }
    }
}
