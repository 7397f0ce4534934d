/*
 * Item variant whose NC attributes map it to purchase-side columns and a left join to the
 * unit-of-measure table. It adds location, default bin and quantity fields that are excluded from
 * load. Both constructors set the use conversion rate and quantity to 1.
 */
namespace FenneNix
{
    public class ItemForUse : Item
    {
        private decimal _quantity;

        /// <summary>
        /// LocationId is assigned after SetDefaults. When no location is passed, it stays 0.
        /// </summary>
        public ItemForUse(SessionInfo session, int locationId = 0)
            : base(session)
        {
            SetDefaults();
            LocationId = locationId;
        }

        public ItemForUse()
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            UseUomConversionRate = 1;
            Quantity = 1;
        }

        [NCColumn(Name = "MftgPartNumber")]
        public string ManufacturerPartNo { get; set; }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "UseUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
        public EntityRef UseUomRef { get; set; }

        [NCColumn(Name = "UseFactor")]
        public decimal? UseUomConversionRate { get; set; }

        /// <summary>
        /// Overrides Description only to attach the PurchaseDesc column mapping. Reads and writes
        /// go straight to the base property.
        /// </summary>
        [NCColumn(Name = "PurchaseDesc")]
        public override string Description
        {
            get { return base.Description; }
            set { base.Description = value; }
        }

        [NCColumn(Name = "PurchaseCost")]
        public decimal Cost { get; set; }

        [NCColumn(Name = "HasLotSer")]
        public bool TrackLotOrSerial { get; set; }

        [NCExcludeFromLoad]
        public int LocationId { get; set; }

        [NCExcludeFromLoad]
        public int DefaultBinId { get; set; }

        [NCExcludeFromLoad]
        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }
    }
}
