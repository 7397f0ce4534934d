using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ELVODEX;
using Xunit;

namespace Tests.ELVODEX
{
    // RenderToStringController.RenderPartialViewToString: the controllers send partial views back as HTML inside JSON.
    public class RenderToStringTests
    {
        private class PartialController : RenderToStringController
        {
            public string Render(string view, object model) { return RenderPartialViewToString(view, model); }
        }

        private class Http : HttpContextBase
        {
            private readonly IDictionary _items = new Hashtable();
            public override IDictionary Items { get { return _items; } }
        }

        // a view engine that knows one partial and writes "<name>:<model>" with the model it is rendered with
        private class OneViewEngine : IViewEngine, IView
        {
            public string Name;
            public ViewEngineResult FindPartialView(ControllerContext c, string partialViewName, bool useCache)
            {
                return partialViewName == Name ? new ViewEngineResult(this, this) : new ViewEngineResult(new[] { "~/Views/" + partialViewName });
            }
            public ViewEngineResult FindView(ControllerContext c, string v, string m, bool u) { return new ViewEngineResult(new string[0]); }
            public void ReleaseView(ControllerContext c, IView v) { }
            public void Render(ViewContext viewContext, TextWriter writer) { writer.Write(Name + ":" + viewContext.ViewData.Model); }
        }

        private static PartialController NewController()
        {
            var controller = new PartialController();
            var route = new RouteData();
            route.Values["controller"] = "role";
            route.Values["action"] = "EditException";
            controller.ControllerContext = new ControllerContext(new Http(), route, controller);
            return controller;
        }

        [Fact]
        public void RendersThePartialWithTheModelAndReportsAMissingOne()
        {
            var engine = new OneViewEngine { Name = "~/Views/role/ExceptionsRow.cshtml" };
            var saved = new List<IViewEngine>(ViewEngines.Engines);
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(engine);
            try
            {
                var controller = NewController();
                Assert.Equal("~/Views/role/ExceptionsRow.cshtml:42", controller.Render("~/Views/role/ExceptionsRow.cshtml", 42));
                var missing = Assert.Throws<InvalidOperationException>(() => controller.Render("_Nothing", "x"));
                Assert.Contains("_Nothing", missing.Message);
            }
            finally
            {
                ViewEngines.Engines.Clear();
                saved.ForEach(ViewEngines.Engines.Add);
            }
        }
    }
}
