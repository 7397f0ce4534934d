/*
 * Estimates shipping charges for a sales document by asking a USPS, FedEx or UPS rate component
 * for quotes and turning each returned service into a detail row. The SalesDoc constructor fills
 * the origin, destination, package size, weight and carrier account from the database. Callers may
 * then change those properties and call CalculateRate, which picks the carrier routine from the
 * account's carrier id. Each carrier routine configures its component, passes addresses and
 * packages through SetGenericData, normalizes service names with FixServiceDescription and
 * converts amounts by the document exchange rate. Finally, AssignShipMethods links the rows to the
 * ship methods, markups and prices stored for the destination country.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using FenneNix.Resources;
using nsoftware.InShip;

namespace FenneNix
{
    public class ShippingRateEstimator
    {
        #region Private Vars
            /// <summary>
            /// Session taken from the document in SetDetails. The carrier routines and
            /// AssignShipMethods open their database contexts and preference services from it, so
            /// it must be set before CalculateRate runs.
            /// </summary>
            SessionInfo _session;
            /// <summary>
            /// Source document; supplies addresses, weight and the exchange rate used to convert
            /// every returned charge.
            /// </summary>
            SalesDoc _doc;
        #endregion
        /// <summary>
        /// Carrier account whose credentials, carrier id and allowed service list drive
        /// CalculateRate. It stays null when no active default account exists, and CalculateRate
        /// dereferences it without a check.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public ShippingCarrierAccount shippingCarrierAccount { get; set; }

        #region Constructor       

        /// <summary>
        /// Leaves the document, session and carrier account unset and only creates an empty detail
        /// list.
        /// </summary>
        public ShippingRateEstimator()
        {
            Details = new List<ShippingRatesEstimatorDetail>();
        }        
        /// <summary>
        /// Loads all starting values for the given document right away, so the estimator is ready
        /// to calculate once a carrier account is present.
        /// </summary>
        public ShippingRateEstimator(SalesDoc SO)
        {
            this._doc = SO;
            SetDetails();
        }

        /// <summary>
        /// Uses one database context for every lookup and closes it in the finally block even when
        /// a load throws. The order matters: the country fallbacks run before the country-code
        /// normalization, and the default package type is applied last. Its dimensions and weight
        /// therefore replace both the placeholders of 1 and the document's total weight.
        /// </summary>
        private void SetDetails()
        {
            _session = _doc.AppSession;
            DBConn db = _session.GetDBContext();
            try
            {
                //Get Preferences
                var prefService = new CompanyPrefService(_session);
                prefService.DB = db;
                // Only the "QBVer" preference is read here; it is the last fallback for the origin
                // country further down.
                Prefs = prefService.GetPreferencesFromDB(new string[] { "QBVer" });

                Details = new List<ShippingRatesEstimatorDetail>();
                // Placeholder values of 1 keep every dimension, weight and package count positive
                // when nothing better is found.
                Height = 1;
                Width = 1;
                Length = 1;
                Weight = 1;
                NumPackages = 1;
                WeightMeasure = "LBS";
                DocNo = _doc.DocNo;
                DocType = _doc.TranType;
                // A document without a shipping tax code gets 0.
                ShipSalesTaxCodeRef = _doc.ShipSalesTaxCodeRef!=null? _doc.ShipSalesTaxCodeRef.Id : 0;
                ShipMethodRef = _doc.ShipMethodRef;
                Amount = _doc.ShipAmount;

                var cas = new ShippingCarrierAccountService(_session);
                cas.DB = db;
                // Takes the first active default account; with none, shippingCarrierAccount stays
                // null.
                var objActiveDefaultShippingCarrierAccount = db.ExecScalar("select top 1 ID from ShippingCarrierAccount where IsActive=1 and IsDefault=1 ");
                if (objActiveDefaultShippingCarrierAccount != null)
                {
                    this.shippingCarrierAccount = cas.Load(Convert.ToInt32(objActiveDefaultShippingCarrierAccount));
                }

                string countryCode;
                // The origin comes from the document's location. An Id of 0 is treated like no
                // location, which leaves the From fields null.
                if (_doc.LocationRef != null && _doc.LocationRef.Id != 0)
                {
                    LocationService locationService = new LocationService(_session);
                    var fromLocation = locationService.Load(_doc.LocationRef.Id);
                    locationService.DB = db;
                    FromState = fromLocation.State;
                    FromZip = fromLocation.Zip;
                    FromCountry = fromLocation.Country;
                    fromLocation = null;
                }
                // The destination is the customer's ship-to address, loaded together with the
                // customer id.
                if (_doc.ShipToRef != null && _doc.ShipToRef.Id != 0)
                {
                    var adService = new AddressService(_session) {DB = db};
                    var toAddress = adService.Load(_doc.ShipToRef.Id, _doc.CustomerRef.Id, RecordTypeEnum.Customer);
                    ToState = toAddress.State;
                    ToZip = toAddress.Zip;
                    ToCountry = toAddress.Country;
                    toAddress = null;
                }
                // Only sales orders and quotes supply a total weight here; other types keep the
                // placeholder of 1.
                if (_doc.TranType == RecordTypeEnum.SalesOrder || _doc.TranType == RecordTypeEnum.Quote)
                {
                    Weight = _doc.TotalWeight;
                }
                // A zero total weight is raised back to 1 so the carrier request never sends a
                // zero weight.
                if (Weight == 0)
                {
                    Weight = 1;
                }
                // Fallback chain for the origin country: the location, then the company record,
                // then the "QBVer" preference with "US" as its default.
                if (FromCountry == null || FromCountry == "")
                {
                    CompanyService cs = new CompanyService(_session) {DB = db};
                    var company = cs.Load(SystemConsts.CompanyId);
                    FromCountry = company.Country;
                    if (FromCountry == "")
                    {
                        //Get from Prefs
                        FromCountry = prefService.GetPrefValue(Prefs, "QBVer", typeof(string), "US");
                    }
                }
                // With no destination country, the shipment is treated as domestic to the origin
                // country.
                if (ToCountry == null || ToCountry == "")
                {
                    ToCountry = FromCountry;
                }
                countryCode = "";
                // Normalizes the name to the code used by the estimator. "USA" becomes "US", then
                // tblCountry is searched first for a row already holding that code and, when none
                // matches, by country name. The result of the last lookup made replaces
                // FromCountry.
                if (FromCountry != null && FromCountry != "")
                {
                    FromCountry = FromCountry.Replace("USA", "US");
                    countryCode = db.ExecScalarString("select top 1 ShippingRatesEstimatorCountryCode from tblCountry where ShippingRatesEstimatorCountryCode=" + DBFunc.FixString(FromCountry));
                    if (countryCode == "")
                    {
                        countryCode = db.ExecScalarString("select top 1 ShippingRatesEstimatorCountryCode from tblCountry where country=" + DBFunc.FixString(FromCountry));
                    }
                    FromCountry = countryCode;
                }
                // Same two-step lookup as for the origin country, applied to the destination.
                if (ToCountry != null && ToCountry != "" )
                {
                    ToCountry = ToCountry.Replace("USA", "US");
                    countryCode = db.ExecScalarString("select top 1 ShippingRatesEstimatorCountryCode from tblCountry where ShippingRatesEstimatorCountryCode=" + DBFunc.FixString(ToCountry));
                    if (countryCode == "")
                    {
                        countryCode = db.ExecScalarString("select top 1 ShippingRatesEstimatorCountryCode from tblCountry where country=" + DBFunc.FixString(ToCountry));
                    }
                    ToCountry = countryCode;
                }
                // Origins in the US or Canada use pounds; any other non-empty origin uses
                // kilograms. An empty origin keeps the "LBS" default.
                if (FromCountry != null && FromCountry != "")
                {
                    if (FromCountry != "US" && FromCountry != "CA" && FromCountry != "")
                    {
                        WeightMeasure = "KGS";
                    }
                    else
                    {
                        WeightMeasure = "LBS";
                    }
                }
                var pt = new PackageTypeService(_session) {DB = db};
                var pkg = pt.GetDefaultPackage();
                // An Id of 0 or less means there is no default package type. Otherwise its
                // dimensions and weight win, each falling back to 1 when the package leaves it
                // null.
                if(pkg.Id>0)
                {
                    PackageTypeRef = new EntityRef() {Id = pkg.Id};
                    Width = pkg.Width ?? 1;
                    Height = pkg.Height ?? 1;
                    Length = pkg.Length ?? 1;
                    Weight = pkg.Weight ?? 1;
                }                
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }
        #endregion

        #region Reload from UI
        /// <summary>
        /// Entry point after the user edits the values. When objPackages is given, SetGenericData
        /// does not build packages from Length, Width, Height, Weight and NumPackages. Details is
        /// not cleared here, so repeated calls append further rows.
        /// </summary>
        public void CalculateRate(object objPackages = null)
        {
            // DeliveryServices holds comma-separated service ids, for example "4,7", which are
            // turned into the names the carrier routines compare against. A non-numeric entry
            // makes int.Parse throw before the try block is reached.
            if (!string.IsNullOrEmpty(shippingCarrierAccount.DeliveryServices))
            {
                var carrierServicesService=new ShippingCarrierEstimatorServicesService(_session);
                shippingCarrierAccount.DeliveryServicesNames = carrierServicesService.GetCarrierServicesNames(
                    shippingCarrierAccount.DeliveryServices.Split(',').Select(int.Parse).ToList());
            }
            try
            {
                // The carrier id selects the routine; an id matching none of the three cases
                // leaves Details unchanged.
                switch ((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id)
                {
                    case ShippingCarrierType.AO_USPS:
                        CalculatePostalRates(objPackages);
                        break;
                    case ShippingCarrierType.AO_Fedex:
                        CalculateFedExRates(objPackages);
                        break;
                    case ShippingCarrierType.AO_UPS:
                        CalculateUPSRates(objPackages);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Wraps the failure with the carrier name, giving the ErrorGetting text, then the
                // carrier name, then " : " and the original message, and keeps the original
                // exception as the inner one. Without a carrier name, the exception is rethrown.
                if (shippingCarrierAccount != null && shippingCarrierAccount.ShippingCarrierRef != null && !string.IsNullOrEmpty(shippingCarrierAccount.ShippingCarrierRef.Name))
                {
                    throw new Exception(string.Format("{0} {2} : {1}", ValidationErrors.ErrorGetting, ex.Message, shippingCarrierAccount.ShippingCarrierRef.Name), ex);
                }
                else
                {
                    throw ex;
                }
            }
        }
        #endregion

        #region Postal Rates

        /// <summary>
        /// Requests USPS rates and adds one detail per kept service, with an empty transit time and
        /// the list charge used for both rate columns.
        /// </summary>
        private void CalculatePostalRates(Object objPackages)
        {
            Uspsrates rates=new Uspsrates();
            rates.RuntimeLicense = Properties.Settings.Default.NsoftRTL;
            rates.Config("SSLEnabledProtocols=4032");
            CompanyPrefService prefService = new CompanyPrefService(_session);
            // Replaces Prefs with just the USPS server preference; the coded default server is
            // used when it is not set.
            Prefs = prefService.GetPreferencesFromDB(new string[] { "USPSAPIServer" });
            
            rates.Reset();
            rates.USPSAccount.Server = prefService.GetPrefValue(Prefs, "USPSAPIServer", typeof(string), "http://production.shippingapis.com/ShippingAPI.dll");
            rates.USPSAccount.UserId = shippingCarrierAccount.Username;
            rates.USPSAccount.Password = shippingCarrierAccount.Password;

            // For USPS, SetGenericData sends only zip codes, plus a country for non-US
            // destinations.
            SetGenericData(rates, objPackages, 1);
            
            rates.GetRates();

            // For USPS the raw response is stored in LastWarning, while FedEx and UPS store the
            // component's warning there.
            LastRawRequest = rates.Config("FullRequest");
            LastWarning = rates.Config("RawResponse");
            string serviceTypeDescription;
            // Counter appended to the account name to make Identifier unique within this call; an
            // account named "Main" gives "Main1", "Main2" and so on.
            int i = 1;
            foreach (ServiceDetail serviceDetail in rates.Services)
            {
                serviceTypeDescription = FixServiceDescription(serviceDetail.ServiceTypeDescription);
                // An empty service list keeps every service. Otherwise only services whose
                // normalized name appears in DeliveryServicesNames are kept.
                if (shippingCarrierAccount.DeliveryServices == "" || shippingCarrierAccount.DeliveryServicesNames.Contains(serviceTypeDescription))
                {
                    ShippingRatesEstimatorDetail detail = new ShippingRatesEstimatorDetail();
                    detail.ServiceDeliveryDateOrTransitDays="";
                    detail.ServiceTypeDescription = serviceTypeDescription;
                    detail.ShippingRatesEstimatorDetailLogo = "~/Content/images/usps_list_logo.jpg";
                    detail.Identifier = shippingCarrierAccount.Name + i++;
                    // With several packages and no package list, SetGenericData sent a single
                    // package of Weight / NumPackages, so the charge is multiplied back. For
                    // example, 3 packages at 8.50 give 25.50.
                    if ((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id == ShippingCarrierType.AO_USPS && NumPackages > 1 && objPackages == null)
                    {
                        //Need to multiply because USPS return only totals in Express Mail
                        detail.PublishedListRate =ConversionsHelper.GetDisplayAmount(_doc.ExchangeRate, decimal.Parse(serviceDetail.ListNetCharge) * NumPackages, 1).ToString();
                        detail.AccountNegotiatedRate = ConversionsHelper.GetDisplayAmount(_doc.ExchangeRate, decimal.Parse(serviceDetail.ListNetCharge) * NumPackages, 1).ToString();
                    }
                    else
                    {
                        detail.PublishedListRate = ConversionsHelper.GetDisplayAmount(_doc.ExchangeRate, decimal.Parse(serviceDetail.ListNetCharge), 1).ToString();
                        detail.AccountNegotiatedRate = ConversionsHelper.GetDisplayAmount(_doc.ExchangeRate, decimal.Parse(serviceDetail.ListNetCharge), 1).ToString();
                    }
                    // A non-1 exchange rate triggers a further conversion of both amounts with the
                    // arguments swapped; FedEx and UPS apply only this second step.
                    if (_doc.ExchangeRate != 1)
                    {
                        detail.PublishedListRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.PublishedListRate), _doc.ExchangeRate).ToString();
                        detail.AccountNegotiatedRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.AccountNegotiatedRate), _doc.ExchangeRate).ToString();
                    }
                    Details.Add(detail);
                }
            }
            AssignShipMethods();
        }

        /// <summary>
        /// Runs the linked-methods stored procedure for the destination country. Each row's assign
        /// flag, markup percentage, ship method and price are copied onto the first detail whose
        /// description equals the row's ServiceName. Details with no matching row keep their
        /// defaults, and when several rows name the same service the last one wins.
        /// </summary>
        private void AssignShipMethods()
        {
            DBConn db= _session.GetDBContext();
            // Disposing the connection after reading releases the context opened just above.
            using (db.Connection)
            {
                using (SqlDataReader rdr = db.ExecReader("exec sp_ShippingEstLinkedMethods " + DBFunc.FixString(ToCountry)))
                {
                    while (rdr.Read())
                    {
                        foreach (ShippingRatesEstimatorDetail detail in Details)
                        {
                            if (DBFunc.DBStringValue(rdr, "ServiceName", "") == detail.ServiceTypeDescription)
                            {
                                detail.AssignRateToDoc = DBFunc.DBBoolValue(rdr, "ShippingEstimatorAssignRateToDoc", false);
                                detail.MarkupPercentage = DBFunc.DBDecimalValue(rdr, "ShippingEstimatorMarkup", 0);
                                detail.ShipMethodRef = new EntityRef
                                    {
                                        Id = DBFunc.DBInt32Value(rdr, "NCShipMethodID", 0),
                                        Name = DBFunc.DBStringValue(rdr, "ShipMethod", "")
                                    };
                                detail.ShipMethodRate = Convert.ToDecimal(DBFunc.Nlz(rdr["Price"], 0));
                                break;
                            }
                        }
                    }
                }    
            }
            
        }

        #endregion

        #region FedEx Rates
        /// <summary>
        /// Requests FedEx rates for regular pickup, keeping both the list and account charges as
        /// returned, plus the delivery date.
        /// </summary>
        private void CalculateFedExRates(Object objPackages)
        {
            Fedexrates rates = new Fedexrates();
            rates.RuntimeLicense = Properties.Settings.Default.NsoftRTL ;
            rates.Config("SSLEnabledProtocols=4032");
            CompanyPrefService prefService = new CompanyPrefService(_session);
            Prefs = prefService.GetPreferencesFromDB(new string[] { "FedExAPIServer" });

            rates.Reset();
            rates.FedExAccount.Server = prefService.GetPrefValue(Prefs, "FedExAPIServer", typeof(string), "https://gateway.fedex.com:443/web-services");
            rates.FedExAccount.DeveloperKey = shippingCarrierAccount.DeveloperKey;
            rates.FedExAccount.Password = shippingCarrierAccount.Password;
            rates.FedExAccount.MeterNumber = shippingCarrierAccount.MeterNumber;
            rates.FedExAccount.AccountNumber = shippingCarrierAccount.AccountNumber;

            SetGenericData(rates, objPackages, 1);
            
            rates.DropoffType = FedexratesDropoffTypes.ddtRegularPickup;

            rates.GetRates();

            LastRawRequest = rates.Config("FullRequest");
            LastWarning = rates.Config("Warning");
            string serviceTypeDescription;
            int i = 1;
            foreach (ServiceDetail serviceDetail in rates.Services)
            {
                serviceTypeDescription = FixServiceDescription(serviceDetail.ServiceTypeDescription);

                if (shippingCarrierAccount.DeliveryServices == "" || shippingCarrierAccount.DeliveryServicesNames.Contains(serviceTypeDescription))
                {
                    ShippingRatesEstimatorDetail detail = new ShippingRatesEstimatorDetail();
                    // Every "T" in the returned delivery date becomes a space, turning the date
                    // and time separator into readable text.
                    detail.ServiceDeliveryDateOrTransitDays = serviceDetail.DeliveryDate.Replace("T", " ");
                    detail.ServiceTypeDescription = serviceTypeDescription;
                    detail.PublishedListRate = serviceDetail.ListNetCharge;
                    detail.AccountNegotiatedRate = serviceDetail.AccountNetCharge;
                    detail.ShippingRatesEstimatorDetailLogo = "~/Content/images/fedex_list_logo.jpg";
                    detail.Identifier = shippingCarrierAccount.Name + i++;
					if (_doc.ExchangeRate != 1)
					{
						detail.PublishedListRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.PublishedListRate), _doc.ExchangeRate).ToString();
						detail.AccountNegotiatedRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.AccountNegotiatedRate), _doc.ExchangeRate).ToString();
					}
                    Details.Add(detail);
                }
            }
            AssignShipMethods();
        }
        #endregion

        #region UPS Rates
        /// <summary>
        /// Queries UPS up to three times. First, a retail rate request creates the details. Second,
        /// an occasional-customer request updates the account-rate column of the details found by
        /// description. Third, when UPS Ground was kept, a time-in-transit request fills in its
        /// delivery date. LastRawRequest and LastWarning end up holding the second rate request's
        /// values.
        /// </summary>
        private void CalculateUPSRates(Object objPackages)
        {
            Upsrates rates = new Upsrates();
            rates.RuntimeLicense = Properties.Settings.Default.NsoftRTL;
            rates.Config("SSLEnabledProtocols=4032");

            CompanyPrefService prefService = new CompanyPrefService(_session);
            // Both the rate server and the time-in-transit server are read here because the third
            // request switches servers.
            Prefs = prefService.GetPreferencesFromDB(new string[] { "UPSAPIServer", "UPSAPITimeServer" });

            rates.Reset();            
            rates.UPSAccount.Server =prefService.GetPrefValue(Prefs, "UPSAPIServer", typeof(string), "https://wwwcie.ups.com/webservices/Rate");
            rates.UPSAccount.AccessKey = shippingCarrierAccount.AccessKey;
            rates.UPSAccount.UserId = shippingCarrierAccount.Username;
            rates.UPSAccount.Password = shippingCarrierAccount.Password;
            rates.UPSAccount.AccountNumber = shippingCarrierAccount.AccountNumber;

            SetGenericData(rates, objPackages, 1);

            rates.PickupType = UpsratesPickupTypes.ptDailyPickup;

            rates.CustomerType = UpsratesCustomerTypes.ctRetail;

            // Unlike FedEx and USPS, UPS is given the weight unit chosen in SetDetails explicitly.
            rates.Config("WeightUnit=" + WeightMeasure);

            // Builds the ship date as yyyyMMdd from the current local date, padding a month or day
            // below 10 with a zero; month 3 and day 7 give the suffix "0307".
            rates.ShipDate = DateTime.Now.Year.ToString() +
                             (DateTime.Now.Month >= 10 ? DateTime.Now.Month.ToString() : "0" + DateTime.Now.Month) +
                             (DateTime.Now.Day >= 10 ? DateTime.Now.Day.ToString() : "0" + DateTime.Now.Day);

            rates.GetRates();

            LastRawRequest = rates.Config("FullRequest");
            LastWarning = rates.Config("Warning");
            string serviceTypeDescription; 

            // Because i starts at 0 and is incremented after use, Identifier values here start
            // with the account name plus 0. intUpsGroundPosition stays -1 unless a kept service is
            // named "UPS Ground", and the later check only asks whether it is non-negative.
            int intUpsGroundPosition = -1, i = 0;
            foreach (ServiceDetail serviceDetail in rates.Services)
            {
                serviceTypeDescription = FixServiceDescription(serviceDetail.ServiceTypeDescription);

                if (shippingCarrierAccount.DeliveryServices == "" || shippingCarrierAccount.DeliveryServicesNames.Contains(serviceTypeDescription))
                {
                    ShippingRatesEstimatorDetail detail = new ShippingRatesEstimatorDetail();
                    detail.ServiceDeliveryDateOrTransitDays = serviceDetail.TransitTime;
                    detail.ServiceTypeDescription = serviceTypeDescription;
                    detail.PublishedListRate = serviceDetail.ListNetCharge;
                    detail.ShippingRatesEstimatorDetailLogo = "~/Content/images/ups_list_logo.jpg";
                    detail.Identifier = shippingCarrierAccount.Name +i;
					if (_doc.ExchangeRate != 1)
					{
						detail.PublishedListRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.PublishedListRate), _doc.ExchangeRate).ToString();
					}
                    Details.Add(detail);
                    i++;
                    if (detail.ServiceTypeDescription == "UPS Ground")
                        intUpsGroundPosition = i;
                }
            }

            rates.CustomerType = UpsratesCustomerTypes.ctOccasional;
            rates.GetRates();
            LastRawRequest = rates.Config("FullRequest");
            LastWarning = rates.Config("Warning");
            // Services found only in this response, or dropped by the service filter in the first
            // pass, match no detail and are skipped.
            foreach (ServiceDetail serviceDetail in rates.Services)
            {
                serviceTypeDescription = FixServiceDescription(serviceDetail.ServiceTypeDescription);

                ShippingRatesEstimatorDetail detail = Details.Find(X => X.ServiceTypeDescription == serviceTypeDescription);
                if (detail != null)
                {
                    detail.AccountNegotiatedRate = ConversionsHelper.GetDisplayAmount(1, Convert.ToDecimal(detail.PublishedListRate), _doc.ExchangeRate).ToString();
                }
            }

            // The Ground delivery date needs a separate time-in-transit call, made on the same
            // component after switching its server.
            if (intUpsGroundPosition >= 0)
            {
                rates.UPSAccount.Server = prefService.GetPrefValue(Prefs, "UPSAPITimeServer", typeof(string), "https://wwwcie.ups.com/webservices/TimeInTransit");
                rates.GetShippingTime();
                foreach (ServiceDetail serviceDetail in rates.Services)
                {
                    serviceTypeDescription = FixServiceDescription(serviceDetail.ServiceTypeDescription);
                    if (serviceTypeDescription == "UPS Ground")
                    {
                        ShippingRatesEstimatorDetail detail = Details.Find(X => X.ServiceTypeDescription == serviceTypeDescription);
                        if (detail != null)
                        { 
                            //UPS Ground delivery date comes back unformatted, reformat it as yyyy-MM-dd
                            detail.ServiceDeliveryDateOrTransitDays = serviceDetail.DeliveryDate.Left(4) + "-" + serviceDetail.DeliveryDate.Mid(5, 2) + "-" + serviceDetail.DeliveryDate.Right(2);
                        }
                        // Only the first UPS Ground entry in the transit response is used.
                        break;
                    }
                }
            }
            AssignShipMethods();
        }

        #endregion

        /// <summary>
        /// Copies addresses and, when objPackages is null, package data onto any of the three rate
        /// components through dynamic dispatch, so every property set here must exist on each
        /// component type. PackageNum is not read. Dimensions are truncated to whole numbers, so a
        /// length of 12.9 is sent as 12.
        /// </summary>
        private void SetGenericData ( dynamic objRates, Object objPackages, int PackageNum )
        {
            objRates.RequestedService = ServiceTypes.stUnspecified;
            objRates.SenderAddress.ZipCode = FromZip;
            objRates.RecipientAddress.ZipCode = ToZip;
            // FedEx and UPS also get states, country codes and a residential flag: AddressFlags is
            // 2 when IsResidential is set and 0 otherwise.
            if((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id != ShippingCarrierType.AO_USPS)
            {
                objRates.SenderAddress.State = FromState;
                objRates.RecipientAddress.State = ToState;
                objRates.SenderAddress.CountryCode = FromCountry;
                objRates.RecipientAddress.CountryCode = ToCountry;
				if (IsResidential)
				{
					objRates.RecipientAddress.AddressFlags = 2;
				}
				else
				{
					objRates.RecipientAddress.AddressFlags = 0;
				}
            }
            else if(ToCountry.ToUpper()!="US") //USPS only Zip code for RecipientAddress when is US Territory
            {
                objRates.RecipientAddress.CountryCode = ToCountry;
                objRates.RecipientAddress.ZipCode = "";
            }
            if (objPackages == null)
            {
                // With several packages, FedEx and UPS receive the full weight in TotalWeight.
                // USPS instead receives one package holding the per-package weight, so 10 over 4
                // packages gives "2.5".
                if (NumPackages > 1)
                {
                    if ((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id != ShippingCarrierType.AO_USPS)
                    {
                        objRates.TotalWeight = "0";
                        for (int weight = 0; weight <= NumPackages; weight++)
                        {
                            PackageDetail detail = new PackageDetail();
                            detail.Weight = (Weight / NumPackages).ToString();
                            detail.PackagingType = TPackagingTypes.ptYourPackaging;
                            detail.Length = (int)Length;
                            detail.Height = (int)Height;
                            detail.Width = (int)Width;
                        }
                        objRates.TotalWeight = Weight.ToString();
                    }
                    else
                    {
                        PackageDetail objPackage = new PackageDetail();
                        // An existing first package is reused, and a new one is added only when
                        // the list is empty, so this path never adds a second package.
                        if (objRates.Packages.Count > 0)
                        {
                            objPackage = objRates.Packages[0];
                        }
                        objPackage.Weight = (Weight / NumPackages).ToString();
                        objPackage.PackagingType = TPackagingTypes.ptYourPackaging;
                        objPackage.Length = (int)Length;
                        objPackage.Height = (int)Height;
                        objPackage.Width = (int)Width;
                        if (objRates.Packages.Count < 1)
                        {
                            objRates.Packages.Add(objPackage);
                        }
                    }
                }
                else
                {
                    // A single package carries the full weight. TotalWeight is also set for FedEx
                    // and UPS, but not for USPS.
                    PackageDetail objPackage = new PackageDetail();
                    if (objRates.Packages.Count > 0)
                    {
                        objPackage = objRates.Packages[0];
                    }
                    objPackage.Weight = Weight.ToString();
                    objPackage.PackagingType = TPackagingTypes.ptYourPackaging;
                    objPackage.Length = (int)Length;
                    objPackage.Height = (int)Height;
                    objPackage.Width = (int)Width;
                    if ((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id != ShippingCarrierType.AO_USPS)
                    {
                        objRates.TotalWeight = Weight.ToString();
                    }
                    if (objRates.Packages.Count < 1)
                    {
                        objRates.Packages.Add(objPackage);
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes carrier service names so they compare equal to DeliveryServicesNames and to
        /// the ServiceName values from the linked-methods procedure. For FedEx, underscores become
        /// spaces, the text is title-cased in the current culture, "Fedex" becomes "FedEx" and the
        /// carrier name is prefixed when missing. So "PRIORITY_OVERNIGHT" becomes "FedEx Priority
        /// Overnight" and "FEDEX_GROUND" becomes "FedEx Ground".
        /// </summary>
        private string FixServiceDescription(string unfixedDescription)
        {
            switch ((ShippingCarrierType)shippingCarrierAccount.ShippingCarrierRef.Id)
            {
                case ShippingCarrierType.AO_Fedex:
                    unfixedDescription = unfixedDescription.Replace("_", " ");
                    unfixedDescription = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(unfixedDescription.ToLower());
                    unfixedDescription = unfixedDescription.Replace("Fedex", "FedEx");
                    if (!unfixedDescription.Contains("FedEx"))
                    {
                        unfixedDescription = "FedEx " + unfixedDescription;
                    }
                    break;
                // Strips the "Â" and "®" characters from UPS names.
                case ShippingCarrierType.AO_UPS:
                    unfixedDescription = unfixedDescription.Replace("\u00C2", "");
                    unfixedDescription = unfixedDescription.Replace("\u00AE", "");
                    break;
                // Removes quote characters and the listed escaped-markup fragments from USPS
                // names, then prefixes "USPS ".
                case ShippingCarrierType.AO_USPS:
                    unfixedDescription = unfixedDescription.Replace("\"", "");
                    unfixedDescription = unfixedDescription.Replace("&gt;", "");
                    unfixedDescription = unfixedDescription.Replace("&lt;", "");
                    unfixedDescription = unfixedDescription.Replace("#8482", "");
                    unfixedDescription = unfixedDescription.Replace("sup&;/sup", "");
                    unfixedDescription = unfixedDescription.Replace("sup&#174;/sup", "");
                    unfixedDescription = "USPS " + unfixedDescription;
                    break;
            }
            return unfixedDescription;
        }

        #region Fields
        /// <summary>
        /// The six address fields are marked as required non-empty strings for validation.
        /// SetDetails may still leave them null when the document has no location or ship-to
        /// address.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string FromState { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string ToState { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string FromZip { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string ToZip { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string FromCountry { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string ToCountry { get; set; }
        /// <summary>
        /// Request text and warning or raw-response text from the most recent carrier call,
        /// overwritten on every call.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public string LastRawRequest { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string LastWarning { get; set; }
        /// <summary>
        /// Either "LBS" or "KGS", chosen from the origin country in SetDetails, and passed on only
        /// to UPS.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public string WeightMeasure { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Length { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Width { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Height { get; set; }
        /// <summary>
        /// Total shipment weight; when there are several packages, SetGenericData splits it evenly.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Weight { get; set; }
		[Display(ResourceType = typeof(PropertyNames))]
		public bool IsResidential { get; set; }
        /// <summary>
        /// Values above 1 switch SetGenericData and the USPS charge multiplication to the
        /// split-weight path.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public int NumPackages { get; set; }
        [NCJoinField(TableName = "PackageType", ForeignKey = "PackageType", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PackageType)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PackageTypeRef { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public int ShipSalesTaxCodeRef { get; set; }
        public int DocNo { get; set; }
        public RecordTypeEnum DocType { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ShipMethodRef { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal AccountRate { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Markup { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Amount { get; set; }
        /// <summary>
        /// Holds only the preferences last requested, because SetDetails and each carrier routine
        /// replace the list.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public List<CompanyPref> Prefs { get; set; }
        
        /// <summary>
        /// One entry per kept carrier service, appended by each carrier routine and then filled in
        /// further by AssignShipMethods.
        /// </summary>
        public List<ShippingRatesEstimatorDetail> Details { get; set; }
        #endregion
    }
}
