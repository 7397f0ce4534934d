/*
 * Builds, sends and reads two registration web-service exchanges for a client account: a
 * subscription that stores a meter number and a list of registered services, and a CSP user
 * registration that stores a credential key and password. Both public entry points set requestType
 * first, then run ValidateRequest, write a shared header through WriteRequestHeader, add contact
 * and address bodies, call SendRequest and read the reply under a SOAP or plain path chosen by
 * useSoap. requestType, cspSolutionId and customerTransactionId are shared by every writer, and
 * GetOptionValue fills the last two from named options.
 */
using System;
namespace MimeCore
{
	internal sealed class CspRegistrationRequest : FedExShipRequest
	{
		/// <summary>
		/// Starts as an empty instance so WriteContact has an object before SetContact runs;
		/// SetContact replaces the reference.
		/// </summary>
		private Address2 contact = new Address2();
		/// <summary>
		/// The same object is written under two element names in each request, so one SetAddress
		/// call affects both.
		/// </summary>
		private AddressData address = new AddressData();
		/// <summary>
		/// Holds "SUBSCRIBE" or "REGISTER"; ValidateRequest, WriteRequestHeader and WriteContact
		/// branch on it, so it must be set before they run.
		/// </summary>
		private TextBuffer requestType = new TextBuffer();
		private TextBuffer cspSolutionId = new TextBuffer();
		private TextBuffer customerTransactionId = new TextBuffer();
		private TextBuffer registeredServices = new TextBuffer();
		/// <summary>
		/// Stays null unless the parent given to the constructor implements IShipErrorNotifier;
		/// OnNotificationText then has nowhere to send text.
		/// </summary>
		internal IShipErrorNotifier notifier;

		public CspRegistrationRequest(Object parent, Object context)
			: base(parent, context)
		{
			if (parent is IShipErrorNotifier)
				notifier = (IShipErrorNotifier)parent;
			try
			{
				// An EngineException from the reset is swallowed, so construction still succeeds.
				ResetRequest();
			}
			catch (EngineException) { }
		}
		
		public Address2 GetClientAccount() {
			return contact;
		}
		
		public AddressData IsCertify() {
			return address;
		}
		
		public void SetContact(Address2 contact) {
			this.contact = contact;
		}
		
		public void SetAddress(AddressData address) {
			this.address = address;
		}
		
		public String GetCurrencyCode() {
			return this.cspSolutionId.q();
		}
		
		public String GetServerUrl() {
			return this.customerTransactionId.q();
		}
		
		public String GetAlternateKey() {
			return this.registeredServices.q();
		}
		
		public void SetCspSolutionId(String value) {
			this.cspSolutionId.SetText(value);
		}
		
		public void CountryCodeValue(String value) {
			this.customerTransactionId.SetText(value);
		}
		
		/**
	     *  (INTERNAL) Get subscription reply XML element path
	     *
	     * @return 
         * <table border="1">
         * <tr><th>Value</th><th>Meaning</th></tr>
         * <tr><td>"<em>/Envelope/Body/SubscriptionReply/</em>"</td><td>When SOAP is used.</td></tr>
         * <tr><td>"<em>/SubscriptionReply/</em>"</td><td>Otherwise.</td></tr>
         * </table>
	     */
		private String SubscriptionReplyPath() {
			return useSoap ? "/Envelope/Body/SubscriptionReply/" : "/SubscriptionReply/";
		}
		
		/**
	     *  (INTERNAL) Get CSP user registration reply XML element path
	     *
	     * @return
         * <table border="1">
         * <tr><th>Value</th><th>Meaning</th></tr>
         * <tr><td>"<em>/Envelope/Body/RegisterWebCspUserReply/</em>"</td><td>When SOAP is used.</td></tr>
         * <tr><td>"<em>/RegisterWebCspUserReply/</em>"</td><td>Otherwise.</td></tr>
         * </table>
	     */
		private String RegistrationReplyPath() {
			return useSoap ? "/Envelope/Body/RegisterWebCspUserReply/" : "/RegisterWebCspUserReply/";
		}

		public override void ResetRequest()
		{
			base.ResetRequest();
			this.cspSolutionId.Clear();
			this.customerTransactionId.Clear();
			requestType.Clear();
			this.registeredServices.Clear();
		}
		
