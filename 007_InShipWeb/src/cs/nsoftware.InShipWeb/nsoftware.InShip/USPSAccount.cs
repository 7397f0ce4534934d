/*
 * Wraps an engine ShipAddress as a set of account settings. Each property reads and writes one
 * getter and setter pair of that object and converts EngineException into InShipException. Clone,
 * Dispose and the descriptive-property calls act on the same inner object.
 */
using System;
using System.ComponentModel;

namespace nsoftware.InShip {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class USPSAccount : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		/// <summary>
		/// All state lives here, and it is null after Dispose.
		/// </summary>
		private MimeCore.ShipAddress obj = null;

		public USPSAccount() {
			obj = new MimeCore.ShipAddress();
		}

		/// <summary>
		/// Shares the given object without copying. USPSAccountList wraps its stored items this
		/// way.
		/// </summary>
		internal USPSAccount(MimeCore.ShipAddress obj) {
			this.obj = obj;
		}

		internal MimeCore.ShipAddress Unwrap() {
			return obj;
		}

		/// <summary>
		/// Backed by the ShipAddress city accessors. The other properties map onto country code,
		/// state-province code and postal code, so a change to one mapping must keep its getter and
		/// setter paired.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AccountNumber {
			get {
				try {
					return obj.GetCity();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.SetCity(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string Password {
			get {
				try {
					return obj.GetCountryCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.SetCountryCode(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// This default is only designer metadata. The getter returns whatever the inner object
		/// holds.
		/// </summary>
		[System.ComponentModel.DefaultValue("https://secure.shippingapis.com/ShippingAPI.dll")]
		public string Server {
			get {
				try {
					return obj.GetStateProvinceCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.SetStateProvinceCode(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string UserId {
			get {
				try {
					return obj.GetPostalCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}

			set {
				try {
					obj.SetPostalCode(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// Disposes the inner object when it is IDisposable, then clears it. Afterwards, property
		/// access throws NullReferenceException rather than InShipException.
		/// </summary>
		public void Dispose() {
			if (obj != null && obj is IDisposable) {
				((IDisposable)((object)obj)).Dispose();
			}
			obj = null;
		}
		/// <summary>
		/// Wraps the engine object's clone in a new USPSAccount. This throws once Dispose has
		/// cleared the field.
		/// </summary>
		public object Clone() {
			return new USPSAccount((MimeCore.ShipAddress)(obj.Clone()));
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if ((object)obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)((object)obj)).GetDescriptiveProps();
			}
			return new string[0];
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if ((object)obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)((object)obj)).GetShouldSerialize();
			}
			return false;
		}
	}
}
