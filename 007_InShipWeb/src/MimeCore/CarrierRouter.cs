/*
 * Two routers offer one fixed set of get and set members and forward each call to one of four
 * provider objects, chosen by the integer mode. CarrierRouter routes to fedExRequest,
 * labelHandler, postageService and canadaPostRequest. CarrierFallbackRouter routes to
 * trackingClient, trackingService, customerHandler and trackingRequest. Each constructor builds
 * all four providers with the same owner and context, then calls Initialize, which resets the
 * options and selects mode 0. Callers choose a provider with SwitchMode, which resets every
 * provider, then set values, then call PushOptionsToProvider or StartOperation, which first copy
 * the shared FormData options into a provider-specific object. Integer codes pass through private
 * From/To tables, so callers see one code space whichever provider is active.
 */
using System; 
using MimeCore;

namespace MimeCore
{
  #region CPB1PostageProvider
  /// <summary>
  /// Mode 0 routes to fedExRequest, 1 to labelHandler, 2 to postageService and 3 to
  /// canadaPostRequest. Getters send every other mode value to fedExRequest through their default
  /// branch. Setters list case 0 explicitly, so a write in a mode with no matching case is dropped
  /// without any error.
  /// </summary>
  internal sealed class CarrierRouter : ITimeoutSettings
  { 
    /// <summary>
    /// All four providers exist for the router's whole lifetime, even the inactive ones. Switching
    /// mode resets them but never replaces them.
    /// </summary>
    private FedExShipmentRequest fedExRequest;
    private LabelHandler labelHandler;
    private PostageLabelService postageService;
    private ShipmentRequest2 canadaPostRequest;
    /// <summary>
    /// Selects the active provider. It changes only through SwitchMode and Initialize, and no range
    /// check is made on the value.
    /// </summary>
    private int mode = 0;
    private int state = 0;
    /// <summary>
    /// Set only when the constructor's owner implements IDeliveryErrorNotifier. When it is null,
    /// OnError drops the error.
    /// </summary>
    internal IDeliveryErrorNotifier ErrorListener;
    /// <summary>
    /// Read by PushOptionsToProvider. Its fields go into a different carrier object for each mode.
    /// </summary>
    private FormData options = new FormData(); 

    /// <summary>
    /// All four providers receive the same owner and context. Initialize runs last because
    /// SwitchMode calls reset methods on all of them.
    /// </summary>
    public CarrierRouter(object owner, object context) : base(context)
    {
      if (owner is IDeliveryErrorNotifier) ErrorListener = (IDeliveryErrorNotifier)owner;
      fedExRequest = new FedExShipmentRequest(owner, context);
      labelHandler = new LabelHandler(owner, context);
      postageService = new PostageLabelService(owner, context);
      canadaPostRequest = new ShipmentRequest2(owner, context);
      // An EngineException from Initialize is caught and ignored, so the object is still created.
      // Any steps of Initialize after the throw do not run.
      try
      {
        Initialize();
      }
      catch (EngineException) {}
    }

    /// <summary>
    /// SetOptions replaces the object that PushOptionsToProvider reads. Initialize calls Reset on
    /// whichever options object is held at that moment.
    /// </summary>
    public FormData GetOptions() { return options; }
    public void SetOptions(FormData value) { this.options = value; }

    /// <summary>
    /// Mode 0 and any mode outside 1–3 fall to the default branch and read from fedExRequest.
    /// </summary>
    public FirewallData GetPayload()
		{
			switch (mode)
			{
        case 1: return labelHandler.Mw();
        case 2: return postageService.Mw();
        case 3: return canadaPostRequest.Mw();
        default: return fedExRequest.Mw();
      }
    }

    /// <summary>
    /// Any mode other than 0–3 matches no case, so the payload is ignored.
    /// </summary>
    public void SetPayload(FirewallData payload)
		{
			switch (mode)
			{
        case 0: fedExRequest.Mw(payload); break;
        case 1: labelHandler.Mw(payload); break;
        case 2: postageService.Mw(payload); break;
        case 3: canadaPostRequest.Mw(payload); break;
      }
    }

    /// <summary>
    /// The provider's raw code is turned into the shared code space. For example, in mode 0 a FedEx
    /// value of 3 comes back as 12. In mode 2 a postage value of 1 comes back as 7. A raw value
    /// missing from the table gives -1.
    /// </summary>
    public int GetOperationCode()
		{
			switch (mode)
			{
        case 1: return FromUpsCode(labelHandler.GetCodAmount());
        case 2: return FromPostageCode(((LabelRequest)postageService).HasFlagBne());
        case 3: return FromCanadaPostCode(canadaPostRequest.FH());
        default: return FromFedExCode(fedExRequest.CL());
      }
    }

    /// <summary>
    /// The shared code is translated before it is stored. An unknown code, such as 10 in mode 1
    /// (ToUpsCode has no entry for 10), reaches the provider as -1 instead of being rejected.
    /// </summary>
    public void SetOperationCode(int code)
		{
			switch (mode)
			{
        case 0: fedExRequest.Cv(ToFedExCode(code)); break;
        case 1: labelHandler.GetTypeLabel(ToUpsCode(code)); break;
        case 2: postageService.SetImageType(ToPostageCode(code)); break;
        case 3: canadaPostRequest.FK(ToCanadaPostCode(code)); break;
      }
    }

    /// <summary>
    /// There is no mode 2 case, so in mode 2 the text comes from fedExRequest.
    /// </summary>
    public string GetLabelText()
		{
			switch (mode)
			{
        case 1: return labelHandler.GetShipToCountry();
        case 3: return canadaPostRequest.xL();
        default: return fedExRequest.Ob();
      }
    }

