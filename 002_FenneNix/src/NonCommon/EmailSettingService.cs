/*
 * Reads and writes the SMTP settings from the same Company table and NCCompanyID key as
 * CompanyService.
 */
using System.Web.Mvc;
using System.Web.UI.WebControls;
using AuthorizeNet.Api.Controllers.Bases;

namespace FenneNix
{
    public class EmailSettingService : DataServiceNonFields<EmailSetting>
    {
        public EmailSettingService(SessionInfo session) : base(session, "Company", "NCCompanyID", false) 
        {
            // CompanyName is passed to the base as an excluded column.
            ExcludeColumns = new string[] { "CompanyName" };
        }

    }
}
