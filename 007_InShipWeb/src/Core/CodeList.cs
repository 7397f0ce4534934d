// Own support type of the engine (missing from the tree): a growable list of texts (per-package codes, zones, flags).
namespace MimeCore {
  using System;
  using System.Collections.Generic;
  using System.Globalization;

  internal sealed class CodeList {
    private List<string> items = new List<string>();

    public CodeList() { }

    public int Count() { return items.Count; }
    public int Size() { return items.Count; }
    public int EA() { return items.Count; }
    public void Clear() { items.Clear(); }
    public void Reset() { items.Clear(); }
    public void RemoveAll() { items.Clear(); }
    public void Append(string value) { items.Add(value ?? ""); }
    public void AddCode(string value) { Append(value); }
    public void Lv(string value) { Append(value); }
    public string Lr(int index) { return GetText(index); }
    public void I(int index, string value) { SetText(index, value); }
    public void Ly(int count) { Resize(count); }
    public void ES() { Clear(); }
    // position of value in the list (-1 when absent)
    public int Lb(string value) { return items.IndexOf(value ?? ""); }
    public void AppendInt(int value) { Append(value.ToString(CultureInfo.InvariantCulture)); }
    // grows (with empty texts) or shrinks to count items
    public void Resize(int count) {
      if (count < items.Count) items.RemoveRange(count, items.Count - count);
      while (items.Count < count) items.Add("");
    }
    public string GetText(int index) { return index >= 0 && index < items.Count ? items[index] : ""; }
    public string Get(int index) { return GetText(index); }
    public int TextLength(int index) { return GetText(index).Length; }
    // sets item index, growing the list when needed
    public void SetText(int index, string value) { if (index < 0) return; if (index >= items.Count) Resize(index + 1); items[index] = value ?? ""; }
    public int GetInt(int index) { int r; int.TryParse(GetText(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out r); return r; }
    public void SetInt(int index, int value) { SetText(index, value.ToString(CultureInfo.InvariantCulture)); }
  }
}
