/*
 * Holds one customer as thirteen text fields and converts it to and from an <EPCustomer> XML
 * aggregate. ToXml writes the fields in a fixed order into xmlBuffer using xmlWriter. ParseXml
 * reads the same thirteen element names back into the field buffers through an XmlDocument and a
 * PropertyReader, so ToXml output can be passed to ParseXml. Clone gives the copy its own field
 * buffers and its own XML buffer and writer.
 */
using System;

namespace PaymentGateway {
	internal sealed class Customer : LicenseChecker, System.ICloneable {
		public object Clone() {
			// Field buffers are recreated from the original's text. xmlBuffer and xmlWriter start
			// fresh because in this class they serve only as working state for ToXml.
			Customer copy = (Customer)this.MemberwiseClone();
			copy.fullName = new TextBuilder(this.fullName.q());
			copy.firstName = new TextBuilder(this.firstName.q());
			copy.lastName = new TextBuilder(this.lastName.q());
			copy.address = new TextBuilder(this.address.q());
			copy.address2 = new TextBuilder(this.address2.q());
			copy.city = new TextBuilder(this.city.q());
			copy.state = new TextBuilder(this.state.q());
			copy.country = new TextBuilder(this.country.q());
			copy.zip = new TextBuilder(this.zip.q());
			copy.email = new TextBuilder(this.email.q());
			copy.fax = new TextBuilder(this.fax.q());
			copy.phone = new TextBuilder(this.phone.q());
			copy.id = new TextBuilder(this.id.q());
			copy.xmlBuffer = new TextBuilder();
			copy.xmlWriter = new FieldFormatter();
			return copy;
		}

		private TextBuilder fullName = new TextBuilder();
		private TextBuilder firstName = new TextBuilder();
		private TextBuilder lastName = new TextBuilder();
		private TextBuilder address = new TextBuilder();
		private TextBuilder address2 = new TextBuilder();
		private TextBuilder city = new TextBuilder();
		private TextBuilder state = new TextBuilder();
		private TextBuilder country = new TextBuilder();
		private TextBuilder zip = new TextBuilder();
		private TextBuilder email = new TextBuilder();
		private TextBuilder fax = new TextBuilder();
		private TextBuilder phone = new TextBuilder();
		private TextBuilder id = new TextBuilder();
		/// <summary>
		/// Working buffer and writer for ToXml; ParseXml uses neither.
		/// </summary>
		internal TextBuilder xmlBuffer = new TextBuilder();
		internal FieldFormatter xmlWriter = new FieldFormatter();
		public Customer() : base(new object()) {
			this.Reset();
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

		public int SetId(string value) {
			return this.id.Set(value);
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

		public string GetId() {
			return this.id.q();
		}

		/// <summary>
		/// Empties all thirteen fields through their setters. xmlBuffer is left as it is and is
		/// cleared at the start of the next ToXml.
		/// </summary>
		public int Reset() {
			int result = 0;
			this.SetFullName("");
			this.SetFirstName("");
			this.SetLastName("");
			this.SetAddress("");
			this.SetAddress2("");
			this.SetCity("");
			this.SetState("");
			this.SetZip("");
			this.SetCountry("");
			this.SetEmail("");
			this.SetFax("");
			this.SetPhone("");
			this.SetId("");
			return result;
		}

		public string ToXml() {
			// Clearing first drops the previous call's output. Omit-empty is applied again on each
			// call rather than relying on the writer's earlier state.
			this.xmlBuffer.X();
			xmlWriter.SetOmitEmpty(true);
			this.xmlBuffer.e("<EPCustomer>");
			// The element order here matches the paths ParseXml reads, from FullName through Id.
			xmlWriter.AppendElement(this.xmlBuffer, "FullName", this.GetFullName());
			xmlWriter.AppendElement(this.xmlBuffer, "FirstName", this.GetFirstName());
			xmlWriter.AppendElement(this.xmlBuffer, "LastName", this.GetLastName());
			xmlWriter.AppendElement(this.xmlBuffer, "Address", this.GetAddress());
			xmlWriter.AppendElement(this.xmlBuffer, "Address2", this.GetAddress2());
			xmlWriter.AppendElement(this.xmlBuffer, "City", this.GetCity());
			xmlWriter.AppendElement(this.xmlBuffer, "State", this.GetState());
			xmlWriter.AppendElement(this.xmlBuffer, "Zip", this.GetZip());
			xmlWriter.AppendElement(this.xmlBuffer, "Country", this.GetCountry());
			xmlWriter.AppendElement(this.xmlBuffer, "Email", this.GetEmail());
			xmlWriter.AppendElement(this.xmlBuffer, "Fax", this.GetFax());
			xmlWriter.AppendElement(this.xmlBuffer, "Phone", this.GetPhone());
			xmlWriter.AppendElement(this.xmlBuffer, "Id", this.GetId());
			this.xmlBuffer.e("</EPCustomer>");
			return this.xmlBuffer.q();
		}

		public int ParseXml(string xml) {
			// Null input, or input for which dt returns 0, returns 0 at once and leaves every
			// field unchanged.
			if ((xml == null) || (this.dt(xml) == 0)) {
				return 0;
			}
			// The XmlDocument gets this object as its owner and a fresh context object. Building
			// the DOM lets the fixed paths below be looked up after the parse.
			XmlDocument reader = new XmlDocument(this, new object());
			PropertyReader properties = new PropertyReader();
			try {
				reader.SetBuildDom(true);
				reader.de(xml);
				// Each call hands the field buffer itself to WriteProperty rather than calling a
				// setter.
				properties.WriteProperty(reader, "/EPCustomer/FullName", this.fullName);
				properties.WriteProperty(reader, "/EPCustomer/FirstName", this.firstName);
				properties.WriteProperty(reader, "/EPCustomer/LastName", this.lastName);
				properties.WriteProperty(reader, "/EPCustomer/Address", this.address);
				properties.WriteProperty(reader, "/EPCustomer/Address2", this.address2);
				properties.WriteProperty(reader, "/EPCustomer/City", this.city);
				properties.WriteProperty(reader, "/EPCustomer/State", this.state);
				properties.WriteProperty(reader, "/EPCustomer/Zip", this.zip);
				properties.WriteProperty(reader, "/EPCustomer/Country", this.country);
				properties.WriteProperty(reader, "/EPCustomer/Email", this.email);
				properties.WriteProperty(reader, "/EPCustomer/Fax", this.fax);
				properties.WriteProperty(reader, "/EPCustomer/Phone", this.phone);
				properties.WriteProperty(reader, "/EPCustomer/Id", this.id);
			}
			catch (EngineException) {
				throw new EngineException(592, "Error parsing customer aggregate. Aggregate is empty or missing elements.");
			}
			return 0;
		}
	}
}
