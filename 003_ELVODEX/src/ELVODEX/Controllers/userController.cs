/*
 * Serves the user-administration pages and AJAX checks: list redirect, edit form and save,
 * password reset mail, password change, email and user-group validation, and the admin check
 * before switching to company preferences. Most actions first check the session's IsMasterAdmin
 * flag and throw an Exception carrying localized text when it is false. The catch blocks log the
 * error and wrap it in a Notification. Redirecting actions store that Notification in session and
 * send only its key as y to the notification controller's Index. JSON actions return the
 * Notification itself, and some use an unthrown Exception merely to carry a success or
 * "True"/"False" message.
 */
using System;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;

namespace ELVODEX.Controllers
{
    public class userController : Controller
    {
        /// <summary>
        /// Non-master-admins get the UserAccess_View message; master admins are sent to the generic
        /// "fl" list action with the record type name, so RecordTypeEnum.User becomes y=User.
        /// </summary>
        public ActionResult Index()
        {
            if (!SessionHelper.GetSessionInfo().IsMasterAdmin)
            {
                Exception objException = new Exception(String.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));
                Notification objNotification = SessionHelper.GetNotification(objException, LayoutEnum.Public);
                // The Notification object stays in session and only the key returned by
                // SaveNotificationInSession travels in the query string.
                return RedirectToAction("Index", "notification", new { y = SessionHelper.SaveNotificationInSession(objNotification) });
            }
            return RedirectToAction("fl", "lists", new { y = RecordTypeEnum.User.ToString() });
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification objNotification = null;
            UserBaseEditModel objEdit = null;
            try
            {
                // The model is built before the access check because the check reads the model's
                // own AppSession; a failure in the constructor is caught by the same handler.
                objEdit = new UserBaseEditModel();

                if (!objEdit.AppSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                objEdit.LoadAll(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // Errors here use LayoutEnum.App, while the other actions in this controller use
                // LayoutEnum.Public.
                objNotification = SessionHelper.GetNotification(ex, LayoutEnum.App);
            }

            if (objNotification != null)
            {
                return RedirectToAction("Index", "notification", new { y = SessionHelper.SaveNotificationInSession(objNotification) });
            }
            return View(objEdit);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection form)
        {
            Notification objNotification = null;

            try
            {
                UserBaseEditModel objEdit = new UserBaseEditModel();

                if (!objEdit.AppSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                objEdit.SaveData(form);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                objNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (objNotification != null)
            {
                return RedirectToAction("Index", "notification", new { y = SessionHelper.SaveNotificationInSession(objNotification) });
            }
            // On success this redirects to Index, which checks access again and forwards to the
            // list.
            return RedirectToAction("Index", "user");
        }

        [HttpPost]
        public JsonResult ResetPassword(int id)
        {
            Notification objNotification = null;
            try
            {
                SessionInfo appSession = SessionHelper.GetSessionInfo();
                if (!appSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                // The service and user are dynamic, so Email, ResetPasswordGuid and FullName are
                // resolved at runtime; a missing member throws a binder exception, which the catch
                // reports as GenericError.
                dynamic objService = new LoginService(appSession);
                dynamic objUser = objService.Load(RecordTypeEnum.User, id);

                if (!string.IsNullOrEmpty(objUser.Email))
                {
                    // The result is assigned back to objUser, and the guid read below comes from
                    // that returned object.
                    objUser = objService.GeneratePasswordResetGuid(objUser);
                    string strBaseURL = SystemVariables.SiteUrl;
                    string strResetPasswordBody =
                        string.Format("{0}/account/ResetPassword?id={1}", strBaseURL, objUser.ResetPasswordGuid.ToString());

                   string strMsgBody = string.Format(Resources.EmailMsgs.ResetPasswordBody, objUser.FullName, strResetPasswordBody);

                    EmailSender objEsender = new EmailSender(SessionHelper.GetSessionInfo());
                    objEsender.Send(objUser.Email, Resources.EmailMsgs.ResetPasswordSubject, strMsgBody);
                    // The Exception is never thrown; it only carries the ResetPasswordEmail
                    // success text into the Notification returned as JSON.
                    objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.ResetPasswordEmail), LayoutEnum.Public);
                }
                else
                {
                    objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.CannotResetPassword), LayoutEnum.Public);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // The real error is only logged; the caller always receives the generic message.
                objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError),LayoutEnum.Public);
            }

