/*
 * Loads the tenant app record with the given id and deserializes its SettingsText XML into an
 * IntegratorConfiguration.
 */
using System.Web;
using System.Web.Mvc;
using System.Security;
using FenneNix.Resources;

namespace FenneNix.EcommerceIntegration
{
    public class EcomIntgrHelper
    {
       

        public static IntegratorConfiguration GetConfiguration(int id)
        {
            var svc = new FenneNix.Master.TenantAppService();
            var cfg = svc.Load(id);
            return XmlHelper.DeserializeObject<IntegratorConfiguration>(cfg.SettingsText);
        }

     
      
    }
}
