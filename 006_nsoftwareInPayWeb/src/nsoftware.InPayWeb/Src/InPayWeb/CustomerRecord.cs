/*
 * Holds one record of twelve text fields plus a count and a flag. Setters forward to
 * TextBuilder.Set and return its result, and getters read back through q(). The short-named
 * methods after the Level 3 comment pair line-item names with the same twelve text fields, so the
 * same buffers serve both the customer names and the line-item names. The constructor calls Reset,
 * which empties every text field and zeroes the count and the flag.
 */
using System;

namespace PaymentGateway {
	internal sealed class CustomerRecord : System.ICloneable {
		/// <summary>
		/// Plain integer with no range check; Reset sets it to 0.
		/// </summary>
		private int count;
		private bool flag;
		public object Clone() {
			return this.MemberwiseClone();
		}

		private TextBuilder fullName = new TextBuilder();
		private TextBuilder firstName = new TextBuilder();
		private TextBuilder lastName = new TextBuilder();
		private TextBuilder address = new TextBuilder();
		private TextBuilder address2 = new TextBuilder();
		private TextBuilder city = new TextBuilder();
		private TextBuilder state = new TextBuilder();
		private TextBuilder zip = new TextBuilder();
		private TextBuilder country = new TextBuilder();
		private TextBuilder email = new TextBuilder();
		private TextBuilder fax = new TextBuilder();
		private TextBuilder phone = new TextBuilder();
		public CustomerRecord() {
			this.Reset();
		}

		public string GetFullName() {
			return this.fullName.q();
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

		public int GetCount() {
			return count;
		}

		public bool GetFlag() {
			return flag;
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

		public int SetFullName(string value) {
			return this.fullName.Set(value);
		}

		public int SetFirstName(string value) {
			return this.firstName.Set(value);
		}

		public int SetLastName(string value) {
			return this.lastName.Set(value);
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

		/// <summary>
		/// Stores any value without a check, negative numbers included, and returns 0.
		/// </summary>
		public int SetCount(int value) {
			count = value;
			return 0;
		}

		public int SetFlag(bool value) {
			flag = value;
			return 0;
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

		public int SetEmail(string value) {
			return this.email.Set(value);
		}

		public int SetFax(string value) {
			return this.fax.Set(value);
		}

		public int SetPhone(string value) {
			return this.phone.Set(value);
		}

		// Level 3 line item roles (Level3Payload): commodity code, description, discount amount/rate, name, product code, tax amount/rate/type, total, unit cost, units
		public string hC() { return GetFullName(); } public int he(string v) { return SetFullName(v); }
		/// <summary>
		/// Each line pairs one short getter with one short setter on the same field, here
		/// firstName.
		/// </summary>
		public string hu() { return GetFirstName(); } public int hW(string v) { return SetFirstName(v); }
		public string hv() { return GetLastName(); } public int hy(string v) { return SetLastName(v); }
		public string hf() { return GetAddress(); } public int hR(string v) { return SetAddress(v); }
		public string ht() { return GetAddress2(); } public int hp(string v) { return SetAddress2(v); }
		/// <summary>
		/// he() reads city here, while the he(string) at the top writes fullName, so these
		/// overloads are not a matching pair.
		/// </summary>
		public string he() { return GetCity(); } public int hj(string v) { return SetCity(v); }
		/// <summary>
		/// The pairing breaks here: GK(string) writes state, but GK() further down reads phone. A
		/// value stored through GK(string) is therefore not returned by GK().
		/// </summary>
		public string hR() { return GetState(); } public int GK(string v) { return SetState(v); }
		public string hp() { return GetZip(); } public int Gl(string v) { return SetZip(v); }
		public string hj() { return GetCountry(); } public int GM(string v) { return SetCountry(v); }
		public string hI() { return GetEmail(); } public int Gd(string v) { return SetEmail(v); }
		public string hZ() { return GetFax(); } public int Gh(string v) { return SetFax(v); }
		/// <summary>
		/// GG(string) and GK() are the setter and getter for the phone field.
		/// </summary>
		public string GK() { return GetPhone(); } public int GG(string v) { return SetPhone(v); }

		/// <summary>
		/// Clears each text field with X() rather than through the setters, then sets count to 0
		/// and flag to false. Always returns 0.
		/// </summary>
		public int Reset() {
			int result = 0;
			this.fullName.X();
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
			count = 0;
			flag = false;
			return result;
		}
	}
}
