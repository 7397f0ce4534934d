/*
 * Checks on the server that a value has only numeric characters, and gives the client a rule named
 * "numeric". The debugger steps over this class.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Web.UI;
using System.Web;
using NLog;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    [DebuggerStepThrough]
    public class NumericAttribute : ValidationAttribute, IClientValidatable
    {
        //Only valid for server side validation; need to modify AppData's !$.validator.addMethod("numeric", function (value, element) { return /^[0-9E-]+$/.test(value); }) to 
        //to account for dash; not important.
        protected override System.ComponentModel.DataAnnotations.ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            System.ComponentModel.DataAnnotations.ValidationResult result = System.ComponentModel.DataAnnotations.ValidationResult.Success;
            try
            {
                foreach (char c in (value ?? string.Empty).ToString().ToList<Char>())
                {
                    if (char.IsNumber(c) == false)
                    {
                        result = new System.ComponentModel.DataAnnotations.ValidationResult(ErrorMessageString);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;                
            }
            return result;
        }

        #region IClientValidatable Members

        /// <summary>
        /// The message is formatted with the property's display name. The rule type "numeric" must
        /// match the method registered on the client.
        /// </summary>
        public IEnumerable<ModelClientValidationRule> GetClientValidationRules(ModelMetadata metadata, ControllerContext context)
        {
            ModelClientValidationRule rule = new ModelClientValidationRule
            {
                ErrorMessage = this.FormatErrorMessage(metadata.DisplayName),
                ValidationType = "numeric"
            };

            yield return rule;
        }

        #endregion
    }
}
