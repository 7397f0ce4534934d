using System.ComponentModel.DataAnnotations;

namespace FenneNix.Master
{
	// Keytype = 911
	// Add this to SyncQueue.cs GetCompleteQueueForCurrentCompany()
	// If need Prefs, add also to GetPreferences()

	public enum AppEnum
	{
		/// <summary>
		/// Declaration order is not value order. The numbers are fixed identifiers, and no member
		/// uses 1.
		/// </summary>
		Bigcommerce = 5,
		Yahoo = 9,
		WooCommerce = 7,
		Volusion = 8,
		ThreeDCart = 4,
		Shopify = 6,
		Magento = 2,
		ShipStation = 3,
		QBD = 10,
		QBO = 11,
		Xero = 12,
		Import = 13,
		ROA = 14,
		AOM = 15,
		RESTApi = 16,
	}
}
