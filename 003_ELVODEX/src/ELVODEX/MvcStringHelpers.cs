/*
 * Builds the HTML markup for a select element bound to one model property. It reads the property's
 * metadata from the expression and looks up its Required, Display and UIHint attributes by
 * reflection. For some view model types the lookup runs on the object in their Data property
 * instead of the model itself. The property's current value decides which options are marked
 * selected, and an EntityRef value missing from the list gets its own option. Caller attributes
 * are added last, and the tag is returned as an MvcHtmlString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    public static partial class MVCStringHelper
    {
        public static MvcHtmlString GenericEditorDropDownListFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, IEnumerable<SelectListItem> listItems, SelectListItem firstSelection = null, IDictionary<string, object> htmlAttributes = null, bool includeDataVal = true)
        {

            // Create default tag
            TagBuilder tagBuilder = new TagBuilder("select");

            // Setup name and data-val attributes
            ModelMetadata modelMetaData = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            // PropertyName is only the last member of the expression, so a nested expression such
            // as m => m.Order.CustomerRef posts under the bare name CustomerRef.
            tagBuilder.Attributes.Add(new KeyValuePair<string, string>("name", modelMetaData.PropertyName));
            if (includeDataVal)
            {
                tagBuilder.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));
            }

            var model = html.ViewData.Model;
            dynamic dModel;
            // These view model types keep the edited object in a Data property, so the reflection
            // below looks the property up on that object rather than on the view model.
            if (model is IGenericEditor || model is IDisplayModel || model is CustomizeReportModel || model is PriceLevelDetailPriceLevelModel)
            {
                dModel = model.GetType().GetProperty("Data").GetValue(model, null);
            }
            else
            {
                dModel = model;
            }
            // Add a data-val-required message if the property carries a Required attribute
            if (dModel.GetType().GetProperty(modelMetaData.PropertyName).GetCustomAttributes(typeof(RequiredAttribute), true).Length > 0)
            {

                // Try to set a data-val-required message
                string fieldName = modelMetaData.PropertyName;
                // With no Display attribute, or one without a ResourceType, the error message uses
                // the raw property name.
                var attr = dModel.GetType().GetProperty(modelMetaData.PropertyName).GetCustomAttributes(typeof(DisplayAttribute), true);
                if (attr.Length > 0)
                {
                    var display = (DisplayAttribute)attr[0];
                    if (display.ResourceType != null)
                    {
                        fieldName = UIHelper.GetResourceString(modelMetaData.PropertyName, display.ResourceType);
                    }
                }
                // The Required text is a format string whose placeholder receives the field name
                // found above.
                tagBuilder.Attributes.Add(new KeyValuePair<string, string>("data-val-required", string.Format(ValidationErrors.Required, fieldName)));
            }


            dynamic pInfo = dModel.GetType().GetProperty(modelMetaData.PropertyName).GetCustomAttributes(typeof(UIHintAttribute), true);
            if (pInfo.Length > 0)
            {
                var hint = (UIHintAttribute)pInfo[0];
                // The hint is written in lower case.
                tagBuilder.Attributes.Add(new KeyValuePair<string, string>("uihint", hint.UIHint.ToLower()));
            }
            // This option is written before every other option and is never marked selected here,
            // so it suits a placeholder entry.
            if (firstSelection != null)
            {
                var optionTag = new TagBuilder("option");
                optionTag.SetInnerText(firstSelection.Text);
                optionTag.Attributes.Add("value", firstSelection.Value);
                tagBuilder.InnerHtml += optionTag.ToString();
            }

            // This is the value that option values are compared against. It stays empty for a null
            // model or an unhandled type, so then only an item whose Value is empty gets selected.
            string defaultValue = string.Empty;
            if (modelMetaData.Model != null)
            {
                if (modelMetaData.Model.GetType().IsEnum)
                {
                    tagBuilder.Attributes.Add(new KeyValuePair<string, string>("entityref", "false"));
                    // Enums are matched by their number: a member whose value is 3 selects the
                    // option with Value "3".
                    defaultValue = ((int)modelMetaData.Model).ToString();
                }
                else if (modelMetaData.Model.GetType() == typeof(EntityRef))
                {
                    tagBuilder.Attributes.Add(new KeyValuePair<string, string>("entityref", "true"));
                    if (listItems != null)
                    {
                        var er = (EntityRef)modelMetaData.Model;
                        defaultValue = er.Id.ToString();
                        // Id 0 with an empty name stands for no entity, so nothing is preselected
                        // unless an item has an empty Value.
                        if (defaultValue == "0" && string.IsNullOrEmpty(er.Name))
                        {
                            //if no entity, and  no name... 0 entity...don't show anything
                            defaultValue = "";
                        }
                        //list does not contain the ent, so we need to add it
                        if (listItems.Where(s => s.Value == defaultValue).Count() == 0)
                        {
                            // No list item matches, so an extra option with the entity's name is
                            // written, selected and marked inactive. The current value still shows
                            // even when listItems lacks it, and this option comes before the list
                            // items.
                            var optionTag = new TagBuilder("option");
                            optionTag.SetInnerText(er.Name);
                            optionTag.Attributes.Add("value", defaultValue);
                            optionTag.Attributes.Add("selected", "selected");
                            optionTag.Attributes.Add("inactive", "true");
                            tagBuilder.InnerHtml += optionTag.ToString();

                        }

                    }
                }
                else if (modelMetaData.Model is string || modelMetaData.Model is int)
                {
                    defaultValue = modelMetaData.Model.ToString();
                }
            }
            else
            {
                // With no value, a name ending in "Ref" (case-sensitive) still gets
                // entityref=true, the same as a non-null EntityRef.
                if (modelMetaData.PropertyName.EndsWith("Ref", StringComparison.Ordinal))
                {
                    tagBuilder.Attributes.Add(new KeyValuePair<string, string>("entityref", "true"));
                }
            }
            // Create markup for each option item
            if (listItems != null)
            {
                foreach (var item in listItems)
                {
                    var optionTag = new TagBuilder("option");
                    optionTag.SetInnerText(item.Text);
                    optionTag.Attributes.Add("value", item.Value);
                    // The multi-value branch runs only when the caller passed a "multiple" key and
                    // the value has a comma. For example, "2,5" selects the options with Values
                    // "2" and "5". A single value such as "2" falls through to the exact string
                    // match below.
                    if (htmlAttributes != null && htmlAttributes.ContainsKey("multiple") && defaultValue.Contains(','))
                    {
                        var selected = defaultValue.Split(',').Select(int.Parse).ToList();
                        var itemValue = 0;
                        // Option values that are not integers are never selected in the
                        // multi-value branch.
                        if (int.TryParse(item.Value, out itemValue))
                        {
                            if (selected.Contains(itemValue))
                            {
                                optionTag.Attributes.Add("selected", "selected");
                            }
                        }
                    }
                    else if (item.Value == defaultValue)
                    {
                        optionTag.Attributes.Add("selected", "selected");
                    }
                    tagBuilder.InnerHtml += optionTag.ToString();
                }
            }

            if (htmlAttributes != null)
            {
                foreach (var attr in htmlAttributes)
                {
                    // These are added after the attributes set above. A key that is already
                    // present, such as name or data-val, makes Add throw, so callers must not pass
                    // one.
                    tagBuilder.Attributes.Add(new KeyValuePair<string, string>(attr.Key, attr.Value.ToString()));
                }
            }
            // Normal mode writes both the opening and closing tags around the options built above.
            return MvcHtmlString.Create(tagBuilder.ToString(TagRenderMode.Normal));
        }
    }
}
