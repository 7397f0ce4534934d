/*
 * Wraps an engine-side contact record as typed string properties, with a typed list and enumerator
 * over collections of such records. Each property forwards to one get/set pair on the wrapped
 * Address2 and rethrows engine errors as InShipException. The list holds raw inner records: writes
 * unwrap a ContactDetail to its inner object, and reads build a new ContactDetail around the
 * stored object. Two reads of one index therefore return different wrappers that share the same
 * data. A read-only flag fixed at construction blocks every change made through the list.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace nsoftware.InShip {

    /// <summary>
    /// Lets a property grid expand an instance into its individual properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ContactDetail : System.ICloneable, System.IDisposable, MimeCore.IDescriptiveProps
    {
        /// <summary>
        /// The single shared inner record. It stays non-null until Dispose nulls it; after that,
        /// properties throw NullReferenceException instead of InShipException.
        /// </summary>
        MimeCore.Address2 obj = null;
        /// <summary>
        /// The inner parameterless constructor decides the starting values. DefaultValue attributes
        /// below only describe designer defaults.
        /// </summary>
        public ContactDetail()
        {
            obj = new MimeCore.Address2();
        }
        /// <summary>
        /// Each overload adds one trailing argument and forwards them all, in order, to the
        /// matching Address2 constructor.
        /// </summary>
        public ContactDetail(string firstName, string lastName, string phone)
        {
            obj = new MimeCore.Address2(firstName, lastName, phone);
        }
        public ContactDetail(string firstName, string lastName, string phone, string email)
        {
            obj = new MimeCore.Address2(firstName, lastName, phone, email);
        }
        public ContactDetail(string firstName, string lastName, string phone, string email, string company)
        {
            obj = new MimeCore.Address2(firstName, lastName, phone, email, company);
        }
        /// <summary>
        /// Adopts a stored record without copying it. ContactDetailList.Wrap calls this on each
        /// read, so edits through the returned wrapper change the list's stored entry.
        /// </summary>
        internal ContactDetail(MimeCore.Address2 obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Returns the live inner record. The list stores this reference, which ties the list entry
        /// to this wrapper.
        /// </summary>
        internal MimeCore.Address2 Unwrap() { return obj; }
        /// <summary>
        /// Every property here forwards to one accessor pair. Only MimeCore.EngineException is
        /// translated, into InShipException; any other exception propagates as is.
        /// </summary>
        [DefaultValue("")]
        public String Company {
            get {
                try {
                    return obj.GetPhone();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetPhone(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        [DefaultValue("")]
        public String Email {
            get {
                try {
                    return obj.GetEmail();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetEmail(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Reference accessors.
        /// </summary>
        [DefaultValue("")]
        public String Fax {
            get {
                try {
                    return obj.GetReference();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetReference(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        [DefaultValue("")]
        public String FirstName {
            get {
                try {
                    return obj.GetFirstName();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetFirstName(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        [DefaultValue("")]
        public String LastName {
            get {
                try {
                    return obj.GetLastName();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetLastName(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner MiddleName accessors. This wrapper checks no length, so a value
        /// longer than one character is forwarded as given.
        /// </summary>
        [DefaultValue("")]
        public String MiddleInitial {
            get {
                try {
                    return obj.GetMiddleName();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetMiddleName(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        [DefaultValue("")]
        public String Phone {
            get {
                try {
                    return obj.GetCompany();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCompany(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }

        /// <summary>
        /// Disposes the inner record only if it implements IDisposable, then nulls it. Repeat calls
        /// are harmless because of the null check.
        /// </summary>
        public void Dispose() {
            if (obj != null && obj is IDisposable) {
                ((IDisposable)obj).Dispose();
            }
            obj = null;
        }

        /// <summary>
        /// Wraps the inner record's own Clone result in a new ContactDetail. A result that is not
        /// an Address2 throws InvalidCastException at the cast.
        /// </summary>
        public object Clone() {
            return new ContactDetail((MimeCore.Address2)obj.Clone());
        }
        /// <summary>
        /// Hidden from IntelliSense. It delegates when the inner record implements
        /// IDescriptiveProps; otherwise, or when obj is null after Dispose, it returns an empty
        /// array.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
            }
            else return new string[0];
        }
        /// <summary>
        /// Mirrors GetDescriptiveProps, returning false when no inner answer is available.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
            }
            else return false;
        }
}

#region ContactDetailList class
/// <summary>
/// Typed list view over an untyped IList of Address2 records. Both the generic and the non-generic
/// IList members funnel through Wrap and Unwrap, so each accepts either wrappers or raw records.
/// </summary>
public sealed class ContactDetailList : System.ICloneable, System.Collections.Generic.IList<ContactDetail>, System.Collections.IList
{
        /// <summary>
        /// The caller's list, used directly and not copied. Its owner sees every change made here
        /// and can change it outside the readOnly check. Entries added through this class are
        /// Address2 objects or null, never wrappers.
        /// </summary>
        System.Collections.IList m_List = null;
        /// <summary>
        /// Set once in the constructor. Each mutating member checks it first and throws
        /// NotSupportedException; reads ignore it.
        /// </summary>
        bool readOnly = false;

        internal ContactDetailList(System.Collections.IList list, bool readOnly) {
                m_List = list;
                this.readOnly = readOnly;
        }

        #region IList Members
        /// <summary>
        /// Stores value's own inner record without cloning it. Later edits through value therefore
        /// show in the list, and a null value is stored as null.
        /// </summary>
        public void Add(ContactDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));
        }
        /// <summary>
        /// Compares inner records, so a different ContactDetail wrapping the same Address2 is
        /// found.
        /// </summary>
        public bool Contains(ContactDetail value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        public int IndexOf(ContactDetail value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        public void Insert(int index, ContactDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }
        /// <summary>
        /// Contains runs before Remove to produce the bool that IList.Remove does not return.
        /// Example: for a list holding A, Remove(A) returns true, and Remove(B) leaves the list
        /// alone and returns false.
        /// </summary>
        public bool Remove(ContactDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            bool wasThere = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return wasThere;
        }
        #endregion

        #region ICollection Members
        /// <summary>
        /// GetEnumerator already yields wrappers, and Wrap passes a ContactDetail back unchanged,
        /// so the extra WrapHelper adds nothing. Copying stops at the array end. Example: with 5
        /// items, an array of length 3 and index 1, items 0 and 1 land in slots 1 and 2, and the
        /// rest are left out without an exception.
        /// </summary>
        public void CopyTo(ContactDetail[] array, int index) {
            System.Collections.IEnumerator e = GetEnumerator();
            while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Builds wrappers lazily, one new ContactDetail each time Current is read.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ContactDetail> GetEnumerator() {
            return new ContactDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
        }
        #endregion

        #region IList Members

        /// <summary>
        /// Accepts a ContactDetail or a raw Address2, since Unwrap passes the latter through. Any
        /// other type throws InvalidCastException. The returned index is whatever m_List.Add
        /// reports.
        /// </summary>
        public int Add(object value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value) {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }


        /// <summary>
        /// Behaves the same as the typed indexer, for callers using the non-generic IList.
        /// </summary>
        object System.Collections.IList.this[int index] {
                get { return WrapHelper(m_List[index]); }
                set {
                    if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                    m_List[index] = UnwrapHelper(value);
                }
        }

        /// <summary>
        /// Unlike the typed Remove, this one does no Contains check and reports nothing.
        /// </summary>
        public void Remove(object value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Remove(UnwrapHelper(value));
        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Reads raw entries and wraps each one, stopping at the array end exactly like the typed
        /// CopyTo.
        /// </summary>
        public void CopyTo(Array array, int index) {
            System.Collections.IEnumerator e = m_List.GetEnumerator();
            while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
        }

        /// <summary>
        /// A ContactDetail comes back unchanged. Anything else is cast to Address2, so a foreign
        /// type throws InvalidCastException.
        /// </summary>
        private static Object Wrap(Object o) {
            if(o is ContactDetail) return o;
            else return new ContactDetail((MimeCore.Address2)o);
        }

        /// <summary>
        /// A raw Address2 passes through. Anything else must be a ContactDetail, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private static Object Unwrap(Object o) {
            if(o is MimeCore.Address2) return o;
            else return ((ContactDetail)o).Unwrap();
        }

        /// <summary>
        /// The null check matters: Wrap(null) would not return null but a ContactDetail around a
        /// null record. This keeps null entries reading back as null.
        /// </summary>
        private Object WrapHelper(Object o) {
            return o == null ? null : Wrap(o);
        }

        /// <summary>
        /// Without this check, Unwrap(null) would cast null to ContactDetail and then call Unwrap
        /// on it, throwing NullReferenceException. Here null is stored as null.
        /// </summary>
        private Object UnwrapHelper(Object o) {
            return o == null ? null : Unwrap(o);
        }

        /// <summary>
        /// Count, IsSynchronized and SyncRoot come straight from the underlying list.
        /// </summary>
        public int Count {
                get { return m_List.Count; }
        }

        public bool IsSynchronized {
                get { return m_List.IsSynchronized; }
        }

        public object SyncRoot {
                get { return m_List.SyncRoot; }
        }
        #endregion

        /// <summary>
        /// Adds clones of coll's items rather than their inner records, unlike Add, so the two
        /// lists keep separate entries. Each Add checks readOnly. A read-only target therefore
        /// throws on the first item, while an empty coll changes nothing and throws nothing.
        /// </summary>
        public void AddRange(ContactDetailList coll) {
            foreach(ContactDetail item in coll) {
                Add((ContactDetail)item.Clone());
            }
        }

        public void Clear() {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Clear();
        }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        /// <summary>
        /// Reports this wrapper's own flag, not m_List.IsReadOnly.
        /// </summary>
        public bool IsReadOnly {
            get { return readOnly; }
        }

        public void RemoveAt(int index) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.RemoveAt(index);
        }

        /// <summary>
        /// Each get returns a new wrapper around the stored record. For example, list[0].FirstName
        /// = "A" still changes the stored entry, because that wrapper shares the record.
        /// </summary>
        public ContactDetail this[int index] {
                get { return (ContactDetail)WrapHelper(m_List[index]); }
                set {
                    if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                    m_List[index] = UnwrapHelper(value);
                }
        }

        #region IEnumerable Members

        /// <summary>
        /// The non-generic path uses MimeCore.WrappingEnumerator with the same Wrap function, so
        /// both enumerators yield ContactDetail objects.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
        }

        #endregion

        /// <summary>
        /// Fills a fresh MimeCore.ObjectList with clones taken through the typed indexer, and
        /// carries the readOnly flag over. Cloning a read-only list therefore gives a read-only
        /// copy.
        /// </summary>
        public object Clone() {
            MimeCore.ObjectList coll = new MimeCore.ObjectList();
            for(int i = 0;i < Count;i++) {
                coll.Add(this[i].Clone());
            }
            return new ContactDetailList(coll, readOnly);
        }
}

/// <summary>
/// Forwards moves to the underlying enumerator and wraps an element only when Current is read.
/// </summary>
public class ContactDetailEnumerator : System.Collections.Generic.IEnumerator<ContactDetail>, System.Collections.IEnumerator
{
        /// <summary>
        /// The wrapping function supplied by the list, applied to each raw element.
        /// </summary>
        private MimeCore.WrapFunc Wrap;
        System.Collections.IEnumerator m_Enumerator = null;

        internal ContactDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap) {
                m_Enumerator = enumerator;
                Wrap = wrap;
        }

        /// <summary>
        /// Keeps null elements as null instead of handing null to Wrap.
        /// </summary>
        protected Object WrapHelper(Object o) {
            return o == null ? null : Wrap(o);
        }

        #region IEnumerator Members

        /// <summary>
        /// Each read builds a new wrapper over the current raw element.
        /// </summary>
        public ContactDetail Current {
                get { return (ContactDetail)WrapHelper(m_Enumerator.Current); }
        }
        Object System.Collections.IEnumerator.Current {
                get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Only drops the reference to the underlying enumerator. Any later MoveNext, Reset or
        /// Current throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }

        #endregion
}
#endregion
}
