using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Web.Mvc;

namespace ELVODEX
{
    public partial class TagsHelper
    {
        /// <summary>
        /// Adds the client-side validation attributes (data-val-*) for the validation attributes declared on the data's
        /// property (a dotted path such as "BillAddress.City"). Returns true when the property itself makes the field
        /// required, so that callers do not add the display unit's own required rule a second time.
        /// </summary>
        public static bool AddCustomAttributes(TagBuilder builder, object data, string propertyName, string label)
        {
            PropertyInfo property = FindProperty(data == null ? null : data.GetType(), propertyName);
            if (property == null)
                return false;

            bool required = false;
            foreach (object attr in property.GetCustomAttributes(true))
            {
                var regex = attr as RegularExpressionAttribute;
                var length = attr as StringLengthAttribute;
                var maxLength = attr as MaxLengthAttribute;
                var range = attr as RangeAttribute;
                string name = attr.GetType().Name;
                if (attr is RequiredAttribute)
                {
                    AddRequiredAttribute(builder, label);
                    required = true;
                }
                else if (regex != null)
                    AddRegExAttribute(builder, regex, regex.FormatErrorMessage(label));
                else if (length != null)
                    AddStringLengthAttribute(builder, label, length.MaximumLength);
                else if (maxLength != null && maxLength.Length > 0)
                    AddStringLengthAttribute(builder, label, maxLength.Length);
                else if (range != null)
                    AddRangeAttribute(builder, label, range.Minimum, range.Maximum);
                else if (name == "ConditionalRequiredAttribute")
                {
                    AddConditionalRequired(builder, data, label, attr);
                    required = builder.Attributes.ContainsKey("data-val-required");
                }
                else if (name == "CustomRangeAttribute")
                    AddCustomRangeAttribute(builder, data, label, attr);
                else if (name == "NumericAttribute")
                    AddNumericAttribute(builder, label);
            }
            return required;
        }

        private static PropertyInfo FindProperty(Type type, string path)
        {
            PropertyInfo property = null;
            foreach (string part in (path ?? string.Empty).Split('.'))
            {
                if (type == null)
                    return null;
                property = type.GetProperty(part);
                if (property == null)
                    return null;
                type = property.PropertyType;
            }
            return property;
        }
    }
}
