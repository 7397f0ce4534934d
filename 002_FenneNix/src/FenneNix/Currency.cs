/*
 * Defines the currency record with its name, symbol, code and exchange rate, and maps its key and
 * timestamps to storage columns through NC attributes. Data-annotation attributes set the
 * validation rules, and their messages come from the ValidationErrors resources.
 */
using System;

namespace FenneNix {
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Currency : AOSimpleSyncedEntity {
        /// <summary>
        /// Starting the rate at 1 keeps a new currency inside the Range rule on ExchangeRate, which
        /// a default of 0 would fail.
        /// </summary>
        public Currency() {
            ExchangeRate = 1;
        }

        /// <summary>
        /// Overridden only to attach the column mapping; get and set pass straight to the base.
        /// </summary>
        [NCColumn(Name = "NCCurrencyID")]
        public override int Id {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// Maps the record's created and modified timestamps to the TimeCreated and TimeModified
        /// columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        /// <summary>
        /// A null, empty or whitespace-only name fails the Required rule, and names longer than 100
        /// characters fail the length rule.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(100,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public override string Name { get; set; }

        /// <summary>
        /// The rate must be positive: anything below 0.0000001, including 0 or a negative value,
        /// fails.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0.0000001, Double.MaxValue,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// Symbol is limited to 4 characters and, unlike Name and Code, has no Display attribute.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(4,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public string Symbol { get; set; }

        /// <summary>
        /// Code holds at most 3 characters.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [System.ComponentModel.DataAnnotations.StringLength(3,
            ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public string Code { get; set; }
    }
}
