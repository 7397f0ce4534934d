/*
 * Typed view over an untyped IList whose entries are MimeCore.RequestRecord objects, presented to
 * callers as TrackDetail. Reads wrap the stored record in a new TrackDetail, and writes store the
 * record the TrackDetail holds, so a TrackDetail read from the list edits the list's data. The
 * paired enumerator wraps records lazily as it walks. All changes fail with NotSupportedException
 * when the list was created read-only.
 */
using System;

namespace nsoftware.InShip {
/// <summary>
/// Holds no items itself; Count, IsFixedSize, IsSynchronized and SyncRoot all come from the inner
/// list.
/// </summary>
public sealed class TrackDetailList : System.ICloneable, System.Collections.Generic.IList<TrackDetail>, System.Collections.IList  {
	internal TrackDetailList(System.Collections.IList list, bool readOnly) {
		m_List = list;
		this.readOnly = readOnly;
	}


	/// <summary>
	/// The record inside the TrackDetail is stored, not the TrackDetail itself.
	/// </summary>
	public void Add(TrackDetail value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Add(UnwrapHelper(value));
	}
	public bool Contains(TrackDetail value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	public int IndexOf(TrackDetail value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	public void Insert(int index, TrackDetail value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Insert(index, UnwrapHelper(value));
	}
	/// <summary>
	/// The bool comes from the Contains test, since the inner Remove returns nothing; a missing
	/// value gives false.
	/// </summary>
	public bool Remove(TrackDetail value) {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        bool flag = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return flag;
	}
	/// <summary>
	/// Copies only while the array has room and drops the rest without error. Example: four items,
	/// array length 3, index 1 copies items 0 and 1.
	/// </summary>
	public void CopyTo(TrackDetail[] array, int index) {
		System.Collections.IEnumerator e = this.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}
	public System.Collections.Generic.IEnumerator<TrackDetail> GetEnumerator() {
		return new TrackDetailEnumerator(m_List.GetEnumerator(), Wrap);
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
	public void CopyTo(System.Array array, int index) {
		System.Collections.IEnumerator e = m_List.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}

	/// <summary>
	/// A TrackDetail passes through unchanged; any other object must be a RequestRecord or the cast
	/// fails.
	/// </summary>
	static private object Wrap(object o) {
		if (o is TrackDetail) return o;
		return new TrackDetail((MimeCore.RequestRecord)o);
	}
	/// <summary>
	/// The reverse of Wrap: bare records stay as they are, so either form is accepted.
	/// </summary>
	static private object Unwrap(object o) {
		if (o is MimeCore.RequestRecord) return o;
		return ((TrackDetail)o).Unwrap();
	}
	/// <summary>
	/// Null passes through both helpers, so null entries survive storing and reading.
	/// </summary>
	private object WrapHelper(object o) { return o == null ? null : Wrap(o); }
	private object UnwrapHelper(object o) { return o == null ? null : Unwrap(o); }

	public int Count { get { return m_List.Count; } }
	public bool IsSynchronized { get { return m_List.IsSynchronized; } }
	public object SyncRoot { get { return m_List.SyncRoot; } }

	/// <summary>
	/// Each added item is a clone, so this list and coll do not share records; a read-only target
	/// fails on the first item.
	/// </summary>
	public void AddRange(TrackDetailList coll)
	{
		foreach ( TrackDetail item in coll )
			Add( (TrackDetail)item.Clone() );
	}

	public void Clear()
	{
       if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
       m_List.Clear();
	}

	public bool IsFixedSize { get { return m_List.IsFixedSize; } }
	public bool IsReadOnly { get {return readOnly; } }

	public void RemoveAt(int index)
	{
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List.RemoveAt(index);
	}
	
	/// <summary>
	/// Each get builds a new TrackDetail around the stored record, so two reads of one index are
	/// different objects.
	/// </summary>
	public TrackDetail this[int index] { 
		get {
			return (TrackDetail)WrapHelper(m_List[index]);
		}
		set {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List[index] = UnwrapHelper(value);
		}
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
	}

	/// <summary>
	/// Clones every entry into a new ObjectList, giving a detached copy with the same read-only
	/// flag.
	/// </summary>
	public object Clone() {
		MimeCore.ObjectList list = new MimeCore.ObjectList();
		for (int i=0; i < this.Count; i++) {
			list.Add(this[i].Clone());
		}

		return new TrackDetailList(list, this.readOnly);
	}

	private System.Collections.IList m_List = null;
	private bool readOnly = false;
}

/// <summary>
/// Wraps the inner enumerator's Current through the given WrapFunc on each access.
/// </summary>
public class TrackDetailEnumerator : System.Collections.Generic.IEnumerator<TrackDetail>, System.Collections.IEnumerator {
	internal TrackDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }

	public TrackDetail Current { get { return (TrackDetail)WrapHelper(m_Enumerator.Current); } }
	object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }
	public bool MoveNext() { return m_Enumerator.MoveNext(); }
	public void Reset() { m_Enumerator.Reset(); }
	/// <summary>
	/// Drops the inner enumerator without disposing it; later calls throw NullReferenceException.
	/// </summary>
	public void Dispose() {
       m_Enumerator = null;
	}

	private MimeCore.WrapFunc Wrap;
	private System.Collections.IEnumerator m_Enumerator = null;
}

}
