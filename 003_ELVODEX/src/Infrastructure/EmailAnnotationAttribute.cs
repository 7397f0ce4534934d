using System.ComponentModel.DataAnnotations;

namespace ELVODEX
{
    /// <summary>Validates an e-mail address field (server side, and client side through the data-val-regex attributes
    /// TagsHelper.AddCustomAttributes writes for regular expression attributes).</summary>
    public class EmailAnnotationAttribute : RegularExpressionAttribute
    {
        public EmailAnnotationAttribute()
            : base(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")
        {
            ErrorMessage = "{0} is not a valid e-mail address.";
        }
    }
}
