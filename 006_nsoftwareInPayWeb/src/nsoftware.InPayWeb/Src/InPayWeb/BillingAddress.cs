/*
 * Stores six text fields and two integers, with setters that pass values to TextBuilder.Set and
 * getters that read back through q(). The schedule-named methods at the end are aliases that read
 * and write the same six fields, so a street and a start date cannot be held at the same time. The
 * constructor runs Reset, which empties the text fields with X() and zeroes both integers.
 */
using System;

namespace PaymentGateway {
	internal sealed class BillingAddress : LicenseChecker, System.ICloneable {
		private int first;
		private int second;
		public object Clone() {
			return this.MemberwiseClone();
		}

		private TextBuilder street = new TextBuilder();
		private TextBuilder street2 = new TextBuilder();
		private TextBuilder city = new TextBuilder();
		private TextBuilder state = new TextBuilder();
		private TextBuilder zip = new TextBuilder();
		private TextBuilder country = new TextBuilder();
		internal FieldFormatter xmlWriter = new FieldFormatter();
		public BillingAddress() : base(new object()) {
			this.Reset();
		}

		public int SetStreet(string value) {
			return this.street.Set(value);
		}

		public int SetStreet2(string value) {
			return this.street2.Set(value);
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

		/// <summary>
		/// There is no range check, so any int is stored, and the method returns 0.
		/// </summary>
		public int SetFirst(int value) {
			first = value;
			return 0;
		}

		public int SetSecond(int value) {
			second = value;
			return 0;
		}

		public string GetStreet() {
			return this.street.q();
		}

		public string GetStreet2() {
			return this.street2.q();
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

		public int GetFirst() {
			return first;
		}

		public int GetSecond() {
			return second;
		}

		/// <summary>
		/// Empties each TextBuilder directly with X() instead of calling the setters, and always
		/// returns 0.
		/// </summary>
		public int Reset() {
			int result = 0;
			this.street.X();
			this.street2.X();
			this.city.X();
			this.zip.X();
			this.country.X();
			this.SetFirst(0);
			this.state.X();
			this.SetSecond(0);
			return result;
		}
	
		// payment schedule roles (EPPaymentSchedule): start/end date, frequency and its unit, amount, trial amount; payment counts in the ints
		public string GetStartDate() { return GetStreet(); } public int SetStartDate(string v) { return SetStreet(v); }
		/// <summary>
		/// Each alias pair maps one schedule role onto one address field: end date uses street2,
		/// frequency uses city, frequency unit uses state, amount uses zip and trial amount uses
		/// country.
		/// </summary>
		public string GetEndDate() { return GetStreet2(); } public int SetEndDate(string v) { return SetStreet2(v); }
		public string GetFrequency() { return GetCity(); } public int SetFrequency(string v) { return SetCity(v); }
		public string GetFrequencyUnit() { return GetState(); } public int SetFrequencyUnit(string v) { return SetState(v); }
		public string GetAmount() { return GetZip(); } public int SetAmount(string v) { return SetZip(v); }
		public string GetTrialAmount() { return GetCountry(); } public int SetTrialAmount(string v) { return SetCountry(v); }
}
}
