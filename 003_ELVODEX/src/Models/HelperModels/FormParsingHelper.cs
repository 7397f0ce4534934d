using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using Resources;

namespace ELVODEX
{
    /// <summary>
    /// Copies posted form values onto objects through reflection, matching keys to property names.
    /// </summary>
    public class FormParsingHelper
    {
        /// <summary>
        /// Updates an object from the forms collection popluate for objects coming from the client
        /// All boolean values not coming in from the post get set to false.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="formValues"></param>
        /// <param name="customFieldDefinitions">List of custom field definitions pertinent to record</param>
        /// /// <param name="boolPropertiesToCheck">if you want to pass in bools to explicitly check</param>
        public static void ParseFormsCollection(object obj, FormCollection formValues, List<CustomFieldDefinition> customFieldDefinitions = null, string[] boolPropertiesToCheck = null)
        {
            // get list of bool properties, then override with forms value
            foreach (var prop in obj.GetType().GetProperties(ReflectionHelper.GetFlags(true))
                .Where(a => (a.PropertyType == typeof(bool?) || a.PropertyType == typeof(bool) || (a.PropertyType == typeof(Boolean))) && a.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0)
                .Select(a => a.Name))
            {
                // A null array resets every bool property not marked NCExcludeFromSave; otherwise
                // only the listed names are reset.
                if (boolPropertiesToCheck == null || (boolPropertiesToCheck != null && boolPropertiesToCheck.Contains(prop)))
                {
                    DataServiceHelper.SetNestedPropertyValue(obj, prop, "0");
                }
            }
            // Runs after the reset so posted checkbox values overwrite the false.
            ParseAndUpdateWithFormCollection(obj, formValues, customFieldDefinitions);
        }

        // To be used to fill in an object with new data from the client side, without setting existing data to false
        public static void ParseAndUpdateWithFormCollection(object obj, FormCollection formValues, List<CustomFieldDefinition> customFieldDefinitions)
        {
            // Keys that match neither a property nor a nested property are ignored.
            foreach (var key in formValues.AllKeys)
            {
                if (ReflectionHelper.IsProperty(obj, key))
                {
                    var prop = obj.GetType().GetProperty(key);
                    if (prop.PropertyType == typeof(EntityRef) || prop.PropertyType == typeof(LineItemSaleTaxCodeRef))
                    {
                        var entityId = formValues[key];
                        // An empty value or "0" clears the reference rather than storing Id 0.
                        // Only Id is set and Name stays unset. A non-numeric id throws from
                        // Convert.ToInt32.
                        if (!string.IsNullOrEmpty(entityId) && entityId != "0")
                        {
                            if (prop.PropertyType == typeof(EntityRef))
                            {
                                var temp = new EntityRef
                                {
                                    Id = Convert.ToInt32(entityId),
                                };
                                prop.SetValue(obj, temp, null);
                            }
                            else
                            {
                                var temp = new LineItemSaleTaxCodeRef
                                {
                                    Id = Convert.ToInt32(entityId),
                                };
                                prop.SetValue(obj, temp, null);
                            }

                        }
                        else
                        {
                            prop.SetValue(obj, null, null);
                        }
                    }
                    else
                    {
                        var hint = formValues[key];
                        // Check for Percentage values - We need to store value in 1-n instead of 1-100
                        // if we have a value and a hint is there and that hint is Percent
                        var attributes = obj.GetType().GetProperty(prop.Name).GetCustomAttributes(typeof(UIHintAttribute), true);
                        // Only the first UIHint is checked. For example, "15" becomes 0.15. The
                        // conversion uses the current culture and throws on non-numeric text.
                        if (attributes.Count() > 0 && ((UIHintAttribute)attributes.FirstOrDefault()).UIHint == "Percent" && !string.IsNullOrEmpty(hint))
                        {
                            hint = (Convert.ToDecimal(hint) / 100).ToString();
                        }

                        // An empty string clears nullable properties; non-nullable ones still get
                        // the empty string passed on.
                        if (Nullable.GetUnderlyingType(prop.PropertyType) != null && hint.Length == 0)
                        {
                            prop.SetValue(obj, null, null);
                        }
                        else
                        {
                            ReflectionHelper.PopluateObjectValue(obj, key, hint);
                        }
                    }
                }
                else if (DataServiceHelper.IsNestedProperty(key))
                {
                    var value = formValues[key];
                    // Custom field keys need the definitions; other nested keys are set directly.
                    if (DataServiceHelper.IsCustomFieldProperty(key))
                        DataServiceHelper.SetCustomFieldValue(obj, key, value, customFieldDefinitions);
                    else
                        DataServiceHelper.SetNestedPropertyValue(obj, key, value);
                }
            }
        }

        public static bool GetBoolValue(FormCollection formValues, string key)
        {
            bool boolResult;
            var formValue = formValues[key];
            if (formValue == null)
            {
                // Boolean.TryParse accepts only "true" or "false" text, so this "0", or a posted
                // "1", yields false.
                formValue = "0";
            }
            // hack in for dumb validation client side.
            if (formValue.Contains(","))
            {
                // Several values posted under one key arrive comma-joined, e.g. "true,false"; only
                // the first is used, giving true.
                formValue = formValue.Split(',')[0];
            }
            Boolean.TryParse(formValue, out boolResult);
            return boolResult;
        }

        /// <summary>
        /// Returns the keys of editable property units missing from the post; this list is empty
        /// when every key is present.
        /// </summary>
        public static IEnumerable<string> DetermineMissingProperties(List<PropertyUnit> propertyUnits, FormCollection formValues, List<string> checkboxprops)
        {
            var missingProps = new List<string>();
            foreach (var prop in propertyUnits.Where(p => !p.IsExcludeFromSave && !p.IsReadOnly))
            {
                var found = false;
                foreach (var k in formValues.AllKeys)
                {
                    // Exact, case-sensitive comparison with the posted keys.
                    if (k == prop.Key)
                    {
                        found = true;
                        break;
                    }
                }

                // if not found we need to figure out if its a valid prop
                if (!found)
                {
                    // one final check... if its a bool 
                    if (prop.IsBool)
                    {
                        // sigh... really poorly stated method but basically asking if
                        // the count of props in list that match this key is null then false
                        // else true, since that then mean we have an actual value even
                        // though the firstordef came as null
                        found = checkboxprops.Where(s => s == prop.Key).Count() != 0;
                    }

                    // Bool units listed in checkboxprops count as present even without a posted
                    // key.
                    if (!found)
                    {
                        missingProps.Add(prop.Key);
                    }
                }
            }
            return missingProps;
        }

    }
}
