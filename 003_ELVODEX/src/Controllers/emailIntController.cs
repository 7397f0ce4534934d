/*
 * Connects and disconnects a user's email integration by the OAuth 2.0 authorization code flow.
 * Index gives the session a random state value once. The provider's redirect lands on ac. ac
 * checks the returned state against the session value, stores the integration type and an initial
 * sync time, and writes the received code into every encrypted line of the integration XML file.
 * It then calls GetAccessToken, which exchanges the code at the provider's token endpoint and
 * saves the encrypted response for the user. Disconnect deletes the user's integration record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Specialized;
using Newtonsoft.Json;
using FenneNix;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    public class emailIntController : Controller
    {
        public ActionResult Index()
        {
            // The state is created only when missing, so repeated visits in one session keep the
            // same value and an earlier authorization link still matches it. The "N" format gives
            // 32 hex digits without dashes.
            if (Session["emailIntState"] == null)
                Session["emailIntState"] = Guid.NewGuid().ToString("N");
            return View();
        }

        public ActionResult ac()
        {
            Notification notification = null;
            SessionInfo sessionInfo = SessionHelper.GetSessionInfo();
            UserEmailIntegrationService service = new UserEmailIntegrationService(sessionInfo);



            try
            {
                // The "code" query value is the authorization code that the provider returns, and
                // it is later exchanged for a token.
                string accessToken = Request.QueryString["code"];
                // The state parameter is expected to be base64 of UTF-8 JSON holding "state" and
                // "type" keys. A missing or malformed value throws here and ends up in the
                // notification.
                byte[] data = Convert.FromBase64String(Request.QueryString["state"]);
                var accountDetail = (Dictionary<string, object>)JsonHelper.ToObject<object>(System.Text.Encoding.UTF8.GetString(data));
                object state;
                // The request is refused unless the session holds a state and the returned JSON
                // carries an equal "state" value, so a callback from another session or a stale
                // link fails.
                if (Session["emailIntState"] == null || !accountDetail.TryGetValue("state", out state) || !Session["emailIntState"].Equals(state))
                    throw new Exception(Resources.UIMsgs.EmailIntgRetryConnect);

                var value = accountDetail["type"];

                // The "type" value is matched as a string against the integration type list. If
                // nothing matches, FirstOrDefault yields no value.
                var type = EnumHelper<EmailIntTypeEnum>.GetSelectList(null).Where(e => e.Value == value.ToString()).Select(en => en.Value);

                service.UpdateMultiple(sessionInfo.AOId, new Dictionary<string, object>()
                {
                    {"LastEmailSyncDateTime",DateTime.Now.Date.AddMinutes(-1) },
                    { "EmailIntType", Convert.ToInt32(type.FirstOrDefault()) }
                });

                string[] lines = System.IO.File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "emailIntEncodedXml.txt"));

                var encryptedLines = new List<string>();
                // Every line is decrypted, parsed as XML, given the new code in
                // ncemailIntegration/access_code and re-encrypted. A line without those elements
                // throws.
                foreach (var item in lines)
                {
                    XDocument doc = XDocument.Parse(CryptoHelper.DecryptData(item, "<encryption-key>"));
                    doc.Element("ncemailIntegration").Element("access_code").Value = accessToken;
                    var encryptedData = CryptoHelper.EncryptData(doc.ToString(), "<encryption-key>");
                    encryptedLines.Add(encryptedData);
                }
                // The file is written only after all lines have been processed, so a failure
                // inside the loop leaves it unchanged.
                System.IO.File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "emailIntEncodedXml.txt"), encryptedLines);

                // Any failure in the exchange, including the "400" exception thrown there, is
                // replaced by the retry message shown to the user.
                try
                {
                    GetAccessToken(Convert.ToInt32(type.FirstOrDefault()), accessToken, "<encryption-key>");
                }
                catch
                {
                    throw new Exception(Resources.UIMsgs.EmailIntgRetryConnect);
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }


            // The user returns to the company preferences page after a success, or gets a partial
            // notification view after a failure.
            return notification != null ? (ActionResult)PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification })
                : RedirectToAction("Index", "companypref");
        }

        public ActionResult Disconnect()
        {
            Notification notification = null;
            try
            {
                SessionInfo info = SessionHelper.GetSessionInfo();
                // Removes the integration stored for the current AOId. The encrypted XML file is
                // not touched.
                new UserEmailIntegrationService(info).Delete(info.AOId);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            return notification != null ? (ActionResult)PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification })
                       : RedirectToAction("Index", "companypref");
        }

        /// <summary>
        /// Runs the token exchange for the integration type given as an int. Every endpoint and
        /// client value is read from the encrypted configuration through EmailIntUtil with the
        /// given key. On success the whole response text is encrypted and saved as the user's
        /// EmailIntegrationSettingsJson. Any failure is logged and rethrown as Exception("400").
        /// </summary>
        public void GetAccessToken(int type, string code, string key)
        {
            SessionInfo sessionInfo = SessionHelper.GetSessionInfo();
            EmailIntUtil util = new EmailIntUtil(SessionHelper.GetSessionInfo());
            using (WebClient client = new WebClient())
            {
                // Only one integration type gets an explicit form content-type header here.
                if (type == (int)EmailIntTypeEnum.Outlook365)
                {
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                }

                try
                {
                    // The POST body carries the standard token request fields: grant_type, code,
                    // client_id, client_secret and redirect_uri. Each value except the code comes
                    // from the configuration for this type.
                    byte[] result = client.UploadValues(new Uri(util.GetInfo(InfoFromXMLEnum.getAccessTokenUrl, key, EnumHelper<EmailIntTypeEnum>.GetType(type))), "POST", new NameValueCollection()
                {
                    { "grant_type", util.GetInfo(InfoFromXMLEnum.authorization_code, key, EnumHelper<EmailIntTypeEnum>.GetType(type)) },
                    { "code", code },
                    { "client_id", util.GetInfo(InfoFromXMLEnum.client_id, key, EnumHelper<EmailIntTypeEnum>.GetType(type)) },
                    { "client_secret",  util.GetInfo(InfoFromXMLEnum.client_secret, key, EnumHelper<EmailIntTypeEnum>.GetType(type)) },
                    { "redirect_uri",  util.GetInfo(InfoFromXMLEnum.redirect_uri, key, EnumHelper<EmailIntTypeEnum>.GetType(type)) }
                });

                    // The raw response body is kept as text without being parsed.
                    dynamic accessToekn = System.Text.Encoding.ASCII.GetString(result);

                    var encryptedData = CryptoHelper.EncryptData(accessToekn, key);
                    UserEmailIntegrationService service = new UserEmailIntegrationService(sessionInfo);
                    service.UpdateSingle(sessionInfo.AOId, encryptedData, "EmailIntegrationSettingsJson");
                }
                catch (Exception ex)
                {
                    ApplicationLogger.Error(ex, ex.Message);
                    throw new Exception("400");
                }
            }
        }
    }
}
