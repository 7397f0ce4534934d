/*
 * Resolves a dot-separated property path on a record, either through the custom-field lookup or by
 * walking public properties with reflection, returning the last value read.
 */
using System;
using System.Web;
using System.Reflection;
using System.Data.SqlClient;
using System.Dynamic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;

namespace FenneNix
{
    public partial class DataServiceHelper
    {


        /// <summary>
        /// Returns null when the path is neither a custom field nor starts with a record property;
        /// "Customer.City" reads record.Customer, then its City.
        /// </summary>
        public static dynamic GetNestedPropertyValue(dynamic record, string nestedProperty, dynamic ctfd = null, bool enumAsInt = false)
        {
            string[] arrNestedProperty = nestedProperty.Split('.');

            dynamic result = null;

            if (IsCustomFieldProperty(nestedProperty))
            {
                return GetCustomFieldValue(record, nestedProperty, ctfd);
            }
            else if (ReflectionHelper.IsProperty(record, arrNestedProperty[0]))
            {
                dynamic rec = null;
                var propInfo = null as PropertyInfo;
                for (int x = 0; x < arrNestedProperty.Length; x++)
                {
                    if (x == 0)
                    {
                        rec = record;
                    }
                    else
                    {
                        // Each later step reads the previous segment's property from the previous
                        // object.
                        rec = propInfo.GetValue(rec, null);
                    }

                    if (rec != null)
                    {
                        propInfo = rec.GetType().GetProperty(arrNestedProperty[x]);
                        result = propInfo.GetValue(rec, null);

                        if (propInfo.PropertyType.IsEnum && enumAsInt)
                        {
                            // Enum values are converted only when enumAsInt is set.
                            result = (int)result;
                        }
                    }
                    else
                    {
                        // A null object partway along the path yields an empty string, not null.
                        result = string.Empty;
                        break;
                    }
                }
            }

            return result;
        }




    }
}
