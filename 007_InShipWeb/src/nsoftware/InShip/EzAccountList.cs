/*
 * Wraps an untyped list of FormData objects as a typed list of EzAccount, keeping a reference to
 * the given IList rather than a copy. Stores go through Unwrap so the inner list holds FormData,
 * and reads go through Wrap, which makes a new EzAccount each time. A read-only flag chosen at
 * construction makes every mutating call throw NotSupportedException, while counting, searching,
 * indexing and copying still work. Both conversion helpers return inputs already of the target
 * type untouched and map null to null.
 */
using System;
using MimeCore;

namespace nsoftware.InShip {
  public sealed class EzAccountList: System.ICloneable,
      System.Collections.Generic.IList<EzAccount>, System.Collections.IList {

    private System.Collections.IList m_List = null;
    /// <summary>
    /// Only the constructor sets this, and IsReadOnly reflects it rather than the inner list's
    /// state.
    /// </summary>
    private bool readOnly = false;

    internal EzAccountList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(EzAccount value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(EzAccount value) {
      // Matching happens on the unwrapped FormData, so any wrapper around a stored account is
      // found.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(EzAccount value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, EzAccount value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(EzAccount value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // The return value comes from this Contains check, because the inner Remove gives no result.
      bool result = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return result;
    }

    public void CopyTo(EzAccount[] array, int index) {
      System.Collections.IEnumerator enumer = GetEnumerator();
      // Extra items are skipped once the array is full; with four items, index 3 and a length-4
      // array, only the first item is copied, into slot 3.
      while(enumer.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumer.Current), index++);
    }

    public System.Collections.Generic.IEnumerator<EzAccount> GetEnumerator() {
      return new EzAccountEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
    }
    public int Add(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object System.Collections.IList.this[int index] {
      get { return WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index) {
      System.Collections.IEnumerator enumer = m_List.GetEnumerator();
      while(enumer.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumer.Current), index++);
    }
    private static object Wrap(object o) {
      if (o is EzAccount) return o;
      else return new EzAccount((FormData)o);
    }
    private static object Unwrap(object o) {
      // Other types throw InvalidCastException, which the untyped Add, Insert and indexer can
      // receive.
      if (o is FormData) return o;
      else return ((EzAccount)o).Unwrap();
    }
    private object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    private object UnwrapHelper(object o) {
      return o == null ? null : Unwrap(o);
    }


    public int Count { get { return m_List.Count; } }

    public bool IsSynchronized { get { return m_List.IsSynchronized; } }

    public object SyncRoot { get { return m_List.SyncRoot; } }
    public void AddRange(EzAccountList coll) {
      // Clones are added, not the source items. On a read-only list this throws at the first item,
      // and an empty source never reaches that check.
      foreach (EzAccount item in coll) {
        Add((EzAccount)item.Clone());
      }
    }

    public void Clear() {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    public bool IsFixedSize { get { return m_List.IsFixedSize; } }

    public bool IsReadOnly { get { return readOnly; } }

    public void RemoveAt(int index) {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public EzAccount this[int index] {
      get { return (EzAccount)WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
    }

    public object Clone() {
      // Each account is cloned into a new list, and the copy keeps this list's read-only flag.
      ObjectList new_list = new ObjectList();
      for (int i = 0 ; i < Count ; i++) {
        new_list.Add(this[i].Clone());
      }
      return new EzAccountList(new_list, this.readOnly);
    }
  }
}
