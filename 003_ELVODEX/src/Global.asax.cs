using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ELVODEX
{
    /// <summary>
    /// The web application's start (Global.asax): registers the routes and the global filters.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterAll(RouteTable.Routes, GlobalFilters.Filters);
        }

        public static void RegisterAll(RouteCollection routes, GlobalFilterCollection filters)
        {
            FilterConfig.RegisterGlobalFilters(filters);
            RouteConfig.RegisterRoutes(routes);
        }
    }
}
