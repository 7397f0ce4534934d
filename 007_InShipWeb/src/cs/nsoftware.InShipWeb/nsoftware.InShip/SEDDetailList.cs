/*
 * Adapts a backing list of engine LicenseDetails objects into a typed, optionally read-only list
 * of SEDDetail. Writes unwrap a SEDDetail to its inner object before storing it. Reads, copies and
 * enumeration wrap stored objects through the internal SEDDetail constructor, which shares rather
 * than copies them, so setting a property on list[i] changes the stored engine object. The
 * read-only flag guards each mutator, and SEDDetailEnumerator performs the wrapping one element at
 * a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InShip {
	public sealed class SEDDetailList : ICloneable, IList<SEDDetail>, IList {
		/// <summary>
		/// Contains LicenseDetails objects or null, never SEDDetail wrappers, because every
		/// insertion goes through UnwrapHelper.
		/// </summary>
		IList m_List = null;
		bool readOnly = false;

		/// <summary>
		/// Keeps the caller's list rather than copying it. The flag passed here cannot be changed
		/// later.
		/// </summary>
		internal SEDDetailList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		#region IList<SEDDetail> Members

		public void Add(SEDDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Compares inner objects, so a SEDDetail read earlier from this list matches even though
		/// the indexer returns a fresh wrapper each time.
		/// </summary>
		public bool Contains(SEDDetail value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(SEDDetail value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, SEDDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Checks presence before removing, so the result is true only when the unwrapped object
		/// was present.
		/// </summary>
		public bool Remove(SEDDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contained;
		}

		/// <summary>
		/// Stops when either the items or the array run out, with no exception. For example, three
		/// items copied at index 1 into a length-3 array leave the third item uncopied.
		/// </summary>
		public void CopyTo(SEDDetail[] array, int index) {
			IEnumerator ie = GetEnumerator();
			while (ie.MoveNext() && index < array.Length) array.SetValue(WrapHelper(ie.Current), index++);
		}

		public IEnumerator<SEDDetail> GetEnumerator() {
			return new SEDDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		#endregion

		#region IList Members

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

		object IList.this[int index] {
			get {
				return WrapHelper(m_List[index]);
			}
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
		/// Enumerates the raw backing list and wraps each item. A mismatched array element type
		/// surfaces as an exception from Array.SetValue.
		/// </summary>
		public void CopyTo(Array array, int index) {
			IEnumerator ie = m_List.GetEnumerator();
			while (ie.MoveNext() && index < array.Length) array.SetValue(WrapHelper(ie.Current), index++);
		}

		/// <summary>
		/// Returns a SEDDetail unchanged and otherwise casts to LicenseDetails. Any other stored
		/// type throws InvalidCastException.
		/// </summary>
		private static object Wrap(object o) {
			if (o is SEDDetail) return o;
			else return new SEDDetail((MimeCore.LicenseDetails)o);
		}

		/// <summary>
		/// The reverse mapping. A value that is neither LicenseDetails nor SEDDetail fails the
		/// cast.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is MimeCore.LicenseDetails) return o;
			else return ((SEDDetail)o).Unwrap();
		}

		private object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}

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

		#endregion
		
		#region ICollection<SEDDetail> Members

		/// <summary>
		/// Clones each incoming item, so edits to the source list's entries do not reach this one.
		/// Each Add still enforces the read-only flag.
		/// </summary>
		public void AddRange(SEDDetailList coll) {
			foreach (SEDDetail item in coll)
				Add((SEDDetail)item.Clone());
		}

		public void Clear() {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		public bool IsFixedSize {
			get {
				return m_List.IsFixedSize;
			}
		}

		/// <summary>
		/// Reflects only the flag given at construction.
		/// </summary>
		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}

		public void RemoveAt(int index) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		public SEDDetail this[int index] {
			get {
				return (SEDDetail)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Non-generic enumeration goes through WrappingEnumerator with the same static Wrap.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Builds a new ObjectList of cloned elements and keeps the read-only flag. Elements are
		/// added before wrapping, so a read-only copy is still populated.
		/// </summary>
		public object Clone() {
			IList newList = new MimeCore.ObjectList();
			for (int i = 0; i < this.Count; i++) {
				newList.Add(((SEDDetail)(this[i])).Clone());
			}
			return new SEDDetailList(newList, this.readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Wraps lazily, creating a new SEDDetail each time Current is read.
	/// </summary>
	public class SEDDetailEnumerator : IEnumerator<SEDDetail>, IEnumerator {
		private MimeCore.WrapFunc Wrap;

		IEnumerator m_Enumerator = null;

		internal SEDDetailEnumerator(IEnumerator enumerator, MimeCore.WrapFunc wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}

		#region IEnumerator<SEDDetail> Members

		public SEDDetail Current {
			get {
				return (SEDDetail)WrapHelper(m_Enumerator.Current);
			}
		}

		#endregion

		#region IEnumerator Members

		object IEnumerator.Current {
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
		/// Clears the inner enumerator. Any further use throws NullReferenceException.
		/// </summary>
		public void Dispose() {
			m_Enumerator = null;
		}
		#endregion
	}
}
