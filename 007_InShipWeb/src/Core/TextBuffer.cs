// Own support type of the engine (missing from the tree): the string buffer the request builders and parsers share.
// Written from its callers; several naming generations of the same member are kept as the callers use them.
namespace MimeCore {
  using System;
  using System.Globalization;
  using System.Text;

  internal sealed class TextBuffer {
    private StringBuilder sb = new StringBuilder();
    private byte[] raw;        // the bytes behind the text when it was set from bytes or base64-decoded

    public TextBuffer() { }
    public TextBuffer(string value) { SetText(value); }

    // read
    public string q() { return sb.ToString(); }
    public string GetText() { return q(); }
    public string GetString() { return q(); }
    public string GetValue() { return q(); }
    public string Text() { return q(); }
    public override string ToString() { return q(); }
    // write
    public void SetText(string value) { raw = null; sb.Length = 0; if (value != null) sb.Append(value); }
    // set from bytes (a reply body, UTF-8)
    public int SetBytes(byte[] data) { SetText(Encoding.UTF8.GetString(data ?? new byte[0])); raw = data; return raw == null ? 0 : raw.Length; }
    // the text as bytes (the bytes it was set from, if any)
    public byte[] GetBytes() { return raw ?? Encoding.UTF8.GetBytes(q()); }
    // appends count copies of c
    public void AppendRepeated(int count, char c) { raw = null; if (count > 0) sb.Append(c, count); }
    // appends bytes
    public void AppendBytes(byte[] data) {
      byte[] before = GetBytes(), more = data ?? new byte[0], all = new byte[before.Length + more.Length];
      Array.Copy(before, all, before.Length); Array.Copy(more, 0, all, before.Length, more.Length);
      SetText(Encoding.UTF8.GetString(all)); raw = all;
    }
    // base64-decodes the text in place (labels and documents arrive base64-encoded)
    public void Decode() {
      byte[] b;
      try { b = Convert.FromBase64String(q().Trim()); }
      catch (FormatException ex) { throw new EngineException(ex, 160, "Invalid base64 data: " + ex.Message); }
      SetText(Encoding.GetEncoding(28591).GetString(b));
      raw = b;
    }
    public void Set(string value) { SetText(value); }
    public void SetValue(string value) { SetText(value); }
    public void Assign(string value) { SetText(value); }
    // append
    public void Append(string value) { raw = null; if (value != null) sb.Append(value); }
    // base64-decodes the content in place (labels, images, letters); text that is not base64 stays as it is
    public void DecodeIfBase64() {
      string s = q().Trim();
      if (s.Length == 0 || s.Length % 4 != 0) return;
      try { Decode(); } catch (EngineException) { }
    }
    // appends value URL-encoded (a path or query part)
    public void AppendUrlEncoded(string value) { raw = null; sb.Append(Uri.EscapeDataString(value ?? "")); }
    public void AppendBuffer(TextBuffer other) { raw = null; if (other != null) sb.Append(other.q()); }
    public void AppendChar(char c) { raw = null; sb.Append(c); }
    public void AppendNumber(int value) { raw = null; sb.Append(value.ToString(CultureInfo.InvariantCulture)); }
    public void AppendNumber(long value) { raw = null; sb.Append(value.ToString(CultureInfo.InvariantCulture)); }
    public void AppendInt(int value) { AppendNumber(value); }
    // appends at most count characters of value
    public void AppendLimited(string value, int count) { raw = null; if (value == null) return; sb.Append(value.Length > count ? value.Substring(0, count) : value); }
    // clear / length
    public void Clear() { raw = null; sb.Length = 0; }
    public int Length() { return sb.Length; }
    public int Size() { return sb.Length; }
    // comparisons and searches
    public bool EqualsIgnoreCase(string value) { return string.Equals(q(), value, StringComparison.OrdinalIgnoreCase); }
    public bool EqualsText(string value) { return string.Equals(q(), value, StringComparison.Ordinal); }
    public bool StartsWith(string value) { return q().StartsWith(value ?? "", StringComparison.Ordinal); }
    public bool Contains(string value) { return q().IndexOf(value ?? "", StringComparison.Ordinal) >= 0; }
    public int IndexOf(string value) { return q().IndexOf(value, StringComparison.Ordinal); }
    public int IndexOf(string value, int start) { return start >= sb.Length ? -1 : q().IndexOf(value, start, StringComparison.Ordinal); }
    public int IndexOf(char c) { return q().IndexOf(c); }
    public int LastIndexOf(string value) { return q().LastIndexOf(value, StringComparison.Ordinal); }
    // substrings
    public string SubstringFrom(int start) { return start >= sb.Length ? "" : q().Substring(start); }
    private string Part(int start, int count) { string s = q(); if (start < 0) start = 0; if (start >= s.Length || count <= 0) return ""; return s.Substring(start, Math.Min(count, s.Length - start)); }
    // keeps characters start .. end-1
    public void Substring(int start, int end) { SetText(Part(start, end - start)); }
    // keeps count characters from start
    public void Crop(int start, int count) { SetText(Part(start, count)); }
    // drops the first count characters
    public void RemoveFirst(int count) { SetText(SubstringFrom(count)); }
    // sets the buffer to the first count characters of value
    public void SetLimited(string value, int count) { Clear(); AppendLimited(value, count); }
    public void Slice(int start, int count) { Crop(start, count); }
    // trims white space at both ends
    public void Trim() { SetText(q().Trim()); }
    // contains value (case-insensitive)
    public bool ContainsIgnoreCase(string value) { return q().IndexOf(value ?? "", StringComparison.OrdinalIgnoreCase) >= 0; }
    // numbers
    public int ToInt() {
      string s = q().Trim(); int i = 0; int sign = 1; long v = 0;
      if (i < s.Length && (s[i] == '-' || s[i] == '+')) { if (s[i] == '-') sign = -1; i++; }
      while (i < s.Length && char.IsDigit(s[i])) { v = v * 10 + (s[i] - '0'); if (v > int.MaxValue) break; i++; }
      return (int)(sign * v);
    }
    public void Replace(string oldValue, string newValue) { raw = null; sb.Replace(oldValue, newValue ?? ""); }
    public void SetChar(char c) { SetText(c.ToString()); }
    public void Load(string value) { SetText(value); }
    public void CopyFrom(TextBuffer other) { SetText(other == null ? "" : other.q()); if (other != null) raw = other.raw; }
    public int Find(string value) { return IndexOf(value); }
    // keeps the first count characters
    public void KeepFirst(int count) { Crop(0, count); }
    // the character at index
    public char CharAt(int index) { return sb[index]; }
    public bool EndsWith(string suffix) { return q().EndsWith(suffix ?? "", StringComparison.Ordinal); }
  }
}
