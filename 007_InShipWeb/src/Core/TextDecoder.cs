// Own support type (missing from the tree): bytes <-> text in a named charset (null or "" = UTF-8).
namespace MimeCore {
  using System;
  using System.Text;

  internal static class TextDecoder {
    private static Encoding Get(string charset) {
      if (string.IsNullOrEmpty(charset)) return Encoding.UTF8;
      try { return Encoding.GetEncoding(charset); } catch (ArgumentException) { return Encoding.UTF8; }
    }
    public static string Decode(byte[] data, string charset) { return data == null ? "" : Get(charset).GetString(data); }
    public static string x(byte[] data, string charset) { return Decode(data, charset); }
    public static byte[] Encode(string text, string charset) { return Get(charset).GetBytes(text ?? ""); }
    public static byte[] encode(string text, string charset) { return Encode(text, charset); }
  }
}
