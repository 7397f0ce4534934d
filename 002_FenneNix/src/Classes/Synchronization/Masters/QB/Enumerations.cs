namespace FenneNix.Synchronization
{
	public enum ItemSync
	{
		SyncInventory = 1,
		DoNotSyncInventory = 0
	}

	public enum ReceiverSyncPrefEnum
	{
		Bill = 0,
		ItemReceipt = 1
	}

	public enum PostAdjustment
	{
		Adjustment = 0,
		InternalBill = 1,
		InternalCheck = 2
	}

	public enum InvoiceNoPrefEnum
	{
		System = 0,
		DocNo = 1,
		CustomerPO = 2,
		SONo = 3
	}

	/// <summary>
	/// Members are not declared in numeric order: Currency (580) sorts before VendorType (590) and
	/// Vendor (600). Where steps are ordered by value, that value, not the declaration position,
	/// decides which runs first. The gaps leave room for new steps.
	/// </summary>
	public enum RunOrderEnum
	{           // Keytype = 910
		Preferences = 10,   // was 110
		Host = 20,          // was 140
		Company = 100,      // was 120
		StandardTerm = 200, // was 150
		DateDrivenTerm = 205,  // was 180
		SalesTaxCode = 220, // was 300
		PaymentMethod = 230,// was 160
		ShipMethod = 400,   // was 130
		Class = 500,        // was 210
		VendorType = 590,   // was 410
		Vendor = 600,       // was 510
		Currency = 580,      // was 190
		Account = 800,      // was 220
		InventoryItem = 900,    // was 510
		NonInventoryItem = 910, // was 520
		ServiceItem = 920,   // was 530
		OtherCharge = 930,  // was 540
		InventoryAssembly = 935, // was 545
		Discount = 940,      // was 550
		ItemSalesTax = 950,  // was 560
		SalesTaxGroup = 990, // was 310
		PriceLevel = 1850,   // was 170
		CustomerType = 1900, // was 570
		Employee = 2010,     // was 340
		OtherName = 2020,    // was 350
		SalesRep = 2030,    // was 215
		Customer = 2040,     // was 610
		DeletedEntities = 5000, // was 220
		OpenPOs = 5010,     // was 610
		OpenSOs = 5020
	}
}
