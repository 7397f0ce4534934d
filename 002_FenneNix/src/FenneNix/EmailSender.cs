/*
 * Sends mail over SMTP using settings fixed when an EmailSender is built. With a session, the
 * first company listed for it decides those settings: in SaaS mode a copy of the shared system
 * settings with the company name as sender display, otherwise the company's saved SMTP setting
 * plus a named-user preference. Without a session, the system settings are used directly. The
 * system settings come from the cache or, on a miss, from Name=Value pairs in the EmailForwarder
 * setting. Each public method builds or takes a MailMessage and passes it to a
 * Send(MailMessage...) overload, which picks the password, makes a new SmtpClient and calls
 * SendAsync; send failures reported through SendCompleted are only logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Mail;
using FenneNix;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Web;
namespace FenneNix
{
	public class EmailSender
	{
		/// <summary>
		/// These fields hold the session user's address and name; they stay empty when the
		/// parameterless constructor is used.
		/// </summary>
		string userEmail = string.Empty;
		string userDisplayName = string.Empty;

        MailMessage msgToSend;
        /// <summary>
        /// This is set only in non-SaaS mode; when true, ComposeMailMessage sends from the session
        /// user's address instead of the SMTP user name. It stays false in SaaS mode and for the
        /// parameterless constructor.
        /// </summary>
        bool useNamedUser = false;
        /// <summary>
        /// This holds the server, credentials and default sender read by every Send overload;
        /// IsCompany tells them whether SMPTPassword is stored encrypted.
        /// </summary>
        EmailInfo _info;
        public EmailSender(SessionInfo sessionInfo)
		{

			// First() throws InvalidOperationException if no company is listed for the session,
			// and only the first company is used.
			var myCompany = new CompanyService(sessionInfo).List().First();

			if (SystemVariables.IsSaaS)
			{
				// Only the display name is overridden; server, credentials and from-address stay
				// the system ones, and IsCompany stays as the system settings set it, false unless
				// EmailForwarder sets it, so the password is used as stored.
				_info= GetSytemEmailInfo().Copy();
				_info.DefaultFromDisplay = myCompany.CompanyName;
			}
			else
			{
                var myEmailSetting = new EmailSettingService(sessionInfo).Load(myCompany.NCCompanyID);
                var companyPrefService = new CompanyPrefService(sessionInfo);
                // The preference is read here but used later, only by ComposeMailMessage.
                useNamedUser = companyPrefService.GetPrefValue("UseNamedUserForEmail_ELVODEX", typeof(bool), false);
               
				// IsCompany true makes every Send overload decrypt SmtpPassword before use, so the
				// saved setting must hold it encrypted.
				_info = new EmailInfo()
				{
					SMPTPassword = myEmailSetting.SmtpPassword,
					SMPTUserName = myEmailSetting.SmtpUserName,
					SMTPEnableSsl = myEmailSetting.SmtpUseSSL,
					SMTPPort = myEmailSetting.SmtpPort,
					SMTPserver = myEmailSetting.SmtpHost,
					DefaultFromDisplay = myEmailSetting.CompanyName,
					DefaultFromEmail = myEmailSetting.DefaultFromEmail,
					IsCompany = true
				};
			}
			// ComposeMailMessage uses these for From and Reply-To; the Send overloads that take
			// strings ignore them.
			userEmail = sessionInfo.UserEmail;
			userDisplayName = sessionInfo.UserName;
			
		}

		public EmailSender()
		{	// If no args constructor call...just use the system email.

			// The cached system instance is used as is, not copied, and the user fields stay
			// empty.
			_info = GetSytemEmailInfo();
		}

		/// <summary>
		/// Composes the message and sends it asynchronously.
		/// </summary>
		/// <param name="emailsSentTo">addresses keyed by kind: 0 To, 1 Bcc, 2 CC, 3 To; separated by ';'</param>
		public void SendEmailToMultiple(Dictionary<int, string> emailsSentTo, string subject, string body, IEnumerable<HttpPostedFileBase> files, IEnumerable<System.Net.Mail.Attachment> attachments)
		{
			

            // Each upload is copied into its own MemoryStream here, on the calling thread, so the
            // background task reads no posted stream. Each copy is rewound to 0 so its attachment
            // is read from the start.
            var fileAttachments = files == null ? new List<System.Net.Mail.Attachment>() : files.Select(f =>
            {
                var copy = new MemoryStream();
                f.InputStream.CopyTo(copy);
                copy.Position = 0;
                return new System.Net.Mail.Attachment(copy, f.FileName);
            }).ToList();

            // The method returns before the message is composed, and there is nothing to wait on.
            // An exception thrown inside the task, such as one from a malformed address, does not
            // reach the caller.
            Task.Factory.StartNew(() =>
            {
                // files is passed as null because the uploads are already in fileAttachments.
                // Caller attachments follow the uploads: two uploads and one attachment give three
                // attachments in that order.
                var message = ComposeMailMessage(emailsSentTo, subject, body, null, attachments == null ? fileAttachments : fileAttachments.Concat(attachments));
                msgToSend = message;
                // Send(MailMessage) disposes the message, and with it the attachments and their
                // streams, once sending completes.
                Send(message);
            });
        }

		public void Send(string recipients, string subject, string body)
		{

            Task.Factory.StartNew(() =>
            {
                // Both the address and the display name come from the settings, not from the
                // session user.
                var fromEmail = _info.DefaultFromEmail;

                // recipients may hold several comma-separated addresses, as the MailMessage string
                // constructor accepts.
                MailMessage message = new MailMessage(fromEmail, recipients, subject, body);
                // This replaces the bare From set by the constructor so that the display name is
                // added.
                message.From = new MailAddress(fromEmail, _info.DefaultFromDisplay);
                Send(message);

            });
        }


		public void Send(string from, string recipients, string subject, string body)
		{


            Task.Factory.StartNew(() =>
            {
                // The caller's from address is used as given, with no display name, while
                // authentication still uses the configured SMTP account.
                Send(new MailMessage(from, recipients, subject, body));
            });

        }

        public void Send(MailMessage message, List<string> attachmentFilePaths)
        {
            msgToSend = message;

            var password = string.Empty;

            // Company settings hold the password encrypted, and it is decrypted on every send;
            // system settings hold it as plain text.
            if (_info.IsCompany)
            {
                password = FenneNix.CryptoHelper.DecryptData(_info.SMPTPassword, "SMTP_PASSWORD_KEY_PLACEHOLDER");
            }
            else
            {
                password = _info.SMPTPassword;
            }

            var client =
            new SmtpClient(_info.SMTPserver, _info.SMTPPort)
            {
                UseDefaultCredentials = String.IsNullOrWhiteSpace(_info.SMPTUserName) && String.IsNullOrWhiteSpace(password),
                Credentials = new NetworkCredential(_info.SMPTUserName, password),
                EnableSsl = _info.SMTPEnableSsl

            };
            // SendCompletedCallback only logs errors; the handler added below releases the
            // resources.
            client.SendCompleted += SendCompletedCallback;
            var fileSteamList = new List<Stream>();
            // A null attachmentFilePaths throws here; an empty list sends the message with no file
            // attachments.
            foreach (var fileToAttach in attachmentFilePaths)
            {
                FileStream ms = new FileStream(fileToAttach, FileMode.Open, FileAccess.Read);
                message.Attachments.Add(new System.Net.Mail.Attachment(ms, System.IO.Path.GetFileName("LogFile.txt")));
                // The streams are kept so the completion handler can close them after the
                // asynchronous send has read them.
                fileSteamList.Add(ms);
            }  

            client.SendCompleted += new
            SendCompletedEventHandler((s, e) =>
            {
                // Cleanup waits for SendCompleted because SendAsync reads the message and the file
                // streams after this method returns; disposing them earlier would break the send.
                client.Dispose();
                message.Dispose();

                foreach (var fileStream in fileSteamList)
                {
                    fileStream.Dispose();
                }

            });


            // A new client per call means SendAsync never meets a send already running on the same
            // client, which would throw InvalidOperationException.
            client.SendAsync(message, null);
        }

        public void Send(MailMessage message, MemoryStream attachStream, string attachmentName)
        {
            msgToSend = message;

            var password = string.Empty;

            // The password is chosen by the same rule as in the other overloads.
            if (_info.IsCompany)
            {
                password = FenneNix.CryptoHelper.DecryptData(_info.SMPTPassword, "SMTP_PASSWORD_KEY_PLACEHOLDER");
            }
            else
            {
                password = _info.SMPTPassword;
            }

            var client =
             new SmtpClient(_info.SMTPserver, _info.SMTPPort)
             {
                 UseDefaultCredentials = String.IsNullOrWhiteSpace(_info.SMPTUserName) && String.IsNullOrWhiteSpace(password),
                 Credentials = new NetworkCredential(_info.SMPTUserName, password),
                 EnableSsl = _info.SMTPEnableSsl
             };


            client.SendCompleted += SendCompletedCallback;
            // The attachment is marked text/plain whatever attachStream holds.
            System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType("text/plain");
            System.Net.Mail.Attachment att = new System.Net.Mail.Attachment(attachStream, ct);
            message.Attachments.Add(att);

            // No handler disposes the client or the message here, so the message and attachStream
            // stay with the caller after the send.
            client.SendAsync(message, null);
        }

        /// <summary>
        /// The overloads that take strings send through this method. The client and the message are
        /// disposed when SendCompleted fires, so callers must not reuse the message afterwards.
        /// </summary>
        public void Send(MailMessage message)
        {
            msgToSend = message;

            var password = string.Empty;

            if (_info.IsCompany)
            {
                password = FenneNix.CryptoHelper.DecryptData(_info.SMPTPassword, "SMTP_PASSWORD_KEY_PLACEHOLDER");
            }
            else
            {
                password = _info.SMPTPassword;
            }

            var client =
              new SmtpClient(_info.SMTPserver, _info.SMTPPort)
              {
                  UseDefaultCredentials = String.IsNullOrWhiteSpace(_info.SMPTUserName) && String.IsNullOrWhiteSpace(password),
                  Credentials = new NetworkCredential(_info.SMPTUserName, password),
                  EnableSsl = _info.SMTPEnableSsl

              };
            client.SendCompleted += SendCompletedCallback;
            client.SendCompleted += new SendCompletedEventHandler((s, e) => {
                client.Dispose();
                message.Dispose();
            });
            client.SendAsync(message, null);
        }
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Task.Factory.StartNew(() =>
                {
                    // Logging runs on its own task, so the completion event does not wait for the
                    // logger. A cancelled send without an error is not logged.
                    Loggers.ApplicationLogger.Error(e.Error, e.Error.Message);
                });
            }
        }

		/// <summary>
		/// The message is built but not sent. From is the session user in SaaS mode. Otherwise it
		/// is the session user when useNamedUser is true, or the SMTP user name with the user's
		/// display name. Reply-To is always the session user, so replies reach them even when From
		/// is the SMTP account.
		/// </summary>
		private MailMessage ComposeMailMessage(Dictionary<int, string> emailsSentTo, string subject, string body, IEnumerable<HttpPostedFileBase> files, IEnumerable<System.Net.Mail.Attachment> attachments)
		{
			

            MailMessage mailMessage = new MailMessage();


            if (!SystemVariables.IsSaaS)
            {
                if (useNamedUser)
                {
                    mailMessage.From = new MailAddress(userEmail, userDisplayName);
                }
                else
                {
                    mailMessage.From = new MailAddress(_info.SMPTUserName, userDisplayName);
                }
            }
            else
            {
                mailMessage.From = new MailAddress(userEmail, userDisplayName);
            }
            mailMessage.ReplyToList.Add(new MailAddress(userEmail, userDisplayName));

            mailMessage.Subject = subject;
            mailMessage.Body = body;


            if (emailsSentTo != null)
            {
                // Keys 0 to 3 are visited in order, so recipients go to To, Bcc, CC, then To
                // again, and any other key is ignored. For example, {0:"x1;x2", 2:"x3;"} gives To
                // x1 and x2, and CC x3.
                for (int i = 0; i <= 3; i++)
                {
                    if (emailsSentTo.ContainsKey(i))
                    {
                        // Empty and whitespace-only entries are dropped. An entry that is not a
                        // valid address makes Add throw FormatException.
                        foreach (var toMail in emailsSentTo[i].Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Where(j => j.Trim() != "").ToList())
                        {
                            switch (i)
                            {
                                case 0:
                                    mailMessage.To.Add(toMail); break;
                                case 1:
                                    mailMessage.Bcc.Add(toMail); break;
                                case 2:
                                    mailMessage.CC.Add(toMail); break;
                                default:
                                    mailMessage.To.Add(toMail); break;
                            }
                        }
                    }
                }
            }
            if (files != null)
            {
                foreach (var myFile in files)
                {
                    // These posted files are attached by their own streams, not by copies;
                    // SendEmailToMultiple passes null and copies its uploads itself.
                    mailMessage.Attachments.Add(new System.Net.Mail.Attachment(myFile.InputStream, myFile.FileName));
                }
            }

            if (attachments != null) 
            { 
                foreach (var attachment in attachments) { mailMessage.Attachments.Add(attachment); }
            }
            
			return mailMessage;
		}


		/// <summary>
		/// On a cache miss, each ';'-separated Name=Value entry of EmailForwarder whose name
		/// matches an EmailInfo property is converted to that property's type and set, and other
		/// names are skipped. For example, "SMTPPort=25" sets SMTPPort to 25.
		/// </summary>
		private EmailInfo GetSytemEmailInfo()
		{
            EmailInfo EmailInfo = null;
			//Get email info from web cache.

            EmailInfo = (EmailInfo)CacheManager.GetCache("SystemEmailInfo");

            if (EmailInfo == null)
            {
                EmailInfo = new EmailInfo() { IsCompany = false };

                // Set an instance of info object.
                foreach (var Prop in FenneNix.Properties.Settings.Default.EmailForwarder.Split(';'))
                {
                    // An entry with no '=' throws IndexOutOfRangeException at Parts[1] if its name
                    // matches a property. A value containing '=' is cut at that '='.
                    string[] Parts = Prop.Split('=');
                    string propName = Parts[0].Trim();
                    // Check if property exists and set value from web.config
                    if (ReflectionHelper.IsProperty(EmailInfo, propName))
                    {
                        System.Reflection.PropertyInfo obj = EmailInfo.GetType().GetProperty(propName);
                        obj.SetValue(EmailInfo, ReflectionHelper.GetPropertyValueFromString(Parts[1], obj.PropertyType));
                    }
                }
            }
            
            // The result is stored back on every call, hit or miss, so later callers share this
            // same instance.
            CacheManager.SetCache("SystemEmailInfo", EmailInfo, 0);
            

			return EmailInfo;

		}
	}


	#region helpers
	/// <summary>
	/// These are the settings for one sender. The Send overloads read SMPTPassword as encrypted
	/// when IsCompany is true and as plain text otherwise.
	/// </summary>
	public class EmailInfo
	{
		public string SMTPserver { get; set; }
		public string SMPTUserName { get; set; }
		public string SMPTPassword { get; set; }
		public int SMTPPort { get; set; }
		public bool SMTPEnableSsl { get; set; }
		public string DefaultFromEmail { get; set; }
		public string DefaultFromDisplay { get; set; }
		public bool IsCompany { get; set; }

		// a copy of the cached system settings, so that one company's From name is not written into them
		public EmailInfo Copy() { return (EmailInfo)MemberwiseClone(); }
	}
	#endregion
}
