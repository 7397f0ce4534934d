/*
 * Renders an HTML text input for the model property picked by a lambda. Attributes come from the
 * property's metadata and from a reference object, which is the view model or, for generic editor
 * and display models, their Data property. That object supplies the display hint, the Display
 * label, custom attributes and the UIHint formatting before the tag is returned as an
 * MvcHtmlString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public static partial class MVCStringHelper
    {
        public static MvcHtmlString GenericEditorTextBoxFor<TModel, TValue>(this HtmlHelper<TModel> html,
        Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes = null,
            bool byPassData = false)
        {
            TagBuilder input = new TagBuilder("input");
            ModelMetadata metaData = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            // Only the last member name is used, so m => m.Address.City yields name "City".
            input.Attributes.Add(new KeyValuePair<string, string>("name", metaData.PropertyName));
            input.Attributes.Add(new KeyValuePair<string, string>("type", "text"));
            input.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));

            
            if (htmlAttributes != null)
            {
                foreach (var attr in htmlAttributes)
                {
                    // Attributes.Add throws on a duplicate key, so caller keys may not repeat
                    // name, type or data-val, nor later value, ncdisplayhint or uihint; a null
                    // value fails at ToString.
                    input.Attributes.Add(attr.Key, attr.Value.ToString());
                }
            }

            var model = html.ViewData.Model;
            dynamic refModel;

            // byPassData forces the view model itself to be used even when it wraps a Data object.
            if (!byPassData && (model is IGenericEditor || model is IDisplayModel))
                refModel = model.GetType().GetProperty("Data").GetValue(model, null);
            else
                refModel = model;

            string valuePath = "";
            string textPath = "";

            var RootHint = DataServiceHelper.GetNCDisplayHint(refModel);
            if (RootHint != null)
            {
                valuePath = (string)RootHint.ValueProperty;
                textPath = (string)RootHint.TextProperty;
            }


            // Without a hint both paths stay empty and no tag is added; if one property is both
            // value and text, "value" wins.
            if (valuePath == metaData.PropertyName)
                input.Attributes.Add(new KeyValuePair<string, string>("ncdisplayhint", "value"));
            else if (textPath == metaData.PropertyName)
                input.Attributes.Add(new KeyValuePair<string, string>("ncdisplayhint", "text"));

            // The property must exist on the reference object's type; the label defaults to the
            // property name and is localized only when Display has a ResourceType, using the
            // property name as key.
            var Attribs = refModel.GetType().GetProperty(metaData.PropertyName).GetCustomAttributes(typeof(DisplayAttribute), true);

            string tlbl = metaData.PropertyName;
            string innerHTML = string.Empty;

            if (Attribs.Length > 0)
            {
                DisplayAttribute attrib = (DisplayAttribute)Attribs[0];
                if (attrib.ResourceType != null)
                {
                    tlbl = UIHelper.GetResourceString(metaData.PropertyName, attrib.ResourceType);
                }
            }
            TagsHelper.AddCustomAttributes(input, refModel, metaData.PropertyName, tlbl);

            string resultValue = string.Empty;

            // A null model value renders an empty value attribute.
            if (metaData.Model != null)
            {
                Attribs = refModel.GetType().GetProperty(metaData.PropertyName).GetCustomAttributes(typeof(UIHintAttribute), true);
                if (Attribs.Length > 0)
                {
                    UIHintAttribute attrib = (UIHintAttribute)Attribs[0];
                    if (attrib.UIHint == "Percent")
                    {
                        // A stored 0.15 is shown as 15.00, and the uihint marks it as a percent.
                        resultValue = (Convert.ToDecimal(metaData.Model) * 100).ToString();
                        input.Attributes.Add(new KeyValuePair<string, string>("uihint", "percent"));
                    }
                    else
                        resultValue = metaData.Model.ToString();
                }
                else
                    resultValue = metaData.Model.ToString();
            }
            input.Attributes.Add(new KeyValuePair<string, string>("value", resultValue));
            return MvcHtmlString.Create(input.ToString(TagRenderMode.Normal));
        }
    }
}
