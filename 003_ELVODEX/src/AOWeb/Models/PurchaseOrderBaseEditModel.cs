/*
 * Editor model for purchase orders. It loads an existing order by document number, or builds a new
 * one with a generated number, dates and custom fields. It fills the dropdown lists and the editor
 * layout, and it writes posted form values back through the purchase order service. LoadAll sets
 * the call order: role check, data, lookups, property units, display containers, then the extra
 * steps for existing orders. The lookups must follow the data load because the address list is
 * filtered by the vendor taken from Data. On save, the stored promise date and exchange rate are
 * captured before parsing so the order can be told whether either changed.
 */
using FenneNix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class PurchaseOrderBaseEditModel : GenericEditorModel<PurchaseOrderBase>, IEditModelExtention
    {
        #region Constructors

        public PurchaseOrderBaseEditModel(RecordTypeEnum type)
            : base(type, false)
        {
            this.MenuId = MenuConst.PURCHASEORDER_EDIT;
        }

        #endregion //  Constructors

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Vendor id of the loaded order, or 0 when there is no data or no vendor reference; the
        /// setter discards whatever is assigned.
        /// </summary>
        public int ParentId
        {
            get
            {
                if (Data != null && Data.VendorRef != null)
                {
                    return Data.VendorRef.Id;
                }
                return 0;
            }
            set
            {
            }
        }

        public override void LoadLookupLists()
        {
            this.PageTitle = FenneNix.Resources.ClassNames.PurchaseOrder;

            // One filter list, keeping rows whose IsActive equals 1, is reused for every lookup
            // below, so all of them show active entries only.
            List<FilterField> filterList = new List<FilterField>();
            filterList.Add(new FilterField()
            {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            var termService = new TermService(this.AppSession);
            IEnumerable<SelectListItem> termSelectList = termService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("TermRef", termSelectList);

            var shipMethodService = new ShipMethodService(this.AppSession);
            IEnumerable<SelectListItem> shipMethodSelectList = shipMethodService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("ShipMethodRef", shipMethodSelectList);

            var classService = new ClassService(this.AppSession);
            IEnumerable<SelectListItem> classSelectList = classService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("ClassRef", classSelectList);

            var locationService = new LocationService(this.AppSession);
            IEnumerable<SelectListItem> locationSelectList = locationService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("LocationRef", locationSelectList);

            var currencyService = new CurrencyService(this.AppSession);
            IEnumerable<SelectListItem> currencySelectList = currencyService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("CurrencyRef", currencySelectList);

            var fobService = new FOBService(this.AppSession);
            // FOB options use the name as both value and text, so the form posts the FOB name
            // rather than an id.
            IEnumerable<SelectListItem> fobSelectList = fobService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Name,
                Text = a.Name
            });

            this.LookupLists.Add("FOB", fobSelectList);

            var addressService = new VendorAddressService(this.AppSession);
            // The vendor condition is appended after the other lookups are built, so only the
            // address query is narrowed by vendor; with no vendor, ParentId is 0 and the query
            // filters on vendor id 0.
            filterList.Add(new FilterField()
            {
                FilterValueArray = ParentId.ToString(),
                PropertyName = "VendorRef.Id",
                Operator = FilterOpEnum.ncEqualTo
            });

            IEnumerable<SelectListItem> addressSelectList = addressService.List(filterList).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });

            this.LookupLists.Add("BillAddressRef", addressSelectList);
        }

        /// <summary>
        /// Do not use in constructors, etc.  Purpose of this is to allow js to interport json for things that
        /// should not be edited.  
        /// </summary>
        [JsonIgnore]
        public List<string> RoleHidenProperties { get; set; }


        public int AddedVendorId { get; set; }

        /// <summary>
        /// A docNo of 0 starts a new order; any other value loads the stored order with its related
        /// data.
        /// </summary>
        public override void LoadData(int docNo)
        {
            this.Data = new PurchaseOrder();
            this.Data.AppSession = this.AppSession;
            var service = new PurchaseOrderService(this.AppSession);

            if (docNo == 0)
            {
                this.Data.IsNew = true;
                var docNoHelper = new DocNoHelper(this.AppSession);
                this.Data.DocNo = docNoHelper.GetDocNo(this.Data.IsNew, this.Data.DocNo, this.Type);

                // A vendor preset through AddedVendorId becomes a bare reference holding only its
                // id.
                if (AddedVendorId != 0)
                {
                    this.Data.VendorRef = new EntityRef() { Id = this.AddedVendorId };
                }

                var intervalInfo = new DateIntervalInfo(AppSession);


                intervalInfo.InitializeDates(Data);


                var customService = new CustomFieldDataService(AppSession);
                this.Data.CustomFields = customService.SetupCustomFields(this.Data.CustomFieldTable, this.CustomFieldDefinitions);


                // Only fields that the role hides under NoPrices and that also appear in
                // VendorHelper.PurchaseDocVendorLet are kept; a null result becomes an empty list.
                // This runs only for new orders.
                List<string> roleHiddenFields = SessionHelper.GetRoleRecordTypeExcludedProperties(this.AppSession.RoleId, this.Type, RoleRightsEnum.NoPrices);
                if (roleHiddenFields == null)
                {
                    this.RoleHidenProperties = new List<string>();
                }
                else
                {
                    this.RoleHidenProperties = roleHiddenFields.Where(a => VendorHelper.PurchaseDocVendorLet.Contains(a)).ToList();
                }

            }
            else
            {
                // This replaces the object created above, so the AppSession set on it is lost;
                // LoadDataAux assigns it again for loaded orders.
                this.Data = service.LoadAll(docNo);
            }
        }

        /// <summary>
        /// Runs after LoadDisplayContainers, because it removes the PromiseDate unit from the
        /// containers built there when the order says that field is not editable.
        /// </summary>
        private void LoadDataAux()
        {
            this.Data.AppSession = this.AppSession;

            if (!((PurchaseOrder)this.Data).GetEditabilityOfPromiseDateAndShipTo())
            {
                LayoutEditor layout = new LayoutEditor(this.DisplayContainers);
                layout.RemoveDisplayUnit("PromiseDate");
            }
        }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel lem = new LayoutEditorModel();
            this.DisplayContainers = lem.GetDisplayContainer(this.Type, LayoutTypeEnum.Editor, this.PropertyUnits, this.Data);
        }

        /// <summary>
        /// Order matters: LoadLookupLists needs Data for the vendor filter, and
        /// LoadDisplayContainers needs both PropertyUnits and Data.
        /// </summary>
        public void LoadAll(int docNo)
        {
            this.CheckRole(docNo == 0);
            this.LoadData(docNo);
            this.LoadLookupLists();
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            if (docNo != 0)
            {
                this.LoadDataAux();
            }

            if (!this.Data.IsNew)
            {
                // An order without a location is checked against the location filter with id 0.
                int locationId = 0;
                if (this.Data.LocationRef != null)
                {
                    locationId = Data.LocationRef.Id;
                }

                SessionHelper.CheckLocationFilter(this.AppSession, locationId);
                // Existing orders get the menu title followed by " - " and the document number;
                // new orders get the menu title alone.
                this.PageTitle = UIHelper.GetPageTitleFromMenu(this.MenuId, this.AppSession) + " - " + this.Data.DocNo;
            }
            else
            {
                this.PageTitle = UIHelper.GetPageTitleFromMenu(this.MenuId, this.AppSession);
            }
        }


        public override int SaveData(FormCollection formCollection)
        {
            // The posted IsNew flag, not the model's state, decides whether to start a blank order
            // or reload the stored one.
            bool isNew = Convert.ToBoolean(formCollection["IsNew"]);
            var service = new PurchaseOrderService(this.AppSession);
            service.SaveMode = SaveModeEnum.NoTransactionAuditing;
            DateTime? promiseDate = null;
            Decimal? exchangeRate = null;

            if (isNew)
            {
                this.Data = new PurchaseOrder();
            }

            if (!isNew)
            {
                // The order is reloaded from storage, so fields absent from the form keep their
                // stored values.
                int docNo = Convert.ToInt32(formCollection["DocNo"]);
                this.Data = service.Load(docNo);
                // Stored values captured before parsing overwrites them.
                promiseDate = this.Data.PromiseDate;
                exchangeRate = this.Data.ExchangeRate;

                // TotalAmount is left out of the save for existing orders.
                List<string> exProps = new List<string>();
                exProps.Add("TotalAmount");
                service.ExcludeProperties = exProps.ToArray();
            }


            // The custom field schema is loaded before the custom fields are set up from it.
            this.GetCustomFieldSchema();

            var customService = new CustomFieldDataService(this.AppSession);
            this.Data.AppSession = this.AppSession;
            this.Data.CustomFields = customService.SetupCustomFields(this.Data.CustomFieldTable, this.CustomFieldDefinitions);


            // A posted drop-ship value of any kind is normalized to "on" before parsing, and
            // IsDropShip is passed to the parser in its extra name list.
            if (formCollection["IsDropShip"] != null)
            {
                formCollection.Remove("IsDropShip");
                formCollection.Add("IsDropShip", "on");
            }

            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions, new string[] { "IsDropShip" });

            // If the parsed promise date matches the stored one, null is passed on, meaning
            // unchanged. For example, stored and posted dates that are equal give null; different
            // dates pass the old stored date.
            if (promiseDate.HasValue && promiseDate.Value == this.Data.PromiseDate)
            {
                promiseDate = null;
            }

            // Same rule for the exchange rate: stored 1.25 and posted 1.25 give null, while stored
            // 1.25 and posted 1.30 pass 1.25 to SetExchangeRateChanged.
            if (exchangeRate.HasValue && exchangeRate.Value == this.Data.ExchangeRate)
            {
                exchangeRate = null;
            }

            ((PurchaseOrder)this.Data).SetHasChanged(promiseDate);
            this.Data.SetExchangeRateChanged(exchangeRate);
            service.ShareConnection(null);
            service.Save((PurchaseOrder)this.Data);
            // The history entry label is the purchase order display name, " - ", and the document
            // number. The method returns that number, which for a new order comes from the saved
            // data.
            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.PurchaseOrder) + " - " + this.Data.DocNo);
            return this.Data.DocNo;
        }

        public void LoadQuickLinks()
        {
            // Two fixed links in display order: vendor search, then a new vendor editor at id 0.
            this.QuickLinks = new List<LinkInfo>();
            this.QuickLinks.Add(new LinkInfo() { DisplayOrder = 1, Uri = "~/vendor", LinkText = Resources.UIMsgs.SearchVendors });
            this.QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/vendor/edit/0", LinkText = string.Format(Resources.MiscLabels.NewSomething, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Vendor)) });
        }
    }
}
