/*
 * Lets RazorEngine templates use ASP.NET MVC helpers: the template base exposes an HtmlHelper and
 * a UrlHelper, and acts as its own view data container, so the HtmlHelper reads the template's
 * Model through ViewData.
 */
using System.Web.Script.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using FenneNix;
using ELVODEX;
using RazorEngine.Templating;
using RazorEngine;
using RazorEngine.Configuration;
using System.Web.Mvc;
namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
    }

    /// <summary>
    /// Imports System.Web.Mvc.Html into compiled templates so the HtmlHelper extension methods
    /// resolve.
    /// </summary>
    [RazorEngine.Templating.RequireNamespaces("System.Web.Mvc.Html")]
    public abstract class TemplateProcessorExtension<t> : RazorEngine.Templating.TemplateBase<t>, System.Web.Mvc.IViewDataContainer
    {

        private System.Web.Mvc.HtmlHelper<t> helper;

        private System.Web.Mvc.ViewDataDictionary viewdata;

        private System.Web.Mvc.UrlHelper urlHelper;

        public HtmlHelper<t> Html
        {
            get
            {
                if (helper == null)
                {
                    // Built once, with an empty ViewContext and this template as the view data
                    // container.
                    helper = new System.Web.Mvc.HtmlHelper<t>(new ViewContext(), this);
                }
                return helper;
            }
        }

        public System.Web.Mvc.UrlHelper Url
        {
            get
            {
                if (urlHelper == null)
                {
                    // Needs a live request: HttpContext.Current must be set when Url is first
                    // read.
                    urlHelper = new System.Web.Mvc.UrlHelper(HttpContext.Current.Request.RequestContext);
                }
                return urlHelper;
            }
        }

        public ViewDataDictionary ViewData
        {
            get
            {
                // Each read builds a fresh dictionary holding the current Model.
                viewdata = new ViewDataDictionary();
                if (Model != null)
                {
                    viewdata.Model = Model;
                }
                return viewdata;
            }

            set
            {
                viewdata = value;
            }
        }
    }
}
