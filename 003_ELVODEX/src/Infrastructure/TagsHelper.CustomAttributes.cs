using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Web;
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

        /// <summary>
        /// The program's required mark of a field (AddRequiredAttribute: data-val-required), as the attribute a view writes into
        /// the field's tag; Scripts/pageAnswers.js refuses a form with such a field empty.
        /// </summary>
        public static IHtmlString RequiredMark(string label)
        {
            var builder = new TagBuilder("input");
            AddRequiredAttribute(builder, label);
            return new HtmlString(" data-val-required=\"" + HttpUtility.HtmlAttributeEncode(builder.Attributes["data-val-required"]) + "\"");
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
