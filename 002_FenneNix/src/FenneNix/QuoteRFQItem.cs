/*
 * Describes one line of a request for quotes, stored in the RFQ item table and tied back to a
 * sales-order line through RFQSOID, RFQSOTranID, RFQSOItemDispOrder and the item. Attributes
 * decide persistence: Quantity, Price, the unit-of-measure data and the flags IsIncluded, IsNew
 * and SOIIndex are excluded from save and load and are filled only by QuoteRFQItemService.List
 * from its own query. CostExt and MarginPercent are computed from Cost, Quantity and Price rather
 * than stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
//CQ28626
namespace FenneNix
{
    public class QuoteRFQItem : LineItem
    {
        #region Overrides

        /// <summary>
        /// Id property
        /// </summary>
        [NCColumn("RFQItemID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Inner join on ItemInventory through RFQSOItemID, so in attribute-driven listings a line
        /// whose item has no inventory row is not returned.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "RFQSOItemID", PrimaryKey = "NCItemInventoryID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public override EntityRef ItemRef { get => base.ItemRef; set => base.ItemRef = value; }

        /// <summary>
        /// Comes from the joined item's PurchaseDesc and is never written back.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "PurchaseDesc")]
        [NCExcludeFromSave]
        public override string Description { get => base.Description; set => base.Description = value; }

        [NCColumn("RFQDisplayOrder")]
        public override short LineNo { get => base.LineNo; set => base.LineNo = value; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Quantity")]
        public override decimal Quantity { get => base.Quantity; set => base.Quantity = value; }

        [NCColumn("RFQCost")]
        [UIHint("Cost")]
        public decimal Cost { get; set; }

        /// <summary>
        /// Recomputed on every read, e.g. Cost 2.50 and Quantity 4 give 10.00; the setter discards
        /// any value assigned to it.
        /// </summary>
        [UIHint("Amount")]
        [NCExcludeFromSave]
        [Display(ResourceType = (typeof(PropertyNames)))]
        [NCExcludeFromLoad]
        public decimal CostExt { get => Cost * Quantity; protected set { } }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Price")]
        [Range(-100000000.0, 2147483647.0, ErrorMessageResourceType = (typeof(ValidationErrors)), ErrorMessageResourceName = "Range")]
        public decimal Price { get; set; }

        #endregion Overrides

        #region InitLineItem
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal UomConversionRate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public EntityRef UomRef { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Percent")]
        [Display(ResourceType = (typeof(PropertyNames)))]
        [Range(-100000000.0, 2147483647.0, ErrorMessageResourceType = (typeof(ValidationErrors)), ErrorMessageResourceName = "Range")]
        public decimal MarginPercent
        {
            get
            {
                // A zero or negative price yields 0, which also keeps the division below from
                // dividing by zero; otherwise the margin is a fraction of price rounded to two
                // places, e.g. Price 10 and Cost 7.5 give 0.25.
                if (Price <= 0) //CQ27768
                    return 0;

                return Math.Round((Price - Cost) / Price, 2);
            }
            set
            {
                // Solves the margin formula for Price; a value of 1 would divide by zero, so it
                // leaves Price unchanged. Example: Cost 7.5 and value 0.25 give 7.5 / 0.75 = 10.
                if (value != 1) //CQ27768
                    Price = Cost / (1 - value);
            }
        }
        #endregion

        /// <summary>
        /// IsSelected property
        /// </summary>
        [NCColumn("RFQIsSelected")]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Set by List to true only for rows that already have a stored id; SaveBatch saves
        /// included lines and deletes excluded ones that already exist.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsIncluded { get; set; }

        /// <summary>
        /// Marks a row that had no stored id and received a temporary one in List; SaveBatch clears
        /// that id before saving.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsNew { get; set; }


        /// <summary>
        /// CustomFieldData property
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public override System.Collections.Generic.List<CustomFieldData> CustomFields { get => base.CustomFields; set => base.CustomFields = value; }

        /// <summary>
        /// Sale Order linked to this PO Item
        /// </summary>
        [NCExcludeFromLayout]
        public int RFQSOID { get; set; }

        [NCExcludeFromLayout]
        public short RFQSOTranID { get; set; }

        [NCExcludeFromLayout]
        public short RFQSOItemDispOrder { get; set; }

        /// <summary>
        /// Overwritten by SaveBatch with the target quote's vendor for every line.
        /// </summary>
        [NCExcludeFromLayout]
        public int? RFQVendorID { get; set; }

        [NCExcludeFromLayout]
        /// <summary>
        /// Purchae Order Doc No
        /// </summary>
        public int? POID { get; set; }

        /// <summary>
        /// Sales-order line key read from SOICntr; SaveBatch passes it to the sales-order-line
        /// service when the line is selected.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public int SOIIndex { get; set; }
    }
}
