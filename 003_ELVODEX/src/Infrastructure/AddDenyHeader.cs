using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>Global filter (FilterConfig): forbids framing of every page with X-Frame-Options: DENY.</summary>
    public class AddDenyHeader : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            filterContext.HttpContext.Response.AddHeader("X-Frame-Options", "DENY");
            base.OnResultExecuting(filterContext);
        }
    }
}
