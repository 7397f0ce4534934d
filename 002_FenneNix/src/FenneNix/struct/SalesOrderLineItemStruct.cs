/*
 * Mutable struct of public fields copied on assignment, so setting a field on a copy leaves the
 * original unchanged.
 */
namespace FenneNix
{
	public struct SalesOrderLineItemStruct
	{
		public bool UomSetEnabled;
		public EntityRef CurrencyRef;
		public decimal _exchangeRate;
		public EntityRef CustomerRef;
	}
}
