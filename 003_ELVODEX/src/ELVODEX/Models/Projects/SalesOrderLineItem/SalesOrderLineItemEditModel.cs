/*
 * Loads, shows and saves a single line item of a sales order whose parent document is kept in
 * session state. LoadAll sets up the editor: LoadData takes the document from session, copies its
 * exchange rate, currency and customer into private fields and picks the line, then property
 * units, display containers and lookup lists are built. SaveData gets the document from session
 * again, applies the posted form to the matching line, reconciles price, margin, tax code and
 * quantity, hands the line back to the document and stores the document in session. The private
 * fields are set only by LoadData, so LoadDisplayContainers must run after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using FenneNix;
using ELVODEX.Resources;

namespace ELVODEX
{
    public class SalesOrderLineItemEditModel : GenericEditorModel<SalesOrderLineItem>, IEditModelExtention, IInlineModelExtention
    {

        /// <summary>
        /// Copied from the parent document in LoadData and read only when building display
        /// containers.
        /// </summary>
        decimal _exchangeRate;
        FenneNix.EntityRef _currencyRef;
        FenneNix.EntityRef _customerRef;

        public SalesOrderLineItemEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false)
            : base(RecordTypeEnum.SalesOrderLineItem, isForJson)
        {
            TranType = tranType;
            ParentId = docNo;
            LineId = lineId;
            MenuId = MenuConst.SALESORDERITEMLINE;
        }


        #region IEditModelExtention Members

        public List<DisplayContainer> DisplayContainers { get; set; }
        public int ParentId { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public int LineId { get; set; }

        /// <summary>
        /// Uses PropertyUnits and Data, so LoadAll loads both before calling this.
        /// </summary>
        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            LayoutEditorModel layoutEditor = new LayoutEditorModel();
            DisplayContainers = layoutEditor.GetDisplayContainer(Type, LayoutTypeEnum.Editor,
                                                                 PropertyUnits, Data, false, false, false,
                                                                 new SalesOrderLineItemStruct
                                                                     {
                                                                         _exchangeRate = _exchangeRate,
                                                                         CurrencyRef = _currencyRef,
                                                                         CustomerRef = _customerRef,
                                                                         UomSetEnabled = UomSetEnabled
                                                                     });
        }

        public override void LoadLookupLists()
        {
            IEnumerable<SelectListItem> options;
            object service = null;

            List<FilterField> filterFields = new List<FilterField>();
            // One shared filter on IsActive equal to "1", so both lookups list only active
            // records.
            filterFields.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo});
            
            service = new UomService(AppSession);
            // The service is cast to dynamic so List is bound at runtime, and the result must
            // really be a List<Uom> or the cast throws; options use the Id as value and the
            // abbreviation as text.
            options = ((List<Uom>)((dynamic)service).List(filterFields)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Abbreviation });
            LookupLists.Add("UomRef", options);
            
            service = new SalesTaxCalcService(AppSession);
            options = ((List<SalesTaxCode>)((dynamic)service).List(filterFields)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("SalesTaxCodeRef", options);

        }

        #endregion



        #region IInlineModelExtention Members


        public bool UomSetEnabled { get; set; }

        /// <summary>
        /// Requires the parent document in session and a line with LineId in it, since First throws
        /// when nothing matches; returns the document number of the saved line.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            SalesOrderBase doc = SessionHelper.GetDocFromSessionState(ParentId, TranType);
            doc.AppSession = AppSession;

            // The line object held by the session document is edited in place, so parsing the form
            // changes the document directly.
            Data = (RegularSalesOrderLineItem)(doc.LineItems.Where(i => i.Id == LineId).First());
            Data.IsLoaded = true;
            GetCustomFieldSchema();

            // Previous qty and tax before being modified by FormCollection
            decimal previousQty = Data.Quantity;
            // Quantity and tax code are captured before the form is parsed over Data, because
            // later steps compare against them.
            int previousSalesTaxCodeId = 0;
            string previousSalesTaxCodeName = string.Empty;
            if (!EntityRefExtensions.IsNullOrZero(Data.SalesTaxCodeRef))
            {
                previousSalesTaxCodeId = Data.SalesTaxCodeRef.Id;
                previousSalesTaxCodeName = Data.SalesTaxCodeRef.Name;
            }



            string formQty;

            // An inline grid posts both Price and MarginPercent; only the one the user changed is
            // kept. With a stored price of 10 and posted price 12, MarginPercent is dropped and
            // the new price wins; with posted price 10, Price is dropped and the margin drives the
            // result. Convert.ToDecimal throws on non-numeric text.
            if (IsInlineEdit)
            {
                string formPrice = formCollection["Price"];
                string formMarginPercent = formCollection["MarginPercent"];
                if (formPrice != null && formMarginPercent != null)
                {
                    decimal newPrice = Convert.ToDecimal(formPrice);
                    decimal newMarginPercent = Convert.ToDecimal(formMarginPercent);
                    if (newPrice != Data.Price)
                    {
                        formCollection.Remove("MarginPercent");
                    }
                    else
                    {
                        formCollection.Remove("Price");
                    }
                }
            }


            // Taken as raw text; null means the form had no quantity, which skips the quantity and
            // repricing steps below.
            formQty = formCollection["Quantity"];

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, new string[]{"IsCleared"});
         
            bool isPriceSetFromPriceLevel = false;
            //Special case. If the form has no price the server will attempt to set it from the price level.
            if (!IsInlineEdit)
            {
                if (formCollection["Price"] == null)
                {
                    // Only when the editor form has no Price; a present but empty PriceLevelRef
                    // still marks the price as set from the price level without changing it.
                    string priceLevelRefValue = formCollection["PriceLevelRef"];
                    if (priceLevelRefValue != null)
                    {
                        isPriceSetFromPriceLevel = true;
                        if (!string.IsNullOrEmpty(priceLevelRefValue))
                        {
                            DataServiceHelper.SetNestedPropertyValue(Data, "Price", priceLevelRefValue);
                        }
                    }
                }
            }
            else
            {
                // This amends the data's SalesOrderTaxCodeRef when the form collection does not have the value for the SalesOrderTaxCodeRef
                // Form collection is modified by JQuery when a change is made in the line items grid `editable select cells' event (LineItems/Index.cshtml)
                // Since form collection only adds/posts back the EntityRef.Id, the rest of the EntityRef attributes are left behind, resulting in an error
                // when the item's taxcode is displayed after the line is saved
                // ie. Taxcode will show as (01) instead of (01000) - Sales: Default
                int result = 0;
                if(Data.SalesTaxCodeRef != null)
                {
                    result = Data.SalesTaxCodeRef.Id;
                }

                // A zero or missing id becomes an empty reference; a new id has its name loaded
                // from the tax service (previous 5, posted 7 loads the name of 7); an unchanged
                // non-zero id gets its earlier name back.
                if(result == 0)
                {
                    Data.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
                }
                else if(previousSalesTaxCodeId != result)
                {
                    SalesTaxCalcService service = new SalesTaxCalcService(AppSession);
                    FenneNix.SalesTaxCode obj = service.Load(result);
                    Data.SalesTaxCodeRef.Name = obj.Name;
                }
                else if(previousSalesTaxCodeId != 0)
                {
                    Data.SalesTaxCodeRef.Name = previousSalesTaxCodeName;
                }
            }

            if (formQty != null)
            {
                RegularSalesOrderLineItem item = (RegularSalesOrderLineItem)Data;
                bool isForMultipleShipDates = item.HasMultipleShipDates; 
                decimal qty = Convert.ToDecimal(formQty);
                // Modify Price when inline editing for volume discounts
                if(IsInlineEdit && qty != previousQty)
                {
                    if (isForMultipleShipDates)
                    {
                        throw new Exception(FenneNix.Resources.ValidationErrors.MultipleShipDates);
                    }

                    PriceLevelHelper priceLevelHelper = new PriceLevelHelper(AppSession);
                    
                    // Stays 0 when the document has no currency.
                    int currencyId = 0;

                    if (!EntityRefExtensions.IsNullOrZero(doc.CurrencyRef))
                    {
                        currencyId = doc.CurrencyRef.Id;
                    }
                    
                    if(priceLevelHelper.ItemHasVolumeDiscount(Data.ItemRef.Id))
                    {
                        // The typed quantity is converted with the line's UOM conversion rate
                        // before the price lookup; the document must have a customer reference
                        // here.
                        decimal price = priceLevelHelper.GetPrice(Data.ItemRef.Id, ConversionsHelper.GetSaveQty(item.UomConversionRate, qty), doc.CustomerRef.Id, item.UomConversionRate, currencyId, doc.ExchangeRate);
                        Data.Price = price;
                    }
                }
                
                // For single ship date lines the quantity is mirrored onto the first ship-to of
                // the first date, which must exist or First throws.
                if (!isForMultipleShipDates)
                {
                    item.Dates.First().ShipTos.First().Quantity = qty;
                }    
            }


            // Properties the role may not set on create are excluded from the save, except Price
            // when it came from the price level so that value is kept.
            List<string> excludedProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type,RoleRightsEnum.Create);
            if(isPriceSetFromPriceLevel)
            {
                excludedProperties.RemoveAll(s => s == "Price");
            }
            // New lines (Id 0) pass null, so no properties are excluded for them.
            doc.SaveRegularSalesOrderLineItem((RegularSalesOrderLineItem)Data, Data.Id == 0 ? null : (excludedProperties == null ? null : excludedProperties.ToArray()));
            // Pairs with setting IsLoaded before parsing; the document is then written back to
            // session so the edit persists.
            Data.IsLoaded = false;
            SessionHelper.SaveDocInSessionState(doc);
            return Data.DocNo;
        }

        /// <summary>
        /// id selects the line; DocNo and TranType are stamped from the model because the editor
        /// and title rely on them.
        /// </summary>
        public override void LoadData(int id)
        {
            SalesOrderBase doc = SessionHelper.GetDocFromSessionState(ParentId, TranType);
            _exchangeRate = doc.ExchangeRate;
            _currencyRef = doc.CurrencyRef;
            _customerRef = doc.CustomerRef;
            
            Data = (RegularSalesOrderLineItem)(doc.LineItems.Where(i => i.Id == id).First());
           
            Data.DocNo = ParentId;
            Data.TranType = TranType;

        }

        public void LoadAll(int id)
        {
            LoadData(id);

            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadLookupLists();
            // Title combines the record type name with the transaction type and parent document
            // number.
            PageTitle = String.Format(MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type), EnumHelper<RecordTypeEnum>.GetDisplayValue(TranType) + " " + ParentId.ToString());
        }


        public bool IsInlineEdit { get; set; }
        
        public string LineType
        {
            get
            {
                // Fixed name matching the RegularSalesOrderLineItem type this model casts its
                // lines to.
                return "RegularSalesOrderLineItem";
            }
        }

        #endregion

    }
}
