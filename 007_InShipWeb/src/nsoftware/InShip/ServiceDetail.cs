using System;
using System.ComponentModel;
using System.Collections;

namespace nsoftware.InShip
{
	/// <summary>
	///   Details for a specific service available to ship a package.
	/// </summary>
	/// <remarks>
	///   Both list-based and shipment-based rating methods return service details, but in different formats. 
	///   Here we describe the format of the data.
	///   
	///   <para>
	///   The <b>ServiceType</b> identifies the type of service being quoted. 
	///   The other properties describe various aspects of the service and its estimated cost. 
	///   Properties for list-based and shipment-based services differ. The former use <b>ListBaseCharge</b>, 
	///   <b>ListTotalSurcharge</b>, <b>ListTotalDiscount</b>, and <b>ListNetCharge</b>. In contrast, the shipment-based 
	///   services use <b>AccountBaseCharge</b>, <b>AccountTotalSurcharge</b>, <b>AccountTotalDiscount</b>, and 
	///   <b>AccountNetCharge</b>. Regardless of service type, <b>EffectiveNetDiscount</b> and <b>GuaranteedDescription</b> are 
	///   relevant to every service.
	///   </para>
	///   
	///   <para>
	///   Many details are optional, and not all details supplied with a quote for a specific service will 
	///   necessarily be of interest to a user.
	///   </para>
	/// </remarks>
	[System.ComponentModel.TypeConverterAttribute(
		typeof(System.ComponentModel.ExpandableObjectConverter)
	)] 
	public class ServiceDetail : IDisposable, ICloneable, MimeCore.IDescriptiveProps
	{
		/// <summary>
		/// Every property reads through this record at call time. Nothing is cached in the wrapper,
		/// so values reflect the record's current state. Dispose sets the field to null.
		/// </summary>
		private MimeCore.CommodityLine obj = null;

