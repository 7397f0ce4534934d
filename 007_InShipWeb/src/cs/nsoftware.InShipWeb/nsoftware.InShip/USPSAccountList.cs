/*
 * Exposes a backing list of engine ShipAddress objects as a typed, optionally read-only list of
 * USPSAccount. Mutators check the read-only flag, unwrap the value and write to the backing list.
 * Readers wrap each stored object through the internal USPSAccount constructor, which shares the
 * object, so edits through a wrapper read from the list change the stored entry.
 * USPSAccountEnumerator applies the same wrapping during generic enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InShip {
	public sealed class USPSAccountList : ICloneable, IList<USPSAccount>, IList {
		/// <summary>
		/// Stores ShipAddress objects or null, never USPSAccount wrappers.
		/// </summary>
		IList m_List = null;
		bool readOnly = false;

		/// <summary>
		/// Adopts the caller's list as is. Changes made here are visible to any other holder of
		/// that list.
		/// </summary>
		internal USPSAccountList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		#region IList<USPSAccount> Members

		public void Add(USPSAccount value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Works on read-only lists too. Matching is by the unwrapped ShipAddress, not by wrapper
		/// identity.
		/// </summary>
		public bool Contains(USPSAccount value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(USPSAccount value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, USPSAccount value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Returns the result of the presence check made before the removal, so false means nothing
		/// was removed.
		/// </summary>
		public bool Remove(USPSAccount value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contained;
		}

		/// <summary>
		/// Copies while both the items and the free slots last. For example, copying four items at
		/// index 0 into a length-2 array stores only the first two, without error.
		/// </summary>
		public void CopyTo(USPSAccount[] array, int index) {
			IEnumerator ie = GetEnumerator();
			while (ie.MoveNext() && index < array.Length) array.SetValue(WrapHelper(ie.Current), index++);
		}

		public IEnumerator<USPSAccount> GetEnumerator() {
			return new USPSAccountEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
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
		/// Reads the raw backing list and wraps each element. A mismatched array element type
		/// raises an exception from Array.SetValue.
		/// </summary>
		public void CopyTo(Array array, int index) {
			IEnumerator ie = m_List.GetEnumerator();
			while (ie.MoveNext() && index < array.Length) array.SetValue(WrapHelper(ie.Current), index++);
		}

		/// <summary>
		/// A new USPSAccount is created for each engine object, so repeated reads give different
		/// wrappers around one stored ShipAddress.
		/// </summary>
		private static object Wrap(object o) {
			if (o is USPSAccount) return o;
			else return new USPSAccount((MimeCore.ShipAddress)o);
		}

		/// <summary>
		/// Accepts a ShipAddress or a USPSAccount. Any other type throws InvalidCastException at
		/// the cast.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is MimeCore.ShipAddress) return o;
			else return ((USPSAccount)o).Unwrap();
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
		
		#region ICollection<USPSAccount> Members

		/// <summary>
		/// Adds clones, so the two lists never share an account entry. The read-only check runs
		/// inside each Add.
		/// </summary>
		public void AddRange(USPSAccountList coll) {
			foreach (USPSAccount item in coll)
				Add((USPSAccount)item.Clone());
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
		/// This wrapper's own flag, independent of the backing list.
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

		public USPSAccount this[int index] {
			get {
				return (USPSAccount)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// The IList view enumerates through WrappingEnumerator, given the same Wrap.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones each element into a fresh ObjectList and copies the read-only flag. The list is
		/// filled before construction, so a read-only clone still contains every item.
		/// </summary>
		public object Clone() {
			IList newList = new MimeCore.ObjectList();
			for (int i = 0; i < this.Count; i++) {
				newList.Add(((USPSAccount)(this[i])).Clone());
			}
			return new USPSAccountList(newList, this.readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Forwards MoveNext and Reset to the inner enumerator and wraps only when Current is read.
	/// </summary>
	public class USPSAccountEnumerator : IEnumerator<USPSAccount>, IEnumerator {
		private MimeCore.WrapFunc Wrap;

		IEnumerator m_Enumerator = null;

		internal USPSAccountEnumerator(IEnumerator enumerator, MimeCore.WrapFunc wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}

		#region IEnumerator<USPSAccount> Members

		public USPSAccount Current {
			get {
				return (USPSAccount)WrapHelper(m_Enumerator.Current);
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
		/// Nulls the inner enumerator. Later calls throw NullReferenceException.
		/// </summary>
		public void Dispose() {
			m_Enumerator = null;
		}
		#endregion
	}
}
