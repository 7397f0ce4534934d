/*
 * Holds one item's reorder settings at one location: a reorder point, a reorder amount and a
 * maximum quantity, each a nullable decimal, plus references to the location and the item. When
 * one of these quantities is set, DataAnnotations range validation requires it to be from 1 to
 * Int32.MaxValue. A null value passes RangeAttribute, so a threshold can be left unset. The
 * display hint takes ItemRef.Id as the value and ItemID as the text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "ItemRef.Id", TextProperty = "ItemID")]
    public class ReorderPointByLocation
    {
        [NCColumn(Name = "ID")]
        public int ID { get; set; }

        [NCColumn(Name = "ReorderPoint")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal? ReorderPoint { get; set; }
        
        [NCColumn(Name = "ReorderAmount")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal? ReorderAmount { get; set; }
        
        [NCColumn(Name = "MaxQuantity")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal? MaxQty { get; set; }
        
        /// <summary>
        /// Declared as a left join to tblLocations, while ItemRef below is an inner join to
        /// ItemInventory, so only the location link is marked as optional.
        /// </summary>
        [NCColumn(Name = "LocationID")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation",
                     Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef {get;set;}
        
        [NCColumn(Name = "ItemID")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName",
                     Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef {get;set;}
    }
}
