/*
 * Holds a style document's data on top of StyleBase. Only StdPrice carries a column name and
 * validation; Items, LineId, UomRef, UomConversionRate and IsSingle are marked NCExcludeFromLoad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class StyleDoc : StyleBase
    {
        public StyleDoc()
        {
            // The rate starts at 1 rather than the decimal default of 0, so a rate that is never
            // set is not zero.
            UomConversionRate = 1;
        }

        [NCExcludeFromLoad]
        public List<StyleItemDoc> Items { get; set; }

        [NCExcludeFromLoad]
        public int LineId { get; set; }

        [NCExcludeFromLoad]
        public EntityRef UomRef { get; set; }

        [NCExcludeFromLoad]
        public decimal UomConversionRate { get; set; }

        /// <summary>
        /// StdPrice is stored under the column name StyleItemPrice, and Range rejects negative
        /// values using the "Range" message from ValidationErrors.
        /// </summary>
        [NCColumn(Name = "StyleItemPrice")]
        [Range(0, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Price")]
        public decimal StdPrice { get; set; }

        [NCExcludeFromLoad]
        public bool IsSingle { get; set; }
    }
}
