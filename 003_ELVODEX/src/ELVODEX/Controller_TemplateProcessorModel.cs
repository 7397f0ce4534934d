/*
 * Builds the list of display units a label design can show. When the design has a detail type, the
 * units come from a helper keyed on that type and the template's record type. Otherwise each
 * usable property of the design's record type becomes a DisplayProperty, sorted by caption and
 * numbered in that order. One DisplayComposite is then added for each address-like parent
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        /// <summary>
        /// obj is dynamic, so LabelDesign and its members are resolved at runtime; a missing member
        /// throws instead of failing at compile time.
        /// </summary>
        private List<FenneNix.DisplayUnit> GetDisplayUnits(dynamic obj, LabelEditModel labelmodel)
        {
            List<FenneNix.DisplayUnit> displayUnits = new List<FenneNix.DisplayUnit>();

            if (obj.LabelDesign.DetailType != null)
            {
                List<DisplayProperty> detailProperties = GenericModelHelper.GetPropertyUnitsListToDetailsLineItemOtions(obj.LabelDesign.DetailType, labelmodel.LabelTemplate.RecordType);
                detailProperties.ForEach(d => displayUnits.Add(d));
            }
            else
            {
                RecordTypeEnum rtype = obj.LabelDesign.Type; 
                List<PropertyUnit> properties = SessionHelper.GetPropertyUnits(rtype);
                int i = 0;
                // One instance of the record's model type is created up front so GetPropertyLabel
                // can read each property's label from it.
                var modelInstance = Activator.CreateInstance(DataServiceHelper.GetType(rtype));
                foreach (var property in properties.OrderBy(o=>o.Caption))
                {

                    // Entity references are kept only through their Name child. A child named
                    // UpdateCustomerRecord is dropped even when the first test passes.
                    var isValidProperty = !property.IsEntityRef || property.ChildProperty == "Name";
                    if (property.ChildProperty == "UpdateCustomerRecord")
                    {
                        isValidProperty = false;
                    }

                    if (isValidProperty)
                    {
                        string caption = string.Empty;
                        string modelpropertyname = property.Key;
                        if (property.IsEntityRef)
                        {
                            // For entity references the label is looked up by the parent property
                            // name rather than by the key.
                            modelpropertyname = property.ParentProperty;
                        }

                        if (!String.IsNullOrEmpty(property.CustomCaption))
                        {
                            caption = property.CustomCaption;
                        }
                        else
                        {
                            caption = property.IsCustomField ? property.DisplayName : DataServiceHelper.GetPropertyLabel(modelInstance, modelpropertyname);
                        }

                        DisplayProperty displayProperty = new DisplayProperty()
                        {
                            PropertyName = property.Key,
                            Caption = caption,
                            Required = property.IsRequired,
                        };

                        // Caption precedence is custom caption, then DisplayName for custom fields
                        // or the model label otherwise, then DisplayName if the result is still
                        // empty.
                        if (String.IsNullOrEmpty(displayProperty.Caption))
                        {
                            displayProperty.Caption = property.DisplayName;
                        }

                        // i counts only accepted properties, so if A is skipped and B and C are
                        // kept, B gets 0 and C gets 1, following caption order.
                        displayProperty.DisplayOrderToFormEdit = i++;
                        displayUnits.Add(displayProperty);
                    }
                }


                //composite
                var compositeProperties = properties.Where(p => !p.IsExcludeFromSave && !p.IsReadOnly &&  (p.ParentDataType=="Address" || p.ParentDataType == "CustomerAddress" || p.ParentDataType == "PhysicalAddress" || p.ParentDataType == "VendorAddress"));
                // Grouping by ParentProperty yields one composite per parent. For example, Street
                // and City under the same parent produce a single unit. Composites are added after
                // the individual properties, which are still listed above, and get no
                // DisplayOrderToFormEdit.
                foreach(IGrouping<string, PropertyUnit> compositeGroup in compositeProperties.GroupBy(p => p.ParentProperty))
                {
                    DisplayComposite displayComposite = new DisplayComposite()
                    {
                        PropertyName = compositeGroup.Key,
                        Caption = ReflectionHelper.GetResourceString(compositeGroup.Key, typeof(FenneNix.Resources.PropertyNames)),
                        DisplayAs="PhysicalAddress",
                        LabelTag= TagEnum.PhysicalAddress
                    };
                    displayUnits.Add(displayComposite);
                }
              

            }

            return displayUnits;
        }
    }
}
