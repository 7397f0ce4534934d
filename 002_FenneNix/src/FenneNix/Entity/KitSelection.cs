/*
 * Describes one choice within a kit component. It holds the item the choice supplies, its price
 * and quantity per unit, and flags for default, optional, one-time and percentage. An optional BOM
 * component link can also be set. KitComponent reads IsDefault and BOMComponentId from these
 * entries, and KitSelectionForSale extends the class with sale-time state.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Name", ChildOfProperty = "KitComponentId")]
    public class KitSelection : IAORecord
    {
        /// <summary>
        /// PricePer starts at 0 and QuantityPer at 1, so a new selection counts as a single unit;
        /// the references and DefaultImage start non-null.
        /// </summary>
        public KitSelection()
        {
            KitComponentRef = new EntityRef();
            ItemRef = new EntityRef();
            DefaultImage = new ItemImage();
            IsActive = true;
            QuantityPer = 1;
        }

        [NCColumn(Name = "KitSelectionID")]
        [NCExcludeFromLayout]
        public int Id { get; set; }

        [NCExcludeFromRole]
        [NCExcludeFromLayout]
        [NCReadOnly]
        [NCJoinField(TableName = "KitComponent", ForeignKey = "KitComponentID", PrimaryKey = "KitComponentID", PrimaryName = "ComponentName", PrimaryDesc = "Description", Type = JoinTypeEnum.Inner)]
        public EntityRef KitComponentRef { get; set; }

        /// <summary>
        /// Holds as a plain int the same KitComponentID column that KitComponentRef joins on, and
        /// it is the property the display hint names as ChildOfProperty.
        /// </summary>
        [NCExcludeFromSave]
        [NCColumn(Name = "KitComponentID")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCReadOnly]
        [NCExcludeFromRole]
        [NCExcludeFromLayout]
        public int KitComponentId { get; set; }

        /// <summary>
        /// The empty EntityRef created by the constructor satisfies Required; only a null
        /// assignment fails it, and AllowEmptyStrings has no effect on a non-string.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "KitSelectionItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        public string Description { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsOneTime { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }

        [NCColumn(Name = "Price")]
        [UIHint("Price")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public decimal PricePer { get; set; }

        [NCColumn(Name = "QtyPerUnit")]
        [UIHint("Quantity")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0d, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public decimal QuantityPer { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        public ItemImage DefaultImage { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public bool IsIncluded { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsOptional { get; set; }

        /// <summary>
        /// Null means no BOM component; KitComponent.HasLinkedSelections tests only HasValue, so 0
        /// counts as linked.
        /// </summary>
        [NCColumn(Name = "BOMCompID")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        public int? BOMComponentId { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public bool IsPercentage { get; set; }
        
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsActive { get; set; }
    }
}
