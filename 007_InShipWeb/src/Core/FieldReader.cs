// Own support type of the engine (missing from the tree): reads one Config() option, "Name", "Name[index]" or
// "Name=Value", as the engines' GetOptionValue methods ask about it.
namespace MimeCore {
  using System;
  using System.Globalization;

  internal sealed class FieldReader {
    private string name = "";
    private string value = "";
    private bool hasValue;
    private int index = -1;

    public FieldReader(string option) {
      option = option ?? "";
      int eq = option.IndexOf('=');
      hasValue = eq >= 0;
      name = (hasValue ? option.Substring(0, eq) : option).Trim();
      value = hasValue ? option.Substring(eq + 1) : "";
      int lb = name.IndexOf('[');
      if (lb >= 0 && name.EndsWith("]")) {
        int.TryParse(name.Substring(lb + 1, name.Length - lb - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        name = name.Substring(0, lb).Trim();
      }
    }

    // name test (case-insensitive)
    public bool A(string optionName) { return string.Equals(name, optionName, StringComparison.OrdinalIgnoreCase); }
    public bool Is(string optionName) { return A(optionName); }
    public bool IsNamed(string optionName) { return A(optionName); }
    public bool Matches(string optionName) { return A(optionName); }
    public string Name() { return name; }
    // the value as a long number
    public long n() { long r; long.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out r); return r; }
    // a query when no value was given
    public bool y() { return !hasValue; }
    public bool IsGet() { return y(); }
    public bool IsQuery() { return y(); }
    // the value as given
    public string d() { return value; }
    public string b() { return value; }
    public string StringValue() { return value; }
    public string AsString() { return value; }
    public string Value() { return value; }
    public string GetValue() { return value; }
    public string TextValue() { return value; }
    public string GetText() { return value; }
    public string RawValue() { return value; }
    // the value as a number
    public int K() { int r; int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out r); return r; }
    public int IntValue() { return K(); }
    public int AsInt() { return K(); }
    public int GetInt() { return K(); }
    // the value as a boolean ("True"/"1"/"yes")
    public bool I() { string v = value.Trim(); return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "yes", StringComparison.OrdinalIgnoreCase); }
    public bool BoolValue() { return I(); }
    public bool AsBool() { return I(); }
    public bool GetBool() { return I(); }
    // index given as Name[i]
    public int v() { return index < 0 ? 0 : index; }
    public int Index() { return v(); }
    public int GetIndex() { return v(); }
    public bool HasIndex() { return index >= 0; }
  }
}
