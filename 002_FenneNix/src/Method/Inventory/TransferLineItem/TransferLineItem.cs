/*
 * Maps a transfer line to tblTransferItem on top of the fill-line model. Item, unit of measure and
 * price come from joins or computed values and are not saved. ToBins and DefaultToBinId exist only
 * in memory and are never loaded or saved. TransferLineItemService binds the type to its table and
 * the TfrItemID key.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Web;

using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
	public class TransferLineItem : FillLineItem
	{
		#region data properties

		[NCColumn(Name = "TfrItemID")]
		[NCReadOnly]
		public override int Id { get { return base.Id; } set { base.Id = value; } }

		[NCExcludeFromLayout]
		[NCColumn("TfrItemTfrID")]
		public override int DocNo { get; set; }

		[NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinField(TableName = "ItemInventory", ForeignKey = "TfrItemItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
		public override EntityRef ItemRef { get { return base.ItemRef; } set { base.ItemRef = value; } }

		/// <summary>
		/// Declared as its own auto-property, so it neither reads nor writes base.LineNo.
		/// </summary>
		[NCReadOnly]
		[NCColumn(Name = "TfrItemSeqNo")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromImport]
		public override short LineNo { get; set; }

		/// <summary>
		/// Zero passes validation here, and the upper bound is Int32.MaxValue.
		/// </summary>
		[NCColumn(Name = "TfrItemQuantity")]
		[Display(ResourceType = typeof(PropertyNames))]
		[Range(0, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
		[NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
		public override decimal Quantity { get { return base.Quantity; } set { base.Quantity = value; } }

		[NCColumn("TfrItemDescription")]
		[UIHint("TextArea")]
		[Display(ResourceType = typeof(PropertyNames))]
		public override string Description { get { return base.Description; } set { base.Description = value; } }

		/// <summary>
		/// The unit is reached through the item's NCUnitOfMeasureID and not through a column on the
		/// transfer line, so it is read-only.
		/// </summary>
		[NCJoinedJoinField(TableName = "tblUnitOfMeasure", SourceProperty = "ItemRef", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
		[NCExcludeFromSave]
		[NCReadOnly]
		[Display(ResourceType = typeof(PropertyNames))]
		public override EntityRef UomRef { get { return base.UomRef; } set { base.UomRef = value; } }
		#endregion

		#region data layout properties

		[UIHint("Price")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "Price")]
		[NCReadOnly]
		[NCExcludeFromSave]
		public decimal Price { get; set; }

		/// <summary>
		/// Computed on each read. For example, a Price of 2.50 with a Quantity of 4 gives 10.00.
		/// </summary>
		[UIHint("Amount")]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromLoad]
		[NCReadOnly]
		[NCExcludeFromSave]
		public decimal PriceExt { get { return this.Price * this.Quantity; } }

		[NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
		public List<FillBin> ToBins { get; set; }

		[NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
		public int DefaultToBinId { get; set; }
		#endregion

		[NCExcludeFromLoad, NCExcludeFromSave]
		public override string CustomFieldTable { get { return "tblTransferItem"; } }

		/// <summary>
		/// Always Transfer; assignments are ignored.
		/// </summary>
		[NCExcludeFromLayout, NCExcludeFromLoad, NCExcludeFromSave]
		public override RecordTypeEnum TranType { get { return RecordTypeEnum.Transfer; } set { } }

	}

	public class TransferLineItemService : DataServiceAttributes<TransferLineItem>
	{

		public TransferLineItemService(SessionInfo session)
			: base(session, "tblTransferItem", "TfrItemID", RecordTypeEnum.TransferLineItem, true)
		{
		}
	}
}
