// Own support type of the engine (missing from the tree): writes the request documents as text (elements with
// escaped values, open/close tags, raw text). Several naming generations of the same members are kept as callers use them.
namespace MimeCore {
  using System;
  using System.Globalization;
  using System.Text;

  internal sealed class XmlRequestWriter {
    private StringBuilder sb = new StringBuilder();
    private bool escape = true;

    public XmlRequestWriter() { }

    public void SetEscape(bool value) { escape = value; }
    public void xd(bool value) { escape = value; }
    private string Esc(string value) {
      if (value == null) return "";
      if (!escape) return value;
      return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
    }

    // raw text
    public void n(string text) { if (text != null) sb.Append(text); }
    public void n(string a, string b, string c) { n(a); n(b); n(c); }
    public void Append(string text) { n(text); }
    public void AppendRaw(string text) { n(text); }
    public void Write(string text) { n(text); }
    public void WriteText(string text) { sb.Append(Esc(text)); }
    public void AppendInt(int value) { sb.Append(value.ToString(CultureInfo.InvariantCulture)); }
    public void j(int value) { AppendInt(value); }
    public string q() { return sb.ToString(); }
    public string GetText() { return q(); }
    public string Text() { return q(); }
    public override string ToString() { return q(); }
    public void A(string text) { sb.Length = 0; n(text); }
    public void Assign(string text) { A(text); }
    public void SetText(string text) { A(text); }
    public void Clear() { sb.Length = 0; }

    // <name>value</name>
    public void Ev(string name, string value) { sb.Append('<').Append(name).Append('>').Append(Esc(value)).Append("</").Append(name).Append(">\r\n"); }
    public void WriteElement(string name, string value) { Ev(name, value); }
    public void AddElement(string name, string value) { Ev(name, value); }
    public void AddTextElement(string name, string value) { Ev(name, value); }
    public void Ey(string name, TextBuffer value) { Ev(name, value == null ? "" : value.q()); }
    // element left out when optional and the value is empty
    public void K(string name, string value, bool optional) { if (optional && string.IsNullOrEmpty(value)) return; Ev(name, value); }
    public void K(string name, string value) { K(name, value, true); }
    public void n(string name, TextBuffer value, bool optional) { K(name, value == null ? "" : value.q(), optional); }
    public void WriteElement(string name, string value, bool optional) { K(name, value, optional); }
    public void AddElement(string name, string value, bool optional) { K(name, value, optional); }
    public void WriteOptionalElement(string name, string value, bool optional) { K(name, value, optional); }
    public void WriteTextElement(string name, string value, bool optional) { K(name, value, optional); }
    public void WriteRequiredElement(string name, string value, bool required) {
      if (required && string.IsNullOrEmpty(value)) throw new EngineException(593, "Required element " + name + " is missing.");
      Ev(name, value);
    }
    public void T(string name, string value, bool optional) { K(name, value, optional); }
    public void T(string name, int value, bool required) { EH(name, value); }
    // numeric elements
    public void EH(string name, int value) { Ev(name, value.ToString(CultureInfo.InvariantCulture)); }
    public void WriteIntElement(string name, int value) { EH(name, value); }
    public void AddNumber(string name, int value) { EH(name, value); }
    public void WriteNumber(string name, string value) { K(name, value, true); }
    public void WriteNumber(string name, string value, bool optional) { K(name, value, optional); }
    public void WriteNumberElement(string name, string value) { K(name, value, true); }
    public void WriteNumber(string name, int value) { EH(name, value); }
    public void WriteNumberElement(string name, int value) { EH(name, value); }
    public void WriteNumber(string name, int value, bool required) { if (required || value != 0) EH(name, value); }
    public void WriteNumberElement(string name, int value, bool required) { if (required || value != 0) EH(name, value); }
    public void WriteNumberElement(string name, string value, bool optional) { K(name, value, optional); }
    // open / close / empty
    public void xb(string name) { sb.Append('<').Append(name).Append(">\r\n"); }
    public void Eq(string name, bool newLine) { sb.Append('<').Append(name).Append('>'); if (newLine) sb.Append("\r\n"); }
    public void OpenElement(string name) { xb(name); }
    public void StartElement(string name) { xb(name); }
    public void BeginElement(string name, bool newLine) { Eq(name, newLine); }
    public void xI(string name) { sb.Append("</").Append(name).Append(">\r\n"); }
    public void CloseElement(string name) { xI(name); }
    public void EndElement(string name) { xI(name); }
    public void CloseTag(string name) { xI(name); }
    public void xK(string name) { sb.Append('<').Append(name).Append("/>\r\n"); }
    public void AddEmptyElement(string name) { xK(name); }
  }
}