    public ObjectList GetServiceType()
		{
			switch (mode)
			{
        case 1: return ((UpsRequest)labelHandler).GetPackages();
        case 2: return ((LabelRequest)postageService).GetCertify();
        case 3: return canadaPostRequest.GetFormattedError();
        default: return ((HandlerBase)fedExRequest).FM();
      }
    }

		/// <summary>
		/// Only mode 1 has its own source. Modes 0, 2 and 3 all read from fedExRequest.
		/// </summary>
		public PostalAddress GetCarrierInfo()
		{
			if (mode == 1) return labelHandler.GetCredentials();
			return fedExRequest.GetWeightUnit();
		}

    /// <summary>
    /// Only modes 0 and 1 accept the value. In modes 2 and 3 it is dropped, even though
    /// GetCarrierInfo still returns FedEx data.
    /// </summary>
    public void SetCarrierInfo(PostalAddress info)
		{
			switch (mode)
			{
        case 0: fedExRequest.FS(info); break;
        case 1: labelHandler.Fy(info); break;
      }
    }

    public ProxyEntry GetCredentials()
		{
			switch (mode)
			{
        case 1: return labelHandler.LO();
        case 2: return postageService.LO();
        case 3: return canadaPostRequest.LO();
        default: return fedExRequest.LO();
      }
    }

    public void SetCredentials(ProxyEntry credentials)
		{
			switch (mode)
			{
        case 0: fedExRequest.Fx(credentials); break;
        case 1: labelHandler.Fx(credentials); break;
        case 2: postageService.Fx(credentials); break;
        case 3: canadaPostRequest.Fx(credentials); break;
      }
    }

    /// <summary>
    /// Mode 3 reads from the object returned by GetConfig on the ShipmentRequest3 view of
    /// canadaPostRequest. PushOptionsToProvider passes that same value back through Fy.
    /// </summary>
    public AddressData GetSender()
		{
			switch (mode)
			{
        case 1: return ((UpsRequest)labelHandler).GetShipToAddress();
        case 2: return ((LabelRequest)postageService).GetResponseText();
        case 3: return ((ShipmentRequest3)canadaPostRequest).GetConfig().FG();
        default: return fedExRequest.GetLengthUnit();
      }
    }

    public void SetSender(AddressData address)
		{
			switch (mode)
			{
        case 0: fedExRequest.Fj(address); break;
        case 1: labelHandler.SetShipToAddress(address); break;
        case 2: ((LabelRequest)postageService).SetToAddress(address); break;
        // When address.Fr() is false, the literal "CA" goes to address.Fq before the address is
        // handed on. The call is made on the caller's own object, so the caller sees any change it
        // makes.
        case 3: 
				if (!address.Fr()) address.Fq("CA");
				canadaPostRequest.Fy(address); 
				break;
      }
    }

    public Address2 GetRecipient()
		{
			switch (mode)
			{
        case 1: return labelHandler.FC();
        case 2: return ((LabelRequest)postageService).GetRequestText();
        case 3: return canadaPostRequest.GetTickCount();
        default: return ((HandlerBase)fedExRequest).Fu();
      }
    }

    public void SetRecipient(Address2 recipient)
		{
			switch (mode)
			{
        case 0: fedExRequest.FI(recipient); break;
        case 1: labelHandler.Fv(recipient); break;
        case 2: postageService.SetRecipient(recipient); break;
        case 3: canadaPostRequest.FO(recipient); break;
      }
    }

    /// <summary>
    /// In mode 3 the value comes from GetLanguage().FG() on canadaPostRequest.
    /// PushOptionsToProvider reads this same source when it refreshes FH.
    /// </summary>
    public AddressData GetReturnAddress()
		{
			switch (mode)
			{
        case 1: return ((UpsRequest)labelHandler).GetShipFromAddress();
        case 2: return ((LabelRequest)postageService).GetPostageProvider();
        case 3: return canadaPostRequest.GetLanguage().FG();
        default: return fedExRequest.GetShipTime();
      }
    }

    public void SetReturnAddress(AddressData address)
		{
			switch (mode)
			{
        case 0: fedExRequest.FT(address); break;
        case 1: labelHandler.SetShipFromAddress(address); break;
        case 2: postageService.SetFromAddress(address); break;
        // Mode 3 applies the same "CA" step as SetSender: it calls Fq on the caller's address when
        // Fr() is false, then passes the address to FH.
        case 3: 
				if (!address.Fr()) address.Fq("CA");
				canadaPostRequest.FH(address); 
				break;
      }
    }

    public Address2 GetDestination()
		{
			switch (mode)
			{
        case 1: return labelHandler.Fx();
        case 2: return ((LabelRequest)postageService).GetFlags();
        case 3: return canadaPostRequest.GetResponseText();
        default: return ((HandlerBase)fedExRequest).FO();
      }
    }

    public void SetDestination(Address2 destination)
		{
			switch (mode)
			{
        case 0: fedExRequest.Fb(destination); break;
        case 1: labelHandler.Fq(destination); break;
        case 2: postageService.SetFromName(destination); break;
        case 3: canadaPostRequest.Fv(destination); break;
      }
    }

    /// <summary>
    /// The int goes through each provider's service member. Reads use GetServiceOption,
    /// GetServiceText, GetConfig or Cn. The setter below uses SetDomesticServiceType,
    /// GetServiceLabel, GetSizeName or SetServiceType. No code translation is applied here.
    /// </summary>
    public int GetWeightOunces()
		{
			switch (mode)
			{
        case 1: return ((UpsRequest)labelHandler).GetServiceOption();
        case 2: return postageService.GetServiceText();
        case 3: return canadaPostRequest.GetConfig();
        default: return fedExRequest.Cn();
      }
    }

