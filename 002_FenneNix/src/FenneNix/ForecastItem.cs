/*
 * Describes one forecast line: a quantity for an item on a given interval date within a forecast,
 * optionally narrowed to a location, customer and ship-to address, each linked through a
 * join-field attribute.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ForecastItem : IAORecord
    {
        #region Property
        [NCColumn("forecastItemId")]
        public int Id { get; set; }

        /// <summary>
        /// The forecast and item links are declared as inner joins, while location, customer and
        /// ship-to are left joins, so those three may be absent.
        /// </summary>
        [NCJoinField(TableName = "Forecast", ForeignKey = "forecastId", PrimaryKey = "forecastId", PrimaryName = "forecastName",
       Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Forecast)]
        public EntityRef ForecastRef { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName",
        Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        /// <summary>
        /// Description is taken from the item's SalesDesc field through ItemRef and is marked to be
        /// left out of saving.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
        [NCExcludeFromSave]
        public string Description { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "locId", PrimaryKey = "LocID",
        PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Customer", ForeignKey = "customerId", PrimaryKey = "NCCustomerID",
        PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }

        /// <summary>
        /// The ship-to join also names customerId as its source key, tying the chosen address to
        /// the same customer key CustomerRef uses.
        /// </summary>
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "shiptoId", PrimaryKey = "AddSeqNo",
        PrimaryName = "AddTitle", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerAddress,
        SourceForeignKey = "customerId", SourcePrimaryKey = "AddSourceID")]
        public EntityRef ShipToRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
        [NCColumn("intervalDate")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Zero is accepted, and any negative quantity fails the Range check.
        /// </summary>
        [UIHint("quantity")]
        [NCReportField(Include = true)]
        [Range(0, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Kept out of layout, import and role handling.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromImport]
        [NCExcludeFromRole]
        public DateTime FcstModifiedDate { get; set; }


        #endregion
    }
}
