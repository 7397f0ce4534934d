/*
 * Builds Bootstrap-free HTML form markup for ASP.NET MVC views as HtmlHelper extensions. Each
 * GenericValid...For method nests a label and an inner "form_field_error_wrap" div inside an outer
 * "form_goup_wrap" div, then returns the whole block as an MvcHtmlString. The inner div holds the
 * input and its validation message. The field name comes from the lambda through ModelMetadata.
 * GenericEditorLabelFor picks where label text is read from: the model's Data property for certain
 * model types, or the model itself. The order of the InnerHtml appends fixes the order of the
 * rendered elements.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace ELVODEX
{
    public static partial class MVCStringHelper
  {
        private const string _jSViewDataName = "RenderJavaScript";
        private const string _styleViewDataName = "RenderStyle";
        public static MvcHtmlString GenericValidTextBoxFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes = null, IDictionary<string, object> labelHtmlAttributes = null, bool byPassData = false)
        {
            // The metadata is used only for PropertyName, which is the key the validation message
            // is tied to.
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            var divtag = new TagBuilder("div")
                                {
                                    Attributes = {{"class", "form_goup_wrap"}}
                                };
            // byPassData goes to both the label and the text box, so both read from the same data
            // source.
            divtag.InnerHtml += GenericEditorLabelFor(html, expression, labelHtmlAttributes, byPassData);

            var divtag4error = new TagBuilder("div");
            divtag4error.Attributes.Add("class", "form_field_error_wrap");
            divtag4error.InnerHtml += GenericEditorTextBoxFor(html, expression, htmlAttributes, byPassData);

            // The message is appended after the input, so it renders directly below the field
            // inside the error wrapper.
            divtag4error.InnerHtml += TagsHelper.AddValidationMsg(metadata.PropertyName);


            // Appending a TagBuilder to a string calls its ToString, which renders the inner div
            // with its content in normal mode.
            divtag.InnerHtml += divtag4error;

            return MvcHtmlString.Create(divtag.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString GenericValidDropDownListFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, IEnumerable<SelectListItem> listItems, SelectListItem firstSelection = null, IDictionary<string, object> htmlAttributes = null,
                                                                         IDictionary<string, object> labelHtmlAttributes = null,
                                                                         Dictionary <string, object> divHtmlAttributes = null)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            var divtag = new TagBuilder("div");
            divtag.Attributes.Add("class", "form_goup_wrap");

            // A "class" entry is merged with AddCssClass rather than added, because "class"
            // already exists and Attributes.Add would throw on a duplicate key. For example,
            // {"class":"wide"} gives class="wide form_goup_wrap".
            if (divHtmlAttributes!=null)
            {
                foreach (var divHtmlAttribute in divHtmlAttributes)
                {
                    if (divHtmlAttribute.Key == "class")
                        divtag.AddCssClass(divHtmlAttribute.Value.ToString());
                    else
                        divtag.Attributes.Add(divHtmlAttribute.Key,divHtmlAttribute.Value.ToString());
                }
            }

            // No byPassData is passed here, so the label uses the default false and resolves the
            // Data property for the listed model types.
            divtag.InnerHtml += GenericEditorLabelFor(html, expression, labelHtmlAttributes);

            var divtag4error = new TagBuilder("div");
            divtag4error.Attributes.Add("class", "form_field_error_wrap");
            divtag4error.InnerHtml += GenericEditorDropDownListFor(html, expression, listItems,
                                                                   firstSelection, htmlAttributes, true);

            divtag4error.InnerHtml += TagsHelper.AddValidationMsg(metadata.PropertyName);

            divtag.InnerHtml += divtag4error;

            return MvcHtmlString.Create(divtag.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString GenericValidCheckBoxFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            IDictionary<string, object> htmlAttributes = null,
            IDictionary<string, object> labelHtmlAttributes = null)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            var divtag = new TagBuilder("div")
                                {
                                    Attributes = {{"class", "form_goup_wrap"}}
                                };
            divtag.InnerHtml += GenericEditorLabelFor(html, expression, labelHtmlAttributes);

            var divtag4error = new TagBuilder("div");
            divtag4error.Attributes.Add("class", "form_field_error_wrap");
            divtag4error.InnerHtml += GenericEditorCheckBoxFor(html, expression, htmlAttributes);

            divtag4error.InnerHtml += TagsHelper.AddValidationMsg(metadata.PropertyName);

            divtag.InnerHtml += divtag4error;

            return MvcHtmlString.Create(divtag.ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// rows and cols default to 4 and 21 and are passed unchanged to the text area builder.
        /// </summary>
        public static MvcHtmlString GenericValidTextAreaFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression,
            int rows = 4, int cols = 21, IDictionary<string, object> htmlAttributes = null, IDictionary<string, object> labelHtmlAttributes = null)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            var divtag = new TagBuilder("div")
                                {
                                    Attributes = {{"class", "form_goup_wrap"}}
                                };
            divtag.InnerHtml += GenericEditorLabelFor(html, expression, labelHtmlAttributes);

            var divtag4error = new TagBuilder("div");
            divtag4error.Attributes.Add("class", "form_field_error_wrap");
            divtag4error.InnerHtml += GenericEditorTextAreaFor(html, expression, rows, cols, htmlAttributes);

            divtag4error.InnerHtml += TagsHelper.AddValidationMsg(metadata.PropertyName);

            divtag.InnerHtml += divtag4error;

            return MvcHtmlString.Create(divtag.ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// Renders only the caption label for the property named by the lambda; the wrapper methods
        /// call it first so the label precedes the input.
        /// </summary>
        public static MvcHtmlString GenericEditorLabelFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes = null, bool byPassData = false)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);

            TModel dataModel = html.ViewData.Model;

            // Declared dynamic, so the later CaptionLabel call is bound at run time against the
            // actual type of the resolved object.
            dynamic dataSource;
            // When byPassData is true, the model is used as-is even if it is one of the wrapper
            // types below.
            if (!byPassData)
            {
            if (dataModel is IGenericEditor || dataModel is IDisplayModel || dataModel is IStyleModel || dataModel is CustomizeReportModel || dataModel is PriceLevelDetailPriceLevelModel)
            {
                // Reads the public "Data" property by reflection. For example, a model
                // implementing IGenericEditor yields its Data value rather than the model itself.
                dataSource = dataModel.GetType().GetProperty("Data").GetValue(dataModel, null);
            }
            else
            {
                dataSource = dataModel;
            }
            }
            else
            {
                dataSource = dataModel;
            }

            // CaptionLabel takes this by ref; whatever it writes back is discarded here.
            string html5Validation = string.Empty;
            return MvcHtmlString.Create(TagsHelper.CaptionLabel(dataSource, metadata.PropertyName, ref html5Validation, htmlAttributes: htmlAttributes).ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// Works without a typed model or lambda; the caller supplies the data object and property
        /// name directly.
        /// </summary>
        public static MvcHtmlString GenericLabel(this HtmlHelper html, object data, string propertyName, IDictionary<string, object> htmlAttributes = null)
        {
            string html5Validation = string.Empty;
            return MvcHtmlString.Create(TagsHelper.CaptionLabel(data, propertyName, ref html5Validation, htmlAttributes: htmlAttributes).ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString GenericEditorDatePickerFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, IDictionary<string, object> htmlAttributes)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, html.ViewData);

            var dataModel = html.ViewData.Model;

            // Unlike the label, this does no type check and always reads "Data", so the view model
            // must expose a public Data property.
            object dataSource = dataModel.GetType().GetProperty("Data").GetValue(dataModel, null);

            return MvcHtmlString.Create(TagsHelper.DateBox(dataSource, metadata.PropertyName, htmlAttributes).ToString(TagRenderMode.Normal));

        }
    }

}
