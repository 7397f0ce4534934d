/*
 * Rows of the style matrix, each one variation of a style, linked to its style and its inventory
 * item. The row holds integer values X through F; X cannot be null, while Y to F can. StyleItem
 * adds its own cost and price, the joined style cost and price, and difference properties that
 * read and write those.
 */
namespace FenneNix
{
    using System.ComponentModel.DataAnnotations;
    using System.Web.Script.Serialization;
    using FenneNix.Resources;

    public class StyleItemBase : AOEntity
    {
        /// <summary>
        /// Id maps to StyleMatrixID, the key StyleDocService passes for tblStyleMatrix.
        /// </summary>
        [NCColumn(Name = "StyleMatrixID")]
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

        [ScriptIgnore]
        [NCRecordInfoColumns(ModifiedDate = "DateTimeModified")]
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
        /// Inner join from the row to tblStyle on StyleID, showing the style's name.
        /// </summary>
        [NCJoinField(TableName = "tblStyle", ForeignKey = "StyleID", PrimaryKey = "StyleID", PrimaryName = "StyleName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleRef { get; set; }

        public int X { get; set; }

        public int? Y { get; set; }

        public int? Z { get; set; }

        public int? A { get; set; }

        public int? B { get; set; }

        public int? C { get; set; }

        public int? D { get; set; }

        public int? E { get; set; }

        public int? F { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ItemRef { get; set; }
    }

    public class StyleItem : StyleItemBase
    {
        public StyleItem()
        {
            // New variations start active, and StyleDocService.Load keeps only active ones for new
            // lines.
            IsActive = true;
        }

        public decimal Cost { get; set; }

        public decimal Price { get; set; }
        
        /// <summary>
        /// StyleCost is read from the joined style's StyleItemCost column and is not saved.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "StyleItemCost", PropertyName = "StyleRef")]
        public decimal StyleCost { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "StyleItemPrice", PropertyName = "StyleRef")]
        public decimal StylePrice { get; set; }

        /// <summary>
        /// Derived and never stored: reading gives Price minus StylePrice, and writing sets Price
        /// to StylePrice plus the value. For example, with StylePrice 10, setting PriceDif to 2.5
        /// gives Price 12.5.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal PriceDif
        {
            get
            {
                return Price - StylePrice;
            }
            set
            {
                Price = StylePrice + value;
            }
        }

        /// <summary>
        /// Works like PriceDif, but on Cost against StyleCost.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal CostDif
        {
            get
            {
                return Cost - StyleCost;
            }
            set
            {
                Cost = StyleCost + value;
            }
        }

        /// <summary>
        /// Sku is read from the joined item's Name field and is not saved.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(FieldName = "Name", PropertyName = "ItemRef")]
        public string Sku { get; set; }

        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinFieldExtension(FieldName = "UPC", PropertyName = "ItemRef")]
        public string UPC { get; set; }

        /// <summary>
        /// HasChanges is neither loaded nor saved.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool HasChanges { get; set; }
    }
}
