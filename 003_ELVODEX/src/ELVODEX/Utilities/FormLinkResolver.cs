/*
 * Builds the read-only HTML element that shows one property of a data object. DataLabel reads the
 * value as a string, using a link's property name in place of propertyName when a link is set. It
 * then picks a rendering from the UI hint and the property's type: an image, hint-formatted text
 * with optional appended properties, a check-box icon, a hyperlink, an enum display name, a
 * reformatted date, or plain encoded text. The view model is reached dynamically through html to
 * supply custom field definitions and property units. Every branch except the image one ends by
 * applying htmlAttributes and a "data-label" class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
	public partial class TagsHelper
	{
    /// <summary>
    /// Returns a label whose "for" is propertyName + ".Data"; html may be null, in which case the
    /// model is null and the check-box and link branches are skipped.
    /// </summary>
    public static TagBuilderELVODEX DataLabel(object data,string propertyName,IDictionary<string, object> htmlAttributes = null,System.Web.Mvc.HtmlHelper html = null, DisplayProperty displayProp = null,bool isCheckBox = false, bool includeRawValue = false,List <AppendedProp> appendedProps = null) {
            TagBuilderELVODEX span = null;
            span = new TagBuilderELVODEX("label");
            span.Attributes.Add("for", propertyName + ".Data");
            var displayName = propertyName;
                // A link needs both PropertyName and Uri before its property replaces the
                // displayed value; the label's "for" attribute still uses propertyName.
                if (displayProp != null && displayProp.Link != null && (!String.IsNullOrEmpty(displayProp.Link.PropertyName) && displayProp.Link.Uri != null))
                {          
                        displayName = displayProp.Link.PropertyName;          
                }
                 // The model is dynamic, so CustomFieldDefinitions and PropertyUnits are bound at
                 // runtime; the reflection check on the next line keeps the first of these from
                 // being read on models without it.
                 dynamic model = html != null && html.ViewData != null ? html.ViewData.Model : null;

                // data1 is the value as a string and drives every branch below; Convert.ToString
                // turns a null value into an empty string.
                string data1 = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, displayName, (model != null && model.GetType().GetProperty("CustomFieldDefinitions") != null ? model.CustomFieldDefinitions : null),false));
                if (includeRawValue)
                {
                    span.RawValue = data1;

                }
             
                // The hint returned here selects the rendering; an empty hint falls through to the
                // check-box, link or type-based branches.
                var appType = GetUIHint(data,data1,propertyName);
            
            if (appType == "Image")
            {
                // The image branch reads propertyName by reflection, not displayName, and expects
                // a string path.
                var path = (string)data.GetType().GetProperty(propertyName).GetValue(data, null);
                var relativeSrc = @"~/content/webimages/no_preview_img.jpg";
                if (!string.IsNullOrEmpty(path))
                {
                    ItemImage img = new ItemImage() { PhysicalPath = path ,  IsAwsHosted = SystemVariables.IsAWSHosted};

                    // The prefix test ignores case, so a path starting "HTTPS:" is also marked as
                    // a web resource.
                    if (path.Left(4).ToLower() == "http")
                    {
                        img.IsWebResource = true;

                    }

                    relativeSrc = SessionHelper.GetImagePath(img);

                    // An empty resolved path falls back to the placeholder image rather than an
                    // empty src.
                    if (relativeSrc.Length == 0)
                    {
                        relativeSrc = @"~/content/webimages/no_preview_img.jpg";
                    }
                }
                // The label is replaced by an img and returned at once, so htmlAttributes and the
                // data-label class are not applied to images.
                span = new TagBuilderELVODEX("img");
                span.Attributes.Add("width", "50");
                // Without an HtmlHelper the URL is resolved against the current request's context.
                span.Attributes.Add("src", UrlHelper.GenerateContentUrl(relativeSrc, html != null ? html.ViewContext.HttpContext : new HttpContextWrapper(HttpContext.Current)));
                return span;
            }

                if (!string.IsNullOrEmpty(appType))
                {
                    // For an Activity's Reminder the text is the time left until DueDate, measured
                    // from the user's current time, not the formatted value.
                    if (appType.Equals("Date") && propertyName == "Reminder" && data is Activity)
                    {
                        DateTime now = SessionHelper.GetSessionInfo().GetUserCurrentDateTime() ;
                        span.InnerHtml = GetReminderDateFormatted(((Activity)data).DueDate.Subtract(now));
                    }
                    else
                    {
                        span.InnerHtml = GetUintHtml(appType, data1);
                        // Appended properties are added only when a model exists, because their
                        // units come from model.PropertyUnits.
                        if (appendedProps != null && appendedProps.Count > 0 && model != null)
                        {
                            span.InnerHtml += "<p></p>";
                           
                            foreach (var item in appendedProps)
                            {
                                var pTag = new TagBuilder("p");
                                var appendedValue = string.Empty;

                                // The first unit whose ParentProperty or Key equals the appended
                                // name decides how its value is read.
                                var prop = ((List<PropertyUnit>)model.PropertyUnits).Where(z => z.ParentProperty == item.AppendedProperty || z.Key == item.AppendedProperty).FirstOrDefault();


                                if (prop != null)
                                {
                                    // Entity references show the referenced object's Name; a null
                                    // reference leaves the value empty.
                                    if (prop.IsEntityRef)
                                    {
                                        var o = data.GetType().GetProperty(item.AppendedProperty).GetValue(data, null);
                                        if(o != null)
                                            appendedValue = ((EntityRef)o).Name; 
                                    }
                                    else
                                        appendedValue =
                                        Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, item.AppendedProperty, (model != null && model.GetType().GetProperty("CustomFieldDefinitions") != null ? model.CustomFieldDefinitions : null)));
                                }
                                if (appendedValue == null)
                                {
                                    appendedValue = String.Empty;
                                }
                                var label = DataServiceHelper.GetPropertyLabel(data, item.AppendedProperty);
                                // With ShowLabel, horizontal gives "label : value" on one line and
                                // vertical gives "label<br/>value"; the label is inserted as is
                                // while the value is HTML-encoded.
                                if (item.ShowLabel == true)
                                {
                                    if (item.Orientation == OrientationEnum.Horizontal)
                                    {
                                        pTag.InnerHtml = label + " : ";
                                    }
                                    else
                                    {
                                        pTag.InnerHtml = label;
                                    }
                                } else
                                {
                                    pTag.InnerHtml = "";
            
                                }
                                if (item.Orientation == OrientationEnum.Horizontal)
                                {
                                    pTag.InnerHtml += HttpUtility.HtmlEncode(appendedValue.ToString());
                                } else
                                {
                                    pTag.InnerHtml = pTag.InnerHtml +"<br/>" + HttpUtility.HtmlEncode(appendedValue.ToString());
                                 
                                }
                                // Each paragraph is rendered to its string form and concatenated
                                // after the hint-formatted value.
                                span.InnerHtml = span.InnerHtml + pTag;
                            }
                        }

                    }
                }
            else if (isCheckBox && html != null)
            {
                //data is boolean, show nice little check/x icon instead
                var alt = Resources.MiscLabels.False;
                var imgSrc = @"~/content/webimages/check-box-unchecked.png";
                // data1 must read as a boolean such as "True" or "false";
                // Convert.ToBoolean(string) throws FormatException for other text.
                if (Convert.ToBoolean(data1))
                {
                    imgSrc = @"~/content/webimages/check-box-checked.png";
                    alt = Resources.MiscLabels.True;
                }

                TagBuilder trueFalseImg = new TagBuilder("img");
                trueFalseImg.Attributes.Add("src", UrlHelper.GenerateContentUrl(imgSrc, html.ViewContext.HttpContext));
                trueFalseImg.Attributes.Add("alt", alt);
                span.InnerHtml = trueFalseImg.ToString(TagRenderMode.Normal);

                // For calendar-event models the recurrence caption is added after the icon; data
                // is cast to Activity here, and a null RecurrenceSettings gives an empty span.
                if (propertyName == "IsRecurring" && model.Type == RecordTypeEnum.CalendarEvent)
                {
                    ScheduleRecurrence recurr = ((Activity)data).RecurrenceSettings;
                    string repeatText = "";
                    if (recurr != null)
                    {
                        repeatText = UIHelper.GetScheduleRecurrenceCaption(recurr);
                    }

                    TagBuilderELVODEX recurText = new TagBuilderELVODEX("span");
                    recurText.InnerHtml = repeatText;
                    span.InnerHtml += recurText.ToString(TagRenderMode.Normal);
                }

            }
            else if (displayProp != null && displayProp.Link != null && displayProp.Link.Uri != null && html != null)
            {
                displayProp.Link.ReplaceTokens(data);
                var link = new TagBuilder("a");
                // The href is the link Uri with tokens filled from data; the visible text is the
                // encoded value, with title and class added only when set.
                link.Attributes.Add("href", UrlHelper.GenerateContentUrl(displayProp.Link.ReplaceTokens(data), html.ViewContext.HttpContext));
                if (!String.IsNullOrEmpty(displayProp.Link.LinkText))
                {
                    link.Attributes.Add("title", displayProp.Link.LinkText);
                }
                if (!String.IsNullOrEmpty(displayProp.Link.JsClass))
                {
                    link.Attributes.Add("class", displayProp.Link.JsClass);
                }

                link.InnerHtml = HttpUtility.HtmlEncode(data1);
                span.InnerHtml = link.ToString(TagRenderMode.Normal);
            }
            else
            {
                // With no hint, check box or link, the property's type chooses between enum, date
                // and plain rendering.
                var prop = FenneNix.DataServiceHelper.GetNestedPropertyInfo(propertyName,data);

                if (prop != null && prop.PropertyType.IsEnum)
                {
                   
                    var tval = FenneNix.DataServiceHelper.GetNestedPropertyValue(data, propertyName);
                    // The field lookup uses the enum's name text, so an undefined value (ToString
                    // gives digits such as "5") or a flags combination ("A, B") finds no field and
                    // renders empty.
                    var field = tval.GetType().GetField(tval.ToString());

                    if(field == null)
                    {
                        data1 = string.Empty;
                        span.InnerHtml = data1;
                    }
                    else
                    {
                        // A DisplayAttribute on the member means the text comes from its
                        // ResourceType, keyed by the member name; otherwise the encoded name is
                        // shown.
                        var st = field.GetCustomAttributes( typeof( DisplayAttribute ), false );
                        if (st.Length == 0)
                        {
                            span.InnerHtml = HttpUtility.HtmlEncode(data1);
                        }
                        else
                        {
                            var displayAttribute = ( DisplayAttribute ) st[ 0 ];
                            span.InnerHtml = UIHelper.GetResourceString(data1.ToString(), displayAttribute.ResourceType);
                        }
                    }
                        

                }
                else if (prop != null && ReflectionHelper.GetUnderlyingType(prop.PropertyType) == typeof(DateTime) &&
                          !FenneNix.DataServiceHelper.IsCustomFieldProperty(displayName))
                    //if the property has a UIHint = "Date" attribute, the formatting has already been applied
                {
                    DateTime dateTime;
                    // Parseable dates are shown as the culture's short date plus a 12-hour time,
                    // e.g. pattern "M/d/yyyy hh:mm tt"; text that fails to parse is shown
                    // unchanged.
                    if (DateTime.TryParse(data1, out dateTime))
                    {
                        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                        dateTime = DateTime.Parse(data1, culture);
                        data1 = dateTime.ToString(culture.DateTimeFormat.ShortDatePattern + " hh:mm tt", culture);
                    }
                    span.InnerHtml = HttpUtility.HtmlEncode(data1);
                }
                else
                {
                    span.InnerHtml = HttpUtility.HtmlEncode(data1);
                }

            }
            // Caller attributes are added before the class so the class below is always set here.
            AddAttributes(span, htmlAttributes);

            // The class joins the lowercased hint, e.g. hint "Date" gives "data-label date"; with
            // no hint it is just "data-label".
            span.Attributes.Add("class", "data-label" + (!string.IsNullOrEmpty(appType) ? " " + appType.ToLower() : ""));


            return span;
        }

	}
}
