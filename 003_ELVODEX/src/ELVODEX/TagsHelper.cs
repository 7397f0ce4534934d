namespace ELVODEX
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.Linq;
    using System.Web.Mvc;
    using FenneNix;
    using FenneNix.Resources;

    /// <summary>
    /// Tag builder extensions for Aria html helpers
    /// </summary>
    public partial class TagsHelper
    {
        /// <summary>
        /// Add "required" attribute to TagBuilder
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="label">Label for the field to add required attribute to</param>
        public static void AddRequiredAttribute(TagBuilder builder, string label)
        {
            var templ = ValidationErrors.Required;
            // Attributes is a dictionary, so adding a key that is already present throws; each
            // helper should run at most once per builder.
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-required", string.Format(templ, label)));
        }

        /// <summary>
        /// Add "Numeric" attribute to TagBuilder
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="label">Label for the field to add numeric attribute to</param>
        public static void AddNumericAttribute(TagBuilder builder, string label)
        {
            var templ = ValidationErrors.NotLetters;
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-numeric", string.Format(templ, label)));
        }

        /// <summary>
        /// Add "required" attribute to TagBuilder if the attribute is Conditional Required and
        /// by its value origin set to Required
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="data">Data for value origin evaluation</param>
        /// <param name="label">Label for the field to add required attribute to</param>
        /// <param name="attr">Attribute to evaluate value origin of</param>
        public static void AddConditionalRequired(TagBuilder builder, object data, string label, dynamic attr)
        {
            var templ = ValidationErrors.Required;
            var prop = DataServiceHelper.GetNestedPropertyValue(data, attr.PropertyName);

            // The required attribute is added only when the referenced property has a value other
            // than RecordTypeEnum.CustomString; a null value adds nothing.
            if (prop != null && prop != RecordTypeEnum.CustomString)
            {
                builder.Attributes.Add(
                    new KeyValuePair<string, string>(
                        "data-val-required", string.Format(templ, label)));
            }
        }

        /// <summary>
        /// Add a RegEx validation attributes
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="attr">Attribute with RegEx data</param>
        /// <param name="msg">Validation message</param>
        public static void AddRegExAttribute(TagBuilder builder, dynamic attr, string msg)
        {
            // The message and the pattern are both needed; attr must expose Pattern at runtime.
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-regex", msg));
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-regex-pattern", attr.Pattern));
        }

        /// <summary>
        /// Add "MaxLength" attribute for string property
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="label">Label for the field to add the attribute to</param>
        /// <param name="max">MaxLength attribute value</param>
        public static void AddStringLengthAttribute(TagBuilder builder, string label, int max)
        {
            // en-US keeps the length as plain digits whatever the server culture is.
            var culture = new CultureInfo("en-US");
            var templ = ValidationErrors.MaxStringLen;
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-length", string.Format(templ, label, max)));
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    " data-val-length-max", max.ToString("g", culture)));
        }

        /// <summary>
        /// Adds the range message and min/max attributes. min and max are dynamic, so they must
        /// support ToString(format, provider), as int and double do.
        /// </summary>
        public static void AddRangeAttribute(TagBuilder builder, string label, dynamic min, dynamic max)
        {
            var templ = ValidationErrors.Range;
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-range", string.Format(templ, label, min, max)));
            // With en-US, "g" renders 1234.5 as "1234.5", where de-DE would give "1234,5"; the
            // message above still uses the current culture.
            var culture = new CultureInfo("en-US");
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-range-min", min.ToString("g", culture)));
            builder.Attributes.Add(
                new KeyValuePair<string, string>(
                    "data-val-range-max", max.ToString("g", culture)));
        }

        /// <summary>
        /// Add "ncdisplayhint" attribute for select encoders on client-side
        /// </summary>
        /// <param name="builder">Target TagBuilder</param>
        /// <param name="data">Data containing a NetSuite record</param>
        /// <param name="propertyName">Property name to evaluate display hint for</param>
        public static void AddNCDisplayHint(TagBuilder builder, object data, string propertyName)
        {
            string valueProp = string.Empty;
            string textProp = string.Empty;
            var hint = DataServiceHelper.GetNCDisplayHint(data);
            if (hint != null)
            {
                valueProp = hint.ValueProperty;
                textProp = hint.TextProperty;
            }

            // The value property is checked first, so a field named by both hint properties is
            // marked "value"; a field matching neither gets no attribute.
            if (valueProp == propertyName)
            {
                builder.Attributes.Add(
                    new KeyValuePair<string, string>(
                        "ncdisplayhint", "value"));
            }
            else if (textProp == propertyName)
            {
                builder.Attributes.Add(
                    new KeyValuePair<string, string>(
                        "ncdisplayhint", "text"));
            }
        }

        /// <summary>
        /// Get Display Hint for property field
        /// </summary>
        /// <param name="data">field data object</param>
        /// <param name="value">Search string for picking correct data object</param>
        /// <param name="propertyName">property name</param>
        /// <returns>UIHint string</returns>
        public static string GetUIHint(object data, string value, string propertyName)
        {
            var uiHint = string.Empty;
            // A null value skips reflection entirely and returns an empty hint.
            if (value != null)
            {
                object[] attrsArr = null;
                if (DataServiceHelper.IsNestedProperty(propertyName) && !DataServiceHelper.IsCustomFieldProperty(propertyName))
                {
                    // For a nested name such as "A.B", only the first two segments are used: an
                    // instance of A's property type is created to read B's UIHint, so that type
                    // needs a public parameterless constructor.
                    var typeName = data.GetType().GetProperty(propertyName.Split('.')[0]).PropertyType;
                    var obj = Activator.CreateInstance(typeName);
                    attrsArr = obj.GetType().GetProperty(propertyName.Split('.')[1]).GetCustomAttributes(typeof(UIHintAttribute), true);
                }
                else if (!DataServiceHelper.IsCustomFieldProperty(propertyName))
                {
                    // Custom field properties skip the lookup and always return an empty hint;
                    // other names must match a public property of data.
                    attrsArr = data.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(UIHintAttribute), true);
                }

                if (attrsArr != null && attrsArr.Count() != 0)
                {
                    // Inherited attributes are included, and the first one found supplies the
                    // hint.
                    uiHint = ((UIHintAttribute)attrsArr.FirstOrDefault()).UIHint;
                }
            }

            return uiHint;
        }
    }
}
