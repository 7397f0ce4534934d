/*
 * Exposes a record backed by an engine LicenseDetails instance. Public constructors build that
 * instance from one of several argument sets, while the internal constructor adopts an existing
 * instance. Every property reads or writes it through an engine method and converts
 * EngineException into InShipException. Unwrap hands back the same inner object, so SEDDetailList
 * can store engine objects and rebuild wrappers on demand. Clone, Dispose and the
 * descriptive-property calls all act on that inner object as well.
 */
using System;
using System.ComponentModel;

namespace nsoftware.InShip {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid expand this object and edit its members in
	/// place.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SEDDetail : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		/// <summary>
		/// The only state of this class. Every member forwards to it, and it is null after Dispose.
		/// </summary>
		private MimeCore.LicenseDetails obj = null;

		public SEDDetail() {
			obj = new MimeCore.LicenseDetails();
		}

		/// <summary>
		/// The overloads differ by which fields they fill. This one and the next carry
		/// licenseNumber and licenseDate, with and without entryNumber. The three after them carry
		/// exceptionCode: first with entryNumber and ECCNNumber, then with ECCNNumber only, then
		/// with neither.
		/// </summary>
		public SEDDetail(bool filedByUPS, string pointOfOrigin, string transportType, int inBondCode, string entryNumber, string licenseNumber, string licenseDate, string shipperTaxId) {
			obj = new MimeCore.LicenseDetails(filedByUPS, pointOfOrigin, transportType, inBondCode, entryNumber, licenseNumber, licenseDate, shipperTaxId);
		}

		public SEDDetail(bool filedByUPS, string pointOfOrigin, string transportType, int inBondCode, string licenseNumber, string licenseDate, string shipperTaxId) {
			obj = new MimeCore.LicenseDetails(filedByUPS, pointOfOrigin, transportType, inBondCode, licenseNumber, licenseDate, shipperTaxId);
		}

		public SEDDetail(bool filedByUPS, string pointOfOrigin, string transportType, int inBondCode, string entryNumber, int exceptionCode, string ECCNNumber, string shipperTaxId) {
			obj = new MimeCore.LicenseDetails(filedByUPS, pointOfOrigin, transportType, inBondCode, entryNumber, exceptionCode, ECCNNumber, shipperTaxId);
		}

		public SEDDetail(bool filedByUPS, string pointOfOrigin, string transportType, int inBondCode, int exceptionCode, string ECCNNumber, string shipperTaxId) {
			obj = new MimeCore.LicenseDetails(filedByUPS, pointOfOrigin, transportType, inBondCode, exceptionCode, ECCNNumber, shipperTaxId);
		}

		public SEDDetail(bool filedByUPS, string pointOfOrigin, string transportType, int inBondCode, int exceptionCode, string shipperTaxId) {
			obj = new MimeCore.LicenseDetails(filedByUPS, pointOfOrigin, transportType, inBondCode, exceptionCode, shipperTaxId);
		}

		/// <summary>
		/// Adopts the given object without copying, so edits through this wrapper change the
		/// caller's instance. SEDDetailList relies on this when it wraps stored items.
		/// </summary>
		internal SEDDetail(MimeCore.LicenseDetails obj) {
			this.obj = obj;
		}

		/// <summary>
		/// Returns the inner object itself, so list lookups compare engine references. A wrapper
		/// read from a list is therefore found again by Contains or IndexOf.
		/// </summary>
		internal MimeCore.LicenseDetails Unwrap() {
			return obj;
		}

		/// <summary>
		/// DefaultValue is only designer and serialization metadata and does not initialize the
		/// property. The getter and setter call differently named engine members, so keep each pair
		/// together when changing either one.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ECCNNumber {
			get {
				try {
					return obj.LicenseNumber();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fu(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string EntryNumber {
			get {
				try {
					return obj.LicenseCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fr(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// The enum goes to the engine as an int. The cast back is unchecked, so an engine value
		/// outside TExceptionCodes comes back as an unnamed enum value rather than an error.
		/// </summary>
		[System.ComponentModel.DefaultValue(TExceptionCodes.ecUnspecified)]
		public TExceptionCodes ExceptionCode {
			get {
				try {
					return (TExceptionCodes) obj.ExceptionCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fq(((int) value));
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue(false)]
		public bool FiledByUPS {
			get {
				try {
					return obj.IsLicensed();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fv(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// The same int round trip as ExceptionCode applies here, using TInBondCodes.
		/// </summary>
		[System.ComponentModel.DefaultValue(TInBondCodes.ibcNotInBond)]
		public TInBondCodes InBondCode {
			get {
				try {
					return (TInBondCodes) obj.InBondCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fy(((int) value));
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string LicenseDate {
			get {
				try {
					return obj.Exporter();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.FH(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string LicenseNumber {
			get {
				try {
					return obj.Importer();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fd(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string PointOfOrigin {
			get {
				try {
					return obj.Fu();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.Fb(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string ShipperTaxId {
			get {
				try {
					return obj.Fr();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.FI(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// The "Air" default only tells designers what to compare against. The getter returns
		/// whatever the inner object currently holds.
		/// </summary>
		[System.ComponentModel.DefaultValue("Air")]
		public string TransportType {
			get {
				try {
					return obj.Fq();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.FK(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// Disposes the inner object when it supports IDisposable, then clears the field.
		/// Afterwards, property access throws NullReferenceException, which the EngineException
		/// handlers do not convert, and Unwrap returns null.
		/// </summary>
		public void Dispose() {
			if (obj != null && obj is IDisposable) {
				((IDisposable)((object)obj)).Dispose();
			}
			obj = null;
		}
		/// <summary>
		/// Wraps the engine object's clone in a new SEDDetail. The cast requires that Clone return
		/// a LicenseDetails.
		/// </summary>
		public object Clone() {
			return new SEDDetail((MimeCore.LicenseDetails)(obj.Clone()));
		}
		/// <summary>
		/// Hidden from IntelliSense. Forwards to the inner object when it implements
		/// IDescriptiveProps and returns an empty array otherwise.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if ((object)obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)((object)obj)).GetDescriptiveProps();
			}
			return new string[0];
		}
		/// <summary>
		/// Returns false when the inner object does not implement the interface. That includes the
		/// state after Dispose, because the type test fails on null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if ((object)obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)((object)obj)).GetShouldSerialize();
			}
			return false;
		}
	}
}
