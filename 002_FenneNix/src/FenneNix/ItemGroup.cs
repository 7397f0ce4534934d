/*
 * Describes a group of items as a validated record: attributes on each property tie it to a stored
 * column or a joined table, and DataAnnotations attributes state which values are required and
 * which ranges they must fall in. A new group starts active and enabled for selling, purchasing
 * and use. It links to income, COGS, asset and expense accounts, a base unit and a unit set, plus
 * optional sale, purchase and use units, each paired with a conversion rate.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class ItemGroup : AOEntity
    {
        /// <summary>
        /// Only these four flags move away from their defaults. IsActive is inherited, since it is
        /// not declared here. IsDefault, IsUIHidden and every reference stay false or null until
        /// set, so a caller must fill the required references before validation passes.
        /// </summary>
        public ItemGroup()
        {
			IsActive = true;          
			IsSold = true;
            IsPurchased = true;
            IsUsed = true;
        }

        /// <summary>
        /// Id and RecordInfo only forward to the base members. They are overridden so that this
        /// type can attach its own column name and audit column names to them.
        /// </summary>
        [NCColumn(Name = "MakeUseTypeID")]
        [Display(ResourceType = typeof(PropertyNames))]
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

        [NCColumn(Name = "ItemType")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public ItemTypeEnum ItemType { get; set; }

        [NCRecordInfoColumns(CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy",
CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime")]
        [Display(ResourceType = typeof(PropertyNames))]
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

        /// <summary>
        /// AllowEmptyStrings false makes Required reject an empty or whitespace-only string as well
        /// as null, so both Name and ShortName must hold visible text.
        /// </summary>
        [NCColumn(Name = "MakeUseTypeName")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// FullName carries no column or validation attributes, unlike its neighbours.
        /// </summary>
        public string FullName { get; set; }

        [NCColumn(Name = "MakeUseTypeShort")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        public string ShortName { get; set; }

        /// <summary>
        /// The income, COGS and asset accounts are each required and resolved through a left join
        /// on Account by its NCAccountID key. ExpenseAccountRef below has the same join but no
        /// Required attribute, so it may stay null.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "Account", ForeignKey = "IncomeAccount", PrimaryKey = "NCAccountID",
PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef IncomeAccountRef { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "Account", ForeignKey = "COGSAccount", PrimaryKey = "NCAccountID",
PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef COGSAccountRef { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "Account", ForeignKey = "AssetAccount", PrimaryKey = "NCAccountID",
PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef AssetAccountRef { get; set; }

        [NCJoinField(TableName = "Account", ForeignKey = "ExpenseAccount", PrimaryKey = "NCAccountID",
PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ExpenseAccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Only the base unit is required. The sale, purchase and use units below join the same
        /// table through their own foreign keys but may be left empty.
        /// </summary>
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UnitOfMeasureID", PrimaryKey = "UOMID",
PrimaryName = "UOMShort",PrimaryDesc="UOMMeasure", Type = JoinTypeEnum.Left)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef UomRef { get; set; }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "SaleUOMID", PrimaryKey = "UOMID",
PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef SaleUomRef { get; set; }

        /// <summary>
        /// Range accepts 0.0001 up to int.MaxValue inclusive, so a rate of 0 or below fails while
        /// 0.0001 passes. Range lets null through, and Required is what rejects a missing rate. The
        /// same pair of rules guards the purchase and use rates.
        /// </summary>
        [NCColumn(Name = "SaleFactor")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0.0001, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? SaleUomConversionRate { get; set; }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "PurchasesUOMID", PrimaryKey = "UOMID",
PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PurchaseUomRef { get; set; }

        [NCColumn(Name = "PurchaseFactor")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        [Range(0.0001, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? PurchaseUomConversionRate { get; set; }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UseUOMID", PrimaryKey = "UOMID",
PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef UseUomRef { get; set; }

        [NCColumn(Name = "UseFactor")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0.0001, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
        ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? UseUomConversionRate { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsSold { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsPurchased { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsUsed { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsUIHidden { get; set; }

        [NCColumn(Name = "CostType")]
        [Display(ResourceType = typeof(PropertyNames))]
        public CostTypeEnum ItemCostType { get; set; }

        /// <summary>
        /// Points at an inventory item through DefaultProxy, joined on NCItemInventoryID. It has no
        /// Required attribute, so a group may have none.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "DefaultProxy", PrimaryKey = "NCItemInventoryID",
PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef DefaultProxyRef { get; set; }

        /// <summary>
        /// Unlike the other joins, this one also names a record type, UOMSet, and uses Id and Name
        /// of tblUOMSet as key and text.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblUOMSet", ForeignKey = "UomSetId", PrimaryKey = "Id",
        PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOMSet)]
        public EntityRef UomSetRef { get; set; }

    }
}
