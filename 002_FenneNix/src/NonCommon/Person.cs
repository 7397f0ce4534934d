/*
 * Name fields of a person implementing IPerson. Each field has a resource display name and a
 * maximum length reported with the MaxStringLen message.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace FenneNix
{
    public class Person : IPerson
    {
        /// <summary>
        /// Up to 15 characters.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(15, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string Salutation { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string FirstName { get; set; }

        /// <summary>
        /// Only 5 characters are allowed here, against 50 for the first and last names.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(5, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string MiddleName { get; set; }
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public string LastName { get; set; }
    }
}
