/*
 * Registers two MVC filters for every action: the standard HandleErrorAttribute and AddDenyHeader.
 */
using FenneNix;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new AddDenyHeader());
        }
    }
}
