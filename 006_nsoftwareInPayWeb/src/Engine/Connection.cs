// Connection settings objects of the engine and their public wrappers, written from the components' Proxy and
// SSL* properties: ProxyData (HTTP proxy), CertificateData (a certificate by its encoding, or "*" for any).
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Cryptography.X509Certificates;
using PaymentGateway;

namespace PaymentGateway {
	internal sealed class ProxyData {
		internal string Server = "";
		internal int Port = 80;
		internal string User = "";
		internal string Password = "";

		/// <summary>The web proxy for requests, null when no server is set.</summary>
		internal System.Net.IWebProxy ToWebProxy() {
			if (Server.Length == 0) return null;
			System.Net.WebProxy proxy = new System.Net.WebProxy(Server, Port);
			if (User.Length > 0) proxy.Credentials = new System.Net.NetworkCredential(User, Password);
			return proxy;
		}
	}

	internal sealed class CertificateData {
		internal byte[] Encoded;
		internal string Subject;

		internal CertificateData(byte[] encoded, string subject) {
			Encoded = encoded ?? new byte[0];
			Subject = subject ?? "";
		}

		internal CertificateData(X509Certificate certificate) : this(certificate.GetRawCertData(), certificate.Subject) {
		}

		/// <summary>Does this setting accept the given server certificate ("*" accepts any).</summary>
		internal bool Accepts(X509Certificate certificate) {
			if (Subject == "*") return true;
			if (certificate == null || Encoded.Length == 0) return false;
			byte[] raw = certificate.GetRawCertData();
			if (raw.Length != Encoded.Length) return false;
			for (int index = 0; index < raw.Length; index++) if (raw[index] != Encoded[index]) return false;
			return true;
		}
	}

	/// <summary>A component that reports SSL events of its engine.</summary>
	internal interface ICertificateHost {
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
		void FireSSLStatus(string message);
	}

	internal interface IEcheckComponent : IErrorListener {
	}
}

namespace nsoftware.InPay {
	/// <summary>HTTP proxy used by a component.</summary>
	public class Proxy {
		internal ProxyData data;

		public Proxy() : this(new ProxyData()) {
		}

		public Proxy(string server, int port) : this() {
			Server = server;
			Port = port;
		}

		internal Proxy(ProxyData data) {
			this.data = data;
		}

		internal ProxyData Unwrap() { return data; }

		public string Server { get { return data.Server; } set { data.Server = value ?? ""; } }
		public int Port { get { return data.Port; } set { data.Port = value; } }
		public string User { get { return data.User; } set { data.User = value ?? ""; } }
		public string Password { get { return data.Password; } set { data.Password = value ?? ""; } }
	}

	/// <summary>A certificate, given by its encoding; Subject "*" accepts any server certificate.</summary>
	public class Certificate {
		internal CertificateData data;

		public Certificate(byte[] encoded) : this(new CertificateData(encoded, new X509Certificate(encoded).Subject)) {
		}

		public Certificate(string subject) : this(new CertificateData(new byte[0], subject)) {
		}

		internal Certificate(CertificateData data) {
			this.data = data;
		}

		internal CertificateData Unwrap() { return data; }

		public byte[] EncodedB { get { return data.Encoded; } }
		public string Encoded { get { return Convert.ToBase64String(data.Encoded); } }
		public string Subject { get { return data.Subject; } }
	}

