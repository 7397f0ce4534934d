/*
 * Keeps a set of string account settings inside an inner MimeCore.ShipmentRecord, exposed as a
 * property-grid-expandable object. A typed list and enumerator cover collections of those records.
 * The list stores raw records in an untyped IList and builds a fresh FedExAccount around a record
 * on every read. Writes unwrap an account back to its record, so a wrapper handed out by the list
 * edits the stored record directly. Engine failures from the record reach callers as
 * InShipException. Every mutating list member refuses to run when the list was built read-only.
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
/// The wrapper keeps no values of its own besides obj, and the record fields it uses carry other
/// names: AccountNumber lives in the record's Name field, MeterNumber in Phone and Server in
/// Address1.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class FedExAccount: System.ICloneable, System.IDisposable, MimeCore.IDescriptiveProps {

	/// <summary>
	/// Starts from a new record rather than sharing one, so values set here belong to this object
	/// alone.
	/// </summary>
	public FedExAccount() {
	  obj = new MimeCore.ShipmentRecord();
	}
	
	/// <summary>
	/// Keeps the given record by reference without copying, so writes through this wrapper change
	/// the record the caller still holds.
	/// </summary>
	internal FedExAccount(MimeCore.ShipmentRecord obj) {
	  this.obj = obj;
	}
	/// <summary>
	/// Lets the list store, find and compare the record itself instead of a wrapper.
	/// </summary>
	internal MimeCore.ShipmentRecord Unwrap() {
		return obj;
	}

	// Properties

	[DefaultValue("")]
	public string AccountNumber { 
		// Only MimeCore.EngineException is translated; other exceptions, such as the
		// NullReferenceException after Dispose, pass through unchanged.
		get {
		  try {
		    return (string)obj.GetName();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		// The value goes to the record as given; any null or format check happens in the record,
		// and its EngineException becomes InShipException.
		set {
		  try {
		    obj.SetName(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string CSPProductId { 
		get {
		  try {
		    return (string)obj.GetPostalCode();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetPostalCode(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string CSPProductVersion { 
		get {
		  try {
		    return (string)obj.GetState();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetState(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string CSPUserKey { 
		get {
		  try {
		    return (string)obj.GetAddress2();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetAddress2(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string CSPUserPassword { 
		get {
		  try {
		    return (string)obj.GetCity();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetCity(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string DeveloperKey { 
		get {
		  try {
		    return (string)obj.GetCompany();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetCompany(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string MeterNumber { 
		get {
		  try {
		    return (string)obj.GetPhone();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetPhone(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string Password { 
		get {
		  try {
		    return (string)obj.GetEmail();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetEmail(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}


	[DefaultValue("")]
	public string Server { 
		get {
		  try {
		    return (string)obj.GetAddress1();
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
		set {
		  try {
		    obj.SetAddress1(value);
		  } catch (MimeCore.EngineException e) { throw new InShipException(e); }
		}
	}

	/// <summary>
	/// If this wrapper came from a list, the record the list still holds is disposed as well. After
	/// this call, every property and Clone dereference null.
	/// </summary>
	public void Dispose() {
		if (obj != null && obj is System.IDisposable) {
			((System.IDisposable)obj).Dispose();
		}
		obj = null;
	}

	/// <summary>
	/// Copies through the record's own Clone, so the result shares no record with this object and
	/// later edits stay separate.
	/// </summary>
	public object Clone() {
		return new FedExAccount((MimeCore.ShipmentRecord)obj.Clone());
	}

	/// <summary>
	/// Hidden from editor completion; forwards to the record when it implements IDescriptiveProps
	/// and otherwise reports no properties.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is MimeCore.IDescriptiveProps) {
			return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
		}
		return new string[0];
	}

	/// <summary>
	/// A record without IDescriptiveProps is reported as not needing serialization.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		if (obj is MimeCore.IDescriptiveProps) {
     		return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
		}
		return false;
	}
	
	private MimeCore.ShipmentRecord obj = null;
}

/// <summary>
/// A strongly-typed list of FedExAccount entries.
/// </summary>
public sealed class FedExAccountList : System.ICloneable, System.Collections.Generic.IList<FedExAccount>, System.Collections.IList  {
	/// <summary>
	/// The list is kept by reference, so later changes to the owner's list show here. The read-only
	/// flag is fixed for the life of this wrapper.
	/// </summary>
	internal FedExAccountList(System.Collections.IList list, bool readOnly) {
		m_List = list;
		this.readOnly = readOnly;
	}


	/// <summary>
	/// Stores the account's record, not the wrapper; a null value is stored as null.
	/// </summary>
	public void Add(FedExAccount value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Add(UnwrapHelper(value));
	}
	/// <summary>
	/// Looks up records, not wrappers. Example: list[0] == list[0] is false because each read makes
	/// a new wrapper, yet Contains(list[0]) is true because both unwrap to the same record.
	/// </summary>
	public bool Contains(FedExAccount value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	public int IndexOf(FedExAccount value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	public void Insert(int index, FedExAccount value) {
		if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
		m_List.Insert(index, UnwrapHelper(value));
	}
	/// <summary>
	/// IList.Remove returns nothing, so presence is tested first to produce the result; a value not
	/// in the list gives false without error.
	/// </summary>
	public bool Remove(FedExAccount value) {
        if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        bool flag = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return flag;
	}
	/// <summary>
	/// Copying stops when either the items or the array run out, and surplus items are dropped
	/// without error. Example: five items, array length 4, index 2 puts items 0 and 1 at positions
	/// 2 and 3.
	/// </summary>
	public void CopyTo(FedExAccount[] array, int index) {
		System.Collections.IEnumerator e = this.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}
	/// <summary>
	/// Items are wrapped one at a time as the caller reads Current, not up front.
	/// </summary>
	public System.Collections.Generic.IEnumerator<FedExAccount> GetEnumerator() {
		return new FedExAccountEnumerator(m_List.GetEnumerator(), Wrap);
	}

	/// <summary>
	/// Returns the position the inner list reports for the new entry.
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
	/// Reads raw records straight from the inner list and wraps each, with the same stop-when-full
	/// rule as the typed overload.
	/// </summary>
	public void CopyTo(System.Array array, int index) {
		System.Collections.IEnumerator e = m_List.GetEnumerator();
		while (e.MoveNext() && (index) < array.Length) array.SetValue(WrapHelper(e.Current), index++);
	}

	/// <summary>
	/// Objects that are already wrappers pass through unchanged; anything else must be a
	/// ShipmentRecord or the cast throws InvalidCastException.
	/// </summary>
	static private object Wrap(object o) {
		if (o is FedExAccount) return o;
		return new FedExAccount((MimeCore.ShipmentRecord)o);
	}
	/// <summary>
	/// Records pass through as they are, so the untyped IList members accept either form; other
	/// types fail the cast.
	/// </summary>
	static private object Unwrap(object o) {
		if (o is MimeCore.ShipmentRecord) return o;
		return ((FedExAccount)o).Unwrap();
	}
	/// <summary>
	/// Null maps to null both ways, so null entries can be stored and read back.
	/// </summary>
	private object WrapHelper(object o) { return o == null ? null : Wrap(o); }
	private object UnwrapHelper(object o) { return o == null ? null : Unwrap(o); }

	public int Count { get { return m_List.Count; } }
	public bool IsSynchronized { get { return m_List.IsSynchronized; } }
	public object SyncRoot { get { return m_List.SyncRoot; } }

	/// <summary>
	/// Adds clones so the two lists never share records. A read-only target throws on the first
	/// item, and an empty source adds nothing.
	/// </summary>
	public void AddRange(FedExAccountList coll)
	{
		foreach ( FedExAccount item in coll )
			Add( (FedExAccount)item.Clone() );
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
	/// Each get wraps the stored record anew; a set stores the value's record, so later edits to
	/// that wrapper reach the list.
	/// </summary>
	public FedExAccount this[int index] { 
		get {
			return (FedExAccount)WrapHelper(m_List[index]);
		}
		set {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List[index] = UnwrapHelper(value);
		}
	}

	/// <summary>
	/// Non-generic enumeration uses the shared wrapping enumerator with the same Wrap, giving the
	/// same wrapped items as the typed one.
	/// </summary>
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
	}

	/// <summary>
	/// Deep copy: each item is cloned into a new ObjectList, so the copy is detached from the inner
	/// list, and it keeps the read-only flag.
	/// </summary>
	public object Clone() {
		MimeCore.ObjectList list = new MimeCore.ObjectList();
		for (int i=0; i < this.Count; i++) {
			list.Add(this[i].Clone());
		}

		return new FedExAccountList(list, this.readOnly);
	}

	private System.Collections.IList m_List = null;
	private bool readOnly = false;
}

/// <summary>
/// Forwards movement to the inner enumerator and wraps Current on every access, so reading Current
/// twice yields two wrappers of one record.
/// </summary>
public class FedExAccountEnumerator : System.Collections.Generic.IEnumerator<FedExAccount>, System.Collections.IEnumerator {
	internal FedExAccountEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }

	public FedExAccount Current { get { return (FedExAccount)WrapHelper(m_Enumerator.Current); } }
	object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }
	public bool MoveNext() { return m_Enumerator.MoveNext(); }
	public void Reset() { m_Enumerator.Reset(); }
	/// <summary>
	/// Only drops the reference and does not dispose the inner enumerator; MoveNext, Reset or
	/// Current after this throw NullReferenceException.
	/// </summary>
	public void Dispose() {
       m_Enumerator = null;
	}

	private MimeCore.WrapFunc Wrap;
	private System.Collections.IEnumerator m_Enumerator = null;
}

}
