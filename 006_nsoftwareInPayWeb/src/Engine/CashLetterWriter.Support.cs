// Members the Check21 component and CashLetterWriter call on the writer that no file holds, written
// from those callers: the component glue under the short names Check21 calls (as GatewayRequest has them for
// Recurringbilling), and the string helpers of the record builders.
using System;

namespace PaymentGateway {
	internal sealed partial class CashLetterWriter {
		// component glue, under the short names Check21 calls
		public object X() { return GetSyncRoot(); }
		public void p(object value) { SetSyncRoot(value); }
		public string v() { return GetCharset(); }
		public void y(EngineException error) { setLastError(error); }
		/// <summary>Interrupt: stops the upload in progress.</summary>
		public void y() { CancelOperation(); }
		public CertificateData lZ() { return GetSSLAcceptServerCert(); }
		public void MM(CertificateData value) { SetSSLAcceptServerCert(value); }
		public CertificateData ld() { return GetSSLCert(); }
		public void lb(CertificateData value) { SetSSLCert(value); }
		public CertificateData Ml() { return GetSSLServerCert(); }
		public int ly() { return GetSslStartMode(); }
		public string Z(string request) { return Config(request); }

		/// <summary>Length of a field value; a value not set counts as empty.</summary>
		private int GetStringLength(string value) { return value == null ? 0 : value.Length; }

		/// <summary>An item amount (digits, in cents) as a number; the file and bundle control totals add these.</summary>
		private long ParseAmount(string value) {
			long amount;
			return long.TryParse((value ?? "").Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out amount) ? amount : 0L;
		}
	}
}
