/*
 * Presents a plain IList of MimeCore.RateQuote objects as a typed list of CommercialInvoiceDetail.
 * Values going in are unwrapped to their inner objects, and values coming out are wrapped afresh.
 * Each read therefore returns a new wrapper sharing the stored inner object. A readOnly flag fixed
 * at construction makes every mutating call throw NotSupportedException, but items read from the
 * list can still be changed through their properties. CommercialInvoiceDetailEnumerator wraps
 * items lazily during enumeration using the same static Wrap function the list uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using nsoftware.InShip;

namespace nsoftware.InShip {

	public sealed class CommercialInvoiceDetailList : ICloneable, IList<CommercialInvoiceDetail>, IList {
		/// <summary>
		/// Backing list supplied by the caller and kept by reference, so changes made through
		/// either side are visible to both.
		/// </summary>
		private IList m_List = null;

		/// <summary>
		/// Guards only calls made through this wrapper; it does not make the backing list or its
		/// items immutable.
		/// </summary>
		private bool readOnly = false;

		internal CommercialInvoiceDetailList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(CommercialInvoiceDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Compares the unwrapped inner object, so any wrapper around the same stored RateQuote
		/// matches the entry.
		/// </summary>
		public bool Contains(CommercialInvoiceDetail value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(CommercialInvoiceDetail value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, CommercialInvoiceDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Checks presence first because IList.Remove returns nothing; the result tells whether a
		/// matching entry existed before removal.
		/// </summary>
		public bool Remove(CommercialInvoiceDetail value) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			bool result = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return result;
		}

		/// <summary>
		/// Copies until either the list or the array runs out, without throwing; three items copied
		/// into a length-4 array from index 2 fill slots 2 and 3 and skip the third. Items from
		/// GetEnumerator are already wrappers, which Wrap returns unchanged.
		/// </summary>
		public void CopyTo(CommercialInvoiceDetail[] array, int index) {
			IEnumerator e = GetEnumerator();
			while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
		}

		public IEnumerator<CommercialInvoiceDetail> GetEnumerator() {
			return new CommercialInvoiceDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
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
		/// Reads raw entries from the backing list and wraps each one, with the same stop-when-full
		/// rule as the typed overload.
		/// </summary>
		public void CopyTo(Array array, int index) {
			IEnumerator e = m_List.GetEnumerator();
			while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Accepts either a wrapper or a raw RateQuote, so backing lists holding either kind read
		/// back correctly; any other type fails the cast.
		/// </summary>
		private static object Wrap(object o) {
			if (o is CommercialInvoiceDetail) return o;
			else return new CommercialInvoiceDetail((MimeCore.RateQuote)o);
		}

		private static object Unwrap(object o) {
			if (o is MimeCore.RateQuote) return o;
			else return ((CommercialInvoiceDetail)o).Unwrap();
		}

		/// <summary>
		/// Null passes through both helpers, so a null entry is stored as null and read back as
		/// null.
		/// </summary>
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

		/// <summary>
		/// Adds clones so the two lists do not share inner objects; on a read-only list the first
		/// Add throws and nothing is added.
		/// </summary>
		public void AddRange(CommercialInvoiceDetailList coll) {
			foreach (CommercialInvoiceDetail item in coll) {
				Add(((CommercialInvoiceDetail)item.Clone()));
			}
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

		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}

		public void RemoveAt(int index) {
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Each get builds a new wrapper, so two reads of one index give different objects over the
		/// same inner RateQuote, and disposing either disposes the stored entry.
		/// </summary>
		public CommercialInvoiceDetail this[int index] {
			get {
				return (CommercialInvoiceDetail)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			 return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		/// <summary>
		/// Clones each item and unwraps the clone before storing it, so the new ObjectList holds
		/// separate RateQuote objects; the copy keeps this list's read-only flag.
		/// </summary>
		public object Clone() {

			MimeCore.ObjectList newList = new MimeCore.ObjectList();
			for (int i = 0; i < Count; i++) {
				newList.Add(UnwrapHelper(this[i].Clone()));
			}
			return new CommercialInvoiceDetailList(newList, readOnly);
		}

	}

	/// <summary>
	/// Forwards movement to the underlying enumerator and wraps the current item on each access, so
	/// every read of Current yields a new wrapper.
	/// </summary>
	public class CommercialInvoiceDetailEnumerator: IEnumerator<CommercialInvoiceDetail> {
		private MimeCore.WrapFunc Wrap;

		private IEnumerator m_Enumerator = null;

		internal CommercialInvoiceDetailEnumerator(IEnumerator enumerator, MimeCore.WrapFunc wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}

		public CommercialInvoiceDetail Current { 
			get { 
				return (CommercialInvoiceDetail)WrapHelper(m_Enumerator.Current);
			}
		}
		object IEnumerator.Current {
			get { return WrapHelper(m_Enumerator.Current);}
		}

		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}

		/// <summary>
		/// Drops only the reference to the inner enumerator; any later MoveNext, Reset or Current
		/// throws NullReferenceException.
		/// </summary>
		public void Dispose() {
			m_Enumerator = null;
		}
	}

}
