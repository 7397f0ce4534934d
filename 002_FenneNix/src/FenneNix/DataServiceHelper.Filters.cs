/*
 * Turns a filter operator into a predicate that tests a dynamic field value against a filter value
 * given as a string. Most operators convert that string to the field value's runtime type before
 * comparing, while the list, null and substring operators work on text or nullness.
 */
using System;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace FenneNix
{
    public partial class DataServiceHelper
    {

            #region Sorting / Filtering etc

            internal static Func<dynamic, string, bool> GetFilterOperatorDelegate(FilterOpEnum fOperator, DataTypeEnum fFieldType)
            {
                switch (fOperator)
                {
                    case FilterOpEnum.ncBetween:

                        return (obj, val) =>
                        {
                            // The filter value is a comma-separated list of dates. Taking the
                            // smallest and largest parsed date lets the bounds come in either
                            // order, and a single date makes both bounds equal, so only that exact
                            // value matches.
                            var vals = val.Split(',').Select(x => DateTime.Parse(x)).ToList<DateTime>();
                            DateTime objVal = (DateTime)obj;
                            var v1 = vals.OrderBy(x => x).First();
                            var v2 = vals.OrderBy(x => x).Last();
                            return objVal >= v1 && objVal <= v2;
                        };

                    // The string is converted to the field's runtime type, so for an int field of
                    // 5 and filter "5" the comparison is numeric 5 == 5, which is true.
                    case FilterOpEnum.ncEqualTo:      return (obj, val) => obj == Convert.ChangeType(val, obj.GetType());
                    case FilterOpEnum.ncGreaterThan:  return (obj, val) => obj >  Convert.ChangeType(val, obj.GetType());
                    case FilterOpEnum.ncGreaterThanOrEqualTo: return (obj, val) => obj >= Convert.ChangeType(val, obj.GetType());
                    // Entries are trimmed and matched exactly and case-sensitively against the
                    // field's text, so "1, 2" matches a field of 2.
                    case FilterOpEnum.ncIn:           return (obj, val) => val.Split(',').Select(x => x.Trim()).Contains((string)obj.ToString());
                    case FilterOpEnum.ncIsNull:       return (obj, val) => obj == null;
                    case FilterOpEnum.ncLessThan:     return (obj, val) => obj <  Convert.ChangeType(val, obj.GetType());
                    case FilterOpEnum.ncLessThanOrEqualTo: return (obj, val) => obj <= Convert.ChangeType(val, obj.GetType());
                    // A case-sensitive substring test, which needs the field value to be a string.
                    case FilterOpEnum.ncLike:         return (obj, val) => ((string)obj).Contains(val);
                    case FilterOpEnum.ncNotEqualTo:   return (obj, val) => obj != Convert.ChangeType(val, obj.GetType());
                    case FilterOpEnum.ncNotIn:        return (obj, val) => !val.Split(',').Select(x => x.Trim()).Contains((string)obj.ToString());
                    case FilterOpEnum.ncNotIsNull:    return (obj, val) => obj != null;
                    case FilterOpEnum.ncNotLike:      return (obj, val) => !((string)obj).Contains(val);
                    default:                          return (obj, val) => obj == Convert.ChangeType(val, obj.GetType());

                }




            }


            #endregion
        }
}
