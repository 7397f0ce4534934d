/*
 * Holds transaction party details: eleven text fields, four integer codes, and a dictionary of
 * subscription roles keyed by role name. Each integer code can be set from an int, or from a
 * string converted through TextBuilder.ToInt. Reset zeroes the type, group and country codes, sets
 * the region code to -1 and empties the text fields, and the constructor runs it. Clone builds a
 * fresh object and copies every field and every role entry into it.
 */
using System;

namespace PaymentGateway {
	internal sealed class TransactionDetails : System.ICloneable {
		/// <summary>
		/// Integer codes; each has both an int setter and a string setter.
		/// </summary>
		private int typeId;
		private int groupId;
		private int regionCode;
		private int countryCode;
		public object Clone() {
			// Creating the copy with new TransactionDetails() runs Reset first, and then each
			// value is copied over. The clone therefore never shares a buffer or the roles
			// dictionary with this object.
			TransactionDetails c = new TransactionDetails();
			c.typeId = this.typeId;
			c.groupId = this.groupId;
			c.regionCode = this.regionCode;
			c.countryCode = this.countryCode;
			c.SetFirstName(this.GetFirstName());
			c.SetLastName(this.GetLastName());
			c.SetCompany(this.GetCompany());
			c.SetAddress(this.GetAddress());
			c.SetAddress2(this.GetAddress2());
			c.SetCity(this.GetCity());
			c.SetState(this.GetState());
			c.SetZip(this.GetZip());
			c.SetCountry(this.GetCountry());
			c.SetEmail(this.GetEmail());
			c.SetFax(this.GetFax());
			// Roles are copied entry by entry because the dictionary field is readonly and belongs
			// to each instance.
			foreach (System.Collections.Generic.KeyValuePair<string, string> kv in this.roles) c.roles[kv.Key] = kv.Value;
			return c;
		}

		private TextBuilder firstName = new TextBuilder();
		private TextBuilder lastName = new TextBuilder();
		private TextBuilder company = new TextBuilder();
		private TextBuilder address = new TextBuilder();
		private TextBuilder address2 = new TextBuilder();
		private TextBuilder city = new TextBuilder();
		private TextBuilder state = new TextBuilder();
		private TextBuilder zip = new TextBuilder();
		protected internal TextBuilder country = new TextBuilder();
		protected internal TextBuilder email = new TextBuilder();
		protected internal TextBuilder fax = new TextBuilder();
		public TransactionDetails() {
			this.Reset();
		}

		/// <summary>
		/// The int overload stores the value directly with no range check.
		/// </summary>
		public int SetTypeId(int value) {
			this.typeId = value;
			return 0;
		}

		/// <summary>
		/// The string goes through a temporary TextBuilder, and its ToInt result is stored; ToInt
		/// decides what non-numeric text becomes.
		/// </summary>
		public int SetTypeId(string value) {
			TextBuilder buffer = new TextBuilder();
			buffer.Set(value);
			this.typeId = buffer.ToInt();
			return 0;
		}

		public int SetGroupId(int value) {
			this.groupId = value;
			return 0;
		}

		public int SetGroupId(string value) {
			TextBuilder buffer = new TextBuilder();
			buffer.Set(value);
			this.groupId = buffer.ToInt();
			return 0;
		}

		public int SetFirstName(string value) {
			return firstName.Set(value);
		}

		public int SetLastName(string value) {
			return lastName.Set(value);
		}

		public int SetCompany(string value) {
			return this.company.Set(value);
		}

		public int SetAddress(string value) {
			return this.address.Set(value);
		}

		public int SetAddress2(string value) {
			return this.address2.Set(value);
		}

		public int SetCity(string value) {
			return this.city.Set(value);
		}

		public int SetState(string value) {
			return this.state.Set(value);
		}

		/// <summary>
		/// No range check; -1 is the value Reset uses.
		/// </summary>
		public int SetRegionCode(int value) {
			regionCode = value;
			return 0;
		}

		public int SetRegionCode(string value) {
			TextBuilder buffer = new TextBuilder();
			buffer.Set(value);
			regionCode = buffer.ToInt();
			return 0;
		}

		public int SetZip(string value) {
			return this.zip.Set(value);
		}

		public int SetCountry(string value) {
			return this.country.Set(value);
		}

		public int SetEmail(string value) {
			return this.email.Set(value);
		}

		public int SetFax(string value) {
			return this.fax.Set(value);
		}

		public int SetCountryCode(int value) {
			countryCode = value;
			return 0;
		}

