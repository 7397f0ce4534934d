/*
 * Sends email for the session's user through either the Gmail API or the Outlook REST API, using
 * OAuth tokens. Client ids, secrets, token and API URLs come from a text file in which every line
 * is encrypted XML, decrypted with the caller's key. The user's token JSON is stored encrypted
 * through UserEmailIntegrationService. The Gmail path builds MIME text and sends it through
 * GmailService. The Outlook path posts a JSON draft, then each attachment, then a send request. On
 * an HTTP 401 either path refreshes the token, stores the new token JSON, and calls itself again
 * with the new settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Xml.Linq;
using AE.Net.Mail;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// Keeps the session that supplies the current user id (AOId) and access to services; every
    /// instance method works under it, while GetPreferences is static and takes the session as an
    /// argument.
    /// </summary>
    public class EmailIntUtil
    {
        /// <summary>
        /// Preference names under which GetInfo stores the Gmail redirect URL and attachment path;
        /// the Outlook pair below plays the same role for the other type.
        /// </summary>
        public static string GmailPreferencesUrl = "gmailPreferencesUrl";
        public static string GmailPreferencesAttachment = "gmailPreferencesAttachment";
        public static string OutlookPreferencesUrl = "outlookPreferencesUrl";
        public static string OutlookPreferencesAttachment = "outlookPreferencesAttachment";

        /// <summary>
        /// Set once in the constructor and used for user lookups, preference saves and token
        /// storage.
        /// </summary>
        private SessionInfo _session;

        public EmailIntUtil(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>
        /// Get informations from EmailIntXml need key
        /// </summary>
        public string GetInfo(InfoFromXMLEnum info, string key, EmailIntTypeEnum type)
        {
            // Each line of the file is decrypted and parsed on its own, and every case below loops
            // over all lines while overwriting returnValue, so the last line's value wins; an
            // empty file returns string.Empty.
            string[] contents = System.IO.File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "emailIntEncodedXml.txt"));
            string returnValue = string.Empty;
            switch (info)
            {
                case InfoFromXMLEnum.client_id:
                    foreach (string content in contents)
                    {
                        // Picks the first system element whose type attribute equals the enum's
                        // integer value as text, so a type whose value is 1 matches type="1"; when
                        // no element matches, FirstOrDefault gives null and reading Value throws a
                        // NullReferenceException.
                        returnValue =
                            XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("client_id")).ToList().FirstOrDefault().Value;
                    }
                    break;
                case InfoFromXMLEnum.client_secret:
                    foreach (string content in contents)
                    {
                        returnValue =
                            XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("client_secret")).ToList().FirstOrDefault().Value;
                    }
                    break;
                // redirect_uri sits directly under the root, shared by both types, and this case
                // also saves the redirect URL and attachment-path preferences for the given type
                // when they are absent.
                case InfoFromXMLEnum.redirect_uri:
                    foreach (string content in contents)
                    {
                        XDocument xDocumentDecrypted = XDocument.Parse(CryptoHelper.DecryptData(content, key));
                        // The stored value is URL-unescaped, and then tabs and line breaks are
                        // stripped, so a value wrapped across lines in the XML becomes one path.
                        returnValue = Uri.UnescapeDataString(xDocumentDecrypted.Element("ncemailIntegration").Element("redirect_uri").Value);
                        //remove whitespace and newline symbols
                        returnValue = System.Text.RegularExpressions.Regex.Replace(returnValue, @"\t|\n|\r", "");
                        //prepend machine address and port
                        HttpRequest request = HttpContext.Current.Request;
                        // Requires a live HttpContext, which means this case only works during a
                        // web request; the virtual path is then given exactly one leading slash,
                        // and the root "/" is kept unchanged.
                        String appPath = HttpRuntime.AppDomainAppVirtualPath;
                        if (appPath != "/")
                        {
                            appPath = "/" + appPath.TrimStart('/');
                        }
                        string schemeDelimiter = string.Format("{0}:", request.Url.Scheme);
                        string hostDelimiter = string.Format("//{0}{1}", request.Url.Authority, appPath);
                        // The result is the scheme, "//", the request authority (host and port),
                        // the virtual path and the cleaned stored value, so the redirect URL
                        // follows whatever address the current request arrived on.
                        returnValue = schemeDelimiter + hostDelimiter + returnValue;

                        //save redirect url in preferences when missing
                        CompanyPref preferencesUrl = GetPreferences(_session).Where(p => p.PreferenceName == (type == EmailIntTypeEnum.Gmail ? GmailPreferencesUrl : OutlookPreferencesUrl)).FirstOrDefault();
                        // A preference is only created when missing; an existing one is never
                        // updated, even if a later request comes in on a different host.
                        if (preferencesUrl == null)
                        {
                            preferencesUrl = new CompanyPref()
                            {
                                PreferenceName = type == EmailIntTypeEnum.Gmail ? GmailPreferencesUrl : OutlookPreferencesUrl,
                                PreferenceValue = returnValue
                            };
                            new CompanyPrefService(_session).Save(preferencesUrl);
                        }
                        //save attachment url
                        string preferencesAttachmentPath = xDocumentDecrypted.Element("ncemailIntegration").Element("attachmentPath").Value;
                        CompanyPref preferencesAttachment = GetPreferences(_session).Where(p => p.PreferenceName == (type == EmailIntTypeEnum.Gmail ? GmailPreferencesAttachment : OutlookPreferencesAttachment)).FirstOrDefault();
                        if (preferencesAttachment == null)
                        {
                            preferencesAttachment = new CompanyPref()
                            {
                                PreferenceName = type == EmailIntTypeEnum.Gmail ? GmailPreferencesAttachment : OutlookPreferencesAttachment,
                                PreferenceValue = preferencesAttachmentPath
                            };
                            new CompanyPrefService(_session).Save(preferencesAttachment);
                        }
                    }
                    break;
                // Returns the root refresh_token element, and both refresh methods send this value
                // as grant_type; the user's own refresh token comes from GetRefreshToken instead.
                case InfoFromXMLEnum.refresh_token:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Element("refresh_token").Value;
                    }
                    break;
                // This case reads the grant_type element, not an element named after the enum
                // value.
                case InfoFromXMLEnum.authorization_code:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Element("grant_type").Value;
                    }
                    break;
                case InfoFromXMLEnum.getAccessTokenUrl:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("getAccessTokenUrl")).ToList().FirstOrDefault().Value;
                    }
                    break;
                case InfoFromXMLEnum.getMessageListUrl:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("getMessageListUrl")).ToList().FirstOrDefault().Value;

                    }
                    break;
                case InfoFromXMLEnum.getMessageUrl:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("getMessageUrl")).ToList().FirstOrDefault().Value;

                    }
                    break;
                case InfoFromXMLEnum.getAttachmentUrl:
                    foreach (string content in contents)
                    {
                        returnValue = XDocument.Parse(CryptoHelper.DecryptData(content, key)).Element("ncemailIntegration").Elements("system")
                                .Where(a => a.Attribute("type").Value == ((int)type).ToString())
                                .Select(c => c.Element("getAttachmentUrl")).ToList().FirstOrDefault().Value;
                    }
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Get user preferences for EmailIntegration
        /// </summary>
        public static List<CompanyPref> GetPreferences(SessionInfo session)
        {
            // Returns every preference the service lists for the session; callers filter it by
            // PreferenceName.
            return new CompanyPrefService(session).List();
        }

        /// <summary>
        /// Builds the Gmail message: key 0 of emails must exist and holds the To addresses, key 1
        /// holds Cc and key 2 holds Bcc, each as a ';'-separated list, and the Count checks assume
        /// those keys run from 0 upward.
        /// </summary>
        public string BuildMessage(SessionInfo session, Dictionary<int, string> emails, string subject, string Body, List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachments)
        {
            // The sender is the session user's stored email, and the MailAddress constructor
            // throws when it is empty or malformed.
            User user = new UserService(session).Load(session.AOId);

            AE.Net.Mail.MailMessage mailmsg = new AE.Net.Mail.MailMessage
            {
                Subject = subject,
                Body = Body,
                From = new System.Net.Mail.MailAddress(user.Email)
            };

            // To
            foreach (string r in emails[0].Split(';').ToList())
            {
                // Splitting "a;;b; " on ';' gives "a", "", "b" and " ", and only "a" and "b" pass
                // this check; each kept segment must parse as an address or MailAddress throws.
                if (!string.IsNullOrWhiteSpace(r))
                {
                    mailmsg.To.Add(new System.Net.Mail.MailAddress(r));
                }
            }
            // Cc
            if (emails.Count > 1)
            {
                foreach (string r in emails[1].Split(';').ToList())
                {
                    if (!string.IsNullOrWhiteSpace(r))
                    {
                        mailmsg.Cc.Add(new System.Net.Mail.MailAddress(r));
                    }
                }
            }
            // Bcc
            if (emails.Count > 2)
            {
                foreach (string r in emails[2].Split(';').ToList())
                {
                    if (!string.IsNullOrWhiteSpace(r))
                    {
                        mailmsg.Bcc.Add(new System.Net.Mail.MailAddress(r));
                    }
                }
            }
            // File
            if (files != null)
            {
                foreach (HttpPostedFileBase pFile in files)
                {
                    // Reads ContentLength bytes from the posted stream's current position into
                    // memory for the attachment.
                    byte[] Bytes = new BinaryReader(pFile.InputStream).ReadBytes(pFile.ContentLength);
                    mailmsg.Attachments.Add(new AE.Net.Mail.Attachment(Bytes,
                                                        pFile.ContentType,
                                                        pFile.FileName,
                                                        false));
                }
            }
            if (attachments != null)
            {
                foreach (var pFile in attachments)
                {
                    // System.Net.Mail attachments are copied through GetByte, which reads their
                    // content stream from its current position to the end.
                    byte[] Bytes = GetByte(pFile.ContentStream);
                    mailmsg.Attachments.Add(new AE.Net.Mail.Attachment(Bytes,
                                                        pFile.ContentType.Name, pFile.Name, false));
                }
            }
            // Round-trips the local time through the "o" format and parses it back to stamp the
            // message date.
            mailmsg.Date = DateTime.Parse(DateTime.Now.ToString("o"));

            StringWriter strmsg = new StringWriter();
            // Save writes the complete MIME text, with headers, body and attachments, into the
            // writer.
            mailmsg.Save(strmsg);
            // The Gmail raw field takes URL-safe base64, so '+' becomes '-' and '/' becomes '_';
            // '=' padding is left in place.
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(strmsg.ToString())).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decrypt and jsonObject deserializer to object
        /// </summary>
        public EmailIntegrationSettingJson GetConfig(string conf, string key)
        {
            // conf is the encrypted token-settings JSON; it is decrypted with key and
            // deserialized.
            return JsonHelper.ToObject<EmailIntegrationSettingJson>(CryptoHelper.DecryptData(conf, key));

        }

        /// <summary>
        ///Get key and APp Secret from Xml file
        /// </summary>
        public Dictionary<string, string> GetKeyAndAppSecret(EmailIntTypeEnum type, string key)
        {
            string keyId = GetInfo(InfoFromXMLEnum.client_id, key, type);
            string appSecret = GetInfo(InfoFromXMLEnum.client_secret, key, type);
            // Returns a one-entry dictionary keyed by client id with the secret as its value;
            // callers read it through FirstOrDefault.
            return new Dictionary<string, string>() { { keyId, appSecret } };

        }

        /// <summary>
        /// Use Gmail.API to send email
        /// </summary>
        public Google.Apis.Gmail.v1.Data.Message SendGmailEmail(EmailIntTypeEnum type, string key, Dictionary<int, string> emailDictionary, string subject, string Body, List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachements, EmailIntegrationSettingJson config)
        {
            // The MIME text is built before credentials are set up, so a malformed address throws
            // before any network call.
            string message = BuildMessage(_session, emailDictionary, subject, Body, files, attachements);
            Google.Apis.Gmail.v1.Data.Message email = null;
            var dicKeyAppSecret = GetKeyAndAppSecret(type, key);
            // the flow refreshes the token where the program gets it (the token URL of the data file, as RefreshTokenGmail)
            AuthorizationCodeFlow.Initializer init = new AuthorizationCodeFlow.Initializer(GoogleAuthConsts.OidcAuthorizationUrl, GetInfo(InfoFromXMLEnum.getAccessTokenUrl, key, type))
            {
                ClientSecrets = new ClientSecrets
                {
                    ClientId = dicKeyAppSecret.FirstOrDefault().Key,
                    ClientSecret = dicKeyAppSecret.FirstOrDefault().Value
                }
            };
            // The credential starts from the stored access and refresh tokens, and the string
            // argument is the user id that the flow associates with these tokens.
            UserCredential credential = new UserCredential(
                                        new AuthorizationCodeFlow(init),
                                        "All Orders",
                                         new TokenResponse
                                         {
                                             AccessToken = config.access_token,
                                             RefreshToken = config.refresh_token
                                         });
            GmailService service = new GmailService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "All Orders"
            });
            try
            {
                // "me" names the authenticated user, and the base64url text from BuildMessage goes
                // in the Raw field.
                email = service.Users.Messages.Send(new Google.Apis.Gmail.v1.Data.Message { Raw = message }, "me").Execute();
            }
            catch (Exception excep)
            {
                // Only a WebException carrying an HTTP 401 response triggers RefreshTokenGmail and
                // a recursive call with the new settings; any other exception is caught here, and
                // the method returns null.
                if (excep is WebException)
                {
                    WebException ex = ((WebException)excep);
                    if (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        try
                        {
                            config = RefreshTokenGmail(type, key);
                            email = SendGmailEmail(type, key, emailDictionary, subject, Body, files, attachements, config);
                        }
                        catch (WebException ecx)
                        {
                            // A WebException raised by the refresh or the retry is rethrown as a
                            // new WebException that carries only the original message.
                            throw new WebException(ecx.Message);
                        }
                    }
                }
            }
            return email;
        }

        /// <summary>
        /// Use oulook.API to send email
        /// </summary>
        public string SendEamilOutlook(EmailIntTypeEnum type, string key, Dictionary<int, string> emailDictionary, string subject, string Body, List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachements, EmailIntegrationSettingJson config)
        {
            // id stays empty when the draft response has no Id property or when an exception other
            // than a 401 is caught.
            string id = string.Empty;
            // Calls the ExpandoObject overload, whose result is serialized to JSON for the draft
            // request.
            var message = BuildMessage(emailDictionary, subject, Body, files, attachements);
            using (var client = new WebClient())
            {
                client.Headers.Add("Authorization", "Bearer " + config.access_token);
                client.Headers.Add("Content-Type", "application/json");

                try
                {

                    // The base address comes from the OutlookApiUrl app setting, with a built-in
                    // default when it is absent; this first POST creates the message as a draft.
                    var res = client.UploadData(new Uri((System.Configuration.ConfigurationManager.AppSettings["OutlookApiUrl"] ?? "https://outlook.office.com") + "/api/v2.0/me/MailFolders/drafts/messages"), "POST",
                        Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));

                    dynamic details = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(res));
                    // Enumerates the top-level properties of the response JSON and takes the Id
                    // value, which the attachment and send URLs below depend on.
                    foreach (dynamic data in details)
                    {
                        if (data.Name == "Id")
                        {
                            id = data.Value;
                            break;
                        }
                    }
                    // Attachments can only be posted after the draft exists, one POST per
                    // attachment to that draft's attachments URL.
                    var listAttachments = BuildAttachment(files, attachements);
                    foreach (var attach in listAttachments)
                    {
                        // Content-Type is set again before every attachment POST so that each
                        // request declares its body as JSON.
                        client.Headers.Add("Content-Type", "application/json");
                        res = client.UploadData(new Uri((System.Configuration.ConfigurationManager.AppSettings["OutlookApiUrl"] ?? "https://outlook.office.com") + "/api/v2.0/me/messages/" + id + "/attachments"), "POST",
                        Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(attach)));
                    }
                    //Send message
                    res = client.UploadData(new Uri((System.Configuration.ConfigurationManager.AppSettings["OutlookApiUrl"] ?? "https://outlook.office.com") + "/api/v2.0/me/messages/" + id + "/send"), "POST", new byte[0]);
                }
                catch (Exception excep)
                {
                    // Uses the same 401 handling as the Gmail path: it refreshes, then reruns the
                    // whole sequence, which creates a new draft, and returns that new id.
                    if (excep is WebException)
                    {
                        WebException ex = ((WebException)excep);
                        if (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            try
                            {
                                config = RefreshTokenOutlook(type, key);
                                id = SendEamilOutlook(type, key, emailDictionary, subject, Body, files, attachements, config);
                            }
                            catch (WebException ecx)
                            {
                                throw new WebException(ecx.Message);
                            }
                        }
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Build message
        /// </summary>
        public ExpandoObject BuildMessage(Dictionary<int, string> emailDictionary, string subject, string Body, List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachements)
        {
            // Being dynamic, CcRecipients, BccRecipients and ReplyTo are only added when the
            // dictionary has keys 1, 2 or 3, so the serialized JSON only contains the properties
            // that were set.
            dynamic email = new ExpandoObject();
            email.Subject = subject;
            // ContentType "Text" sends Body as plain text.
            email.Body = new { ContentType = "Text", Content = Body };

            string[] recipient = emailDictionary[0].Split(';');
            // Each segment becomes {EmailAddress:{Address}}, and only segments that are exactly
            // one space are dropped; the query is lazy and runs when it is serialized.
            email.ToRecipients = from r in recipient.ToList()
                                 where r != " "
                                 select new
                                 {
                                     EmailAddress = new
                                     {
                                         Address = r,
                                     }
                                 };
            if (emailDictionary.Count > 1)
            {
                recipient = emailDictionary[1].Split(';');
                email.CcRecipients = from ri in recipient.ToList()
                                     where ri != " "
                                     select new
                                     {
                                         EmailAddress = new
                                         {
                                             Address = ri
                                         }
                                     };
            }
            if (emailDictionary.Count > 2)
            {
                recipient = emailDictionary[2].Split(';');
                email.BccRecipients = from ri in recipient.ToList()
                                      where ri != " "
                                      select new
                                      {
                                          EmailAddress = new
                                          {
                                              Address = ri
                                          }
                                      };
            }
            // Key 3 sets ReplyTo, which only this Outlook builder reads; the MIME builder ignores
            // it.
            if (emailDictionary.Count > 3)
            {
                recipient = emailDictionary[3].Split(';');
                email.ReplyTo = from ri in recipient.ToList()
                                where ri != " "
                                select new
                                {
                                    EmailAddress = new
                                    {
                                        Address = ri
                                    }
                                };
            }

            return email as ExpandoObject;
        }
        /// <summary>
        /// Build attachment
        /// </summary>
        public List<Dictionary<string, string>> BuildAttachment(List<HttpPostedFileBase> files, List<System.Net.Mail.Attachment> attachements)
        {
            // Each entry serializes to one JSON object with Name, base64 ContentBytes and an
            // @odata.type that marks it as a file attachment, and each object is posted separately
            // by SendEamilOutlook.
            var mailAttach = new List<Dictionary<string, string>>();
            if (files != null && files.Count > 0)
            {
                foreach (var pFile in files)
                {
                    byte[] Bytes = new BinaryReader(pFile.InputStream).ReadBytes(pFile.ContentLength);
                    mailAttach.Add(new Dictionary<string, string> { { "Name", pFile.FileName }, { "ContentBytes", Convert.ToBase64String(Bytes) }, { "@odata.type", "#Microsoft.OutlookServices.FileAttachment" } });

                }
            }
            if (attachements != null && attachements.Count > 0)
            {
                foreach (var file in attachements)
                {
                    byte[] Bytes = GetByte(file.ContentStream);
                    mailAttach.Add(new Dictionary<string, string> { { "Name", file.Name }, { "ContentBytes", Convert.ToBase64String(Bytes) }, { "@odata.type", "#Microsoft.OutlookServices.FileAttachment" } });
                }
            }
            return mailAttach;
        }
        /// <summary>
        /// Copies a stream from its current position to its end in 16 KB chunks; a stream that has
        /// already been read to its end gives an empty array.
        /// </summary>
        private byte[] GetByte(System.IO.Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Use refresh_token to get the new access_token and Outlook
        /// </summary>
        public EmailIntegrationSettingJson RefreshTokenOutlook(EmailIntTypeEnum type, string key)
        {
            using (var client = new WebClient())
            {
                // The form values are the grant_type read from the XML, the user's stored refresh
                // token, the client id and secret, and the redirect URI; that last GetInfo call
                // also saves the redirect and attachment preferences when they are missing.
                var values = new NameValueCollection
                {
                    {"grant_type", GetInfo(InfoFromXMLEnum.refresh_token, key, type)},
                    {"refresh_token", GetRefreshToken(key)},
                    {"client_id", GetInfo(InfoFromXMLEnum.client_id, key, type)},
                    {"client_secret", GetInfo(InfoFromXMLEnum.client_secret, key, type)},
                    {"redirect_uri", GetInfo(InfoFromXMLEnum.redirect_uri, key, type)}
                };

                var response = client.UploadValues(new Uri(GetInfo(InfoFromXMLEnum.getAccessTokenUrl, key, type)), "POST", values);//get responseText
                // The response is decoded as ASCII, encrypted with the same key, and written over
                // the user's EmailIntegrationSettingsJson, and then it is parsed into the settings
                // that the retry uses.
                dynamic responseInString = System.Text.Encoding.ASCII.GetString(response);
                var encryptedTokenResponse = CryptoHelper.EncryptData(responseInString, key);
                UserEmailIntegrationService userEmailIntSvc = new UserEmailIntegrationService(_session);
                userEmailIntSvc.UpdateSingle(_session.AOId, encryptedTokenResponse, "EmailIntegrationSettingsJson");
                return JsonHelper.ToObjectAuto<EmailIntegrationSettingJson>(responseInString);
            }
        }

        /// <summary>
        /// Use refresh_token to get the new access_token
        /// </summary>
        /// <param name="type">Email type Integration</param>
        /// <param name="key">user key from XML config</param>
        public EmailIntegrationSettingJson RefreshTokenGmail(EmailIntTypeEnum type, string key)
        {
            // Same flow as RefreshTokenOutlook except that it sends no redirect_uri, so this path
            // never touches the stored preferences.
            using (var client = new WebClient())
            {
                var values = new NameValueCollection
                {
                    {"refresh_token", GetRefreshToken(key)},
                    {"client_id", GetInfo(InfoFromXMLEnum.client_id, key, type)},
                    {"client_secret", GetInfo(InfoFromXMLEnum.client_secret, key, type)},
                    {"grant_type", GetInfo(InfoFromXMLEnum.refresh_token, key, type)}
                };

                var response = client.UploadValues(new Uri(GetInfo(InfoFromXMLEnum.getAccessTokenUrl, key, type)), "POST", values);//get responseText
                dynamic responseInString = System.Text.Encoding.ASCII.GetString(response);
                // The stored settings are replaced by whatever JSON the token endpoint returned,
                // and GetRefreshToken reads its next refresh token from that stored value.
                var encryptedTokenResponse = CryptoHelper.EncryptData(responseInString, key);
                UserEmailIntegrationService userEmailIntSvc = new UserEmailIntegrationService(_session);
                userEmailIntSvc.UpdateSingle(_session.AOId, encryptedTokenResponse, "EmailIntegrationSettingsJson");
                return JsonHelper.ToObjectAuto<EmailIntegrationSettingJson>(responseInString);
            }
        }
        /// <summary>
        /// Return user refresh_token
        /// </summary>
        public string GetRefreshToken(string key)
        {
            // GetDBContext is called before the service is created, and its result is discarded.
            _session.GetDBContext();
            try
            {
                var userEmailIntSvc = new UserEmailIntegrationService(_session);
                UserEmailIntegration userEmailIntegration = userEmailIntSvc.Load(_session.AOId);
                // Loads the user's record, decrypts its settings JSON with key and returns
                // refresh_token; a missing record, a wrong key or bad JSON all end in the catch,
                // and the refresh request is then posted with an empty token.
                return JsonHelper.ToObject<EmailIntegrationSettingJson>(CryptoHelper.DecryptData(userEmailIntegration.EmailIntegrationSettingsJson, key)).refresh_token;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
