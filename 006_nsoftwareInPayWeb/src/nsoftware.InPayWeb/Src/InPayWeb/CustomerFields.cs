/*
 * Holds a recurring-billing response in twelve customer-named text fields, three id fields and an
 * approval flag. The customer-named setters and getters at the top form the storage layer. The
 * methods after the role comment give each response item one or more names that reach those same
 * buffers, so a value can be written under one name and read under another. Clone copies every
 * text field, including the ids, into new buffers. Reset clears the flag and the twelve customer
 * fields.
 */
using System;

namespace PaymentGateway {
	internal sealed class CustomerFields : System.ICloneable {
		/// <summary>
		/// Approval flag. IsApproved reads it directly, and Reset sets it to false.
		/// </summary>
		protected internal bool flag;
		public object Clone() {
			// The three id buffers are copied too, so a clone keeps the subscription, scheduled
			// billing and wallet entry ids.
			CustomerFields copy = (CustomerFields)this.MemberwiseClone();
			copy.fullName = new TextBuilder(this.fullName.q());
			copy.firstName = new TextBuilder(this.firstName.q());
			copy.lastName = new TextBuilder(this.lastName.q());
			copy.address = new TextBuilder(this.address.q());
			copy.address2 = new TextBuilder(this.address2.q());
			copy.city = new TextBuilder(this.city.q());
			copy.state = new TextBuilder(this.state.q());
			copy.zip = new TextBuilder(this.zip.q());
			copy.country = new TextBuilder(this.country.q());
			copy.email = new TextBuilder(this.email.q());
			copy.fax = new TextBuilder(this.fax.q());
			copy.phone = new TextBuilder(this.phone.q());
			copy.subscriptionId = new TextBuilder(this.subscriptionId.q());
			copy.scheduledBillingId = new TextBuilder(this.scheduledBillingId.q());
			copy.walletEntryId = new TextBuilder(this.walletEntryId.q());
			return copy;
		}

		/// <summary>
		/// Other classes in the assembly can reach these raw buffers directly, not only through the
		/// setters below.
		/// </summary>
		protected internal TextBuilder fullName = new TextBuilder();
		protected internal TextBuilder firstName = new TextBuilder();
		protected internal TextBuilder lastName = new TextBuilder();
		protected internal TextBuilder address = new TextBuilder();
		protected internal TextBuilder address2 = new TextBuilder();
		protected internal TextBuilder city = new TextBuilder();
		protected internal TextBuilder state = new TextBuilder();
		protected internal TextBuilder zip = new TextBuilder();
		protected internal TextBuilder country = new TextBuilder();
		protected internal TextBuilder email = new TextBuilder();
		protected internal TextBuilder fax = new TextBuilder();
		protected internal TextBuilder phone = new TextBuilder();
		public CustomerFields() {
			this.Reset();
		}

		public int SetFlag(bool value) {
			this.flag = value;
			return 0;
		}

		public int SetFullName(string value) {
			// Setters ignore the result of TextBuilder.Set and return 0.
			fullName.Set(value);
			return 0;
		}

		public int SetFirstName(string value) {
			this.firstName.Set(value);
			return 0;
		}

		public int SetLastName(string value) {
			this.lastName.Set(value);
			return 0;
		}

		public int SetAddress(string value) {
			this.address.Set(value);
			return 0;
		}

		public int SetAddress2(string value) {
			this.address2.Set(value);
			return 0;
		}

		public int SetCity(string value) {
			this.city.Set(value);
			return 0;
		}

		public int SetState(string value) {
			this.state.Set(value);
			return 0;
		}

		public int SetZip(string value) {
			this.zip.Set(value);
			return 0;
		}

		public int SetCountry(string value) {
			this.country.Set(value);
			return 0;
		}

		public int SetEmail(string value) {
			this.email.Set(value);
			return 0;
		}

		public int SetFax(string value) {
			this.fax.Set(value);
			return 0;
		}

		public int SetPhone(string value) {
			this.phone.Set(value);
			return 0;
		}

		public bool GetFlag() {
			return this.flag;
		}

		public string GetFullName() {
			return fullName.q();
		}

		public string GetFirstName() {
			return this.firstName.q();
		}

		public string GetLastName() {
			return this.lastName.q();
		}

		public string GetAddress() {
			return this.address.q();
		}

		public string GetAddress2() {
			return this.address2.q();
		}

		public string GetCity() {
			return this.city.q();
		}

		public string GetState() {
			return this.state.q();
		}

		public string GetZip() {
			return this.zip.q();
		}

		public string GetCountry() {
			return this.country.q();
		}

		public string GetEmail() {
			return this.email.q();
		}

		public string GetFax() {
			return this.fax.q();
		}

		public string GetPhone() {
			return this.phone.q();
		}

		/// <summary>
		/// Empties the flag and the twelve customer fields with X() and returns 0. The constructor
		/// calls it, so each new object starts from this state.
		/// </summary>
		protected internal int Reset() {
			this.flag = false;
			fullName.X();
			this.firstName.X();
			this.lastName.X();
			this.address.X();
			this.address2.X();
			this.city.X();
			this.state.X();
			this.zip.X();
			this.country.X();
			this.email.X();
			this.fax.X();
			this.phone.X();
			return 0;
		}

