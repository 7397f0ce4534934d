/*
 * SMTP settings read from the company record: host, port, credentials, SSL flag and default sender
 * address.
 */
using System.Web.Mvc;
using System.Web.UI.WebControls;
using AuthorizeNet.Api.Controllers.Bases;

namespace FenneNix
{
    public class EmailSetting
    {

        public int NCCompanyID { get; set; }

        public string CompanyName { get; set; }

        public int SmtpPort { get; set; }

        public string SmtpHost { get; set; }

        public string SmtpUserName { get; set; }

        public string SmtpPassword { get; set; }

        public bool SmtpUseSSL { get; set; }

        public string DefaultFromEmail { get; set; }

       
    }
}
