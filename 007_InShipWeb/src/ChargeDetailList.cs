/*
 * Presents a list of raw ServiceLabel records as a typed, editable list of ChargeDetail objects,
 * through both the generic and the non-generic list interfaces. Records are stored unwrapped in
 * the inner list given at construction. Each read wraps the stored record in a ChargeDetail on the
 * way out, and each write or search unwraps its argument on the way in. The read-only flag is set
 * once at construction, and each mutating member checks it before touching the inner list.
 * ChargeDetailEnumerator applies the same wrapping step one item at a time while iterating.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using MimeCore;

namespace nsoftware.InShip {
  public sealed class ChargeDetailList: ICloneable, IList<ChargeDetail>, IList {
    /// <summary>
    /// Holds ServiceLabel records or nulls, not wrappers; it is the list passed to the constructor,
    /// not a copy, so changes made through any other reference to it show up here too.
    /// </summary>
    private IList m_List = null;

    private bool readOnly = false;
    /// <summary>
    /// Only code in the same assembly can build one; no member shown reassigns the inner list or
    /// the flag afterward.
    /// </summary>
    internal ChargeDetailList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(ChargeDetail value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Searches compare the unwrapped records, so a match depends on the inner list's equality test
    /// on ServiceLabel values, not on which wrapper object was passed in.
    /// </summary>
    public bool Contains(ChargeDetail value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(ChargeDetail value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, ChargeDetail value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// The inner Remove returns nothing, so presence is checked first; for [A, B, A], Remove(A)
    /// returns true and drops only the first A, leaving [B, A].
    /// </summary>
    public bool Remove(ChargeDetail value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      bool had = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return had;
    }

    /// <summary>
    /// Stops quietly when the array is full: with 4 items, a 3-slot array and index 1, items 0 and
    /// 1 land in slots 1 and 2, then index 3 fails the bound and the rest are skipped; items arrive
    /// already wrapped, and Wrap passes a ChargeDetail through unchanged.
    /// </summary>
    public void CopyTo(ChargeDetail[] array, int index) {
      IEnumerator en = GetEnumerator();
      while (en.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(en.Current), index++);
    }

    public IEnumerator<ChargeDetail> GetEnumerator() {
      return new ChargeDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
    }

    /// <summary>
    /// Returns the inner list's position for the new item; accepts a ChargeDetail or a raw
    /// ServiceLabel, and any other type fails the cast in Unwrap.
    /// </summary>
    public int Add(object value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      get {
        return WrapHelper(m_List[index]);
      }
      set {
        if (readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(System.Array array, int index) {
      IEnumerator en = m_List.GetEnumerator();
      while (en.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(en.Current), index++);
    }

    /// <summary>
    /// A raw record gets a new ChargeDetail on every call, so two reads of the same slot yield two
    /// different wrapper objects built from the same record.
    /// </summary>
    private static object Wrap(object o) {
      if (o is ChargeDetail)
        return o;
      else
        return new ChargeDetail((ServiceLabel) o);
    }

    private static object Unwrap(object o) {
      if (o is ServiceLabel)
        return o;
      else
        return ((ChargeDetail) o).Unwrap();
    }

    private object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    /// <summary>
    /// Nulls pass through both ways untouched, so the list may hold null entries and report them as
    /// null.
    /// </summary>
    private object UnwrapHelper(object o) {
      return o == null ? null : Unwrap(o);
    }

    public int Count {
      get {
        return m_List.Count;
      }
    }

    public bool IsSynchronized {
      get {
        return m_List.IsSynchronized;
      }
    }

    public object SyncRoot {
      get {
        return m_List.SyncRoot;
      }
    }

    /// <summary>
    /// Inserts items from the given collection at the end of the list.<br>
    /// <b>Note:</b>Each element is cloned before being added.
    /// </summary>
    public void AddRange(ChargeDetailList coll) {
      // The read-only check runs inside Add, so on a read-only list the first clone is made and
      // then Add throws, leaving the list unchanged.
      foreach (ChargeDetail element in coll)
        Add((ChargeDetail) element.Clone());
    }

    public void Clear() {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    /// <summary>
    /// Comes from the inner list and ignores readOnly, so a list can be read-only yet report that
    /// it is not fixed-size.
    /// </summary>
    public bool IsFixedSize {
      get {
        return m_List.IsFixedSize;
      }
    }

    public bool IsReadOnly {
      get {
        return readOnly;
      }
    }

    public void RemoveAt(int index) {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public ChargeDetail this[int index] {
      get {
        return (ChargeDetail) WrapHelper(m_List[index]);
      }
      set {
        if (readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
    }

    /// <summary>
    /// Makes a deep copy: each item is cloned through its wrapper into a new ObjectList, and the
    /// copy keeps this list's read-only flag.
    /// </summary>
    public object Clone() {
      ObjectList newList = new ObjectList();
      for (int i = 0; i < Count; ++i) {
        newList.Add(this[i].Clone());
      }
      return new ChargeDetailList(newList, readOnly);
    }
  }

  /// <summary>
  /// Forwards movement to the inner enumerator and wraps only when Current is read, so each read of
  /// Current builds a new wrapper for a raw record.
  /// </summary>
  public class ChargeDetailEnumerator: IEnumerator<ChargeDetail> {
    private System.Collections.IEnumerator m_Enumerator = null;
    private WrapFunc Wrap;

    internal ChargeDetailEnumerator(System.Collections.IEnumerator enumerator, WrapFunc wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    public ChargeDetail Current {
      get {
        return (ChargeDetail) WrapHelper(m_Enumerator.Current);
      }
    }

    object System.Collections.IEnumerator.Current {
      get {
        return WrapHelper(m_Enumerator.Current);
      }
    }

    public bool MoveNext() {
      return m_Enumerator.MoveNext();
    }

    public void Reset() {
      m_Enumerator.Reset();
    }

    /// <summary>
    /// Drops the reference to the inner enumerator without disposing it; any later call on this
    /// enumerator dereferences null.
    /// </summary>
    public void Dispose() {
      m_Enumerator = null;
    }
  }
}
