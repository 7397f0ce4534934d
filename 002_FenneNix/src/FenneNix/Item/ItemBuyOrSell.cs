/*
 * Describes an item that can be bought or sold, adding sales and purchase pricing, tax codes,
 * accounts, a unit-of-measure set, class, price level, preferred vendor and size fields to the
 * base Item. The members hold no logic. What each property maps to comes from its attributes,
 * which name the joined table and key columns or the stored column, and which set display
 * resources and validation. ItemHasQuantity derives from this class to add stock fields.
 */
namespace FenneNix
{
    using FenneNix.Resources;
    using FenneNix.Synchronization;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Data.SqlClient;

    public class ItemBuyOrSell : Item
    {
        public ItemBuyOrSell() { }

        /// <summary>
        /// Passes the session to the base constructor and also assigns it to AppSession here; the
        /// parameterless constructor makes no such assignment in this class.
        /// </summary>
        public ItemBuyOrSell(SessionInfo session) : base(session)
        {
            AppSession = session;
        }

        /// <summary>
        /// Despite the income name, this reference joins through the SalesAccountRef column to
        /// Account.NCAccountID and shows the account FullName. It carries both a plain Required
        /// check and an NCRequiredIfRelatedPropertyIsMissing rule on ItemGroupRef, so changing when
        /// it is mandatory means looking at both.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "SalesAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef IncomeAccountRef
        {
            get;
            set;
        }

        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "SalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", ExternalIdCol = "ListID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef SalesTaxCodeRef { get; set; }

        /// <summary>
        /// Purchase and sales tax codes both join to the same SalesTaxCode table and use ListID as
        /// the external id column; they differ only in the foreign key column.
        /// </summary>
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "PurchaseTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", ExternalIdCol = "ListID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PurchaseTaxCodeRef { get; set; }

        /// <summary>
        /// The allowed range is 0 to int.MaxValue (2,147,483,647), so a price of -1 fails
        /// validation; StdCost, Weight and Volume use the same bounds.
        /// </summary>
        [NCColumn(Name = "Price")]
        [UIHint("Price")]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Price { get; set; }

        /// <summary>
        /// Stored in the PurchaseCost column although the property is named StdCost.
        /// </summary>
        [NCColumn(Name = "PurchaseCost")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Cost")]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal StdCost { get; set; }

        [NCColumn(Name = "PurchaseDesc")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("TextArea")]
        public string PurchaseDesc { get; set; }

        /// <summary>
        /// DataAnnotations range checks accept null, so an unset weight is valid, but a set value
        /// must be 0 or more; Volume works the same way.
        /// </summary>
        [NCColumn(Name = "Weight")]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? Weight { get; set; }

        [NCColumn(Name = "Volume")]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? Volume { get; set; }

        /// <summary>
        /// Read-only, and kept out of roles and import; it joins through PrefVendorRef to
        /// Vendor.NCVendorID and shows the vendor Name.
        /// </summary>
        [NCExcludeFromRole]
        [NCReadOnly]
        [NCJoinField(TableName = "Vendor", ForeignKey = "PrefVendorRef", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        public virtual EntityRef PrefVendorRef { get; set; }

        /// <summary>
        /// NCJoinFieldExtension ties this value to the CostType field reached through ItemGroupRef,
        /// and NCExcludeFromSave marks it to be left out of saves.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromRole]
        [NCReadOnly]
        [NCExcludeFromImport]
        [NCJoinFieldExtension(PropertyName = "ItemGroupRef", FieldName = "CostType")]
        public CostTypeEnum CostType { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool PurchaseOrSale { get; set; }

        /// <summary>
        /// Required under the same pair of rules as IncomeAccountRef; it joins through UomSetId to
        /// tblUOMSet.Id.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [NCJoinField(TableName = "tblUOMSet", ForeignKey = "UomSetId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOMSet)]
        public EntityRef UomSetRef { get; set; }

        [NCJoinField(TableName = "Class", ForeignKey = "DefaultClassId", PrimaryKey = "NCClassID", PrimaryName = "Name", ExternalIdCol = "ListID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual EntityRef ClassRef { get; set; }

        /// <summary>
        /// Read-only reference that uses PriceLevelID as both the foreign and the primary key into
        /// tblPriceLevel.
        /// </summary>
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "PriceLevelID", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PriceLevel)]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PriceLevelRef { get; set; }
    }
}
