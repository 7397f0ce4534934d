/*
 * Serves the email template editor page and checks template text. CheckTemplateText converts the
 * merge tokens in the body and the subject through one notification template model. Both
 * conversions write into the same SpecialNotification, which is passed by reference. The token
 * data collected there is returned as JSON next to the converted strings, or the notification is
 * returned as JSON if anything throws.
 */
using System;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    public class emailEditTemplateController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        public JsonResult CheckTemplateText(string subjectText, string templateText)
        {
            Notification notification = null;
            string mergedTemplate = string.Empty;
            string mergedsubject = string.Empty;
            SavedTemplateEditModel model = null;

            SpecialNotification sp = new SpecialNotification();
            try
            {
                model = new SavedTemplateEditModel(TemplateTypeEnum.Notification);

                // Empty or null text is skipped, so its merged value in the reply stays an empty
                // string.
                if (!string.IsNullOrEmpty(templateText))
                {
                    // The false and true flags separate body text from subject text. Both calls
                    // add to the same sp, and the reply reads sp.Subject, sp.Template and sp.row.
                    mergedTemplate = model.ChangeMergeTokenFormat(templateText, false, ref sp);
                }

                if (!string.IsNullOrEmpty(subjectText))
                {
                    mergedsubject = model.ChangeMergeTokenFormat(subjectText, true, ref sp);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The layout is cleared so that the JSON notification carries no page layout.
                notification.Layout = LayoutEnum.None;
            }

            // AllowGet lets the JSON reply go to GET requests as well as POSTs.
            return notification != null ? Json(notification, JsonRequestBehavior.AllowGet)
                                      : Json(new
                                      {
                                          subject = new
                                          {
                                              subject = sp.Subject,
                                              mergedsubject = mergedsubject
                                          },
                                          template = new
                                          {
                                              fields = sp.Template,
                                              mergedtemplate = mergedTemplate,
                                              row = sp.row
                                          },
                                      }, JsonRequestBehavior.AllowGet);
        }

    }
}
