/*
 * Defines a discount record whose properties are tied to database columns and joined tables by
 * attributes, and checked by data annotations that take their error messages from resource
 * classes. The income account is required and inner-joined, while the sales tax code is
 * left-joined and may be empty. The item type is fixed to the discount type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Discount : AOComplexSyncedEntity
    {
        /// <summary>
        /// Overridden only to attach the column name and the required check; the value is still
        /// stored by the base class.
        /// </summary>
        [NCColumn(Name = "NCItemDiscountID")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Maps the base record info to the TimeCreated and TimeModified columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name = "ItemDesc")]
        public string Description { get; set; }

        /// <summary>
        /// The range check rejects zero and negative rates: 0.0001 passes and 0 fails.
        /// </summary>
        [UIHint("Percent")]
        [NCColumn(Name = "DiscountRate")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0.0001, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Rate { get; set; }

        /// <summary>
        /// A left join, so a discount with no sales tax code still loads.
        /// </summary>
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "SalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef SalesTaxCodeRef { get; set; }

        /// <summary>
        /// An inner join plus a required check, so every discount needs an income account.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "AccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef IncomeAccountRef { get; set; }

        //Service Specific Values - not needed in all services
        [NCExcludeFromLayout]
        [JsonIgnore]
        public Int16 NCItemTypeID { get { return (Int16)ItemTypeEnum.Discount; } set { } }
    }
}
