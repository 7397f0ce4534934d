/*
 * Builds MVC TagBuilder elements for one property of a data object: a caption label, or a hidden,
 * text or checkbox input. Each builder starts with fixed attributes, adds the caller's html
 * attributes, then reads the property's label or value through FenneNix.DataServiceHelper. The
 * input builders pass the finished builder to the shared helpers AddValue, AddCustomAttributes and
 * AddNCDisplayHint for value and validation markup. The checkbox builder sets its checked state
 * itself and adds caller attributes last through AddAttributes.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.Collections;

namespace ELVODEX
{
    public partial class TagsHelper
    {
        /// <summary>
        /// Static, so one Stopwatch is shared by every caller and request; the property below reads
        /// and writes this same field.
        /// </summary>
        public static Stopwatch watch;
        public static Stopwatch Watch
        {
            get { return watch; }
            set { watch = value; }
        }

        /// <summary>
        /// The label is passed by ref so that a label looked up when none was given flows back to
        /// the caller. When the tag is not a label, the element gets no class or "for" attribute.
        /// </summary>
        public static TagBuilder CaptionLabel(object data, string propertyName, ref string label, TagEnum tag = TagEnum.label, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder builder = null;

            builder = new TagBuilder(tag.ToString());

            var id = propertyName;
            if (string.IsNullOrEmpty(label))
            {
                label = FenneNix.DataServiceHelper.GetPropertyLabel(data, propertyName);
            }

            if (tag == TagEnum.label)
            {
                builder.Attributes.Add("class", "caption-label");
                builder.Attributes.Add("for", id);
            }

            if (htmlAttributes != null)
            {
                // Attributes.Add throws on a duplicate key, so the caller's keys must not repeat
                // "class" or "for" when the tag is a label.
                foreach (var key in htmlAttributes)
                {
                    builder.Attributes.Add(key.Key, key.Value.ToString());
                }
            }


            builder.InnerHtml = label;
            return builder;
        }

        public static TagBuilder HiddenInput(object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("input");
            builder.Attributes.Add("name", propertyName);
            builder.Attributes.Add("type", "hidden");

            if (htmlAttributes != null)
            {
                foreach (var key in htmlAttributes)
                {
                    builder.Attributes.Add(key.Key, key.Value.ToString());
                }
            }
            
            // Passes true as the last lookup argument, where the text and checkbox builders pass
            // false.
            var value = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName, null, true);

            AddValue(builder, data, value, propertyName);

            return builder;
        }

        public static TagBuilder TextBox(object data, 
            string propertyName, 
            string label,
            IDictionary<string, object> htmlAttributes = null, 
            DisplayProperty du = null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("input");
            builder.Attributes.Add("name", propertyName);
            builder.Attributes.Add("type", "text");
            builder.Attributes.Add("data-val", "true");
            builder.Attributes.Add("class", "focusout_event");

            if (htmlAttributes != null)
            {
                foreach (var key in htmlAttributes)
                {
                    // Keys that already exist are merged with a space rather than replaced. For
                    // example, class "focusout_event" plus a caller class "form-control" gives
                    // "focusout_event form-control". The other builders use Add, which throws
                    // instead.
                    if (builder.Attributes.ContainsKey(key.Key))
                    {
                        var val = string.Concat(builder.Attributes[key.Key], " ", key.Value.ToString());
                        builder.Attributes[key.Key] = val;
                    }
                    else
                    {
                        builder.Attributes.Add(key.Key, key.Value.ToString());
                    }
                }
            }

            var value = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName, null, false);


            // The DisplayProperty Required flag is used only when AddCustomAttributes returns
            // false, so its result takes precedence.
            if (!AddCustomAttributes(builder, data, propertyName, label))
            {
                if (du != null)
                {
                    if (du.Required)
                    {
                        AddRequiredAttribute(builder, label);
                    }
                }
            }

            AddNCDisplayHint(builder, data, propertyName);

            AddValue(builder, data, value,  propertyName);

            return builder;
        }

        /// <summary>
        /// The name attribute comes from tagName, but the value is still read from propertyName.
        /// This overload adds no "focusout_event" class, ignores the result of AddCustomAttributes
        /// and has no Required fallback.
        /// </summary>
        public static TagBuilder TextBox(object data,
            string propertyName,
            string tagName,
            string label,
            IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("input");
            builder.Attributes.Add("name", tagName);
            builder.Attributes.Add("type", "text");
            builder.Attributes.Add("data-val", "true");

            if (htmlAttributes != null)
            {
                foreach (var key in htmlAttributes)
                {
                    builder.Attributes.Add(key.Key, key.Value.ToString());
                }
            }

            var value = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName, null, false);

            AddCustomAttributes(builder, data, propertyName, label);
            AddNCDisplayHint(builder, data, propertyName);

            AddValue(builder, data, value, propertyName);

            return builder;
        }

        public static TagBuilder CheckBox(object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("input");

            var value = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName, null, false); 
            builder.Attributes.Add("name", propertyName);
            builder.Attributes.Add("type", "checkbox");
            
            // A null value leaves the box unchecked. Convert.ToBoolean treats non-zero numbers as
            // true and parses "True" or "False" strings; any other string throws a
            // FormatException.
            if (value != null) 
            {
                bool val = Convert.ToBoolean(value);
                if (val == true)
                {
                    builder.Attributes.Add("checked", "checked");
                }
            }

            // Caller attributes are added after "checked", so passing "checked" for a true value
            // throws on the duplicate key.
            AddAttributes(builder, htmlAttributes);
            return builder;
        }

        /// <summary>
        /// Copies each pair with Add and ToString, without merging; a key already on the builder
        /// throws.
        /// </summary>
        public static void AddAttributes(TagBuilder builder, IDictionary<string, object> htmlAttributes = null)
        {
            if (htmlAttributes != null)
            {
                foreach (var key in htmlAttributes)
                {
                    builder.Attributes.Add(key.Key, key.Value.ToString());
                }
            }
        }
    }
}
