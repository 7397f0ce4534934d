/*
 * Holds shared maximum lengths for text fields on integration records, and the integer record type
 * codes for sales orders and shipping documents. Because these are const, their values are
 * compiled into each caller, so a changed value reaches a caller only after that caller is
 * rebuilt.
 */
namespace FenneNix.EcommerceIntegration
{
	public static class Constants
	{
		#region Constants
		public const int MaximumAddressLength = 41;
		public const int MaximumCompanyNameLength = 41;
		public const int MaximumTitleLength = 50;
		public const int MaximumCustomerPOLength = 25;
		public const int MaximumPhoneLength = 21;
		public const int MaximumStateLength = 21;
		public const int MaximumCityLength = 31;
		public const int MaximumCountryLength = 31;
		public const int MaximumEmailLength = 1023;
		public const int MaximumZipLength = 13;

		// SO, Shipdoc
		public const int SalesOrderTransactionType = (int)RecordTypeEnum.SalesOrder;
		/// <summary>
		/// Both codes are cast from RecordTypeEnum, so they keep whatever values that enum gives
		/// SalesOrder and ShipDoc.
		/// </summary>
		public const int ShipDocTransactionType = (int)RecordTypeEnum.ShipDoc;
		
		// SO, Shipdoc
		public const int MaximumContactLength = 41;
		public const int MaximumCustomerNameLength = 41;
		public const int MaximumFirstNameLength = 25;
		public const int MaximumLastNameLength = 25;
		public const int MaximumMemoLength = 4000;
		public const int MaximumInternalNotesLength = 4000;
		#endregion
	}
}
