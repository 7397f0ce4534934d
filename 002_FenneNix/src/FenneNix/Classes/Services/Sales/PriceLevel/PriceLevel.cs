/*
 * Describes a price level stored in tblPriceLevel: its type, rate, currency, base level, optional
 * date window and the rule used to find prices. The attributes tell the data layer which columns
 * and joins to load and save. Properties excluded from loading or saving are filled or used by
 * PriceLevelService instead. Discount and PriceLevelDetailVolume carry state between that
 * service's Load and Save, because the mapping never loads or saves either of them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class PriceLevel : AOSimpleSyncedEntity
    {
        /// <summary>
        /// New records start active, use the lowest-price rule and hold an empty volume-break list,
        /// so PriceLevelService.Save can group and walk the list without a null check.
        /// </summary>
        public PriceLevel()
        {
            IsActive = true;
            FindPriceBy = FindByPriceEnum.LowestPrice;
            SetDefaults();        
        }

        /// <summary>
        /// Maps the inherited key onto the PriceLevelID column.
        /// </summary>
        [NCColumn(Name = "PriceLevelID")]
        public override int Id
        {
            get
            {
                return base.Id;
            }

            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// Points the inherited audit info at the CreatedDateTime and ModifiedDateTime columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime")]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }

            set
            {
                base.RecordInfo = value;
            }
        }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(31, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public override string Name { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "refPriceLevelType", ForeignKey = "PriceLevelTypeID", PrimaryKey = "PriceLevelTypeID", PrimaryName = "PriceLevelTypeName", Type = JoinTypeEnum.Left)]
        public EntityRef TypeRef { get; set; }

        /// <summary>
        /// Loaded from PriceLevelTypeID but never saved; PriceLevelService.Save copies it into
        /// TypeRef when TypeRef is missing or has Id 0.
        /// </summary>
        [NCExcludeFromSave]
        [NCColumn("PriceLevelTypeID")]
        public PriceLevelTypeEnum Type { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "TypeRef", FieldName = "EntityPriceType")]
        public PriceLevelEntityTypeEnum EntityPriceType { get; set; }

        /// <summary>
        /// Validation keeps this between 0 and 100. For company-wide, customer discount and
        /// customer markup levels the sign is held separately in Discount, e.g. a stored -5 loads
        /// as Rate 5 with Discount -1.
        /// </summary>
        [Required]
        [Range(0, 100, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Percent")]
        public decimal Rate { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "Currency", ForeignKey = "NCCurrencyID", PrimaryKey = "NCCurrencyID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Currency)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef CurrencyRef { get; set; }

        /// <summary>
        /// Joins back to tblPriceLevel through the BasePriceLevel column, so a level can name
        /// another level as its base.
        /// </summary>
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "BasePriceLevel", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PriceLevel)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef BasePriceLevelRef { get; set; }

        /// <summary>
        /// PriceLevelService.Save rejects a StartDate later than EndDate only when this is true.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool CheckStartEndDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:d}")]
        public DateTime? StartDate { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:d}")]
        public DateTime? EndDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public FindByPriceEnum FindPriceBy { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool UseCostForBase { get; set; }

        /// <summary>
        /// PriceLevelService.Save and LoadSelectionsJson read and write the volume breaks, not the
        /// entity mapping.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<PriceLevelDetailVolume> PriceLevelDetailVolume { get; set; }

        /// <summary>
        /// Sign multiplier of 1 or -1, set by PriceLevelService.Load and multiplied back into Rate
        /// on Save. It must hold one of those values before one of the three signed types is saved,
        /// since the default 0 would store a zero rate.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public int Discount { get; set; }


        private void SetDefaults()
        {
            PriceLevelDetailVolume = new List<PriceLevelDetailVolume>();
        }
    }
}
