using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix {
public partial class FillLineItem : LineItem {

	/// <summary>
	/// Returns how much of this line's quantity the stock on hand cannot cover, or 0 if negative
	/// inventory is allowed.
	/// </summary>
	internal decimal VerifyQuantity(SessionInfo session, IDoc doc, dynamic fb, decimal prevQty, string prevLotSer, int prevBinid, DBConn db = null, int qtyTypeOverride = -1) {


		//PERFORM QUANTITY CHECK
		CompanyPrefService prefsvc = new CompanyPrefService(session);
		if (prefsvc.GetPrefValue("AllowNegInv", typeof(Boolean), false)) {
			return 0;
		}

		decimal retqty = 0;


		//check inventory
		InventoryService svc = new InventoryService(session);
		svc.DB = db;
		string lot = "";

		if (fb is FillBin) {
			if (prevBinid != 0 && fb.BinRef.Id != prevBinid) {
				//different bin selected, so previous quantity no longer applies
				prevQty = 0;
			}

		} else {
			lot = fb.LotOrSerialNo;
			if ((!string.IsNullOrEmpty(prevLotSer) && (prevLotSer != fb.LotOrSerialNo)) || (prevBinid != 0 && fb.BinRef.Id != prevBinid)) {
				//different lot/sisno selected, so previous quantity no longer applies
				prevQty = 0;
			}
		}
		BinService binsvc = new BinService(session); binsvc.DB = db;
		var bin = binsvc.Load(fb.BinRef.Id);
		// Overwrites the caller's location with the bin's own.
		fb.LocationRef = bin.LocationRef;

		decimal newQty = fb.Quantity;
		
		if (doc is Adjustment) {
			//to correct for the way adjustments post.
			newQty = Math.Abs(fb.Quantity);
		}

		// The cutoff is midnight after the document date, so the whole document day counts.
		List<Inventory> invs = GetInventory(session, db, doc.TranType, ItemRef.Id, fb.LocationRef.Id, fb.BinRef.Id, lot, doc.Date.Date.AddDays(1).Date); 
		if (invs.Count == 0 && prevQty == 0 && newQty > 0) {
			retqty = newQty;

		} else {
			Inventory inv = invs.FirstOrDefault();
			decimal invQty = 0;
			decimal infDocQty = 0;
			if (inv != null) {
				invQty = GetInventoryQuantity(doc, inv, session, qtyTypeOverride);
			}
			// Example: 5 in stock plus 3 held by this line's previous quantity gives 8; asking for
			// 10 returns 2.
			infDocQty = invQty + prevQty;   //already taking into account everything else.. but not this line!
			if (newQty > infDocQty) {
				retqty = newQty - infDocQty;
			}
		}
		return retqty;
	}
}
}
