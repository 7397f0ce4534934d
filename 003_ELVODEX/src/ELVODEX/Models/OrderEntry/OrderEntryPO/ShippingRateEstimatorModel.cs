/*
 * Prepares lookup data for the shipping rate estimator screen. PrepareShippingEstimator loads
 * every shipping carrier without a filter and the active ship methods under ShipMethodRef.
 * LoadLookupLists loads active carrier accounts, active package types with the current one
 * preselected, and active tax codes under ShipSalesTaxCode. Each method adds to LookupLists under
 * its own keys.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class ShippingRateEstimatorModel : GenericEditorModel<ShippingRateEstimator>
    {
        public ShippingRateEstimatorModel()
            : base(RecordTypeEnum.ShippingRateEstimator)
        {
            this.MenuId = MenuConst.SHIPPING_ESTIMATOR;
        }

		#region PROPERTIES, ETC. ==================================================

        public decimal ExchangeRate { get; set; }
        public List<ShippingCarrierAccount> ShippingCarrierAccounts { get; set; }
        public List<ShippingCarrier> ShippingCarriers { get; set; }

		#endregion PROPERTIES, ETC. ===============================================

        public void PrepareShippingEstimator()
        {
            ShippingCarrierService carsvc = new ShippingCarrierService(AppSession);
            this.ShippingCarriers = carsvc.List();
            var filter = new List<FilterField>();
            filter.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            // Ship methods use the session info from SessionHelper rather than AppSession.
            ShipMethodService shipsvc = new ShipMethodService(SessionHelper.GetSessionInfo());
            IEnumerable<SelectListItem> shipmethods = (from ShipMethod a in shipsvc.List(filter) select new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("ShipMethodRef", shipmethods);
        }

        public override void LoadLookupLists()
        {
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });

            ShippingCarrierAccountService shipacctsvc = new ShippingCarrierAccountService(this.AppSession);
            this.ShippingCarrierAccounts = shipacctsvc.List(filter);

            var packageTypes = new PackageTypeService(this.AppSession).List(filter);
            // -1 is used when there is no data or no nonzero package reference, so no package type
            // is preselected unless one has Id -1.
            int packageId = (this.Data != null && this.Data.PackageTypeRef != null && this.Data.PackageTypeRef.Id != 0) ? this.Data.PackageTypeRef.Id : -1;
            var packageTypeList = packageTypes.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name, Selected = a.Id == packageId });
            this.LookupLists.Add("PackageTypeRef", packageTypeList);

            // The tax service is called through dynamic, so List is resolved at run time and its
            // result cast to a list of SalesTaxCode.
            IEnumerable<SelectListItem> shipTaxCodes = (from SalesTaxCode a in (List<SalesTaxCode>)((dynamic)new SalesTaxCalcService(this.AppSession)).List(filter) select new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("ShipSalesTaxCode", shipTaxCodes);
        }
    }
}
