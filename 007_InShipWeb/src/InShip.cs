/*
 * Exposes engine records (AddressData, AddressRecord, PostalAddress and RequestRecord) to callers
 * through public detail types, and exposes lists of those records as typed collections. Each list
 * keeps a shared IList of raw records. It unwraps items on the way in, and wraps them in a new
 * detail object on the way out, through its Wrap and Unwrap functions. The enumerator classes
 * apply the same Wrap delegate lazily, on each read of Current. Each detail type holds one record,
 * turns EngineException into InShipException on every property access, and forwards Clone, Dispose
 * and the descriptive-property queries to that record.
 */
using System;

namespace nsoftware.InShip{
	using MimeCore;
	using nsoftware.InShip;
	using System.Collections;

	/// <summary>
	/// Holds items in a collection of AddressDetail
	/// </summary>
	public sealed class AddressDetailList : ICloneable, System.Collections.Generic.IList<AddressDetail>, IList
	{
		/// <summary>
		/// The constructor keeps the caller's list reference without copying it, so every edit made
		/// here changes that list. Items are usually raw AddressData, but a list built by Clone
		/// holds AddressDetail wrappers, which is why Wrap and Unwrap accept both forms.
		/// </summary>
		private IList m_List = null;
		/// <summary>
		/// Set only by the constructor. Every mutating member checks it and throws
		/// NotSupportedException, while reads, searches and enumeration stay allowed.
		/// </summary>
		private bool readOnly = false;
		
		internal AddressDetailList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		#region "IList<AddressDetail> members"

