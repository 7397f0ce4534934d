using System;
using System.ComponentModel;
using System.Collections;

namespace nsoftware.InShip
{
	/// <summary>
	///   The ManifestDetail describes a single manifest.
	/// </summary>
	/// <remarks>
	///   Several of the overloaded Manifest methods return ManifestDetail. 
	///   These details are used by the carrier involved to specify a manifest in the system, closing 
	///   it and saving to a PDF file and optionally send to a printer attached to the computer.
	/// </remarks>
	[System.ComponentModel.TypeConverterAttribute(
		typeof(System.ComponentModel.ExpandableObjectConverter)
	)] 
	public class ManifestDetail : IDisposable, ICloneable, MimeCore.IDescriptiveProps
	{
		/// <summary>
		/// Every property reads through this record at call time. Nothing is cached in the wrapper,
		/// so each value reflects the record's current state. Dispose sets the field to null.
		/// </summary>
		private MimeCore.ScheduleRecord obj = null;

		/// <summary>
		/// The record is stored as given, not copied, so the caller and this wrapper share it. A
		/// null record is accepted here but makes every later getter throw NullReferenceException.
		/// </summary>
		internal ManifestDetail(MimeCore.ScheduleRecord obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Returns the shared record itself, not a copy. ManifestDetailList relies on this to store
		/// and compare elements by their underlying record.
		/// </summary>
		internal MimeCore.ScheduleRecord Unwrap()
		{
			return obj;
		}

		/// <summary>
		///   The UPS shipper number based on the user's account associated with UPS.
		/// </summary>
		/// <remarks>
		///   This property is used to return the specific UPS shipper number based on the user's UPS account number associated with UPS. 
		///   This value is reported in text format of 10 characters or less.
		/// </remarks>
		[DefaultValue("")]
		public string AccountNumber
		{
			get
			{
				try
				{
					// Each getter forwards to one accessor of the record and rethrows
					// MimeCore.EngineException as InShipException. Other exception types pass
					// through unchanged, including the NullReferenceException raised after
					// Dispose.
					return obj.GetRecordId();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Base charge applied to the shipment.
		/// </summary>
		/// <remarks>
		///   This property is used to return the base charge applied to the shipment. This value is reported in monetary format.
		/// </remarks>
		[DefaultValue("")]
		public string BaseCharge
		{
			get
			{
				try
				{
					// The string comes back as the record holds it. This class does no trimming,
					// parsing or length check on the value.
					return obj.GetSourceName();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   FedEx Ground authorization code for the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the authorization code for the manifest. 
		///   This value is reported in text format of 6 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string CCAuthCode
		{
			get
			{
				try
				{
					return obj.GetRegion();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   FedEx Ground authorization timestamp for manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the authorization timestamp for the manifest. 
		///   This value will have a maximum of 20 characters and will be reported in YYYYMMDDhhmmss format.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string CCAuthTimestamp
		{
			get
			{
				try
				{
					return obj.GetDistrict();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The name of the FedEx Ground credit card merchant.
		/// </summary>
		/// <remarks>
		///   This property returns the name of the merchant the user's credit card is associated with. 
		///   This value is reported in text format of 50 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string CCMerchantName
		{
			get
			{
				try
				{
					return obj.GetTown();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The URL of the FedEx Ground credit card merchant.
		/// </summary>
		/// <remarks>
		///   This property returns the merchant's URL that the user's credit card is associated with. 
		///   This value is reported in text format of 500 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string CCMerchantURL
		{
			get
			{
				try
				{
					return obj.GetPostcode();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The name on the FedEx Ground credit card associated with the merchant.
		/// </summary>
		/// <remarks>
		///   This property returns the name that is on the user's credit card associated with the merchant. 
		///   This value is reported in text format of 30 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string CCNameOnCard
		{
			get
			{
				try
				{
					return obj.GetStreet();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The contract ID for FedEx Ground Account Ship (FASP) users.
		/// </summary>
		/// <remarks>
		///   This property returns the contract ID associated with customers using FedEx Ground Account Ship (FASP). 
		///   This value is reported in text format of 50 characters or less.
		/// </remarks>
		[DefaultValue("")]
		public string ContractId
		{
			get
			{
				try
				{
					return obj.GetPhone();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   This field is populated with the value contained in the Customer Reference Barcode1.
		/// </summary>
		/// <remarks>
		///   This property is populated with the customer barcode value contained in the Customer Reference field.
		/// </remarks>
		[DefaultValue("")]
		public string CustomerReference
		{
			get
			{
				try
				{
					return obj.GetMobile();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The date associated to the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the date associated to the manifest.
		/// </remarks>
		[DefaultValue("")]
		public string Date
		{
			get
			{
				try
				{
					return obj.GetEmail();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The postal code of the package destination.
		/// </summary>
		/// <remarks>
		///   This property is used to return the postal code of the package destination.
		/// </remarks>
		[DefaultValue("")]
		public string DestinationPostalCode
		{
			get
			{
				try
				{
					return obj.GetFax();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Indicates the Goods and Services Tax for the package or envelope quoted for shipment.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the Goods and Services Tax applied to the package 
		///   or envelope that was quoted for shipment.
		/// </remarks>
		[DefaultValue("")]
		public string GST
		{
			get
			{
				try
				{
					return obj.GetWebsite();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Indicates the Harmonized Sales Tax for the package or envelope quoted for shipment.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the Harmonized Sales Tax applied to the package 
		///   or envelope that was quoted for shipment.
		/// </remarks>
		[DefaultValue("")]
		public string HST
		{
			get
			{
				try
				{
					return obj.GetNotes();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Media type for the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the media type for the manifest. 
		///   This value is reported in text format of 5 characters or less.
		/// </remarks>
		[DefaultValue("")]
		public string MediaType
		{
			get
			{
				try
				{
					return obj.GetReference();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The net charge applied to the shipment.
		/// </summary>
		/// <remarks>
		///   This property is used to return the net charge applied to the shipment. 
		///   This value is reported in monetary format.
		/// </remarks>
		[DefaultValue("")]
		public string NetCharge
		{
			get
			{
				try
				{
					return obj.GetStatus();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The origin that is represented by the current manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the origin represented by this manifest. 
		///   This value is reported in text format of 200 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string OriginId
		{
			get
			{
				try
				{
					return obj.GetStartDate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The origin name that is represented by the current manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the origin name represented by this manifest. 
		///   This value is reported in text format of 200 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string OriginName
		{
			get
			{
				try
				{
					return obj.GetEndDate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The payor account of the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the payor account number of the manifest. 
		///   This value is reported in text format of 500 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string PayorAccountNumber
		{
			get
			{
				try
				{
					return obj.GetAmount();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The PO number associated to the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the PO number associated to the manifest. 
		///   This value is reported in text format of 50 characters or less.
		/// </remarks>
		[DefaultValue("")]
		public string PONumber
		{
			get
			{
				try
				{
					return obj.GetTaxCode();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Indicates the Provincial Sales Tax for the package or envelope quoted for shipment.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the Provincial Sales Tax applied to the package 
		///   or envelope that was quoted for shipment.
		/// </remarks>
		[DefaultValue("")]
		public string PST
		{
			get
			{
				try
				{
					return obj.GetUnit();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The shipper account of the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the shipper account number of the manifest. 
		///   This value is reported in text format of 500 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string ShipperAccountNumber
		{
			get
			{
				try
				{
					return obj.GetRate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The time associated to the manifest.
		/// </summary>
		/// <remarks>
		///   This property is used to return the time associated to the manifest. 
		///   This value is reported in text format of 8 characters or less.
		///   In some cases may not be returned in manifest authorization responses.
		/// </remarks>
		[DefaultValue("")]
		public string Time
		{
			get
			{
				try
				{
					return obj.GetTier();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The total discounts applied to the shipment.
		/// </summary>
		/// <remarks>
		///   This property is used to return the total discounts applied to the shipment. 
		///   This value is reported in monetary format.
		/// </remarks>
		[DefaultValue("")]
		public string TotalDiscount
		{
			get
			{
				try
				{
					return obj.GetCategory();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The total surcharges applied to the shipment.
		/// </summary>
		/// <remarks>
		///   This property is used to return the total surcharges applied to the shipment. 
		///   This value is reported in monetary format.
		/// </remarks>
		[DefaultValue("")]
		public string TotalSurcharge
		{
			get
			{
				try
				{
					return obj.GetCategoryCopy();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Manifest specific URL for FedEx users.
		/// </summary>
		/// <remarks>
		///   This property is used to return the manifest specific URL available for FedEx users. 
		///   This value is reported in text format of 500 characters or less.
		/// </remarks>
		[DefaultValue("")]
		public string URL
		{
			get
			{
				try
				{
					return obj.GetComment();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Used to dispose a ManifestDetail instance.
		/// </summary>
		/// <remarks>
		///   Used to dispose a ManifestDetail instance.
		/// </remarks>
		public void Dispose()
		{
			// Only a record that implements IDisposable is disposed, but the reference is dropped
			// either way. Because obj is null afterwards, a second Dispose does nothing.
			if (obj != null && obj is System.IDisposable)
			{
				((System.IDisposable) obj).Dispose();
			}
			// From here on, property getters and Clone throw NullReferenceException instead of
			// returning a value.
			obj = null;
		}

		public object Clone()
		{
			// The copy wraps the record's own Clone, so the two wrappers do not share a record.
			// The cast requires that Clone to return a ScheduleRecord, otherwise it throws
			// InvalidCastException.
			return new ManifestDetail((MimeCore.ScheduleRecord) obj.Clone());
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
			// Falls back to an empty array when the record does not implement IDescriptiveProps,
			// so this path never returns null.
			if (obj is MimeCore.IDescriptiveProps)
				return ((MimeCore.IDescriptiveProps) obj).GetDescriptiveProps();
			return new string[]{};
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public bool GetShouldSerialize()
		{
			// Same fallback as GetDescriptiveProps: a record without IDescriptiveProps is reported
			// as not to be serialized.
			if (obj is MimeCore.IDescriptiveProps)
				return ((MimeCore.IDescriptiveProps) obj).GetShouldSerialize();
			return false;
		}

	}

	/// <summary>
	///   A collection of ManifestDetail instances.
	/// </summary>
	/// <remarks>
	///   A collection of ManifestDetail instances.
	/// </remarks>
	public sealed class ManifestDetailList : System.ICloneable, System.Collections.Generic.IList<ManifestDetail>, System.Collections.IList
	{
		/// <summary>
		/// m_List holds ScheduleRecord objects, or wrappers, which Wrap passes through. Wrappers
		/// are built fresh on each read, so reading one index twice gives two distinct
		/// ManifestDetail objects around the same record.
		/// </summary>
		private System.Collections.IList m_List = null;
		/// <summary>
		/// When true, every mutating member throws NotSupportedException before touching m_List.
		/// Reads, Contains and IndexOf still work.
		/// </summary>
		private bool readOnly = false;

		/// <summary>
		/// The list is used in place, not copied. Changes made through this wrapper show up for any
		/// other holder of the same list, and the reverse.
		/// </summary>
		internal ManifestDetailList(System.Collections.IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(ManifestDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}
		public bool Contains(ManifestDetail value)
		{
			// m_List does the matching on the unwrapped record, so a different ManifestDetail
			// around the same record is found. Whether a cloned record matches depends on how
			// m_List compares its elements.
			return m_List.Contains(UnwrapHelper(value));
		}
		public int IndexOf(ManifestDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		public void Insert(int index, ManifestDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		public bool Remove(ManifestDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove returns nothing, so presence is checked first to produce the bool. The
			// result is true when the item was present before removal.
			bool result = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return result;
		}
		public void CopyTo(ManifestDetail[] array, int index)
		{
			// GetEnumerator already yields wrappers, and WrapHelper returns a ManifestDetail
			// unchanged, so nothing is wrapped twice. Copying stops at whichever ends first, the
			// list or the array, and a short array raises no exception.
			System.Collections.IEnumerator e = GetEnumerator();
			while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
		}
		public System.Collections.Generic.IEnumerator<ManifestDetail> GetEnumerator()
		{
			// Passing Wrap lets the enumerator convert each raw element only when Current is read.
			return new ManifestDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		public int Add(object value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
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
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		object System.Collections.IList.this[int index] 
		{ 
			get { return WrapHelper(m_List[index]); }
			set
			{
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}
		public void CopyTo(System.Array array, int index)
		{
			// Reads raw elements from m_List and wraps each one. Null elements are copied as null.
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
		}

		/// <summary>
		/// An element that is already a ManifestDetail is returned as is, so applying Wrap to a
		/// wrapper leaves it unchanged.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is ManifestDetail) return o;
			else return new ManifestDetail((MimeCore.ScheduleRecord) o);
		}

		/// <summary>
		/// A raw ScheduleRecord passes through. Anything else must be a ManifestDetail, or the cast
		/// throws InvalidCastException.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is MimeCore.ScheduleRecord) return o;
			else return ((ManifestDetail)o).Unwrap();
		}

		private object WrapHelper(object o)
		{
			return o == null ? null : Wrap(o);
		}

		/// <summary>
		/// Null is passed through rather than unwrapped, so null can be added, searched for or
		/// stored by index, subject to what m_List allows.
		/// </summary>
		private object UnwrapHelper(object o)
		{
			return o == null ? null : Unwrap(o);
		}

		public int Count { get { return m_List.Count; } }
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public object SyncRoot { get { return m_List.SyncRoot; } }
		/// <summary>
		///   Appends available ManifestsDetail instances to this collection.
		/// </summary>
		/// <remarks>
		///   This method adds each ManifestDetail in turn to the end of this collection.
		/// </remarks>
		/// <param name="coll">The ManifestDetailList to add.</param>
		public void AddRange(ManifestDetailList coll)
		{
			// Each element is cloned before it is added, so the records added here are not shared
			// with coll. On a read-only list the first Add throws, and an empty coll adds nothing
			// without throwing.
			foreach (ManifestDetail o in coll)
			{
				Add((ManifestDetail)o.Clone());
			}
		}

		public void Clear()
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}
		/// <summary>
		/// IsFixedSize comes from m_List, while IsReadOnly comes from the flag, so the two can
		/// disagree.
		/// </summary>
		public bool IsFixedSize { get { return m_List.IsFixedSize; } }
		public bool IsReadOnly { get { return readOnly; } }
		public void RemoveAt(int index)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		public ManifestDetail this[int index] 
		{ 
			get { return (ManifestDetail) WrapHelper(m_List[index]); }
			set
			{
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic path uses the same Wrap, so both ways of enumerating yield
			// ManifestDetail objects.
			return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		/// <summary>
		/// Creates a cloned list of ManifestDetail instances.
		/// </summary>
		/// <returns>A ManifestDetailList to which this method has added clones of each of list's ManifestDetail instances.</returns>
		public object Clone()
		{
			// The copy is always an ObjectList, whatever the type of m_List, and it keeps this
			// list's read-only flag. Each element is read through the indexer and cloned, so the
			// copy shares no records with this list.
			MimeCore.ObjectList list = new MimeCore.ObjectList();
			for (int i = 0; i < Count; i++)
			{
				list.Add(this[i].Clone());
			}
			return new ManifestDetailList(list, readOnly);
		}
	}

	///<summary>Type-safe enumerator.</summary>
	///<remarks>Returned from GetEnumerator, this class implements IEnumerator as well as IDisposable interfaces.</remarks>
	public class ManifestDetailEnumerator : System.Collections.Generic.IEnumerator<ManifestDetail>, System.Collections.IEnumerator
	{
		/// <summary>
		/// A thin adapter over the list's enumerator. MoveNext and Reset pass straight through, and
		/// only Current is converted.
		/// </summary>
		private System.Collections.IEnumerator m_Enumerator = null;
		private MimeCore.WrapFunc Wrap;
		
		internal ManifestDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o)
		{
			return o == null ? null : Wrap(o);
		}

		/// <summary>
		/// Wraps on every read, so two reads of Current at the same position return different
		/// ManifestDetail objects around one record.
		/// </summary>
		public ManifestDetail Current { get { return (ManifestDetail)WrapHelper(m_Enumerator.Current); } }
		object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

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
			// Only drops the reference and does not dispose the underlying enumerator. Any later
			// MoveNext, Reset or Current throws NullReferenceException.
			m_Enumerator = null;
		}
	}
}