    public void SetWeightOunces(int value)
		{
			switch (mode)
			{
        case 0: fedExRequest.SetDomesticServiceType(value); break;
        case 1: labelHandler.GetServiceLabel(value); break;
        case 2: postageService.GetSizeName(value); break;
        case 3: canadaPostRequest.SetServiceType(value); break;
      }
    }

    /// <summary>
    /// There is no mode 3 case. In mode 3 this reads the FedEx ship date, and SetReference ignores
    /// the value.
    /// </summary>
    public string GetReference()
		{
			switch (mode)
			{
        case 1: return labelHandler.GetShipToState();
        case 2: return ((LabelRequest)postageService).HasFlagMy();
        default: return ((FedExShipRequest)fedExRequest).GetShipDate();
      }
    }

    public void SetReference(string value)
		{
			switch (mode)
			{
        case 0: ((FedExShipRequest)fedExRequest).SetShipDate(value); break;
        case 1: labelHandler.FA(value); break;
        case 2: postageService.SetShipDate(value); break;
      }
    }

    /// <summary>
    /// In modes 0 and 1 the setter calls methods named Add…, while mode 2 calls SetFlags. In mode
    /// 3, writes are dropped and reads come from fedExRequest.
    /// </summary>
    public long GetAmount()
		{
			switch (mode)
			{
        case 1: return ((UpsRequest)labelHandler).GetSpecialServices();
        case 2: return ((PostageApiClient)postageService).GetFlags();
        default: return ((FedExShipRequest)fedExRequest).GetSpecialServiceFlags();
      }
    }

    public void SetAmount(long flags)
		{
			switch (mode)
			{
        case 0: fedExRequest.AddSpecialServiceFlag(flags); break;
        case 1: labelHandler.AddSpecialService(flags); break;
        case 2: ((PostageApiClient)postageService).SetFlags(flags); break;
      }
    }

    public CertificateData GetDimensions()
		{
			switch (mode)
			{
        case 1: return labelHandler.MT();
        case 2: return postageService.MT();
        case 3: return canadaPostRequest.MT();
        default: return fedExRequest.MT();
      }
    }

    public void SetDimensions(CertificateData value)
		{
			switch (mode)
			{
        case 0: fedExRequest.Mj(value); break;
        case 1: labelHandler.Mj(value); break;
        case 2: postageService.Mj(value); break;
        case 3: canadaPostRequest.Mj(value); break;
      }
    }

    public CertificateData GetPackageSize()
		{
			switch (mode)
			{
        case 1: return labelHandler.ME();
        case 2: return postageService.ME();
        case 3: return canadaPostRequest.ME();
        default: return fedExRequest.ME();
      }
    }

    public void SetPackageSize(CertificateData value)
		{
			switch (mode)
			{
        case 0: fedExRequest.MC(value); break;
        case 1: labelHandler.MC(value); break;
        case 2: postageService.MC(value); break;
        case 3: canadaPostRequest.MC(value); break;
      }
    }

    /// <summary>
    /// This is read-only and has no matching setter. Mode 0 and any unlisted mode read
    /// fedExRequest.MA().
    /// </summary>
    public CertificateData GetPackageDetails()
		{
			switch (mode)
			{
        case 1: return labelHandler.MA();
        case 2: return postageService.MA();
        case 3: return canadaPostRequest.MA();
        default: return fedExRequest.MA();
      }
    }

		/// <summary>
		/// Only mode 1 has its own source. Every other mode returns fedExRequest.OK().
		/// </summary>
		public string GetShipDate()
		{
			if (mode == 1) return labelHandler.GetShipFromCity();
			return fedExRequest.OK();
		}

    public int GetMode()
		{
			return mode;
		}

    /// <summary>
    /// All four providers are reset before the mode changes, including the one being selected.
    /// Values set before a switch are therefore not kept. Set them after SwitchMode, not before.
    /// </summary>
    public void SwitchMode(int newMode)
		{
			fedExRequest.ResetState();
			labelHandler.Reset();
			postageService.ResetState();
			canadaPostRequest.Reset();
			mode = newMode;
		}

    /// <summary>
    /// Order matters: options are reset, then state, then SwitchMode(0) resets the providers and
    /// selects fedExRequest.
    /// </summary>
    public void Initialize()
		{
			this.options.Reset();
			state = 0;
			SwitchMode(0);
		}

    /// <summary>
    /// New holder objects are created on every call, but only the one for the current mode is
    /// filled and passed on. When the mode is outside 0–3, nothing is sent and no provider
    /// operation runs.
    /// </summary>
    public void PushOptionsToProvider()
		{
      ShipmentRecord record = new ShipmentRecord();
      CookieEntry cookie = new CookieEntry();
      ShipAddress address = new ShipAddress();
      CanadaPostAccountData account = new CanadaPostAccountData();

			switch (mode)
			{
	      // The option fields are paired by position with differently named setters. For example,
	      // GetStreet feeds SetName and GetCountry feeds SetAddress1. The record is attached
	      // before ProcessShipments runs.
	      case 0:
	        record.SetName(this.options.GetStreet());
	        record.SetCompany(this.options.GetCity());
	        record.SetPhone(this.options.GetState());
	        record.SetEmail(this.options.GetPostalCode());
	        record.SetAddress1(this.options.GetCountry());
	        fedExRequest.SetClientAccount(record);
	        fedExRequest.ProcessShipments();
	        break;
	      // The same options fill a CookieEntry. Contact name, street, postal code, country and
	      // phone go to name, value, domain, path and expires, and then FL is called.
	      case 1:
	        cookie.SetName(this.options.GetContactName());
	        cookie.SetValue(this.options.GetStreet());
	        cookie.SetDomain(this.options.GetPostalCode());
	        cookie.SetCookiePath(this.options.GetCountry());
	        cookie.SetExpires(this.options.GetPhoneNumber());
	        labelHandler.SetCredentials(cookie);
	        labelHandler.FL();
	        break;
	      // Street is copied to SetCity here. StartOperation's mode 2 branch in the fallback
	      // router does not copy it.
	      case 2:
	        address.SetCountryCode(this.options.GetPostalCode());
	        address.SetStateProvinceCode(this.options.GetCountry());
	        address.SetPostalCode(this.options.GetPhoneNumber());
	        address.SetCity(this.options.GetStreet());
	        postageService.SetSettings(address);
	        postageService.ProcessAllPackages();
	        break;
	      // These two lines read the Canada Post return-address and sender values and pass them
	      // back through FH and Fy. This is the same path SetReturnAddress and SetSender use, but
	      // without the "CA" step. After that, the account is attached and CreateShipment(0) runs.
	      case 3:
	        account.Fu(this.options.GetPostalCode());
	        account.Fr(this.options.GetCountry());
	        account.Fq(this.options.GetPhoneNumber());
	        account.FC(this.options.GetStreet());
	        canadaPostRequest.FH(canadaPostRequest.GetLanguage().FG());
	        canadaPostRequest.Fy(((ShipmentRequest3)canadaPostRequest).GetConfig().FG());
	        canadaPostRequest.SetConfig(account);
	        canadaPostRequest.CreateShipment(0);
	        break;
      }
    }

