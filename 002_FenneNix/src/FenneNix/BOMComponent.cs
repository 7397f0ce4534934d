using System.Data.SqlClient;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
   /// <summary>
   /// A component line of one BOM step, owned through BOMStepId. QuantityPer must be at least 0.01.
   /// </summary>
   [NCDisplayHint(ValueProperty= "Id", TextProperty = "ItemRef.Name", ChildOfProperty = "BOMStepId")]
    public class BOMComponent : IAORecord
    {
       /// <summary>
       /// Backing field for the stored unit. The UomRef getter returns UseUomRef instead whenever
       /// that is set.
       /// </summary>
       private EntityRef _uom = null;

        /// <summary>
        /// Default constructor for this class. Sets the default value for several properties.
        /// </summary>
        public BOMComponent()
        {
            this.IsCosted = true;
            this.IsOneTime = false;
            this.IsActive = true;
            // A rate of 1 leaves quantities unchanged until a use factor is known.
            this.UomConversionRate = 1;
       }

         /// <summary>
         /// Gets or sets the id of the BOMComponent
         /// </summary>
        [NCColumn(Name = "BOMComponentID")]
        public int Id { get; set; }

         /// <summary>
         /// Gets or sets the id of the step of this BOMComponent
         /// </summary>
        [NCColumn(Name = "BOMProcessID")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCExcludeFromRole]
        [NCReadOnly]
        public int BOMStepId { get; set; }

         /// <summary>
         /// Gets or sets a reference for the ItemInventory record.
         /// </summary>
         [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "CompItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemBuyOrSell)]
         [Display(ResourceType = typeof(PropertyNames))]
         public EntityRef ItemRef { get; set; }

        /// <summary>
        /// Gets or sets the display order of this BOMComponent
        /// </summary>
        [NCColumn(Name = "CompDisplayOrder")]
        [NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public short DisplayOrder { get; set; }

         /// <summary>
         /// Gets or sets the instructions of this BOMComponent
         /// </summary>
        [NCColumn(Name = "CompDescription")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("TextArea")]
        public string LineInstructions { get; set; }
        
         /// <summary>
         /// Gets or sets the quantity per of this BOMComponent
         /// </summary>
        [Range(0.01, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public decimal QuantityPer { get; set; }

         /// <summary>
         /// Gets or sets a value indicating if the component should be added to the item's cost
         /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsCosted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the this BOMComponent is a one time component.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
       public bool IsOneTime { get; set; }

         /// <summary>
         /// Gets the description of the BOMComponent. The description will be read from the ItemInventory table 
         /// which is the main source for descriptions handling in JaldeDor
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "PurchaseDesc")]
         [NCExcludeFromSave]
         [NCExcludeFromImport]
        public string Description { get; set; }

        /// <summary>
        /// Gets the standard cost of the BOMComponent. The std cost will be read from the ItemInventory table 
        /// which is the main source for std costs handling in JaldeDor
        /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "PurchaseCost")]
         [UIHint("Cost")]
         [NCExcludeFromSave]
         [NCExcludeFromImport]
        public decimal StdCost { get; set; }

        /// <summary>
        /// Gets the unit of measure used to measure the BOMComponent. The unit of measure will be read from the ItemInventory table 
        /// which is the main source for unit of measure handling in JaldeDor
        /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort",SourceProperty="ItemRef", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
         [NCExcludeFromSave]
         [NCExcludeFromImport]
         public EntityRef UomRef 
        {
             // An item with a use unit of measure is shown in that unit, not in its stock unit.
             get
             {
                 //UomRef's get returns UseUomRef if available.
                 if (this.UseUomRef != null)
                 {
                     return this.UseUomRef;
                 }

                 return _uom;
             }
             set
             {
                 _uom = value;
             }
        }

        /// <summary>
        /// Gets or sets the conversion rate between UOM and UseUOM with in the bomcomponent record as used in the synch queue
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        public decimal UomConversionRate
        {
            // A non-zero UseFactor always wins. A null or zero factor falls back to the stored
            // rate, which is 1 unless set.
            get
            {
                if (this.UseFactor.HasValue)
                {
                    if (this.UseFactor.Value != 0)
                    {
                        return this.UseFactor.Value;
                    }
                }
                return _uomConv;
            }
            set
            {
                _uomConv = value;
            }
        }
        /// <summary>
        /// Starts at 1, the same value the constructor sets.
        /// </summary>
        private decimal _uomConv = 1;
        /// <summary>
        /// Gets the item type of the bom Component
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "NCItemTypeID")]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        public ItemTypeEnum ItemType { get; set; }

         /// <summary>
         /// Calculates the extended cost for this BOM Component
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [UIHint("Cost")]
         [NCExcludeFromSave]
         [NCExcludeFromLoad]
         [NCExcludeFromImport]
        public decimal StdCostExt
        {
            // Computed on every read and never saved. For example, StdCost 2.50 times QuantityPer
            // 4 gives 10.00, using whatever units QuantityPer currently holds.
            get { return this.StdCost * this.QuantityPer; }
        }

         /// <summary>
         /// Reports the inventory use factor
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "UseFactor")]
         [NCExcludeFromSave]
         [NCExcludeFromLayout]
         public decimal? UseFactor { get; set; }

         /// <summary>
         /// Reports the inventory use unit of measurement
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UseUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
         [NCExcludeFromSave]
         [NCExcludeFromLayout]
         public EntityRef UseUomRef { get; set; }

         /// <summary>
         /// gets the item selection info
         /// </summary>
         [NCJoinField(TableName = "KitSelection", ForeignKey = "BOMComponentID", PrimaryKey = "KitSelectionID", PrimaryJoinColumn = "BOMCompID", PrimaryName = "IsOptional", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.KitSelection)]
         [NCExcludeFromSave]
         [NCExcludeFromLayout]
         public EntityRef KitSelectionRef { get; set; }

         /// <summary>
         /// gets the kit component type
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         [NCJoinedJoinField(TableName = "KitComponent", ForeignKey = "KitComponentID", PrimaryKey = "KitComponentID", PrimaryName = "ComponentName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.KitComponent,SourceProperty="KitSelectionRef")]
         [NCExcludeFromSave]
         [NCExcludeFromLayout]
         public EntityRef KitComponentRef { get; set; }

         /// <summary>
         /// gets the kit component type
         /// </summary>
         [NCJoinFieldExtension(PropertyName = "KitComponentRef", FieldName = "ComponentType")]
         [NCExcludeFromSave]
         [NCExcludeFromLayout]
         public KitCompTypeEnum KitComponentType { get; set; }

         /// <summary>
         /// reports if the item is selected for a yes no kit component
         /// </summary>
         [NCExcludeFromSave]
         [NCExcludeFromLoad]
         [NCExcludeFromLayout]
         public bool KitIsIncluded
         {
             // Returns true only when a kit selection exists and the component type is not YesNo.
             // A YesNo component, or one with no selection, returns false.
             get
             {
                 if (this.KitSelectionRef != null)
                 {
                     if (this.KitComponentType == KitCompTypeEnum.YesNo)
                     {
                         return false;
                     }
                     else
                     {
                         return true;
                     }
                 }
                 return false;
             }
             
         }

         /// <summary>
         /// Gets or sets a value indicating whether this record is still active;  false, invalid.
         /// </summary>
         [Display(ResourceType = typeof(PropertyNames))]
         public bool IsActive { get; set; }


    }
}
