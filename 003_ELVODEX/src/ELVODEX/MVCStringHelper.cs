/*
 * Builds HTML fragments for MVC views as HtmlHelper extension methods: grouped editor fields,
 * caption labels, data labels carrying raw values, links, card list labels, progress indicators
 * and a textarea with unobtrusive validation attributes. The two composite methods read the view
 * model as an IGenericEditor and concatenate the markup of EditorPropertyDiv calls inside one div
 * classed "composite-property" plus the lowercased property name. Most methods delegate tag
 * construction to TagsHelper and then render the TagBuilder. Each returns an MvcHtmlString, so the
 * view writes the markup without encoding it again.
 */
namespace ELVODEX
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Linq;
    using FenneNix;
    using Resources;
    using System.Collections;

    public static partial class MVCStringHelper
    {
        /// <summary>
        /// Walks the composite's SubItems in order, so their order is the output order. Labels
        /// become caption labels, with a line break after any label that is not inline. Properties
        /// become editor divs whose PropertyUnit is looked up by name through the editor model. Sub
        /// items of any other kind produce nothing.
        /// </summary>
        public static MvcHtmlString EditorPropertyCompositeDiv(this HtmlHelper html, object data, FenneNix.DisplayComposite displayComp, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder group = null;
            group = new TagBuilder("div");
            group.Attributes.Add("class", "composite-property " + displayComp.PropertyName.ToLower());
            // The view model must implement IGenericEditor; otherwise this cast throws
            // InvalidCastException.
            IGenericEditor gEditor = (IGenericEditor)html.ViewData.Model;
            foreach (var disp in displayComp.SubItems)
            {
                if (disp is DisplayLabel)
                {
                    DisplayLabel dlabel = (DisplayLabel)(disp);
                    var attribs = new Dictionary<string, object>();
                    attribs.Add("class", "caption-label");
                    group.InnerHtml += html.DisplayLabelTag(dlabel, attribs);
                    if (!dlabel.IsInline)
                    {
                        group.InnerHtml += "<br/>";
                    }
                }
                else if (disp is DisplayProperty)
                {
                    DisplayProperty dprop = (DisplayProperty)disp;
                    group.InnerHtml += html.EditorPropertyDiv(data, gEditor.GetUnit(dprop.PropertyName), dprop, null, false);
                }
            }
            return MvcHtmlString.Create(group.ToString(TagRenderMode.Normal));
        }


        /// <summary>
        /// Unlike EditorPropertyCompositeDiv, the fields come from the editor's PropertyUnits
        /// rather than from SubItems. A unit is kept when its ParentProperty contains the composite
        /// name as a substring and its ChildProperty is non-empty, for example ParentProperty
        /// "ShipAddress" under a composite named "Address". The result is sorted by DisplayOrder.
        /// </summary>
        public static MvcHtmlString EditorCompositeDiv(this HtmlHelper html, object data, FenneNix.DisplayComposite displayComp, IDictionary<string, object> htmlAttributes = null)
        {  
            TagBuilder group = null;
            group = new TagBuilder("div");
            group.Attributes.Add("class", "composite-property " + displayComp.PropertyName.ToLower());
            IGenericEditor gEditor = (IGenericEditor)html.ViewData.Model;
            // The unit whose ChildProperty is "UpdateCustomerRecord" passes this filter only when
            // data is an IDoc.
            List<PropertyUnit> units = gEditor.PropertyUnits
                .Where(record => record.ParentProperty.Contains(displayComp.PropertyName) 
                    && record.ChildProperty.Length > 0 && 
                    (data is IDoc || (record.ChildProperty != "UpdateCustomerRecord"))).OrderBy(record => record.DisplayOrder).ToList();

            var page = (AppPageModel)html.ViewData.Model;
            // Every unit in this group is rendered with the same settings: label shown, vertical
            // orientation.
            var display = new DisplayProperty
            {
                ShowLabel=true,
                Orientation=OrientationEnum.Vertical
            };
            // The role is resolved once from the session and reused for each unit's rights check.
            var role = SessionHelper.GetRole(SessionHelper.GetSessionInfo().RoleId);
            foreach (PropertyUnit unit in units)
            {
                // A unit is rendered only if the role has the Edit right for that property on the
                // editor's record type; units that fail the check are left out silently.
                if (role.GetHasRight (DataServiceHelper.GetRecordTypeEnumForRole (gEditor.Type), RoleRightsEnum.Edit, RoleHelper.GetPropertyNameForRole(unit)))
                {
                    group.InnerHtml += html.EditorPropertyDiv(data, unit, display, null, false);
                }
            }  
            return MvcHtmlString.Create(group.ToString(TagRenderMode.Normal));
        }



        /// <summary>
        /// The element name comes from the LabelTag enum name, so TagEnum.h3 yields an h3 element.
        /// Attributes.Add throws ArgumentException on a duplicate key. An htmlAttributes entry
        /// named "style" therefore fails for an inline label, and a null attribute value fails in
        /// ToString.
        /// </summary>
        public static MvcHtmlString DisplayLabelTag(this HtmlHelper html, FenneNix.DisplayLabel display, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder tag = null;            
            tag = new TagBuilder(display.LabelTag.ToString());
            if (htmlAttributes != null)
            {
                foreach (var key in htmlAttributes)
                {
                    tag.Attributes.Add(key.Key, key.Value.ToString());
                }
            }
            if (display.LabelTag == TagEnum.h3)
            {
                // AddCssClass merges with any class already passed in, so this does not conflict
                // with a caller's "class" attribute.
                tag.AddCssClass("caption-label");
            }
            if (display.IsInline)
            {
                tag.Attributes.Add("style", "display:inline");
            }
            
            // Caption is assigned as InnerHtml, so it is inserted as markup without encoding.
            tag.InnerHtml = display.Caption;
            // The copy link is appended after the caption and a spacer span. Its href "##" keeps
            // it from pointing at a real address.
            if (display.IncludeCopyBillTo)
            {
                TagBuilder spanTag = new TagBuilder("a");
                spanTag.Attributes.Add("class", "copybillto");
                spanTag.Attributes.Add("href", "##");
                spanTag.InnerHtml = UIMsgs.CopyBillingAddress;
                tag.InnerHtml = tag.InnerHtml + "<span>  </span>" + spanTag.ToString(TagRenderMode.Normal);
            }
            return MvcHtmlString.Create(tag.ToString(TagRenderMode.Normal));

        }

        /// <summary>
        /// With includeRawValue, adds a data-raw attribute alongside the displayed label. For
        /// entity references it holds the referenced Id, read from the nested ParentProperty value;
        /// a null reference adds no attribute. For other properties it holds the label's RawValue.
        /// That value is passed through GetUintHtml first only when the UI hint is exactly "Date".
        /// </summary>
        public static MvcHtmlString DataLabel(this HtmlHelper html, object data, PropertyUnit unit, IDictionary<string, object> htmlAttributes = null, bool includeRawValue = false)
        {
            TagBuilderELVODEX t = TagsHelper.DataLabel(data, unit.Key, htmlAttributes, html, null,unit.IsBool, includeRawValue, unit.AppendedProps);
            if (includeRawValue)
            {
                if (unit.IsEntityRef)
                {
                    object rawValue = DataServiceHelper.GetNestedPropertyValue(data, unit.ParentProperty, null);
                    if (rawValue != null)
                    {
                        // Throws InvalidCastException if the nested value is not an EntityRef.
                        int rid = ((EntityRef)(rawValue)).Id;
                        t.Attributes.Add("data-raw", rid.ToString());
                    }
                }
                else
                {
                    string type = TagsHelper.GetUIHint(data, t.RawValue, unit.Key);
                    if (type.Length > 0)
                    {
                        if (type == "Date")
                        { t.RawValue = TagsHelper.GetUintHtml(type, t.RawValue); }
                    }
                    t.Attributes.Add("data-raw", t.RawValue);
                }
            }
            return MvcHtmlString.Create(t.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString DataLink(this HtmlHelper html, object data, PropertyUnit unit, LinkInfo linkInfo = null, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder t = TagsHelper.DataLink(html, data, unit.Key, linkInfo, htmlAttributes);
            return MvcHtmlString.Create(t.ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// Produces an optional h3 caption followed by the data label, concatenated as one string.
        /// The data label is built without the HtmlHelper and without raw value output.
        /// </summary>
        public static MvcHtmlString CardListLabel(this HtmlHelper html, object data, ListColumn col, PropertyUnit unit, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder t1 = null;
            TagBuilder t = null;
            string txt = string.Empty;


            if (col.ShowLabel)
            {
                t1 = TagsHelper.CaptionLabel(data, unit.Key, ref txt, TagEnum.h3, htmlAttributes);
            }
            t =TagsHelper.DataLabel(data, unit.Key, htmlAttributes, null,null,false,false);
            return MvcHtmlString.Create(((col.ShowLabel) && t1 != null ? t1.ToString(TagRenderMode.Normal) : "") + t.ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// Shows a progress div only while the record counts as running. An ImportJob is running
        /// when it has started and is not finished, a ReorderAnalysis when it has started and has
        /// no finish time, and a FulfillmentBatch when IsRunning is true. Otherwise an ordinary
        /// data label is shown. For any other data type t stays null and the final ToString throws
        /// NullReferenceException.
        /// </summary>
        public static MvcHtmlString DataProgress(this HtmlHelper html, object data, PropertyUnit unit, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder t =null;
            if (data is ImportJob)
            {
                bool isFinished = ((ImportJob)data).IsFinished;
                DateTime? startedDateTime = ((ImportJob)data).StartedDateTime;
                if (!isFinished && startedDateTime != null)
                {                    
                    t = TagsHelper.DataProgressDiv(data, unit.Key);
                }
                else
                {
                    t= TagsHelper.DataLabel(data, unit.Key, htmlAttributes, html, null,unit.IsBool);
                }
            }
            else if (data is ReorderAnalysis)
            {
                DateTime? startDateTime = ((ReorderAnalysis)data).StartedDateTime;
                if ((((ReorderAnalysis)data).FinishedDateTime == null && startDateTime != null))
                {                   

                    t = TagsHelper.DataProgressDiv(data, unit.Key);
                }
                else
                {
                    t = TagsHelper.DataLabel(data, unit.Key, htmlAttributes, html, null, unit.IsBool);
                }
            }
            else if (data is FulfillmentBatch)
            {
                   
                    DateTime createdDateTime = ((FulfillmentBatch)data).RecordInfo.CreatedDate.GetValueOrDefault();
                    bool isRunning = ((FulfillmentBatch)data).IsRunning;
                    if (isRunning)
                    {                    

                        t = TagsHelper.DataProgressDiv(data, unit.Key);
                    }
                    else
                    {
                        t = TagsHelper.DataLabel(data, unit.Key, htmlAttributes, html, null, unit.IsBool);
                    }
                }

                return MvcHtmlString.Create(t.ToString(TagRenderMode.Normal));
        }

        /// <summary>
        /// The textarea's name is the bare property name from the metadata, with no HTML field
        /// prefix. Validation attributes come from reflection on the object in the model's "Data"
        /// property. If the model or that object lacks the expected property, GetProperty returns
        /// null and this throws NullReferenceException.
        /// </summary>
        public static MvcHtmlString GenericEditorTextAreaFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, int rows = 4, int cols = 21, IDictionary<string, object> htmlAttributes = null)
        {
            TagBuilder t=null;
            t = new TagBuilder("textarea");
            ModelMetadata md = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            t.Attributes.Add(new KeyValuePair<string, string>("name", md.PropertyName));
            t.Attributes.Add(new KeyValuePair<string, string>("data-val", "true"));
            t.Attributes.Add(new KeyValuePair<string, string>("rows", rows.ToString()));
            t.Attributes.Add(new KeyValuePair<string, string>("cols", cols.ToString()));

            TModel model = html.ViewData.Model;
            object data = model.GetType().GetProperty("Data").GetValue(model, null);

            object[] attr = data.GetType().GetProperty(md.PropertyName).GetCustomAttributes(true);
            object[] propattr = data.GetType().GetProperty(md.PropertyName).GetCustomAttributes(typeof(DisplayAttribute), true);
            // The display name defaults to the property name. It is replaced by a resource string
            // only when the first DisplayAttribute names a ResourceType.
            string displayName = md.PropertyName;
            string formatStr = string.Empty;
            if (propattr.Count() > 0)
            {
                DisplayAttribute d = (DisplayAttribute)(propattr.FirstOrDefault());
                if (d.ResourceType != null)
                {
                    displayName = UIHelper.GetResourceString(md.PropertyName, d.ResourceType);
                }
            }

            foreach (object rule in attr)
            {
                // Types are compared exactly, so subclasses of RequiredAttribute or
                // StringLengthAttribute are not matched.
                if (rule.GetType() == typeof(RequiredAttribute))
                {
                    RequiredAttribute a = (RequiredAttribute)rule;
                    // The resource message is a format string: {0} receives the display name and,
                    // for length rules, {1} receives MaximumLength.
                    formatStr = UIHelper.GetResourceString(a.ErrorMessageResourceName, a.ErrorMessageResourceType);
                    t.Attributes.Add(new KeyValuePair<string, string>("data-val-required", string.Format(formatStr, displayName)));
                }

                else if (rule.GetType() == typeof(StringLengthAttribute))
                {
                    StringLengthAttribute a = (StringLengthAttribute)rule;
                    formatStr = UIHelper.GetResourceString(a.ErrorMessageResourceName, a.ErrorMessageResourceType);
                    t.Attributes.Add(new KeyValuePair<string, string>("data-val-length", string.Format(formatStr, displayName, a.MaximumLength)));
                    t.Attributes.Add(new KeyValuePair<string, string>(" data-val-length-max", a.MaximumLength.ToString()));
                }
            }
            string inner = string.Empty;
            // A null model value becomes an empty string.
            if (md.Model != null)
            {
                inner = md.Model.ToString();
            }
            t.Attributes.Add(new KeyValuePair<string, string>("value", inner));
            // SetInnerText HTML-encodes the value, unlike the InnerHtml assignments elsewhere in
            // this class.
            t.SetInnerText(inner);
            return MvcHtmlString.Create(t.ToString(TagRenderMode.Normal));
        }
    }
}