    /// <summary>
    /// FedEx raw codes 0–4 map to shared codes 4, 5, 10, 12 and 11. Note that 3 maps to 12 and 4
    /// maps to 11, not in ascending order. Anything else gives -1.
    /// </summary>
    private int FromFedExCode(int code)
		{
			switch (code)
			{
        case 0: return 4;
        case 1: return 5;
        case 2: return 10;
        case 3: return 12;
        case 4: return 11;
        default: return -1;
      }
    }

    /// <summary>
    /// This is the exact inverse of FromFedExCode. For example, shared 11 becomes 4, and
    /// FromFedExCode(4) gives 11 again.
    /// </summary>
    private int ToFedExCode(int code)
		{
			switch (code)
			{
        case 4: return 0;
        case 5: return 1;
        case 10: return 2;
        case 12: return 3;
        case 11: return 4;
        default: return -1;
      }
    }

    /// <summary>
    /// UPS raw codes 0–4 map to shared codes 2, 1, 6, 8 and 9. Raw 1 keeps its value.
    /// </summary>
    private int FromUpsCode(int code)
		{
			switch (code)
			{
        case 0: return 2;
        case 1: return 1;
        case 2: return 6;
        case 3: return 8;
        case 4: return 9;
        default: return -1;
      }
    }

    /// <summary>
    /// This is the inverse of FromUpsCode. Shared codes outside {1, 2, 6, 8, 9} give -1.
    /// </summary>
    private int ToUpsCode(int code)
		{
			switch (code)
			{
        case 2: return 0;
        case 1: return 1;
        case 6: return 2;
        case 8: return 3;
        case 9: return 4;
        default: return -1;
      }
    }

    /// <summary>
    /// Postage raw codes 0–7 map to a permutation of shared codes 0–5, 7 and 8. For example, raw 4
    /// becomes 2 and raw 7 becomes 8. Shared 6 never appears in this table.
    /// </summary>
    private int FromPostageCode(int code)
		{
			switch (code)
			{
        case 0: return 0;
        case 1: return 7;
        case 2: return 3;
        case 3: return 4;
        case 4: return 2;
        case 5: return 1;
        case 6: return 5;
        case 7: return 8;
        default: return -1;
      }
    }

    /// <summary>
    /// This is the inverse of FromPostageCode. Shared 6, or any value above 8, gives -1.
    /// </summary>
    private int ToPostageCode(int code)
		{
			switch (code)
			{
        case 0: return 0;
        case 7: return 1;
        case 3: return 2;
        case 4: return 3;
        case 2: return 4;
        case 1: return 5;
        case 5: return 6;
        case 8: return 7;
        default: return -1;
      }
    }

    /// <summary>
    /// Only shared codes 0, 4 and 8 are accepted, mapping to 0, 1 and 2. For example, shared 5
    /// gives -1.
    /// </summary>
    private int ToCanadaPostCode(int code)
		{
			switch (code)
			{
        case 0: return 0;
        case 4: return 1;
        case 8: return 2;
        default: return -1;
      }
    }

    /// <summary>
    /// This is the inverse of ToCanadaPostCode: raw 1 gives 4 and raw 2 gives 8.
    /// </summary>
    private int FromCanadaPostCode(int code)
		{
			switch (code)
			{
       case 0: return 0;
       case 1: return 4;
       case 2: return 8;
       default: return -1;
			}
    }

