/*
 * Wraps a MimeCore.PackageLineItem as a freight commodity. Each public property forwards to one
 * getter/setter pair on that item, and any MimeCore.EngineException is rethrown as
 * InShipException. Enum properties cast to and from int at that boundary. Constructors build a new
 * inner item from their arguments. The internal constructor and Unwrap let the list and component
 * code share the same inner item without copying it. Dispose releases the item and nulls it, so
 * any later member access throws NullReferenceException.
 */
using System;
using MimeCore;

namespace nsoftware.InShip{
	/// <summary>
	///   Represents a freight shipment commodity.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class FreightCommodityDetail : System.ICloneable, MimeCore.IDescriptiveProps, IDisposable
	{
					

		/// <summary>
		/// The single inner item that holds every property value; each property reads and writes it
		/// directly, with no local cache.
		/// </summary>
		private MimeCore.PackageLineItem obj = null;
		public FreightCommodityDetail()
		{
			// A parameterless construction leaves every value to PackageLineItem's own defaults;
			// the DefaultValue attributes below only tell designers and serializers what to expect
			// and do not assign anything.
			obj = new MimeCore.PackageLineItem();
		}
		public FreightCommodityDetail(string description, int freightClass, int freightPackagingType, int handlingUnits, string harmonizedCode, string manufacturer, int numberOfPieces, int quantity, string quantityUnit, string unitPrice, string weight, int length, int width, int height, string volume) 
		{
			// Arguments pass through in the order given to the matching PackageLineItem overload,
			// so the inner item decides which slot each one lands in.
			obj = new MimeCore.PackageLineItem(description, freightClass, freightPackagingType, handlingUnits, harmonizedCode, manufacturer, numberOfPieces, quantity, quantityUnit, unitPrice, weight, length, width, height, volume);
		}
		public FreightCommodityDetail(string description, int freightClass, int freightPackagingType, int handlingUnits, string weight, int length, int width, int height, string volume) 
		{
			// Overload with only the freight fields (class, packaging, handling units,
			// dimensions); the customs-related fields keep the inner item's defaults.
			obj = new MimeCore.PackageLineItem(description, freightClass, freightPackagingType, handlingUnits, weight, length, width, height, volume);
		}
		public FreightCommodityDetail(string description, string harmonizedCode, string manufacturer, int numberOfPieces, int quantity, string quantityUnit, string unitPrice, string weight) 
		{
			// Overload with only the customs fields (harmonized code, manufacturer, pieces,
			// quantity, unit price, weight); freight class and dimensions are left to the inner
			// item.
			obj = new MimeCore.PackageLineItem(description, harmonizedCode, manufacturer, numberOfPieces, quantity, quantityUnit, unitPrice, weight);
		}
		public FreightCommodityDetail(string description, string harmonizedCode, string manufacturer, int quantity, string quantityUnit, string unitPrice, string weight) 
		{
			obj = new MimeCore.PackageLineItem(description, harmonizedCode, manufacturer, quantity, quantityUnit, unitPrice, weight);
		}
		public FreightCommodityDetail(string description, string harmonizedCode, string manufacturer, int quantity, string quantityUnit, string unitPrice) 
		{
			obj = new MimeCore.PackageLineItem(description, harmonizedCode, manufacturer, quantity, quantityUnit, unitPrice);
		}
		public FreightCommodityDetail(string description, string manufacturer, string weight) 
		{
			// Smallest overload: description, manufacturer and weight only.
			obj = new MimeCore.PackageLineItem(description, manufacturer, weight);
		}


		internal FreightCommodityDetail(MimeCore.PackageLineItem obj)
		{
			// Adopts the caller's item instead of copying it, so edits through this wrapper and
			// through other holders of the same item are visible to both.
			this.obj = obj;
		}
		internal MimeCore.PackageLineItem Unwrap()
		{
			// Returns the same inner instance, not a copy; list wrappers use this to store and
			// compare the underlying item.
			return obj;
		}

		/// <summary>
		///   Commodity description.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Description
		{
			get
			{
				// Every accessor follows this shape: only EngineException is translated, and any
				// other exception type passes through unchanged.
				try{
					return obj.GetDescription();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetDescription(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Freight Classfication for the shipment commodity.
		/// </summary>
		[System.ComponentModel.DefaultValue(TFreightClass.fc50)]
		public TFreightClass FreightClass
		{
			get
			{
				try{
					// FreightClass is stored through the inner item's length accessor. The C# cast
					// does not check range, so an int with no named TFreightClass member comes
					// back as an unnamed enum value instead of failing.
					return (TFreightClass)obj.GetLength();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					// The enum is written as its underlying int; any range checking is left to
					// SetLength.
					obj.SetLength((int)value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity packaging type.
		/// </summary>
		[System.ComponentModel.DefaultValue(TFreightCommodityPackagingTypes.fcptOther)]
		public TFreightCommodityPackagingTypes FreightPackagingType
		{
			get
			{
				try{
					// Packaging type uses the inner width slot, with the same unchecked int/enum
					// cast as FreightClass.
					return (TFreightCommodityPackagingTypes)obj.GetWidth();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetWidth((int)value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity handling units if required
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int HandlingUnits
		{
			get
			{
				try{
					// HandlingUnits is held in the inner height slot, while the Height property
					// below uses a different slot, so the two do not overlap.
					return obj.GetHeight();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetHeight(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity harmonized code.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string HarmonizedCode
		{
			get
			{
				try{
					return obj.GetContent();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetContent(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   A bit-mapped property that indicates one or more hazardous materials factors that are associated with this Freight commodity.
		///</summary>
		[System.ComponentModel.DefaultValue(0)]
		public int HazardousMaterialsOptions
		{
			get
			{
				try{
					// The flag bits are passed through as a raw int with no masking here, so
					// callers combine option values themselves.
					return obj.GetSpecialServiceFlags();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetSpecialServiceFlags(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity height if required
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int Height
		{
			get
			{
				try{
					// Height is held in the inner precision slot.
					return obj.GetPrecision();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetPrecision(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity length if required
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int Length
		{
			get
			{
				try{
					// Length is held in the inner whole-weight slot.
					return obj.GetWeightWhole();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetWeightWhole(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity manufacture country if required.
		/// </summary>
		[System.ComponentModel.DefaultValue("US")]
		public string Manufacturer
		{
			get
			{
				try{
					// Manufacturer is kept in the inner reference field.
					return obj.GetReference();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetReference(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   NMFC Code associated with this Commodity
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string NmfcCode
		{
			get
			{
				try{
					// NmfcCode is kept in the inner units field.
					return obj.GetUnits();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetUnits(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Number of pieces for this commodity.
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int NumberOfPieces
		{
			get
			{
				try{
					// NumberOfPieces reads the inner quantity field, while the Quantity property
					// reads the piece-count field, so the two names are swapped relative to the
					// inner accessors.
					return obj.GetQuantity();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetQuantity(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   PO number from the commodity if available.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string PONumber
		{
			get
			{
				try{
					// PONumber is kept in the inner package-type field.
					return obj.GetPackageType();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetPackageType(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity quantity if not 1.
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int Quantity
		{
			get
			{
				try{
					// Quantity reads the inner piece-count field; see NumberOfPieces.
					return obj.GetPieceCount();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetPieceCount(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity quantity units.
		/// </summary>
		[System.ComponentModel.DefaultValue("EA")]
		public string QuantityUnit
		{
			get
			{
				try{
					// QuantityUnit is kept in the inner unit-of-measure field.
					return obj.GetUnitOfMeasure();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetUnitOfMeasure(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The customs value of each unit of this commodity.
		/// </summary>
		[System.ComponentModel.DefaultValue("1.00")]
		public string UnitPrice
		{
			get
			{
				try{
					return obj.GetUnitPrice();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetUnitPrice(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   The customs value for this commodity.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Value
		{
			get
			{
				try{
					// Value uses the customs-value field, separate from UnitPrice; nothing here
					// derives one from the other.
					return obj.GetCustomsValue();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetCustomsValue(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity volume if required
		/// </summary>
		[System.ComponentModel.DefaultValue("0.0")]
		public string Volume
		{
			get
			{
				try{
					// Volume is a string held in the inner dimensions-text field, so any numeric
					// format such as "0.0" is kept as text.
					return obj.GetDimensionsText();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetDimensionsText(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity weight if required
		/// </summary>
		[System.ComponentModel.DefaultValue("0.00")]
		public string Weight
		{
			get
			{
				try{
					// Weight is a string held in the inner insured-value field.
					return obj.GetInsuredValue();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetInsuredValue(value);
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
		}


		/// <summary>
		///   Commodity width if required
		/// </summary>
		[System.ComponentModel.DefaultValue(1)]
		public int Width
		{
			get
			{
				try{
					// Width is held in the inner weight-fraction slot.
					return obj.GetWeightFraction();
				}catch(MimeCore.EngineException ex){
					throw new InShipException(ex);
				}
			}
			set
			{
				try{
					obj.SetWeightFraction(value);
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
			// Only disposes the inner item when it implements IDisposable. Nulling it afterward
			// makes a second Dispose do nothing.
			if (obj != null && obj is System.IDisposable)
				((System.IDisposable)obj).Dispose();
			// After this, property accessors, Clone and Unwrap dereference or return null; null
			// access raises NullReferenceException, which the catch blocks do not translate.
			obj = null;
		}
		public
		object Clone() {
			// Wraps the result of the inner item's own Clone in a new wrapper, unlike the internal
			// constructor, which shares an existing item.
			return new FreightCommodityDetail((MimeCore.PackageLineItem)obj.Clone());
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Delegates only when the inner item implements the interface; this is the same check
			// used by GetShouldSerialize.
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
			} else {
				// Returns an empty array rather than null, so callers can iterate without a null
				// check.
				return new string[0];
			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
			} else {
				// Without the interface on the inner item, the wrapper reports that it has nothing
				// to serialize.
				return false;
			}
		}
	}
}
