/*
 * Holds a label and its value, each in its own TextBuffer, with plain get and set access.
 */
using System;
namespace MimeCore
{
  internal sealed class LabelPair
  {
  private TextBuffer label = new TextBuffer();
  private TextBuffer labelValue = new TextBuffer();

  public LabelPair()
  {
  }
  public string GetLabel()
  {
    return label.q();
  }
  public string GetLabelValue()
  {
    return labelValue.q();
  }
  public void SetLabel(string value)
  {
    this.label.SetText(value);
  }
  public void SetLabelValue(string value)
  {
    labelValue.SetText(value);
  }
  /// <summary>
  /// Returns 0 for an ordinal match and -1 otherwise, never a positive value; a null first argument
  /// throws NullReferenceException.
  /// </summary>
  public int CompareLabels(string first, string second)
  {
    if (first.Equals(second))
    {
      return 0;
    }
    return -1;
  }
    }
}
