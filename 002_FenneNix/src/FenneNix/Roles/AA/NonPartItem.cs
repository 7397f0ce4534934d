/*
 * Item record whose defaults mark it as a non-inventory part. SetDefaults sets the type, an empty
 * item group reference and the active flag, and both constructors call it after the base
 * constructor. Only the parameterless constructor also sets PurchaseOrSale to true.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class NonPartItem : ItemBuyOrSell //This class is for Non Inventory Item and Service Items
    {
        public NonPartItem()
            : base()
        {
            this.SetDefaults();
        
            // The session constructor below does not set this, so it keeps whatever value the base
            // constructor left.
            this.PurchaseOrSale = true;
        }

        public NonPartItem(SessionInfo session)
            : base(session)
        {
            this.SetDefaults();
        }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName = "Account", ForeignKey = "ExpenseAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        [Required(ErrorMessageResourceName = "Required",
                  ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        public EntityRef ExpenseAccountRef { get; set; }

        [NCColumn(Name = "MftgPartNumber")]
        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public string ManufacturerPartNo { get; set; }

        public string UPC { get; set; }

        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName="Manufacturers",  ForeignKey = "ManID", PrimaryKey = "ManufacturerID", PrimaryName = "Manufacturer", Type = JoinTypeEnum.Left)]
        public EntityRef ManufacturerRef { get; set; }

        /// <summary>
        /// Public, so a later call resets Type and IsActive and replaces ItemGroupRef with a new
        /// empty reference, discarding any group already assigned.
        /// </summary>
        public void SetDefaults()
        {
            this.Type = ItemTypeEnum.NonInventoryPart;
            this.ItemGroupRef = new EntityRef();
            this.IsActive = true;
        }

    }
        
}
