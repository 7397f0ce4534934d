/*
 * Two routers that each own several backend components and pass every get and set to the one
 * chosen by an integer mode. ProviderRouter holds three components and MultiProviderRouter four.
 * In both, getters fall back to the mode-0 component for any mode their switch does not list,
 * while setters do nothing for such a mode. SetMode resets every component before storing the new
 * mode, so switching modes discards earlier settings. The caller fills a FormData and then calls
 * ValidateAddress or SendRequest, which copy its fields into a mode-specific object for the chosen
 * component.
 */
using System;
namespace MimeCore
{
	/// <summary>
	/// Modes 0, 1 and 2 select locationSearch, addressValidator and addressValidator2. SetMode does
	/// not check its value, so any integer is stored; mode 3 is handled only by ValidateAddress,
	/// which throws.
	/// </summary>
	internal sealed class ProviderRouter : ITimeoutSettings
	{
		private LocationSearchClient locationSearch;
		private AddressValidator addressValidator;
		private AddressValidator2 addressValidator2;
		/// <summary>
		/// Selects the target component for every routed call; it is 0 after construction and after
		/// Reset.
		/// </summary>
		private int mode;
		private int status;
		/// <summary>
		/// One instance exists from construction; SetFormData replaces it by reference, and Reset
		/// clears whichever instance is current, including one the caller passed in and still
		/// holds.
		/// </summary>
		private FormData formData = new FormData();
		/// <summary>
		/// Stays null unless the owner passed to the constructor implements
		/// IInsuranceErrorNotifier; while null, ReportError drops every error.
		/// </summary>
		internal IInsuranceErrorNotifier errorListener = null;

		/// <summary>
		/// The same owner and context go to all three components, so each can report back through
		/// the owner.
		/// </summary>
		public ProviderRouter(Object owner, Object context) : base(context)
		{
			if (owner is IInsuranceErrorNotifier)
			{
				this.errorListener = (IInsuranceErrorNotifier) owner;
			}
			this.locationSearch = new LocationSearchClient(owner, context);
			this.addressValidator = new AddressValidator(owner, context);
			this.addressValidator2 = new AddressValidator2(owner, context);
			// Reset reaches each component's reset through SetMode; an EngineException thrown
			// there is discarded so the router is still built, with mode left at its default of 0.
			try
			{
				this.Reset();
			}
			catch (EngineException) {}
		}

