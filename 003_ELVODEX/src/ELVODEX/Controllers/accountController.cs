/*
 * Handles public account pages: sign-in, forgotten-password email, password reset and set screens,
 * and sign-out. Each POST action builds a SessionInfo, puts it in session state, and hands it to
 * LoginService or EmailSender. Failures are caught and turned into a Notification with the public
 * layout. That notification is saved in session and shown by redirecting to the notification
 * controller's Index with the returned id. Most actions clear the session in a finally block, so
 * no session info outlives a single request.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static FenneNix.Loggers;
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX.Controllers
{
    public class accountController : Controller
    {
        /// <summary>
        /// An empty targetPath is the default; the value is only kept on the model here, and the
        /// POST action follows it only if it comes back as a non-empty, local TargetUrl form field.
        /// </summary>
        public ActionResult Login(string targetPath="")
        {
            LoginModel m = new LoginModel();
            m.PageTitle = Resources.UIMsgs.Login;
            m.TargetRedirectUrl = targetPath;
            return View(m);            
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Login(FormCollection formCollection)
        {
            ApplicationLogger.Info("Login started");
            string email = formCollection["Email"];
            string password = formCollection["Password"];
            Notification n = null;
            try
            {
                // Returns normally only when the credentials are valid and the account is not
                // locked; every other outcome throws, which falls through to the notification
                // redirect below.
                LoginNonSasS(email, password);
                // Url.IsLocalUrl limits redirects to this site; any missing, empty or non-local
                // TargetUrl falls back to the app home page.
                if (formCollection.AllKeys.Contains("TargetUrl") &&
                     formCollection["TargetUrl"] != null &&
                     formCollection["TargetUrl"] != "" &&
                     Url.IsLocalUrl(formCollection["TargetUrl"]))
                    return Redirect(formCollection["TargetUrl"]);

                return RedirectToAction("Index", "apphome");
            }
            catch (Exception ex)
            {
                // GetNotification is given the layout and then has Layout set again to Public, so
                // the notification page renders with the public layout.
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
            }
            return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(n) });
        }

        public ActionResult ForgotPassword()
        {
            LoginModel m = new LoginModel();
            m.PageTitle = Resources.UIMsgs.ForgotPassword;
            return View(m);
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ForgotPassword(FormCollection formCollection)
        {
            string email = formCollection["Email"];
            Notification notification=null;
            try
            {
                dynamic login = null;

                // The session info is keyed by the email and stored before LoginService is built,
                // because the service and EmailSender both take it in their constructors.
                SessionInfo sessionInfo = new SessionInfo(email);
                SessionHelper.SaveSessionInfoInSessionState(sessionInfo);
                LoginService service = new LoginService(sessionInfo);
                login = service.Load(email);
                // The login is reloaded from the result, which carries the new ResetPasswordGuid
                // used in the emailed link.
                login = service.GeneratePasswordResetGuid(login);

                // Builds a link such as SiteUrl + "/account/ResetPassword?id=" + guid, which the
                // HttpGet ResetPassword action binds to its Guid id parameter.
                string resetPasswordMessage = string.Format("{0}/account/ResetPassword?id={1}", SystemVariables.SiteUrl,
                                                            login.ResetPasswordGuid.ToString());
                string message = string.Format(Resources.EmailMsgs.ResetPasswordBody, login.FullName, resetPasswordMessage);
                EmailSender emailSender = new EmailSender(sessionInfo);
                emailSender.Send(login.Email, Resources.EmailMsgs.ResetPasswordSubject, message);
                // Success is also reported through GetNotification, by wrapping the instruction
                // text in an Exception so the same notification page displays it.
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.FollowEmailInstructionsResetPassword), LayoutEnum.Public);
                notification.Title = Resources.UIMsgs.ForgotPassword;
                notification.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(notification) });
            }
            catch (Exception ex)
            {
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification",
                                        new {notificationId = SessionHelper.SaveNotificationInSession(notification)});
            }
            finally
            {
                // Runs after either return is evaluated, so the notification id has already been
                // stored before the session is cleared.
                SessionHelper.ClearSession();
            }
        }
        
        [HttpGet]
        public ActionResult ResetPassword(Guid id)
        {
            Notification n = null;

            try
            {
                // The session info is keyed by the reset guid instead of an email.
                SessionInfo sessionInfo = new SessionInfo(id);
                SessionHelper.SaveSessionInfoInSessionState(sessionInfo);

                LoginModel m = new LoginModel();
                m.PageTitle = Resources.UIMsgs.ResetPassword;
                ViewBag.ResetPasswordGuid = id;
                // Reset and set password share the user ChangePassword view; the guid goes through
                // ViewBag so the form can post it back as id.
                return View("~/Views/user/ChangePassword.cshtml", m);
            }
            catch (Exception ex)
            {
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(n) });
            }
            finally
            {
                SessionHelper.ClearSession();
            }

        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ResetPassword(Guid id, FormCollection formCollection)
        {
            string password = formCollection["Password"];
            Notification n = null;
            try
            {
                // Reads whatever SessionInfo is in session state at the time of this POST and
                // passes it to LoginService together with the posted guid.
                SessionInfo sessionInfo = SessionHelper.GetSessionInfo();
                LoginService service = new LoginService(sessionInfo);
                // Any failure here, such as an unknown guid, throws and is shown as a notification
                // rather than returning to Login.
                service.ResetPassword(password, id);


                SessionHelper.ClearSession();
                return RedirectToAction("Login");
            }
            catch (Exception ex)
            {
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(n) });
            }
            finally
            {
                SessionHelper.ClearSession();
            }
        }


        [HttpGet]
        public ActionResult SetPassword(Guid id)
        {
            Notification n = null;
            try
            {
                LoginModel m = new LoginModel();
                // Uses the same view as ResetPassword, with only the title changed; no SessionInfo
                // is stored for this guid.
                m.PageTitle = Resources.MiscLabels.SetPassword;
                ViewBag.ResetPasswordGuid = id;
                return View("~/Views/user/ChangePassword.cshtml", m);
            }
            catch (Exception ex)
            {
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(n) });
            }
            finally
            {
                SessionHelper.ClearSession();
            }

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SetPassword(Guid id, FormCollection formCollection)
        {
            string password = formCollection["Password"];
            Notification n = null;
            try
            {
                // Clears the session and sends the user to Login; the posted password is read but
                // not passed on.
                SessionHelper.ClearSession();
                return RedirectToAction("Login");
            }
            catch (Exception ex)
            {
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.Public;
                return RedirectToAction("Index", "notification", new { notificationId = SessionHelper.SaveNotificationInSession(n) });
            }
            finally
            {
                SessionHelper.ClearSession();
            }
        }
        [HttpGet]
        public ActionResult Logout()
        {
            try
            {
                // Errors while logging off are logged and swallowed, so sign-out always ends at
                // the Login page with the session cleared.
                SessionHelper.LogOffUser();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex,ex.Message);
            }
            finally
            {
                SessionHelper.ClearSession();
            }

            return RedirectToAction("Login");
        }
        /// <summary>
        /// Loads the login by email and either records a successful sign-in or counts a failure,
        /// throwing an exception whose message is shown to the user.
        /// </summary>
        private void LoginNonSasS(string email, string password)
        {
            SessionInfo sf = new SessionInfo(email);
            SessionHelper.SaveSessionInfoInSessionState(sf);
            Login login = null;
            LoginService service = new LoginService(sf);
            login = service.Load(email);
            if (service.IsPasswordValid(login, password))
            {
                // The lock is checked only after the password matches. A locked account with the
                // right password throws without saving, so its failure count is not reset.
                if (login.IsLocked)
                    throw new Exception(ValidationErrors.UserAccountLocked);
                login.LoginAttemptsFailed = 0;
                login.IsLoggedIn = true;
                service.Save(login);
                return;
            }
            // Failed attempts add up across requests because the count is saved on the login
            // record. If the limit were 3, the third failure in a row sets IsLocked and reports
            // the locked message.
            login.LoginAttemptsFailed++;
            string message = ValidationErrors.InvalidLoginMessage;
            // Uses >= rather than ==, so further wrong passwords on an already locked account keep
            // returning the locked message.
            if (login.LoginAttemptsFailed >= SystemConsts.DefaultAllowedLoginAttempts)
            {
                login.IsLocked = true;
                message = ValidationErrors.UserAccountLocked;
            }
            service.Save(login);
            throw new Exception(message);
        }
    }
}
