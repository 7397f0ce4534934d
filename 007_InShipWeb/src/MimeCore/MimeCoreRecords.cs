using System;
// Address2, ParcelOptions and FormData, split out of ProviderRouter.cs (whose Ez routers stay out of the build) so
// that the records the carrier engines hold compile.
namespace MimeCore
{
	internal partial class Address2 : System.ICloneable
	{
		private TextBuffer phone = new TextBuffer();
		private TextBuffer email = new TextBuffer();
		private TextBuffer reference = new TextBuffer();
		private TextBuffer firstName = new TextBuffer();
		private TextBuffer lastName = new TextBuffer();
		private TextBuffer middleName = new TextBuffer();
		private TextBuffer fullName = new TextBuffer();
		private TextBuffer company = new TextBuffer();

		public Address2() : base() {}
		public Address2(String firstName, String lastName, String company) : this(firstName, lastName, company, "", "") {}
		public Address2(String firstName, String lastName, String company, String email) : this(firstName, lastName, company, email, "") {}
		public Address2(String firstName, String lastName, String company, String email, String phone)
		{
			this.firstName.SetText(firstName);
			this.lastName.SetText(lastName);
			this.company.SetText(company);
			this.email.SetText(email);
			this.phone.SetText(phone);
		}

		public String GetPhone()
		{
			return this.phone.q();
		}

		public String GetEmail()
		{
			return this.email.q();
		}

		public String GetReference()
		{
			return this.reference.q();
		}

		public String GetFirstName()
		{
			return this.firstName.q();
		}

		public String GetLastName()
		{
			return this.lastName.q();
		}

		public String GetMiddleName()
		{
			return this.middleName.q();
		}

		public String GetCompany()
		{
			return this.company.q();
		}

		public String GetFullName()
		{
			this.fullName.SetText(this.firstName.q());
			if (this.middleName.Length() > 0)
			{
				this.fullName.Append(" ");
				this.fullName.Append(this.middleName.q());
			}
			if (this.lastName.Length() > 0)
			{
				this.fullName.Append(" ");
				this.fullName.Append(this.lastName.q());
			}
			return this.fullName.q();
		}

		public void SetPhone(String value)
		{
			this.phone.SetText(value);
		}

		public void SetEmail(String value)
		{
			this.email.SetText(value);
		}

		public void SetReference(String value)
		{
			this.reference.SetText(value);
		}

		public void SetFirstName(String value)
		{
			this.firstName.SetText(value);
		}

		public void SetLastName(String value)
		{
			this.lastName.SetText(value);
		}

		public void SetMiddleName(String value)
		{
			this.middleName.SetText(value);
		}

		public void SetCompany(String value)
		{
			this.company.SetText(value);
		}

		public void ClearAll()
		{
			this.phone.Clear();
			this.email.Clear();
			this.reference.Clear();
			this.firstName.Clear();
			this.lastName.Clear();
			this.middleName.Clear();
			this.company.Clear();
		}

        /// <summary>
        /// Returns a copy of this object.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public Object Clone()
        {
            Address2 copy = (Address2)this.MemberwiseClone();
            copy.phone = new TextBuffer(this.phone.q());
            copy.email = new TextBuffer(this.email.q());
            copy.reference = new TextBuffer(this.reference.q());
            copy.firstName = new TextBuffer(this.firstName.q());
            copy.lastName = new TextBuffer(this.lastName.q());
            copy.middleName = new TextBuffer(this.middleName.q());
            copy.fullName = new TextBuffer(this.fullName.q());
            copy.company = new TextBuffer(this.company.q());
            return copy;
        }
	}

	internal class ParcelOptions : System.ICloneable
	{
		private int width;
		private int height;
		private int serviceType;
		private int packageType;
		private TextBuffer label = new TextBuffer();
		private TextBuffer memo = new TextBuffer();

		public ParcelOptions()
		{
			packageType = 0;
			serviceType = 0;
		}

		public byte[] GetLabel()
		{
			return this.label.GetBytes();
		}

