/*
 * Presents a list of stored PackageLineItem objects as a list of FreightCommodityDetail wrappers.
 * Writes unwrap each incoming detail to its inner item before it reaches the backing IList. Reads
 * through the indexers, CopyTo or either enumerator build a fresh wrapper around the stored item,
 * so edits made through a returned wrapper change the item held in the list. The readOnly flag
 * fixed at construction blocks the mutating members; lookups and reads ignore it.
 * FreightCommodityDetailEnumerator does the wrapping for typed foreach loops.
 */
using System;
using MimeCore;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InShip {
    public sealed class FreightCommodityDetailList: ICloneable, IList<FreightCommodityDetail>, IList
    {
        /// <summary>
        /// Writes made through this class put inner PackageLineItem objects or null here, not
        /// wrappers.
        /// </summary>
        private IList m_List = null;
        private bool readOnly = false;

        /// <summary>
        /// The backing list is kept by reference, not copied, so the caller and this wrapper see
        /// each other's changes.
        /// </summary>
        internal FreightCommodityDetailList(IList list, bool readOnly)
        {
            m_List = list;
            this.readOnly = readOnly;
        }




        public void Add(FreightCommodityDetail value)
        {
            // The readOnly check runs before the backing list is touched, so a read-only list
            // throws with its contents unchanged.
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(FreightCommodityDetail value)
        {
            // Comparison is done on inner items, so a detail matches when it wraps an item the
            // backing list considers equal, not by wrapper identity.
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(FreightCommodityDetail value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, FreightCommodityDetail value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(FreightCommodityDetail value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            // Presence is tested first because IList.Remove returns nothing; the result is true
            // only if the item was there before removal.
            bool containsValue = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return containsValue;
        }

        public void CopyTo(FreightCommodityDetail[] array, int index)
        {
            // The typed enumerator already yields wrappers, and Wrap returns those unchanged.
            // Copying stops at whichever runs out first, so a short array receives only the
            // leading items.
            IEnumerator enumerator = GetEnumerator();
            while(enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
        }

        public IEnumerator<FreightCommodityDetail> GetEnumerator()
        {
            return new FreightCommodityDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
        }


        public int Add(object value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            // Returns the position reported by the backing list.
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }

        object IList.this[int index]
        {
            get { return WrapHelper(m_List[index]); }
            set
            {
                if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Remove(UnwrapHelper(value));
        }

        public void CopyTo(Array array, int index)
        {
            // Raw items are wrapped one by one, so the target array must be able to hold
            // FreightCommodityDetail objects, or Array.SetValue throws.
            IEnumerator enumerator = m_List.GetEnumerator();
            while (enumerator.MoveNext() && index < array.Length)
                array.SetValue(WrapHelper(enumerator.Current), index++);
        }

        /// <summary>
        /// Objects that are already wrappers are returned as they are; anything else must be a
        /// PackageLineItem, or the cast throws InvalidCastException.
        /// </summary>
        private static Object Wrap(Object o)
        {
            if (o is FreightCommodityDetail) return o;
            else return new FreightCommodityDetail((PackageLineItem)o);
        }

        /// <summary>
        /// This is the inverse of Wrap: inner items pass through and wrappers give up their item,
        /// while other types fail the cast.
        /// </summary>
        private static Object Unwrap(Object o)
        {
            if (o is PackageLineItem) return o;
            else return ((FreightCommodityDetail)o).Unwrap();
        }

        /// <summary>
        /// Null passes through both helpers, so null entries can be stored and are read back as
        /// null.
        /// </summary>
        private Object WrapHelper(Object o)
        {
            return (o == null ? null : Wrap(o));
        }

        private Object UnwrapHelper(Object o)
        {
            return (o == null ? null : Unwrap(o));
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        public bool IsSynchronized
        {
            get { return m_List.IsSynchronized; }
        }

        public Object SyncRoot
        {
            get { return m_List.SyncRoot; }
        }
        /// <summary>
        /// Clones are added, so afterwards this list and coll share no items; each Add checks
        /// readOnly, so a read-only target throws on the first item.
        /// </summary>
        public void AddRange(FreightCommodityDetailList coll)
        {
            foreach(FreightCommodityDetail item in coll)
            {
                this.Add((FreightCommodityDetail)item.Clone());
            }
        }


        public void Clear()
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Clear();
        }

        public bool IsFixedSize
        {
            get { return m_List.IsFixedSize; }
        }

        public bool IsReadOnly
        {
            get { return this.readOnly; }
        }

        public void RemoveAt(int index)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.RemoveAt(index);
        }

        public FreightCommodityDetail this[int index]
        {
            // Each get builds a new wrapper, so two reads of the same index return different
            // objects around one stored item.
            get { return (FreightCommodityDetail)WrapHelper(m_List[index]); }
            set
            {
                if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
                m_List[index] = UnwrapHelper(value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
        }

        /// <summary>
        /// This is a deep copy. The new ObjectList is filled before the list object exists, so the
        /// copy keeps the readOnly flag without its own check blocking the fill.
        /// </summary>
        public Object Clone()
        {
            ObjectList newInner = new ObjectList();
            for(int i = 0; i < this.Count; i++)
            {
                newInner.Add(this[i].Clone());
            }
            return new FreightCommodityDetailList(newInner, this.readOnly);
        }
    }

    public class FreightCommodityDetailEnumerator: IEnumerator<FreightCommodityDetail>
    {
        /// <summary>
        /// Delegate from the list that turns raw items into wrappers on every read of Current.
        /// </summary>
        private WrapFunc Wrap;
        private IEnumerator m_Enumerator = null;

        internal FreightCommodityDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
        {
            m_Enumerator = enumerator;
            this.Wrap = wrap;
        }

        protected Object WrapHelper(Object o)
        {
            return (o == null ? null : Wrap(o));
        }

        public FreightCommodityDetail Current
        {
            // Wrapping happens per read, so reading Current twice gives two wrappers over the same
            // item.
            get { return (FreightCommodityDetail)WrapHelper(m_Enumerator.Current); }
        }

        object IEnumerator.Current
        {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext()
        {
            return m_Enumerator.MoveNext();
        }

        public void Reset()
        {
            m_Enumerator.Reset();
        }

        public void Dispose()
        {
            // The inner enumerator is dropped rather than disposed; any later call here throws
            // NullReferenceException.
            m_Enumerator = null;
        }
    }
}
