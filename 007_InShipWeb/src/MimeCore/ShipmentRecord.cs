using System;

// ShipmentRecord, split out of CarrierRouter.cs (whose Ez routers stay out of the build) so that FedExAccount and the FedEx
// engines that hold it compile.
namespace MimeCore
{
  internal partial class ShipmentRecord : System.ICloneable
	{
		private TextBuffer name = new TextBuffer();
		private TextBuffer company = new TextBuffer();
		private TextBuffer phone = new TextBuffer();
		private TextBuffer email = new TextBuffer();
		private TextBuffer address1 = new TextBuffer();
		private TextBuffer address2 = new TextBuffer();
		private TextBuffer city = new TextBuffer();
		private TextBuffer postalCode = new TextBuffer();
		private TextBuffer state = new TextBuffer();

		public ShipmentRecord()
		{
		}

		public string GetName()
		{
			return name.q();
		}

		public string GetCompany()
		{
			return company.q();
		}

		public string GetPhone()
		{
			return phone.q();
		}

		public string GetEmail()
		{
			return email.q();
		}

		public string GetAddress1()
		{
			return address1.q();
		}

		public string GetAddress2()
		{
			return address2.q();
		}

		public string GetCity()
		{
			return city.q();
		}

		public string GetPostalCode()
		{
			return postalCode.q();
		}

		public string GetState()
		{
			return state.q();
		}

		public void SetName(string value)
		{
			this.name.SetText(value);
		}

		public void SetCompany(string value)
		{
			this.company.SetText(value);
		}

		public void SetPhone(string value)
		{
			this.phone.SetText(value);
		}

		public void SetEmail(string value)
		{
			this.email.SetText(value);
		}

		public void SetAddress1(string value)
		{
			this.address1.SetText(value);
		}

		public void SetAddress2(string value)
		{
			this.address2.SetText(value);
		}

		public void SetCity(string value)
		{
			this.city.SetText(value);
		}

		public void SetPostalCode(string value)
		{
			this.postalCode.SetText(value);
		}

		public void SetState(string value)
		{
			this.state.SetText(value);
		}

		public void Clear()
		{
			this.name.Clear();
			this.company.Clear();
			this.phone.Clear();
			this.email.Clear();
			this.address1.Clear();
			this.address2.Clear();
			this.city.Clear();
			this.postalCode.Clear();
			this.state.Clear();
		}

		public object Clone()
		{
			ShipmentRecord copy = (ShipmentRecord)this.MemberwiseClone();
			copy.name = new TextBuffer(this.name.q());
			copy.company = new TextBuffer(this.company.q());
			copy.phone = new TextBuffer(this.phone.q());
			copy.email = new TextBuffer(this.email.q());
			copy.address1 = new TextBuffer(this.address1.q());
			copy.address2 = new TextBuffer(this.address2.q());
			copy.city = new TextBuffer(this.city.q());
			copy.postalCode = new TextBuffer(this.postalCode.q());
			copy.state = new TextBuffer(this.state.q());
			return copy;
		}
	}
}
