/*
 * Wraps one engine-side commodity item and exposes its fields as typed properties. Each getter and
 * setter forwards to one accessor pair on the wrapped object. The wrapped item is either built by
 * a public constructor or adopted as is by the internal constructor, and Unwrap hands back that
 * same instance, so this wrapper and the engine code share one object. Clone wraps the inner
 * item's own copy in a new wrapper. Dispose releases the item and drops it. The two
 * descriptive-props methods pass on what the inner item reports, or fall back to an empty array
 * and false.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace nsoftware.InShip {

    /// <summary>
    /// ExpandableObjectConverter makes a property grid show an instance as an expandable node that
    /// lists these properties, instead of a single text value.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CommodityDetail : System.ICloneable, System.IDisposable, MimeCore.IDescriptiveProps
    {
        /// <summary>
        /// The one engine object that every property reads and writes. It stays non-null from
        /// construction until Dispose sets it to null. After that, property access throws
        /// NullReferenceException rather than InShipException, and Unwrap returns null.
        /// </summary>
        MimeCore.CommodityItem obj = null;
        /// <summary>
        /// Fields start with whatever the inner item's parameterless constructor sets. The
        /// DefaultValue attributes below only tell designers and serializers which value counts as
        /// unchanged; they assign nothing.
        /// </summary>
        public CommodityDetail()
        {
            obj = new MimeCore.CommodityItem();
        }
        /// <summary>
        /// The public overloads pass their arguments straight to the matching inner constructor in
        /// the same order. Shorter forms drop trailing arguments, the seven-argument form leaves
        /// out weight, and the three-argument form takes only description, manufacturer and weight.
        /// Anything left out is set by the inner constructor, not here.
        /// </summary>
        public CommodityDetail(string description, string manufacturer, string harmonizedCode, string scheduleBCode, string weight, int quantity, string quantityUnit, string unitPrice, int numberOfPieces, int exportType)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, harmonizedCode, scheduleBCode, weight, quantity, quantityUnit, unitPrice, numberOfPieces, exportType);
        }
        public CommodityDetail(string description, string manufacturer, string harmonizedCode, string scheduleBCode, string weight, int quantity, string quantityUnit, string unitPrice, int numberOfPieces)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, harmonizedCode, scheduleBCode, weight, quantity, quantityUnit, unitPrice, numberOfPieces);
        }
        public CommodityDetail(string description, string manufacturer, string harmonizedCode, string scheduleBCode, string weight, int quantity, string quantityUnit, string unitPrice)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, harmonizedCode, scheduleBCode, weight, quantity, quantityUnit, unitPrice);
        }
        public CommodityDetail(string description, string manufacturer, string harmonizedCode, string scheduleBCode, int quantity, string quantityUnit, string unitPrice)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, harmonizedCode, scheduleBCode, quantity, quantityUnit, unitPrice);
        }
        public CommodityDetail(string description, string manufacturer, string harmonizedCode, int quantity, string quantityUnit, string unitPrice)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, harmonizedCode, quantity, quantityUnit, unitPrice);
        }
        public CommodityDetail(string description, string manufacturer, string weight)
        {
            obj = new MimeCore.CommodityItem(description, manufacturer, weight);
        }
        /// <summary>
        /// Adopts an existing inner item without copying it. Edits made through this wrapper and
        /// through the caller's own reference therefore act on the same object.
        /// </summary>
        internal CommodityDetail(MimeCore.CommodityItem obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Returns the live inner item, not a copy, for code in this assembly that needs the engine
        /// object. It returns null once Dispose has run.
        /// </summary>
        internal MimeCore.CommodityItem Unwrap() { return obj; }
        /// <summary>
        /// Every property in this class follows one pattern. It forwards to a single accessor pair
        /// and rethrows only MimeCore.EngineException, wrapped in InShipException. Any other
        /// exception passes through unchanged.
        /// </summary>
        [DefaultValue("")]
        public String Description {
            get {
                try {
                    return obj.GetDescription();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetDescription(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Stored as a plain int through the inner SortOrder accessors. The enum cast checks
        /// nothing in either direction, so an int with no named TExportTypes member comes back as
        /// that raw number typed as the enum.
        /// </summary>
        [DefaultValue(TExportTypes.etDomestic)]
        public TExportTypes ExportType {
            get {
                try {
                    return (TExportTypes)obj.GetSortOrder();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetSortOrder((int)value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner CommodityCode accessors. The string is forwarded exactly as given,
        /// with no format check in this wrapper.
        /// </summary>
        [DefaultValue("")]
        public String FreightClass {
            get {
                try {
                    return obj.GetCommodityCode();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCommodityCode(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Kept in the inner item's IsDocument flag. The false default here is designer metadata
        /// only.
        /// </summary>
        [DefaultValue(false)]
        public bool FreightIsHazardous {
            get {
                try {
                    return obj.GetIsDocument();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetIsDocument(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner CommodityName accessors.
        /// </summary>
        [DefaultValue("")]
        public String FreightNMFC {
            get {
                try {
                    return obj.GetCommodityName();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCommodityName(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner SupplementalCode accessors. It is independent of FreightNMFC, and
        /// setting one leaves the other unchanged in this wrapper.
        /// </summary>
        [DefaultValue("")]
        public String FreightNMFCSub {
            get {
                try {
                    return obj.GetSupplementalCode();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetSupplementalCode(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Held as the inner ItemCount int and cast in both directions, just like ExportType. An
        /// undefined number therefore survives a read-and-write round trip unchanged.
        /// </summary>
        [DefaultValue(TCommodityPackagingTypes.cptBag)]
        public TCommodityPackagingTypes FreightPackagingType {
            get {
                try {
                    return (TCommodityPackagingTypes)obj.GetItemCount();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetItemCount((int)value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner HsTariffCode accessors. The text is forwarded without validation
        /// here.
        /// </summary>
        [DefaultValue("")]
        public String HarmonizedCode {
            get {
                try {
                    return obj.GetHsTariffCode();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetHsTariffCode(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner CountryOfOrigin accessors. "US" is only the designer default, so a
        /// freshly built item reports whatever its inner constructor stored.
        /// </summary>
        [DefaultValue("US")]
        public String Manufacturer {
            get {
                try {
                    return obj.GetCountryOfOrigin();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCountryOfOrigin(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner NumberOfUnits accessors. Zero or negative numbers are forwarded
        /// without a check here, so any rejection can only come from the engine, as an
        /// InShipException.
        /// </summary>
        [DefaultValue((int)1)]
        public int NumberOfPieces {
            get {
                try {
                    return obj.GetNumberOfUnits();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetNumberOfUnits(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner PackagingType string accessors. This slot is separate from
        /// FreightPackagingType, which lives in the ItemCount int.
        /// </summary>
        [DefaultValue("")]
        public String PackageNumber {
            get {
                try {
                    return obj.GetPackagingType();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetPackagingType(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner Quantity accessors. Like NumberOfPieces, it forwards any int with no
        /// range check.
        /// </summary>
        [DefaultValue((int)1)]
        public int Quantity {
            get {
                try {
                    return obj.GetQuantity();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetQuantity(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner UnitOfMeasure accessors. "EA" is only the designer default.
        /// </summary>
        [DefaultValue("EA")]
        public String QuantityUnit {
            get {
                try {
                    return obj.GetUnitOfMeasure();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetUnitOfMeasure(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner CommodityClass accessors.
        /// </summary>
        [DefaultValue("")]
        public String ScheduleBCode {
            get {
                try {
                    return obj.GetCommodityClass();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCommodityClass(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Kept as text through the inner UnitValue accessors, so this wrapper does no parsing or
        /// rounding. For example, "1.00" and "1" are stored as the distinct strings they are.
        /// </summary>
        [DefaultValue("1.00")]
        public String UnitPrice {
            get {
                try {
                    return obj.GetUnitValue();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetUnitValue(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Backed by the inner CustomsDuty accessors. Nothing in this wrapper derives it from
        /// UnitPrice or Quantity; it holds only what was last set.
        /// </summary>
        [DefaultValue("")]
        public String Value {
            get {
                try {
                    return obj.GetCustomsDuty();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetCustomsDuty(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }


        /// <summary>
        /// Kept as text through the inner UnitWeight accessors, with no unit conversion or numeric
        /// check here.
        /// </summary>
        [DefaultValue("0.00")]
        public String Weight {
            get {
                try {
                    return obj.GetUnitWeight();
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
            set {
                try {
                    obj.SetUnitWeight(value);
                } catch (MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
        }

        /// <summary>
        /// Disposes the inner item only when it implements IDisposable, then drops the reference. A
        /// second call finds obj null and only assigns null again. Afterwards properties and Clone
        /// throw NullReferenceException, while the descriptive-props methods still answer with
        /// their fallbacks.
        /// </summary>
        public void Dispose() {
            if (obj != null && obj is IDisposable) {
                ((IDisposable)obj).Dispose();
            }
            obj = null;
        }

        /// <summary>
        /// Wraps whatever the inner item's Clone returns in a new CommodityDetail through the
        /// adopting constructor. If that result is not a CommodityItem, the cast throws
        /// InvalidCastException.
        /// </summary>
        public object Clone() {
            return new CommodityDetail((MimeCore.CommodityItem)obj.Clone());
        }
        /// <summary>
        /// Hidden from IntelliSense. It asks the inner item when that item implements
        /// IDescriptiveProps. Otherwise, including after Dispose when obj is null, it returns an
        /// empty array rather than null.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
            }
            else return new string[0];
        }
        /// <summary>
        /// Uses the same delegation as GetDescriptiveProps, with false as the fallback when the
        /// inner item offers no answer or has been dropped.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if(obj is MimeCore.IDescriptiveProps) {
              return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
            }
            else return false;
        }
}

}