		/// <summary>
		/// Only passes the listed buffers to ApplyEncoding on a fresh FieldFormatter and returns 0;
		/// nothing is copied to another object.
		/// </summary>
		protected internal int CopyTo() {
			int result = 0;
			FieldFormatter formatter = new FieldFormatter();
			formatter.ApplyEncoding(fullName);
			formatter.ApplyEncoding(this.firstName);
			formatter.ApplyEncoding(this.lastName);
			formatter.ApplyEncoding(this.address);
			formatter.ApplyEncoding(this.city);
			formatter.ApplyEncoding(this.state);
			formatter.ApplyEncoding(this.zip);
			formatter.ApplyEncoding(this.country);
			formatter.ApplyEncoding(this.email);
			formatter.ApplyEncoding(this.fax);
			formatter.ApplyEncoding(this.phone);
			return result;
		}
	
		// Recurring-billing response roles (EPRecurringResponse): content = address2, code = city, text = state, AVS = firstName,
		// approval code = lastName, transaction id = address, invoice = zip, CVV = country, approved amount = fullName,
		// error code = fax, error text = phone, body lines = email; the subscription ids have their own fields
		private TextBuilder subscriptionId = new TextBuilder(), scheduledBillingId = new TextBuilder(), walletEntryId = new TextBuilder();
		/// <summary>
		/// Content, raw response, he() and GetResponseText all read address2. A raw response stored
		/// with SetRawResponse is therefore also returned as the response text.
		/// </summary>
		public int SetContent(string v) { return address2.Set(v); } public string GetContent() { return address2.q(); } public string he() { return address2.q(); }
		public int SetRawResponse(string v) { return address2.Set(v); } public string GetRawResponse() { return address2.q(); }
		/// <summary>
		/// Four setters reach the city field: SetCode, hR(string), SetResponseCode and
		/// SetResultCode. GetCode and GetStatus read it back, so any of these names can be used for
		/// the response code.
		/// </summary>
		public int SetCode(string v) { return city.Set(v); } public string GetCode() { return city.q(); } public int hR(string v) { return city.Set(v); } public int SetResponseCode(string v) { return city.Set(v); } public int SetResultCode(string v) { return city.Set(v); } public string GetStatus() { return city.q(); }
		/// <summary>
		/// State holds the response text. SetText, GM(string) and SetResponseMessage write it, and
		/// GetText, GetResultText and GetHeaderText read it.
		/// </summary>
		public int SetText(string v) { return state.Set(v); } public string GetText() { return state.q(); } public int GM(string v) { return state.Set(v); } public int SetResponseMessage(string v) { return state.Set(v); }
		public string GetResponseText() { return address2.q(); } public string GetResultText() { return state.q(); } public string GetHeaderText() { return state.q(); }
		/// <summary>
		/// firstName carries the AVS result. GetStatusText and hv() return the same value, and
		/// hy(string) is a second writer.
		/// </summary>
		public int SetAvsResult(string v) { return firstName.Set(v); } public string GetAvsResult() { return firstName.q(); } public string GetStatusText() { return firstName.q(); } public string hv() { return firstName.q(); } public int hy(string v) { return firstName.Set(v); }
		public int SetApprovalCode(string v) { return lastName.Set(v); } public string GetApprovalCode() { return lastName.q(); }
		public int SetTransactionId(string v) { return address.Set(v); } public string GetTransactionId() { return address.q(); }
		public int SetInvoiceNumber(string v) { return zip.Set(v); } public string GetInvoiceNumber() { return zip.q(); }
		public int SetCvvResult(string v) { return country.Set(v); } public string GetCvvResult() { return country.q(); }
		/// <summary>
		/// fullName holds the approved amount as text.
		/// </summary>
		public int SetApprovedAmount(string v) { return fullName.Set(v); } public string GetApprovedAmount() { return fullName.q(); }
		/// <summary>
		/// hI(string) is a second writer for the error code held in fax.
		/// </summary>
		public int SetErrorCode(string v) { return fax.Set(v); } public string GetErrorCode() { return fax.q(); } public int hI(string v) { return fax.Set(v); }
		/// <summary>
		/// hZ(string) is a second writer for the error text held in phone.
		/// </summary>
		public int SetErrorText(string v) { return phone.Set(v); } public string GetErrorText() { return phone.q(); } public int hZ(string v) { return phone.Set(v); }
		/// <summary>
		/// The email field holds the raw response field, which is read back through GetBody.
		/// </summary>
		public int SetRawResponseField(string v) { return email.Set(v); } public string GetBody() { return email.q(); }
		/// <summary>
		/// The subscription id has two setters, SetSubscriptionId and Gh(string), and two getters,
		/// the second of which is GetRecordId.
		/// </summary>
		public int SetSubscriptionId(string v) { return subscriptionId.Set(v); } public int Gh(string v) { return subscriptionId.Set(v); } public string GetSubscriptionId() { return subscriptionId.q(); } public string GetRecordId() { return subscriptionId.q(); }
		public int SetScheduledBillingId(string v) { return scheduledBillingId.Set(v); } public string GetScheduledBillingId() { return scheduledBillingId.q(); }
		public int SetWalletEntryId(string v) { return walletEntryId.Set(v); } public string GetWalletEntryId() { return walletEntryId.q(); }
		/// <summary>
		/// Returns true only after SetFlag(true); Reset sets the flag back to false.
		/// </summary>
		public bool IsApproved() { return flag; }
}
}
