/*
 * Presents an untyped IList of ExportRecord objects as a typed list of PackageDetail, wrapping
 * items on the way out and unwrapping them on the way in. Everything stored through this class is
 * a raw record or null, and each read wraps the stored record again unless it is already a
 * PackageDetail. The readOnly flag, fixed at construction, makes every mutating member throw
 * NotSupportedException, while lookups, copying and enumeration still work.
 * PackageDetailEnumerator applies the same wrapping during foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MimeCore;
namespace nsoftware.InShip {
  public sealed class PackageDetailList : ICloneable, IList<PackageDetail>, IList {
			private IList m_List = null;
			private bool readOnly = false;
			/// <summary>
			/// Keeps the passed list itself rather than a copy, so changes made here and by the
			/// list's owner are seen by both.
			/// </summary>
			internal PackageDetailList(IList list, bool readOnly) {
				m_List = list;
				this.readOnly = readOnly;
			}
			public void Add(PackageDetail value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.Add( UnwrapHelper(value) );
			}
			/// <summary>
			/// Compares the unwrapped record, so two different PackageDetail wrappers around the
			/// same record count as the same item.
			/// </summary>
			public bool Contains(PackageDetail value) {
				return m_List.Contains( UnwrapHelper(value) );
			}
			public int IndexOf(PackageDetail value) {
				return m_List.IndexOf( UnwrapHelper(value) );
			}
			public void Insert(int index, PackageDetail value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.Insert(index, UnwrapHelper(value));
			}
			public bool Remove(PackageDetail value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				// IList.Remove returns nothing, so Contains is checked first to report whether a
				// match existed; both calls unwrap to the same record.
				bool contains = m_List.Contains(UnwrapHelper(value));
				m_List.Remove(UnwrapHelper(value));
				return contains;
			}
			/// <summary>
			/// Stops when the array is full instead of throwing: five items copied into a 3-slot
			/// array from index 1 fill slots 1 and 2 only.
			/// </summary>
			public void CopyTo(PackageDetail[] array, int index) {
				IEnumerator en = this.GetEnumerator();
				while (en.MoveNext() && index < array.Length)
					array.SetValue( WrapHelper(en.Current), index++ );
			}
			public IEnumerator<PackageDetail> GetEnumerator() {
				// The enumerator wraps lazily, so each Current read during iteration gets a
				// wrapper over the live record.
				return new PackageDetailEnumerator( m_List.GetEnumerator(),  new WrapFunc(Wrap) );
			}
			public int Add(object value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				return m_List.Add( UnwrapHelper(value) );
			}
			public bool Contains(object value) {
				return m_List.Contains( UnwrapHelper(value) );
			}
			public int IndexOf(object value) {
				return m_List.IndexOf( UnwrapHelper(value) );
			}
			public void Insert(int index, object value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.Insert(index, UnwrapHelper(value));
			}
			object IList.this[int index] {
				get { return WrapHelper( m_List[index] ); }
				set { 
					if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
					m_List[index] = UnwrapHelper(value);
				}
			}
			public void Remove(object value) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.Remove( UnwrapHelper(value) );
			}
			/// <summary>
			/// Same early stop as the typed CopyTo, but enumerates the raw list and wraps each
			/// record itself.
			/// </summary>
			public void CopyTo(Array array, int index) {
				IEnumerator en = m_List.GetEnumerator();
				while (en.MoveNext() && index < array.Length)
					array.SetValue( WrapHelper(en.Current), index++ );
			}
			
			/// <summary>
			/// Leaves PackageDetail objects as they are and wraps anything else as a record, so a
			/// non-null item of another type raises InvalidCastException.
			/// </summary>
			private static object Wrap(object o) { if (o is PackageDetail) return o; else return new PackageDetail( (ExportRecord) o);}
			private static object Unwrap(object o) {if (o is ExportRecord) return o; else return ((PackageDetail) o).Unwrap();}
			/// <summary>
			/// Null passes through both helpers untouched, so null slots stay null in both
			/// directions.
			/// </summary>
			private object WrapHelper(object o) { return o == null ? null : Wrap(o); }
			private object UnwrapHelper(object o) {return o == null ? null : Unwrap(o); }
			public int Count {
				get { return m_List.Count; }
			}
			public bool IsSynchronized {
				get { return m_List.IsSynchronized; }
			}
			public object SyncRoot {
				get { return m_List.SyncRoot; }
			}
			/// <summary>
			/// Adds clones rather than the source items, so the two lists never share records, and
			/// each Add still honours this list's readOnly flag.
			/// </summary>
			public void AddRange(PackageDetailList coll) {
				foreach(var a in coll) {
					this.Add( (PackageDetail) a.Clone() );
				}
			}
			public void Clear() {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.Clear();
			}
			public bool IsFixedSize {
				get { return m_List.IsFixedSize; }
			}
			public bool IsReadOnly {
				get { return readOnly; }
			}
			public void RemoveAt(int index) {
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List.RemoveAt(index);
			}
      public PackageDetail this[int index] {
				get { return (PackageDetail) WrapHelper( m_List[index] ); }
				set { 
					if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
					m_List[index] = UnwrapHelper(value);
				}
			}

			#region IEnumerable Members
			IEnumerator IEnumerable.GetEnumerator() {
				return new WrappingEnumerator( m_List.GetEnumerator(), new WrapFunc(Wrap) );
			}
			#endregion
			#region ICloneable Members
			/// <summary>
			/// Clones each wrapped item and stores the unwrapped copy in a new ObjectList, so the
			/// copy holds independent records and keeps this list's readOnly setting.
			/// </summary>
			public object Clone()
			{
				ObjectList rtn = new ObjectList();
				for (int i = 0; i < Count; i++) {
					rtn.Add( UnwrapHelper(this[i].Clone()) );
				}
				return new PackageDetailList (rtn, readOnly);
			}
			#endregion

	}
	/// <summary>
	/// Forwards MoveNext and Reset to the inner enumerator and passes each Current through the
	/// supplied wrap function; Dispose only drops the inner enumerator reference.
	/// </summary>
	public class PackageDetailEnumerator : IEnumerator<PackageDetail> {
			private WrapFunc Wrap;
			private IEnumerator m_Enumerator = null;
			internal PackageDetailEnumerator(IEnumerator enumerator, WrapFunc wrap) {
				m_Enumerator = enumerator;
				Wrap = wrap;
			}
			protected object WrapHelper(object o) { return o == null ? null : Wrap(o); }
			public PackageDetail Current { 
				get { return (PackageDetail) WrapHelper(m_Enumerator.Current); } }
			object IEnumerator.Current {
				get { return WrapHelper(m_Enumerator.Current); } }
			public bool MoveNext() {
				return m_Enumerator.MoveNext();
			}
			public void Reset() {
				m_Enumerator.Reset();
			}
			public void Dispose() { m_Enumerator = null; }
	}
}
