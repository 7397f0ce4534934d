/*
 * Wraps a MimeCore.ContactParty and exposes its fields as close-request properties. Every getter
 * and setter forwards to this one inner object: Date, ReportFile, ReportType, Time and
 * TrackingNumber are stored through its name, phone, quantity, address and city accessors. Any
 * MimeCore.EngineException raised there is rethrown as InShipException. List classes use the
 * internal constructor and Unwrap to move between wrapper and inner object without copying. Clone
 * gives a separate wrapper around a cloned inner object, and Dispose releases the inner object,
 * after which property access and Clone fail.
 */
using System;
using nsoftware.InShip;

using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace nsoftware.InShip {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid show these values as a nested, expandable
	/// entry.
	/// </summary>
	[TypeConverterAttribute(typeof(ExpandableObjectConverter))]
	public class CloseDetail : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		
		/// <summary>
		/// Holds every value this class exposes; each constructor sets it, and Dispose sets it back
		/// to null.
		/// </summary>
		private MimeCore.ContactParty obj = null;

		public CloseDetail() {
			obj = new MimeCore.ContactParty();
		}

		public CloseDetail(string date, string time) {
			obj = new MimeCore.ContactParty(date, time);
		}

		public CloseDetail(string date, string time, string trackingNumber, string reportFile) {
			obj = new MimeCore.ContactParty(date, time, trackingNumber, reportFile);
		}

		public CloseDetail(string date, string time, int reportType, string reportFile) {
			obj = new MimeCore.ContactParty(date, time, reportType, reportFile);
		}

		/// <summary>
		/// Shares the given inner object instead of copying it, so edits made through this wrapper
		/// are seen by anything else holding that object.
		/// </summary>
		internal CloseDetail(MimeCore.ContactParty obj) {
			this.obj = obj;
		}

		internal MimeCore.ContactParty Unwrap() {
			return obj;
		}

		/// <summary>
		/// DefaultValue only tells designers and serializers what counts as the default; the value
		/// itself always comes from the inner object.
		/// </summary>
		[DefaultValue("")]
		public string Date {
			get{
				try {
					return obj.GetName();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetName(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue("")]
		public string ReportFile {
			get{
				try {
					return obj.GetPhone();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetPhone(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	See TCloseReportTypes for the possible values for this field.<br/>
		[DefaultValue(TCloseReportTypes.crtUnspecified)]
		public TCloseReportTypes ReportType {
			get{
				try {
					// The stored integer is cast without a range check, so a number outside
					// TCloseReportTypes comes back as an unnamed enum value.
					return (TCloseReportTypes)obj.GetQuantity();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetQuantity((int)value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	The value should be given in HH:MM:SS format (where only whole numbers can be used). In 24 hour time.
		[DefaultValue("19:00:00")]
		public string Time {
			get{
				try {
					return obj.GetAddress();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetAddress(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue("")]
		public string TrackingNumber {
			get{
				try {
					return obj.GetCity();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetCity(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>
		/// Disposes the inner object only when it implements IDisposable; a second call finds obj
		/// null and only clears it again.
		/// </summary>
		public void Dispose() {
			if (obj != null && (obj is IDisposable)) {
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		public object Clone() {
			return new CloseDetail((MimeCore.ContactParty)obj.Clone());
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Returns an empty array when the inner object lacks the interface, which is also the
			// result after Dispose because null fails the is test.
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
			} else return new string[0];
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
			} else return false;
		}
	}
}
