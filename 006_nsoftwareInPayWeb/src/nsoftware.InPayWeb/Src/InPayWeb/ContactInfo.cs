/*
 * Holds one contact as ten fields (name, company, two address lines, city, state, zip, country,
 * phone and email), each in its own TextBuilder. Setters forward to TextBuilder.Set and return its
 * result, and getters read back through q(). Construction and Reset set all ten fields to the
 * empty string, and Clone gives the copy its own buffers. The short-named methods at the end are
 * further entry points onto the same ten fields.
 */
using System;

namespace PaymentGateway {
	internal sealed class ContactInfo : LicenseChecker, System.ICloneable {
		public object Clone() {
			// After MemberwiseClone each field still refers to the original's buffer. Each one is
			// therefore replaced with a new TextBuilder and refilled through its setter before the
			// copy is returned.
			ContactInfo copy = (ContactInfo)this.MemberwiseClone();
			copy.name = new TextBuilder(); copy.SetName(this.GetName());
			copy.company = new TextBuilder(); copy.SetCompany(this.GetCompany());
			copy.address = new TextBuilder(); copy.SetAddress(this.GetAddress());
			copy.address2 = new TextBuilder(); copy.SetAddress2(this.GetAddress2());
			copy.city = new TextBuilder(); copy.SetCity(this.GetCity());
			copy.state = new TextBuilder(); copy.SetState(this.GetState());
			copy.zip = new TextBuilder(); copy.SetZip(this.GetZip());
			copy.country = new TextBuilder(); copy.SetCountry(this.GetCountry());
			copy.phone = new TextBuilder(); copy.SetPhone(this.GetPhone());
			copy.email = new TextBuilder(); copy.SetEmail(this.GetEmail());
			return copy;
		}

		private TextBuilder name = new TextBuilder();
		private TextBuilder company = new TextBuilder();
		private TextBuilder address = new TextBuilder();
		private TextBuilder address2 = new TextBuilder();
		private TextBuilder city = new TextBuilder();
		private TextBuilder state = new TextBuilder();
		private TextBuilder zip = new TextBuilder();
		private TextBuilder country = new TextBuilder();
		private TextBuilder phone = new TextBuilder();
		private TextBuilder email = new TextBuilder();
		public ContactInfo() : base(new object()) {
			this.Reset();
		}

		public int SetName(string value) {
			return this.name.Set(value);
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

		public int SetZip(string value) {
			return this.zip.Set(value);
		}

		public int SetCountry(string value) {
			return this.country.Set(value);
		}

		public int SetPhone(string value) {
			return this.phone.Set(value);
		}

		public int SetEmail(string value) {
			return this.email.Set(value);
		}

		public string GetName() {
			return this.name.q();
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

		public string GetZip() {
			return this.zip.q();
		}

		public string GetCountry() {
			return this.country.q();
		}

		public string GetPhone() {
			return this.phone.q();
		}

		public string GetEmail() {
			return this.email.q();
		}

		/// <summary>
		/// Clears through the public setters with empty strings. The result stays 0 whatever the
		/// setters return.
		/// </summary>
		public int Reset() {
			int result = 0;
			this.SetName("");
			this.SetCompany("");
			this.SetAddress("");
			this.SetAddress2("");
			this.SetCity("");
			this.SetState("");
			this.SetZip("");
			this.SetCountry("");
			this.SetPhone("");
			this.SetEmail("");
			return result;
		}
	
		// shipping fields as the card builders read them (request fields 25..34)
		public string hC() { return GetName(); } public string hu() { return GetCompany(); } public string hv() { return GetAddress(); } public string hf() { return GetAddress2(); } public string ht() { return GetCity(); }
		/// <summary>
		/// The short setters write, in order, name, company, address, address2, city and state. The
		/// line below continues with zip, country and phone, and email has no short setter.
		/// </summary>
		public int he(string v) { return SetName(v); } public int hW(string v) { return SetCompany(v); } public int hy(string v) { return SetAddress(v); } public int hR(string v) { return SetAddress2(v); } public int hp(string v) { return SetCity(v); } public int hZ(string v) { return SetState(v); }
		/// <summary>
		/// GetFirstName reads the name field and GetLastName reads the company field; this class
		/// has no separate first-name or last-name storage.
		/// </summary>
		public int hI(string v) { return SetZip(v); } public int hj(string v) { return SetCountry(v); } public int Gl(string v) { return SetPhone(v); } public string GetFirstName() { return GetName(); } public string GetLastName() { return GetCompany(); }
		/// <summary>
		/// These no-argument short getters reach different fields from the same-named setters
		/// above. For example, he(string) writes the name but he() reads the state, and hp(string)
		/// writes the city while hp() reads the email.
		/// </summary>
		public string he() { return GetState(); } public string hW() { return GetZip(); } public string hy() { return GetCountry(); } public string hR() { return GetPhone(); } public string hp() { return GetEmail(); }
}
}
