/*
 * Item of type Assembly whose build point, build amount and make time are stored in the item
 * inventory reorder and make-time columns. Both constructors apply the same defaults, the session
 * one after the base constructor has run.
 */
namespace FenneNix
{
    using System;
    using FenneNix.Resources;
    using System.ComponentModel.DataAnnotations;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class AssemblyItem : ItemHasQuantity
    {
        private void SetDefaults()
        {
            Type = ItemTypeEnum.Assembly;
            ItemGroupRef = new EntityRef();
            IsActive = true;
        }
        public AssemblyItem()
        {
            SetDefaults();
        }
        public AssemblyItem(SessionInfo session)
            : base(session)
        {
            SetDefaults();
        }


        /// <summary>
        /// Stored in the ReorderPoint column, as BuildAmount is stored in ReorderAmount.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "ReorderPoint")]
        public decimal? BuildPoint { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "ReorderAmount")]
        public decimal? BuildAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("MakeTime")]
        public decimal? MakeTime { get; set; }


    }
}
