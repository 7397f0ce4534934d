/*
 * Company profile model. Its attributes supply resource-based display names, maximum lengths and
 * editor templates for the company's name, address, contact and website fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace FenneNix
{
    public class Company
    {
        /// <summary>
        /// Kept out of layouts, because it is the record key.
        /// </summary>
        [NCExcludeFromLayout]
        public int NCCompanyID { get; set; }

        /// <summary>
        /// Each length limit reports the MaxStringLen resource message, e.g. a 60-character name
        /// fails the 59 limit here.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(59, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string CompanyName { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Addr1 { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Addr2 { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Addr3 { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(31, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string City { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(21, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string State { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(13, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string PostalCode { get; set; }

        /// <summary>
        /// Country, Phone, Fax and Email have no length limit here.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Country { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Tel")]
        public string Phone { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Fax { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Email")]
        public string Email { get; set; } // EmailAddress

        /// <summary>
        /// Has no display or validation attributes.
        /// </summary>
        public bool SyncQB { get; set; }

        /// <summary>
        /// Rendered with the Image editor template. Its value is a string.
        /// </summary>
        [UIHint("Image")]
        public string CompanyLogo { get; set; }

        /// <summary>
        /// Must pass URL validation and be at most 500 characters.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Url")]
        [Url(ErrorMessageResourceName = "Url", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(500, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Website { get; set; }

        /// <summary>
        /// Hidden from layouts like the key.
        /// </summary>
        [NCExcludeFromLayout]
        public bool IsAwsHosted { get; set; }
    }
}
