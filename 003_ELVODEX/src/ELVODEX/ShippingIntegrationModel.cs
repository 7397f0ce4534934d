/*
 * Backs the shipping integration page: the constructor sets its menu entry and title, and
 * Activate, when no tenant app is given, gets an order source through GetOrderSource, which loads
 * an existing one by id or saves a new inactive integration record.
 */
using System.Web;
using FenneNix;
using System.Data.SqlClient;
using System.Dynamic;
 

namespace ELVODEX
{
    public class ShippingIntegrationModel : AppPageModel
    {
        #region constructor

        /// <summary>
        /// Default constructor
        /// sets titles and headings, etc.
        /// </summary>       
        public ShippingIntegrationModel() : base()
        {
            MenuId = MenuConst.SHIPPINGINTEGRATION;           
            PageTitle = Resources.AppMenuLabels.C_201;
        }


        #endregion

        public void Activate(int orderSourceId, int tenantAppId, int appId)
        {
            var service = new OrderSourceService(AppSession);

            // A tenantAppId of 0 routes through GetOrderSource; with an orderSourceId of 0 as
            // well, that call creates and saves a new record.
            if (tenantAppId == 0)
            {
                orderSourceId = GetOrderSource(orderSourceId,  appId, tenantAppId).Id;
            }

        }
        public void Deactivate(int orderSourceId, int tenantAppId)
        {            
            var ordersourceService = new OrderSourceService(AppSession);
        }

        OrderSource GetOrderSource(int ordersourceid, int AppId, int tenantAppId)
        {
            var service = new OrderSourceService(AppSession);

            // Any nonzero id is loaded; only 0 leads to a new record.
            if (ordersourceid != 0)
            {
                return service.Load(ordersourceid);
            }
            var ordersource = new OrderSource();
            // Id is always 0 here, because nonzero ids returned above.
            ordersource.Id = ordersourceid;
            ordersource.AppId = AppId;
            ordersource.IsActive = false;
            ordersource.AppType = AppTypeEnum.Integration;
            ordersource.AppTenantId = tenantAppId;

            service.Save(ordersource);
            return ordersource;
        }
    }
}
