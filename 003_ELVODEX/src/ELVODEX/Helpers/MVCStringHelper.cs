/*
 * Renders one composite property as an HTML div: an outer div whose classes come from the
 * orientation and display type, an optional caption label, and then either one joined person name
 * or a nested address block. Each sub-field is shown only when the session role has the View right
 * on "PropertyName.SubField" for the model's record type. The display type names a class in the
 * FenneNix assembly. That class is instantiated only to test its kind and, for addresses, to list
 * its properties.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Web.Mvc;
using Microsoft.Win32;

namespace ELVODEX
{
    public static partial class MVCStringHelper
    {
        public static MvcHtmlString DisplayCompositeDiv(this HtmlHelper html, Object data, PropertyUnit unit, DisplayComposite displayComp, IDictionary<string, object> htmlAttributes = null)
        {

            // An empty DisplayAs falls back to the unit's parent data type. For example, "" with
            // ParentDataType "Person" gives "Person", so a Horizontal orientation yields class
            // "composite-property horizontal person".
            string displayAs = (displayComp.DisplayAs.Length == 0) ? unit.ParentDataType : displayComp.DisplayAs;

            TagBuilder tb = null;
            tb = new TagBuilder("div");

            tb.Attributes.Add("class", "composite-property" + " " + displayComp.Orientation.ToString().ToLower() + " " + displayAs.ToLower());
            tb.Attributes.Add("forproperty", unit.ParentProperty);

            string caption;

            caption = unit.CustomCaption;

            if (displayComp.ShowLabel)
            {
                // The caption is passed by reference, so CaptionLabel may change it, but this
                // method does not read it afterwards.
                tb.InnerHtml += TagsHelper.CaptionLabel(data, displayComp.PropertyName, ref caption, displayComp.LabelTag, null);
            }
            // The cast requires the view's model to implement IDisplayModel; otherwise it throws
            // InvalidCastException.
            Role role = SessionHelper.GetRole(SessionHelper.GetSessionInfo().RoleId);
            IDisplayModel model = (IDisplayModel)html.ViewData.Model;

            dynamic value = null;

            // When the composite is the object itself, data is used directly. Otherwise
            // ParentProperty is read by reflection, which throws if no property has that name.
            if (displayComp.PropertyIsClass)
            {
                value = data;
            }
            else {
                value = data.GetType().GetProperty(unit.ParentProperty).GetValue(data, null);
            }

            // A null value leaves only the outer div and its optional caption.
            if (value != null)
            {
                // The type name is assembly-qualified to FenneNix. If it does not resolve,
                // Type.GetType returns null and CreateInstance throws. A type that is neither
                // Person nor PhysicalAddress adds nothing.
                object instance = Activator.CreateInstance(Type.GetType("FenneNix." + displayAs + ",FenneNix"));

                if (instance is Person)
                {
                    string displayValue = "";
                    string displayAsProperty = "Salutation";

                    string potentialProperty = displayComp.PropertyName + "." + displayAsProperty;
                    // Each name part is fetched only when the role may view it; otherwise it
                    // becomes an empty string and is skipped below.
                    var res1 = (role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(model.Type), RoleRightsEnum.View, potentialProperty)) ? Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, "Salutation")) : string.Empty;

                    displayAsProperty = "FirstName";
                    potentialProperty = displayComp.PropertyName + "." + displayAsProperty;
                    var res2 = (role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(model.Type), RoleRightsEnum.View, potentialProperty)) ? Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, "FirstName")) : string.Empty;

                    displayAsProperty = "MiddleName";
                    potentialProperty = displayComp.PropertyName + "." + displayAsProperty;
                    var res3 = (role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(model.Type), RoleRightsEnum.View, potentialProperty)) ? Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, "MiddleName")) : string.Empty;

                    displayAsProperty = "LastName";
                    potentialProperty = displayComp.PropertyName + "." + displayAsProperty;
                    var res4 = (role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(model.Type), RoleRightsEnum.View, potentialProperty)) ? Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, "LastName")) : string.Empty;

                    // The parts are joined with single spaces, skipping empty ones. For example,
                    // "Dr", "", "A", "Lee" becomes "Dr A Lee".
                    displayValue += res1;

                    if ((res2 != null) && (res2.Length != 0))
                    {
                        if (displayValue.Length != 0) displayValue += " ";
                        displayValue += res2;
                    }

                    if ((res3 != null) && (res3.Length != 0))
                    {
                        if (displayValue.Length != 0) displayValue += " ";
                        displayValue += res3;
                    }

                    if ((res4 != null) && (res4.Length != 0))
                    {
                        if (displayValue.Length != 0) displayValue += " ";
                        displayValue += res4;
                    }

                    tb.InnerHtml += TagsHelper.DataLabel(displayValue.Trim(), "person", htmlAttributes).ToString(TagRenderMode.Normal);

                }
                else if(instance is PhysicalAddress)
                {
                    TagBuilder tb2 = new TagBuilder("div");
                    tb2.Attributes.Add("class", displayAs.ToLower());

                    // With the default of true, Addr2 is rendered as its own label. With false,
                    // Addr2 is merged into the street-and-suite line with Addr3.
                    dynamic printAddrOnOneLine = SessionHelper.GetPrefValue("PrintSuiteOnSeperateLine", typeof(bool), true);

                    // The grouping below relies on City and State being enumerated before Zip, and
                    // Addr2 before Addr3, because each group's label is emitted only at its last
                    // member.
                    var properties = instance.GetType().GetProperties(ReflectionHelper.GetFlags(true));

                    string cityStateZip = string.Empty;
                    string streetAndSuite = string.Empty;

                    foreach (PropertyInfo propInfo in properties)
                    {
                        string potentialProperty = displayComp.PropertyName + "." + propInfo.Name;
                        if (role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(model.Type), RoleRightsEnum.View, potentialProperty))
                        {
                            if (propInfo.Name == "City" || propInfo.Name == "State" || propInfo.Name == "Zip")
                            {
                                // Separators are added only once text exists. City "Austin", State
                                // "TX", Zip "78701" gives "Austin, TX 78701". An empty City with
                                // State "TX" gives "TX 78701".
                                cityStateZip += Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, propInfo.Name));

                                if (propInfo.Name == "City" && cityStateZip.Length != 0)
                                {
                                    cityStateZip += ", ";
                                }
                                else if (propInfo.Name == "State" && cityStateZip.Length != 0)
                                {
                                    cityStateZip += " ";
                                }


                                // If the role cannot view Zip, the accumulated city, state and zip
                                // text is never rendered.
                                if (propInfo.Name == "Zip")
                                {
                                    tb2.InnerHtml += TagsHelper.DataLabel(cityStateZip.Trim(), "cityStateZip", htmlAttributes).ToString(TagRenderMode.Normal);
                                }
                            }
                            else
                            {
                                // Addr3 always goes into the combined line. Addr2 joins it only
                                // when the preference is false.
                                if ((!printAddrOnOneLine && propInfo.Name == "Addr2") || propInfo.Name == "Addr3")
                                {
                                    streetAndSuite += Convert.ToString(DataServiceHelper.GetNestedPropertyValue(value, propInfo.Name));

                                    if (propInfo.Name == "Addr2" && streetAndSuite.Length != 0)
                                    {
                                        streetAndSuite += " ";
                                    }

                                    if (propInfo.Name == "Addr3")
                                    {
                                        tb2.InnerHtml += TagsHelper.DataLabel(streetAndSuite.Trim(), "streetAndSuite", htmlAttributes).ToString(TagRenderMode.Normal);
                                    }
                                }
                                else
                                {
                                    // Any other viewable property is passed as the whole address
                                    // object together with the property name, not as an extracted
                                    // string.
                                    tb2.InnerHtml += TagsHelper.DataLabel(value, propInfo.Name, htmlAttributes).ToString(TagRenderMode.Normal);
                                }
                            }
                        }
                    }

                    // The nested address div is rendered into the outer composite div.
                    tb.InnerHtml += tb2.ToString(TagRenderMode.Normal);
                }
            }

            return MvcHtmlString.Create(tb.ToString(TagRenderMode.Normal));
        }
    }
}
