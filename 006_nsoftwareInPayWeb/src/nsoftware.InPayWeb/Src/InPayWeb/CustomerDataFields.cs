/*
 * Holds a gateway response in twelve customer-named text fields, a content field and a boolean
 * flag. The plain setters store a value and always return 0. The alias methods after the role
 * comment give each response item its own names, mostly routing to those customer fields. Clone
 * copies all thirteen text fields into new buffers, while Reset clears the flag and the twelve
 * customer fields. CopyTo passes most fields to a FieldFormatter's ApplyEncoding.
 */
using System;

namespace PaymentGateway {
	internal sealed class CustomerDataFields : System.ICloneable {
		/// <summary>
		/// Approval flag. IsApproved, hC and GetFlag all read it, and Reset clears it to false.
		/// </summary>
		protected internal bool flag;
		public object Clone() {
			// Each text field, content included, gets a new TextBuilder built from the original's
			// text. MemberwiseClone copies the bool.
			CustomerDataFields copy = (CustomerDataFields)this.MemberwiseClone();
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
			copy.content = new TextBuilder(this.content.q());
			return copy;
		}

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
		public CustomerDataFields() {
			this.Reset();
		}

		public int SetFlag(bool value) {
			this.flag = value;
			return 0;
		}

		public int SetFullName(string value) {
			// Setters in this class discard the result of TextBuilder.Set and return 0, unlike the
			// record classes that pass that result through.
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

		/// <summary>
		/// Byte input goes to the city field, the same field that SetCity and hj(string) write.
		/// </summary>
		public int SetBytes(byte[] value) {
			this.city.SetBytes(value);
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

		// Gateway response roles (Icharge/Echeck response, shown as EPResponse); setters and getters by response field index:
		// 0 code, 1 text, 2 approval code, 3 transaction id, 4 CVV result, 5 AVS result, 6 invoice, 7 amount, 8 processor code, 9 error code, 10 error text
		private TextBuilder content = new TextBuilder();
		/// <summary>
		/// content is its own buffer: hI(string) writes it, and both hW() and GetContent read it.
		/// </summary>
		public int hI(string v) { return content.Set(v); } public string hW() { return content.q(); } public string GetContent() { return content.q(); }
		/// <summary>
		/// The result code shares the address2 field with SetAddress2, so storing one replaces the
		/// other.
		/// </summary>
		public int hp(string v) { return SetAddress2(v); } public string ht() { return GetAddress2(); } public string GetResultCode() { return GetAddress2(); }
		/// <summary>
		/// GetResponseText, GetResultMessage and hI() all read the fax field, and SetResponseReason
		/// and Gh(string) write it, so these names always agree.
		/// </summary>
		public int Gh(string v) { return SetFax(v); } public string hI() { return GetFax(); } public string GetResponseText() { return GetFax(); } public string GetResultMessage() { return GetFax(); } public int SetResponseReason(string v) { return SetFax(v); }
		/// <summary>
		/// The authorization code lives in firstName: hW(string) writes it, and hu() and
		/// GetAuthCode read it.
		/// </summary>
		public int hW(string v) { return SetFirstName(v); } public string hu() { return GetFirstName(); } public string GetAuthCode() { return GetFirstName(); }
		/// <summary>
		/// The transaction id lives in the phone field.
		/// </summary>
		public int GG(string v) { return SetPhone(v); } public string hZ() { return GetPhone(); } public string GetTransactionId() { return GetPhone(); }
		public int hj(string v) { return SetCity(v); } public string he() { return GetCity(); }
		/// <summary>
		/// The AVS result lives in the address field.
		/// </summary>
		public int hR(string v) { return SetAddress(v); } public string hf() { return GetAddress(); } public string GetAvsResult() { return GetAddress(); }
		public int GM(string v) { return SetCountry(v); } public string hp() { return GetCountry(); }
		public int hy(string v) { return SetLastName(v); } public string hv() { return GetLastName(); }
		public int Gd(string v) { return SetEmail(v); } public string hj() { return GetEmail(); }
		public int GK(string v) { return SetState(v); } public string hy() { return GetState(); }
		public int Gl(string v) { return SetZip(v); } public string hR() { return GetZip(); }
		/// <summary>
		/// Both names return the flag set through SetFlag.
		/// </summary>
		public bool IsApproved() { return GetFlag(); } public bool hC() { return GetFlag(); }

		/// <summary>
		/// Always returns 0. The constructor calls it, so a new object starts in this cleared
		/// state.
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
		/// Despite its name, this only passes the listed field buffers to ApplyEncoding on a new
		/// FieldFormatter and returns 0.
		/// </summary>
		protected internal int CopyTo() {
			int result = 0;
			FieldFormatter formatter = new FieldFormatter();
			formatter.ApplyEncoding(fullName);
			formatter.ApplyEncoding(this.firstName);
			formatter.ApplyEncoding(this.lastName);
			formatter.ApplyEncoding(this.address);
			formatter.ApplyEncoding(this.address2);
			formatter.ApplyEncoding(this.state);
			formatter.ApplyEncoding(this.zip);
			formatter.ApplyEncoding(this.country);
			formatter.ApplyEncoding(this.email);
			formatter.ApplyEncoding(this.fax);
			formatter.ApplyEncoding(this.phone);
			return result;
		}
	}
}
