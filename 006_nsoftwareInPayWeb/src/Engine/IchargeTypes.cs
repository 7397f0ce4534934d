// Public types of the Icharge component written from its properties: the gateway enum (codes of the engine's
// gateway table; FenneNix's PaymentGatewayTypeEnum uses the same numbers), the card and shipping wrappers, and the
// owner interface the engine reports to.
using System;
using PaymentGateway;

namespace PaymentGateway {
	/// <summary>The component that owns a card-gateway engine and receives its errors.</summary>
	internal interface EndpointConfig : IErrorListener {
	}
}

namespace nsoftware.InPay {
	/// <summary>Card gateways of Icharge. Codes without a name here are still accepted by number (0..90).</summary>
	public enum IchargeGateways {
		gwNoGateway = 0, gwAuthorizeNet = 1, gwEprocessing = 2, gwIntellipay = 3, gwITransact = 4, gwNetBilling = 5,
		gwPayFlowPro = 6, gwUSAePay = 7, gwPlugNPay = 8, gwPaymentech = 23, gwLinkPoint = 24, gwMoneris = 25,
		gwNetworkMerchants = 28, gwCyberSource = 37, gweWay = 38, gwGoEMerchant = 39, gwTransFirst = 40,
		gwQBMS = 61, gwHeartland = 62, gwBluePay = 67, gwAdyen = 68, gwPayTrace = 70, gwAuthorizeNetXML = 85
	}

	/// <summary>The exception the Icharge component throws.</summary>
	[Serializable]
	public class InPayIchargeException : InPayException {
		public InPayIchargeException() : base() { }
		public InPayIchargeException(string msg) : base(msg) { }
		public InPayIchargeException(string msg, Exception e) : base(msg, e) { }
		protected InPayIchargeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		internal InPayIchargeException(EngineException e) : base(e) { }
	}

	/// <summary>A payment card: number, expiry, CVV data, or swiped track data.</summary>
	public class EPCard {
		internal CardEntry card;

		public EPCard() : this(new CardEntry()) {
		}

		public EPCard(string number, int expMonth, int expYear) : this(new CardEntry(number, expMonth, expYear)) {
		}

		internal EPCard(CardEntry card) {
			this.card = card;
		}

		internal CardEntry Unwrap() { return card; }

		public string Number { get { return card.GetAccountNumber(); } set { card.SetAccountNumber(value); } }
		public int ExpMonth { get { return card.GetExpirationMonth(); } set { card.SetExpirationMonth(value); } }
		public int ExpYear { get { return card.GetExpirationYear(); } set { card.SetExpirationYear(value); } }
		public string CVVData { get { return card.GetRawAccountData(); } set { card.SetRawAccountData(value); } }
		public int CVVPresence { get { return card.GetCvvPresence(); } set { card.SetCvvPresence(value); } }
		public int EntryDataSource { get { return card.GetEntryDataSource(); } set { card.SetEntryDataSource(value); } }
		public string MagneticStripe { get { return card.GetTrackData(); } set { card.SetTrackData(value); } }
	}

	/// <summary>Where the goods are shipped.</summary>
	public class EPShipInfo {
		internal ContactInfo contact;

		public EPShipInfo() : this(new ContactInfo()) {
		}

		internal EPShipInfo(ContactInfo contact) {
			this.contact = contact;
		}

		internal ContactInfo Unwrap() { return contact; }

		public string FirstName { get { return contact.GetName(); } set { contact.SetName(value); } }
		public string LastName { get { return contact.GetCompany(); } set { contact.SetCompany(value); } }
		public string Address { get { return contact.GetAddress(); } set { contact.SetAddress(value); } }
		public string Address2 { get { return contact.GetAddress2(); } set { contact.SetAddress2(value); } }
		public string City { get { return contact.GetCity(); } set { contact.SetCity(value); } }
		public string State { get { return contact.GetState(); } set { contact.SetState(value); } }
		public string Zip { get { return contact.GetZip(); } set { contact.SetZip(value); } }
		public string Country { get { return contact.GetCountry(); } set { contact.SetCountry(value); } }
		public string Phone { get { return contact.GetPhone(); } set { contact.SetPhone(value); } }
		public string Email { get { return contact.GetEmail(); } set { contact.SetEmail(value); } }
	}
}
