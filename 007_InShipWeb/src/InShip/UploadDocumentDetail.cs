/*
 * Wraps a MimeCore.ConnectionOptions and presents its fields as upload-document settings,
 * forwarding each property to one inner accessor pair. DocNumber uses the buffer size, DocType the
 * chunk size, FileContent the proxy host, LocalFileName the proxy user, Reference the cache key,
 * ShipDocument keep-alive and UploadFileName the user agent. MimeCore.EngineException raised by
 * those accessors is rethrown as InShipException. UploadDocumentDetailList builds and unwraps
 * these wrappers through the internal constructor and Unwrap.
 */
using System;
using nsoftware.InShip;

using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace nsoftware.InShip {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid show the document settings as an expandable
	/// nested entry.
	/// </summary>
	[TypeConverterAttribute(typeof(ExpandableObjectConverter))]
	public class UploadDocumentDetail : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		
		/// <summary>
		/// Inner object holding all document values; Dispose sets it to null.
		/// </summary>
		private MimeCore.ConnectionOptions obj = null;

		/// <summary>
		/// The only public constructor; every value is set afterwards through the properties.
		/// </summary>
		public UploadDocumentDetail() {
			obj = new MimeCore.ConnectionOptions();
		}

		/// <summary>
		/// Shares the passed object instead of copying it, so a wrapper built by a list edits the
		/// entry stored in that list.
		/// </summary>
		internal UploadDocumentDetail(MimeCore.ConnectionOptions obj) {
			this.obj = obj;
		}

		internal MimeCore.ConnectionOptions Unwrap() {
			return obj;
		}

		///	A user specific document number.<br/>
		[DefaultValue(0)]
		public int DocNumber {
			// Returns the inner integer as is; no range is enforced here.
			get{
				try {
					return obj.GetBufferSize();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetBufferSize(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	The type of the file to upload or print.<br/>
		///	See FedExDocumentTypes for the possible values for this field.<br/>
		[DefaultValue(FedExDocumentTypes.fdtCommercialInvoice)]
		public FedExDocumentTypes DocType {
			get{
				try {
					// Unchecked cast, so an integer matching no FedExDocumentTypes member comes
					// back as an unnamed enum value.
					return (FedExDocumentTypes)obj.GetChunkSize();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetChunkSize((int)value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	The contents of the file to upload or print.<br/>
		[DefaultValue("")]
		public string FileContent {
			// File content travels as a plain string; no encoding or file reading happens in this
			// wrapper.
			get{
				try {
					return obj.GetProxyHost();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetProxyHost(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	Path to the uploaded file or subfolder.<br/>
		[DefaultValue("")]
		public string LocalFileName {
			get{
				try {
					return obj.GetProxyUser();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetProxyUser(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue("")]
		public string Reference {
			get{
				try {
					return obj.GetCacheKey();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetCacheKey(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue(false)]
		public bool ShipDocument {
			get{
				try {
					// The boolean passes straight through in both directions with no conversion.
					return obj.GetKeepAlive();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetKeepAlive(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	The path to the file on the target system.<br/>
		[DefaultValue("")]
		public string UploadFileName {
			get{
				try {
					return obj.GetUserAgent();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetUserAgent(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>
		/// Disposes the inner object when it is IDisposable; afterwards property access throws
		/// NullReferenceException rather than InShipException.
		/// </summary>
		public void Dispose() {
			if (obj != null && (obj is IDisposable)) {
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		/// <summary>
		/// Returns a new wrapper over the inner object's clone; throws once Dispose has cleared
		/// obj.
		/// </summary>
		public object Clone() {
			return new UploadDocumentDetail((MimeCore.ConnectionOptions)obj.Clone());
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
			} else return new string[0];
		}

		/// <summary>
		/// False whenever the inner object does not implement the interface, which includes after
		/// Dispose.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
			} else return false;
		}
	}
}
