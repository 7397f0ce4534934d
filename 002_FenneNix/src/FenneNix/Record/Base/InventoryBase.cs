/*
 * Describes an inventory quantity record for an item. The derived Inventory class covers one bin
 * and an optional lot or serial, mapped through attributes onto joined tables. Stored movement
 * columns feed calculated quantities whose SQL formulas read tblItemAvailable and the bin and
 * location availability flags. ComputeDeterminedQuantity derives the same kind of figures in
 * memory from loaded movement values, two preference flags and IsAvailable, so those fields must
 * be loaded before it is called.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using FenneNix.Resources;

namespace FenneNix 
{
    public abstract class InventoryBase: IAORecordBig
    {
        public virtual long Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", PrimaryDesc = "SalesDesc",
    TableName = "ItemInventory", ForeignKey = "ItemID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual decimal Available { get; set; }

        /// <summary>
        /// Maps to SumQty, which the formulas below read as tblItemAvailable.SumQty and
        /// ComputeDeterminedQuantity uses as its base quantity.
        /// </summary>
        [UIHint("Quantity")]
        [NCColumn("SumQty")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal NetMovement { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual decimal Owned { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual decimal OnHand { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Committed { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Allocated { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal InTransit { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("RMA")]
        public decimal PendingReturn { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("WIP")]
        public decimal InProduction { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual decimal Unavailable { get; set; }
    }

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Name")]
    public class Inventory : InventoryBase
    {
        /// <summary>
        /// Creates RecordInfo up front so a new instance never carries a null RecordInfo.
        /// </summary>
        public Inventory()
        {
            RecordInfo = new RecordInfoDetail();
        }

        [NCColumn("IACntr")]
        public override long Id
        {
            get;
            set;
        }

        [NCRecordInfoColumns(ModifiedDate = "DateTimeModified")]
        [Display(ResourceType = typeof(PropertyNames))]
        public RecordInfoDetail RecordInfo { get; set; }

        [NCJoinFieldExtension(PropertyName="ItemRef",FieldName = "SalesDesc")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        public string Description { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(PrimaryKey = "BinID", PrimaryName = "BinName",
            TableName = "tblBin", ForeignKey = "BinID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Bin)]
        public EntityRef BinRef { get; set; }

        /// <summary>
        /// Joined through ItemRef rather than from this row, so it depends on the item join.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCJoinedJoinField(PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
            TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", Type = JoinTypeEnum.Inner
            , RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
        public EntityRef UomRef { get; set; }


        /// <summary>
        /// A left join, so rows with no matching lot or serial record are still returned.
        /// </summary>
        [NCExcludeFromLayout]
        [NCReportField(Include = true)]
        [NCExcludeFromSave]
        [NCJoinField(PrimaryKey = "TableID", PrimaryName = "LotSer", PrimaryDesc = "Description",
            TableName = "tblItem_LotSer", ForeignKey = "ItemLotSerId", Type = JoinTypeEnum.Left,
            RecordType = RecordTypeEnum.LotOrSerial)]
        public EntityRef LotOrSerialRef { get; set; }
        [NCColumn("LotSer",AllowEmptyString=true)]
        [Display(ResourceType = typeof(PropertyNames))]
        public string LotOrSerialNo { get; set; }

        [NCJoinFieldExtension(PropertyName = "LotOrSerialRef", FieldName = "Description")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public string LotOrSerialDescription { get; set; }           

        /// <summary>
        /// Reached through BinRef, so a row's location is its bin's location; the availability
        /// formulas read this join's LocAvailable flag.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCJoinedJoinField(PrimaryKey = "LocID", PrimaryName = "LocLocation",
        TableName = "tblLocations", ForeignKey = "LocID", Type = JoinTypeEnum.Inner, SourceProperty = "BinRef", RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [NCJoinFieldExtension(FieldName = "HasLotSer", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        public virtual bool TrackLotOrSerial { get; set; }

        [NCJoinFieldExtension(FieldName = "NCItemTypeID", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public ItemTypeEnum ItemType { get; set; }


        [NCJoinFieldExtension(PropertyName = "LotOrSerialRef", FieldName = "Expiry")]
        [UIHint("Date")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public System.DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Custom fields are gathered from the three joins named here, so these names must match
        /// the properties above.
        /// </summary>
        [NCJoinedCustomFields(new string[] { "LotOrSerialRef", "ItemRef", "LocationRef" })]
        [NCExcludeFromSave]
        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// In an unavailable bin or location the CASE yields 0. Otherwise it yields SumQty less RMA
        /// and less InTransit, each subtracted only when its preference evaluates to 0. Unavail is
        /// added after the CASE in both branches. The aliases tblBin_BinID and
        /// tblLocations_LocID_BinRef match the table, key and source property declared on BinRef
        /// and LocationRef.
        /// </summary>
        [NCCalculatedField(@" CASE WHEN tblBin_BinID.IsAvailable = 0 OR tblLocations_LocID_BinRef.LocAvailable = 0 THEN 0 ELSE tblItemAvailable.SumQty - CASE WHEN {!PREF:RMA_In_Avail:1} = 0 THEN tblItemAvailable.RMA ELSE  0 END - CASE WHEN {!PREF:InTran_In_Avail:1} = 0 THEN tblItemAvailable.InTransit ELSE  0 END END + tblItemAvailable.Unavail")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Available { get; set; }

        /// <summary>
        /// Ignores availability and preferences. Example: SumQty 10, Committed 1, Allocated 4 and
        /// RMA 2 give 13; the report formula is the same with {TA} in place of tblItemAvailable.
        /// </summary>
        [NCReportField(Include = true,Formula= @" {TA}.SumQty + {TA}.Committed + {TA}.Allocated - {TA}.RMA ")]
        [NCCalculatedField(@" tblItemAvailable.SumQty + tblItemAvailable.Committed + tblItemAvailable.Allocated - tblItemAvailable.RMA")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Owned { get; set; }

        /// <summary>
        /// Also subtracts InTransit and adds Unavail with no preference test; the Owned example
        /// plus InTransit 3 and Unavail 0 gives 10.
        /// </summary>
        [NCReportField(Include = true,Formula= @"{TA}.SumQty  +  {TA}.Committed + {TA}.Allocated - {TA}.RMA - {TA}.InTransit + {TA}.Unavail ")]
        [NCCalculatedField(" tblItemAvailable.SumQty  +  tblItemAvailable.Committed + tblItemAvailable.Allocated - tblItemAvailable.RMA - tblItemAvailable.InTransit + tblItemAvailable.Unavail ")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal OnHand { get; set; }

        /// <summary>
        /// Both deductions are made whatever the preferences say, and Allocated is not added.
        /// </summary>
        [NCCalculatedField(@"CASE WHEN tblBin_BinID.IsAvailable = 0 OR tblLocations_LocID_BinRef.LocAvailable = 0 THEN 0 ELSE tblItemAvailable.SumQty  +  tblItemAvailable.Committed - tblItemAvailable.RMA - tblItemAvailable.InTransit END   ")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Shippable { get; set; }


        /// <summary>
        /// Same deduction as Available but with no bin or location test and no Unavail.
        /// </summary>
        [NCCalculatedField(@" tblItemAvailable.SumQty - CASE WHEN {!PREF:RMA_In_Avail:1} = 0 THEN tblItemAvailable.RMA ELSE  0 END - CASE WHEN {!PREF:InTran_In_Avail:1} = 0 THEN tblItemAvailable.InTransit ELSE  0 END ")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal AvailableAndUnavailable { get; set; }

        /// <summary>
        /// The complement of Available's CASE: 0 when both bin and location are available,
        /// otherwise the preference-adjusted SumQty.
        /// </summary>
        [NCCalculatedField(@" CASE WHEN tblBin_BinID.IsAvailable = 1 AND tblLocations_LocID_BinRef.LocAvailable = 1 THEN 0 ELSE tblItemAvailable.SumQty - CASE WHEN {!PREF:RMA_In_Avail:1} = 0 THEN tblItemAvailable.RMA ELSE  0 END - CASE WHEN {!PREF:InTran_In_Avail:1} = 0 THEN tblItemAvailable.InTransit ELSE  0 END END")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal Unavailable { get; set; }

        [NCCalculatedField(@" CASE WHEN tblBin_BinID.IsAvailable = 0 OR tblLocations_LocID_BinRef.LocAvailable = 0 THEN 0 ELSE 1 END ")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Computed in memory only; true only when every movement figure is zero, so PendingReturn
        /// 1 alone gives false.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public bool CanDelete
        {
            get
            {
                return ((NetMovement == 0)&&
                        (Allocated== 0)&&
                        (Committed == 0)&&
                        (InTransit == 0)&&
                        (Allocated == 0)&&
                        (PendingReturn == 0)&&
                        (InProduction == 0));
            }
        }

        /// <summary>
        /// Carries the figure the Available and OnHand formulas add as tblItemAvailable.Unavail.
        /// </summary>
        [NCExcludeFromLayout]
        [NCReportField(Include = false)]
        public decimal Unavail { get; set; }

        /// <summary>
        /// Each false flag subtracts its figure into temp. Example: NetMovement 10, PendingReturn
        /// 2, InTransit 3, Committed 1, Allocated 4, rmaInAvail false and transitInAvail true give
        /// temp -2.
        /// </summary>
        internal void ComputeDeterminedQuantity(bool rmaInAvail, bool transitInAvail)
        {
            decimal temp = 0;
            if (!rmaInAvail)
            {
                temp -= PendingReturn;
            }
            if (!transitInAvail)
            {
                temp -= InTransit;
            }

            // An unavailable row moves the adjusted quantity into Unavailable (8 in the example)
            // and zeroes Available and Shippable.
            if (!IsAvailable)
            {
                Available = 0;
                Unavailable = NetMovement + temp;
                Shippable = 0;
            }
            else
            {
                // Shippable always subtracts both InTransit and PendingReturn: 10 + 1 - 3 - 2 = 6,
                // with Available 8.
                Shippable = NetMovement + Committed - InTransit - PendingReturn;
                Unavailable = 0;
                Available = NetMovement + temp;
            }
            // Neither depends on availability or the flags: the example gives OnHand 10 and Owned
            // 13.
            OnHand = NetMovement + Allocated + Committed - InTransit - PendingReturn;
            Owned = NetMovement + Committed + Allocated - PendingReturn;
        }

    }
}
