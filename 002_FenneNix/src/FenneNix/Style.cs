/*
 * Style record that extends StyleBase with link and naming options, an item group, a vendor, units
 * of measure and its item list. The constructor sets the defaults: attributes are appended with
 * their names, joined by a hyphen, and the first item is a proxy. It also disables BOM copying and
 * template updating, marks the style active, and starts with an empty Items list.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    public class Style : StyleBase
    {
        public Style()
        {
            AppendAttributes = true;
            Separator = "-";
            IncludeAttributeName = true;
            CopyBOM = false;
            UpdateTemplateItem = false;
            FirstItemIsProxy = true;
            IsActive = true;
            // Items starts as an empty list so it is never null. Its attributes exclude it from
            // save, load and layout.
            Items = new List<StyleItem>();
        }

        /// <summary>
        /// The link option is stored in the StyleItemLinkOption column.
        /// </summary>
        [NCColumn(Name = "StyleItemLinkOption")]
        public StyleItemLinkOptionEnum ItemLinkOption { get; set; }

        public bool AppendAttributes { get; set; }

        public string Separator { get; set; }

        public bool CopyBOM { get; set; }

        public bool IncludeAttributeName { get; set; }

        [NCColumn(Name = "FirstItemProxy")]
        public bool FirstItemIsProxy { get; set; }

        [NCColumn(Name = "TemplateItemFirstStyleItem")]
        public bool UpdateTemplateItem { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "StyleItemGroupID", PrimaryKey = "MakeUseTypeID", PrimaryName = "MakeUseTypeName", Type = JoinTypeEnum.Left)]
        public EntityRef ItemGroupRef { get; set; }

        /// <summary>
        /// ItemGroupType is read from the ItemType field of the joined item group and is not saved.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "ItemType", PropertyName = "ItemGroupRef")]
        public ItemTypeEnum ItemGroupType { get; set; }

        [NCJoinField(TableName = "Vendor", ForeignKey = "StyleItemVendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef VendorRef { get; set; }

        /// <summary>
        /// VariationWithOwnSKU is excluded from save, load and layout, so it is never set from the
        /// style row.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool VariationWithOwnSKU { get; set; }

        /// <summary>
        /// Validation requires UomRef and UomSetRef, yet neither is saved or loaded with the style
        /// row.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]        
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef UomRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef UomSetRef { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<StyleItem> Items { get; set; }
    }
}
