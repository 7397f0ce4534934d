/*
 * Extends RequiredDetail with a step id and two quantities for association. The quantities are
 * excluded from load, so the query row does not fill them.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class RequiredDetailAssociation : RequiredDetail
    {
        [NCExcludeFromLayout]
        public int StepId { get; set; }

        /// <summary>
        /// Range runs from 0 to double.MaxValue, so a negative association quantity fails
        /// validation with the "Range" message.
        /// </summary>
        [UIHint("Quantity")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLoad]
        [Range(0d, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal QuantityAssociated { get; set; }

        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal QuantityPreviouslyAssociated { get; set; }
    }
}
