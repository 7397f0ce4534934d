/*
 * Holds one line of a reorder analysis result. It keeps stored stock figures for an item, such as
 * available, on order, required, usage and lead time, plus joined item and vendor data. From these
 * it derives reorder thresholds, the shortfall and a suggested order quantity. Properties excluded
 * from save and load are recomputed on each read from the stored fields, and ETA also moves with
 * the current UTC date. SuggestedOrderQuantity also depends on ShowItemWhenOption and on MinOrder
 * and OrderIncrement; ShowItemWhenOption is not serialized to JSON and must be set before that
 * value is read, and the other two come from the ItemVendor join.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using Newtonsoft.Json;
using static FenneNix.ConversionsHelper;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id")]
    public class ReorderAnalysisResultItem : IAORecord
    {
        public int Id { get; set; }

        public int ROIRId { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public decimal Available { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public decimal OnOrder { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Required { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public decimal ReorderPoint { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal ReorderPointComputed
        {
            get
            {
                // A missing SafetyStockDays counts as zero days, so the point then covers lead
                // time alone.
                var days = Leadtime + (SafetyStockDays == null ? 0 : SafetyStockDays.Value);
                // Math.Round with no mode rounds midpoints to even. For example, Leadtime 10,
                // SafetyStockDays 5 and AvgDailyUsage 2.3 give 15 × 2.3 = 34.5, which rounds to
                // 34.
                return Math.Round(new decimal(days) * AvgDailyUsage, 0);
            }

            // Any assigned value is discarded, so the property always reflects the current lead
            // time, safety days and usage.
            set
            {
                // Do nothing because no setter
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 1000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short? SafetyStockDays { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 1000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short? MaxQtyDays { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public decimal HistoricalUsage { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal AvgDailyUsage { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [UIHint("Quantity")]
        public decimal AvgWeeklyUsage
        {
            // Derived on every read and never stored. A daily usage of 2.5 reads as 17.5 per week.
            get { return AvgDailyUsage * 7; }
        }

        [UIHint("Quantity")]
        public decimal ReorderAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 1000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public short Leadtime { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal MaxQty { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal MaxQtyComputed
        {
            get
            {
                // Extends the reorder-point window by MaxQtyDays, with each missing day count
                // taken as zero. For example, Leadtime 10, SafetyStockDays 5, MaxQtyDays 20 and
                // AvgDailyUsage 2 give 35 × 2 = 70.
                var days = Leadtime + (SafetyStockDays == null ? 0 : SafetyStockDays.Value) + (MaxQtyDays == null ? 0 : MaxQtyDays.Value);
                return Math.Round(new decimal(days) * AvgDailyUsage, 0);
            }

            set
            {
                // Do nothing because no setter
            }
        }

        [NCJoinField(TableName = "Vendor", ForeignKey = "VendorId", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef VendorRef { get; set; }

        /// <summary>
        /// Must be at least 0.01, so a zero cost fails validation.
        /// </summary>
        [UIHint("Cost")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0.01, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Cost { get; set; }

        /// <summary>
        /// Filled from the joined item's PurchaseDesc on load and not written back.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "PurchaseDesc")]
        [NCExcludeFromSave]
        public string Description { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UomId", PrimaryKey = "UOMID", PrimaryName = "UOMShort", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef UomRef { get; set; }

        [NCColumn("ConversionRate")]
        public decimal UomConversionRate { get; set; }

        /// <summary>
        /// Read from the joined item record. SuggestedOrderQuantity applies vendor quantity rules
        /// only when this is Part.
        /// </summary>
        [NCJoinFieldExtension(FieldName = "NCItemTypeID", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public ItemTypeEnum ItemType { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [UIHint("Date")]
        public DateTime ETA
        {
            get
            {
                // Uses today's UTC date with its time cut off, so the ETA advances by one day each
                // UTC midnight.
                var theDate = DateTime.UtcNow.Date;
                return theDate.AddDays(Leadtime);
            }
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [UIHint("Quantity")]
        public decimal Deficiency
        {
            get
            {
                // Stock already held or ordered is set against what is required, and only a
                // shortfall counts. For example, Available 5, OnOrder 3 and Required 12 give −4,
                // which reads as 4; any surplus reads as 0.
                var deficiency = (Available + OnOrder) - Required;
                if (deficiency < 0)
                {
                    return Math.Abs(deficiency);
                }
                else
                {
                    return 0;
                }
            }
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal SuggestedOrderQuantity
        {
            get
            {
                decimal suggestedOrderQty = 0;

                // The quantity basis follows ShowItemWhenOption. Any value other than the three
                // tested here falls back to ReorderAmount.
                if (ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint)
                {
                    // With no maximum set, the fixed reorder amount is used as is.
                    if (this.MaxQty == 0)
                    {
                        suggestedOrderQty = this.ReorderAmount;
                    }
                    else
                    {
                        // Tops stock up to MaxQty. For example, MaxQty 100, Available 20 and
                        // OnOrder 10 need 70.
                        decimal replenishNeeded = this.MaxQty - this.Available - this.OnOrder;

                        // A positive ReorderAmount caps the top-up. With ReorderAmount 50 the 70
                        // above becomes 50, while ReorderAmount 0 leaves it at 70. A need at or
                        // below the amount is used unchanged and may be negative.
                        if (replenishNeeded > this.ReorderAmount && this.ReorderAmount > 0)
                        {
                            suggestedOrderQty = this.ReorderAmount;
                        }
                        else
                        {
                            suggestedOrderQty = replenishNeeded;
                        }
                    }
                }
                else if (ShowItemWhenOption == ShowItemWhenOptionEnum.Required)
                {
                    suggestedOrderQty = this.Required;
                }
                else if (ShowItemWhenOption == ShowItemWhenOptionEnum.Deficiency)
                {
                    suggestedOrderQty = this.Deficiency;
                }
                else
                {
                    suggestedOrderQty = this.ReorderAmount;
                }

                // Set to 0 in case there are negatives.
                if (suggestedOrderQty < 0)
                {
                    suggestedOrderQty = 0;
                }

                // Only parts with a positive quantity go through the vendor's MinOrder and
                // OrderIncrement, so a zero result stays zero.
                if (ItemType == ItemTypeEnum.Part && suggestedOrderQty > 0)
                {
                    suggestedOrderQty = ConversionsHelper.GetVendorQuantity(new ItemVendor { MinOrder = MinOrder, OrderIncrement = OrderIncrement }, suggestedOrderQty, 1);
                }

                // Trims the final value to five decimal places.
                return Math.Round(suggestedOrderQty, 5);
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal OrderQuantity { get; set; }

        /// <summary>
        /// Not part of the saved or serialized data, so whoever builds these items has to set it.
        /// </summary>
        [NCExcludeFromLayout]
        [JsonIgnore]
        public ShowItemWhenOptionEnum ShowItemWhenOption { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public bool IsBelowReorderPoint
        {
            get
            {
                // A reorder point of zero or less disables the check.
                if (this.ReorderPoint <= 0)
                {
                    return false;
                }
                // True only when stock plus orders falls strictly below the point. For example,
                // ReorderPoint 30, Available 20 and OnOrder 5 give −5, which is true; exactly 30
                // is false.
                var refinedQty = this.Available + this.OnOrder - this.ReorderPoint;
                if (refinedQty < 0)
                {
                    return true;
                }
                return false;
            }

            // Assignments are ignored, and the value is always recomputed.
            set
            {
            }
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public bool IsBelowReorderPointAfterRequired
        {
            get
            {
                if (this.ReorderPoint <= 0)
                {
                    return false;
                }
                // Like IsBelowReorderPoint, but Required is taken out first. For example,
                // Available 40, OnOrder 0, Required 15 and ReorderPoint 30 give −5, which is true
                // even though 40 alone is above the point.
                var refinedQty = this.Available + this.OnOrder - this.Required - this.ReorderPoint;
                if (refinedQty < 0)
                {
                    return true;
                }
                return false;
            }

            set
            {
            }
        }


        /// <summary>
        /// Joins the ItemVendor row for this line's vendor, paired to ItemRef's item.
        /// OrderIncrementRaw and MinOrderRaw are read through this join.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCParedJoinField(TableName = "ItemVendor", ForeignKey = "VendorId"
        , PrimaryKey = "NCVendorID"
        , Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemVendor
        , SourceForeignKey = "ItemId", SourcePrimaryKey = "NCItemInventoryID", PairedToProperty = nameof(ItemRef))]
        public EntityRef ItemVendorRef { get; set; }

        /// <summary>
        /// Null when no matching ItemVendor row exists, because the join is a left join.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemVendorRef", FieldName = "OrderIncrement")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public int? OrderIncrementRaw { get; set; }

        [NCJoinFieldExtension(PropertyName = "ItemVendorRef", FieldName = "MinOrder")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public int? MinOrderRaw { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public int OrderIncrement
        {
            get
            {
                // A missing, zero or negative increment becomes 1, so a raw value of 0 reads as 1
                // and 12 reads as 12.
                if (OrderIncrementRaw.HasValue)
                {
                    return OrderIncrementRaw.Value <= 0 ? 1 : OrderIncrementRaw.Value;
                }

                return 1;
            }
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public int MinOrder
        {
            get
            {
                // Same rule as OrderIncrement: a missing or non-positive minimum becomes 1.
                if (MinOrderRaw.HasValue)
                {
                    return MinOrderRaw.Value <= 0 ? 1 : MinOrderRaw.Value;
                }

                return 1;
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        public int? DocNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        [NCExcludeFromLayout]
        public int? LineNoId { get; set; }

        [NCExcludeFromLayout]
        public decimal? DocQuantity { get; set; }
    }
}
