/*
 * Builds HTML fragments for views as extension methods on HtmlHelper: read-only property blocks,
 * row images and editor blocks. Most methods create a TagBuilder div, or a span for editors when
 * requested, whose class names the layout orientation. They fill its inner HTML by joining the
 * caption labels, value labels or input tags returned by TagsHelper. The result is serialized into
 * an MvcHtmlString, so Razor does not encode it again. The PropertyUnit and DisplayProperty flags
 * decide which inner tags are built, and the order of joining puts the caption first, then the
 * value or input, then any extra markup.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>
    /// Contains extension Methods that are available to the html Property of a view
    /// </summary>
    public static partial class MVCStringHelper
    {
        /// <summary>
        /// Outputs a label and specified data for display purpose.
        /// </summary>
        /// <param name="htmlAttributes">Encoded as HTML Attributes.</param>
        public static MvcHtmlString DisplayPropertyDiv(this HtmlHelper html,
            object data, PropertyUnit unit, DisplayProperty displayProp,
            IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder tb = null;
            tb = new TagBuilder("div");
            // The orientation enum name is lowercased and appended to the fixed class, so a value
            // named Horizontal gives "single-property-display horizontal".
            tb.Attributes.Add("class", "single-property-display " +
                displayProp.Orientation.ToString().ToLower());
            // Copied to a local because CaptionLabel takes the caption by ref; whatever it writes
            // back is not used afterwards.
            string customCaption = unit.CustomCaption;

            if (displayProp.ShowLabel)
            {
                // Plain assignment makes the caption the first child; the value label below is
                // appended with +=, so these two steps must stay in this order.
                tb.InnerHtml = TagsHelper.CaptionLabel(
                    data, unit.Key, ref customCaption, 
                    displayProp.LabelTag, htmlAttributes).ToString();


            }
            // A unit with no child property whose parent type name equals EntityRef is rendered
            // through the entity-name label; every other unit uses the general DataLabel, which
            // also gets the bool flag.
            if (unit.ChildProperty.Length == 0 && 
                unit.ParentDataType == typeof(EntityRef).Name)
            {
                tb.InnerHtml += TagsHelper.DataLabelEntityRefName(html, data,
                        unit.Key, displayProp, htmlAttributes).ToString();
            }
            else
            {
                tb.InnerHtml += TagsHelper.DataLabel(data, unit.Key, htmlAttributes,
                    html, displayProp, unit.IsBool).ToString();
            }
            return MvcHtmlString.Create(tb.ToString());
        }
        public static MvcHtmlString DisplayRowImage(this HtmlHelper html,
            object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            // The value is read by reflection and cast to string, so propertyName must name a
            // string property on the runtime type of data.
            String imagePath = (string)data.GetType().GetProperty(propertyName).GetValue(data, null);
            // A null or empty path produces empty output rather than an img tag with no source.
            if (String.IsNullOrEmpty(imagePath))
                return MvcHtmlString.Create(String.Empty);
            TagBuilder image = new TagBuilder("img");
            image.Attributes.Add(new KeyValuePair<string, string>("alt", "Logo"));
            // GenerateContentUrl resolves app-relative paths such as "~/x.png" against the
            // application root of the current request.
            image.Attributes.Add(new KeyValuePair<string, string>("src",
                UrlHelper.GenerateContentUrl(imagePath, html.ViewContext.HttpContext)));
            return MvcHtmlString.Create(image.ToString());
        }
        public static MvcHtmlString DisplayImageDiv(this HtmlHelper html,
            object data, PropertyUnit unit, DisplayImage displayImg,
            IDictionary<string, object> htmlAttributes = null)
        {
            var tb = new TagBuilder("div");
            tb.Attributes.Add("class",
                "single-property-display horizontal");
            // The div class is fixed to horizontal whatever displayImg holds.
            tb.InnerHtml = TagsHelper.ImageDiv(html, data,
                unit.Key, null).ToString();
            return MvcHtmlString.Create(tb.ToString());
        }


        /// <summary>
        /// Return a div tagBuilder that wrapped Editor for the targetted data and property unit,
        /// with a label and ME postback-ready attributes.
        /// </summary>
        /// <param name="excludeOuterDiv">Wraps the editor in a span instead of a div.</param>
        public static MvcHtmlString EditorPropertyDiv(this HtmlHelper html, object data,
            PropertyUnit unit, DisplayProperty displayProp, 
            IDictionary<string, object> htmlAttributes = null,
            bool excludeOuterDiv = false)
        {
            TagBuilder td = null;
            // Hidden units return the hidden input itself, with no wrapper, caption or validation
            // message.
            if (displayProp.IsHidden)
            {
                td = TagsHelper.HiddenInput(data, unit.Key, htmlAttributes);
            }
            else
            {
                // The span gets no class attribute; only the div branch sets orientation classes.
                if (excludeOuterDiv)
                {
                    // pass in span instead.
                    td = new TagBuilder("span");
                }
                else
                {
                    td = new TagBuilder("div");
                    // Boolean units get their own checkbox class so that checkboxes can be laid
                    // out apart from other editors.
                    if (unit.IsBool)
                    {
                        td.Attributes.Add("class",
                            string.Format("single-property-editor-checkbox {0}", displayProp.Orientation.ToString().ToLowerInvariant()));
                    }
                    else if (!String.IsNullOrEmpty(displayProp.Orientation.ToString()))
                    {
                        td.Attributes.Add("class",
                            string.Format("single-property-editor {0}", displayProp.Orientation.ToString().ToLowerInvariant()));

                    }
                    else
                    {
                        // Fallback used when the orientation string is empty.
                        td.Attributes.Add("class",
                       "single-property-editor vertical");
                    }



                }


                // In this mode the editor wrapper shows the value as a read-only label instead of
                // an input, and no validation message is added.
                if (displayProp.ShowDataLabel)
                {
                    string customCaption = unit.CustomCaption;
                    if (displayProp.ShowLabel)
                    {
                        td.InnerHtml = TagsHelper.CaptionLabel(
                            data, unit.Key, ref customCaption,
                            displayProp.LabelTag, htmlAttributes).ToString();
                    }
                    // Null attributes here mean htmlAttributes reach only the caption label.
                    TagBuilder tb = TagsHelper.DataLabel(data, unit.Key, null, html, displayProp);
                    td.InnerHtml += tb.ToString();
                }
                else
                {
                    // Attributes for the generated input; disabled is added with an empty value,
                    // which HTML reads as a boolean attribute.
                    var tbAttr = new Dictionary<string, object>();
                    if (displayProp.Disabled)
                    {
                        tbAttr.Add("disabled", "");
                    }
                    string propertyCaption = unit.CustomCaption;
                    if (displayProp.ShowLabel)
                    {
                        td.InnerHtml = TagsHelper.CaptionLabel(
                        data, unit.Key, ref propertyCaption,
                        displayProp.LabelTag, htmlAttributes).ToString();
                    }
                    else
                    {
                        // With the label hidden a caption is still worked out, taken from
                        // CustomCaption when set and otherwise from DataServiceHelper, because the
                        // input builders below take it as an argument.
                        string caption = String.IsNullOrEmpty(unit.CustomCaption) ?
    DataServiceHelper.GetPropertyLabel(data, unit.Key) : unit.CustomCaption;
                        propertyCaption = caption;
                        propertyCaption = caption;
                    }
                    TagBuilder tb = null;
                    // Custom fields are checked before any type test; the remaining checks run in
                    // order bool, PriceLevel, date/time, TextArea, and anything else falls through
                    // to a text box.
                    if (unit.IsCustomField)
                    {
                        tb = TagsHelper.EditorForCustomField(html, data, unit.Key, null);
                    }
                    else
                    {
                        if (unit.IsBool)
                        {
                            // A unit marked both bool and date/time gets a checkbox, since the
                            // bool test comes first.
                            tb = TagsHelper.CheckBox(data, unit.Key, tbAttr);
                        }
                        else if (unit.DateType == DataTypeEnum.PriceLevel)
                        {
                            tb = TagsHelper.DropDownList(html, unit.Key,
                                propertyCaption, displayProp, tbAttr);
                        }
                        else if (unit.IsDateTime)
                        {
                            tb = TagsHelper.DateBox(data, unit.Key,
                                tbAttr, propertyCaption, displayProp);
                        }
                        else if (unit.UIHint == "TextArea")
                        {
                            tb = TagsHelper.TextArea(html, unit.Key,
                                propertyCaption, true, displayProp);
                        }
                        else
                        {
                            // The size attribute is set only for the text box fallback.
                            tbAttr.Add("size", displayProp.Size);
                            tb = TagsHelper.TextBox(data, unit.Key, propertyCaption, tbAttr, displayProp);
                        }
                    }
                    td.InnerHtml += tb.ToString();
                    // Price level detail groups get a "%" label straight after the input.
                    if (data != null &&
                        data is PriceLevelDetailItemGroup)
                    {
                        TagBuilder percent = new TagBuilder(TagEnum.label.ToString());
                        percent.Attributes.Add("class", "caption-label");
                        percent.Attributes.Add("style", "padding-left: 5px");
                        percent.InnerHtml = "%";
                        td.InnerHtml = td.InnerHtml + percent;
                    }

                    // The validation message is appended last, so it follows the input and any
                    // percent sign.
                    td.InnerHtml = td.InnerHtml + TagsHelper.AddValidationMsg(unit.Key);
                }


            }
            // Serializes the wrapper together with all the inner HTML built above.
            return MvcHtmlString.Create(td.ToString());
        }
        public static MvcHtmlString EditorForCustomField(this HtmlHelper html,
               object data, string propertyName,
               IDictionary<string, object> htmlAttributes = null)
        {
            // Delegates straight to TagsHelper with null attributes and wraps the result, with no
            // wrapper element, caption or validation message.
            return MvcHtmlString.Create(
                TagsHelper.EditorForCustomField(html, data, propertyName, null).ToString());
        }

    }
}