		/// <summary>
		/// Uses the same conversion as SetTypeId(string): a temporary TextBuilder turns the text
		/// into an int through ToInt.
		/// </summary>
		public int SetCountryCode(string value) {
			TextBuilder buffer = new TextBuilder();
			buffer.Set(value);
			countryCode = buffer.ToInt();
			return 0;
		}

		public int GetTypeId() {
			return this.typeId;
		}

		public int GetGroupId() {
			return this.groupId;
		}

		public string GetFirstName() {
			return firstName.q();
		}

		public string GetLastName() {
			return lastName.q();
		}

		public string GetCompany() {
			return this.company.q();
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

		public int GetRegionCode() {
			return regionCode;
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

		public int GetCountryCode() {
			return countryCode;
		}

		/// <summary>
		/// Called by the constructor. Always returns 0, and the roles dictionary is left as it is.
		/// </summary>
		protected internal int Reset() {
			int result = 0;
			this.SetTypeId(0);
			this.SetGroupId(0);
			firstName.X();
			lastName.X();
			this.company.X();
			this.address.X();
			this.address2.X();
			this.city.X();
			this.state.X();
			// The region code starts at -1, while the type, group and country codes start at 0.
			this.SetRegionCode(-1);
			this.zip.X();
			this.country.X();
			this.email.X();
			this.fax.X();
			this.SetCountryCode(0);
			return result;
		}
	
		// subscription-details roles (EPSubscriptionDetails), read from the gateway's status answer
		private readonly System.Collections.Generic.Dictionary<string, string> roles = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// A missing role reads as the empty string rather than raising KeyNotFoundException, so
		/// the getters work before any answer has been stored.
		/// </summary>
		private string Role(string name) { string v; return roles.TryGetValue(name, out v) ? v : ""; }
		/// <summary>
		/// A null value is stored as the empty string, and setting an existing role overwrites it.
		/// Always returns 0.
		/// </summary>
		private int Role(string name, string value) { roles[name] = value ?? ""; return 0; }
		/// <summary>
		/// The role names are the dictionary keys, so a getter and its setter must use the same
		/// literal to meet.
		/// </summary>
		public string GetSubscriptionId() { return Role("SubscriptionId"); } public int SetSubscriptionId(string v) { return Role("SubscriptionId", v); }
		public string GetStatus() { return Role("Status"); } public int SetStatus(string v) { return Role("Status", v); }
		public string GetCustomerId() { return Role("CustomerId"); } public int SetCustomerId(string v) { return Role("CustomerId", v); }
		public string GetDescription() { return Role("Description"); } public int SetDescription(string v) { return Role("Description", v); }
		public string GetPaymentMethod() { return Role("PaymentMethod"); } public int SetPaymentMethod(string v) { return Role("PaymentMethod", v); }
		public string GetStartDate() { return Role("StartDate"); } public int SetStartDate(string v) { return Role("StartDate", v); }
		public string GetEndDate() { return Role("EndDate"); } public int SetEndDate(string v) { return Role("EndDate", v); }
		public string GetFrequency() { return Role("Frequency"); } public int SetFrequency(string v) { return Role("Frequency", v); }
		public string GetFrequencyUnit() { return Role("FrequencyUnit"); } public int SetFrequencyUnit(string v) { return Role("FrequencyUnit", v); }
		public string GetAmount() { return Role("Amount"); } public int SetAmount(string v) { return Role("Amount", v); }
		public string GetTrialAmount() { return Role("TrialAmount"); } public int SetTrialAmount(string v) { return Role("TrialAmount", v); }
		public string GetTotalPayments() { return Role("TotalPayments"); } public int SetTotalPayments(string v) { return Role("TotalPayments", v); }
		/// <summary>
		/// PaymentCount is stored as text and parsed by PropertyReader.ParseInt on each read. For
		/// example, SetPaymentCount("12") followed by GetPaymentCount() goes through
		/// ParseInt("12").
		/// </summary>
		public int GetPaymentCount() { return new PropertyReader().ParseInt(Role("PaymentCount")); } public int SetPaymentCount(string v) { return Role("PaymentCount", v); }
		public string GetNextPaymentDate() { return Role("NextPaymentDate"); } public int SetNextPaymentDate(string v) { return Role("NextPaymentDate", v); }
		/// <summary>
		/// Dates are kept as the text given; no parsing happens here.
		/// </summary>
		public string GetLastPaymentDate() { return Role("LastPaymentDate"); } public int SetLastPaymentDate(string v) { return Role("LastPaymentDate", v); }
}
}
