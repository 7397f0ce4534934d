using System;
using System.Collections;
using System.Collections.Generic;

using nsoftware.InShip;
using MimeCore;
	
namespace nsoftware.InShip
{
	/// <summary>
	///   Represents a list of LocationDetail items.
	/// </summary>
	public sealed class LocationDetailList : System.ICloneable, IList<LocationDetail>, IList
	{
		/// <summary>
		/// The backing list may hold raw WorkSchedule items or LocationDetail wrappers; Clone fills
		/// a new list with wrappers. Wrap and Unwrap accept both, and raw entries get a fresh
		/// wrapper on every read.
		/// </summary>
		private IList m_List = null;
		/// <summary>
		/// The flag only blocks changes made through this wrapper. Whoever owns the backing list
		/// can still change it, and Count follows those changes.
		/// </summary>
		private bool readOnly = false;
		/// <summary>
		/// Construct an LocationDetailList instance.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		internal LocationDetailList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}


		#region IList<LocationDetail> Members

		/// <summary>
		///   Add a LocationDetail item to the end of this list.
		/// </summary>
		public void Add(LocationDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}
		/// <summary>
		///   Returns true if the specified LocationDetail item exists in this list.
		/// </summary>
		public bool Contains(LocationDetail value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		/// <summary>
		///   The array index of the specified LocationDetail item in this list.
		/// </summary>
		public int IndexOf(LocationDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		/// <summary>
		///   Inserts a LocationDetail item at the specified position in this list.
		/// </summary>
		public void Insert(int index, LocationDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		/// Remove the specified LocationDetail item from this list.
		public bool Remove(LocationDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove returns nothing, so presence is checked first to give the boolean that
			// ICollection requires.
			bool b = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return b;
		}

		/// <summary>
		///   Copies the contents of this IList into an ordinary array.
		/// </summary>
		public void CopyTo(LocationDetail[] array, int index)
		{
			IEnumerator ie = GetEnumerator();
			// Copying stops when the array is full instead of throwing. Items beyond the array's
			// end are left out, and nothing checks that the array was long enough.
			while (ie.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(ie.Current), index++);
			}
		}

		/// <summary>
		///   Specialized LocationDetailEnumerator type for LocationDetailList.
		/// </summary>
		public IEnumerator<LocationDetail> GetEnumerator() {
			// Elements are wrapped lazily as Current is read, so enumerating does not build a
			// wrapper for every entry up front.
			return new LocationDetailEnumerator( m_List.GetEnumerator(), new WrapFunc(Wrap) );
		}


		#endregion
		#region IList Members

		/// <summary>
		///   Adds a LocationDetail item to end of the list.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			return m_List.Add(UnwrapHelper(value));
		}
		/// <summary>
		///   Returns true if the LocationDetail item exists in this list.
		/// </summary>
		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		/// <summary>
		///   Returns the zero-based index of an LocationDetail item in this list.
		/// </summary>
		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		/// <summary>
		///   Inserts an LocationDetail item at a specified position.
		/// </summary>
		public void Insert(int index, object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}


		object System.Collections.IList.this[int index]
		{
			get { return WrapHelper(m_List[index]);}
			set { 
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}
		/// <summary>
		///   Removes an LocationDetail item from this list.
		/// </summary>
		public void Remove(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}

		/// <summary>
		///   Copies the contents of this IList into an ordinary array.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			IEnumerator ie = m_List.GetEnumerator();
			while (ie.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(ie.Current), index++);
			}
		}


		#endregion

		#region ListWrappers

		private static object Wrap(object o) {
			// Entries that are already wrappers pass through unchanged. Any other non-null type
			// than WorkSchedule throws InvalidCastException.
			if (o is LocationDetail) return o;
			else
				return new LocationDetail((MimeCore.WorkSchedule)o);
		}
		private static object Unwrap(object o) {
			if (o is MimeCore.WorkSchedule) return o;
			else
				return ((LocationDetail)o).Unwrap();
		}
		private object WrapHelper(object o) {
			// Null maps to null in both directions, so null entries survive wrapping and
			// unwrapping instead of throwing.
			if (o == null) return null;
			return Wrap(o);
		}
		private object UnwrapHelper(object o) {
			if (o == null) return null;
			return Unwrap(o);
		}

		#endregion
		
		#region Properties

		/// <summary>
		///   The number of items in this list.
		/// </summary>
		public int Count
		{
			get { return m_List.Count; }
		}
		/// <summary>
		///   Returns true if this collection is synchronized, false otherwise.
		/// </summary>
		public bool IsSynchronized {
			get { return m_List.IsSynchronized; }
		}
		/// <summary>
		///   Returns the synchronization object for this IList.
		/// </summary>
		public object SyncRoot {
			get { return m_List.SyncRoot; }
		}


		#endregion

		/// <summary>
		///   Adds each element of the supplied collection to the end of this list.
		/// </summary>
		public void AddRange(LocationDetailList coll)  {
			// Clones are added, so this list never shares items with the source. If this list is
			// read-only, the first Add throws; with a null argument, the loop throws
			// NullReferenceException.
			foreach(LocationDetail item in coll)
			{
				Add((LocationDetail)item.Clone());
			}
		}
		/// <summary>
		///   Clears this list.
		/// </summary>
		public void Clear()  {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		/// <summary>
		///   Returns true if this collection has a fixed size, false otherwise.
		/// </summary>
		public bool IsFixedSize {
			get { return m_List.IsFixedSize; }
		}
		/// <summary>
		///   Returns true if this collection is read-only.
		/// </summary>
		public bool IsReadOnly {
			get { return readOnly; }
		}
		/// <summary>
		///   Removes the element at the specified array index.
		/// </summary>
		public void RemoveAt(int index) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		/// <summary>
		///   Sets the LocationDetail item at the specified array index.
		/// </summary>
		public LocationDetail this[int index]
		{
			// When the entry is a raw item, each read builds a new wrapper. Two reads of the same
			// index then give different objects sharing one item, so compare items with Contains
			// or IndexOf rather than by reference.
			get { return (LocationDetail)WrapHelper(m_List[index]); }
			set { 
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()  {
			return new WrappingEnumerator( m_List.GetEnumerator(), new WrapFunc(Wrap) );
		}
		/// <summary>
		///   Clone this list and its contents.
		/// </summary>
		public object Clone()  {
			// The copy keeps the read-only flag, and its backing list holds LocationDetail clones
			// rather than raw items.
			ObjectList newList = new ObjectList();
			for (int i = 0; i < Count; i++)
			{
				newList.Add(this[i].Clone());
			}
			return new LocationDetailList(newList,readOnly);
		}
	}


	/// <summary>
	///   Specilaized Enumerator class for LocationDetailList.
	/// </summary>
	public class LocationDetailEnumerator : IEnumerator<LocationDetail> {
		private WrapFunc Wrap;
		private System.Collections.IEnumerator m_Enumerator = null;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		internal LocationDetailEnumerator(System.Collections.IEnumerator enumerator, WrapFunc wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			if (o == null) return null;
			return Wrap(o);
		}

		#region IEnumerator<LocationDetail> Members

		public LocationDetail Current {
			get {
				return (LocationDetail)WrapHelper(m_Enumerator.Current);
			}
		}

		#endregion
		#region IEnumerator Members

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
		#endregion

		#region IDisposable Members

		public void Dispose() {
			// Only the reference is dropped; the wrapped enumerator is not disposed. MoveNext,
			// Reset and Current throw NullReferenceException afterwards.
			m_Enumerator = null;
		}

		#endregion
	}
}
