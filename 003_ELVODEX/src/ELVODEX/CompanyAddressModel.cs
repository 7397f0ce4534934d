/*
 * Holds the data for a company profile form: address and contact details, outgoing mail server
 * settings, logo, website and a chosen time zone. Data annotation attributes drive validation,
 * with display labels and error messages drawn from the PropertyNames and ValidationErrors
 * resources. The time zone dropdown is built on demand from a TimeZoneService created with the
 * inherited AppSession.
 */
using System.Collections.Generic;
using System.Web;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using FenneNix;
using System.Web.Mvc;

namespace ELVODEX
{
    public class CompanyAddressModel : AppPageModel
    {
        [Display(ResourceType = typeof(PropertyNames))]
        public int Id { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public string CompanyName { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr1 { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr2 { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr3 { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string City { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string State { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string PostalCode { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Country { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Phone { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string Fax { get; set; }
        [EmailAnnotation]
        public string Email { get; set; }

        /// <summary>
        /// The mail server settings and DefaultFromEmail are all marked Required, so they are
        /// validated as a group alongside the company name.
        /// </summary>
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public int SmtpPort { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public string SmtpHost { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public string SmtpUserName { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public string SmtpPassword { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        public bool SmtpUseSSL { get; set; }
        [Required, Display(ResourceType = typeof(PropertyNames))]
        [EmailAnnotation]
        public string DefaultFromEmail { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string CompanyLogo { get; set; }
        /// <summary>
        /// Has no attributes, so it gets no resource label and no validation, unlike CompanyLogo.
        /// </summary>
        public string CompanyLogoPath { get; set; }

        /// <summary>
        /// Accepts only URL-shaped text of at most 500 characters; the failure messages come from
        /// the "Url" and "MaxStringLen" entries of ValidationErrors.
        /// </summary>
        [FenneNix.UrlAttribute(ErrorMessageResourceName = "Url", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(500, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Website { get; set; }

        /// <summary>
        /// Holds the string form of a time zone Id, matching the Value of the dropdown items.
        /// </summary>
        public string SelectedTimeZoneId { get; set; }
        public IEnumerable<SelectListItem> TimeZoneSelectList { get; set; }
        /// <summary>
        /// Returns a fresh list on each call and does not assign TimeZoneSelectList; the caller
        /// must store the result there for the view to use it.
        /// </summary>
        public List<SelectListItem> GetTimeZoneSelectList()
        {
            var service = new TimeZoneService(AppSession);
            var timezones = service.List();
            var list = new List<SelectListItem>();
            foreach (var tz in timezones)
            {
                // For example, a zone with Id 5 yields an item whose Value is "5".
                list.Add(new SelectListItem { Text = tz.Name, Value = tz.Id.ToString() });
            }
            return list;
        }
    }
}
