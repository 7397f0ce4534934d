/*
 * Bill of materials header for one item, keyed by BOMID and joined to ItemInventory for its name,
 * and through that item to its unit of measure. Description and Price come from the joined item
 * and are not saved, and Cost is read from SumOfCosts as read-only. The margin and markup
 * properties are computed from Price and Cost on every read, and Steps holds child BOMStep records
 * that this class neither loads nor saves.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Name", RequiresIdForUpdate = true)]
    public class BOM : IAORecord
    {
        public BOM() { RecordInfo = new RecordInfoDetail(); }
		[NCColumn(Name = "BOMID")]
		[NCReadOnly]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		public int Id { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ItemBuyOrSell)]
		[NCExcludeFromImport]
		public EntityRef ItemRef { get; set; }

	    [NCColumn(Name = "BOMVer")]
		[NCExcludeFromImport]
		[NCExcludeFromLayout]
		public short Revision { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCColumn(Name = "BOMInstructions")]
		public string Instructions { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		public bool IsPhantom { get; set; }

        [NCColumn(Name = "QtyIsPercentage")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromRole]
		[NCExcludeFromLayout]
		[NCExcludeFromImport]
		public bool IsByPercentage { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCColumn(Name = "SumOfCosts")]
		[UIHint("Cost")]
		[NCReadOnly]
		[NCExcludeFromImport]
		public decimal Cost { get; set; }
		
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
		[NCExcludeFromImport]
		public RecordInfoDetail RecordInfo { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public List<BOMStep> Steps { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromImport]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
		public string Description { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromImport]
		[UIHint("Price")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "Price")]
		[Range(0d, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal Price { get; set; }

		/// <summary>
		/// Reached through ItemRef: the joined item's NCUnitOfMeasureID picks the tblUnitOfMeasure
		/// row, so the BOM shows the item's unit and stores none of its own.
		/// </summary>
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromSave]
		[NCExcludeFromImport]
		[NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
		public EntityRef UomRef { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[UIHint("Amount")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromImport]
		[Range(-(double)Int32.MaxValue, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal MarginAmount { get {
				return this.Price - this.Cost;
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[UIHint("Percent")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromImport]
		[Range(-(double)Int32.MaxValue, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal MarginPercent
		{
			get {
				// Margin as a fraction of price rounded to four places: Price 200 and Cost 150
				// give 50 / 200 = 0.25. A zero price returns 0 instead of dividing by zero.
				return (this.Price == 0) ? 0 : Math.Round(((this.Price - this.Cost) / this.Price), 4);
			}
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[UIHint("Percent")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromImport]
		[Range(-100d, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal MarkupPercent
		{
			get {
				// Markup as a fraction of cost rounded to four places: Price 200 and Cost 150 give
				// 50 / 150 = 0.3333. A zero cost returns 0.
				return (this.Cost == 0) ? 0 : Math.Round(((this.Price - this.Cost) / this.Cost), 4);
			}
		}
	}
}
