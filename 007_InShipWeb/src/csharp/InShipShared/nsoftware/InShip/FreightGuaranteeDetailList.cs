/*
 * Defines FreightGuaranteeDetail, a wrapper around one TrackingOption, and a list type that
 * presents stored TrackingOption objects as those wrappers. The list unwraps each detail on the
 * way in and wraps each stored option in a new FreightGuaranteeDetail on the way out, so data
 * lives only in the options. Any wrapper the list hands out edits the shared option directly. A
 * readOnly flag fixed at construction blocks the mutating members, while Contains, IndexOf, Count
 * and reads stay available. FreightGuaranteeDetail maps Date to the option's text and Type to its
 * integer code, and rethrows engine failures as InShipException.
 */
using System;
using MimeCore;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InShip {
    public sealed class FreightGuaranteeDetailList: ICloneable, IList<FreightGuaranteeDetail>, IList
    {
        /// <summary>
        /// Holds TrackingOption objects or null, as put there by UnwrapHelper; wrappers exist only
        /// transiently on reads.
        /// </summary>
        private IList m_List = null;
        private bool readOnly = false;

        /// <summary>
        /// Shares the caller's list instead of copying it, so changes made by either side are
        /// visible to the other.
        /// </summary>
        internal FreightGuaranteeDetailList(IList list, bool readOnly)
        {
            m_List = list;
            this.readOnly = readOnly;
        }




        public void Add(FreightGuaranteeDetail value)
        {
            // A read-only list throws NotSupportedException here and in every other mutator before
            // any change is made.
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(FreightGuaranteeDetail value)
        {
            // Equality is decided on the inner TrackingOption, not on the wrapper instance passed
            // in.
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(FreightGuaranteeDetail value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, FreightGuaranteeDetail value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(FreightGuaranteeDetail value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            // IList.Remove reports nothing, so membership is checked first; the return is true
            // only when the option was present.
            bool containsValue = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return containsValue;
        }

        public void CopyTo(FreightGuaranteeDetail[] array, int index)
        {
            // The typed enumerator yields wrappers already, and WrapHelper leaves them as they
            // are. The loop ends when either the list or the array runs out, so extra items are
            // skipped for a short array.
            IEnumerator enumerator = GetEnumerator();
            while(enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
        }

        public IEnumerator<FreightGuaranteeDetail> GetEnumerator()
        {
            // Typed enumeration wraps lazily, one item per read of Current.
            return new FreightGuaranteeDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
        }


        public int Add(object value)
        {
            if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
            // The index comes from the backing list; a value that is neither a
            // FreightGuaranteeDetail nor a TrackingOption fails the cast in Unwrap.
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
            // Wraps each raw option, so the array's element type must accept
            // FreightGuaranteeDetail objects for SetValue to succeed.
            IEnumerator enumerator = m_List.GetEnumerator();
            while (enumerator.MoveNext() && index < array.Length)
                array.SetValue(WrapHelper(enumerator.Current), index++);
        }

        /// <summary>
        /// Wrappers pass through unchanged; any other non-null object is cast to TrackingOption,
        /// and the cast throws for other types.
        /// </summary>
        private static Object Wrap(Object o)
        {
            if (o is FreightGuaranteeDetail) return o;
            else return new FreightGuaranteeDetail((TrackingOption)o);
        }

        /// <summary>
        /// Returns the option held by a wrapper, or the option itself when given one.
        /// </summary>
        private static Object Unwrap(Object o)
        {
            if (o is TrackingOption) return o;
            else return ((FreightGuaranteeDetail)o).Unwrap();
        }

        /// <summary>
        /// Null is neither wrapped nor unwrapped, which keeps null entries round-tripping as null.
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
        /// Each item is cloned before adding, so the two lists do not share options afterwards.
        /// </summary>
        public void AddRange(FreightGuaranteeDetailList coll)
        {
            foreach(FreightGuaranteeDetail item in coll)
            {
                this.Add((FreightGuaranteeDetail)item.Clone());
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

        public FreightGuaranteeDetail this[int index]
        {
            // The getter creates a new wrapper each time around the same stored option.
            get { return (FreightGuaranteeDetail)WrapHelper(m_List[index]); }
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
        /// Clones every option into a new ObjectList before the list wrapper is built, so a
        /// read-only source still yields a filled read-only copy.
        /// </summary>
        public Object Clone()
        {
            ObjectList newInner = new ObjectList();
            for(int i = 0; i < this.Count; i++)
            {
                newInner.Add(this[i].Clone());
            }
            return new FreightGuaranteeDetailList(newInner, this.readOnly);
        }
    }

    public class FreightGuaranteeDetailEnumerator: IEnumerator<FreightGuaranteeDetail>
    {
        /// <summary>
        /// Wrapping delegate passed in by the list and applied on each read of Current.
        /// </summary>
        private WrapFunc Wrap;
        private IEnumerator m_Enumerator = null;

        internal FreightGuaranteeDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
        {
            m_Enumerator = enumerator;
            this.Wrap = wrap;
        }

        protected Object WrapHelper(Object o)
        {
            return (o == null ? null : Wrap(o));
        }

        public FreightGuaranteeDetail Current
        {
            // Every read creates a new wrapper for the current option.
            get { return (FreightGuaranteeDetail)WrapHelper(m_Enumerator.Current); }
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
            // The inner enumerator is released without being disposed; calls after this throw
            // NullReferenceException.
            m_Enumerator = null;
        }
    }


    /// <summary>
    /// The ExpandableObjectConverter lets a property grid expand the detail. The DefaultValue
    /// attributes are designer and serializer hints only; they do not set the option's starting
    /// values.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
public class FreightGuaranteeDetail : ICloneable, IDisposable, IDescriptiveProps
{
    /// <summary>
    /// Sole state: both properties read and write this option, so wrappers around the same option
    /// see each other's changes.
    /// </summary>
    private TrackingOption obj = null;

    /// <summary>
    /// Starts from a new option owned by this wrapper alone.
    /// </summary>
    public FreightGuaranteeDetail()
    {
        obj = new TrackingOption();
    }

    /// <summary>
    /// Adopts an existing option without copying; this is how the list builds wrappers over its
    /// stored items.
    /// </summary>
    internal FreightGuaranteeDetail(TrackingOption obj)
    {
        this.obj = obj;
    }
    /// <summary>
    /// Returns the live option, not a copy, for storage in lists.
    /// </summary>
    internal TrackingOption Unwrap()
    {
        return obj;
    }

	/// <summary>
	/// Date is kept in the option's text field, with no date parsing done here. Only
	/// EngineException is translated to InShipException; other exceptions, such as
	/// NullReferenceException after Dispose, pass through.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	public string Date
	{
		get
		{
			try
			{
				return obj.GetOptionText();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetOptionText(value);
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}

	/// <summary>
	/// Type is kept as the option's integer code. The getter casts without a range check, so a code
	/// outside TFreightGuaranteeTypes comes back as an unnamed enum value.
	/// </summary>
	[System.ComponentModel.DefaultValue(TFreightGuaranteeTypes.fgtGuaranteedDate)]
	public TFreightGuaranteeTypes Type
	{
		get
		{
			try
			{
				return (TFreightGuaranteeTypes)obj.GetOptionCode();
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
		set
		{
			try
			{
                obj.SetOptionCode((int)(value));
			}
			catch(EngineException e)
			{
				throw new InShipException(e);
			}
		}
	}
    /// <summary>
    /// Disposes the option if its type implements IDisposable, then clears the field. A wrapper
    /// taken from a list shares the list's option, so disposing it affects that stored item too.
    /// </summary>
    public void Dispose()
    {
        if (obj != null && (object)obj is IDisposable) {
            ((IDisposable)(object)obj).Dispose();
        }
        obj = null;
    }



	/// <summary>
	/// Copies through TrackingOption.Clone, so the new detail owns a separate option; after Dispose
	/// this throws NullReferenceException.
	/// </summary>
	public Object Clone()
	{
        return new FreightGuaranteeDetail((TrackingOption)obj.Clone());
	}

	/// <summary>
	/// Hidden from editor completion lists. Forwards when the option implements IDescriptiveProps;
	/// otherwise, including after Dispose when the field is null, returns an empty array.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps()
	{
        if ((object)obj is IDescriptiveProps) {
            return ((IDescriptiveProps)(object)obj).GetDescriptiveProps();
        }
        return new string[0];
    }

	/// <summary>
	/// Forwards likewise and returns false when the option offers no such support or has been
	/// released.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public bool GetShouldSerialize()
    {
        if ((object)obj is IDescriptiveProps) {
            return ((IDescriptiveProps)(object)obj).GetShouldSerialize();
        }
        return false;
    }
}
}