		public void GetRequestXml(){
			XmlRequestWriter writer = new XmlRequestWriter();
			// Set before validation and header writing, because both read it to pick credentials,
			// the meter number form and the default transaction id.
			requestType.SetText("SUBSCRIBE");
			ValidateRequest();
			// Create the XML body for the subscription request
			WriteSoapEnvelopeStart(writer, "SubscriptionRequest", "http://fedex.com/ws/registration/v2");
			
			WriteRequestHeader(writer);
			int count, i;

			// A non-empty solution id is sent with CspType CERTIFIED_SOLUTION_PROVIDER; an empty
			// one gives TRADITIONAL_API with no id.
			if (this.cspSolutionId.Length() > 0) {
				writer.Ev("CspSolutionId", GetCurrencyCode());
				writer.Ev("CspType", "CERTIFIED_SOLUTION_PROVIDER");
			} else {
				writer.Ev("CspType", "TRADITIONAL_API");
			}

			writer.xb("Subscriber");
			writer.Ev("AccountNumber", clientAccount.FG());
			WriteContact(writer, contact, "Contact");
			WriteAddress(writer, address, "Address");
			writer.xI("Subscriber");
			WriteAddress(writer, address, "AccountShippingAddress");
			WriteSoapEnvelopeEnd(writer, "SubscriptionRequest");
			SendRequest(writer.q());
			// First look for a SOAP Fault
			if (avi.LK("/soapenv:Fault/")) {
				ThrowIfFault("/soapenv:Fault/");
            }
			// Now get the SubscriptionReply
			else if (avi.LK(SubscriptionReplyPath())) {
				ParseNotifications(SubscriptionReplyPath());
            }
            // This read runs whatever branch was taken above.
            clientAccount.Fu(MO(SubscriptionReplyPath(), "MeterNumber"));
            count = MM(SubscriptionReplyPath(), "RegisteredServices");
            // Joins service names with ", " only between items: for three replies A, B, C the
            // buffer gets "A, B, C"; for one reply no separator is added.
            for(i = 0; i < count; i++) {
                registeredServices.Append(MG(SubscriptionReplyPath(), T(SubscriptionReplyPath(), "RegisteredServices", i + 1)));
                if (count > 1 && i < count - 1) registeredServices.Append(", ");
            }
            // When Lv of the value from FE is zero and resultBuffer holds text, that text becomes
            // the message of EngineException 527.
            if (Lv(clientAccount.FE()) == 0 && resultBuffer.Length() > 0) {
                throw new EngineException(527, resultBuffer.q());
            }
		}

		public void GetResponseXml()
		{
			XmlRequestWriter writer = new XmlRequestWriter();
			// Same ordering reason as the subscription path: the header and ValidateRequest branch
			// on this value.
			requestType.SetText("REGISTER");
			ValidateRequest();
			// Create the XML body for the registration request
			WriteSoapEnvelopeStart(writer, "RegisterWebCspUserRequest", "http://fedex.com/ws/registration/v2");
			WriteRequestHeader(writer);
			// The one address object is sent both as BillingAddress and, inside
			// UserContactAndAddress, as Address.
			WriteAddress(writer, address, "BillingAddress");
			writer.xb("UserContactAndAddress");
			WriteContact(writer, contact, "Contact");
			WriteAddress(writer, address, "Address");
			writer.xI("UserContactAndAddress");
			WriteSoapEnvelopeEnd(writer, "RegisterWebCspUserRequest");

			SendRequest(writer.q());
			
			if (avi.LK("/soapenv:Fault/"))
            {
				ThrowIfFault("/soapenv:Fault/");
            }
			// Now get the Registration User Reply
            else if (avi.LK(RegistrationReplyPath()))
            {
				ParseNotifications(RegistrationReplyPath());
            }
			clientAccount.Fv(MO(RegistrationReplyPath(), "Credential/Key"));
			clientAccount.Fy(MO(RegistrationReplyPath(), "Credential/Password"));
			// Error 527 with resultBuffer's text is raised when Lv of the value from Fx is zero
			// after the reply was read.
			if (Lv(clientAccount.Fx()) == 0 && resultBuffer.Length() > 0) {
				throw new EngineException(527, resultBuffer.q());
			}
		}
		