		/// <summary>
		/// Errors are forwarded only when an IDeliveryErrorNotifier was found at construction or
		/// assigned later. Otherwise they are dropped without notice.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (ErrorListener != null) 	{
				ErrorListener.FireError(code, message);
			}
		}

		/// <summary>
		/// Named properties are checked first and are handled the same way in every mode. Each
		/// branch tests field.A against a literal. When field.y() is true it returns a string;
		/// otherwise it passes field.K(), field.b() or field.d() to a setter and control falls
		/// through to the final empty-string return.
		/// </summary>
		protected internal override string ResolveProperty(FieldReader field)
		{
			// This always reaches postageService through its PostageApiClient view, even when
			// another mode is active. Numeric or flag values are turned into strings by
			// concatenating them with "".
			if (field.A("PostageProvider")) {
				if (field.y()) return "" + ((PostageApiClient)postageService).GetPostageProvider();
				((PostageApiClient)postageService).SetPostageProvider(field.K());
			}
			else if (field.A("CustomerId")) {
				if (field.y()) return "" + ((LabelRequest)postageService).HasFlagAud();
				postageService.GetCountryName(field.b());
			}
			else if (field.A("LabelOption")) {
				if (field.y()) return "" +	((LabelRequest)postageService).HasFlagBms();
				postageService.SetDescription(field.b());
			}
			else if (field.A("TransactionId")) {
				if (field.y()) return "" + ((LabelRequest)postageService).HasFlagMq();
				postageService.SetComment(field.b());
			}
			else if (field.A("CODTotalAmount")) {
				// The COD names are always served by fedExRequest whatever the mode. For example,
				// CODTotalAmount reads and writes the account number.
				if (field.y()) return fedExRequest.GetAccountNumber();
				fedExRequest.SetAccountNumber(field.b());
			}
			else if (field.A("CODType")) {
				if (field.y()) return "" + fedExRequest.GetDropoffType();
				fedExRequest.SetDropoffType(field.K());
			}
			else if (field.A("CODLabelFile")) {
				if (field.y()) return fedExRequest.xE();
				fedExRequest.xu(field.d());
			}
			else if (field.A("CODLabel")) {
				// This is read-only. A write is ignored and returns an empty string at once.
				if (field.y()) return fedExRequest.xM();
				return "";
			}
			else if (field.A("ContractId")) {
				// Reads return GetPassword from the PostalServiceClient view, while writes go to
				// SetUsername on canadaPostRequest.
				if (field.y()) return ((PostalServiceClient)canadaPostRequest).GetPassword();
				canadaPostRequest.SetUsername(field.d());
			}
			else if (field.A("GroupId")) {
				if (field.y()) return canadaPostRequest.Fy();
				canadaPostRequest.FI(field.d());
			}
			else if (field.A("OriginPostalCode")) {
				if (field.y()) return canadaPostRequest.FK();
				canadaPostRequest.FA(field.d());
			}
			else if (field.A("PaymentMethod")) {
				if (field.y()) return "" + canadaPostRequest.FI();
				canadaPostRequest.Fj(field.K());
			}
			else if (field.A("HoldAtLocationPhone")) {
				if (field.y()) return fedExRequest.xH();
				fedExRequest.xA(field.d());
			}
			else if (field.A("HoldAtLocationAddress1")) {
				if (field.y()) return fedExRequest.xu();
				fedExRequest.xI(field.d());
			}
			else if (field.A("HoldAtLocationAddress2")) {
				if (field.y()) return fedExRequest.xr();
				fedExRequest.xK(field.d());
			}
			else if (field.A("HoldAtLocationAddressFlags")) {
				if (field.y()) return "" + fedExRequest.xq();
				fedExRequest.xn(field.K());
			}
			else if (field.A("HoldAtLocationCity")) {
				if (field.y()) return fedExRequest.xv();
				fedExRequest.xT(field.d());
			}
			else if (field.A("HoldAtLocationCountryCode")) {
				if (field.y()) return fedExRequest.xy();
				fedExRequest.xj(field.d());
			}
			else if (field.A("HoldAtLocationState")) {
				if (field.y()) return fedExRequest.xd();
				fedExRequest.xS(field.d());
			}
			else if (field.A("HoldAtLocationZipCode")) {
				if (field.y()) return fedExRequest.xb();
				fedExRequest.xP(field.d());
			}
			else if (field.A("HoldAtLocationContactCompany")) {
				if (field.y()) return fedExRequest.xI();
				fedExRequest.xw(field.d());
			}
			else if (field.A("HoldAtLocationContactEmail")) {
				if (field.y()) return fedExRequest.xK();
				fedExRequest.xZ(field.d());
			}
			else if (field.A("HoldAtLocationContactFirstName")) {
				if (field.y()) return fedExRequest.xn();
				fedExRequest.CG(field.d());
			}
			else if (field.A("HoldAtLocationContactLastName")) {
				if (field.y()) return fedExRequest.xT();
				fedExRequest.CM(field.d());
			}
			else if (field.A("HoldAtLocationContactFax")) {
				if (field.y()) return fedExRequest.xj();
				fedExRequest.CE(field.d());
			}
			else if (field.A("HoldAtLocationContactPhone")) {
				if (field.y()) return fedExRequest.xA();
				fedExRequest.CL(field.d());
			}
			else if (field.A("HoldAtLocationContactMiddleInitial")) {
				if (field.y()) return fedExRequest.xS();
				fedExRequest.CF(field.d());
			}
			else {
				switch (mode)
				{
				case 1: return labelHandler.Resolve(field); 
				case 2: return postageService.ProcessRequest(field); 
				case 3: return canadaPostRequest.ProcessOption(field); 
				default: return fedExRequest.ReadFreightField(field); 
				}
			}
			 
			// Named-property writes end here and return an empty string.
			return "";
		}
	}
  #endregion CPB1PostageProvider

  #region TracerPostageProvider
  /// <summary>
  /// This mirrors CarrierRouter with the tracking providers. Mode 0 is trackingClient, 1
  /// trackingService, 2 customerHandler and 3 trackingRequest. Getters default to trackingClient,
  /// and setters ignore modes they don't list.
  /// </summary>
  internal sealed class CarrierFallbackRouter : ITimeoutSettings
  {
    private TrackingClient trackingClient;
    private TrackingService trackingService;
    private CustomerCarrierHandler customerHandler;
    private TrackingRequest trackingRequest;
    /// <summary>
    /// Changes only through SwitchMode or Initialize, and the value is not range-checked.
    /// </summary>
    private int mode = 0;
    private int state = 0;
    /// <summary>
    /// Set only when the owner implements IRateErrorNotifier. Otherwise OnError has nowhere to send
    /// errors.
    /// </summary>
    internal IRateErrorNotifier errorReporter;
    private FormData options = new FormData();

    public CarrierFallbackRouter(object owner, object context) : base(context)
    {
      if (owner is IRateErrorNotifier) errorReporter = (IRateErrorNotifier)owner;
      trackingClient = new TrackingClient(owner, context);
      trackingService = new TrackingService(owner, context);
      customerHandler = new CustomerCarrierHandler(owner, context);
      trackingRequest = new TrackingRequest(owner, context);
      // An EngineException from Initialize is caught and ignored, so the router is still returned.
      try
      {
        Initialize();
      }
      catch (EngineException) {}
    }

    public FormData GetOptions() { return options; }
    public void SetOptions(FormData value) { this.options = value; }

    /// <summary>
    /// Builds a new list with one RequestRecord per event, in the same order. An empty input gives
    /// an empty list, and any element that is not a TrackingEvent throws InvalidCastException at
    /// the cast.
    /// </summary>
    private ObjectList ConvertEvents (ObjectList events)
    {
      ObjectList result = new ObjectList();
      for (int i = 0; i < events.H(); i ++)
      {
        TrackingEvent trackingEvent = (TrackingEvent)events.Z(i);
        RequestRecord record = new RequestRecord();
        record.SetHost(trackingEvent.GetSite());
        record.SetQuery(trackingEvent.GetDate());
        record.SetCharset(trackingEvent.GetDescription());
        record.SetReferer(trackingEvent.GetLocation());
        record.SetPort(trackingEvent.GetRemarks());
        record.SetAccept(trackingEvent.GetSignatoryName());
        // The province value is written twice, to SetCookie and to SetBoundary.
        record.SetCookie(trackingEvent.GetProvince());
        record.SetBoundary(trackingEvent.GetProvince());
        result.Add(record);
      }
      return result;
    }


    public FirewallData GetPayload()
    {
      switch(mode)
      {
        case 1:
          return trackingService.Mw();
        case 2:
          return customerHandler.Mw();
        case 3:
          return trackingRequest.Mw();
        default:
          return trackingClient.Mw();
      }
    }

    public void SetPayload(FirewallData payload)
    {
      switch(mode)
      {
        case 0:
          trackingClient.Mw(payload); 
          break;
        case 1:
          trackingService.Mw(payload); 
          break;
        case 2:
          customerHandler.Mw(payload); 
          break;
        case 3:
          trackingRequest.Mw(payload); 
          break;
      }
    }

    /// <summary>
    /// There is no mode 2 case, so mode 2 reads trackingClient. In mode 1, a raw value of 0 becomes
    /// 17. In mode 3, a raw value of 1 becomes 20.
    /// </summary>
    public int GetOperationCode()
    {
      switch(mode)
      {
        case 1:
          return FromServiceCode(trackingService.GetBillToAddress());
        case 3:
          return FromTrackingMode(trackingRequest.GetTrackingMode());
        default:
          return FromClientCode(trackingClient.GetRequestXml());
      }
    }

    /// <summary>
    /// Mode 2 matches no case and ignores the code. An untranslatable code reaches the provider as
    /// -1. For example, 18 in mode 3 becomes -1, because ToTrackingMode has no entry for 18.
    /// </summary>
    public void SetTypeCode(int code)
    {
      switch(mode)
      {
        case 0:
          trackingClient.CountryName(ToClientCode(code));
          break;
        case 3:
          trackingRequest.SetTrackingMode(ToTrackingMode(code));
          break;
        case 1:
          trackingService.GetRegionLabel(ToServiceCode(code));
          break;
      }
    }

    /// <summary>
    /// Mode 1 has its own source. Every other mode, including 2 and 3, reads trackingClient.
    /// </summary>
    public int GetFlagValue()
    {
      if (mode == 1) return trackingService.GetShipToAddress();
      return trackingClient.GetResponseXml();
    }

    public int GetStatusValue()
    {
      if (mode == 1) return trackingService.GetCredentials();
      return trackingClient.GetShipDate();
    }

    public void SetStatusValue(int value)
    {
      switch(mode)
      {
        case 0:
          trackingClient.SetTrackDetailIndex(value);
          break;
        case 1:
          trackingService.GetTypeLabel(value);
          break;
      }
    }

    public string GetLabelText()
    {
      if (mode == 1) return trackingService.GetRawPayload();
      return trackingClient.ValidateRequest();
    }

    public string GetCredentials()
    {
      switch(mode)
      {
        case 1:
          return trackingService.GetShipToName();
        case 2:
          return customerHandler.FC();
        case 3:
          return trackingRequest.GetSignatoryName();
        default:
          return trackingClient.GetDeliverySignatureName();
      }
    }

    public string GetCarrierText()
    {
      switch(mode)
      {
        case 1:
          return trackingService.GetShipToPostalCode();
        case 3:
          return trackingRequest.GetPin();
        default:
          return trackingClient.GetTrackingNumber();
      }
    }

    public string GetRecipientText()
    {
      if (mode == 1) return trackingService.GetShipToCountry();
      return trackingClient.GetPackageWeight();
    }

    public ProxyEntry GetAddressContext()
    {
      switch(mode)
      {
        case 1:
          return trackingService.LO();
        case 2:
          return customerHandler.LO();
        case 3:
          return trackingRequest.LO();
        default:
          return trackingClient.LO();
      }
    }

    public void SetCredentials(ProxyEntry credentials)
    {
      switch(mode)
      {
        case 0:
          trackingClient.Fx(credentials);
          break;
        case 1:
          trackingService.Fx(credentials);
          break;
        case 2:
          customerHandler.Fx(credentials);
          break;
        case 3:
          trackingRequest.Fx(credentials);
          break;
      }
    }

    /// <summary>
    /// Mode 2 falls to trackingClient.
    /// </summary>
    public AddressData GetSenderAddress()
    {
      switch(mode)
      {
        case 1:
          return ((UpsRequest)trackingService).GetShipToAddress();
        case 3:
          // Mode 3 builds a new AddressData on each call, so changes to the returned object never
          // reach trackingRequest.
          AddressData address = new AddressData();
          address.Fy(trackingRequest.GetDestinationPostalCode());
          return address;
        default:
          return trackingClient.GetCurrencyCode();
      }
    }

    /// <summary>
    /// Mode 2 is ignored. Mode 3 keeps only address.FF(), which goes to SetUsername.
    /// </summary>
    public void SetSenderAddress(AddressData address)
    {
      switch(mode)
      {
        case 0:
          trackingClient.SetDestinationAddress(address);
          break;
        case 1:
          trackingService.SetShipToAddress(address);
          break;
        case 3:
          trackingRequest.SetUsername(address.FF());
          break;
      }
    }

    public AddressData GetReturnAddress()
    {
      if (mode == 1) return ((UpsRequest)trackingService).GetShipFromAddress();
      return trackingClient.GetServerUrl();
    }

    public string GetReferenceText()
    {
      switch(mode)
      {
        case 1:
          return trackingService.GetShipFromState();
        case 3:
          return trackingRequest.GetLanguage();
        default:
          return ((FedExShipRequest)trackingClient).GetShipDate();
      }
    }

    public string GetDateRangeEnd()
    {
      switch(mode)
      {
        case 3:
          return trackingRequest.GetMailingDateTo();
        case 1:
          return trackingService.GetShipFromPostalCode();
        default:
          return trackingClient.GetShipTime();
      }
    }

    /// <summary>
    /// In mode 3 the value goes to SetMailingDateTo, which GetDateRangeEnd reads back. Mode 2
    /// writes are dropped.
    /// </summary>
    public void SetReferenceText(string value)
    {
      switch(mode)
      {
        case 3:
          trackingRequest.SetMailingDateTo(value);
          break;
        case 0:
          trackingClient.SetShipDateRangeEnd(value);
          break;
        case 1:
          trackingService.SetEndDate(value);
          break;
      }
    }

    public string GetDimensionsText()
    {
      switch(mode)
      {
        case 3:
          return trackingRequest.GetMailingDateFrom();
        case 1:
          return trackingService.GetShipFromCountry();
        default:
          return trackingClient.GetLengthUnit();
      }
    }

    /// <summary>
    /// In mode 3 the value goes to SetLanguage, which GetReferenceText reads back in mode 3. The
    /// mode 3 branch of GetDimensionsText reads GetMailingDateFrom.
    /// </summary>
    public void SetDimensionsText(string value)
    {
      switch(mode)
      {
        case 3:
          trackingRequest.SetLanguage(value);
          break;
        case 0:
          trackingClient.SetShipDateRangeBegin(value);
          break;
        case 1:
          trackingService.SetBeginDate(value);
          break;
      }
    }

    public string GetPackageText()
    {
      switch(mode)
      {
        case 3:
          return trackingRequest.GetUsername();
        case 1:
          return trackingService.GetServiceOption();
        default:
          return trackingClient.GetApiVersion();
      }
    }

    /// <summary>
    /// In mode 3 the value is passed to ExecuteGet instead of a plain setter. Mode 2 writes are
    /// dropped.
    /// </summary>
    public void SetPackageText(string value)
    {
      switch(mode)
      {
        case 3:
          trackingRequest.ExecuteGet(value);
          break;
        case 0:
          trackingClient.WeightUnitCode(value);
          break;
        case 1:
          trackingService.SetShipperNumber(value);
          break;
      }
    }

    public CertificateData GetPackageDetails()
    {
      switch(mode)
      {
        case 1:
          return trackingService.MT();
        case 2:
          return customerHandler.MT();
        case 3:
          return trackingRequest.MT();
        default:
          return trackingClient.MT();
      }
    }

    public void SetPackageDetails(CertificateData value)
    {
      switch(mode)
      {
        case 0:
          trackingClient.Mj(value);
          break;
        case 1:
          trackingService.Mj(value);
          break;
        case 2:
          customerHandler.Mj(value);
          break;
        case 3:
          trackingRequest.Mj(value);
          break;
      }
    }

    public CertificateData GetShipDate()
    {
      switch(mode)
      {
        case 1:
          return trackingService.ME();
        case 2:
          return customerHandler.ME();
        case 3:
          return trackingRequest.ME();
        default:
          return trackingClient.ME();
      }
    }

    public void SetShipDate(CertificateData value)
    {
      switch(mode)
      {
        case 0:
          trackingClient.MC(value);
          break;
        case 1:
          trackingService.MC(value);
          break;
        case 2:
          customerHandler.MC(value);
          break;
        case 3:
          trackingRequest.MC(value);
          break;
      }
    }

    public CertificateData GetDimensions()
    {
      switch(mode)
      {
        case 1:
          return trackingService.MA();
        case 2:
          return customerHandler.MA();
        case 3:
          return trackingRequest.MA();
        default:
          return trackingClient.MA();
      }
    }

    public string GetServiceSummary()
    {
      if (mode == 1) return trackingService.GetSpecialServices();
      return ((FedExShipRequest)trackingClient).GetApiVersion();
    }

    /// <summary>
    /// Mode 3 is the only branch that converts its list, turning tracking events into RequestRecord
    /// items through ConvertEvents. The other modes return the provider's list directly.
    /// </summary>
    public ObjectList GetSelectionItems()
    {
      switch(mode)
      {
        case 1:
          return trackingService.GetPackages();
        case 2:
          return customerHandler.Fx();
        case 3:
          return ConvertEvents(trackingRequest.GetEvents());
        default:
          return trackingClient.IsCertify();
      }
    }

    public int GetMode()
    {
      return mode;
    }

    /// <summary>
    /// All four providers are cleared before the mode changes, and customerHandler is cleared
    /// through FL. Values should therefore be set after switching.
    /// </summary>
    public void SwitchMode(int newMode)
    {
      trackingClient.ResetRequest();
      trackingService.Reset();
      customerHandler.FL();
      trackingRequest.Reset();
      mode = newMode;
    }

    /// <summary>
    /// Same order as CarrierRouter.Initialize: options, state, then SwitchMode(0).
    /// </summary>
    public void Initialize()
		{
			options.Reset();
			state = 0;
			SwitchMode(0);
		}

		/// <summary>
		/// Same filling pattern as PushOptionsToProvider, except that value is passed to the
		/// provider's tracking call. When the mode is outside 0–3, nothing runs.
		/// </summary>
		public void StartOperation(string value)
		{
      ShipmentRecord record = new ShipmentRecord();
      CookieEntry cookie = new CookieEntry();
      ShipAddress address = new ShipAddress();
      CanadaPostAccountData account = new CanadaPostAccountData();

      switch (mode)
      {
        case 0:
          record.SetName(this.options.GetStreet());
          record.SetCompany(this.options.GetCity());
          record.SetPhone(this.options.GetState());
          record.SetEmail(this.options.GetPostalCode());
          record.SetAddress1(this.options.GetCountry());
          trackingClient.SetClientAccount(record);
          trackingClient.TrackPackage(value);
          break;
        case 1:
          cookie.SetName(this.options.GetContactName());
          cookie.SetValue(this.options.GetStreet());
          cookie.SetDomain(this.options.GetPostalCode());
          cookie.SetCookiePath(this.options.GetCountry());
          cookie.SetExpires(this.options.GetPhoneNumber());
          trackingService.SetCredentials(cookie);
          trackingService.GetServiceCode(value);
          break;
        // Unlike CarrierRouter's mode 2, street is not copied into the address. The address is
        // passed through Fr before value goes to Fv.
        case 2:
          address.SetCountryCode(this.options.GetPostalCode());
          address.SetStateProvinceCode(this.options.GetCountry());
          address.SetPostalCode(this.options.GetPhoneNumber());
          customerHandler.Fr(address);
          customerHandler.Fv(value);
          break;
        // The account is filled without FC and is attached before PrepareTrackingRequest receives
        // value.
        case 3:
          account.Fu(this.options.GetPostalCode());
          account.Fr(this.options.GetCountry());
          account.Fq(this.options.GetPhoneNumber());
          trackingRequest.SetConfig(account);
          trackingRequest.PrepareTrackingRequest(value);
          break;
      }
    }

    /// <summary>
    /// Client codes 0–16 pass through unchanged. Anything else becomes -1, which keeps them apart
    /// from the tracking codes 17–20.
    /// </summary>
    private int FromClientCode(int code)
    {
      switch (code)
      {
        case 0: return 0;
        case 1: return 1;
        case 2: return 2;
        case 3: return 3;
        case 4: return 4;
        case 5: return 5;
        case 6: return 6;
        case 7: return 7;
        case 8: return 8;
        case 9: return 9;
        case 10: return 10;
        case 11: return 11;
        case 12: return 12;
        case 13: return 13;
        case 14: return 14;
        case 15: return 15;
        case 16: return 16;
        default: return -1;
      }
    }

    private int ToClientCode(int code)
    {
      switch (code)
      {
        case 0: return 0;
        case 1: return 1;
        case 2: return 2;
        case 3: return 3;
        case 4: return 4;
        case 5: return 5;
        case 6: return 6;
        case 7: return 7;
        case 8: return 8;
        case 9: return 9;
        case 10: return 10;
        case 11: return 11;
        case 12: return 12;
        case 13: return 13;
        case 14: return 14;
        case 15: return 15;
        case 16: return 16;
        default: return -1;
      }
    }

    /// <summary>
    /// Raw modes 0, 1 and 2 map to shared codes 17, 20 and 19. Shared 18 has no entry in this
    /// table.
    /// </summary>
    private int FromTrackingMode(int code)
    {
      switch (code)
      {
        case 1: return 20;
        case 0: return 17;
        case 2: return 19;
        default: return -1;
      }
    }

    private int ToTrackingMode(int code)
    {
      switch (code)
      {
        case 20: return 1;
        case 17: return 0;
        case 19: return 2;
        default: return -1;
      }
    }

    /// <summary>
    /// Raw codes 0, 1 and 2 map to shared codes 17, 18 and 19. Shared 17 and 19 overlap with
    /// FromTrackingMode but come from different providers.
    /// </summary>
    private int FromServiceCode(int code)
    {
      switch (code)
      {
        case 0: return 17;
        case 1: return 18;
        case 2: return 19;
        default: return -1;
      }
    }

    private int ToServiceCode(int code)
    {
      switch (code)
      {
        case 17: return 0;
        case 18: return 1;
        case 19: return 2;
        default: return -1;
      }
    }
    
		/// <summary>
		/// Forwards only when errorReporter is set. Otherwise the error is dropped.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (errorReporter != null) 	{
				errorReporter.FireError(code, message);
			}
		}

    /// <summary>
    /// Unlike CarrierRouter, there are no named properties handled here, so every field goes to the
    /// current mode's provider.
    /// </summary>
    protected internal override string ResolveProperty(FieldReader field)
    {
      switch(mode)
      {
        case 1:
          return trackingService.Resolve(field);
        case 2:
          return customerHandler.j(field);
        case 3:
          return trackingRequest.ProcessOption(field);
        default:
          return trackingClient.GetOptionValue(field);
      }
    }
  }
  #endregion TracerPostageProvider

}
