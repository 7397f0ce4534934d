/*
 * Links an inventory item to a customer and records that customer's own part number, a description
 * and notes for it. The item is an inner join and the customer a left join. The display hint shows
 * the item name as text and sets ByPassNameUniquenessCheck.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Name", ByPassNameUniquenessCheck = true)]
    public class ItemCustomer : IAORecord
    {
        #region Properties

        /// <summary>
        /// Only ItemRef is created here. CustomerRef stays null until it is assigned, and Required
        /// reports a null CustomerRef as invalid. RecordType is fixed to ItemCustomer.
        /// </summary>
        public ItemCustomer()
        {
            ItemRef = new EntityRef();

            RecordType = RecordTypeEnum.ItemCustomer;
        }

        [NCColumn(Name = "ICID")]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerID", PrimaryKey = "NCCustomerID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }

        /// <summary>
        /// Stored in the CustomerNo column. It must be non-blank and at most 250 characters, and
        /// together with the item and customer it forms the duplicate check in ItemCustomerService.
        /// </summary>
        [NCColumn(Name = "CustomerNo")]
        [StringLength(250, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public string CustomerPartNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("TextArea")]
        [NCExcludeFromImport, NCExcludeFromLayout, NCExcludeFromRole]
        public string CustomerDescription { get; set; }

        [NCColumn(Name = "Notes")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Note { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromRole, NCExcludeFromImport]
        public RecordTypeEnum RecordType { get; set; }

        public List<CustomFieldData> CustomFields { get; set; }
        #endregion
    }
}
