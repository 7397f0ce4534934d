/*
 * Holds one fulfillment batch record: its location, promise date, memo, sort order, ship method
 * and run state, plus customer, item, item group, vendor and class filters. Attributes tie
 * properties to storage and screens: column renames, joins to the location and ship method tables,
 * and exclusion markers. Each filter comes as a pair: a plain string marked NCExcludeFromLoad,
 * NCExcludeFromSave and NCExcludeFromLayout, and a Json string marked only NCExcludeFromLayout.
 */
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FulfillmentBatch : AOEntity
    {
        /// <summary>
        /// New batches start active, with an empty SalesOrders list so callers can add without a
        /// null check. PromiseDate starts at the current local date and time, not midnight.
        /// </summary>
        public FulfillmentBatch()
        {
            IsActive = true;
            SalesOrders = new List<FulfillmentSalesOrder>();
            ItemFilter = null;
            CustomerFilter = null;
            PromiseDate = DateTime.Now;
        }

        public override int Id { get => base.Id; set => base.Id = value; }


        /// <summary>
        /// Maps the shared record-info parts to this table's DateCreated, DateModified, CreatedBy
        /// and LastModifiedBy columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "DateCreated", ModifiedDate = "DateModified", CreatedBy = "CreatedBy", ModifiedBy = "LastModifiedBy")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }


        /// <summary>
        /// Required, and joined as Inner: tblLocations.LocID matches this record's LocationId, and
        /// the display name comes from LocLocation.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocationId", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }


        /// <summary>
        /// The property name differs from its column, ToPromiseDate.
        /// </summary>
        [NCColumn("ToPromiseDate")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Date")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public DateTime PromiseDate { get; set; }


        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Memo { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public Boolean ShowOrdersThatMustShipComplete { get; set; }


        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string CustomerFilter { get; set; }


        [NCExcludeFromLayout]
        public string CustomerFilterJson { get; set; }


        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string ItemFilter { get; set; }


        [NCExcludeFromLayout]
        public string ItemFiltersJson { get; set; }


        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string ItemGroupFilter { get; set; }


        [NCExcludeFromLayout]
        public string ItemGroupFiltersJson { get; set; }


        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string VendorFilter { get; set; }


        [NCExcludeFromLayout]
        public string VendorFiltersJson { get; set; }


        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string ClassFilter { get; set; }


        [NCExcludeFromLayout]
        public string ClassFiltersJson { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public BatchShipOrderByEnum OrderSOsBy { get; set; }


        /// <summary>
        /// Unlike LocationRef, this has no Required attribute and is joined as Left on
        /// ShipMethod.NCShipMethodID.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ShipMethod", ForeignKey = "ShipMethodId", PrimaryKey = "NCShipMethodID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ShipMethod)]
        public EntityRef ShipMethodRef { get; set; }


        /// <summary>
        /// Nullable, so it stays null until a value is set.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? FinishedDateTime { get; set; }


        public Boolean IsRunning { get; set; }


        /// <summary>
        /// Carries the NCExclude load, save and layout markers, and only the constructor fills it,
        /// with an empty list.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public List<FulfillmentSalesOrder> SalesOrders { get; set; }
    }
}