		/// <summary>
		/// Like every getter here, modes other than 1 and 2 read from locationSearch; for example,
		/// mode 3 or -1 returns locationSearch's value.
		/// </summary>
		public AddressData GetRecord()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.GetShipFromAddress();
				case 2:
					return this.addressValidator2.GetCertify();
				default:
					return this.locationSearch.GetCurrencyCode();
			}
		}

		/// <summary>
		/// Like every setter here, a mode outside 0 to 2 matches no case, so the value is dropped
		/// without error.
		/// </summary>
		public void SetRecord(AddressData value)
		{
			switch (this.mode)
			{
				case 0:
					this.locationSearch.SetAddressInfo(value);
					break;
				case 1:
					this.addressValidator.SetRequest(value);
					break;
				case 2:
					this.addressValidator2.SetAddress(value);
					break;
			}
		}

		public FirewallData GetRequest()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.Mw();
				case 2:
					return this.addressValidator2.Mw();
				default:
					return this.locationSearch.Mw();
			}
		}

		public void SetRequest(FirewallData value)
		{
			switch (this.mode)
			{
				case 0:
					this.locationSearch.Mw(value);
					break;
				case 1:
					this.addressValidator.Mw(value);
					break;
				case 2:
					this.addressValidator2.Mw(value);
					break;
			}
		}

		public ObjectList GetResponse()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.GetPackages();
				case 2:
					return this.addressValidator2.GetSettings();
				default:
					return this.locationSearch.IsCertify();
			}
		}

		public ProxyEntry GetOptions()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.LO();
				case 2:
					return this.addressValidator2.LO();
				default:
					return this.locationSearch.LO();
			}
		}

		public void SetOptions(ProxyEntry value)
		{
			switch (this.mode)
			{
				case 0:
					this.locationSearch.Fx(value);
					break;
				case 1:
					this.addressValidator.Fx(value);
					break;
				case 2:
					this.addressValidator2.Fx(value);
					break;
			}
		}

		public CertificateData GetCharges()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.MT();
				case 2:
					return this.addressValidator2.MT();
				default:
					return this.locationSearch.MT();
			}
		}

		public void SetCharges(CertificateData value)
		{
			switch (this.mode)
			{
				case 0:
					this.locationSearch.Mj(value);
					break;
				case 1:
					this.addressValidator.Mj(value);
					break;
				case 2:
					this.addressValidator2.Mj(value);
					break;
			}
		}

		public CertificateData GetSurcharges()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.ME();
				case 2:
					return this.addressValidator2.ME();
				default:
					return this.locationSearch.ME();
			}
		}

		public void SetSurcharges(CertificateData value)
		{
			switch (this.mode)
			{
				case 0:
					this.locationSearch.MC(value);
					break;
				case 1:
					this.addressValidator.MC(value);
					break;
				case 2:
					this.addressValidator2.MC(value);
					break;
			}
		}

		public CertificateData GetTaxes()
		{
			switch (this.mode)
			{
				case 1:
					return this.addressValidator.MA();
				case 2:
					return this.addressValidator2.MA();
				default:
					return this.locationSearch.MA();
			}
		}

		public FormData GetFormData()
		{
			return this.formData;
		}

		/// <summary>
		/// No copy is made; later changes the caller makes to this object are what ValidateAddress
		/// reads. A null value makes Reset and ValidateAddress throw NullReferenceException.
		/// </summary>
		public void SetFormData(FormData value)
		{
			this.formData = value;
		}

		public int GetMode()
		{
			return this.mode;
		}

		/// <summary>
		/// The resets run before the new mode is stored, and they run even when the value equals
		/// the current mode.
		/// </summary>
		public void SetMode(int value)
		{
			this.locationSearch.ResetRequest();
			this.addressValidator.Reset();
			this.addressValidator2.ResetState();
			this.mode = value;
		}

		/// <summary>
		/// formData is cleared first, then SetMode(0) resets all three components, so a full reset
		/// leaves no component state behind.
		/// </summary>
		public void Reset()
		{
			this.formData.Reset();
			this.status = 0;
			this.SetMode(0);
		}

		/// <summary>
		/// All three objects are built, but only the one matching the mode is filled and handed on;
		/// the others are discarded.
		/// </summary>
		public void ValidateAddress()
		{
			ShipmentRecord record = new ShipmentRecord();
			CookieEntry cookie = new CookieEntry();
			ShipAddress address = new ShipAddress();
			switch (this.mode)
			{
				// Values go in by position, not by matching names, for example street into SetName
				// and country into SetAddress1; reordering these lines changes what the component
				// receives.
				case 0:
					record.SetName(this.formData.GetStreet());
					record.SetCompany(this.formData.GetCity());
					record.SetPhone(this.formData.GetState());
					record.SetEmail(this.formData.GetPostalCode());
					record.SetAddress1(this.formData.GetCountry());
					this.locationSearch.SetClientAccount(record);
					// Called after SetClientAccount so that it works on the record just set;
					// anything it returns is not used here.
					this.locationSearch.GetPackageCount();
					break;
				case 1:
					cookie.SetName(this.formData.GetContactName());
					cookie.SetValue(this.formData.GetStreet());
					cookie.SetDomain(this.formData.GetPostalCode());
					cookie.SetCookiePath(this.formData.GetCountry());
					cookie.SetExpires(this.formData.GetPhoneNumber());
					this.addressValidator.SetCredentials(cookie);
					// Runs after SetCredentials for the same reason; its result is discarded.
					this.addressValidator.GetRawPayload();
					break;
				case 2:
					address.SetCountryCode(this.formData.GetPostalCode());
					address.SetStateProvinceCode(this.formData.GetCountry());
					address.SetPostalCode(this.formData.GetPhoneNumber());
					this.addressValidator2.SetSettings(address);
					// Only three FormData fields reach addressValidator2 in this mode.
					this.addressValidator2.HasFlagAud();
					break;
				case 3:
					// Error 593 is thrown before any component is touched; a mode above 3 or below
					// 0 matches no case and returns quietly.
					throw new EngineException(593, "ValidateAddress is not available for Canada Post.");
			}
		}

		/// <summary>
		/// Overrides the base-class hook and sends the code and message on unchanged.
		/// </summary>
		public override void ReportError(int code, String message)
		{
			if (this.errorListener != null)
			{
				errorListener.FireError(code, message);
			}
		}

		/// <summary>
		/// Field requests go to the component for the current mode; any other mode, such as 3, uses
		/// the base-class handling.
		/// </summary>
		protected internal override String BuildPayload(FieldReader field)
		{
			switch (this.mode)
			{
				case 0:
					return this.locationSearch.GetOptionValue(field);
				case 1:
					return this.addressValidator.Resolve(field);
				case 2:
					return this.addressValidator2.ProcessRequest(field);
				default:
					return base.BuildPayload(field);
			}
		}
	}

	/// <summary>
	/// Modes 0 to 3 select rateBuilder, shipmentQuery, rateClient and quoteRequest. Some calls
	/// ignore the mode: BuildPayload routes some fields by name alone.
	/// </summary>
	internal sealed class MultiProviderRouter : ITimeoutSettings
	{
		private RateRequestBuilder2 rateBuilder;
		private ShipmentQuery shipmentQuery;
		private RateClient rateClient;
		private RateQuoteRequest quoteRequest;
		private int mode;
		private int status;
		private FormData formData = new FormData();
		private TextBuffer buffer = new TextBuffer();
		internal IPaymentErrorNotifier errorNotifier = null;

		/// <summary>
		/// The owner is passed to all four components and is kept as errorNotifier when it
		/// implements IPaymentErrorNotifier.
		/// </summary>
		public MultiProviderRouter(Object owner, Object context) : base(context)
		{
			if (owner is IPaymentErrorNotifier)
			{
				this.errorNotifier = (IPaymentErrorNotifier) owner;
			}
			this.rateBuilder = new RateRequestBuilder2(owner, context);
			this.shipmentQuery = new ShipmentQuery(owner, context);
			this.rateClient = new RateClient(owner, context);
			this.quoteRequest = new RateQuoteRequest(owner, context);
			// As in ProviderRouter, an EngineException from the initial reset is swallowed and the
			// router stays in mode 0.
			try
			{
				this.Reset();
			}
			catch (EngineException) {}
		}

		public FirewallData GetRequest()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.Mw();
				case 2:
					return this.rateClient.Mw();
				case 3:
					return this.quoteRequest.Mw();
				default:
					return this.rateBuilder.Mw();
			}
		}

		public void SetRequest(FirewallData value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.Mw(value);
					break;
				case 1:
					this.shipmentQuery.Mw(value);
					break;
				case 2:
					this.rateClient.Mw(value);
					break;
				case 3:
					this.quoteRequest.Mw(value);
					break;
			}
		}

		public ProxyEntry GetOptions()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.LO();
				case 2:
					return this.rateClient.LO();
				case 3:
					return this.quoteRequest.LO();
				default:
					return this.rateBuilder.LO();
			}
		}

		public void SetOptions(ProxyEntry value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.Fx(value);
					break;
				case 1:
					this.shipmentQuery.Fx(value);
					break;
				case 2:
					this.rateClient.Fx(value);
					break;
				case 3:
					this.quoteRequest.Fx(value);
					break;
			}
		}

		public AddressData GetRecord()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetShipToAddress();
				case 2:
					return this.rateClient.GetResponseText();
				case 3:
					// Mode 3 has no direct recipient getter, so the value is read through the
					// config object held by quoteRequest.
					return this.quoteRequest.GetConfig().FG();
				default:
					return this.rateBuilder.IsCertify();
			}
		}

		public void SetRecord(AddressData value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.SetRecipient(value);
					break;
				case 1:
					this.shipmentQuery.SetShipToAddress(value);
					break;
				case 2:
					this.rateClient.SetToAddress(value);
					break;
				case 3:
					// In mode 3 the caller's object is changed in place: when Fr() returns false,
					// Fq("CA") runs on it before it is added, so the caller sees the change. A
					// null value throws here and not in the other modes.
					if (value.Fr() == false)
						value.Fq("CA");
					this.quoteRequest.AddRecipientDetail(value);
					break;
			}
		}

		public int GetSequence()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetCodFundsCode();
				case 2:
					return this.rateClient.HasFlagMy();
				case 3:
					return this.quoteRequest.GetLanguage();
				default:
					return this.rateBuilder.GetVolumeUnit();
			}
		}

		public void SetSequence(int value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.PaymentTypeName(value);
					break;
				case 1:
					this.shipmentQuery.GetRegionLabel(value);
					break;
				case 2:
					this.rateClient.SetServiceType(value);
					break;
				case 3:
					this.quoteRequest.SetServiceType(value);
					break;
			}
		}

		public long GetAmount()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetSpecialServices();
				case 2:
					return this.rateClient.GetFlags();
				case 3:
					// The cast picks the PostalServiceClient member that returns a long; without
					// it, quoteRequest.GetTickCount() binds to the member whose result has FG(),
					// as seen in GetSecondaryRecord.
					return ((PostalServiceClient) this.quoteRequest).GetTickCount();
				default:
					return this.rateBuilder.GetSpecialServiceFlags();
			}
		}

		public void SetAmount(long value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.AddSpecialServiceFlag(value);
					break;
				case 1:
					this.shipmentQuery.AddSpecialService(value);
					break;
				case 2:
					this.rateClient.SetFlags(value);
					break;
				case 3:
					this.quoteRequest.SetTickCount(value);
					break;
			}
		}

		public AddressData GetSecondaryRecord()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetShipFromAddress();
				case 2:
					return this.rateClient.GetRequestText();
				case 3:
					return this.quoteRequest.GetTickCount().FG();
				default:
					return this.rateBuilder.GetCurrencyCode();
			}
		}

		public void SetSecondaryRecord(AddressData value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.SetSender(value);
					break;
				case 1:
					this.shipmentQuery.SetShipFromAddress(value);
					break;
				case 2:
					this.rateClient.SetFromAddress(value);
					break;
				case 3:
					if (value.Fr() == false)
						value.Fq("CA");
					this.quoteRequest.AddSenderDetail(value);
					break;
			}
		}

		public CertificateData GetCharges()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.MT();
				case 2:
					return this.rateClient.MT();
				case 3:
					return this.quoteRequest.MT();
				default:
					return this.rateBuilder.MT();
			}
		}

		public void SetCharges(CertificateData value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.Mj(value);
					break;
				case 1:
					this.shipmentQuery.Mj(value);
					break;
				case 2:
					this.rateClient.Mj(value);
					break;
				case 3:
					this.quoteRequest.Mj(value);
					break;
			}
		}

		public CertificateData GetSurcharges()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.ME();
				case 2:
					return this.rateClient.ME();
				case 3:
					return this.quoteRequest.ME();
				default:
					return this.rateBuilder.ME();
			}
		}

		public void SetSurcharges(CertificateData value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.MC(value);
					break;
				case 1:
					this.shipmentQuery.MC(value);
					break;
				case 2:
					this.rateClient.MC(value);
					break;
				case 3:
					this.quoteRequest.MC(value);
					break;
			}
		}

		public CertificateData GetTaxes()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.MA();
				case 2:
					return this.rateClient.MA();
				case 3:
					return this.quoteRequest.MA();
				default:
					return this.rateBuilder.MA();
			}
		}

		/// <summary>
		/// Only modes 0 and 1 have a label source, so modes 2 and 3 read rateBuilder's value.
		/// </summary>
		public String GetLabelText()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetShipToName();
				default:
					return this.rateBuilder.GetApiVersion();
			}
		}

		/// <summary>
		/// In modes 2 and 3 the value is dropped without error.
		/// </summary>
		public void SetLabelText(String value)
		{
			switch (this.mode)
			{
				case 0:
					this.rateBuilder.SetApiVersion(value);
					break;
				case 1:
					this.shipmentQuery.SetShipmentWeight(value);
					break;
			}
		}

		public ObjectList GetResponse()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetPackages();
				case 2:
					return this.rateClient.GetSettings();
				case 3:
					return this.quoteRequest.GetResponseText();
				default:
					return this.rateBuilder.GetPackages();
			}
		}

		/// <summary>
		/// Mode 1 returns the same list as GetResponse.
		/// </summary>
		public ObjectList GetDetails()
		{
			switch (this.mode)
			{
				case 1:
					return this.shipmentQuery.GetPackages();
				case 2:
					return this.rateClient.GetCertify();
				case 3:
					return this.quoteRequest.GetRequestText();
				default:
					return this.rateBuilder.GetClientAccount();
			}
		}

		public FormData GetFormData()
		{
			return this.formData;
		}

		public void SetFormData(FormData value)
		{
			this.formData = value;
		}

		public int GetMode()
		{
			return this.mode;
		}

		/// <summary>
		/// All four components are reset, so any switch clears state in every component, not just
		/// the one that was active.
		/// </summary>
		public void SetMode(int value)
		{
			this.rateBuilder.ResetRequest();
			this.shipmentQuery.Reset();
			this.rateClient.ResetState();
			this.quoteRequest.Reset();
			this.mode = value;
		}

		public void Reset()
		{
			this.formData.Reset();
			this.status = 0;
			this.SetMode(0);
		}

		/// <summary>
		/// As in ValidateAddress, only the object for the current mode is filled; the FormData
		/// fields go in by position.
		/// </summary>
		public void SendRequest()
		{
			ShipmentRecord record = new ShipmentRecord();
			CookieEntry cookie = new CookieEntry();
			ShipAddress address = new ShipAddress();
			CanadaPostAccountData account = new CanadaPostAccountData();
			switch (this.mode)
			{
				case 0:
					record.SetName(this.formData.GetStreet());
					record.SetCompany(this.formData.GetCity());
					record.SetPhone(this.formData.GetState());
					record.SetEmail(this.formData.GetPostalCode());
					record.SetAddress1(this.formData.GetCountry());
					this.rateBuilder.SetClientAccount(record);
					this.rateBuilder.IsCertify();
					break;
				case 1:
					cookie.SetName(this.formData.GetContactName());
					cookie.SetValue(this.formData.GetStreet());
					cookie.SetDomain(this.formData.GetPostalCode());
					cookie.SetCookiePath(this.formData.GetCountry());
					cookie.SetExpires(this.formData.GetPhoneNumber());
					this.shipmentQuery.SetCredentials(cookie);
					this.shipmentQuery.GetShipToCountry();
					break;
				case 2:
					address.SetCountryCode(this.formData.GetPostalCode());
					address.SetStateProvinceCode(this.formData.GetCountry());
					address.SetPostalCode(this.formData.GetPhoneNumber());
					address.SetCity(this.formData.GetStreet());
					this.rateClient.SetSettings(address);
					this.rateClient.SubmitRateRequest();
					break;
				case 3:
					account.Fu(this.formData.GetPostalCode());
					account.Fr(this.formData.GetCountry());
					account.Fq(this.formData.GetPhoneNumber());
					account.FC(this.formData.GetStreet());
					// Both details are read before SetConfig(account) runs, so the recipient
					// detail comes from the config present before this call, not from the new
					// account.
					this.quoteRequest.AddSenderDetail(this.quoteRequest.GetTickCount().FG());
					this.quoteRequest.AddRecipientDetail(this.quoteRequest.GetConfig().FG());
					this.quoteRequest.SetConfig(account);
					// Called last so that it sees the details and the new config together.
					this.quoteRequest.CheckErrors();
					break;
			}
		}

		public override void ReportError(int code, String message)
		{
			if (this.errorNotifier != null)
			{
				errorNotifier.FireError(code, message);
			}
		}

		/// <summary>
		/// Field names are checked before the mode. PostageProvider, CODType and ContractId go to a
		/// fixed component whatever the mode, and every other name goes by mode. There is no
		/// base-class fallback, unlike ProviderRouter.
		/// </summary>
		protected internal override String BuildPayload(FieldReader field)
		{
			if (field.A("PostageProvider"))
			{
				// When y() is true the stored value is returned as a decimal string; otherwise K()
				// is stored and the method ends with an empty string.
				if (field.y())
				{
					return "" + this.rateClient.GetPostageProvider();
				}
				this.rateClient.SetPostageProvider(field.K());
			}
			else
			{
				if (field.A("CODTotalAmount"))
				{
					// Only modes 0 and 3 have a CODTotalAmount value. Reads in modes 1 and 2 leave
					// the switch and return "", and writes in those modes are dropped.
					if (field.y())
					{
						switch (this.mode)
						{
							case 0:
								return this.rateBuilder.GetAlternatePassword();
							case 3:
								return this.quoteRequest.GetUsername();
						}
					}
					else
					{
						switch (this.mode)
						{
							case 0:
								// Mode 0 stores b() and mode 3 stores d(), so the two components
								// take the value in different forms.
								this.rateBuilder.CountryCodeValue(field.b());
								break;
							case 3:
								this.quoteRequest.SetCodAmount(field.d());
								break;
						}
					}
				}
				else if (field.A("CODType"))
				{
					// Goes to rateBuilder even when another mode is selected.
					if (field.y())
					{
						return "" + this.rateBuilder.GetAlternateProductId();
					}
					this.rateBuilder.ServiceName(field.K());
				}
				else if (field.A("ContractId"))
				{
					// Goes to quoteRequest in every mode, so reads and writes reach it while mode
					// 0 is active.
					if (field.y())
					{
						return this.quoteRequest.GetPassword();
					}
					this.quoteRequest.SetUsername(field.d());
				}
				else
				{
					// The mode switch has a default, so modes outside 0 to 3 resolve fields
					// through rateBuilder.
					switch (this.mode)
					{
						case 1:
							return this.shipmentQuery.Resolve(field);
						case 2:
							return this.rateClient.ProcessRequest(field);
						case 3:
							return this.quoteRequest.ProcessOption(field);
						default:
							return this.rateBuilder.GetOptionValue(field);
					}
				}
			}
			// Reached after every write branch and after a CODTotalAmount read in mode 1 or 2.
			return "";
		}
	}
}
