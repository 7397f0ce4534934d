using System;
using MimeCore;

namespace nsoftware.InShip{
	/// <summary>
	///   Represents a FedEx Location.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class LocationDetail : System.ICloneable, MimeCore.IDescriptiveProps, IDisposable
	{
					

		/// <summary>
		/// Instances are only created internally around an existing item. Apart from the index
		/// selectors and Type, every property is read-only and reports what the item holds.
		/// </summary>
		private MimeCore.WorkSchedule obj = null;
		/// <summary>
		/// Wraps the given item without copying it, so a list entry and this wrapper share one item
		/// and its current index selections.
		/// </summary>
		internal LocationDetail(MimeCore.WorkSchedule obj)
		{
			this.obj = obj;
		}
		internal MimeCore.WorkSchedule Unwrap()
		{
			return obj;
		}

		/// <summary>
		///   For Multi-national, multi-lingual Smart Post rate requests only.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AcceptedCurrency
		{
			get
			{
				try{
					// Accessors convert MimeCore.EngineException into InShipException; other
					// exception types pass through unchanged.
					return obj.GetNotice();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   A bit-mapped value that indicates the attributes of this location. 
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Attributes
		{
			get
			{
				try{
					// Attributes is a bit-mapped int passed through raw. Test individual
					// attributes with bitwise AND rather than comparing for equality, because
					// several bits can be set at once.
					return obj.GetFlags();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Number of carriers (normal hours and exceptional hours).
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierCount
		{
			get
			{
				try{
					return obj.GetCarrierCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   How many effective latest dropoffs exist for this carrier.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierEffectiveLatestDropoffCount
		{
			get
			{
				try{
					// The dropoff counts describe the carrier currently selected through
					// CarrierIndex. Set CarrierIndex first, or the counts, days and times reported
					// belong to whichever carrier was selected before.
					return obj.GetCarrierFlagA();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this effective latest dropoff refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierEffectiveLatestDropoffDayOfWeek
		{
			get
			{
				try{
					return obj.GetCarrierTextQ();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the effective latest dropoff property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierEffectiveLatestDropoffIndex
		{
			get
			{
				try{
					return obj.GetCarrierValueX();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetCarrierValueI(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The effective latest dropoff time specified.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierEffectiveLatestDropoffTime
		{
			get
			{
				try{
					return obj.GetCarrierTextV();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   How many exceptional latest dropoffs exist for this carrier.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierExceptionalLatestDropoffCount
		{
			get
			{
				try{
					return obj.GetCarrierValueC();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this exceptional latest dropoff refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierExceptionalLatestDropoffDayOfWeek
		{
			get
			{
				try{
					return obj.GetCarrierTextY();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the exceptional latest dropoff property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierExceptionalLatestDropoffIndex
		{
			get
			{
				try{
					return obj.GetCarrierValueO();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selects which exceptional-dropoff entry the matching day-of-week and time
					// properties report, within the currently selected carrier.
					obj.SetCarrierValueB(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The exceptional latest dropoff time specified.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierExceptionalLatestDropoffTime
		{
			get
			{
				try{
					return obj.GetCarrierTextH();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The index of this carrier.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierIndex
		{
			get
			{
				try{
					return obj.GetCarrierIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Setting the index selects a carrier inside the item rather than storing a
					// number. Every Carrier* property read afterwards reports values for that
					// carrier until the index is set again.
					obj.SelectCarrier(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   How many normal latest dropoffs exist for this carrier.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierNormalLatestDropoffCount
		{
			get
			{
				try{
					return obj.GetCarrierValueE();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this normal latest dropoff refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierNormalLatestDropoffDayOfWeek
		{
			get
			{
				try{
					return obj.GetCarrierTextU();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the normal latest dropoff property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int CarrierNormalLatestDropoffIndex
		{
			get
			{
				try{
					return obj.GetCarrierValueL();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selects which normal-dropoff entry CarrierNormalLatestDropoffDayOfWeek and
					// CarrierNormalLatestDropoffTime report, within the currently selected
					// carrier.
					obj.SetCarrierValueD(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The normal latest dropoff time specified.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierNormalLatestDropoffTime
		{
			get
			{
				try{
					return obj.GetCarrierTextR();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The carrier type that will perform the guarantee or scheduled delivery. Based on Shipment.PackageDetails.CarrierType
		/// </summary>
		[System.ComponentModel.DefaultValue(CarrierTypes.lctFDXC)]
		public CarrierTypes CarrierType
		{
			get
			{
				try{
					// The carrier type comes back as an int cast to CarrierTypes without a range
					// check. An unknown value yields an unnamed enum value rather than an
					// exception.
					return (CarrierTypes)obj.GetCarrierValueG();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   User friendly description of the carrier type
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CarrierTypeDescription
		{
			get
			{
				try{
					return obj.GetCarrierTextM();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The city serviced for this location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string City
		{
			get
			{
				try{
					return obj.GetOptionOne();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   For Multi-national, multi-lingual Smart Post rate requests only.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CompanyName
		{
			get
			{
				try{
					return obj.GetLabelTwo();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The country code for this location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CountryCode
		{
			get
			{
				try{
					return obj.GetOptionThree();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Number of hours to process (normal hours and exceptional hours).
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int EffectiveHoursCount
		{
			get
			{
				try{
					return obj.GetEffectiveCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this operational hour refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EffectiveHoursDayOfWeek
		{
			get
			{
				try{
					return obj.GetEffectiveStart();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The description of these operational hours.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EffectiveHoursDescription
		{
			get
			{
				try{
					return obj.GetEffectiveEnd();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the effective hours property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int EffectiveHoursIndex
		{
			get
			{
				try{
					return obj.GetEffectiveIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selecting an effective-hours entry changes what EffectiveHoursDayOfWeek,
					// EffectiveHoursDescription and EffectiveHoursOperationalHours return. Read
					// those only after setting the index, and loop from 0 while the index stays
					// below EffectiveHoursCount.
					obj.SelectEffectiveHour(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The operation hours for the current day of the week.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EffectiveHoursOperationalHours
		{
			get
			{
				try{
					return obj.GetEffectiveLabel();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Valid if virtual location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Email
		{
			get
			{
				try{
					return obj.GetLabelFive();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   For Multi-national, multi-lingual Smart Post rate requests only.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EntityId
		{
			get
			{
				try{
					return obj.GetCode();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Number of hours to process (normal hours and exceptional hours).
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int ExceptionalHoursCount
		{
			get
			{
				try{
					return obj.GetExceptionalCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this operational hour refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ExceptionalHoursDayOfWeek
		{
			get
			{
				try{
					return obj.GetExceptionalStart();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The description of these operational hours.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ExceptionalHoursDescription
		{
			get
			{
				try{
					return obj.GetExceptionalEnd();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the exceptional hours property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int ExceptionalHoursIndex
		{
			get
			{
				try{
					return obj.GetExceptionalIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selects the exceptional-hours entry reported by the ExceptionalHours day,
					// description and operational-hours properties. The selection stays in the
					// shared item, so other holders of it see the same entry.
					obj.SelectExceptionalHour(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The operation hours for the current day of the week.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ExceptionalHoursOperationalHours
		{
			get
			{
				try{
					return obj.GetExceptionalLabel();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Fax number for this virtual FedEx location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Fax
		{
			get
			{
				try{
					return obj.GetLabelFour();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   2-D geographic coordinates with decimal degree precision
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string GeographicCoordinates
		{
			get
			{
				try{
					return obj.GetReference();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Number of holidays that this locatin is not operational.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int HolidayCount
		{
			get
			{
				try{
					return obj.GetNormalHourCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The date when the location is not operational.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string HolidayDate
		{
			get
			{
				try{
					return obj.GetNormalHourEnd();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the holiday property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int HolidayIndex
		{
			get
			{
				try{
					return obj.GetNormalHourIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selects which holiday HolidayDate and HolidayName report. HolidayCount gives
					// the number of entries to step through.
					obj.SelectNormalHour(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The name of the holiday.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string HolidayName
		{
			get
			{
				try{
					return obj.GetNormalHourStart();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   This is the key used by FedEx for identifying unique locations within the database.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Id
		{
			get
			{
				try{
					return obj.GetOwnerName();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The URL to view the location on map.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string MapURL
		{
			get
			{
				try{
					return obj.GetTitle();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Normal Number of hours to process.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int NormalHoursCount
		{
			get
			{
				try{
					return obj.GetRestHourCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The day of the week for which this operational hour refers to.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string NormalHoursDayOfWeek
		{
			get
			{
				try{
					return obj.GetRestStart();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The description of these operational hours.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string NormalHoursDescription
		{
			get
			{
				try{
					return obj.GetRestEnd();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Index into the normal hours property arrays.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int NormalHoursIndex
		{
			get
			{
				try{
					return obj.GetRestHourIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Selects which normal-hours entry the NormalHours day, description and
					// operational-hours properties report. Set it before reading those values.
					obj.SelectRestHour(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The operation hours for the current day of the week.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string NormalHoursOperationalHours
		{
			get
			{
				try{
					return obj.GetRestLabel();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The virtual locations contact person name
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string PersonName
		{
			get
			{
				try{
					return obj.GetLabelOne();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The phone number for this virtual FedEx location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Phone
		{
			get
			{
				try{
					return obj.GetLabelThree();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The special handling/delivery instructions for the satellite locations.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string SpecialInstructions
		{
			get
			{
				try{
					return obj.GetSourceName();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The state serviced for this location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string State
		{
			get
			{
				try{
					return obj.GetOptionTwo();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The service center number for this location.  Could be employee number of an independent operator. (FedEx Ground Only)
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int StoreNumber
		{
			get
			{
				try{
					// The store number is an int, so any leading zeros in a store identifier are
					// not kept.
					return obj.GetCursor();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Street Address for this virtual FedEx location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string StreetAddress
		{
			get
			{
				try{
					return obj.GetOptionCode();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The location type.
		/// </summary>
		[System.ComponentModel.DefaultValue(FedExLocationTypes.fltAuthorizedShipCenter)]
		public FedExLocationTypes Type
		{
			get
			{
				try{
					return (FedExLocationTypes)obj.GetPeriodIndex();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// Type is the one descriptive property with a setter. The enum is written as
					// its underlying int with no validation, and the getter casts back unchecked.
					obj.SetPeriodIndex((int)value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The zip code serviced for this location.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ZipCode
		{
			get
			{
				try{
					return obj.GetOptionFour();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Clean up resources.
		/// </summary>
		public void Dispose()
		{
			// Only items that implement IDisposable are disposed. Nulling the field makes repeat
			// calls harmless, and every property afterwards throws NullReferenceException.
			if (obj != null && obj is System.IDisposable)
				((System.IDisposable)obj).Dispose();
			obj = null;
		}
		public
		object Clone() {
			// Wraps whatever the item's own Clone returns. The cast throws InvalidCastException if
			// another type comes back, and the call throws NullReferenceException after Dispose.
			return new LocationDetail((MimeCore.WorkSchedule)obj.Clone());
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is MimeCore.IDescriptiveProps) {
				// Returns an empty array, never null, when the item lacks the interface, which is
				// also the case after Dispose.
				return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
			} else {
				return new string[0];
			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if (obj is MimeCore.IDescriptiveProps) {
				// Falls back to false when the item lacks the interface, including after Dispose.
				return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
			} else {
				return false;
			}
		}
	}
}
