/*
 * Represents a sales tax item whose Type may mark it as a group. For a group, ItemSalesTaxService
 * sets TaxRate to the sum of the member rates. The rate is a percentage from 0 to 100, and the
 * vendor comes from a left join to Vendor through TaxVendorRef.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class ItemSalesTax : AOSimpleSyncedEntity
    {
        public ItemSalesTax() { }

        [NCColumn(Name = "NCItemSalesTaxID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo
        {
            get => base.RecordInfo;
            set => base.RecordInfo = value;
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0, 100, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        [UIHint("Percent")]
        public decimal TaxRate { get; set; }

        [NCJoinField(TableName = "Vendor", ForeignKey = "TaxVendorRef", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public EntityRef VendorRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn(Name = "ItemDesc")]
        public string Description { get; set; }

        [NCColumn(Name = "NCItemTypeID")]
        public ItemSalesTaxTypeEnum Type { get; set; }

        /// <summary>
        /// Filled by ItemSalesTaxService.Load: group taxes get their membership rows here, and
        /// every other type gets an empty list.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<ItemSalesTaxGroupMember> Members { get; set; }
    }
}
