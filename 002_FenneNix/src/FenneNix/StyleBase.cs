/*
 * Shared style fields: id, name, type, description, price, cost, the linked inventory item and
 * attributes. Each field's column name is set by attribute. Style derives from this class.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Web.Script.Serialization;
    using FenneNix.Resources;

    public class StyleBase : AOEntity
    {
        [NCColumn(Name = "StyleID")]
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
        /// ScriptIgnore keeps RecordInfo out of JavaScriptSerializer output. The audit values map
        /// to the four columns named here.
        /// </summary>
        [NCRecordInfoColumns(CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy", 
            CreatedDate = "DateTimeCreated", ModifiedDate = "DateTimeModified")]
        [ScriptIgnore]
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

        [NCColumn(Name = "StyleName")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        [NCColumn(Name = "StyleType")]
        public StyleTypeEnum Type { get; set; }

        [NCColumn(Name = "StyleDescription")]
        public string Description { get; set; }

        /// <summary>
        /// The range spans every double, so any decimal price passes validation. StyleItem reads
        /// this StyleItemPrice column through its style join.
        /// </summary>
        [NCColumn(Name = "StyleItemPrice")]
        [Range(Double.MinValue, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Price")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Price { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "StyleItemCost")]
        [Range(Double.MinValue, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Cost { get; set; }

        /// <summary>
        /// The inner join to ItemInventory uses StyleItemID, the same column StyleDocService
        /// filters on when it loads a style by item id.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "StyleItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        /// <summary>
        /// Attributes are not loaded with the row.
        /// </summary>
        [NCExcludeFromLoad]
        public List<StyleAttribute> Attributes { get; set; }
    }
}
