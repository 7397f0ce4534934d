/*
 * Carries the login form's email, password and confirmation fields, each checked by data
 * annotation attributes with localized messages, plus a redirect target that is stored as given
 * and screened each time it is read.
 */
using System;
using System.Linq;

namespace ELVODEX
{
    public class LoginModel : PublicPageModel
    {
        /// <summary>
        /// Holds the redirect target exactly as assigned; screening is applied only when the
        /// property is read.
        /// </summary>
        private string m_TargetRedirectUrl;

        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [FenneNix.EmailAttribute(ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors), ErrorMessageResourceName = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// The password must be 8 to 12 characters long.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(12, MinimumLength = 8, ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors), ErrorMessageResourceName = "PasswordRange")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Password { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string ConfirmPassword { get; set; }

        [FenneNix.NCExcludeFromLayout]
        public string TargetRedirectUrl
        {
            get
            {
                // Null passes straight through, so callers can tell that no target was given.
                return m_TargetRedirectUrl == null ? null : ScreenUrlBeforeRedirect(m_TargetRedirectUrl);
            }
            set
            {
                m_TargetRedirectUrl = value;
            }
        }
        /// <summary>
        /// Cuts a customize-report path back to the reports root: "/reports/CustomizeReport/5"
        /// splits into "", "reports", "CustomizeReport", "5", so the result is "/reports". A URL
        /// with no slash, or any other path, comes back unchanged.
        /// </summary>
        private string ScreenUrlBeforeRedirect(string url)
        {
            string[] parts = url.Split('/');
            string finalurl = url;
            if (parts.Count() < 2)
            {
                return finalurl;
            }
            string Param1 = parts[1];

            if (Param1 == "reports" && parts.Count() > 2 && parts[2] == "CustomizeReport")
            {
                finalurl = "/" + parts[1];
            }
            
            return finalurl;
        }        
    }
}
