// Members the recurring-billing engine's fragments call on GatewayRequest / GatewayAdapter that no fragment holds,
// written from those callers: the gateway tables under the other names some fragments use, the component glue the
// Recurringbilling component calls under short names, settings setters whose getters are present, the form-variable
// adder (declared below PaymentGatewayBase, whose own t compares) and the shared string helpers.
using System;

namespace PaymentGateway {
	internal partial class GatewayAdapter {
		/// <summary>The response paths table, as one fragment names it.</summary>
		protected internal CsvBuilder responseFields { get { return ResponsePaths; } }
		/// <summary>The format table (index 4 holds the gateway's default currency code, "NULL" when none).</summary>
		protected internal CsvBuilder ConfigLookup { get { return FormatValues; } }

		public new int t(string name, string value) { return AddFormVar(name, value); }
		public int AddField(string name, string value) { return AddFormVar(name, value); }
		public int SetRequestValue(string name, string value) { return AddFormVar(name, value); }
		public int StringLength(string value) { return dt(value); }
		public int TextLength(string value) { return dt(value); }
		public int LengthOf(string value) { return dt(value); }
		public int CompareIgnoreCase(string left, string right) { return e(left, right); }
		public int CompareText(string left, string right) { return e(left, right); }
	}

	internal sealed partial class GatewayRequest {
		/// <summary>The FieldFormatter, reached under the name some fragments use.</summary>
		protected internal static readonly FieldFormatter XmlFieldWriter = new FieldFormatter();

		// component glue, under the short names Recurringbilling calls
		public object X() { return GetSyncRoot(); }
		public void p(object value) { SetSyncRoot(value); }
		public string v() { return GetCharset(); }
		public void y(EngineException error) { setLastError(error); }
		public ProxyData db() { return GetProxy(); }
		public void hh(ProxyData value) { SetProxy(value); }
		public CertificateData lZ() { return GetSSLAcceptServerCert(); }
		public void MM(CertificateData value) { SetSSLAcceptServerCert(value); }
		public CertificateData ld() { return GetSSLCert(); }
		public void lb(CertificateData value) { SetSSLCert(value); }
		public CertificateData Ml() { return GetSSLServerCert(); }
		public int lK(int seconds) { SetTimeout(seconds); return 0; }
		public string Z(string request) { return Config(request); }

		/// <summary>Records a response header (the engine's ProcessRequest hook hands headers here).</summary>
		public int SendRequest(string name, string value) { return u(name, value); }

		// setters of settings whose getters the fragments hold
		public int np(string value) { return checkType.SetValue(value); }
		public int sd(int value) { payTraceTransactionType = value; return 0; }
		public int sh(string value) { return fieldBuffer.SetValue(value); }
		public string nR() { return checkAccountName.GetText(); }

		/// <summary>The customer record, under the name one fragment uses.</summary>
		private Customer box { get { return customer; } }
	}
}
