/*
 * Registration form model; data annotations require an email, first name and last name, limit each
 * to 50 characters with localized error messages, and check the email's format.
 */
using FenneNix.Resources;

namespace ELVODEX
{
    public class RegisterModel : PublicPageModel
    {
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(PropertyNames))]
        [FenneNix.EmailAttribute(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// Both name fields use the same localized resources for their labels and messages as the
        /// email field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(PropertyNames))]
        public string FirstName { get; set; }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(50, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(PropertyNames))]
        public string LastName { get; set; }

        /// <summary>
        /// Referrer has no validation attributes, so it may be null or empty without raising a
        /// validation error.
        /// </summary>
        public string Referrer { get; set; }
    }
}