		public String GetMemo()
		{
			return this.memo.q();
		}

		public int GetWidth()
		{
			return width;
		}

		public int GetHeight()
		{
			return height;
		}

		public int GetServiceType()
		{
			return serviceType;
		}

		public int GetPackageType()
		{
			return packageType;
		}

		public int WriteLabel(byte[] value)
		{
			return this.label.SetBytes(value);
		}

		public void SetMemo(String value)
		{
			this.memo.SetText(value);
		}

		public void SetWidth(int value)
		{
			width = value;
		}

		public void SetHeight(int value)
		{
			height = value;
		}

		public void SetServiceType(int value)
		{
			serviceType = value;
		}

		public void SetPackageType(int value)
		{
			packageType = value;
		}

		public string GetCarrierCode()
		{
			return null;
		}

		public bool IsStandard()
		{
			return serviceType == 0;
		}

		public bool IsExpress()
		{
			return serviceType == 4;
		}

		public String GetServiceCode()
		{
			switch (serviceType)
			{
				case 1:
					return "10";
				case 2:
					return "20";
				case 3:
					return "21";
				case 0:
					return "30";
				default:
					return "30";
			}
		}

		public String GetPackageCode()
		{
			switch (packageType)
			{
				case 0:
					return "1";
				case 1:
					return "2";
				case 2:
					return "4";
				default:
					return "4";
			}
		}

        /// <summary>
        /// Returns a copy of this object.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public Object Clone()
        {
            ParcelOptions copy = (ParcelOptions)this.MemberwiseClone();
            copy.label = new TextBuffer();
            copy.label.CopyFrom(this.label);
            copy.memo = new TextBuffer(this.memo.q());
            return copy;
        }
	}

	internal sealed class FormData : System.ICloneable
	{
		private TextBuffer contactName = new TextBuffer();
		private TextBuffer street = new TextBuffer();
		private TextBuffer city = new TextBuffer();
		private TextBuffer state = new TextBuffer();
		private TextBuffer postalCode = new TextBuffer();
		private TextBuffer country = new TextBuffer();
		private TextBuffer phoneNumber = new TextBuffer();

		public FormData() : base() {}

		public String GetContactName()
		{
			return this.contactName.q();
		}

		public String GetStreet()
		{
			return this.street.q();
		}

		public String GetCity()
		{
			return this.city.q();
		}

		public String GetState()
		{
			return this.state.q();
		}

		public String GetPostalCode()
		{
			return this.postalCode.q();
		}

		public String GetCountry()
		{
			return this.country.q();
		}

		public String GetPhoneNumber()
		{
			return this.phoneNumber.q();
		}

		public void SetContactName(String v)
		{
			this.contactName.SetText(v);
		}

		public void SetStreet(String value)
		{
			this.street.SetText(value);
		}

		public void SetCity(String value)
		{
			this.city.SetText(value);
		}

		public void SetState(String value)
		{
			this.state.SetText(value);
		}

		public void SetPostalCode(String value)
		{
			this.postalCode.SetText(value);
		}

		public void SetCountry(String value)
		{
			this.country.SetText(value);
		}

		public void SetPhoneNumber(String value)
		{
			this.phoneNumber.SetText(value);
		}

		public void Reset()
		{
			this.contactName.Clear();
			this.street.Clear();
			this.city.Clear();
			this.state.Clear();
			this.postalCode.Clear();
			this.country.Clear();
			this.phoneNumber.Clear();
		}

        /// <summary>
        /// Returns a copy of this object.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public Object Clone()
        {
            FormData copy = (FormData)this.MemberwiseClone();
            copy.contactName = new TextBuffer(this.contactName.q());
            copy.street = new TextBuffer(this.street.q());
            copy.city = new TextBuffer(this.city.q());
            copy.state = new TextBuffer(this.state.q());
            copy.postalCode = new TextBuffer(this.postalCode.q());
            copy.country = new TextBuffer(this.country.q());
            copy.phoneNumber = new TextBuffer(this.phoneNumber.q());
            return copy;
        }
	}
}
