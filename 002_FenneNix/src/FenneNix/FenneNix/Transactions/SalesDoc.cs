/*
 * Abstract base for sales documents that holds the header: customer, addresses, currency, terms,
 * shipping, discount, tax codes and totals. Setters only cascade while a session is present
 * (IsLoaded); then setting a reference loads the record through a service and fills related
 * fields, while without a session values are simply stored. CustomerRef is the main entry point:
 * it fills the bill and ship addresses, currency, ship method, terms, discount and tax, and the
 * setters it calls cascade in turn. It raises _setExchange so that the CurrencyRef set it makes
 * next also applies the currency's exchange rate. The chosen ship-to address is cached under a
 * per-tenant "SalesDoc" key, and GetCustomerAddressFromCache reads it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenneNix.Synchronization;
using Newtonsoft.Json;

namespace FenneNix
{
	public abstract class SalesDoc : IDoc
	{
        /// <summary>
        /// IsLoaded is true only while this is non-null, so assigning it (here or through
        /// AppSession) turns on every setter's lookups.
        /// </summary>
        private SessionInfo _session;
	    protected bool _isVatSystem;
        /// <summary>
        /// Raised by the CustomerRef setter just before it assigns CurrencyRef; the CurrencyRef
        /// setter copies the currency's rate and lowers it only when it actually loads a currency.
        /// </summary>
        private bool _setExchange;
        internal bool _useCustTaxCode;
	    private SalesTaxCalcService _taxCalService;
        /// <summary>
        /// Lookup cache for GetSalesTaxCode, grown on each miss; SetTaxCodes replaces it with the
        /// caller's list.
        /// </summary>
        protected List<SalesTaxCode> _taxCodes = new List<SalesTaxCode>();
        protected CustomerBase _customer;
        protected CompanyPrefService _prefService;
        protected List<CompanyPref> _prefs;
        internal bool _shipToHasChanged;
        /// <summary>
        /// From the DefaultShipFrom preference, 0 when unset; used as the location when the chosen
        /// ship-to has none.
        /// </summary>
        private int _defLocId;

		/// <summary>
		/// Initialize runs after _session is assigned, so its assignments already go through the
		/// loaded-mode setters; preferences are read only when a session is given.
		/// </summary>
		public SalesDoc(SessionInfo session, RecordTypeEnum tranType)
		{
			_session = session;
			TranType = tranType;
			Initialize();
		    if (_session != null)
		    {
                GetPrefs();
		    }
		}

	    /// <summary>
	    /// Initialize is not called here, so the tax info objects, addresses and tax codes stay
	    /// null until assigned.
	    /// </summary>
	    public SalesDoc()
	    {
	    }
        
		/// <summary>
		/// Because the exchange rate field starts at 0, setting it to one here with a session
		/// records 0 in _oldExchangeRate.
		/// </summary>
		internal virtual void Initialize()
		{
			FedSalesTaxInfo = new SalesTaxInfo();
			StateSalesTaxInfo = new SalesTaxInfo();
			ShipSalesTaxCode = new SalesTaxCode();
			DiscountSalesTaxCode = new SalesTaxCode();
			ExchangeRate = decimal.One;
			RecordInfo = new RecordInfoDetail();
			TermType = TermPayTypeEnum.AccountsRec;
			ShipAddress = new CustomerAddress();
			BillAddress = new CustomerAddress();
			Revision = 1;
            OrderSourceRef = new EntityRef { Id = SystemConsts.DefaultOrderSourceId, Name = "Phone/Fax/Email" };
		}

		[NCExcludeFromLoad]
		[NCExcludeFromSave]
		public virtual bool IsReadOnly { get; set; }

		/// <summary>
		/// Fetches five preferences in one call but reads three of them here. The document counts
		/// as VAT when QBVer is anything other than "US", and "US" is also the default when the
		/// preference is missing.
		/// </summary>
		protected void GetPrefs()
		{
		    _taxCalService = new SalesTaxCalcService(_session);
            _prefService = new CompanyPrefService(_session);
            _prefs = _prefService.GetPreferencesFromDB(new[] { "QBVer", "UseCustTaxCodes", "DefaultShipFrom", "SORequireApproval", "TaxRounding" });
            _isVatSystem = _prefService.GetPrefValue(_prefs, "QBVer", typeof(string), "US") != "US";
            _useCustTaxCode = _prefService.GetPrefValue(_prefs, "UseCustTaxCodes", typeof(bool), false);
            _defLocId = _prefService.GetPrefValue(_prefs, "DefaultShipFrom", typeof(int), 0);
        }

        public virtual DateTime Date { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
        [JsonIgnore]
		public SessionInfo AppSession
		{
			get { return _session; }
			set { _session = value; }
		}

		public virtual RecordInfoDetail RecordInfo { get; set; }

		public virtual int DocNo { get; set; }

		public virtual RecordTypeEnum TranType { get; set; }

		public virtual EntityRef CustomerRef
		{
			get { return _customerRef; }
			set
			{
				// A null customer only clears the reference; the addresses, currency and other
				// fields keep their values.
				if (value == null)
				{
					_customerRef = null;
					return;
				}
				var name = string.Empty;
				// Defaults are copied only with a session; without one the reference is stored as
				// given.
				if (IsLoaded)
				{
					_customer = new Customer(AppSession);
					_customer.Load(value.Id, false);
					name = _customer.FullName;
                    // Credit hold is copied only for sales orders, ship docs and customer returns.
                    if (TranType == RecordTypeEnum.SalesOrder || TranType == RecordTypeEnum.ShipDoc || TranType == RecordTypeEnum.CustomerReturn)
					{
					    OnCreditHold = ((Customer) _customer).OnCreditHold;
					}
                    // A new address object gets the customer's values, so later edits on the
                    // document do not change the loaded customer's address.
                    BillAddress = new CustomerAddress();
					ReflectionHelper.CopyCommonProperties(_customer.BillAddress, BillAddress);
					// Must be raised before CurrencyRef below so that setter takes the customer
					// currency's exchange rate.
					_setExchange = true;
					CurrencyRef = _customer.CurrencyRef;
					// ShipMethodRef is set after CurrencyRef, so its price conversion already uses
					// the customer currency's rate.
					ShipMethodRef = _customer.ShipMethodRef;
					TermRef = _customer.TermRef;
					DiscountRef = _customer.DiscountRef;
					SalesRepRef = _customer.SalesRepRef;
					ClassRef = _customer.ClassRef;
					if (_customer.FOBRef != null)
						FOB = _customer.FOBRef.Name;
					// Prefers the primary ship address and falls back to the first one.
					var shipTo = _customer.ShipAddresses.Where(s => s.IsPrimary).FirstOrDefault();
					if (shipTo == null)
					{
						shipTo = _customer.ShipAddresses.FirstOrDefault();
					}
					// The backing field is set directly, so the ShipToRef setter's address reload
					// and tax code recalculation do not run here.
					_shipToRef = new EntityRef { Id = shipTo.Id, Name = shipTo.Name };
					ShipAddress = shipTo;
					// The ship-to's own item sales tax wins; the customer's is used only when the
					// ship-to has none or Id 0.
					if (shipTo.ItemSalesTaxRef.IsNullOrZero())
					{
						ItemSalesTaxRef = _customer.ItemSalesTaxRef;
					}
					else
					{
						ItemSalesTaxRef = shipTo.ItemSalesTaxRef;
					}
					LocationRef = shipTo.LocationRef;
					if (LocationRef == null && _defLocId != 0)
					    LocationRef = new EntityRef {Id = _defLocId};

					// The same key is read by GetCustomerAddressFromCache, which checks the
					// customer and address ids before using the entry.
					var key = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.CustomerAddress, "SalesDoc");
					CacheManager.SetCache(key, shipTo, 0);
					var svc = new CustomFieldDataService(AppSession);
					// Customer custom fields are copied first, then the ship-to address's fields
					// from tblAddresses.
					CustomFields = svc.ObjectCopyCustomFields(_customer.CustomFields, CustomFields, "Customer", CustomFieldTable, false);
					CustomFields = svc.ObjectCopyCustomFields(shipTo.CustomFields, CustomFields, "tblAddresses", CustomFieldTable, false);
				}
				// The caller's EntityRef object is kept and its Name overwritten with the loaded
				// full name.
				_customerRef = value;
				if (name.Length > 0)
					_customerRef.Name = name;
			}
		}
		private EntityRef _customerRef;

		public virtual EntityRef ShipToRef
		{
			get { return _shipToRef; }
			set
			{
				var name = string.Empty;
				// Needs CustomerRef to be set, because the address is loaded by its id together
				// with the customer id.
				if (IsLoaded && value != null)
				{
					var origId = 0;
					// origId stays 0 when there was no earlier ship-to, so any new address counts
					// as changed.
					if (! _shipToRef.IsNullOrZero())
						origId = _shipToRef.Id;
					var svc = new AddressService(AppSession);
					var shipTo = (CustomerAddress)svc.Load(value.Id, CustomerRef.Id, RecordTypeEnum.Customer);
					name = shipTo.Name;
					ShipAddress = shipTo;

					var key = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.CustomerAddress, "SalesDoc");
					CacheManager.SetCache(key, shipTo, 0);
                    // Preferences, which also create _taxCalService, are fetched here when the
                    // session came through AppSession after the parameterless constructor.
                    if(_prefs == null)
                        GetPrefs();
                    ItemSalesTaxRef = shipTo.ItemSalesTaxRef;
                    var salesTaxCodeRef = shipTo.SalesTaxCodeRef;
                    // Both the shipping and the discount tax codes are worked out from the
                    // ship-to's tax code, with the current code passed in as the last argument.
                    ShipSalesTaxCode = _taxCalService.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, GetSalesTaxCode(salesTaxCodeRef), ShipSalesTaxCode);
                    DiscountSalesTaxCode = _taxCalService.GetSalesTaxCode(_isVatSystem, _useCustTaxCode, GetSalesTaxCode(salesTaxCodeRef), DiscountSalesTaxCode);
                    // Assigning these refs runs their setters, which look the codes up again
                    // through GetSalesTaxCode; a code with Id 0 gives a null ref.
                    if(ShipSalesTaxCode.Id != 0)
                        ShipSalesTaxCodeRef = new EntityRef {Id = ShipSalesTaxCode.Id, Name = ShipSalesTaxCode.Name};
                    else
					    ShipSalesTaxCodeRef = null;
					if(DiscountSalesTaxCode.Id != 0)
						DiscountSalesTaxCodeRef = new EntityRef {Id = DiscountSalesTaxCode.Id, Name = DiscountSalesTaxCode.Name};
                    else
						DiscountSalesTaxCodeRef = null;
					// The location changes only when the ship-to has one, so an existing location
					// is kept otherwise.
					if(! shipTo.LocationRef.IsNullOrZero())
                        LocationRef = shipTo.LocationRef;
                    // Example: going from ship-to 4 to 7 sets true; setting 7 again sets false.
                    _shipToHasChanged = !(origId == value.Id);
				}
				
				_shipToRef = value;

                if (name.Length > 0)
                    _shipToRef.Name = name;
			}
		}
		private EntityRef _shipToRef;

		public virtual EntityRef LocationRef
		{
			get { return _locationRef; }
			set
			{
				// Records the id it had before the latest change while loaded, e.g. 3 → 5 stores 3
				// and a later 5 → 8 stores 5. Nothing here clears it.
				if (IsLoaded && value != null && _locationRef != null)
				{
					if (value.Id != _locationRef.Id)
					{
						_oldLocId = _locationRef.Id;
					}
				}
				_locationRef = value;
			}
		}
		private EntityRef _locationRef;
        internal int? _oldLocId;

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCReadOnly]
		[NCExcludeFromImport]
		internal bool LocationIsDirty
		{
			// True once any location change has been recorded while loaded.
			get { return _oldLocId.HasValue; }
		}

		[NCExcludeFromSave]
		[NCReadOnly]
		[NCJoinFieldExtension(FieldName = "IsCreditHold", PropertyName = "CustomerRef")]
		[Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
		public virtual bool OnCreditHold { get; set; }

		public virtual CustomerAddress BillAddress { get; set; }

		public virtual CustomerAddress ShipAddress { get; set; }

		public virtual EntityRef CurrencyRef
		{
			get { return _currencyRef; }
			set
			{
				var name = string.Empty;
				if (IsLoaded)
				{
				    // A null currency resets the rate to one; a different currency id loads the
				    // currency for its name and, only when _setExchange is raised, its rate.
				    if(value == null)
				    {
				        ExchangeRate = decimal.One;
				    }
                    else if (_currencyRef == null || _currencyRef.Id != value.Id)
					{
						var curSvc = new CurrencyService(AppSession);
						var curr = curSvc.Load(value.Id);
						name = curr.Name;
					    if (_setExchange)
					    {
					        ExchangeRate = curr.ExchangeRate;
					        _setExchange = false;
					    }
					}
				}
				_currencyRef = value;
				if (_currencyRef != null && name.Length > 0)
					_currencyRef.Name = name;
			}
		}
		private EntityRef _currencyRef;

        /// <summary>
        /// Holds the rate from before the latest change made while loaded; null until one happens.
        /// </summary>
        internal decimal? _oldExchangeRate;
		public virtual decimal ExchangeRate
		{
			get { return _exchangeRate; }
			set
			{
				if (IsLoaded && value != _exchangeRate)
				{
					_oldExchangeRate = _exchangeRate;
				}
				_exchangeRate = value;
			}
		}
		private decimal _exchangeRate;

		public virtual EntityRef TermRef
		{
			get { return _termsRef; }
			set
			{
				var name = string.Empty;
				if (IsLoaded)
				{
				    // The term type follows the loaded term's pay type; a null term falls back to
				    // accounts receivable.
				    if(value == null)
				    {
				        TermType = TermPayTypeEnum.AccountsRec;
				    }
                    else if (_termsRef == null || (_termsRef != null && value.Id != _termsRef.Id))
					{
						var termSvc = new TermService(AppSession);
						var term = termSvc.Load(value.Id);
						name = term.Name;
						TermType = term.PayType;
					}
				}
				_termsRef = value;
				if (name.Length > 0)
					_termsRef.Name = name;
			}
		}
		private EntityRef _termsRef;

		[NCExcludeFromSave]
		[NCJoinFieldExtension(FieldName = "TermType", PropertyName = "TermRef")]
		[NCReadOnly]
		[NCExcludeFromImport]
		public TermPayTypeEnum TermType { get; set; }

		public virtual EntityRef SalesRepRef { get; set; }

		public virtual EntityRef ClassRef { get; set; }

		public virtual string CustomerPO { get; set; }

		public virtual string FOB { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual LinkedDocInfo LinkedDocRef { get; set; }

		[NCExcludeFromLayout]
		public virtual SalesTaxInfo FedSalesTaxInfo { get; internal set; }

		[NCExcludeFromLayout]
		public virtual SalesTaxInfo StateSalesTaxInfo { get; internal set; }

		public virtual EntityRef ItemSalesTaxRef
		{
			get { return _itemSalesTaxRef; }
			set
			{
				var name = string.Empty;
				// The old reference's name is the starting name, so re-setting the same id keeps
				// it without a lookup.
				if (_itemSalesTaxRef != null)
					name = _itemSalesTaxRef.Name;
				if (IsLoaded)
				{
				    // A null reference zeroes the rate; a new id loads its name and tax rate.
				    if(value == null)
				    {
				        ItemSalesTaxRate = decimal.Zero;
				    }
                    else if (_itemSalesTaxRef == null || value.Id != _itemSalesTaxRef.Id)
					{
						var ItemSalesTaxSvc = new ItemSalesTaxService(AppSession);
						var ItemSalesTax = ItemSalesTaxSvc.Load(value.Id);
						name = ItemSalesTax.Name;
						ItemSalesTaxRate = ItemSalesTax.TaxRate;
					}
				}
				_itemSalesTaxRef = value;
                if(name.Length > 0 && _itemSalesTaxRef != null)
                    _itemSalesTaxRef.Name = name;
			}
		}
		private EntityRef _itemSalesTaxRef;

		[UIHint("Percent")]
		public virtual decimal ItemSalesTaxRate { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCReadOnly]
		[NCExcludeFromImport]
		[Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [UIHint("Amount")]
		public virtual decimal TaxAmount
		{
			// Always the sum of the federal and state amounts; the setter exists but discards the
			// value.
			get { return FedSalesTaxInfo.TaxAmount + StateSalesTaxInfo.TaxAmount;  }
            protected set { }
		}

		public virtual EntityRef ShipMethodRef
		{
			get { return _shipMethodRef; }
			set
			{
				var name = string.Empty;
				if (_shipMethodRef != null)
					name = _shipMethodRef.Name;
				if (IsLoaded)
				{
				    // Clearing the ship method zeroes the shipping charge and its tax code.
				    if(value == null)
				    {
				        ShipSalesTaxCode = new SalesTaxCode();
				        ShipSalesTaxCodeRef = null;
                        ShipAmount = decimal.Zero;
				    }
                    else if(_shipMethodRef == null ||  value.Id !=  _shipMethodRef.Id)
					{
						var shipMethodSvc = new ShipMethodService(_session);
						var shipMethod = shipMethodSvc.Load(value.Id);
						name = shipMethod.Name;
						// The ship method's price is converted with the current ExchangeRate, so
						// set the currency first.
						ShipAmount = ConversionsHelper.GetDisplayFX(shipMethod.Price, ExchangeRate);
					    if (shipMethod.ItemRef != null)
					    {
					        // The shipping tax code comes from the ship method's linked item; with
					        // no linked item it is cleared.
					        ItemBuyOrSell nonPart = new NonPartItem(_session);
                            nonPart.Load(shipMethod.ItemRef.Id);
                            ShipSalesTaxCodeRef = nonPart.SalesTaxCodeRef;
					    }
					    else
					    {
					        ShipSalesTaxCodeRef = null;
					    }

					}
				}
				_shipMethodRef = value;
				if (name.Length > 0 && _shipMethodRef != null)
					_shipMethodRef.Name = name;
			}
		}
		private EntityRef _shipMethodRef;

		[UIHint("Amount")]
		public virtual decimal ShipAmount { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual SalesTaxCode ShipSalesTaxCode { get; internal set; }

		public virtual EntityRef ShipSalesTaxCodeRef
		{
			get { return _shipSalesTaxCodeRef; }
			set
			{
				var name = string.Empty;
				if (_shipSalesTaxCodeRef != null)
					name = _shipSalesTaxCodeRef.Name;

				if (IsLoaded)
				{
				    if(value == null)
				    {
				        ShipSalesTaxCode = new SalesTaxCode();
				    }
                    else if (_shipSalesTaxCodeRef == null || _shipSalesTaxCodeRef.Id != value.Id)
			        {
					    // A new id loads the code to take its name; the lookup after this runs on
					    // every loaded set and is then answered from _taxCodes. A null value
					    // yields an empty SalesTaxCode.
					    ShipSalesTaxCode = GetSalesTaxCode(new EntityRef{ Id= value.Id });
                        name = ShipSalesTaxCode.Name;
				    }
			        ShipSalesTaxCode = GetSalesTaxCode(value);
				}
				_shipSalesTaxCodeRef = value;
				if (_shipSalesTaxCodeRef != null && !string.IsNullOrEmpty(name) && _shipSalesTaxCodeRef != null)
					_shipSalesTaxCodeRef.Name = name;
			}
		}
		private EntityRef _shipSalesTaxCodeRef;

		[NCExcludeFromLayout]
		public virtual bool DiscountIsByAmount { get; set; }

		public virtual EntityRef DiscountRef
		{
			get { return _discountRef; }
			set
			{
				var name = string.Empty;
				if (_discountRef != null)
					name = _discountRef.Name;
				if (IsLoaded)
				{
				    // Clearing the discount zeroes rate and amount and drops its tax code.
				    if(value == null)
				    {
				        DiscountSalesTaxCode = new SalesTaxCode();
                        DiscountRate = decimal.Zero;
                        DiscountAmount = decimal.Zero;
				        DiscountSalesTaxCodeRef = null;
				    }
                    else if (_discountRef == null || _discountRef.Id != value.Id)
					{
						var discountSvc = new DiscountService(AppSession);
						var discount = discountSvc.Load(value.Id);
						name = discount.Name;
						// Only the rate is loaded; DiscountAmount changes when CalculateDiscount
						// runs.
						DiscountRate = discount.Rate;
                        DiscountSalesTaxCodeRef = discount.SalesTaxCodeRef;
					}
				}
				_discountRef = value;
				if (name.Length > 0 && _discountRef != null)
					_discountRef.Name = name;
			}
		}
		private EntityRef _discountRef;

		[UIHint("NegativeAmount")]
        [Range(0.0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType=typeof(FenneNix.Resources.ValidationErrors))]
		public virtual decimal DiscountAmount
		{
		    get { return _discountAmount; }
            set { _discountAmount = value; }
		}
		private decimal _discountAmount;

	    /// <summary>
	    /// Amount = SubTotalAmount × DiscountRate unless the discount is by amount, e.g. 200 × 0.05
	    /// = 10; by-amount discounts are left unchanged.
	    /// </summary>
	    public void CalculateDiscount()
	    {
	        if (!DiscountIsByAmount)
	            _discountAmount = SubTotalAmount * DiscountRate;
	    }

	    [Range(0, 100, ErrorMessageResourceName = "Range", ErrorMessageResourceType=typeof(FenneNix.Resources.ValidationErrors))]
		[NCExcludeFromSave]
		[NCReadOnly]
		[NCExcludeFromLoad]
		[UIHint("Percent")]
		public virtual decimal DiscountRate
		{
			get { return _discountRate; }
            set { _discountRate = value; }
		}
		private decimal _discountRate;

		public virtual EntityRef DiscountSalesTaxCodeRef
		{
			get { return _discountSalesTaxCodeRef; }
			set
			{
				var name = string.Empty;
				if (_discountSalesTaxCodeRef != null)
						name = _discountSalesTaxCodeRef.Name;
				if (IsLoaded)
				{
				    if(value == null)
				    {
				        DiscountSalesTaxCode = new SalesTaxCode();
				    }
                    else if (_discountSalesTaxCodeRef == null || _discountSalesTaxCodeRef.Id != value.Id)
					{
						// Same pattern as the shipping code: a new id loads the name, and the
						// following lookup, made on every loaded set, comes from _taxCodes.
						DiscountSalesTaxCode = GetSalesTaxCode( new EntityRef{ Id = value.Id } );
						name = DiscountSalesTaxCode.Name;
				    }
				    DiscountSalesTaxCode = GetSalesTaxCode(value);
				}
				_discountSalesTaxCodeRef = value;
				if (!string.IsNullOrEmpty(name) && _discountSalesTaxCodeRef != null)
					_discountSalesTaxCodeRef.Name = name;
			}
		}
		private EntityRef _discountSalesTaxCodeRef;

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual SalesTaxCode DiscountSalesTaxCode { get; set; }

		[NCReadOnly]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
		[NCExcludeFromImport]
        [NCJoinField(TableName = "OrderSource", ForeignKey = "OrderSourceId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.OrderSource)]
        public virtual EntityRef OrderSourceRef { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
		[UIHint("Amount")]
		public virtual decimal SubTotalAmount
		{
			get { return _subTotalAmount; }
			set
			{
				// Without a session the rate is derived from the stored amount, e.g. 15 / 300 =
				// 0.05; a zero subtotal skips this, avoiding division by zero.
				_subTotalAmount = value;
				if(!IsLoaded && _subTotalAmount != decimal.Zero)
				    _discountRate = _discountAmount / _subTotalAmount;
			}
		}

		private decimal _subTotalAmount;

		[UIHint("Amount")]
		[NCExcludeFromImport]
		[NCReadOnly]
		public virtual decimal TotalAmount
		{
			// Example: 100 + 8 tax + 10 ship − 5 discount = 113; the setter inverts it, 113 + 5 −
			// 8 − 10 = 100, through SubTotalAmount's setter.
			get { return SubTotalAmount + TaxAmount + ShipAmount - DiscountAmount; }
			set { SubTotalAmount = value + DiscountAmount - TaxAmount - ShipAmount; }
		}

		public virtual string Memo { get; set; }

		public virtual string InternalNotes { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
		[NCExcludeFromLayout]
		[NCExcludeFromRole]
		public bool IsNew { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		[NCExcludeFromRole]
		public bool IsLoaded
		{
			get
			{
				// Only says a session is attached, not that the record was read from storage.
				if (_session != null)
					return true;
				return false;
			}
		}

		public List<CustomFieldData> CustomFields { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public virtual string CustomFieldTable { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual EntityRef StatusRef { get; set; }

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public virtual  StatusTypeEnum StatusType { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public virtual decimal TotalWeight { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual bool CanProcess
		{
			get { return true; }
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual bool CanChangeStatus
		{
			get { return true; }
		}

		public virtual EntityRef ContactRef { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public virtual bool ReloadItems {
			get { return false; }
		}

		[Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
		public virtual short Revision { get; set; }

		/// <summary>
		/// Writes the document's addresses back to the customer record when each address is marked
		/// for it, then queues the customer for sync if anything was saved and it is not a lead.
		/// </summary>
		public void SaveAddressToCustomer()
		{
			var svc = new CustomerOrLeadService(AppSession);
			var cust = svc.Load(CustomerRef.Id);

			var didSave = false;
			if (BillAddress.UpdateCustomerRecord && BillAddress != null)
			{
				// The bill address is copied onto the loaded customer, which is saved at once.
				ReflectionHelper.CopyCommonProperties(BillAddress, cust.BillAddress);
				svc.Save(cust);
				didSave = true;
			}
			if(ShipAddress.UpdateCustomerRecord)
			{
				var addrSvc = new CustomerAddressService(AppSession);
				// The ship address update needs a customer, a ship address and a ship-to
				// reference; otherwise nothing is saved for it.
				if (CustomerRef != null && ShipAddress != null && ShipToRef != null)
				{
					var addr = addrSvc.Load(CustomerRef.Id, ShipToRef.Id);
					addrSvc.DB = null;
					// Name, primary flag and id are kept before the copy and put back after it, so
					// the document's address values cannot rename, re-rank or redirect the stored
					// address.
					var pri = addr.IsPrimary;
					var id = addr.Id;
					var name = addr.Name;
					didSave = true;
					ReflectionHelper.CopyCommonProperties(ShipAddress, addr);
					addr.Name = name;
					addr.IsPrimary = pri;
					addr.Id = id;
					addr.CustomerRef = CustomerRef;
					addrSvc.Save(addr);
				}
			}

			if (didSave && !cust.IsLead)
			{
				var syncQSvc = new SyncQueueService(AppSession);
				syncQSvc.AddToSyncQ(RecordTypeEnum.Customer, cust.Id, cust);
			}
		}

		/// <summary>
		/// A null reference or Id 0 gives an empty code. Otherwise _taxCodes is searched; on a miss
		/// the codes for that id are fetched, appended and searched again. The result can be null
		/// if the service returns no code with that id.
		/// </summary>
		internal SalesTaxCode GetSalesTaxCode(EntityRef salesTaxCodeRef)
		{
            if (salesTaxCodeRef == null || salesTaxCodeRef.Id == 0)
                return new SalesTaxCode();

		    var codes = _taxCodes.Where(s => s.Id == salesTaxCodeRef.Id);

		    if (codes.Count() == 0)
		    {
		        if (_taxCalService == null)
		            _taxCalService = new SalesTaxCalcService(AppSession);
                _taxCodes.AddRange(_taxCalService.GetSalesTaxCodes(salesTaxCodeRef.Id.ToString()));
		        return _taxCodes.Where(s => s.Id == salesTaxCodeRef.Id).FirstOrDefault();
		    }
            return codes.FirstOrDefault();
		}

		protected void SetTaxCodes(List<SalesTaxCode> codes)
		{
			// The list is taken as is, so later misses in GetSalesTaxCode add to the caller's
			// list.
			_taxCodes = codes;
		}
		/// <summary>
		/// Uses the cached ship-to only when it belongs to the same customer and address ids;
		/// otherwise loads it through the given connection.
		/// </summary>
		protected CustomerAddress GetCustomerAddressFromCache(int customerId, int addressId, DBConn db)
		{
			var shipTo = (CustomerAddress)CacheManager.GetCache(CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.CustomerAddress, "SalesDoc"));
			if (shipTo == null || ((shipTo.CustomerRef.Id != customerId) || (shipTo.Id != addressId)))
			{
				var svc = new AddressService(AppSession) {DB = db};
				shipTo = (CustomerAddress) svc.Load(addressId, customerId, RecordTypeEnum.Customer);
			}
			return shipTo;
		}
	}
}
