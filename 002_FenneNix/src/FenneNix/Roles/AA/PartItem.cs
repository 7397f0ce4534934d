/*
 * Item record whose defaults mark it as a part. Both constructors run the base constructor and
 * then the private SetDefaults, which sets the type, an empty item group reference and the active
 * flag. ReorderPoint and ReorderAmount are nullable, with no range check here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty="Id", TextProperty="FullName")]
    public class PartItem : ItemHasQuantity //This class is for Assemble and Inventory Parts
    {
        public PartItem() : base(){
            this.SetDefaults();
        }

        public PartItem(SessionInfo session) : base(session){
            this.SetDefaults();
        }

        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal? ReorderPoint { get; set; }

        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal? ReorderAmount { get; set; }

        private void SetDefaults(){
            Type = ItemTypeEnum.Part;
            ItemGroupRef = new EntityRef();
            IsActive = true;
        }
                           
    }

}
