/*
 * Wraps an engine-side StatusRecord as typed notification properties, with a typed list and
 * enumerator over collections of such records. Each property forwards to one inner get/set pair
 * and rethrows engine errors as InShipException. The list stores raw StatusRecord objects: it
 * unwraps a NotifyDetail before storing and creates a fresh NotifyDetail around the stored record
 * on each read or enumeration step. Mutating list members are blocked by a read-only flag fixed
 * when the list is built. Clone and AddRange copy records, while Add and the indexer setter store
 * the caller's record itself.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace nsoftware.InShip {

    /// <summary>
    /// Makes an instance expandable in a property grid, showing its properties as child rows.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NotifyDetail : System.ICloneable, System.IDisposable, MimeCore.IDescriptiveProps
    {
        /// <summary>
        /// The one inner record behind all properties. It is null after Dispose, when property
        /// access throws NullReferenceException rather than InShipException.
        /// </summary>
        MimeCore.StatusRecord obj = null;
        /// <summary>
        /// Starting values come from the inner parameterless constructor. The DefaultValue
        /// attributes are designer metadata and set nothing.
        /// </summary>
        public NotifyDetail()
        {
            obj = new MimeCore.StatusRecord();
        }
        /// <summary>
        /// The int-first overloads are picked by argument types. For example, (3, "x") binds to the
        /// two-argument int/string form, (3, 1, "x") to the recipientType form, and (3, "x", "y")
        /// to this one. Each forwards unchanged to the matching StatusRecord constructor.
        /// </summary>
        public NotifyDetail(int notificationFlags, string email, string message)
        {
            obj = new MimeCore.StatusRecord(notificationFlags, email, message);
        }
        public NotifyDetail(int notificationFlags, string email)
        {
            obj = new MimeCore.StatusRecord(notificationFlags, email);
        }
        public NotifyDetail(int notificationFlags, int recipientType, string email)
        {
            obj = new MimeCore.StatusRecord(notificationFlags, recipientType, email);
        }
        /// <summary>
        /// The only overload without flags. It passes name and fax to the inner constructor.
        /// </summary>
        public NotifyDetail(string name, string fax)
        {
            obj = new MimeCore.StatusRecord(name, fax);
        }
        /// <summary>
        /// Adopts a record without copying. NotifyDetailList.Wrap calls this, so edits made through
        /// the wrapper reach the stored record.
        /// </summary>
        internal NotifyDetail(MimeCore.StatusRecord obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Returns the shared inner record, or null after Dispose.
        /// </summary>
        internal MimeCore.StatusRecord Unwrap() { return obj; }
        /// <summary>
        /// Like every property in this class, it is backed by one inner accessor pair, here Label.
        /// Only MimeCore.EngineException is converted to InShipException.
        /// </summary>
        [DefaultValue("")]
        public String Aggregate {
            get {
                try {
                    return obj.GetLabel();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetLabel(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Detail accessors. The address text is forwarded without any format
        /// check here.
        /// </summary>
        [DefaultValue("")]
        public String Email {
            get {
                try {
                    return obj.GetDetail();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetDetail(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Code accessors.
        /// </summary>
        [DefaultValue("")]
        public String Fax {
            get {
                try {
                    return obj.GetCode();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCode(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Note accessors.
        /// </summary>
        [DefaultValue("")]
        public String Message {
            get {
                try {
                    return obj.GetNote();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetNote(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Reason accessors.
        /// </summary>
        [DefaultValue("")]
        public String Name {
            get {
                try {
                    return obj.GetReason();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetReason(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Flags int. Any int, including 0 or a negative value, is forwarded
        /// with no check in this wrapper.
        /// </summary>
        [DefaultValue((int)0)]
        public int NotificationFlags {
            get {
                try {
                    return obj.GetFlags();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetFlags(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Stored as the inner Level int and cast in both directions. The cast checks nothing, so
        /// an int with no named TRecipientTypes member reads back as that raw number.
        /// </summary>
        [DefaultValue(TRecipientTypes.rtUnspecified)]
        public TRecipientTypes RecipientType {
            get {
                try {
                    return (TRecipientTypes)obj.GetLevel();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetLevel((int)value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }

        /// <summary>
        /// Disposes the record only if it implements IDisposable, then nulls it. A second call just
        /// assigns null again.
        /// </summary>
        public void Dispose() {
            if (obj != null && obj is IDisposable) {
                ((IDisposable)obj).Dispose();
            }
            obj = null;
        }

        /// <summary>
        /// Wraps the inner record's Clone result in a new NotifyDetail. A result that is not a
        /// StatusRecord throws InvalidCastException.
        /// </summary>
        public object Clone() {
            return new NotifyDetail((MimeCore.StatusRecord)obj.Clone());
        }
        /// <summary>
        /// Hidden from IntelliSense. It delegates to the inner record when it implements
        /// IDescriptiveProps, and otherwise returns an empty array, including after Dispose.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
            }
            else return new string[0];
        }
        /// <summary>
        /// Same delegation, returning false when there is no inner answer.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
            }
            else return false;
        }
}

#region NotifyDetailList class
/// <summary>
/// Typed list over an untyped IList of StatusRecord entries. Both interface variants route writes
/// through Unwrap and reads through Wrap.
/// </summary>
public sealed class NotifyDetailList : System.ICloneable, System.Collections.Generic.IList<NotifyDetail>, System.Collections.IList
{
        /// <summary>
        /// The list handed in by the creator, not a copy. Changes made by its owner show up here,
        /// and changes made here show up there.
        /// </summary>
        System.Collections.IList m_List = null;
        /// <summary>
        /// Fixed at construction. Mutating members test it first and throw NotSupportedException;
        /// read members ignore it.
        /// </summary>
        bool readOnly = false;

        internal NotifyDetailList(System.Collections.IList list, bool readOnly) {
                m_List = list;
                this.readOnly = readOnly;
        }

        #region IList Members
        /// <summary>
        /// Stores the caller's own inner record, so edits through value afterwards change this
        /// entry. A null value is stored as null.
        /// </summary>
        public void Add(NotifyDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));
        }
        /// <summary>
        /// Looks up the unwrapped record, so any NotifyDetail wrapping the same StatusRecord
        /// matches.
        /// </summary>
        public bool Contains(NotifyDetail value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        public int IndexOf(NotifyDetail value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        public void Insert(int index, NotifyDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }
        /// <summary>
        /// Checks Contains before removing to report whether an entry existed. Example: removing an
        /// absent item leaves Count unchanged and returns false.
        /// </summary>
        public bool Remove(NotifyDetail value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            bool wasThere = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return wasThere;
        }
        #endregion

        #region ICollection Members
        /// <summary>
        /// The enumerator already yields NotifyDetail objects, and Wrap returns those unchanged.
        /// Copying ends at the array's last slot without an exception. Example: 4 items copied into
        /// a length-2 array at index 0 fill slots 0 and 1 only.
        /// </summary>
        public void CopyTo(NotifyDetail[] array, int index) {
            System.Collections.IEnumerator e = GetEnumerator();
            while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Hands the raw enumerator to a NotifyDetailEnumerator that wraps each element on access.
        /// </summary>
        public System.Collections.Generic.IEnumerator<NotifyDetail> GetEnumerator() {
            return new NotifyDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
        }
        #endregion

        #region IList Members

        /// <summary>
        /// Accepts a NotifyDetail or a raw StatusRecord. Other types fail with InvalidCastException
        /// inside Unwrap.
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
        /// Behaves the same as the typed indexer, reached through the non-generic IList.
        /// </summary>
        object System.Collections.IList.this[int index] {
                get { return WrapHelper(m_List[index]); }
                set {
                    if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                    m_List[index] = UnwrapHelper(value);
                }
        }

        /// <summary>
        /// Removes without reporting whether anything was found.
        /// </summary>
        public void Remove(object value) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Remove(UnwrapHelper(value));
        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Wraps each raw entry into the untyped array, stopping at its end as the typed CopyTo
        /// does.
        /// </summary>
        public void CopyTo(Array array, int index) {
            System.Collections.IEnumerator e = m_List.GetEnumerator();
            while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
        }

        /// <summary>
        /// Returns a NotifyDetail unchanged. Otherwise it casts to StatusRecord, and any other type
        /// throws InvalidCastException.
        /// </summary>
        private static Object Wrap(Object o) {
            if(o is NotifyDetail) return o;
            else return new NotifyDetail((MimeCore.StatusRecord)o);
        }

        /// <summary>
        /// Returns a StatusRecord unchanged; otherwise the value must be a NotifyDetail.
        /// </summary>
        private static Object Unwrap(Object o) {
            if(o is MimeCore.StatusRecord) return o;
            else return ((NotifyDetail)o).Unwrap();
        }

        /// <summary>
        /// Without this check, Wrap(null) would produce a NotifyDetail around a null record instead
        /// of null.
        /// </summary>
        private Object WrapHelper(Object o) {
            return o == null ? null : Wrap(o);
        }

        /// <summary>
        /// Without this check, Unwrap(null) would throw NullReferenceException; here null stays
        /// null.
        /// </summary>
        private Object UnwrapHelper(Object o) {
            return o == null ? null : Unwrap(o);
        }

        /// <summary>
        /// Count, IsSynchronized and SyncRoot are forwarded from the underlying list.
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
        /// Adds a clone of each item, so this list never shares records with coll. Every Add checks
        /// readOnly, so a read-only target throws at the first item, but only when coll is not
        /// empty.
        /// </summary>
        public void AddRange(NotifyDetailList coll) {
            foreach(NotifyDetail item in coll) {
                Add((NotifyDetail)item.Clone());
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
        /// Reports the wrapper's own flag, which can differ from the underlying list's.
        /// </summary>
        public bool IsReadOnly {
            get { return readOnly; }
        }

        public void RemoveAt(int index) {
            if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.RemoveAt(index);
        }

        /// <summary>
        /// Every get wraps the stored record anew. Setting a property on the result still changes
        /// the stored entry.
        /// </summary>
        public NotifyDetail this[int index] {
                get { return (NotifyDetail)WrapHelper(m_List[index]); }
                set {
                    if(readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                    m_List[index] = UnwrapHelper(value);
                }
        }

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator uses MimeCore.WrappingEnumerator with the same Wrap function.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
        }

        #endregion

        /// <summary>
        /// Builds a new MimeCore.ObjectList from element clones read through the typed indexer, and
        /// keeps the readOnly setting.
        /// </summary>
        public object Clone() {
            MimeCore.ObjectList coll = new MimeCore.ObjectList();
            for(int i = 0;i < Count;i++) {
                coll.Add(this[i].Clone());
            }
            return new NotifyDetailList(coll, readOnly);
        }
}

/// <summary>
/// Passes moves through to the raw enumerator and wraps an element only when Current is read.
/// </summary>
public class NotifyDetailEnumerator : System.Collections.Generic.IEnumerator<NotifyDetail>, System.Collections.IEnumerator
{
        /// <summary>
        /// The list's Wrap function, applied to each raw element on access.
        /// </summary>
        private MimeCore.WrapFunc Wrap;
        System.Collections.IEnumerator m_Enumerator = null;

        internal NotifyDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap) {
                m_Enumerator = enumerator;
                Wrap = wrap;
        }

        protected Object WrapHelper(Object o) {
            return o == null ? null : Wrap(o);
        }

        #region IEnumerator Members

        /// <summary>
        /// A new NotifyDetail is built every time this is read.
        /// </summary>
        public NotifyDetail Current {
                get { return (NotifyDetail)WrapHelper(m_Enumerator.Current); }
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
        /// Only drops the underlying enumerator reference. Any later MoveNext, Reset or Current
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }

        #endregion
}
#endregion
}
