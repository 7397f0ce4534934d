using System;
using System.IO;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>Base of the controllers that send rendered partial views back inside JSON answers.</summary>
    public class RenderToStringController : Controller
    {
        /// <summary>Renders a partial view (a name or a "~/Views/..." path) with the given model and returns the HTML.</summary>
        protected string RenderPartialViewToString(string viewName, object model)
        {
            if (string.IsNullOrEmpty(viewName))
                viewName = ControllerContext.RouteData.GetRequiredString("action");

            ViewData.Model = model;
            using (var writer = new StringWriter())
            {
                ViewEngineResult result = ViewEngines.Engines.FindPartialView(ControllerContext, viewName);
                if (result.View == null)
                    throw new InvalidOperationException(string.Format("The partial view '{0}' was not found. Searched: {1}",
                        viewName, string.Join(", ", result.SearchedLocations ?? new string[0])));
                var viewContext = new ViewContext(ControllerContext, result.View, ViewData, TempData, writer);
                result.View.Render(viewContext, writer);
                result.ViewEngine.ReleaseView(ControllerContext, result.View);
                return writer.GetStringBuilder().ToString();
            }
        }

        /// <summary>Saves a posted form through the edit model chosen at run time (line editors); returns its result.</summary>
        protected int SaveData(dynamic model, FormCollection formCollection)
        {
            return model.SaveData(formCollection);
        }

        /// <summary>Saves through an edit model's SaveDataSpecial (order line dates): message and new id.</summary>
        protected decimal[] SaveDataSpecial(dynamic model, FormCollection formCollection, dynamic type)
        {
            return model.SaveDataSpecial(formCollection, type);
        }
    }
}
