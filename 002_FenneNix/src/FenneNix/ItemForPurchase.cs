using FenneNix.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix {
	public class ItemForPurchase : Item {
		///<summary>
		/// Reference to the purchase (vendor) UOM
		///</summary>
		[NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "PurchasesUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left)]
		public EntityRef PurchaseUomRef { get; set; }

		///<summary>
		/// Conversion rate from vendor UOM to base UOM
		///</summary>
		[NCColumn(Name = "PurchaseFactor")]
		public decimal? PurchaseUomConversionRate { get; set; }

		///<summary>
		/// The description of the item for the vendor
		///</summary>
		[NCColumn(Name = "PurchaseDesc")]
		public override string Description { get => base.Description; set => base.Description = value; }

		///<summary>
		/// The cost of the item in the vendor UOM
		///</summary>
		[NCColumn(Name = "PurchaseCost")]
		public decimal Cost { get; set; }

		private decimal _quantity;

		public ItemForPurchase(SessionInfo session, int vendorId, decimal exchRate = 1.0M, int locationId = 0, decimal qty = 1.0M) : base(session) {
			VendorId = vendorId;
			ExchangeRate = exchRate;
			LocationId = locationId;
			Quantity = qty;
		}

		public ItemForPurchase() {
			SetDefaults();
		}

		///<summary>
		/// Default the UOM conversion to 1, exchange rate to 1 when unset, quantity to 1
		///</summary>
		private void SetDefaults() {
			int one = 1;
			PurchaseUomConversionRate = one;
			if (ExchangeRate == decimal.Zero) {
				ExchangeRate = decimal.One;
			}
			Quantity = decimal.One;
		}

		#region // Derived fields

		///<summary>
		/// The vendor part number
		///</summary>
		[NCExcludeFromLoad]
		public string VendorPartNo { get; set; }

		///<summary>
		/// Reference to the vendor
		///</summary>
		[NCJoinField(TableName = "Vendor", ForeignKey = "PrefVendorRef", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
		public virtual EntityRef PrefVendorRef { get; set; }

		///<summary>
		/// Manufacturer part number
		///</summary>
		[NCColumn(Name = "MftgPartNumber")]
		public string ManufacturerPartNo { get; set; }

		///<summary>
		/// The vendor or manufacturer UPC
		///</summary>
		public string UPC { get; set; }

		///<summary>
		/// Default to track lot or serial
		///</summary>
		[NCColumn(Name = "HasLotSer")]
		public bool TrackLotOrSerial { get; set; }

		///<summary>
		/// Location this item will be stocked
		///</summary>
		[NCExcludeFromLoad]
		public int LocationId { get; set; }

		///<summary>
		/// Default storage bin — for serial numbered
		///</summary>
		[NCExcludeFromLoad]
		public int DefaultBinId { get; set; }

		///<summary>
		/// The class defaulted when this item is found
		///</summary>
		[NCJoinField(TableName = "Class", ForeignKey = "DefaultClassId", PrimaryKey = "NCClassID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
		public EntityRef ClassRef { get; set; }

		///<summary>
		///  The quantity to reorder/purchase
		///</summary>
		[NCExcludeFromLoad]
		public decimal Quantity {
			get { return _quantity; }
			set {
				_quantity = value;
			}
		}

		///<summary>
		/// The exchange rate in force with the currency
		///</summary>
		[NCExcludeFromLoad]
		public decimal ExchangeRate { get; set; }

		///<summary>
		/// The vendor ID so prices etc can be set
		///</summary>
		[NCExcludeFromLoad]
		public int VendorId { get; set; }
		#endregion
	}

	public class ItemForPurchaseService : DataServiceAttributes<ItemForPurchase> {
		public ItemForPurchaseService(SessionInfo session) : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.ItemBuyOrSell, true) { }

	}

}
