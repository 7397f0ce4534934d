using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using FenneNix;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// Base entity to handle filters when passed through JSON
    /// </summary>
    public abstract class FilterFieldBase
    {
        /// <summary>
        /// Defaults are an equal-to match on a string field with the monthdodate macro. A filter
        /// that sets only PropertyName and FilterValueArray therefore compares as string equality.
        /// </summary>
        public FilterFieldBase()
        {
            Operator = FilterOpEnum.ncEqualTo;
            FieldType = DataTypeEnum.ncString;
            DateMacro = DateMacroEnum.monthdodate;
        }

        public string PropertyName { get; set; }
        public FilterOpEnum Operator { get; set; }
        public DateMacroEnum DateMacro { get; set; }
        public DataTypeEnum FieldType { get; set; }
        /// <summary>
        /// A string of a value that can be converted to this filter's Property type
        /// Used to compare the filter's value against results from the DB
        /// </summary>
        public string FilterValueArray { get; set; }
    }
}
