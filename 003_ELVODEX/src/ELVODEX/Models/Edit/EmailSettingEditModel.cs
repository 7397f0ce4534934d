using System;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>The company's e-mail setting (the SMTP server EmailSender sends through), edited on
    /// profile/e?rectype=EmailSettings. It is the company's own record (EmailSettingService over the Company table, the one
    /// EmailSender reads), not a list of records: a new editor shows it, and the password is kept as EmailSender reads it.</summary>
    public class EmailSettingEditModel : GenericEditorModel<EmailSetting>
    {
        /// <summary>The key EmailSender decrypts the SMTP password with.</summary>
        private const string PasswordKey = "SMTP_PASSWORD_KEY_PLACEHOLDER";

        public EmailSettingEditModel() : base(RecordTypeEnum.EmailSettings)
        {
        }

        public override void LoadData(int id)
        {
            CheckRole(false);
            Data = new EmailSettingService(AppSession).Load(id == 0 ? new CompanyService(AppSession).List().First().NCCompanyID : id);
        }

        /// <summary>Saves the posted fields onto the stored setting; a password typed in (not the stored one posted back) is
        /// encrypted as EmailSender reads it.</summary>
        public override int SaveData(FormCollection formCollection)
        {
            LoadData(Convert.ToInt32(formCollection["NCCompanyID"]));
            string storedPassword = Data.SmtpPassword;
            FormParsingHelper.ParseFormsCollection(Data, formCollection);
            if (!string.IsNullOrEmpty(Data.SmtpPassword) && Data.SmtpPassword != storedPassword)
            {
                Data.SmtpPassword = CryptoHelper.EncryptData(Data.SmtpPassword, PasswordKey);
            }
            new EmailSettingService(AppSession).Save(Data);
            return Data.NCCompanyID;
        }
    }
}
