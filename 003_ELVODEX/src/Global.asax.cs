using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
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
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CaseInsensitiveRazorViewEngine());
        }

        public static void RegisterAll(RouteCollection routes, GlobalFilterCollection filters)
        {
            FilterConfig.RegisterGlobalFilters(filters);
            filters.Add(new PartialAsPageFilter());
            RouteConfig.RegisterRoutes(routes);
        }
    }

    /// <summary>
    /// A partial view (a dialog's editor, a related list, a notice) answered to a request of its own that no page script made
    /// (a link opened as a page) is rendered with the app layout for a signed-in user, so that its page has the menu and jQuery
    /// for its scripts.
    /// </summary>
    public class PartialAsPageFilter : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var partial = filterContext.Result as PartialViewResult;
            var session = filterContext.HttpContext.Session == null ? null : filterContext.HttpContext.Session["SessionInfo"] as FenneNix.SessionInfo;
            if (partial == null || filterContext.IsChildAction || filterContext.HttpContext.Request.IsAjaxRequest() || session == null || session.LoginId == 0)
                return;
            filterContext.Result = new ViewResult { ViewName = partial.ViewName, MasterName = "~/Views/Shared/_LayoutApp.cshtml", ViewData = partial.ViewData, TempData = partial.TempData, ViewEngineCollection = partial.ViewEngineCollection };
        }
    }

    /// <summary>
    /// Razor views found whatever the case of the controller or view name (on Windows "~/Views/Notification/Index.cshtml"
    /// opens ~/Views/notification/Index.cshtml; Linux file names are case-sensitive): each path is matched to the files' own case.
    /// </summary>
    public class CaseInsensitiveRazorViewEngine : RazorViewEngine
    {
        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return ActualPath(virtualPath) != null;
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return base.CreateView(controllerContext, ActualPath(viewPath) ?? viewPath, masterPath);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return base.CreatePartialView(controllerContext, ActualPath(partialPath) ?? partialPath);
        }

        /// <summary>The virtual path as the file is named on disk, null when there is no such file.</summary>
        public static string ActualPath(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath) || !virtualPath.StartsWith("~/"))
                return null;
            string dir = HostingEnvironment.MapPath("~/");
            if (File.Exists(Path.Combine(dir, virtualPath.Substring(2))))
                return virtualPath;
            string path = "~";
            foreach (string part in virtualPath.Substring(2).Split('/'))
            {
                string entry = Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                if (entry == null)
                    return null;
                dir = entry;
                path += "/" + Path.GetFileName(entry);
            }
            return File.Exists(dir) ? path : null;
        }
    }
}