		/// <summary>
		/// The record is stored as given, not copied, so the caller and this wrapper share it. A
		/// null record is accepted here but makes every later getter throw NullReferenceException.
		/// </summary>
		internal ServiceDetail(MimeCore.CommodityLine obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Returns the shared record itself, not a copy. ServiceDetailList relies on this to store
		/// and compare elements by their underlying record.
		/// </summary>
		internal MimeCore.CommodityLine Unwrap()
		{
			return obj;
		}

		/// <summary>
		///   The final, base charge of the package that is quoted for shipment based on the account number.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the final, base charge of the package that is quoted 
		///   for shipment. This charge is based on the account number signed up for by InShip.
		/// </remarks>
		[DefaultValue("")]
		public string AccountBaseCharge
		{
			get
			{
				try
				{
					// Each getter forwards to one accessor of the record and rethrows
					// MimeCore.EngineException as InShipException. Other exception types pass
					// through unchanged, including the NullReferenceException raised after
					// Dispose.
					return obj.Hts();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The final price for the package that is quoted for shipment based on the account number that is signed up for 
		///   with the package shipping service that is shipping the package.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the final price for the package that is quoted for shipment.
		/// </remarks>
		[DefaultValue("")]
		public string AccountNetCharge
		{
			get
			{
				try
				{
					return obj.Description();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The total discounts collectively applied to the shipping of the package based on the account number.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the total discounts collectively applied to the shipping of 
		///   the package. This charge is based on the account number signed up for by InShip.
		/// </remarks>
		[DefaultValue("")]
		public string AccountTotalDiscount
		{
			get
			{
				try
				{
					return obj.GetAccountTotalDiscount();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The extra total charges collectively applied to the shipping of the package based on the account number.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the extra total charges collectively applied to the shipping of 
		///   the package. This charge is based on the account number signed up for by InShip.
		/// </remarks>
		[DefaultValue("")]
		public string AccountTotalSurcharge
		{
			get
			{
				try
				{
					return obj.GetAccountTotalSurcharge();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Aggregate data (public retail cost and time in transit) for all default services available to ship the package.
		/// </summary>
		/// <remarks>
		///   This property is used to return text for this service only if the source of the rates
		///   is a valid retail rate source.  This property contains aggregate data (public retail cost and
		///   time in transit) for all default services available to ship the package.  This property is
		///   reported in JSON format.
		/// </remarks>
		[DefaultValue("")]
		public string Aggregate
		{
			get
			{
				try
				{
					return obj.GetAggregate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The number of business days between date of shipment and the expected date of delivery.
		/// </summary>
		/// <remarks>
		///   This is an integer value representing the number of business days between date of shipment and 
		///   the expected date of delivery.
		/// </remarks>
		[DefaultValue(0)]
		public int BusinessDays
		{
			get
			{
				try
				{
					// The int comes straight from the record. DefaultValue(0) is design-time
					// metadata only and does not supply a value when the record has none.
					return obj.GetBusinessDays();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Indicates the termination of guaranteed service commitment for UPS shipments.
		/// </summary>
		/// <remarks>
		///   This is a text value indicating the termination of guaranteed service commitment for UPS shipments.
		/// </remarks>
		[DefaultValue("")]
		public string Commitments
		{
			get
			{
				try
				{
					return obj.GetCommitments();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Time at which drop-off locations must be reached in order for packages to be shipped the same day.
		/// </summary>
		/// <remarks>
		///   This is a text value representing the time at which drop-off locations must be reached in order for packages to be 
		///   shipped the same day. This value is returned in hh:mm format and returns -1 if there is no cutoff time in effect.
		/// </remarks>
		[DefaultValue("")]
		public string CustomerCenterCutoff
		{
			get
			{
				try
				{
					return obj.GetCustomerCenterCutoff();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The number of days the Estimated Delivery Date is advanced due to exception dates within a shipment.
		/// </summary>
		/// <remarks>
		///   This is an integer value representing the number of days the Estimated Delivery Date is advanced due to exception dates within a shipment.
		/// </remarks>
		[DefaultValue(0)]
		public int DelayDays
		{
			get
			{
				try
				{
					// Like BusinessDays, this is returned as the record reports it. No range check
					// is done here, so callers should not assume the value is non-negative.
					return obj.GetDelayDays();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The delivery date for the package.
		/// </summary>
		/// <remarks>
		///   This property is used to show the date a package will delivered to its destination.
		///   This property is reported in YYYYMMDD format.
		///   This property only applies to UPS package shipments.
		/// </remarks>
		[DefaultValue("")]
		public string DeliveryDate
		{
			get
			{
				try
				{
					return obj.GetDeliveryDate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The day of the week the the package will be delivered.
		/// </summary>
		/// <remarks>
		///   This property is used to show the day of the week a package will delivered to its destination. 
		///   The values include: 
		///   Sun - Sunday,
		///   Mon - Monday,
		///   Tue - Tuesday, 
		///   Wed - Wednesday, 
		///   Thu - Thursday, 
		///   Fri - Friday, 
		///   Sat - Saturday. 
		///   This property only applies to UPS package shipments.
		/// </remarks>
		[DefaultValue("")]
		public string DeliveryDay
		{
			get
			{
				try
				{
					return obj.GetDeliveryDay();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The delivery time for the package.
		/// </summary>
		/// <remarks>
		///   This property is used to show the time a package will delivered to its destination. 
		///   This property is reported in hhmmss format.
		///   This property only applies to UPS package shipments.
		/// </remarks>
		[DefaultValue("")]
		public string DeliveryTime
		{
			get
			{
				try
				{
					return obj.GetDeliveryTime();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The effective net discount value that was applied to the package shipment.
		/// </summary>
		/// <remarks>
		///   This property is used to return text for this service only if the source of the rates
		///   is a valid retail rate source.  This property returns the total effective net discount value
		///   that was applied to the package shipment and reports that total as a monetary value.
		/// </remarks>
		[DefaultValue("")]
		public string EffectiveNetDiscount
		{
			get
			{
				try
				{
					return obj.GetEffectiveNetDiscount();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Text containing guaranteed rate information for FedEx shipments.
		/// </summary>
		/// <remarks>
		///   This is a text value containing guaranteed rate information for FedEx shipments. 
		///   The value is "1" if the Rate is guaranteed, "0" otherwise.
		/// </remarks>
		[DefaultValue("")]
		public string GuaranteedDescription
		{
			get
			{
				try
				{
					return obj.GetGuaranteedDescription();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The number of holidays between date of shipment and expected date of delivery.
		/// </summary>
		/// <remarks>
		///   This is an integer value representing the number of holidays between date of shipment and expected 
		///   date of delivery. Each affected day is considered twice in the count.
		/// </remarks>
		[DefaultValue(0)]
		public int Holidays
		{
			get
			{
				try
				{
					// The count is taken from the record as is. No adjustment for days counted
					// twice is made in this class.
					return obj.GetHolidays();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The customer's signature requirements for the package.
		/// </summary>
		/// <remarks>
		///   This is a text value representing the customer's signature requirements of the package. The possible values are:
		///   <blockquote>No Signature Required</blockquote>
		///   <blockquote>Adult Signature Required</blockquote>
		///   <blockquote>Direct Signature Required</blockquote>
		///   <blockquote>Indirect Signature Required</blockquote>
		///   <blockquote>Indirect Directed</blockquote>
		/// </remarks>
		[DefaultValue("")]
		public string IndemnityCoverage
		{
			get
			{
				try
				{
					return obj.GetIndemnityCoverage();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   A comment regarding the insurance on the package.
		/// </summary>
		/// <remarks>
		///   This is a text value containing a comment regarding the insurance on the package.
		/// </remarks>
		[DefaultValue("")]
		public string InsuranceComment
		{
			get
			{
				try
				{
					return obj.GetInsuranceComment();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The cost of the desired insurance on the package.
		/// </summary>
		/// <remarks>
		///   This property is used to specify the cost of the desired insurance coverage on the package being shipped.
		///   This property is reported as a monetary value.
		/// </remarks>
		[DefaultValue("")]
		public string InsuranceCost
		{
			get
			{
				try
				{
					return obj.GetInsuranceCost();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The initial, base charge of the package that is quoted for shipment based on a standard rate list.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the initial, base charge of the package that is 
		///   quoted for shipment. This amount is based on a standard rate list.
		/// </remarks>
		[DefaultValue("")]
		public string ListBaseCharge
		{
			get
			{
				try
				{
					return obj.GetListBaseCharge();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The final price of the package that is quoted for shipment based on a standard rate list.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the final price of the package that is quoted 
		///   for shipment. This amount is based on a standard rate list.
		/// </remarks>
		[DefaultValue("")]
		public string ListNetCharge
		{
			get
			{
				try
				{
					return obj.GetListNetCharge();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The total discounts collectively applied to the shipping of the package based on a standard rate list.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the total discounts collectively applied to the shipping of 
		///   the package. This charge is based on  a standard rate list.
		/// </remarks>
		[DefaultValue("")]
		public string ListTotalDiscount
		{
			get
			{
				try
				{
					return obj.GetListTotalDiscount();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The extra total charges collectively applied to the shipping of the package based on a standard rate list.
		/// </summary>
		/// <remarks>
		///   This is a monetary amount that represents the extra total charges collectively applied to the shipping of 
		///   the package. This charge is based on a standard rate list.
		/// </remarks>
		[DefaultValue("")]
		public string ListTotalSurcharge
		{
			get
			{
				try
				{
					return obj.GetListTotalSurcharge();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The maximum dimensions a package can have if you want to use this service.
		/// </summary>
		/// <remarks>
		///   This property is used to specify the maximum dimensions a package can have if you want to use this service.
		/// </remarks>
		[DefaultValue("")]
		public string MaxDimensions
		{
			get
			{
				try
				{
					return obj.GetMaxDimensions();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The maximum weight limit for this service in pounds.
		/// </summary>
		/// <remarks>
		///   This property is used to specify the maximum weight limit that a service (such as USPS) can ship in pounds.
		/// </remarks>
		[DefaultValue("")]
		public string MaxWeight
		{
			get
			{
				try
				{
					return obj.GetMaxWeight();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The type of package sent.
		/// </summary>
		/// <remarks>
		///   This is a text value representing the type of package sent. Possible values include:
		///   <blockquote>Box</blockquote>
		///   <blockquote>Flat Rate Envelope</blockquote>
		///   <blockquote>Padded Flat Rate Envelope</blockquote>.
		/// </remarks>
		[DefaultValue("")]
		public string PackagingType
		{
			get
			{
				try
				{
					return obj.GetPackagingType();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The dimensional weight (DIM) scale for the package.
		/// </summary>
		/// <remarks>
		///   This is a text value representing the dimensional weight (DIM) scale for the
		///   package.
		/// </remarks>
		[DefaultValue("")]
		public string RateScale
		{
			get
			{
				try
				{
					return obj.GetRateScale();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The shipment/service's rate zone.
		/// </summary>
		/// <remarks>
		///   This is a text value representing the shipment/service's rate zone. 
		///   This value is corresponds to a numerical rate.
		/// </remarks>
		[DefaultValue("")]
		public string RateZone
		{
			get
			{
				try
				{
					return obj.GetRateZone();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The number of non-business days between shipment and expected date of delivery.
		/// </summary>
		/// <remarks>
		///   This is an integer value representing the number of non-business (e.g. weekend) days between 
		///   shipment and expected date of delivery. Each affected day is considered twice in the count.
		/// </remarks>
		[DefaultValue(0)]
		public int RestDays
		{
			get
			{
				try
				{
					return obj.GetRestDays();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The specific type of service quoted for shipping the package.
		/// </summary>
		/// <remarks>
		///   This is a integer value representing the specific type of service quoted for shipping the package.
		/// </remarks>
		[DefaultValue(ServiceTypes.stUnspecified)]
		public ServiceTypes ServiceType
		{
			get
			{
				try
				{
					// The cast does not check that the number is a defined ServiceTypes member. An
					// unknown code comes back as an undefined enum value instead of an error, so a
					// switch over it needs a default branch.
					return (ServiceTypes) obj.GetServiceType();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Description of the service quoted.
		/// </summary>
		/// <remarks>
		///   This is a text value containing a description of the service quoted.
		/// </remarks>
		[DefaultValue("")]
		public string ServiceTypeDescription
		{
			get
			{
				try
				{
					return obj.GetServiceTypeDescription();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The shipping date.
		/// </summary>
		/// <remarks>
		///   This property is returned to the Existing Packages only if the UPS Time In Transit methods are used, the ShipDate property is reported in MM/DD/YYYY format.
		/// </remarks>
		[DefaultValue("")]
		public string ShipDate
		{
			get
			{
				try
				{
					return obj.GetShipDate();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The time that the package shipment cutoff is for your account.
		/// </summary>
		/// <remarks>
		///   This property returns the time that the package shipment cutoff is for your account. 
		///   This is given in the US Eastern Time Zone in hh:mm format.
		/// </remarks>
		[DefaultValue("")]
		public string ShipTime
		{
			get
			{
				try
				{
					return obj.GetShipTime();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Type of signature available for this service.
		/// </summary>
		/// <remarks>
		///   This is a text value containing type of signature available for this service. 
		///   The value is "1" for a signature required, "0" otherwise.
		/// </remarks>
		[DefaultValue("")]
		public string SignatureType
		{
			get
			{
				try
				{
					return obj.GetSignatureType();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Anticipated time it will take for the package to reach its destination.
		/// </summary>
		/// <remarks>
		///   This is a text value describing the anticipated time it will take for the package 
		///   to reach its destination. This value may include terms like "within 2 to 3 days" 
		///   or "before 12:00pm".
		/// </remarks>
		[DefaultValue("")]
		public string TransitTime
		{
			get
			{
				try
				{
					return obj.GetTransitTime();
				}
				catch (MimeCore.EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Used to dispose a ServiceDetail instance.
		/// </summary>
		/// <remarks>
		///   Used to dispose a ServiceDetail instance.
		/// </remarks>
		public void Dispose()
		{
			// Only a record that implements IDisposable is disposed, but the reference is dropped
			// either way. Because obj is null afterwards, a second Dispose does nothing.
			if (obj != null && obj is System.IDisposable)
			{
				((System.IDisposable) obj).Dispose();
			}
			// From here on, property getters and Clone throw NullReferenceException.
			obj = null;
		}

		public object Clone()
		{
			// The copy wraps the record's own Clone, so the two wrappers do not share a record.
			// The cast requires that Clone to return a CommodityLine, otherwise it throws
			// InvalidCastException.
			return new ServiceDetail((MimeCore.CommodityLine) obj.Clone());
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
	///   A collection of ServiceDetail instances.
	/// </summary>
	/// <remarks>
	///   A collection of ServiceDetail instances.
	/// </remarks>
	public sealed class ServiceDetailList : System.ICloneable, System.Collections.Generic.IList<ServiceDetail>, System.Collections.IList
	{
		/// <summary>
		/// m_List holds CommodityLine objects, or wrappers, which Wrap passes through. Wrappers are
		/// built fresh on each read, so two reads of one index give distinct ServiceDetail objects
		/// around the same record.
		/// </summary>
		private System.Collections.IList m_List = null;
		/// <summary>
		/// When true, every mutating member throws NotSupportedException before touching m_List.
		/// Reads, Contains and IndexOf still work.
		/// </summary>
		private bool readOnly = false;

		/// <summary>
		/// The list is used in place, not copied. Whoever else holds it sees changes made here, and
		/// the reverse.
		/// </summary>
		internal ServiceDetailList(System.Collections.IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(ServiceDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}
		public bool Contains(ServiceDetail value)
		{
			// m_List does the matching on the unwrapped record, so a different ServiceDetail
			// around the same record is found. Whether a cloned record matches depends on how
			// m_List compares its elements.
			return m_List.Contains(UnwrapHelper(value));
		}
		public int IndexOf(ServiceDetail value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		public void Insert(int index, ServiceDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		public bool Remove(ServiceDetail value)
		{
			if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove returns nothing, so presence is checked first to produce the bool. The
			// result is true when the item was present before removal.
			bool result = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return result;
		}
		public void CopyTo(ServiceDetail[] array, int index)
		{
			// GetEnumerator already yields wrappers, and WrapHelper returns a ServiceDetail
			// unchanged, so nothing is wrapped twice. Copying stops when either the list or the
			// array ends, and a short array raises no exception.
			System.Collections.IEnumerator e = GetEnumerator();
			while(e.MoveNext() && index < array.Length) array.SetValue(WrapHelper(e.Current), index++);
		}
		public System.Collections.Generic.IEnumerator<ServiceDetail> GetEnumerator()
		{
			// Passing Wrap lets the enumerator convert each raw element only when Current is read.
			return new ServiceDetailEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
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
			// A null element reads back as null instead of an empty wrapper.
			get { return WrapHelper(m_List[index]); }
			set
			{
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				// The setter accepts any object. A value that is neither a CommodityLine nor a
				// ServiceDetail throws InvalidCastException in Unwrap before m_List changes.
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
		/// An element that is already a ServiceDetail is returned as is, so applying Wrap to a
		/// wrapper leaves it unchanged.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is ServiceDetail) return o;
			else return new ServiceDetail((MimeCore.CommodityLine) o);
		}

		/// <summary>
		/// A raw CommodityLine passes through. Anything else must be a ServiceDetail, or the cast
		/// throws InvalidCastException.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is MimeCore.CommodityLine) return o;
			else return ((ServiceDetail)o).Unwrap();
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
		/// <summary>
		/// SyncRoot is the one from m_List, so locking it also coordinates with any other code that
		/// locks the shared list.
		/// </summary>
		public object SyncRoot { get { return m_List.SyncRoot; } }
		/// <summary>
		///   Appends available ServicesDetail instances to this collection.
		/// </summary>
		/// <remarks>
		///   This method adds each ServiceDetail in turn to the end of this collection.
		/// </remarks>
		/// <param name="coll">The ServiceDetailList to add.</param>
		public void AddRange(ServiceDetailList coll)
		{
			// Each element is cloned before it is added, so the records added here are not shared
			// with coll. On a read-only list the first Add throws, and an empty coll adds nothing
			// without throwing.
			foreach (ServiceDetail o in coll)
			{
				Add((ServiceDetail)o.Clone());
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
			// The index goes to m_List unchecked, so m_List decides what an out-of-range index
			// throws.
			m_List.RemoveAt(index);
		}

		public ServiceDetail this[int index] 
		{ 
			get { return (ServiceDetail) WrapHelper(m_List[index]); }
			set
			{
				if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic path uses the same Wrap, so both ways of enumerating yield
			// ServiceDetail objects.
			return new MimeCore.WrappingEnumerator(m_List.GetEnumerator(), new MimeCore.WrapFunc(Wrap));
		}

		/// <summary>
		/// Creates a cloned list of ServiceDetail instances.
		/// </summary>
		/// <returns>A ServiceDetailList to which this method has added clones of each of list's ServiceDetail instances.</returns>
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
			return new ServiceDetailList(list, readOnly);
		}
	}

	///<summary>Type-safe enumerator.</summary>
	///<remarks>Returned from GetEnumerator, this class implements IEnumerator as well as IDisposable interfaces.</remarks>
	public class ServiceDetailEnumerator : System.Collections.Generic.IEnumerator<ServiceDetail>, System.Collections.IEnumerator
	{
		/// <summary>
		/// A thin adapter over the list's enumerator. MoveNext and Reset pass straight through, and
		/// only Current is converted.
		/// </summary>
		private System.Collections.IEnumerator m_Enumerator = null;
		private MimeCore.WrapFunc Wrap;
		
		internal ServiceDetailEnumerator(System.Collections.IEnumerator enumerator, MimeCore.WrapFunc wrap)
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
		/// ServiceDetail objects around one record.
		/// </summary>
		public ServiceDetail Current { get { return (ServiceDetail)WrapHelper(m_Enumerator.Current); } }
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
