/*
 * Registers URL routes. MVC tries routes in the order they are added, so the two specific patterns
 * must come before the catch-all Default route.
 */
using FenneNix;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ELVODEX
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handlers bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // For example, profile/e/customer/5 goes to action "e" on the profile controller with
            // rectype "customer" and id "5".
            routes.MapRoute("profileLists", "profile/e/{rectype}/{id}", new { controller="profile", action = "e", id = UrlParameter.Optional });
            routes.MapRoute("companypref", "companypref/{id}", new { controller = "companypref", action = "Index", id = UrlParameter.Optional });
            routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
