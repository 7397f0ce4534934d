/*
 * Turns a property value into a text fragment for an SQL statement, choosing the format by the
 * property's declared type. Nulls become NULL or a quoted empty string, and enums become their
 * integer text. Strings, Guids, dates, bools and all other types go through DBFunc helpers. For
 * strings and Guids, a supplied parameter receives the formatted value and its name is returned
 * instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using FenneNix;
using System.Xml.Schema;
using System.Data.Common;

namespace FenneNix
{
    public partial class DataServiceAttributes<T> where T : new()
    {
        internal string GetFixedValue(PropertyInfo p, dynamic value, bool allowEmptyString = false, bool enumNullIfZero = false, SQLParameterInfo parameter = null)
        {
            var propType = p.PropertyType;

            // The null test comes before the type tests, so a null enum yields NULL rather than 0.
            if (value == null)
            {
                if (allowEmptyString)
                    return "''";
                else
                    return "NULL";
            }
            else if (propType.IsEnum || propType == typeof(RecordTypeEnum?))
            {
                // With enumNullIfZero set, an enum value of 0 gives NULL instead of "0".
                if (enumNullIfZero && ((int)value) == 0)
                    return "NULL";

                return Convert.ToString((int)value);
            }
            else if (propType == typeof(string)
                || propType == typeof(Guid?) || propType == typeof(Guid))
            {
                var res = (DBFunc.FixString(value.ToString(), allowEmptyString));
                if (parameter != null)
                {
                    parameter.ParameterValue = res;
                    return parameter.ParameterName;
                }
                else
                    return res;
            }
            else if (propType == typeof(DateTime) || propType == typeof(DateTime?))
                return DBFunc.FixDate(Convert.ToDateTime(value));
            else if (propType == typeof(bool) || propType == typeof(bool?))
            {
                var val = Convert.ToString(value);
                // Values that already render as "1" or "0" pass through unchanged, while others
                // such as "True" go through FixBool.
                if (Convert.ToString(val) != "1" && Convert.ToString(val) != "0")
                    return DBFunc.FixBool(Convert.ToBoolean(value));
                else
                    return Convert.ToString(val);
            }
            else // If the value is not an enumeration, but needs to be in the SQL check the property type
                return DBFunc.FixNonString(value);
        }
    }
}
