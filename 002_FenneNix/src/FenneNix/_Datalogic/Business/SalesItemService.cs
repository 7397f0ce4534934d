/*
 * A sellable item that carries its pricing context (customer, currency, exchange rate, location)
 * beside its stored columns. The constructors store that context and then call SetDefaults.
 * SetDefaults sets Quantity, whose setter can call PriceLevelHelper.GetPrice to refresh Price.
 * Setting Quantity therefore reprices the item for the customer, using the sale unit factor and
 * the current exchange settings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// A bit of a stand-in for items... we have four types of Item entity
    /// One of them is ItemForSale, and is forms the base for regular items, standard charge items, group items and kit items
    /// </summary>
    public class RegularItemForSale : Item
    {
        /// <summary>
        /// The context fields are assigned before SetDefaults, so any repricing triggered by its
        /// Quantity assignment sees this customer and currency. PreventUomConversion is set
        /// afterwards and takes no part in that first pricing.
        /// </summary>
        public RegularItemForSale(SessionInfo session, int customerId, decimal exchRate = decimal.One, int currencyId = 0, 
            int locationId = 0, bool preventUomConversion = false)
            : base(session)
        {
            CustomerId = customerId;
            ExchangeRate = exchRate;
            CurrencyId = currencyId;
            LocationId = locationId;

            SetDefaults();
            PreventUomConversion = preventUomConversion;
        }

        /// <summary>
        /// Here the context fields stay at zero, so SetDefaults raises ExchangeRate to one.
        /// CustomerId 0 also keeps the Quantity setter from pricing.
        /// </summary>
        public RegularItemForSale()
        {
            SetDefaults();
        }

		[NCColumn(Name = "MftgPartNumber")]
        public string ManufacturerPartNo { get; set; }

        [NCJoinField(TableName = "Class", ForeignKey = "DefaultClassId", PrimaryKey = "NCClassID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "SalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef SalesTaxCodeRef { get; set; }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "SaleUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
        public EntityRef SaleUomRef { get; set; }

        //the saleuomID is the inventory UOM and the saleuom factor is the
        //conversion rate for UOMs for transactions.  We should consider renaming the saleuom to UOM or someone will map it incorrectly.
        [NCColumn(Name = "SaleFactor")]
        public decimal? SaleUomConversionRate { get; set; }

		[NCColumn(Name = "PurchaseCost")]
		public decimal StdCost { get; set; }

        [NCColumn(Name = "AverageCost")]
        public decimal AvgCost { get; set; }

        [NCColumn(Name = "Price")]
        public decimal StdPrice { get; set; }

        [NCExcludeFromLoad]
        public string CustomerPartNo { get; set; }

        [NCExcludeFromLoad]
        public bool PreventUomConversion { get; set; }

		/// <summary>
		/// Filled by the Quantity setter when repricing happens. Otherwise it keeps whatever was
		/// set or loaded.
		/// </summary>
		public decimal Price { get; set; }

        private decimal _quantity;
        [NCExcludeFromLoad]
        public decimal Quantity
        {
            get { return _quantity; }
            // Repricing needs IsLoaded to be true and a nonzero CustomerId. The quantity goes
            // through GetSaveQty with SaleUomConversionRate, or 1 when that is null, and the same
            // rate is passed as convRate. Each qualifying set runs a database query.
            set {
                _quantity = value;
                if (IsLoaded)
                {
                    PriceLevelHelper priceHelper = new PriceLevelHelper(AppSession);
                    if (CustomerId != 0)
                    {
                        this.Price = priceHelper.GetPrice(this.Id, ConversionsHelper.GetSaveQty(this.SaleUomConversionRate.HasValue ? this.SaleUomConversionRate.Value : decimal.One, _quantity), CustomerId, this.SaleUomConversionRate.HasValue ? this.SaleUomConversionRate.Value : decimal.One, this.CurrencyId, this.ExchangeRate);
                    }
                }
            }
        }

        [NCExcludeFromLoad]
        public int CurrencyId { get; set; }

        [NCExcludeFromLoad]
        public int CustomerId { get; set; }

        [NCExcludeFromLoad]
        public decimal ExchangeRate { get; set; }

        [NCExcludeFromLoad]
        public int LocationId { get; set; }

        [NCExcludeFromLoad]
        public int DefaultBinId { get; set; }

        public decimal Weight { get; set; }

        [NCColumn(Name="HasLotSer")]
        public bool TrackLotOrSerial { get; set; }

        /// <summary>
        /// SaleUomConversionRate 1 and an empty sales tax reference give a fresh item usable
        /// values. ExchangeRate is only changed when it is zero, so one passed to the constructor
        /// survives. Quantity is set last, through its setter, so repricing, when it happens, uses
        /// these values.
        /// </summary>
        private void SetDefaults()
        {
            SaleUomConversionRate = 1;
			SalesTaxCodeRef = new EntityRef();
            if(ExchangeRate==decimal.Zero)
            ExchangeRate = decimal.One;
            Quantity = decimal.One;
        }
    }
}