		/// <summary>
		/// Stores the unwrapped record rather than the wrapper. A null value is stored as null,
		/// because UnwrapHelper skips the conversion.
		/// </summary>
		public void Add(AddressDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// Membership is tested on the unwrapped value, so the stored items' own equality decides
		/// the result, not the identity of the wrapper passed in.
		/// </summary>
		public bool Contains(AddressDetail value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		/// <summary>
		/// Returns the inner list's answer for the unwrapped value, which is -1 when no equal item
		/// is found.
		/// </summary>
		public int IndexOf(AddressDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		/// <summary>
		/// Index bounds are checked by the inner list, which throws for an index below 0 or above
		/// Count.
		/// </summary>
		public void Insert(int index, AddressDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// IList.Remove reports nothing, so the item's presence is checked first. The result says
		/// whether an equal item existed before the first occurrence was removed.
		/// </summary>
		public bool Remove(AddressDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			bool rv = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return rv;
		}

		/// <summary>
		/// Walks the typed enumerator, whose items are already wrappers, so WrapHelper passes them
		/// through unchanged. Copying stops at the array's end: with 5 items, an array of length 4
		/// and index 2, only the first 2 items are written and the rest are skipped without an
		/// error.
		/// </summary>
		public void CopyTo(AddressDetail[] array, int index)
		{
			IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Items are wrapped one at a time as Current is read, not up front.
		/// </summary>
		public System.Collections.Generic.IEnumerator<AddressDetail> GetEnumerator()
		{
			return new AddressDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}
		#endregion

		#region "IList members"

		/// <summary>
		/// Returns the position reported by the inner list. A value that is neither AddressDetail
		/// nor AddressData fails the cast in Unwrap with InvalidCastException.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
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

		/// <summary>
		/// Same read-only check and unwrapping as the typed Insert, for callers that use the
		/// non-generic interface.
		/// </summary>
		public void Insert(int index, object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Explicit non-generic indexer, reachable only through an IList reference. It wraps and
		/// unwraps exactly like the typed indexer.
		/// </summary>
		object IList.this[int index]
		{
			get {return WrapHelper(m_List[index]);}
			set 
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		/// <summary>
		/// Unlike the typed Remove, this reports nothing, so callers cannot tell whether anything
		/// was removed.
		/// </summary>
		public void Remove(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}

        /// <summary>
        /// Reads the inner list directly and wraps each raw element. As in the typed overload,
        /// elements beyond the array's end are skipped.
        /// </summary>
        public void CopyTo(Array array, int index)
		{
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Already-wrapped items are returned as they are. Anything else is cast to AddressData and
		/// given a new AddressDetail, so two reads of the same index give two different wrapper
		/// objects.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is AddressDetail)
				return o;
			return new AddressDetail((AddressData)o);
		}

		/// <summary>
		/// Inverse of Wrap: raw records pass through, and wrappers give back their record through
		/// Unwrap().
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is AddressData)
				return o;
			return ((AddressDetail)o).Unwrap();
		}

		/// <summary>
		/// Guards Wrap against null, so null entries in the inner list read back as null.
		/// </summary>
		private object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) 
		{
			return o == null ? null : Unwrap(o);
		}

		/// <summary>
		/// Counts whatever the inner list holds, null entries included.
		/// </summary>
		public int Count
		{
			get { return m_List.Count;}
		}

		public bool IsSynchronized 
		{
			get { return m_List.IsSynchronized; }
		}

		/// <summary>
		/// Callers that lock this object synchronize with every other user of the same inner list.
		/// </summary>
		public object SyncRoot 
		{
			get { return m_List.SyncRoot; }
		}

		#endregion

		/// <summary>
		/// Adds a clone of each source item, so the two lists never share a record. If this list is
		/// read-only, the first Add throws; an empty source adds nothing and does not throw.
		/// </summary>
		public void AddRange(AddressDetailList coll)
		{
			foreach (AddressDetail itm in coll)
				Add((AddressDetail)itm.Clone());
		}

		/// <summary>
		/// Empties the shared inner list, so any other holder of that list sees it cleared as well.
		/// </summary>
		public void Clear()
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		#region "IList<T> implementation"

		public bool IsFixedSize 
		{
			get { return m_List.IsFixedSize; }
		}

		/// <summary>
		/// Reports only the flag given at construction; the inner list's own read-only state is not
		/// consulted.
		/// </summary>
		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		public void RemoveAt(int index)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Casts the wrapped item back to AddressDetail. A null slot yields null, and an
		/// out-of-range index throws from the inner list.
		/// </summary>
		public AddressDetail this[int index]
		{
			get
			{
				return (AddressDetail)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region "ICloneable implementation"

		/// <summary>
		/// The non-generic enumerator uses WrappingEnumerator with the same Wrap, so both
		/// enumeration paths yield wrappers.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}

		/// <summary>
		/// Deep copy: each item is cloned through its wrapper into a new ObjectList, and the
		/// read-only flag carries over. A null item throws NullReferenceException on
		/// this[i].Clone().
		/// </summary>
		public Object Clone()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Clone());
			}
			return new AddressDetailList(list, readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Implements an enumerator of AddressDetails for use with collections
	/// </summary>
	public class AddressDetailEnumerator : System.Collections.Generic.IEnumerator<AddressDetail>, IEnumerator
	{
		/// <summary>
		/// Supplied by the owning list. It converts each raw item into an AddressDetail, so this
		/// class never needs to know the record type.
		/// </summary>
		private WrapFunc Wrap;		
		private IEnumerator m_Enumerator = null;

		/// <summary>
		/// The enumerator is taken as given and not advanced. As with any IEnumerator, MoveNext
		/// must return true before Current is read.
		/// </summary>
		internal AddressDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		/// <summary>
		/// Keeps null entries as null instead of passing them to the delegate.
		/// </summary>
		protected object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		#region "IEnumerator members"

		/// <summary>
		/// Builds a new wrapper on every read, so reading Current twice without MoveNext gives two
		/// distinct objects.
		/// </summary>
		public AddressDetail Current
		{
			get {return (AddressDetail)WrapHelper(m_Enumerator.Current);}
		}

		object IEnumerator.Current 
		{
			get {return WrapHelper(m_Enumerator.Current);}
		}

		#endregion

		#region "IEnumerator<AddressDetail> members"

		/// <summary>
		/// Delegates straight to the inner enumerator, so its rules about changes to the list
		/// during enumeration apply unchanged.
		/// </summary>
		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		/// <summary>
		/// Restarts the inner enumerator; afterwards MoveNext must be called again before Current.
		/// </summary>
		public void Reset()
		{
			m_Enumerator.Reset();
		}

		/// <summary>
		/// Drops the reference without disposing the inner enumerator, so any later MoveNext, Reset
		/// or Current throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}

		#endregion
	}

	/// <summary>
	/// Holds items in a collection of MatchDetail
	/// </summary>
	public sealed class MatchDetailList : ICloneable, System.Collections.Generic.IList<MatchDetail>, IList
	{
		/// <summary>
		/// The list passed to the constructor is shared, not copied. It normally holds raw
		/// AddressRecord items, and holds MatchDetail wrappers after Clone.
		/// </summary>
		private IList m_List = null;
		/// <summary>
		/// Fixed at construction; it gates Add, Insert, Remove, RemoveAt, Clear and both indexer
		/// setters.
		/// </summary>
		private bool readOnly = false;
		
		internal MatchDetailList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		#region "IList<MatchDetail> members"

		/// <summary>
		/// The MatchDetail is reduced to its AddressRecord before storage, so the list holds the
		/// very record that the wrapper reads.
		/// </summary>
		public void Add(MatchDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		/// <summary>
		/// MatchDetail.Unwrap returns the record its constructor received, so a wrapper obtained
		/// from this list's indexer is found again here.
		/// </summary>
		public bool Contains(MatchDetail value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(MatchDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, MatchDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Contains runs before Remove because the non-generic Remove returns no result. False
		/// means nothing matched and the list is unchanged.
		/// </summary>
		public bool Remove(MatchDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			bool rv = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return rv;
		}

		/// <summary>
		/// Only as many items as fit between index and the array's end are copied; the others are
		/// silently left out.
		/// </summary>
		public void CopyTo(MatchDetail[] array, int index)
		{
			IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Each item becomes a MatchDetail only when the enumerator's Current is read.
		/// </summary>
		public System.Collections.Generic.IEnumerator<MatchDetail> GetEnumerator()
		{
			return new MatchDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}
		#endregion

		#region "IList members"

		/// <summary>
		/// A value of any type other than MatchDetail or AddressRecord fails the cast inside
		/// Unwrap.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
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

		/// <summary>
		/// Explicit IList indexer with the same null handling and read-only check as the typed one.
		/// </summary>
		object IList.this[int index]
		{
			get {return WrapHelper(m_List[index]);}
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

        /// <summary>
        /// Wraps raw items from the inner list one by one and stops when the target array is full.
        /// </summary>
        public void CopyTo(Array array, int index)
		{
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Returns existing MatchDetail objects unchanged and wraps anything else as an
		/// AddressRecord in a new MatchDetail.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is MatchDetail)
				return o;
			return new MatchDetail((AddressRecord)o);
		}

		/// <summary>
		/// Maps a wrapper back to the record it shares, so both forms reach the inner list as the
		/// same object.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is AddressRecord)
				return o;
			return ((MatchDetail)o).Unwrap();
		}

		private object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) 
		{
			return o == null ? null : Unwrap(o);
		}

		public int Count
		{
			get { return m_List.Count;}
		}

		public bool IsSynchronized 
		{
			get { return m_List.IsSynchronized; }
		}

		/// <summary>
		/// Locking this root also coordinates with any other code that uses the same inner list.
		/// </summary>
		public object SyncRoot 
		{
			get { return m_List.SyncRoot; }
		}

		#endregion

		/// <summary>
		/// Each source item is cloned before it is added, so later edits in either list do not
		/// reach the other.
		/// </summary>
		public void AddRange(MatchDetailList coll)
		{
			foreach (MatchDetail itm in coll)
				Add((MatchDetail)itm.Clone());
		}

		/// <summary>
		/// Clearing affects the shared inner list, not a private copy.
		/// </summary>
		public void Clear()
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		#region "IList<T> implementation"

		public bool IsFixedSize 
		{
			get { return m_List.IsFixedSize; }
		}

		/// <summary>
		/// Reflects the construction flag only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		public void RemoveAt(int index)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Wraps on every get; assigning null stores null.
		/// </summary>
		public MatchDetail this[int index]
		{
			get
			{
				return (MatchDetail)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region "ICloneable implementation"

		/// <summary>
		/// Non-generic enumeration wraps items through WrappingEnumerator with the same Wrap
		/// function.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}

		/// <summary>
		/// Builds a new ObjectList of cloned MatchDetail objects and keeps the read-only flag;
		/// every item must be non-null.
		/// </summary>
		public Object Clone()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Clone());
			}
			return new MatchDetailList(list, readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Implements an enumerator of MatchDetails for use with collections
	/// </summary>
	public class MatchDetailEnumerator : System.Collections.Generic.IEnumerator<MatchDetail>, IEnumerator
	{
		/// <summary>
		/// Delegate from the owning list that produces MatchDetail wrappers.
		/// </summary>
		private WrapFunc Wrap;		
		private IEnumerator m_Enumerator = null;

		internal MatchDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		#region "IEnumerator members"

		/// <summary>
		/// Returns a fresh MatchDetail each time it is read; a null entry gives null.
		/// </summary>
		public MatchDetail Current
		{
			get {return (MatchDetail)WrapHelper(m_Enumerator.Current);}
		}

		object IEnumerator.Current 
		{
			get {return WrapHelper(m_Enumerator.Current);}
		}

		#endregion

		#region "IEnumerator<MatchDetail> members"

		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		public void Reset()
		{
			m_Enumerator.Reset();
		}

		/// <summary>
		/// After this, the enumerator cannot be used: every other member dereferences the now-null
		/// inner enumerator.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}

		#endregion
	}

	/// <summary>
	/// The MatchDetail type.
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MatchDetail : ICloneable, IDisposable, IDescriptiveProps
	{
		/// <summary>
		/// The single engine record that every property reads. It is null after Dispose, and
		/// reading a property then throws NullReferenceException rather than InShipException.
		/// </summary>
		private AddressRecord obj = null;

		/// <summary>
		/// Creates a standalone detail backed by a new, empty record.
		/// </summary>
		public MatchDetail()
		{
			obj = new AddressRecord();
		}

		/// <summary>
		/// Shares the given record without copying it, so the wrapper and the list entry refer to
		/// the same record.
		/// </summary>
		internal MatchDetail(AddressRecord obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Gives back the same record the constructor stored, which lets the lists compare and
		/// store wrappers by their record.
		/// </summary>
		internal AddressRecord Unwrap() {return obj;}

		/// <summary>
		/// First line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address1
		{
			// All properties here are read-only. Only EngineException is translated into
			// InShipException; any other exception passes through unchanged.
			get
			{
				try {return obj.GetLine1();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Second line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address2
		{
			get
			{
				try {return obj.GetLine2();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Describes the type of change that occurred for updates.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ChangeType
		{
			get
			{
				try {return obj.GetLine3();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// DefaultValue tells designers and serializers that an empty string counts as the
		/// unchanged value; it assigns nothing itself.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string City
		{
			get
			{
				try {return obj.GetCity();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Company
		{
			get
			{
				try {return obj.GetCounty();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Country code.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CountryCode
		{
			get
			{
				try {return obj.GetPostcode();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// The quality of the matched candidate
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Quality
		{
			get
			{
				try {return obj.GetCountry();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// The delivery status of the matched candidate.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ResidentialStatus
		{
			get
			{
				try {return obj.GetReference();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string State
		{
			get
			{
				try {return obj.GetNotes();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string ZipCode
		{
			get
			{
				try {return obj.GetCode();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>Releases all resources used by MatchDetail.</summary>
		public void Dispose()
		{
			// Disposes the record only when it implements IDisposable. The field is nulled either
			// way, so a second call does nothing.
			if (obj != null && obj is IDisposable)
			{
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		/// <summary>For internal use only.</summary>
		public object Clone()
		{
			// Deep-copies the record so the clone is independent; calling it after Dispose throws
			// NullReferenceException.
			return new MatchDetail((AddressRecord)obj.Clone());
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() 
		{ 
			// Returns an empty array when the record does not implement IDescriptiveProps,
			// including after Dispose, because null is never an instance of the interface.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() 
		{			
			// False when the record cannot answer, which includes after Dispose.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetShouldSerialize();
			}
			return false;
		}
	}

	/// <summary>
	/// Holds items in a collection of PayorDetail
	/// </summary>
	public sealed class PayorDetailList : ICloneable, System.Collections.Generic.IList<PayorDetail>, IList
	{
		/// <summary>
		/// Shared with whoever built this list; it holds PostalAddress records, or PayorDetail
		/// wrappers in a list produced by Clone.
		/// </summary>
		private IList m_List = null;
		/// <summary>
		/// Once true, every change through this list throws NotSupportedException.
		/// </summary>
		private bool readOnly = false;
		
		internal PayorDetailList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		#region "IList<PayorDetail> members"

		/// <summary>
		/// Stores the PostalAddress behind the wrapper rather than the PayorDetail itself.
		/// </summary>
		public void Add(PayorDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(PayorDetail value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(PayorDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, PayorDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// Answers from a presence check made before removal, because the inner IList.Remove is
		/// void; only the first equal item is removed.
		/// </summary>
		public bool Remove(PayorDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			bool rv = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return rv;
		}

		/// <summary>
		/// Stops at the end of the array; items that do not fit are dropped without an exception.
		/// </summary>
		public void CopyTo(PayorDetail[] array, int index)
		{
			IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		public System.Collections.Generic.IEnumerator<PayorDetail> GetEnumerator()
		{
			// PayorDetail wrappers are built lazily, one per read of Current.
			return new PayorDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}
		#endregion

		#region "IList members"

		/// <summary>
		/// The returned index comes from the inner list. An argument that is neither PayorDetail
		/// nor PostalAddress throws InvalidCastException.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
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

		/// <summary>
		/// Non-generic indexer with the same wrapping, unwrapping and read-only check as the typed
		/// one.
		/// </summary>
		object IList.this[int index]
		{
			get {return WrapHelper(m_List[index]);}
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

        /// <summary>
        /// Wraps elements straight from the inner list and ignores any beyond the array's capacity.
        /// </summary>
        public void CopyTo(Array array, int index)
		{
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Existing PayorDetail objects pass through; any other item is cast to PostalAddress and
		/// wrapped anew.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is PayorDetail)
				return o;
			return new PayorDetail((PostalAddress)o);
		}

		/// <summary>
		/// Turns a wrapper back into its PostalAddress; a raw PostalAddress passes through
		/// unchanged.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is PostalAddress)
				return o;
			return ((PayorDetail)o).Unwrap();
		}

		private object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) 
		{
			return o == null ? null : Unwrap(o);
		}

		public int Count
		{
			get { return m_List.Count;}
		}

		public bool IsSynchronized 
		{
			get { return m_List.IsSynchronized; }
		}

		public object SyncRoot 
		{
			get { return m_List.SyncRoot; }
		}

		#endregion

		/// <summary>
		/// Adds independent clones; for a read-only target the first Add throws, and only then if
		/// the source is not empty.
		/// </summary>
		public void AddRange(PayorDetailList coll)
		{
			foreach (PayorDetail itm in coll)
				Add((PayorDetail)itm.Clone());
		}

		public void Clear()
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		#region "IList<T> implementation"

		public bool IsFixedSize 
		{
			get { return m_List.IsFixedSize; }
		}

		/// <summary>
		/// Comes from the construction flag, not from the inner list.
		/// </summary>
		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		public void RemoveAt(int index)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Returns a new PayorDetail on every read; a null slot reads as null.
		/// </summary>
		public PayorDetail this[int index]
		{
			get
			{
				return (PayorDetail)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region "ICloneable implementation"

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}

		/// <summary>
		/// The copy holds cloned PayorDetail wrappers in a new ObjectList and keeps this list's
		/// read-only setting.
		/// </summary>
		public Object Clone()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Clone());
			}
			return new PayorDetailList(list, readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Implements an enumerator of PayorDetails for use with collections
	/// </summary>
	public class PayorDetailEnumerator : System.Collections.Generic.IEnumerator<PayorDetail>, IEnumerator
	{
		/// <summary>
		/// Set by PayorDetailList so that Current yields PayorDetail objects.
		/// </summary>
		private WrapFunc Wrap;		
		private IEnumerator m_Enumerator = null;

		internal PayorDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		#region "IEnumerator members"

		/// <summary>
		/// Wraps the current raw item on every access.
		/// </summary>
		public PayorDetail Current
		{
			get {return (PayorDetail)WrapHelper(m_Enumerator.Current);}
		}

		object IEnumerator.Current 
		{
			get {return WrapHelper(m_Enumerator.Current);}
		}

		#endregion

		#region "IEnumerator<PayorDetail> members"

		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		public void Reset()
		{
			m_Enumerator.Reset();
		}

		/// <summary>
		/// Leaves the enumerator unusable; later calls throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}

		#endregion
	}

	/// <summary>
	/// The PayorDetail type.
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class PayorDetail : ICloneable, IDisposable, IDescriptiveProps
	{
		/// <summary>
		/// Backing record for every property. Setters write through to it, so changes are visible
		/// to any list that holds the same record.
		/// </summary>
		private PostalAddress obj = null;

		/// <summary>
		/// Starts from a new PostalAddress built by its parameterless constructor.
		/// </summary>
		public PayorDetail()
		{
			obj = new PostalAddress();
		}

		/// <summary>
		/// Passes the payor type as a plain int; no check against TPayorTypes happens here.
		/// </summary>
		public PayorDetail( int payorType, string accountNumber, string countryCode)
		{
			obj = new PostalAddress(payorType, accountNumber, countryCode);
		}

		/// <summary>
		/// Used by PayorDetailList.Wrap; it shares the list's record instead of copying it.
		/// </summary>
		internal PayorDetail(PostalAddress obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Returns the shared record, which the list stores in place of the wrapper.
		/// </summary>
		internal PostalAddress Unwrap() {return obj;}

		/// <summary>
		/// Shipping account number.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AccountNumber
		{
			get
			{
				// Each accessor converts EngineException into InShipException and lets any other
				// exception through.
				try {return obj.get_AccountNumber();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			// Writes straight to the record; validation, if any, belongs to the record's setter.
			set
			{
				try {obj.set_AccountNumber(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// First line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address1
		{
			get
			{
				try {return obj.City();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_Address1(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Second line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address2
		{
			get
			{
				try {return obj.State();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_Address2(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// The name of the city.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string City
		{
			get
			{
				try {return obj.PostalCode();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_City(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Country code. For US addresses, this will default to 'US'.
		/// </summary>
		[System.ComponentModel.DefaultValue("US")]
		public string CountryCode
		{
			// The US default declared above only informs designers and serializers; the actual
			// value comes from the record.
			get
			{
				try {return obj.Country();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_CountryCode(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Name of the person or facility.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Name
		{
			get
			{
				try {return obj.get_Name();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_Name(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Declares ptSender as the designer and serializer default for PayorType.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute(TPayorTypes.ptSender)]
		public TPayorTypes PayorType
		{
			get
			{
				// Casting an int to an enum never throws, so a number outside TPayorTypes comes
				// back as an unnamed enum value.
				try {return (TPayorTypes) obj.Code();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				// Stores the enum as its underlying int.
				try {obj.set_PayorType((int)value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string State
		{
			get
			{
				try {return obj.Name();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_State(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// The zip code.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ZipCode
		{
			get
			{
				try {return obj.Street();}
				catch (EngineException e) {throw new InShipException(e);}
			}
			set
			{
				try {obj.set_ZipCode(value);}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>Releases all resources used by PayorDetail.</summary>
		public void Dispose()
		{
			// Disposes the record if it is IDisposable, then nulls the field; repeated calls are
			// harmless.
			if (obj != null && obj is IDisposable)
			{
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		/// <summary>For internal use only.</summary>
		public object Clone()
		{
			// Deep copy through the record's Clone; it fails after Dispose because the record is
			// null.
			return new PayorDetail((PostalAddress)obj.Clone());
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() 
		{ 
			// Falls back to an empty array when the record cannot list its descriptive properties.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() 
		{			
			// Falls back to false when the record does not implement IDescriptiveProps.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetShouldSerialize();
			}
			return false;
		}
	}

	/// <summary>
	/// Holds items in a collection of TrackDetail
	/// </summary>
	public sealed class TrackDetailList : ICloneable, System.Collections.Generic.IList<TrackDetail>, IList
	{
		/// <summary>
		/// Shared list of RequestRecord items, or of TrackDetail wrappers when the list came from
		/// Clone.
		/// </summary>
		private IList m_List = null;
		/// <summary>
		/// Gates all mutation; reads and enumeration work even when it is true.
		/// </summary>
		private bool readOnly = false;
		
		internal TrackDetailList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		#region "IList<TrackDetail> members"

		/// <summary>
		/// Unwraps the TrackDetail so the list keeps the raw RequestRecord.
		/// </summary>
		public void Add(TrackDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(TrackDetail value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(TrackDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, TrackDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		/// <summary>
		/// The return value reflects a Contains check made before removal, since the inner Remove
		/// is void.
		/// </summary>
		public bool Remove(TrackDetail value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			bool rv = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return rv;
		}

		/// <summary>
		/// Copies until the list or the array runs out, whichever comes first.
		/// </summary>
		public void CopyTo(TrackDetail[] array, int index)
		{
			IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		public System.Collections.Generic.IEnumerator<TrackDetail> GetEnumerator()
		{
			return new TrackDetailEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}
		#endregion

		#region "IList members"

		/// <summary>
		/// Arguments must be TrackDetail, RequestRecord or null; other types fail the cast in
		/// Unwrap.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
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
			get {return WrapHelper(m_List[index]);}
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

        /// <summary>
        /// Wraps inner-list elements into the target array, skipping any that do not fit.
        /// </summary>
        public void CopyTo(Array array, int index)
		{
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// Wraps raw RequestRecord items and leaves existing TrackDetail objects alone.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is TrackDetail)
				return o;
			return new TrackDetail((RequestRecord)o);
		}

		/// <summary>
		/// Yields the RequestRecord for either form, so stored items stay raw when added through
		/// this list.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is RequestRecord)
				return o;
			return ((TrackDetail)o).Unwrap();
		}

		private object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) 
		{
			return o == null ? null : Unwrap(o);
		}

		public int Count
		{
			get { return m_List.Count;}
		}

		public bool IsSynchronized 
		{
			get { return m_List.IsSynchronized; }
		}

		public object SyncRoot 
		{
			get { return m_List.SyncRoot; }
		}

		#endregion

		/// <summary>
		/// Each item from the source list is cloned before it is added.
		/// </summary>
		public void AddRange(TrackDetailList coll)
		{
			foreach (TrackDetail itm in coll)
				Add((TrackDetail)itm.Clone());
		}

		public void Clear()
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		#region "IList<T> implementation"

		public bool IsFixedSize 
		{
			get { return m_List.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		/// <summary>
		/// The inner list validates the index and shifts later items down.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// A fresh TrackDetail is created on every get.
		/// </summary>
		public TrackDetail this[int index]
		{
			get
			{
				return (TrackDetail)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		#endregion

		#region "ICloneable implementation"

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new WrappingEnumerator(m_List.GetEnumerator(), new WrapFunc(Wrap));
		}

		/// <summary>
		/// Copies into a new ObjectList of cloned TrackDetail wrappers and preserves the read-only
		/// flag.
		/// </summary>
		public Object Clone()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Clone());
			}
			return new TrackDetailList(list, readOnly);
		}

		#endregion
	}

	/// <summary>
	/// Implements an enumerator of TrackDetails for use with collections
	/// </summary>
	public class TrackDetailEnumerator : System.Collections.Generic.IEnumerator<TrackDetail>, IEnumerator
	{
		/// <summary>
		/// Supplied by TrackDetailList to turn each raw item into a TrackDetail.
		/// </summary>
		private WrapFunc Wrap;		
		private IEnumerator m_Enumerator = null;

		internal TrackDetailEnumerator(IEnumerator enumerator, WrapFunc wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) 
		{
			return o == null ? null : Wrap(o);
		}

		#region "IEnumerator members"

		/// <summary>
		/// Wraps the inner enumerator's current item on each read.
		/// </summary>
		public TrackDetail Current
		{
			get {return (TrackDetail)WrapHelper(m_Enumerator.Current);}
		}

		object IEnumerator.Current 
		{
			get {return WrapHelper(m_Enumerator.Current);}
		}

		#endregion

		#region "IEnumerator<TrackDetail> members"

		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		public void Reset()
		{
			m_Enumerator.Reset();
		}

		/// <summary>
		/// Nulls the inner enumerator without disposing it; the enumerator cannot be used
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}

		#endregion
	}

	/// <summary>
	/// The TrackDetail type.
	/// </summary>
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class TrackDetail : ICloneable, IDisposable, IDescriptiveProps
	{
		/// <summary>
		/// The RequestRecord behind every property; it is null after Dispose.
		/// </summary>
		private RequestRecord obj = null;

		/// <summary>
		/// The only constructor is internal, so callers obtain TrackDetail objects from a
		/// TrackDetailList or from Clone.
		/// </summary>
		internal TrackDetail(RequestRecord obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Returns the shared record that TrackDetailList stores.
		/// </summary>
		internal RequestRecord Unwrap() {return obj;}

		/// <summary>
		/// First line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address1
		{
			// Every property is read-only and rethrows EngineException as InShipException.
			get
			{
				try {return obj.GetUsername();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Second line of the address.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Address2
		{
			get
			{
				try {return obj.GetPassword();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string City
		{
			get
			{
				try {return obj.GetHost();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Company
		{
			get
			{
				try {return obj.GetPort();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>
		/// Country code.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CountryCode
		{
			get
			{
				try {return obj.GetPath();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Date
		{
			get
			{
				try {return obj.GetQuery();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Exception
		{
			get
			{
				try {return obj.GetFragment();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Location
		{
			get
			{
				try {return obj.GetReferer();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Other
		{
			get
			{
				try {return obj.GetAccept();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string State
		{
			get
			{
				try {return obj.GetCookie();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Status
		{
			get
			{
				try {return obj.GetCharset();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Time
		{
			get
			{
				try {return obj.GetBoundary();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string ZipCode
		{
			get
			{
				try {return obj.GetRealm();}
				catch (EngineException e) {throw new InShipException(e);}
			}
		}

		/// <summary>Releases all resources used by TrackDetail.</summary>
		public void Dispose()
		{
			// Disposes the record when it implements IDisposable, and then clears the field.
			if (obj != null && obj is IDisposable)
			{
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		/// <summary>For internal use only.</summary>
		public object Clone()
		{
			// Produces an independent TrackDetail over a cloned record; calling it after Dispose
			// throws NullReferenceException.
			return new TrackDetail((RequestRecord)obj.Clone());
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() 
		{ 
			// Empty array when the record does not implement IDescriptiveProps or has been
			// released.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		/// <summary>For internal use only.</summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() 
		{			
			// False when the record does not implement IDescriptiveProps or has been released.
			if (obj is IDescriptiveProps) 
			{
				return ((IDescriptiveProps)obj).GetShouldSerialize();
			}
			return false;
		}
	}

}
