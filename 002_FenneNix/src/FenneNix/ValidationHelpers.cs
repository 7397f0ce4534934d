/*
 * Declares an IsHex validation attribute that sends a client-side rule under the name "isvalidhex"
 * with its error message, while the server-side check accepts every value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace FenneNix
{
    public class IsHex : ValidationAttribute, IClientValidatable
    {
        public IEnumerable<ModelClientValidationRule> GetClientValidationRules(ModelMetadata metadata, ControllerContext context)
        {
            var rule = new ModelClientValidationRule
            {
                ErrorMessage = this.ErrorMessage,
                ValidationType = "isvalidhex"
            };
            yield return rule;
        }

        protected override System.ComponentModel.DataAnnotations.ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Returns Success for any value, including null.
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }
    }
}
