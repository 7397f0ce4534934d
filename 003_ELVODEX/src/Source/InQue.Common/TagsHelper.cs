/*
 * Turns model values into HTML for ASP.NET MVC views. GetUintHtml formats a display string
 * according to a UI hint name: numbers use session decimal preferences, links become anchors, and
 * multi-line text gets line breaks. AddValue fills the value attribute of an existing tag from the
 * property's UIHintAttribute, found by reflection. The custom-field overloads find a definition by
 * the name after the dot in propertyName and pass it to EditorCFHelper, which picks the element
 * and adds unobtrusive-validation attributes. DropDownList and TextArea read the view model's Data
 * and LookupLists by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace ELVODEX
{
    public partial class TagsHelper
    {
      
        /// <summary>
        /// Unrecognised hints return value unchanged. fromPreference is the .NET numeric format
        /// letter: "N" by default, and "C" only when called from a form template for Price, Cost or
        /// Amount with the ShowCurrencyFormatCluge preference on.
        /// </summary>
        public static string GetUintHtml(string hint, string value, bool isFromFormTemplate=false)
        {
            string returnValue = value;
            string fromPreference = "N";
            if (isFromFormTemplate)
            {
                if (hint == "Price" || hint == "Cost" || hint == "Amount")
                {
                    var ShowCurrencyFormatCluge = SessionHelper.GetPrefValue("ShowCurrencyFormatCluge", typeof(bool), false);
                    if (ShowCurrencyFormatCluge)
                    {
                        fromPreference = "C";
                    }
                }
            }
            if (hint == "Percent")
            {
                // Rounds to 6 places before scaling, and decimal keeps that scale. For example
                // "0.1234567" becomes 0.123457 * 100 = 12.345700, which gives "12.345700 %".
                value = Convert.ToString(Math.Round(Convert.ToDecimal(value), 6) * 100) + " %";
                returnValue = value;
            }
            else if (hint == "Amount" && value.Length > 0)
            {
                // The format is "N2" or "C2". Under an en-US culture, 1234.5 gives "1,234.50" or
                // "$1,234.50".
                returnValue = Convert.ToDecimal(value).ToString(string.Format("{0}2", fromPreference));
            }
			else if (hint == "NegativeAmount" && value.Length > 0)
			{
				// Puts a literal minus before the formatted text instead of negating the number.
				// For example 5 gives "-5.00" with the N format.
				returnValue = "-"+Convert.ToDecimal(value).ToString(string.Format("{0}2", fromPreference));
			}
            else if ((hint == "Quantity" || hint =="Cost" || hint=="Price" || hint=="SOQuantity") && value.Length > 0)
            {
                var prefToUse = "QtyDecimal";
                // QtyDecimal, read with 2 as the third argument, is kept as the fallback for the
                // hint-specific preference chosen below.
                int baseDecimals = SessionHelper.GetPrefValue(prefToUse, typeof (int), 2);
                switch (hint)
                {
                    case "Cost":
                        prefToUse = "CostDecimal";
                        break;
                    case "Price":
                        prefToUse = "PriceDecimal";
                        break;
                    case "SOQuantity":
                        prefToUse = "SOQtyDecimal";
                        break;
                }
                int decimals = SessionHelper.GetPrefValue(prefToUse, typeof(int), 2);
                // -1 means use the quantity decimals. For example, with PriceDecimal = -1 and
                // QtyDecimal = 4, a Price of 12.5 is formatted with "N4" as "12.5000".
                if (decimals == -1)
                {
                    decimals = baseDecimals; 
                }
                returnValue = Convert.ToDecimal(value).ToString(string.Format("{0}{1}", fromPreference, decimals.ToString()));
            }
            else if (hint == "Date")
            {
                // Parsed with the current culture and shown in the short date pattern, so any time
                // part is dropped.
                returnValue = Convert.ToDateTime(value).ToShortDateString();
            }
            else if (hint == "Url" || hint == "Email" || hint == "Tel")
            {
                // The class is the lower-cased hint ("url", "email" or "tel"), so scripts and
                // styles can tell the link kinds apart.
                TagBuilder anchorTag = new TagBuilder("a")
                                           {
                                              Attributes = { { "class", hint.ToLower() }}
                                           };
                string attribute = string.Empty;
                if (hint == "Url")
                {
                    // The href keeps the URL only when IsSafeLinkUrl accepts it and falls back to
                    // "#" otherwise. The visible text still shows the original value.
                    attribute = IsSafeLinkUrl(value) ? value : "#";
                }
                else if (hint == "Email")
                {
                    attribute = "mailto:" + value;
                }
                else //Phone 
                {
                    attribute = "tel:" + value;
                }
                anchorTag.Attributes.Add("href",  attribute);
                // SetInnerText HTML-encodes the value, and TagBuilder encodes attribute values
                // when rendering, so the value appears as literal text.
                anchorTag.SetInnerText(value);
                returnValue =  anchorTag.ToString();
            }
            else if (hint == "Track")
            {
                var anchorTag = new TagBuilder("a");
                // The tracking value is URL-encoded into the search query string, and the link
                // opens in a new tab.
                anchorTag.Attributes.Add("href", "https://www.google.com/search?q=" + HttpUtility.UrlEncode(value));
                anchorTag.Attributes.Add("target", "_blank");
                anchorTag.SetInnerText(value);
                returnValue = anchorTag.ToString();
            }
            else if (hint == "TextArea")
            {
                // Encodes first, then swaps CRLF, lone CR and LF for <br/>, so the inserted breaks
                // are the only markup in the result.
                returnValue = Regex.Replace(HttpUtility.HtmlEncode(value), @"\r\n?|\n", "<br/>");
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true for text with no colon, or with a colon after the first '/', '?' or '#'
        /// (for example "/a:b" or "p?x=1:2"). A text with a colon before any of those must have a
        /// trimmed scheme of http or https, compared case-insensitively. For example "HTTP:x"
        /// passes and "ftp:x" fails.
        /// </summary>
        private static bool IsSafeLinkUrl(string url)
        {
            int colon = url.IndexOf(':');
            if (colon < 0) return true;
            int delim = url.IndexOfAny(new[] { '/', '?', '#' });
            if (delim >= 0 && delim < colon) return true;
            string scheme = url.Substring(0, colon).Trim();
            return scheme.Equals("http", StringComparison.OrdinalIgnoreCase) || scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The span follows the MVC unobtrusive-validation convention. The client script finds it
        /// by data-valmsg-for and writes the field's error message into it. data-valmsg-replace
        /// makes the message replace the span's content.
        /// </summary>
        public static TagBuilder AddValidationMsg(string propertyName)
        {
            TagBuilder tagValidation = new TagBuilder("span");
            tagValidation.Attributes.Add(new KeyValuePair<string, string>("data-valmsg-for", propertyName));
            tagValidation.Attributes.Add(new KeyValuePair<string, string>("class", "field-validation-valid"));
            tagValidation.Attributes.Add(new KeyValuePair<string, string>("data-valmsg-replace", "true"));
            return tagValidation;
        }

        /// <summary>
        /// Set Html Tag values as according to UIHints attributes
        /// </summary>
        /// <param name="builder">Tagbuilder</param>
        /// <param name="data">Model Object</param>
        /// <param name="modelData">Object received as Expression</param>
        /// <param name="propertyName">Property Name</param>
        public static void AddValue(TagBuilder builder, object data, object modelData, string propertyName)
        {
            // Stays empty when modelData is null, so an empty value attribute is still written.
            string fieldData = string.Empty;

            if (modelData != null)
            {
                fieldData = modelData.ToString();

                object[] uiHintAttribute = null;
                // For a dotted name such as "Customer.Name", this creates an instance of the first
                // segment's property type to read the second segment's attributes. That type needs
                // a parameterless constructor, and only the first two segments are used.
                if (DataServiceHelper.IsNestedProperty(propertyName))
                {
                    //class (customer/item) -> property -> custom attribute
                    uiHintAttribute = Activator.CreateInstance(data.GetType().GetProperty(propertyName.Split('.')[0]).PropertyType).GetType().GetProperty(propertyName.Split('.')[1]).GetCustomAttributes(typeof(UIHintAttribute),true);
                }
                else
                {
                    uiHintAttribute = data.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(UIHintAttribute), true);
                }
                // Only the first UIHintAttribute is used. Its hint is written lower-cased as a
                // uihint attribute for client scripts.
                if (uiHintAttribute.Count() > 0)
                {
                    UIHintAttribute uiAttribute = (UIHintAttribute)uiHintAttribute.FirstOrDefault();
                    builder.Attributes.Add(new KeyValuePair<string, string>("uihint", uiAttribute.UIHint.ToString().ToLower()));

                    if (uiAttribute.UIHint == "Percent")
                    {
                        // Turns a stored fraction into a percent number using modelData directly.
                        // For example 0.25 becomes "25.00", with no % sign, so the input stays
                        // numeric.
                        fieldData = (Convert.ToDecimal(modelData) * 100).ToString();
                    }
                    else if (uiAttribute.UIHint == "address-line1")
                    {
                        builder.Attributes.Add("autocomplete", "address-line1");
                    }
                    else if (uiAttribute.UIHint == "Amount" && fieldData.Length > 0)
                    {
                        // The format has group separators, so 1234.5 becomes "1,234.50".
                        fieldData = Convert.ToDecimal(fieldData).ToString("N2");
                    }
                    else if (uiAttribute.UIHint == "Quantity" || uiAttribute.UIHint=="Cost" || uiAttribute.UIHint=="Price" || uiAttribute.UIHint == "SOQuantity")
                    {
                        // Uses the same preference lookup and -1 fallback as GetUintHtml. The "F"
                        // format leaves out group separators, so with 3 decimals 1234.5 becomes
                        // "1234.500".
                        var prefToUse = "QtyDecimal";
                        int baseDecimals = SessionHelper.GetPrefValue(prefToUse, typeof(int), 2);
                        switch (uiAttribute.UIHint)
                        {
                            case "Cost":
                                prefToUse = "CostDecimal";
                                break;
                            case "Price":
                                prefToUse = "PriceDecimal";
                                break;
                            case "SOQuantity":
                                prefToUse = "SOQtyDecimal";
                                break;
                        }
                        int decimals = SessionHelper.GetPrefValue(prefToUse, typeof(int), 2);
                        if (decimals == -1)
                        {
                            decimals = baseDecimals;
                        }
                        fieldData = Convert.ToDecimal(fieldData).ToString("F" + decimals.ToString());
                    }
                }
            }
            // TagBuilder.Attributes is a dictionary, and Add throws ArgumentException on a
            // duplicate key. The builder must not already carry a value attribute.
            builder.Attributes.Add(new KeyValuePair<string, string>("value", fieldData));
        }

        /// <summary>
        /// Uses the model from html.ViewData cast to IGenericEditor, or iModel when html is null.
        /// propertyName must contain a dot, and the text after the first dot names the custom
        /// field. data must expose a CustomFields property of type List&lt;CustomFieldData&gt;, and
        /// a definition with that name must exist.
        /// </summary>
        public static TagBuilder EditorForCustomField(HtmlHelper html, object data, string propertyName, IGenericEditor iModel = null)
        {
            var corporateCustomField = (html == null ? iModel : (IGenericEditor)html.ViewData.Model).CustomFieldDefinitions.Where(c => c.Name == propertyName.Split('.')[1]).FirstOrDefault(); 
           
            List<CustomFieldData> cfs = (List<CustomFieldData>)data.GetType().GetProperty("CustomFields").GetValue(data, null);    

            return EditorCFHelper(null, data, propertyName, cfs,corporateCustomField);
        }

        public static TagBuilder EditorForCustomFieldFor(HtmlHelper html, object data, string propertyName, INCList iModel = null)
        {
            // Same lookup as the IGenericEditor overload, but the definitions come from an INCList
            // model.
            var corporateCustomField = (html == null ? iModel : (INCList)html.ViewData.Model).CustomFieldDefinitions.Where(c => c.Name == propertyName.Split('.')[1]).FirstOrDefault();
            List<CustomFieldData> cfs = (List<CustomFieldData>)data.GetType().GetProperty("CustomFields").GetValue(data, null);

            return EditorCFHelper(null, data, propertyName, cfs,corporateCustomField);
        }
        public static TagBuilder EditorForCustomField(IKitItemForSaleModel model, string propertyName)
        {
            // The kit-item model supplies both the data and the definitions, so no HtmlHelper is
            // involved.
            KitItemForSale data = model.Data;
            var corporateCustomField = model.CustomFieldDefinitions.Where(c => c.Name == propertyName.Split('.')[1]).FirstOrDefault();
            List<CustomFieldData> cfs = (List<CustomFieldData>)data.GetType().GetProperty("CustomFields").GetValue(data, null);
            return EditorCFHelper(null, data, propertyName, cfs, corporateCustomField);
        }

        /// <summary>
        /// Builds the editor in four steps: choose the element from schema.DataType, add the name
        /// and validation attributes, read the stored value, then write that value in the form the
        /// element needs. ncSelect gives a select, ncString a 4x21 textarea, ncYesNo a checkbox,
        /// and any other type a text input.
        /// </summary>
        private static TagBuilder EditorCFHelper(TagBuilder builder, object data, string propertyName,List<CustomFieldData> fields,CustomFieldDefinition schema)
        {
            string message = string.Empty;
            CustomFieldData existingCustomField = null;
            if (fields != null)
            {
                // Matches the stored value by the same name segment. A null fields list means no
                // stored value, so the editor renders empty.
                existingCustomField = fields.Where(c => c.Name == propertyName.Split('.')[1]).FirstOrDefault();
            }

            // The caption fills the {0} placeholder of the validation messages below.
            string attributeName = schema.Caption;
            

            if (schema.DataType == DataTypeEnum.ncSelect)
            {
                builder = new TagBuilder("select");
                builder.Attributes.Add(new KeyValuePair<string, string>("entityref", "false"));
            }
            else if (schema.DataType == DataTypeEnum.ncString)
            {
                builder = new TagBuilder("textarea");
                builder.Attributes.Add(new KeyValuePair<string, string>("rows", "4"));
                builder.Attributes.Add(new KeyValuePair<string, string>("cols", "21"));
            }
            else
            {
                builder = new TagBuilder("input");
                if (schema.DataType == DataTypeEnum.ncYesNo)
                {
                    builder.Attributes.Add(new KeyValuePair<string, string>("type", "checkbox"));
                }
                else
                {
                    builder.Attributes.Add(new KeyValuePair<string, string>("type", "text"));
                }
            }
            builder.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            if (!(schema.DataType == DataTypeEnum.ncYesNo))
            {
                builder.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));// makes no sense for check boxes, not validatable
            }

            if (schema.IsRequired)
            {
                message = ValidationErrors.Required;
                // string.Format puts the caption into the localised required-field message.
                builder.Attributes.Add(new KeyValuePair<string, string>("data-val-required", string.Format(message, attributeName)));
            }

            if (schema.DataType == DataTypeEnum.ncString)
            {
                message = ValidationErrors.MaxStringLen;
                builder.Attributes.Add(new KeyValuePair<string, string>("data-val-length", string.Format(message, attributeName, schema.FieldSize)));
                builder.Attributes.Add(new KeyValuePair<string, string>(" data-val-length-max", schema.FieldSize.ToString()));
            }
            else if (schema.DataType == DataTypeEnum.ncDate || schema.DataType == DataTypeEnum.ncDatetime)
            {
                builder.Attributes.Add(new KeyValuePair<string, string>("datepicker", "true"));
                // Gives each date field a new GUID id on every render, so several date fields on
                // one page never share an id.
                builder.Attributes.Add(new KeyValuePair<string, string>("id", Guid.NewGuid().ToString()));
            }
            else if (schema.DataType == DataTypeEnum.Money || schema.DataType == DataTypeEnum.ncInt || schema.DataType == DataTypeEnum.Uint || schema.DataType == DataTypeEnum.ncInt
                || schema.DataType == DataTypeEnum.ncInt || schema.DataType == DataTypeEnum.ncInt || schema.DataType == DataTypeEnum.ncQuantity)
            {
                // Money, integer, unsigned and quantity fields get range attributes through
                // AddRangeAttribute, with bounds 0 and int.MaxValue.
                AddRangeAttribute(builder, attributeName, 0, int.MaxValue);
            }

            // fieldData starts as an empty string, so later calls to ToString never see null.
            object fieldData = string.Empty;
            if (existingCustomField != null && existingCustomField.Value != null)
            {
                fieldData = existingCustomField.Value;

                if (schema.DataType == DataTypeEnum.ncDate || schema.DataType == DataTypeEnum.ncDatetime) {
                    // Dates are stored in full but shown in the culture's short date pattern.
                    fieldData = Convert.ToDateTime(fieldData).ToShortDateString();
                }
            }

            if (schema.DataType == DataTypeEnum.ncSelect)
            {
                // Every select starts with a blank option, so the user can leave the choice empty.
                var option = new TagBuilder("option");
                option.SetInnerText("");
                option.Attributes.Add("value", "");
                builder.InnerHtml += option.ToString();

                var service = new CustomFieldDataService(SessionHelper.GetSessionInfo());
                // The allowed choices come from CustomFieldDataService for this definition name,
                // using the current session.
                List<string> selections = service.GetSelections(schema.Name);

                // A stored value that is no longer among the selections (for example "Blue" after
                // it was removed) is still rendered. It appears before the active choices,
                // selected and marked inactive="true".
                if (fieldData != null && fieldData.ToString().Length > 0 && selections.Where(s => s == fieldData.ToString()).Count() == 0)
                {
                    option = new TagBuilder("option");
                    option.SetInnerText(fieldData.ToString());
                    option.Attributes.Add("value", fieldData.ToString());
                    option.Attributes.Add("selected", "selected");
                    option.Attributes.Add("inactive", "true");
                    builder.InnerHtml += option.ToString();
                }

                foreach (string lookup in selections)
                {
                    option = new TagBuilder("option");
                    option.SetInnerText(lookup);
                    option.Attributes.Add("value", lookup);
                    // The comparison is exact and case-sensitive. A stored value with a case
                    // difference is matched only by the inactive option added above.
                    if (lookup == fieldData.ToString())
                    {
                        option.Attributes.Add("selected", "selected");
                    }
                    option.Attributes.Add("inactive", "false");
                    builder.InnerHtml += option.ToString();
                }

            }
            else if (schema.DataType == DataTypeEnum.ncYesNo)
            {
                // Checked only when the stored text parses as a boolean true. bool.Parse ignores
                // case but throws on text such as "1" or "yes".
                if (Convert.ToString(fieldData) != string.Empty && bool.Parse(fieldData.ToString()))
                {
                    builder.Attributes.Add(new KeyValuePair<string, string>("checked", "checked"));
                }
            }
            else if (schema.DataType == DataTypeEnum.ncString)
            {
                // The textarea content goes through SetInnerText, so stored markup is shown
                // encoded.
                builder.SetInnerText(fieldData.ToString());
            }
            else
            {
                // Date, numeric and other text inputs carry the stored value in the value
                // attribute.
                builder.Attributes.Add(new KeyValuePair<string, string>("value", fieldData.ToString()));
            }

            return builder;
        }

        /// <summary>
        /// Builds a select for a property of the model's data. The model is html.ViewData.Model, or
        /// modelList when html is null. The data is dataModel when given, otherwise model.Data.
        /// Options come from model.LookupLists under the key propertyName.
        /// </summary>
        public static TagBuilder DropDownList(HtmlHelper html, string propertyName, string label, DisplayProperty du,
            IDictionary<string, object> htmlAttributes = null, object modelList = null, bool dropdowinlineedit = false, object dataModel = null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("select");
            // Caller attributes are added first, so they must not include name or data-val, or the
            // Add calls below throw on the duplicate key.
            AddAttributes(builder, htmlAttributes);
            builder.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            builder.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));
            if (dropdowinlineedit)
            {
                builder.Attributes.Add(new KeyValuePair<string, string>("type", "dropdown"));
            }
            var model = html == null ? modelList : html.ViewData.Model;
            var data = dataModel != null ? dataModel : model.GetType().GetProperty("Data").GetValue(model, null);
            var fieldData = data.GetType().GetProperty(propertyName).GetValue(data, null);
            // LookupLists must be a Dictionary<string, IEnumerable<SelectListItem>>. A missing key
            // leaves lookupList null, and then no lookup options are rendered.
            IEnumerable<SelectListItem> lookupList = ((Dictionary<string, IEnumerable<SelectListItem>>)model.GetType().GetProperty("LookupLists").GetValue(model, null)).Where(l => l.Key == propertyName).Select(l => l.Value).FirstOrDefault();

            bool isFirstLookupValueEmpty = false;
            // The field counts as required if the property has [Required] or the DisplayProperty
            // says so. That also lets the first lookup item be preselected when there is no value.
            if (data.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(RequiredAttribute), true).Count() > 0 || du.Required)
            {
                builder.Attributes.Add(new KeyValuePair<string, string>("data-val-required", string.Format(ValidationErrors.Required, label)));
                isFirstLookupValueEmpty = true;
            }
			var lookupWithEmptyValue = lookupList?.ToList();
			// A blank option is added only when the lookup has no empty-valued item, so the list
			// never shows two blanks. A null lookup gets none.
			if (lookupWithEmptyValue != null && lookupWithEmptyValue.Where(v=>string.IsNullOrEmpty(v.Value)).Count() == 0)
			{
				var option = new TagBuilder("option");
				option.SetInnerText("");
				option.Attributes.Add("value", "");
				builder.InnerHtml += option.ToString();
			}

            var uihints = data.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(UIHintAttribute), true);
            if (uihints.Count() > 0)
            {
                UIHintAttribute uiAttribute = (UIHintAttribute)uihints.FirstOrDefault();
                builder.Attributes.Add(new KeyValuePair<string, string>("uihint", uiAttribute.UIHint.ToLower()));
            }

            TagBuilder optionalBuilder;
            bool isLookup = true;
            string value = string.Empty;
            if (fieldData != null)
            {
                if (fieldData.GetType().IsEnum)
                {
                    builder.Attributes.Add(new KeyValuePair<string, string>("entityref", "false"));
                    // Enums are written as their integer (a member with value 3 gives "3") to
                    // match item values. The unboxing cast requires an int-based enum.
                    value = ((int)fieldData).ToString();
                }
                else
                {
                    // FOB on an IDoc is free text. Turning isLookup off stops item values being
                    // parsed as integers and item text being blanked.
                    if (data is IDoc && propertyName == "FOB")
                    {
                        builder.Attributes.Add(new KeyValuePair<string, string>("entityref", "false"));
                        isLookup = false;
                        value = fieldData.ToString();
                    }
                    else
                    {
                        if (fieldData.GetType() == typeof(EntityRef) || fieldData.GetType() == typeof(LineItemSaleTaxCodeRef))
                        {
                            // The cast requires LineItemSaleTaxCodeRef to be assignable to
                            // EntityRef. Otherwise it throws InvalidCastException.
                            EntityRef er = (EntityRef)fieldData;
                            value = er.Id.ToString();
                            builder.Attributes.Add(new KeyValuePair<string, string>("entityref", "true"));
                            // A referenced entity missing from the lookup still appears as a
                            // selected option marked inactive, showing its Name. The value
                            // attribute is left out when Name is empty.
                            if (lookupList != null && !er.IsNullOrZero() && lookupList.Where(s => s.Value == value).Count() == 0)
                            {
                                optionalBuilder = new TagBuilder("option");
                                optionalBuilder.SetInnerText(er.Name);
                                if (er.Name != "" && er.Name != null)
                                {
                                    optionalBuilder.Attributes.Add("value", value);
                                }
                                optionalBuilder.Attributes.Add("selected", "selected");
                                optionalBuilder.Attributes.Add("inactive", "true");
                                builder.InnerHtml += optionalBuilder.ToString();
                            }
                        }
                        else if (fieldData.GetType() == typeof(string))
                        {
                            value = (string)fieldData;
                        }
                    }
                }
            }
            else
            {
                // A null value on a name ending in "Ref" is treated as an entity reference. Names
                // shorter than three characters make Substring throw.
                if (propertyName.Substring(propertyName.Length - 3) == "Ref")
                {
                    builder.Attributes.Add(new KeyValuePair<string, string>("entityref", "true"));
                }
                else
                {
                    if (data is IDoc && propertyName == "FOB")
                    {
                        isLookup = false;
                    }
                }
            }

            int count = 0;
            if (lookupList != null)
            {
                var lookupListWithEmpty = lookupList.ToList();
                foreach (SelectListItem item in lookupListWithEmpty)
                {
                    var decValue = 0;
                    if (isLookup)
                    {
                        // In lookup mode decValue holds the current value as an integer. It stays
                        // 0 when the value is not numeric, which lets the text match below apply.
                        int.TryParse(value, out decValue);
                    }
                    count++;
                    optionalBuilder = new TagBuilder("option");
                    var v = 0;
                    if (isLookup)
                    {
                        // In lookup mode every non-empty item value must be an integer, or
                        // Convert.ToInt32 throws. An item with value 0 is shown with blank text.
                        if (item.Value == "")
                            v = 0;
                        else
                            v = Convert.ToInt32(item.Value);
                    }

                    optionalBuilder.SetInnerText(isLookup && v == 0 ? "" : item.Text);
                    optionalBuilder.Attributes.Add("value", item.Value);
                    if (value.Length > 0)
                    {
                        // An item is selected when its value equals the current value, or when its
                        // text equals it and that value is not a nonzero integer. For example, a
                        // string field holding "Net 30" matches the item whose text is "Net 30".
                        if ((item.Value == value) || (item.Text == value && decValue == 0))
                        {
                            optionalBuilder.Attributes.Add("selected", "selected");
                        }
                    }
                    else if (count == 1 && isFirstLookupValueEmpty) //Default first value of query if Required field
                    {
                        optionalBuilder.Attributes.Add("selected", "selected");
                    }
                    builder.InnerHtml += optionalBuilder.ToString();
                }


            }
            return builder;
        }

        /// <summary>
        /// Builds a 4-row textarea for a property of model.Data. The textarea is 34 columns wide
        /// when the model comes from the view, and 14 when modelList is passed.
        /// </summary>
        public static TagBuilder TextArea(HtmlHelper html, string propertyName, string label, bool IsProperty,DisplayProperty du, object modelList=null)
        {
            TagBuilder builder = null;
            builder = new TagBuilder("textarea");
            builder.Attributes.Add(new KeyValuePair<string, string>("name", propertyName));
            builder.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));
            builder.Attributes.Add(new KeyValuePair<string, string>("rows", "4"));
            builder.Attributes.Add(new KeyValuePair<string, string>("cols", modelList == null ? "34" : "14"));
            builder.Attributes.Add(new KeyValuePair<string, string>("class", "focusout_event"));
            
            var model = html == null ? modelList : html.ViewData.Model;
            object data = model.GetType().GetProperty("Data").GetValue(model, null);
            // The DisplayProperty required flag is applied only when AddCustomAttributes returns
            // false.
            bool result = AddCustomAttributes(builder, data, propertyName, label);
            if (!result)
            {
                if (du.Required)
                 {
                    AddRequiredAttribute(builder, label);
                 }
            }
            // GetNestedPropertyValue takes dotted property names. Convert.ToString turns a null
            // result into an empty string.
            string fieldData = Convert.ToString(FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName,null,false)); 
            // The value is written both as an attribute and as the encoded inner text. The browser
            // displays the inner text.
            builder.Attributes.Add(new KeyValuePair<string, string>("value", fieldData));
            if (!IsProperty)
            {
                // The textarea is marked readonly when IsProperty is false.
                builder.Attributes.Add(new KeyValuePair<string, string>("readonly", "true"));
            }
            builder.SetInnerText(fieldData);
            return builder; 
        }


    }
}
