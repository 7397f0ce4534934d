using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ELVODEX;
using Xunit;

namespace Tests.ELVODEX
{
    // FilterConfig.RegisterGlobalFilters (called by Global.asax): every page gets the error handler and X-Frame-Options: DENY.
    public class FilterConfigTests
    {
        private class Response : HttpResponseBase
        {
            public readonly NameValueCollection Added = new NameValueCollection();
            public override void AddHeader(string name, string value) { Added.Add(name, value); }
        }

        private class Http : HttpContextBase
        {
            public readonly Response Out = new Response();
            public override HttpResponseBase Response { get { return Out; } }
        }

        [Fact]
        public void GlobalFilters_HandleErrorsAndForbidFraming()
        {
            var filters = new GlobalFilterCollection();
            FilterConfig.RegisterGlobalFilters(filters);
            Assert.Contains(filters, f => f.Instance is HandleErrorAttribute);

            var http = new Http();
            var context = new ResultExecutingContext { HttpContext = http };
            foreach (var filter in filters.Select(f => f.Instance).OfType<IResultFilter>())
                filter.OnResultExecuting(context);
            Assert.Equal("DENY", http.Out.Added["X-Frame-Options"]);
        }
    }
}
