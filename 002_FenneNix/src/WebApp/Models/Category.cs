/*
 * Declares the category records: categories themselves, the links from a category to an inventory
 * item or to a customer, and a hierarchy row type for display. Each property's attributes supply
 * the column name or join metadata that the data layer reads. Apart from Category's constructor,
 * the types hold no logic.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace FenneNix
{
    public class Category : AOEntity
    {
        public Category()
        {
            // New categories start active. IsActive is inherited, not declared here.
            IsActive = true;
        }

        [NCColumn(Name = "CategoryId")]
        public override int Id { get; set; }

        [NCRecordInfoColumns(CreatedBy = "UserCreated", ModifiedBy = "UserModified",
        CreatedDate = "DateTimeCreated", ModifiedDate = "DateTimeModified")]
        public override RecordInfoDetail RecordInfo { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Self-join on the Category table through ParentId, declared as a left join so that a
        /// category with no parent can still be listed.
        /// </summary>
        [NCJoinField(TableName = "Category", ForeignKey = "ParentId", PrimaryKey = "CategoryId", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ParentRef { get; set; }
    }

    /// <summary>
    /// Link row between a category and an inventory item. Both sides are declared as inner joins.
    /// </summary>
    public class CategoryItem : IAORecord
    {
        [NCColumn(Name = "CategoryItemId")]
        public int Id { get; set; }

        [NCJoinField(TableName = "Category", ForeignKey = "CategoryId", PrimaryKey = "CategoryId", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef CategoryRef { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        public EntityRef ItemRef { get; set; }
    }

    /// <summary>
    /// Link row between a category and a customer. It joins Customer on CustId.
    /// </summary>
    public class CategoryCustomer : IAORecord
    {
        [NCColumn(Name = "CategoryCustId")]
        public int Id { get; set; }

        [NCJoinField(TableName = "Category", ForeignKey = "CategoryId", PrimaryKey = "CategoryId", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef CategoryRef { get; set; }

        [NCJoinField(TableName = "Customer", ForeignKey = "CustId", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        public EntityRef CustomerRef { get; set; }
    }

    /// <summary>
    /// Flattened category row for hierarchy views. It carries a display name, an active flag and an
    /// item count beside the inherited hierarchy fields.
    /// </summary>
    public class HierarchicalCategory:Hierarchical
    {
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
        public int ItemCount { get; set; }
    }
}
