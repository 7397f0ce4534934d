/*
 * Serves the public home pages: the landing page, the registration forms, links to external legal
 * pages, and a beta agreement built by applying an XSLT stylesheet to an XML file chosen by
 * language. BetaAgreement passes the path from GetXMLFilePath to GetLegalHtml, which calls
 * TransformXSL to return the transformed markup as a string for the view. When completing a
 * registration, a bad token is reported through a notification stored in session, followed by a
 * redirect.
 */
using System;
using System.Web;
using System.Web.Mvc;
#region + System base
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
#endregion + System base
using FenneNix;
using static FenneNix.Loggers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#region + AOW
using ELVODEX.Resources;
using System.IO;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;

#endregion + AOW
namespace ELVODEX.Controllers {
    public struct DisplayOrderStruct{
        public string propertyname {get;set;}
        public int displayorder {get; set;}
    }
    public class homeController : Controller {
        public ActionResult Index() {
            var pt = "Order Time";
            // In SaaS mode the page title stays "Order Time"; in all other modes it becomes "All
            // Orders".
            if (SystemVariables.IsSaaS == false)
            {
                pt = "All Orders";
            }
            return View(new PublicPageModel
            {
                PageTitle = pt
            });
        }


        [HttpGet]
        public ActionResult Register() {
            var rgmodel = new RegisterModel
            {
                PageTitle = MiscLabels.Registration
            };

            // A non-empty ref query value is copied into the model as the referrer; if it is
            // absent or empty, Referrer is left unset.
            if (!string.IsNullOrEmpty(Request.QueryString["ref"])) { rgmodel.Referrer = Request.QueryString["ref"].ToString(); };
            return View(rgmodel);
        }

        [HttpGet]
        public ActionResult RegisterTest() {
            var rgmodel = new RegisterModel
            {
                PageTitle = MiscLabels.Registration
            };

            return View(rgmodel);
        }

        public JsonResult CheckPriorRegistration(string email) {
            Notification n = null;
            var result = 0;

            if (n != null)
            {
                return Json(n, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult CompleteRegistration(string id)
        {
            Notification n = null;
            // A missing or malformed id makes the Guid constructor throw. The error is logged and
            // turned into a public-layout notification, which is saved in session, and the user is
            // redirected with its token. A well-formed id falls through to an empty response.
            try
            {
                Guid token = new Guid(id);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = SessionHelper.GetNotification(e, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
            }
            if (n != null)
            {
                return RedirectToAction("Index", "notification", new { token = SessionHelper.SaveNotificationInSession(n) });
            }
            return Content("");
        }

        public ActionResult TermsOfUse()
        {
            return Redirect("http://vendor.example/t-support-policy.aspx");
        }

        public ActionResult BetaAgreement()
        {
            // Outside beta builds the agreement is not shown; the request goes to TermsOfUse,
            // which redirects to the external terms page.
            if (SystemVariables.IsBeta)
            {
                LegalPageModel model = new LegalPageModel();
                var xml = GetXMLFilePath("betaagreement.xml");
                model.PageTitle = MiscLabels.BetaAgreement;
                model.Html = this.GetLegalHtml(xml);
                return View(model);
            }
            else
                return RedirectToAction("TermsOfUse");
        }


        public ActionResult Privacy()
        {
            return Redirect("http://vendor.example/t-privacy.aspx");
        }

        private string GetLegalHtml(string path)
        {
            string xslpath = HttpContext.Server.MapPath("~/Content/legal") + @"\" + "LegalDocTransform.xslt";
            return TransformXSL(path, xslpath);
        }
        private string GetXMLFilePath(string xmlfile)
        {
            string lcode = SessionHelper.GetRequestLanguage();
            string dpath = null;
            dpath = HttpContext.Server.MapPath("~/Content/legal");
            string path = dpath + @"\" + lcode;
            // The check is on the language folder, not on the file. For lcode "fr" the result is
            // legal\fr\betaagreement.xml when that folder exists, and legal\en\betaagreement.xml
            // otherwise.
            if (Directory.Exists(path) == false)
            {
                path = dpath + @"\" + "en";
            }

            return path + @"\" + xmlfile;
        }
        /// <summary>
        /// NonAction keeps this public helper from being routed as a controller action.
        /// </summary>
        [NonAction]
        public string TransformXSL(string XmlFile, string XslFile)
        {
            XPathDocument doc = new XPathDocument(XmlFile);

            XslCompiledTransform trans = new XslCompiledTransform();
            // These arguments disable the XSLT document() function and enable embedded script
            // blocks in the stylesheet.
            XsltSettings settings = new XsltSettings(false, true);
            trans.Load(XslFile, settings, null);
            StringBuilder htmlOutput = new StringBuilder();
            // The transform writes into htmlOutput through this writer, so the builder's text is
            // what gets returned as HTML.
            XmlTextWriter xw = new XmlTextWriter(new StringWriter(htmlOutput));
            trans.Transform(doc, xw);
            return htmlOutput.ToString();
        }

    }
}
