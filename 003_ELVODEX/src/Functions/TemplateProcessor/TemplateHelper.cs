/*
 * Template helpers that render values from a TemplateProcessorModel as HTML for document
 * templates. Most helpers take a dotted key: its first segment names an entry in model.Objects,
 * and the remaining segments form a property path that DataServiceHelper resolves on that object.
 * When the final property is an EntityRef, the path is extended to its Name. Resolved text goes
 * through FormatValue, which either builds hint-specific markup from TagsHelper or HTML-encodes
 * the text. The result is wrapped in MvcHtmlString so Razor does not encode it again, and errors
 * inside each helper's try block are caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Reflection;
using FenneNix;

namespace ELVODEX
{
    /// <summary>
    /// Static so its extension methods bind to HtmlHelper&lt;TemplateProcessorModel&gt; in template
    /// views; the two non-extension overloads take the model directly.
    /// </summary>
    public static class TemplateHelper
    {
        /// <summary>
        /// Renders one value for a key such as Order.Customer.City: Order picks the model object,
        /// and Customer.City is the path read from it. Any failure, including an unknown first
        /// segment, yields an empty string.
        /// </summary>
        public static MvcHtmlString DATA(this HtmlHelper<TemplateProcessorModel> html, String key)
        {
            TemplateProcessorModel model = html.ViewData.Model;
            String value = String.Empty;
            // Each segment is trimmed later, so spaces around the dots are tolerated.
            String[] parts = key.Split(new Char[] { '.' });
            try
            {
                // First throws when no entry has this key, and the catch below turns that into
                // empty output.
                object data = model.Objects.Where(k => k.Key == parts[0].Trim()).First().Value;
                string propertyFullName = string.Empty;
                // Rejoins segments 1 to n with dots; a key without a dot leaves the path empty.
                for (int i = 1; i < parts.Length; i++)
                {
                    if (propertyFullName.Length > 0)
                    {
                        propertyFullName += ".";
                    }
                    propertyFullName += parts[i].Trim();
                }
                PropertyInfo pi = DataServiceHelper.GetNestedPropertyInfo(propertyFullName, data);
                if (pi != null)
                {
                    // Appending .Name makes the output the referenced entity's Name rather than
                    // the EntityRef object itself.
                    if (pi.PropertyType == typeof(EntityRef))
                    {
                        propertyFullName += ".Name";
                    }
                }
                value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, propertyFullName, null));
                // FormatValue gets the final path, so the UI hint is looked up for the property
                // that was actually read.
                value = FormatValue(data, value, propertyFullName);
            }
            catch
            {
                value = String.Empty;
            }

            return MvcHtmlString.Create(value);
        }
        /// <summary>
        /// Same resolution as the extension overload, but it takes the model directly, so it can
        /// run without an HtmlHelper. Its catch leaves value as last assigned, so a failure inside
        /// FormatValue returns the raw converted text instead of an empty string.
        /// </summary>
        public static MvcHtmlString DATA(TemplateProcessorModel model, String key)
        {
            String value = String.Empty;
            String[] parts = key.Split(new Char[] { '.' });
            try
            {
                object data = model.Objects.Where(k => k.Key == parts[0].Trim()).First().Value;
                string propertyFullName = string.Empty;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (propertyFullName.Length > 0)
                    {
                        propertyFullName += ".";
                    }
                    propertyFullName += parts[i].Trim();
                }
                PropertyInfo pi = DataServiceHelper.GetNestedPropertyInfo(propertyFullName, data);
                if (pi != null)
                {
                    if (pi.PropertyType == typeof(EntityRef))
                    {
                        propertyFullName += ".Name";
                    }
                }
                value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, propertyFullName, null));
                value = FormatValue(data, value, propertyFullName);
            }
            catch (Exception)
            {
            }

            return MvcHtmlString.Create(value);
        }
        /// <summary>
        /// Renders the HTML-encoded display label of the property rather than its value, using the
        /// same key format as DATA. No EntityRef extension is applied, so the label is that of the
        /// reference property itself.
        /// </summary>
        public static MvcHtmlString LABEL(this HtmlHelper<TemplateProcessorModel> html, String key)
        {
            TemplateProcessorModel model = html.ViewData.Model;
            String value = String.Empty;
            String[] parts = key.Split(new Char[] { '.' });
            try
            {
                object data = model.Objects.Where(k => k.Key == parts[0].Trim()).First().Value;
                string propertyFullName = string.Empty;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (propertyFullName.Length > 0)
                    {
                        propertyFullName += ".";
                    }
                    propertyFullName += parts[i].Trim();
                }
                value = HttpUtility.HtmlEncode(DataServiceHelper.GetPropertyLabel(data, propertyFullName));
            }
            catch
            {
            }

            return MvcHtmlString.Create(value);
        }
        /// <summary>
        /// Variant for an object the caller already holds, such as a loop item: key is the property
        /// path alone, with no model-object segment. Any failure yields an empty string.
        /// </summary>
        public static MvcHtmlString DATA(this HtmlHelper<TemplateProcessorModel> html, object data, string key)
        {
            string templateValue = string.Empty;
            try
            {
                PropertyInfo pi = DataServiceHelper.GetNestedPropertyInfo(key, data);
                if (pi != null && pi.PropertyType == typeof(EntityRef))
                {
                    key += ".Name";
                }
                templateValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, key.Trim(), null));
                templateValue = FormatValue(data, templateValue, key.Trim());
            }
            catch
            {
            }
            return MvcHtmlString.Create(templateValue);
        }
        /// <summary>
        /// Reads a field from the ship address of a sales order. The first segment of id names the
        /// model object whose DocNo is loaded through SalesOrderService. The first segment of key
        /// is ignored, and the rest is the path inside ShipAddress. When html is null the explicit
        /// model m is used, so the method can run outside a view.
        /// </summary>
        public static MvcHtmlString GETADDRESSVALUE(this HtmlHelper<TemplateProcessorModel> html, string id, string key, TemplateProcessorModel m = null)
        {
            SalesOrderService SOService = new SalesOrderService(SessionHelper.GetSessionInfo());
            TemplateProcessorModel model = null;
            if (html == null)
            {
                model = m;
            }
            else
            {
                model = html.ViewData.Model;
            }
            String value = String.Empty;
            String[] parts = key.Split(new Char[] { '.' });
            String[] docno_parts = id.Split(new Char[] { '.' });
            // obj is dynamic, so DocNo is bound at run time. This lookup and the Load call sit
            // outside the try, so a missing entry, a non-numeric DocNo or a failed load propagates
            // to the caller.
            dynamic obj = model.Objects.Where(k => k.Key == docno_parts[0].Trim()).First().Value;
            var address = SOService.Load(Convert.ToInt32(obj.DocNo)).ShipAddress;
            try
            {
                string propertyFullName = string.Empty;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (propertyFullName.Length > 0)
                    {
                        propertyFullName += ".";
                    }
                    propertyFullName += parts[i].Trim();
                }
                var pro = DataServiceHelper.GetNestedPropertyInfo(propertyFullName, address);
                if (pro != null && pro.PropertyType == typeof(EntityRef))
                {
                    propertyFullName += ".Name";
                }
                value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(address, propertyFullName));
                value = FormatValue(address, value, propertyFullName);
            }
            catch
            {
                value = String.Empty;
            }
            return MvcHtmlString.Create(value);
        }
        public static MvcHtmlString LABEL(this HtmlHelper<TemplateProcessorModel> html, object data, string key)
        {
            string templateValue = string.Empty;
            try
            {
                templateValue = HttpUtility.HtmlEncode(DataServiceHelper.GetPropertyLabel(data, key.Trim()));
            }
            catch
            {
            }
            return MvcHtmlString.Create(templateValue);
        }
        /// <summary>
        /// Renders one property of a line item passed in by the template, where key is the path
        /// within the item. Any error yields an empty string.
        /// </summary>
        public static MvcHtmlString LINEITEM(this HtmlHelper<TemplateProcessorModel> html, object data, string key)
        {
            object innerObject = null;
            if (data is KitSalesOrderLineItem)
            {
                innerObject = (KitSalesOrderLineItem)data;
            }
            else if (data is StyleSalesOrderLineItem)
            {
                innerObject = (StyleSalesOrderLineItem)data;
            }
            else if (data is ConfigBOMSalesOrderLineItem)
            {
                innerObject = (ConfigBOMSalesOrderLineItem)data;
            }
            else if (data is RegularSalesOrderLineItem)
            {
                innerObject = (RegularSalesOrderLineItem)data;
            }
            else
            {
                innerObject = data;
            }
            string templateValue = string.Empty;
            try
            {
                PropertyInfo pi = DataServiceHelper.GetNestedPropertyInfo(key, innerObject);
                if (pi != null)
                {
                    if (pi.PropertyType == typeof(EntityRef))
                    {
                        key += ".Name";
                    }
                }

                templateValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(innerObject, key, null, false));
                templateValue = FormatValue(data, templateValue, key.Trim());
            }
            catch
            {
                templateValue = string.Empty;
            }
            return MvcHtmlString.Create(templateValue);
        }

        /// <summary>
        /// Model-taking variant that also appends configured extra properties after the main value.
        /// The runtime type of the line item selects the record type whose property units and
        /// custom field schema are loaded. The checks run in order and the first match wins. With
        /// no match, propertyUnits stays empty and customFields stays null, so only the plain value
        /// is rendered.
        /// </summary>
        public static MvcHtmlString LINEITEM(TemplateProcessorModel model, object data, string key)
        {
            object innerObject = null;
            if (data is KitSalesOrderLineItem)
            {
                innerObject = (KitSalesOrderLineItem)data;
            }
            else if (data is StyleSalesOrderLineItem)
            {
                innerObject = (StyleSalesOrderLineItem)data;
            }
            else if (data is ConfigBOMSalesOrderLineItem)
            {
                innerObject = (ConfigBOMSalesOrderLineItem)data;
            }
            else if (data is RegularSalesOrderLineItem)
            {
                innerObject = (RegularSalesOrderLineItem)data;
            }
            else
            {
                innerObject = data;
            }
            List<CustomFieldDefinition> customFields = null;
            List<PropertyUnit> propertyUnits = new List<PropertyUnit>();

            if (innerObject is AdjustmentLineItem)
            {
                // The Editor layout's property units supply the AppendedProps configuration read
                // further down.
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.AdjustmentLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.AdjustmentLineItem);
            }
            else if (innerObject is ReceiverLineItem)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.ReceiverLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.ReceiverLineItem);
            }
            else if (innerObject is WorkOrderComponent)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.WorkOrderComponent, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.WorkOrderComponent);
            }
            else if (innerObject is PurchaseOrderLineItem)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.PurchaseOrderLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.PurchaseOrderLineItem);
            }
            else if (innerObject is SalesOrderLineItem)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.SalesOrderLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.SalesOrderLineItem);
            }
            else if (innerObject is ShipDocLineItem)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.ShipDocLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.ShipDocLineItem);
            }
            else if (innerObject is TransferLineItem)
            {
                propertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.TransferLineItem, LayoutTypeEnum.Editor, null, false, false);
                customFields = DataServiceHelper.GetCustomFieldSchema(model.AppSession, RecordTypeEnum.TransferLineItem);
            }

            string templateValue = string.Empty;
            try
            {
                // Custom field keys skip the EntityRef check and keep their key unchanged.
                if (!DataServiceHelper.IsCustomFieldProperty(key))
                {
                    PropertyInfo pi = DataServiceHelper.GetNestedPropertyInfo(key, innerObject);
                    if (pi != null)
                    {
                        if (pi.PropertyType == typeof(EntityRef))
                        {
                            key += ".Name";
                        }
                    }
                }

                templateValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(innerObject, key, null, false));
                templateValue = FormatValue(data, templateValue, key.Trim());

                // Matching uses the possibly extended key. For an EntityRef property X, the unit
                // must therefore have Key X.Name for the extras to appear.
                var fnunits = propertyUnits.Where(p => p.Key == key).Select(pr => pr).FirstOrDefault();
                if (fnunits != null && fnunits.AppendedProps.Count > 0)
                {
                    // An empty paragraph separates the main value from the appended paragraphs.
                    templateValue += "<p></p>";
                    foreach (var item in fnunits.AppendedProps)
                    {
                        TagBuilder tagbuilder = new TagBuilder("p");
                        var appendedpValue = string.Empty;
                        // The unit for the appended property is found by Key or ParentProperty. If
                        // none exists, FirstOrDefault returns null, the IsEntityRef access throws,
                        // and the catch replaces the whole output with the exception message.
                        if (propertyUnits.Where(z => z.ParentProperty == item.AppendedProperty || z.Key == item.AppendedProperty).FirstOrDefault().IsEntityRef)
                        {
                            // Reference values are read with GetProperty on the top-level type of
                            // data, so AppendedProperty must name a direct property here. A null
                            // reference leaves the text empty.
                            var propvalue = data.GetType().GetProperty(item.AppendedProperty).GetValue(data, null);
                            if (propvalue != null)
                            {
                                appendedpValue = ((EntityRef)propvalue).Name;
                            }
                        }
                        else
                        {
                            // Non-reference values use the nested reader, with customFields passed
                            // in, unlike the main value read above.
                            appendedpValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, item.AppendedProperty, customFields, false));
                        }

                        if (appendedpValue == null)
                        {
                            appendedpValue = string.Empty;
                        }
                        // Both value and label are encoded because they are concatenated into
                        // InnerHtml, which TagBuilder sets as raw HTML.
                        appendedpValue = HttpUtility.HtmlEncode(appendedpValue);
                        var label = HttpUtility.HtmlEncode(DataServiceHelper.GetPropertyLabel(data, item.AppendedProperty));
                        if (item.ShowLabel)
                        {
                            // Right orientation gives "Label : value" on one line; otherwise the
                            // label sits above the value, separated by a break. With ShowLabel
                            // off, the non-Right layout still starts with that break.
                            if (item.Orientation == OrientationEnum.Right)
                            {
                                tagbuilder.InnerHtml = label + " : ";
                            }
                            else
                            {
                                tagbuilder.InnerHtml = label;
                            }
                        }
                        else
                        {
                            tagbuilder.InnerHtml = "";
                        }

                        if (item.Orientation == OrientationEnum.Right)
                        {
                            tagbuilder.InnerHtml += appendedpValue.ToString();
                        }
                        else
                        {
                            tagbuilder.InnerHtml = tagbuilder.InnerHtml + "<br/>" + appendedpValue.ToString();
                        }
                        // Concatenation calls TagBuilder.ToString, which renders the complete p
                        // element.
                        templateValue += tagbuilder;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the extension LINEITEM, errors appear in the output as the exception
                // message.
                templateValue = ex.Message;
            }
            return MvcHtmlString.Create(templateValue);
        }



        /// <summary>
        /// Returns the server file-system path of forms.css through MapPath, not a URL. It needs
        /// HttpContext.Current to be set.
        /// </summary>
        public static MvcHtmlString CSS(this HtmlHelper<TemplateProcessorModel> html)
        {
            return MvcHtmlString.Create(HttpContext.Current.Server.MapPath("~/content/forms.css"));
        }

        /// <summary>
        /// Returns the unfilled lines of a sales order for looping in a template. Data that is not
        /// a SalesOrderBase returns an empty list.
        /// </summary>
        public static List<LineItem> UNFILLEDLINES(object data)
        {
            List<LineItem> l = new List<LineItem>();

            if (data is SalesOrderBase)
            {
                SalesOrder so = (SalesOrder)data;
                l = so.GetUnfilledLines();
            }

            return l;
        }

        /// <summary>
        /// Treats the property value as an image reference and returns the HTML-encoded result of
        /// SessionHelper.GetImagePath. An empty value stays empty, and errors are rendered as the
        /// exception message.
        /// </summary>
        public static MvcHtmlString IMAGE(this HtmlHelper<TemplateProcessorModel> html, String key)
        {
            TemplateProcessorModel model = html.ViewData.Model;
            string templateValue = string.Empty;
            String[] parts = key.Split(new Char[] { '.' });
            try
            {
                object data = model.Objects.Where(k => k.Key == parts[0].Trim()).First().Value;
                string propertyFullName = string.Empty;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (propertyFullName.Length > 0)
                    {
                        propertyFullName += ".";
                    }
                    propertyFullName += parts[i].Trim();
                }
                templateValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, propertyFullName, null));
                if (!string.IsNullOrEmpty(templateValue))
                {
                    templateValue = HttpUtility.HtmlEncode(SessionHelper.GetImagePath(templateValue));
                }
            }
            catch (Exception ex)
            {
                templateValue = ex.Message;
            }
            return MvcHtmlString.Create(templateValue);
        }

        /// <summary>
        /// A non-empty value whose UI hint is set and is none of Email, Url, Tel or Track is
        /// returned as TagsHelper markup without further encoding. Everything else, including empty
        /// values, goes through AppendHint and is then HTML-encoded.
        /// </summary>
        private static String FormatValue(object data, String value, String property)
        {
            if (!String.IsNullOrEmpty(value))
            {
                String hint = TagsHelper.GetUIHint(data, value, property);
                if ((hint.Length > 0) && (hint != "Email") && (hint != "Url") && (hint != "Tel") && (hint != "Track"))
                {
                    return TagsHelper.GetUintHtml(hint, value, true);
                }
            }
            return HttpUtility.HtmlEncode(AppendHint(data, value, property));
        }

        internal static String AppendHint(object data, String value, String property)
        {
            if (!String.IsNullOrEmpty(value))
            {

                String hint = TagsHelper.GetUIHint(data, value, property);

                if ((hint.Length > 0) && (hint != "Email") && (hint != "Url") && (hint != "Tel") && (hint != "Track"))
                {
                    value = TagsHelper.GetUintHtml(hint, value, true);
                }
                else if (hint == "Url")
                {
                    value = value.Replace("https://", "").Replace("http://", ""); //don't want any protocol prefixes in an html template link.
                }
            }
            return value;
        }
    }
}
