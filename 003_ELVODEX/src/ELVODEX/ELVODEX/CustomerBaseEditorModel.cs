/*
 * Backs the editor page for customer and lead records, with the record type passed to the
 * constructor deciding the menu, page titles and concrete record class. LoadAll drives a page load
 * in a fixed order: role check, accounting settings, lookup lists, property units, record data,
 * display containers, then a sales-rep check for existing records. LoadData reads
 * AccountingSettings for a new customer's default invoice send method, and LoadDisplayContainers
 * uses the Data and PropertyUnits loaded before it. SaveData builds a fresh record from posted
 * form values, collects the properties to leave out of the save, and passes both to a save helper.
 * The lookup lists share one filter list that grows and shrinks as the lists are built.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class CustomerBaseEditorModel : GenericEditorModel<CustomerBase>, IEditModelExtention
    {
        #region Constructor
        /// <summary>
        /// Any record type other than Customer gets the lead menu, and the ToggleCustomerOnHold
        /// notification text is queued for the view either way.
        /// </summary>
        public CustomerBaseEditorModel(RecordTypeEnum type)
            : base(type)
        {
            if (type == RecordTypeEnum.Customer)
            {
                MenuId = MenuConst.CUSTOMER;
            }
            else
            {
                MenuId = MenuConst.LEAD;
            }
            Messages.Add(new Notification() { Title = "ToggleCustomerOnHold", Message = Resources.UIMsgs.ToggleCustomerOnHold });
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fills LookupLists with id/name pairs for each reference field, querying one service per
        /// list and projecting the results to SelectListItem.
        /// </summary>
        public override void LoadLookupLists()
        {
            // Any type other than Customer takes the lead title; LoadData later replaces this
            // title with the menu title plus the record name.
            if (Type == RecordTypeEnum.Customer)
            {
                PageTitle = FenneNix.Resources.ClassNames.Customer; //Load before AppSession to set the right pageTitle    
            }
            else
            {
                PageTitle = FenneNix.Resources.ClassNames.Lead; //Load before AppSession to set the right pageTitle
            }

            //CustomerType
            dynamic service = new CustomerTypeService(AppSession);
            // This list starts with the active-only condition (IsActive equal to "1" as a yes/no
            // field) and is reused by most queries below, so any filter added for one query must
            // be removed before the next.
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            // The service is typed dynamic so each List call resolves at runtime, and the result
            // is cast to the concrete list type. Select is deferred, so SelectListItems are built
            // from the fetched list when the view enumerates it.
            var typeItems = (service.List(filters) as List<CustomerType>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.FullName
                    };
                });
            LookupLists.Add("TypeRef", typeItems);

            //Term
            service = new TermService(AppSession);
            var termItems = (service.List(filters) as List<Term>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("TermRef", termItems);

            //ShipMethod
            service = new ShipMethodService(AppSession);
            var shipmethodItems = (service.List(filters) as List<ShipMethod>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("ShipMethodRef", shipmethodItems);

            //SalesRep
            service = new SalesRepService(AppSession);
            // If the session limits the user to certain sales reps, an Id-in filter is added; for
            // example SalesRefFilter holding 3 and 7 gives FilterValueArray "3,7", so only those
            // two reps are listed.
            if (AppSession.SalesRefFilter != null && AppSession.SalesRefFilter.Count() > 0)
            {
                filters.Add(new FilterField() { PropertyName = "Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", AppSession.SalesRefFilter), FieldType = DataTypeEnum.ncInt });
            }
            var salesrepItems = (service.List(filters) as List<SalesRep>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("SalesRepRef", salesrepItems);
            // Every filter except IsActive is dropped here, so the sales-rep Id restriction does
            // not also narrow classes and the lists after it.
            filters.RemoveAll(f => f.PropertyName != "IsActive"); //SalesRef might be filtered

            //Class
            service = new ClassService(AppSession);
            var classItems = (service.List(filters) as List<FenneNix.Class>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.FullName
                    };
                });
            LookupLists.Add("ClassRef", classItems);

            //FOB
            service = new FOBService(AppSession);
            var fobItems = (service.List(filters) as List<FOB>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("FOBRef", fobItems);

            //Discount
            service = new DiscountService(AppSession);
            var discountItems = (service.List(filters) as List<Discount>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("DiscountRef", discountItems);

            //Currency
            service = new CurrencyService(AppSession);
            var currencyItems = (service.List(filters) as List<Currency>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("CurrencyRef", currencyItems);

            //Sales Tax Code
            service = new SalesTaxCalcService(AppSession);
            var salesTaxCodeItems = (service.List(filters) as List<SalesTaxCode>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("SalesTaxCodeRef", salesTaxCodeItems);

            //Item Sales Tax
            service = new ItemSalesTaxService(AppSession);
            var itemSalesTaxItems = (service.List(filters) as List<ItemSalesTax>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("ItemSalesTaxRef", itemSalesTaxItems);

            //Payment Method
            service = new PaymentMethodService(AppSession);
            var paymentMethodItems = (service.List(filters) as List<PaymentMethod>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("PaymentMethodRef", paymentMethodItems);

            //Invoice Send as
            LookupLists.Add("InvoiceSendMethod", Enum.GetValues(typeof(SendMethodEnum)).Cast<SendMethodEnum>().Select(x => new SelectListItem { Text = x.ToString(), Value = ((int)x).ToString() }));

            //Allow Ship Partial
            LookupLists.Add("AllowShipPartial", Enum.GetValues(typeof(AllowShipPartialEnum)).Cast<AllowShipPartialEnum>().Select(y => new SelectListItem { Text = y.ToString(), Value = ((int)y).ToString() }));

            //Lead Status in case lead
            service = new LeadStatusService(AppSession);
            // Lead statuses are loaded for customers as well as leads, filtered only by the active
            // condition.
            var leadstatusItems = (service.List(filters) as List<LeadStatus>)
               .Select(a =>
               {
                   return new SelectListItem()
                   {
                       Value = a.Id.ToString(),
                       Text = a.Name
                   };
               });
            LookupLists.Add("LeadStatusRef", leadstatusItems);

            // Price level
            service = new PriceLevelService(AppSession);
            // The EntityPriceType condition is added last in the shared list, so only the
            // price-level query sees it; it sets no Operator or FieldType, unlike the IsActive
            // filter.
            filters.Add(new FilterField() { PropertyName = "EntityPriceType", FilterValueArray = ((int)EntityPriceTypeEnum.Customer).ToString() });            
            var priceLevelItems = (service.List(filters) as List<PriceLevel>)
                .Select(a =>
                {
                    return new SelectListItem()
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    };
                });
            LookupLists.Add("PriceLevelRef", priceLevelItems);

            //Account: ARAccount
            filters = new List<FilterField>();
            service = new AccountService(AppSession);
            filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" });
            List<Account> accountList = service.List(filters) as List<Account>;
            var arAccountItems = accountList.Select(a =>
            {
                return new SelectListItem()
                {
                    Value = a.Id.ToString(),
                    Text = a.FullName
                };
            });
            LookupLists.Add("ARAccountRef", arAccountItems);
        }

        /// <summary>
        /// Returns the Id of the record after CustomerBaseLoadSaveHelper has saved it.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            // The concrete class comes from the record type, so customers and leads are each
            // created as their own CustomerBase subclass.
            Data = (CustomerBase)Activator.CreateInstance(DataServiceHelper.GetType(Type));
            GetCustomFieldSchema();

            CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
            // Custom fields use the "Customer" definitions for leads too; they must exist on Data
            // before the form is parsed.
            Data.CustomFields = customFieldService.SetupCustomFields("Customer", CustomFieldDefinitions);

            // The form posts a comma-separated list of checkbox property names under
            // "nccheckboxprops"; an absent or empty value leaves the list empty, and the list is
            // used both by the parser and by the missing-property check.
            var ncCheckProps = formCollection["nccheckboxprops"];
            List<string> readCheckPropFields = new List<string>();
            if (!string.IsNullOrEmpty(ncCheckProps))
            {
                readCheckPropFields.AddRange(ncCheckProps.Split(',').ToList());
            }
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, readCheckPropFields.ToArray()); // Custom fields have to be added fromCollection is parsed.
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Editor, CustomFieldDefinitions);
            List<string> recordTypeExcludedProperties = new List<string>();
            // Properties the user's role may not edit for this record type are excluded from the
            // save; a null result means there are none to add.
            List<string> excludedProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);
            if (excludedProperties != null)
            {
                recordTypeExcludedProperties.AddRange(excludedProperties);
            }
            // IntegrationRef is always excluded, so a form post never writes it.
            recordTypeExcludedProperties.Add("IntegrationRef");
            // Properties in the editor layout that the form did not post are also excluded, so
            // they are left out of the save.
            recordTypeExcludedProperties.AddRange(FormParsingHelper.DetermineMissingProperties(PropertyUnits, formCollection, readCheckPropFields));

            CustomerBaseLoadSaveHelper.SaveData(Data, AppSession, Type, recordTypeExcludedProperties, true);
            // Runs after the save, so Data.Id and Data.FullName are the values the helper left on
            // the record.
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.Id, Data.FullName);
            return Data.Id;
        }

        /// <summary>
        /// An id of 0 means a new, empty record; any other id loads that record.
        /// </summary>
        public override void LoadData(int id)
        {
            // ...Editor can be loaded for Customer AND Lead
            Data = (CustomerBase)Activator.CreateInstance(DataServiceHelper.GetType(Type));
            // Data gets the session before any loading so it can reach data services.
            Data.AppSession = AppSession;
            if (id == 0)
            {
                CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields("Customer", CustomFieldDefinitions);
                // AccountingSettings is set by LoadAll, so when LoadData runs on its own it is
                // null and no default is applied; leads never get this default.
                if (AccountingSettings != null && Type == RecordTypeEnum.Customer)
                {
                    ((Customer)Data).InvoiceSendMethod = (SendMethodEnum)AccountingSettings.InvoiceSendMethod;
                }
            }
            else
            {
                Data.Load(id);
            }
            // Payment handling runs for both new and loaded records.
            CustomerBaseLoadSaveHelper.HandlePaymentLoadData(Data, AppSession);
            // Overwrites the provisional title from LoadLookupLists with the menu title and the
            // record's FullName.
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.FullName;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// Filled by LoadAll before LoadData, which reads it for new customers.
        /// </summary>
        private FenneNix.AccountingIntegrationContainer AccountingSettings { get; set; }

        /// <summary>
        /// Builds the editor's containers from PropertyUnits and Data, so both must already be
        /// loaded.
        /// </summary>
        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data);

            LayoutEditor layoutEditor = new LayoutEditor(DisplayContainers);
            // Records with a non-empty integration id have the ProxyRef display unit removed from
            // the layout.
            if (!string.IsNullOrEmpty(Data.IntegrationRef.Id))
            {
                layoutEditor.RemoveDisplayUnit("ProxyRef");
            }
        }

        /// <summary>
        /// Call order matters: LoadLookupLists sets a title that LoadData replaces, and
        /// LoadDisplayContainers needs the property units and data loaded before it.
        /// </summary>
        public void LoadAll(int id)
        {
            // Passes whether the record is new, so the role check can tell creating from editing.
            CheckRole(id == 0);
            AccountingSettings = AppSession.GetAccountingSettings();
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
            LoadDisplayContainers();
            // Stays 0 when the record has no sales rep.
            int salesRepRefId = 0;
            if (Data.SalesRepRef != null)
            {
                salesRepRefId = Data.SalesRepRef.Id;
            }
            // The sales-rep filter is checked only for existing records, once their data has been
            // loaded.
            if (id != 0)
            {
                SessionHelper.CheckSalesRepFilter(AppSession, salesRepRefId);
            }
        }
        /// <summary>
        /// Always reads 0, and the setter discards any value assigned.
        /// </summary>
        public int ParentId
        {
            get { return 0; }
            set { }
        }
        #endregion Methods
    }
}
