// Own support type of the engine (missing from the tree): the list of records (packages, services, events ...).
namespace MimeCore {
  using System;
  using System.Collections;

  internal class ObjectList : IList {
    private ArrayList items = new ArrayList();

    public ObjectList() { }
    public ObjectList(int capacity) { items = new ArrayList(capacity); }

    public object Z(int i) { return items[i]; }
    public object Get(int i) { return items[i]; }
    public object GetItem(int i) { return items[i]; }
    public int H() { return items.Count; }
    public int Count() { return items.Count; }
    public int Size() { return items.Count; }
    public int GetCount() { return items.Count; }
    public int Add(object o) { return items.Add(o); }
    public void w(object o) { items.Add(o); }
    public object w(int i) { return i >= 0 && i < items.Count ? items[i] : null; }
    public void S(object o) { items.Add(o); }
    // replaces item i
    public void C(object o, int i) { items[i] = o; }
    // the last item (null when empty)
    public object d() { return items.Count == 0 ? null : items[items.Count - 1]; }
    public void MM(int i) { items.RemoveAt(i); }
    public void A(object o) { items.Add(o); }
    public void Clear() { items.Clear(); }
    // keeps the first count items
    public void Truncate(int count) { if (count < items.Count) items.RemoveRange(count, items.Count - count); }
    // grows (with null items) or shrinks to count items
    public void SetSize(int count) { Truncate(count); while (items.Count < count) items.Add(null); }

    public object this[int index] { get { return items[index]; } set { items[index] = value; } }
    public bool Contains(object o) { return items.Contains(o); }
    public int IndexOf(object o) { return items.IndexOf(o); }
    public void Insert(int index, object o) { items.Insert(index, o); }
    public void Remove(object o) { items.Remove(o); }
    public void RemoveAt(int index) { items.RemoveAt(index); }
    public bool IsFixedSize { get { return false; } }
    public bool IsReadOnly { get { return false; } }
    int ICollection.Count { get { return items.Count; } }
    public bool IsSynchronized { get { return false; } }
    public object SyncRoot { get { return items.SyncRoot; } }
    public void CopyTo(Array array, int index) { items.CopyTo(array, index); }
    public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
  }
}
