/*
 * Describes one sold-item row whose linked entities are resolved through NCJoinField attributes.
 * Each EntityRef names the joined table, the local foreign key, the joined key and the column used
 * as its display name, all with JoinTypeEnum.Inner. IsActive is not a column of this record but is
 * pulled through the ItemRef join by NCJoinFieldExtension. Display attributes take their labels
 * from the PropertyNames resources.
 */
using System;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// An individual shipment of an item and contains information about the source of the item (sales order) or the destination of the item (customer RMA)
    /// </summary>
    public class ItemSold : IAORecord
    {
        public Int32 Id { get; set; }

        /// <summary>
        /// Joins ItemInventory on ItemId = NCItemInventoryID and uses FullName as the reference's
        /// text.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public int DocNo { get; set; }

        [UIHint("Price")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Price { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Joins Customer on CustomerId = NCCustomerID, with Name as the reference's text.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerId", PrimaryKey = "NCCustomerID", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }

        [UIHint("Date")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime Date { get; set; }

        /// <summary>
        /// Besides the short name UOMShort, the UOM join also supplies a description column,
        /// UOMMeasure.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UomId", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        public EntityRef UomRef { get; set; }

        /// <summary>
        /// Reads the IsActive field of the item joined for ItemRef rather than a field of the sold
        /// row.
        /// </summary>
        [NCJoinFieldExtension(FieldName="IsActive", PropertyName="ItemRef")]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsActive { get; set; }
    }
}
