/*
 * Holds one item of a style document on top of StyleItemBase. Quantity is excluded from both save
 * and load. Price and Cost are optional and left out of JSON when null. All three use Range to
 * reject negative values.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using FenneNix.Resources;

namespace FenneNix
{
    public class StyleItemDoc : StyleItemBase
    {
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Because Price is nullable, an unset Price stays null rather than 0 and has no JSON
        /// property. RangeAttribute treats null as valid, so only a given negative value fails.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [UIHint("Price")]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? Price { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [UIHint("Cost")]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? Cost { get; set; }
    }
}