	/// <summary>Design-time editor of certificate properties: a certificate file, read by its path.</summary>
	public class CertificateUITypeEditor : UITypeEditor {
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog()) {
				dialog.Filter = "Certificates (*.cer;*.crt;*.der)|*.cer;*.crt;*.der|All files (*.*)|*.*";
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return value;
				return new Certificate(System.IO.File.ReadAllBytes(dialog.FileName));
			}
		}
	}

	/// <summary>Gateways of the Echeck component (codes of its engine's gateway table).</summary>
	public enum EcheckGateways {
		gwNoGateway = 0, gwAuthorizeNet = 1, gwEprocessing = 2, gwITransact = 4, gwNetBilling = 5, gwPayFlowPro = 6,
		gwUSAePay = 7, gwPlugNPay = 8, gwTeleCheck = 9, gwPrimeMerchant = 15, gwEcho = 17, gwTrustCommerce = 19,
		gwPayPal = 22, gwOrbital = 23, gwLinkPoint = 24, gwNetworkMerchants = 28, gwWorldPayUS = 31, gwGoEMerchant = 39,
		gwTransFirst = 40, gwSecureNet = 45, gwQBMS = 61, gwHeartland = 62, gwLitle = 63, gwJetPay = 65, gwBluePay = 67,
		gwAdyen = 68, gwPayTrace = 70, gwNetbanx = 75, gwPayDirect = 84
	}

	/// <summary>ACH entry class (SEC code) of an eCheck payment; the engine accepts 0..7.</summary>
	public enum EcheckPaymentTypes {
		ptWEB = 0, ptPPD = 1, ptTEL = 2, ptCCD = 3, ptARC = 4, ptBOC = 5, ptPOP = 6, ptRCK = 7
	}

	/// <summary>The bank account of an eCheck payment.</summary>
	public class EPBank {
		internal BankAccount bank;

		public EPBank() : this(new BankAccount()) {
		}

		internal EPBank(BankAccount bank) {
			this.bank = bank;
		}

		internal BankAccount Unwrap() { return bank; }

		public string RoutingNumber { get { return bank.GetOwner(); } set { bank.SetOwner(value); } }
		public string AccountNumber { get { return bank.GetLabel(); } set { bank.SetLabel(value); } }
		public int AccountClass { get { return bank.GetAccountClass(); } set { bank.SetAccountClass(value); } }
		public int AccountType { get { return bank.GetAccountType(); } set { bank.SetAccountType(value); } }
		public string Name { get { return bank.GetNote(); } set { bank.SetNote(value); } }
		public string AccountHolderName { get { return bank.GetIdentifier(); } set { bank.SetIdentifier(value); } }
	}

	/// <summary>The customer (payer) of a transaction.</summary>
	public class EPCustomer {
		internal Customer customer;

		public EPCustomer() : this(new Customer()) {
		}

		internal EPCustomer(Customer customer) {
			this.customer = customer;
		}

		internal Customer Unwrap() { return customer; }

		public string FullName { get { return customer.GetFullName(); } set { customer.SetFullName(value); } }
		public string FirstName { get { return customer.GetFirstName(); } set { customer.SetFirstName(value); } }
		public string LastName { get { return customer.GetLastName(); } set { customer.SetLastName(value); } }
		public string Address { get { return customer.GetAddress(); } set { customer.SetAddress(value); } }
		public string Address2 { get { return customer.GetAddress2(); } set { customer.SetAddress2(value); } }
		public string City { get { return customer.GetCity(); } set { customer.SetCity(value); } }
		public string State { get { return customer.GetState(); } set { customer.SetState(value); } }
		public string Zip { get { return customer.GetZip(); } set { customer.SetZip(value); } }
		public string Country { get { return customer.GetCountry(); } set { customer.SetCountry(value); } }
		public string Email { get { return customer.GetEmail(); } set { customer.SetEmail(value); } }
		public string Fax { get { return customer.GetFax(); } set { customer.SetFax(value); } }
		public string Phone { get { return customer.GetPhone(); } set { customer.SetPhone(value); } }
		public string Id { get { return customer.GetId(); } set { customer.SetId(value); } }
	}

	/// <summary>The gateway's answer to a transaction.</summary>
	public class EPResponse {
		internal CustomerDataFields response;

		internal EPResponse(CustomerDataFields response) {
			this.response = response;
		}

		public bool Approved { get { return response.IsApproved(); } }
		public string ApprovalCode { get { return response.GetAuthCode(); } }
		public string AVSResult { get { return response.GetAvsResult(); } }
		public string Code { get { return response.GetResultCode(); } }
		public string CVVResult { get { return response.he(); } }
		public string Data { get { return response.GetContent(); } }
		public string ErrorCode { get { return response.hy(); } }
		public string ErrorText { get { return response.hR(); } }
		public string InvoiceNumber { get { return response.hp(); } }
		public string ProcessorCode { get { return response.hj(); } }
		public string Text { get { return response.GetResponseText(); } }
		public string TransactionId { get { return response.GetTransactionId(); } }
	}
}
