// Own support type of the engine (missing from the tree): static text helpers (null-safe strings, byte <-> text,
// substrings, encodings: mode 1 = base64, 2 = hex, 3 = URL form encoding).
namespace MimeCore {
  using System;
  using System.Text;

  internal static class TextHelper {
    public static string NullToEmpty(string value) { return value ?? ""; }
    // bytes of a reply or request as text
    public static string BytesToString(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
    // characters start .. end-1 of value
    public static string Slice(string value, int start, int end) {
      value = value ?? "";
      if (start >= value.Length || end <= start) return "";
      if (end > value.Length) end = value.Length;
      return value.Substring(start, end - start);
    }
    // characters from start to the end of value
    public static string SubstringFrom(string value, int start) { return Slice(value, start, (value ?? "").Length); }
    // case-insensitive equality
    public static bool EqualsIgnoreCase(string a, string b) { return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }
    public static bool IsNullOrEmpty(string value) { return string.IsNullOrEmpty(value); }
    // count bytes of data from offset
    public static byte[] CopyRange(byte[] data, int offset, int count) { byte[] part = new byte[count]; Array.Copy(data, offset, part, 0, count); return part; }
    public static string ToBase64(byte[] data) { return Convert.ToBase64String(data ?? new byte[0]); }
    public static byte[] FromBase64(string base64) {
      try { return Convert.FromBase64String(base64 ?? ""); }
      catch (FormatException ex) { throw new EngineException(ex, 160, "Invalid base64 data: " + ex.Message); }
    }
    public static string ToHex(int value) { return value.ToString("X"); }
    public static byte[] GetBytes(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }
    public static byte[] GetBytes(string text, string charset) {
      try { return Encoding.GetEncoding(string.IsNullOrEmpty(charset) ? "UTF-8" : charset).GetBytes(text ?? ""); }
      catch (ArgumentException) { return Encoding.UTF8.GetBytes(text ?? ""); }
    }
    // a copy of data (never null)
    public static byte[] CopyBytes(byte[] data) { return data == null ? new byte[0] : (byte[])data.Clone(); }
    // a new unique id
    public static string NewId() { return Guid.NewGuid().ToString(); }
    // characters start .. end-1 of collected text
    public static string Slice(RequestBuilder text, int start, int end) { return Slice(text == null ? "" : text.K(), start, end); }
    // encode text
    public static string Encode(int mode, string value) {
      value = value ?? "";
      switch (mode) {
        case 1: return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        case 2: { StringBuilder sb = new StringBuilder(); foreach (byte b in Encoding.UTF8.GetBytes(value)) sb.Append(b.ToString("X2")); return sb.ToString(); }
        case 3: return Uri.EscapeDataString(value).Replace("%20", "+");
        default: return value;
      }
    }
    // decode text
    public static string Decode(int mode, string value) {
      value = value ?? "";
      try {
        switch (mode) {
          case 1: return Encoding.UTF8.GetString(Convert.FromBase64String(value));
          case 2: { byte[] b = new byte[value.Length / 2]; for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(value.Substring(2 * i, 2), 16); return Encoding.UTF8.GetString(b); }
          case 3: return Uri.UnescapeDataString(value.Replace('+', ' '));
          default: return value;
        }
      } catch (FormatException ex) { throw new EngineException(ex, 160, "Invalid encoded data: " + ex.Message); }
    }
  }
}
