/*
 * Adds client-side range validation attributes to a tag, filling any unset bound from the
 * property's current value in data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public partial class TagsHelper
    {
        public static void AddCustomRangeAttribute(TagBuilder builder, dynamic data, String label, dynamic attr)
        {
            var validationError = FenneNix.Resources.ValidationErrors.Range;
            var testValue = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, attr.PropertyName);
            // Both bounds missing gives a single-point range; with Minimum 5, Maximum null and a
            // current value of 12, the range becomes 5 to 12.
            if (attr.Minimum == null && attr.Maximum == null)
            {
                attr.Minimum = testValue;
                attr.Maximum = testValue;
            }
            else if (attr.Maximum == null)
            {
                attr.Maximum = testValue;
            }
            else if (attr.Minimum == null)
            {
                attr.Minimum = testValue;
            }
            // Adding throws if the builder already has these attribute keys.
            builder.Attributes.Add(new KeyValuePair<string, string>("data-val-range", String.Format(validationError, label, attr.Minimum, attr.Maximum)));
            // Fixed en-US formatting keeps the bounds period-separated whatever the server
            // culture.
            var cultureInfo = new System.Globalization.CultureInfo("en-US");
            builder.Attributes.Add(new KeyValuePair<string, string>("data-val-range-min", attr.Minimum.ToString("g", cultureInfo)));
            builder.Attributes.Add(new KeyValuePair<string, string>("data-val-range-max", attr.Maximum.ToString("g", cultureInfo)));
        }
    }
}
