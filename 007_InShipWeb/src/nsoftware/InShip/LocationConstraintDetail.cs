/*
 * Presents a set of location search settings, one string or int per property, stored in an inner
 * MimeCore.CarrierInfo and editable as an expandable object. Companion list and enumerator types
 * give typed access to an untyped IList of such records. The list converts in both directions on
 * each call: it wraps a stored CarrierInfo in a new LocationConstraintDetail on every read and
 * strips the wrapper to its record on every write. Records are shared, never copied, except by
 * Clone and AddRange. Engine errors raised by the record turn into InShipException, and the
 * read-only flag blocks all changes to the list.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace nsoftware.InShip {
/// <summary>
/// Every value sits in the CarrierInfo under a different field name, for example Filters in Rank,
/// LocationTypeFlags in Offset and ResultsRequested in Scale.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class LocationConstraintDetail: System.ICloneable, System.IDisposable, MimeCore.IDescriptiveProps {

	/// <summary>
	/// A fresh record means a new detail starts with whatever initial values CarrierInfo holds, not
	/// with the DefaultValue attributes.
	/// </summary>
	public LocationConstraintDetail() {
	  obj = new MimeCore.CarrierInfo();
	}
	
	/// <summary>
	/// Shares the caller's record, so a detail read from a list writes straight into the list's
	/// data.
	/// </summary>
	internal LocationConstraintDetail(MimeCore.CarrierInfo obj) {
	  this.obj = obj;
	}
	/// <summary>
	/// Used by the list to keep and compare bare records.
	/// </summary>
	internal MimeCore.CarrierInfo Unwrap() {
		return obj;
	}

	// Properties

	[DefaultValue("")]
	public string ExpressDropoffTime { 
		// Engine failures are rethrown as InShipException; other exception types are not caught.
		get {
		  try {
		    return (string)obj.GetNotes();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetNotes(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	/// <summary>
	/// The DefaultValue attributes only tell designers and serializers which value counts as
	/// unchanged; they set nothing.
	/// </summary>
	[DefaultValue(0)]
	public int Filters { 
		get {
		  try {
		    // The record's value is cast to int on the way out; an engine failure here becomes
		    // InShipException.
		    return (int)obj.GetRank();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetRank(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue(0)]
	public int LocationAttributes { 
		get {
		  try {
		    return (int)obj.GetSeqNumber();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetSeqNumber(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue(0)]
	public int LocationContentOptions { 
		get {
		  try {
		    return (int)obj.GetPriority();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetPriority(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue(0)]
	public int LocationTypeFlags { 
		get {
		  try {
		    return (int)obj.GetOffset();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetOffset(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	/// <summary>
	/// Unlike the other int settings, the designer default here is 1, so a property grid marks 1 as
	/// unchanged and 0 as changed.
	/// </summary>
	[DefaultValue(1)]
	public int ResultsRequested { 
		get {
		  try {
		    return (int)obj.GetScale();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetScale(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue(0)]
	public int ResultsToSkip { 
		get {
		  try {
		    return (int)obj.GetDepth();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetDepth(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	/// <summary>
	/// Kept as a string in the record's Label field, not as a number, so no numeric check happens
	/// here.
	/// </summary>
	[DefaultValue("")]
	public string SearchRadius { 
		get {
		  try {
		    return (string)obj.GetLabel();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetLabel(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue(0)]
	public int SupportedRedirectToHoldService { 
		get {
		  try {
		    return (int)obj.GetCategory();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetCategory(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}

	/// <summary>
	/// A detail taken from a list shares its record, so disposing it disposes the record the list
	/// still holds. Later property reads dereference null.
	/// </summary>
	public void Dispose() {
		if (obj != null && obj is System.IDisposable) {
			((System.IDisposable)obj).Dispose();
		}
		obj = null;
	}

	/// <summary>
	/// Copies through CarrierInfo.Clone, so the result and this detail change independently.
	/// </summary>
	public object Clone() {
		return new LocationConstraintDetail((MimeCore.CarrierInfo)obj.Clone());
	}

	/// <summary>
	/// Hidden from editor completion; uses the record's list when it implements IDescriptiveProps,
	/// else an empty array.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is MimeCore.IDescriptiveProps) {
			return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
		}
		return new string[0];
	}

	/// <summary>
	/// Falls back to false when the record does not implement IDescriptiveProps.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		if (obj is MimeCore.IDescriptiveProps) {
     		return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
		}
		return false;
	}
	
	private MimeCore.CarrierInfo obj = null;
}

/// <summary>
/// A strongly-typed list of LocationConstraintDetail entries.
/// </summary>
public sealed class LocationConstraintDetailList : System.ICloneable, System.Collections.Generic.IList<LocationConstraintDetail>, System.Collections.IList  {
	/// <summary>
	/// The read-only flag given here cannot change later; the inner list is held by reference, not
	/// copied.
	/// </summary>
	internal LocationConstraintDetailList(System.Collections.IList list, bool readOnly) {
		m_List = list;
		this.readOnly = readOnly;
	}


	/// <summary>
	/// Adds the bare record, so the list and the caller's detail share one record.
	/// </summary>
	public void Add(LocationConstraintDetail value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Add(UnwrapHelper(value));
	}
	/// <summary>
	/// Compares records. Two wrappers of the same record match, while a detail cloned from an entry
	/// does not, since it holds a new record.
	/// </summary>
	public bool Contains(LocationConstraintDetail value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	public int IndexOf(LocationConstraintDetail value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	public void Insert(int index, LocationConstraintDetail value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Insert(index, UnwrapHelper(value));
	}
	/// <summary>
	/// The Contains test supplies the bool that IList.Remove does not return; an absent value
	/// leaves the list as it was and gives false.
	/// </summary>
	public bool Remove(LocationConstraintDetail value) {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        bool flag = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return flag;
	}
	/// <summary>
	/// Stops at whichever ends first, the items or the array, without raising an error. Example:
	/// three items, array length 5, index 4 copies only the first item.
	/// </summary>
	public void CopyTo(LocationConstraintDetail[] array, int index) {
		System.Collections.IEnumerator e = this.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}
	public System.Collections.Generic.IEnumerator<LocationConstraintDetail> GetEnumerator() {
		return new LocationConstraintDetailEnumerator(m_List.GetEnumerator(), Wrap);
	}

	/// <summary>
	/// The untyped overloads accept a detail or a bare CarrierInfo, since UnwrapHelper passes
	/// records through.
	/// </summary>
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
	/// <summary>
	/// Explicit non-generic indexer, with the same wrap on read and unwrap on write as the typed
	/// one.
	/// </summary>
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
	/// <summary>
	/// Walks the raw records rather than the typed enumerator, wrapping each as it is copied.
	/// </summary>
	public void CopyTo(System.Array array, int index) {
		System.Collections.IEnumerator e = m_List.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}

	/// <summary>
	/// A detail passes through unchanged; any other non-null object must be a CarrierInfo or the
	/// cast throws InvalidCastException.
	/// </summary>
	static private object Wrap(object o) {
		if (o is LocationConstraintDetail) return o;
		return new LocationConstraintDetail((MimeCore.CarrierInfo)o);
	}
	static private object Unwrap(object o) {
		if (o is MimeCore.CarrierInfo) return o;
		return ((LocationConstraintDetail)o).Unwrap();
	}
	/// <summary>
	/// Null is neither wrapped nor unwrapped, so a null entry reads back as null.
	/// </summary>
	private object WrapHelper(object o) { return o == null ? null : Wrap(o); }
	private object UnwrapHelper(object o) { return o == null ? null : Unwrap(o); }

	public int Count { get { return m_List.Count; } }
	public bool IsSynchronized { get { return m_List.IsSynchronized; } }
	public object SyncRoot { get { return m_List.SyncRoot; } }

	/// <summary>
	/// Clones every item so the two lists hold separate records. On a read-only target, the first
	/// Add throws before anything is added.
	/// </summary>
	public void AddRange(LocationConstraintDetailList coll)
	{
		foreach ( LocationConstraintDetail item in coll )
			Add( (LocationConstraintDetail)item.Clone() );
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
	/// A new detail is built on every get, so keep the returned object when making several edits to
	/// one entry.
	/// </summary>
	public LocationConstraintDetail this[int index] { 
		get {
			return (LocationConstraintDetail)WrapHelper(m_List[index]);
		}
		set {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List[index] = UnwrapHelper(value);
		}
	}

	/// <summary>
	/// Untyped enumeration goes through the shared wrapping enumerator with this list's Wrap.
	/// </summary>
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
	}

	/// <summary>
	/// Builds a new ObjectList of cloned details and keeps the read-only flag.
	/// </summary>
	public object Clone() {
		MimeCore.ObjectList list = new MimeCore.ObjectList();
		for (int i=0; i < this.Count; i++) {
			list.Add(this[i].Clone());
		}

		return new LocationConstraintDetailList(list, this.readOnly);
	}

	private System.Collections.IList m_List = null;
	private bool readOnly = false;
}

/// <summary>
/// Wraps lazily: each Current read makes a new detail around the inner enumerator's current record.
/// </summary>
public class LocationConstraintDetailEnumerator : System.Collections.Generic.IEnumerator<LocationConstraintDetail>, System.Collections.IEnumerator {
	internal LocationConstraintDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }

	public LocationConstraintDetail Current { get { return (LocationConstraintDetail)WrapHelper(m_Enumerator.Current); } }
	object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }
	/// <summary>
	/// Movement and end-of-list detection come from the inner enumerator as they are.
	/// </summary>
	public bool MoveNext() { return m_Enumerator.MoveNext(); }
	public void Reset() { m_Enumerator.Reset(); }
	/// <summary>
	/// Only forgets the inner enumerator without disposing it; further use throws
	/// NullReferenceException.
	/// </summary>
	public void Dispose() {
       m_Enumerator = null;
	}

	private MimeCore.WrapFunc Wrap;
	private System.Collections.IEnumerator m_Enumerator = null;
}

}
