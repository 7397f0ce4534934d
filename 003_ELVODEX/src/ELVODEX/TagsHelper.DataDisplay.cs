/*
 * Builds MVC TagBuilder elements that show a model's properties: labels whose text is given, or
 * read from an EntityRef's Name or a nested property and optionally wrapped in an anchor, a text
 * input prefilled with a formatted date, and an img tag. Values are read by reflection or through
 * DataServiceHelper. Link targets come from ReplaceTokens on the same data object and are then
 * resolved to content URLs for the current HTTP context. Caller attributes are merged by
 * AddAttributes before the content or value is set.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Xml.Serialization;

namespace ELVODEX
{
    public partial class TagsHelper
    {
        /// <summary>
        /// The label's for attribute is the property name plus ".Data", so "Qty" gives
        /// for="Qty.Data", and value becomes the label's InnerHtml as given.
        /// </summary>
        public static TagBuilder DataLabel(string value, string propertyName,
            IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder tagData = new TagBuilder("label")
            {
                Attributes =
                {
                    { "for", propertyName + ".Data" },
                    { "class", "data-label" }
                }
            };
            AddAttributes(tagData, htmlAttributes);
            tagData.InnerHtml = value;
            return tagData;
        }
        /// <summary>
        /// Reads propertyName by reflection and casts it to EntityRef, so the property must exist
        /// on data's type and hold an EntityRef or null; a null reference shows as empty text.
        /// </summary>
        public static TagBuilder DataLabelEntityRefName(HtmlHelper html, object data, string propertyName, DisplayProperty displayProp,
           IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder tagData = null;
            tagData = new TagBuilder("label");
            tagData.Attributes.Add("for", propertyName + ".Data");
            tagData.Attributes.Add("class", "data-label");
            AddAttributes(tagData, htmlAttributes);
            
            EntityRef erdata = (EntityRef)(data.GetType().GetProperty(propertyName).GetValue(data, null));
            string val = string.Empty;
            if (erdata!=null)
            {
               val = erdata.Name;
            }
            // An anchor is built only when a Link exists and its Uri is non-empty; every other
            // case sets the Name as encoded plain text.
            if (displayProp.Link != null)
            {
                if (!string.IsNullOrEmpty(displayProp.Link.Uri))
                {
                    displayProp.Link.ReplaceTokens(data);
                    TagBuilder tagA = new TagBuilder("a");
                    // GenerateContentUrl resolves an app-relative "~/" path from the
                    // token-replaced link against the current request's application root.
                    tagA.Attributes.Add("href", UrlHelper.GenerateContentUrl(displayProp.Link.ReplaceTokens(data), html.ViewContext.HttpContext));
                    if (displayProp.Link.AddTargetBlank)
                    {
                        tagA.Attributes.Add("target", "_blank");

                    }
                    tagA.SetInnerText(val);
                    tagData.InnerHtml = tagA.ToString(TagRenderMode.Normal);
                }
                else
                {
                    tagData.SetInnerText(val);
                }
            }
            else
            {
                tagData.SetInnerText(val);
            }
            return tagData;
        }
        /// <summary>
        /// The label text comes from a possibly nested property path and is always rendered inside
        /// an anchor built from linkInfo.
        /// </summary>
        public static TagBuilder DataLink(HtmlHelper html, object data, string propertyName, LinkInfo linkInfo, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder tagData = null;
            tagData = new TagBuilder("label");
            tagData.Attributes.Add("for", propertyName + ".Data");
            tagData.Attributes.Add("class", "data-label");
            AddAttributes(tagData, htmlAttributes);
            // Convert.ToString turns a null property value into an empty string, so a null value
            // still yields an anchor, with empty text.
            string val = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, propertyName));
            if (val != null)
            {
                linkInfo.ReplaceTokens(data);
                TagBuilder tagA = new TagBuilder("a");
                tagA.Attributes.Add("href", UrlHelper.GenerateContentUrl(linkInfo.ReplaceTokens(data), html.ViewContext.HttpContext));
                if (linkInfo.AddTargetBlank)
                {
                    tagA.Attributes.Add("target", "_blank");

                }
                tagA.SetInnerText(val);
                tagData.InnerHtml = tagA.ToString(TagRenderMode.Normal);
            }
            return tagData;
        }
        /// <summary>
        /// The label used in validation messages is plabel when given, otherwise the property's
        /// label from DataServiceHelper.
        /// </summary>
        public static TagBuilder DateBox(object data, string propertyName, IDictionary<string, object> htmlAttributes = null, string plabel = "", DisplayProperty du = null)
        {
            TagBuilder tagBuilder = new TagBuilder("input");

            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("type", "text"));

            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("datepicker", "true"));
            // A fresh Guid per call gives each rendered date box its own id, even when the same
            // property is rendered twice.
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("id", Guid.NewGuid().ToString()));
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("data-rule-date", "true"));
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("data-msg-date", ValidationErrors.InvalidDate));

            AddAttributes(tagBuilder, htmlAttributes);
            string pLbl = string.Empty;
            if (string.IsNullOrEmpty(plabel))
            {
                pLbl = DataServiceHelper.GetPropertyLabel(data, propertyName);
            }
            else
            {
                pLbl = plabel;
            }
            // The required rule from du is applied only when AddCustomAttributes returns false.
            if (!AddCustomAttributes(tagBuilder, data, propertyName, pLbl))
            {
                if (du != null && du.Required)
                {
                    AddRequiredAttribute(tagBuilder, pLbl);
                } 
            }
            DateTime? val = DataServiceHelper.GetNestedPropertyValue(data, propertyName);
            string valstr = string.Empty;
            // For a BinMoveDetail the property value is ignored and today's date is shown in the
            // current culture's short date pattern; round-tripping through ToShortDateString and
            // Parse drops the time part.
            if (data != null && (data is BinMoveDetail))
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                DateTime dt = DateTime.Parse(DateTime.Now.ToShortDateString(), culture);

                valstr = dt.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
            }
            else
            {
                if (val != null)
                {
                    // This plain string is passed to GetUIHint below, which decides between
                    // date-only and date-with-time output.
                    valstr = val.ToString(); ;
                }
                if (GetUIHint(data, valstr, propertyName) == "Date")
                {
                    if (val != null)
                    {
                        valstr = val.Value.ToShortDateString();
                    }
                }
                else
                {
                    if (val != null)
                    {
                        // Without a "Date" hint the time is appended as zero-padded hours and
                        // minutes, so 9:07 becomes "09:07" after the short date; seconds are
                        // dropped.
                        valstr = val.Value.ToShortDateString() + " " + String.Format("{0:00}:{1:00}", val.Value.Hour, val.Value.Minute);
                    }
                }
            }
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("value", valstr));

            return tagBuilder;
        }
        /// <summary>
        /// Despite the name, this renders an img element whose src comes from a string property
        /// holding a file path or URL.
        /// </summary>
        public static TagBuilder ImageDiv(HtmlHelper html, object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            string physicalfilename = (string)data.GetType().GetProperty(propertyName).GetValue(data, null);

            TagBuilder tagBuilder = new TagBuilder("img");
            AddAttributes(tagBuilder, htmlAttributes);
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            // parentId is added only when data's type has an Id property, read through dynamic.
            if (data.GetType().GetProperty("Id") != null)
            {
                tagBuilder.Attributes.Add(new KeyValuePair<string, string>("parentId", ((dynamic)data).Id.ToString()));
            }
            ItemImage ImageIndex = new ItemImage() { PhysicalPath = physicalfilename, IsAwsHosted = SystemVariables.IsAWSHosted };
            // A path whose first four characters are "http" in any case, which covers https, is
            // marked as a web resource before GetImagePath maps it.
            if ((!string.IsNullOrEmpty(physicalfilename)) && StringExtensions.Left(physicalfilename, 4).ToLower() == "http")
            {
                ImageIndex.IsWebResource = true;
            }
            physicalfilename = SessionHelper.GetImagePath(ImageIndex);

            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("src", UrlHelper.GenerateContentUrl(physicalfilename, html.ViewContext.HttpContext)));
            return tagBuilder;
        }
    }
}
