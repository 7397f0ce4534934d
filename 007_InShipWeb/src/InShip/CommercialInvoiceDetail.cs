/*
 * Wraps a MimeCore.RateQuote and exposes commercial-invoice fields over it, each property
 * forwarding to one inner accessor pair. Comments maps to the service name, Date to the
 * description, FreightCharge to the base rate, Insurance to the surcharge, Number to the currency,
 * Purpose to the weight and Terms to the pieces. Money amounts stay strings, while Purpose and
 * Terms travel as integers cast to and from their enums. Any MimeCore.EngineException from the
 * inner object surfaces as InShipException. CommercialInvoiceDetailList creates and unwraps these
 * wrappers through the internal constructor and Unwrap.
 */
using System;
using nsoftware.InShip;

using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace nsoftware.InShip {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid expand this object into its individual
	/// fields.
	/// </summary>
	[TypeConverterAttribute(typeof(ExpandableObjectConverter))]
	public class CommercialInvoiceDetail : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		
		/// <summary>
		/// Inner object holding all invoice values; null only after Dispose or when null is passed
		/// to the internal constructor.
		/// </summary>
		private MimeCore.RateQuote obj = null;

		public CommercialInvoiceDetail() {
			obj = new MimeCore.RateQuote();
		}

		/// <summary>
		/// Purpose and terms are plain integers here, so callers pass the numeric values of
		/// CommercialInvoicePurposes and CommercialInvoiceTerms.
		/// </summary>
		public CommercialInvoiceDetail(string comments, string freightCharge, string insurance, int purpose, string number, int terms) {
			obj = new MimeCore.RateQuote(comments, freightCharge, insurance, purpose, number, terms);
		}

		/// <summary>
		/// Keeps a reference to the given RateQuote rather than a copy, which lets a list item and
		/// its wrapper stay in step.
		/// </summary>
		internal CommercialInvoiceDetail(MimeCore.RateQuote obj) {
			this.obj = obj;
		}

		internal MimeCore.RateQuote Unwrap() {
			return obj;
		}

		///	Comments provided in the commercial invoice document.<br/>
		[DefaultValue("")]
		public string Comments {
			get{
				try {
					return obj.GetServiceName();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetServiceName(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue("")]
		public string Date {
			get{
				try {
					return obj.GetDescription();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetDescription(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>
		/// Amounts such as "0.00" pass through as text; this wrapper does no parsing or formatting
		/// of numbers.
		/// </summary>
		[DefaultValue("0.00")]
		public string FreightCharge {
			get{
				try {
					return obj.GetBaseRate();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetBaseRate(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	Amount of insurance associated with the commercial invoice.<br/>
		[DefaultValue("0.00")]
		public string Insurance {
			get{
				try {
					return obj.GetSurcharge();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetSurcharge(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		[DefaultValue("")]
		public string Number {
			get{
				try {
					return obj.GetCurrency();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetCurrency(value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	See CommercialInvoicePurposes for the possible values for this field.<br/>
		[DefaultValue(CommercialInvoicePurposes.cipSold)]
		public CommercialInvoicePurposes Purpose {
			get{
				try {
					// Cast without validation, so an integer that names no
					// CommercialInvoicePurposes member is returned unchanged as an enum value.
					return (CommercialInvoicePurposes)obj.GetWeight();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetWeight((int)value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		///	See CommercialInvoiceTerms for the possible values for this field.<br/>
		[DefaultValue(CommercialInvoiceTerms.citFca)]
		public CommercialInvoiceTerms Terms {
			get{
				try {
					// Same unchecked cast as Purpose, here for CommercialInvoiceTerms.
					return (CommercialInvoiceTerms)obj.GetPieces();
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
			set {
				try {
					obj.SetPieces((int)value);
				}
				catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>
		/// After this, property access throws NullReferenceException rather than InShipException,
		/// since only MimeCore.EngineException is translated.
		/// </summary>
		public void Dispose() {
			if (obj != null && (obj is IDisposable)) {
				((IDisposable)obj).Dispose();
			}
			obj = null;
		}

		/// <summary>
		/// Wraps the inner object's clone in a new wrapper; after Dispose the null inner object
		/// makes this throw.
		/// </summary>
		public object Clone() {
			return new CommercialInvoiceDetail((MimeCore.RateQuote)obj.Clone());
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is MimeCore.IDescriptiveProps) {
				return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
			} else return new string[0];
		}

		/// <summary>
		/// Reports false when the inner object does not implement the interface, including after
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