		private void WriteRequestHeader(XmlRequestWriter writer) {
			writer.n("<WebAuthenticationDetail>\r\n");
			// A CspCredential block from FM and FL is written when a solution id is set, when Lv
			// of Fx is positive, or when the REGISTER comparison is zero; a UserCredential from Fx
			// and FC is added only when that comparison is non-zero. Otherwise FM and FL go out as
			// the UserCredential.
			if ((this.cspSolutionId.Length() > 0) || (Lv(clientAccount.Fx()) > 0) || I(requestType.q(), "REGISTER") == 0) {
				writer.n("<CspCredential>\r\n");
				writer.Ev("Key", clientAccount.FM());
				writer.Ev("Password", clientAccount.FL());
				writer.n("</CspCredential>\r\n");
				if (I(requestType.q(), "REGISTER") != 0) {
					writer.n("<UserCredential>\r\n");
					writer.Ev("Key", clientAccount.Fx());
					writer.Ev("Password", clientAccount.FC());
					writer.n("</UserCredential>\r\n");
				}
			} else {
				writer.n("<UserCredential>\r\n");
				writer.Ev("Key", clientAccount.FM());
				writer.Ev("Password", clientAccount.FL());
				writer.n("</UserCredential>\r\n");
			}
			writer.n("</WebAuthenticationDetail>\r\n<ClientDetail>\r\n");
			writer.Ev("AccountNumber", clientAccount.FG());

			// When the SUBSCRIBE comparison is zero an empty MeterNumber element is written
			// instead of the value from FE.
			if (I(requestType.q(), "SUBSCRIBE") == 0) {
				writer.n("<MeterNumber/>\r\n");
			} else {
				writer.Ev("MeterNumber", clientAccount.FE());
			}
			writer.Ev("ClientProductId", clientAccount.FO());
			writer.Ev("ClientProductVersion", clientAccount.Fu());
			writer.n("<Localization>\r\n");
			writer.Ev("LanguageCode", "en");
			writer.Ev("LocaleCode", "us");
			writer.n("</Localization>\r\n");
			writer.n("</ClientDetail>\r\n");
			writer.n("<TransactionDetail>\r\n");
			// A caller-set transaction id wins; otherwise a fixed text is chosen by the request
			// type, and none is written if neither comparison is zero.
			if (this.customerTransactionId.Length() > 0) {
				writer.Ev("CustomerTransactionId", this.GetServerUrl());
			} else {
				if (I(requestType.q(), "SUBSCRIBE") == 0) {
					writer.Ev("CustomerTransactionId", "Subscription request");
				}
				if (I(requestType.q(), "REGISTER") == 0) {
					writer.Ev("CustomerTransactionId", "CSP User Registration request");
				}
			}

			// The version block is fixed to service fcas, major 2, intermediate 1, minor 0,
			// matching the v2 namespace of both envelopes.
			writer.n("</TransactionDetail>\r\n<Version>\r\n<ServiceId>fcas</ServiceId>\r\n<Major>2</Major>\r\n");

			writer.n("<Intermediate>1</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
		}
		
		private void ValidateRequest() {
			// Error 528 stops the request when the SUBSCRIBE comparison is non-zero and Lv of FE
			// is zero; the REGISTER check below only appends notification text and continues.
			if (I(requestType.q(), "SUBSCRIBE") != 0 && Lv(clientAccount.FE()) == 0) {
				throw new EngineException(528, "Meter number is required.");
            }
			if (I(requestType.q(), "REGISTER") != 0 && Lv(clientAccount.Fx()) == 0) {
				this.notificationText.Append("CSP User Key and Password are required to be provided. \r\n");
				OnNotificationText(this.notificationText.q());
			}
		}
		
		protected internal void WriteContact(XmlRequestWriter writer, Address2 contact, String elementName) {
			writer.xb(elementName);
			// When the SUBSCRIBE comparison is zero a single full name is written; otherwise first
			// and last names are nested inside PersonName.
			if (I(requestType.q(), "SUBSCRIBE") == 0) {
				writer.Ev("PersonName", contact.GetFullName());
			} else {
				writer.xb("PersonName");
				writer.Ev("FirstName", contact.GetFirstName());
				writer.Ev("LastName", contact.GetLastName());
				writer.xI("PersonName");
			}
			writer.Ev("CompanyName", contact.GetPhone());
			writer.Ev("PhoneNumber", contact.GetCompany());
			writer.Ev("EMailAddress", contact.GetEmail());
			writer.xI(elementName);
		}
		
		protected internal override String GetOptionValue(FieldReader field) {
			// For either option name, a true y() returns the current value; otherwise the field's
			// value is stored and an empty string is returned. Any other name goes to the base
			// class.
			if (field.A("CSPSolutionId")) {
				if (field.y()) {
					return this.GetCurrencyCode();
				}
				this.SetCspSolutionId(field.d());
			} else if (field.A("CustomerTransactionId")) {
				if (field.y()) {
					return this.GetServerUrl();
				}
				this.CountryCodeValue(field.b());
			} else {
				return base.GetOptionValue(field);
			}
			return "";
		}

		public override void OnNotificationText(String text)
		{
			// The text is forwarded only when mt is null and a notifier exists; in every other
			// case it is dropped.
			if (this.mt == null && notifier != null)
			{

				notifier.FireNotification(text);
			}
		}
	}
}