            return Json(objNotification, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult ChangePassword(int id)
        {
            LoginModel objLogin = new LoginModel();
            objLogin.PageTitle = Resources.UIMsgs.ResetPassword;
            // The int id from the route is handed to the view as ResetPasswordGuid; this GET
            // action performs no access check.
            ViewBag.ResetPasswordGuid = id;
            return View(objLogin);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChangePassword(FormCollection formCollection)
        {
            Notification objNotification = null;
            try
            {
                SessionInfo appSession = SessionHelper.GetSessionInfo();
                // Unlike the other actions, access here requires the session's AOId to equal
                // SystemConsts.AdminUserId.
                if (appSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                // Convert.ToInt32 returns 0 for a missing field and throws FormatException for
                // non-numeric text, which ends in GenericError.
                int intId = Convert.ToInt32(formCollection["Id"]);
                string strPassword = formCollection["Password"];
                string strConfirmPassword = formCollection["ConfirmPassword"];

                UserService objUserService = new UserService(appSession);
                // The password changes only when ValidatePassword accepts the pair; otherwise the
                // InvalidPasswords notification is shown and nothing is saved.
                var blnMatch = objUserService.ValidatePassword(strPassword, strConfirmPassword);

                if (blnMatch)
                {
                    objUserService.ChangePassword(intId, strPassword, RecordTypeEnum.User);
                }
                else
                {
                    objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidPasswords), LayoutEnum.Public);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError),LayoutEnum.Public);
            }

            if (objNotification != null)
            {
                return RedirectToAction("Index", "notification", new { y = SessionHelper.SaveNotificationInSession(objNotification) });
            }
            return RedirectToAction("Index", "user");
        }

        /// <summary>
        /// The client reads the Notification's message as "True" (email usable) or "False". If
        /// neither branch below runs, as in SaaS mode with a 0 or positive result, objNotification
        /// stays null and objRef, never assigned, is serialized instead.
        /// </summary>
        public JsonResult CheckEmail(string email, int id)
        {
            Notification objNotification = null;
            EntityRef objRef = null;
            try
            {
                var editModel = new UserBaseEditModel();
                if (!editModel.AppSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));


                UserService userService = new UserService(editModel.AppSession);
                int intEmailMatchesUser = userService.CheckUserEmail(email, id);

                //when saas and user for a different tenant is found, UserService.CheckUserEmail returns 0. LoginService.CheckUseremail puts a negative number in loginEmailMatches if it finds different user for a different tenant  
                if (intEmailMatchesUser == -1 || (intEmailMatchesUser == 0 && !SystemVariables.IsSaaS))
                {
                    // Login records are checked when the user search returned -1, or returned 0
                    // outside SaaS.
                    LoginService objLoginService = new LoginService(SessionHelper.GetSessionInfo());
                    // The user's own login is loaded so that its Id can be excluded from the login
                    // email search.
                    Login objUserExclude = objLoginService.Load(RecordTypeEnum.User, id);
                    //your email matches your login, don't ask for verification
                    int loginEmailMatches = objLoginService.CheckUserEmail(email, objUserExclude.Id);
                    // The larger result wins. If the user search gave -1 and logins give 0, the
                    // result becomes 0 and the email is reported usable. A login result of 2 turns
                    // 0 into 2.
                    if (loginEmailMatches > intEmailMatchesUser)
                    {
                        intEmailMatchesUser = loginEmailMatches;
                    }
                    // The condition reduces to intEmailMatchesUser == 0, so the message is "True"
                    // only for zero. Both -1 and any positive count give "False".
                    objNotification = SessionHelper.GetNotification(new Exception(((intEmailMatchesUser == -1 || intEmailMatchesUser > 0) ? false : true).ToString()), LayoutEnum.Public);
                    objNotification.Title = "Success";
                }
                else if (intEmailMatchesUser > 0 && !SystemVariables.IsSaaS) // allow saas users to share email with other tenants
                {
                    // Outside SaaS a positive user match answers "False" at once, without
                    // consulting logins.
                    objNotification = SessionHelper.GetNotification(new Exception((false).ToString()), LayoutEnum.Public);
                    objNotification.Title = "Success";
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            if (objNotification != null)
            {
                return Json(objNotification, JsonRequestBehavior.AllowGet);
            }
            return Json(objRef, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The JSON result carries Title "Success" when ValidateUserGroup accepts the group for the
        /// user, and otherwise Title "Error" with the UserGroupInvalid message.
        /// </summary>
        public JsonResult CheckUserGroup(int userGroupId, int userId)
        {
            Notification objNotification = null;
            try
            {
                var editModel = new UserBaseEditModel();
                if (!editModel.AppSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                if (editModel.ValidateUserGroup(userId, userGroupId))
                {
                    objNotification = new Notification { Title = "Success" };
                }
                else
                {
                    objNotification = new Notification { Title = "Error", Message = ValidationErrors.UserGroupInvalid };
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                objNotification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            return Json(objNotification, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Requires a master-admin session and a target user whose role is
        /// SystemConsts.AdminRoleId; when both hold, it redirects to the companypref Index.
        /// </summary>
        public ActionResult SwitchMasterAdmin(int id)
        {
            Notification objNotification = null;
            try
            {
                var appSession = SessionHelper.GetSessionInfo();
                if (!appSession.IsMasterAdmin)
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.User)));

                UserService svc = new UserService(appSession);
                var user = svc.Load(id);
                if(user.RoleRef.Id != SystemConsts.AdminRoleId)
                    throw new Exception(ValidationErrors.UserMustBeAdmin);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                objNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (objNotification != null)
            {
                return RedirectToAction("Index", "notification", new {y = SessionHelper.SaveNotificationInSession(objNotification)});
            }
            return RedirectToAction("Index", "companypref");
        }
    }
}
