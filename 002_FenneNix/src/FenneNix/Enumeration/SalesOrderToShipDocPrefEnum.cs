/*
 * Choices for placing sales orders on shipping documents, with AddToSameCustomerLocation at 0.
 */
namespace FenneNix
{
	public enum SalesOrderToShipDocPrefEnum
	{
		AddToSameCustomerLocation = 0,
		AllwaysNew = 1,
		AddToSameOrder = 2,
		AskPreference = 3
	}
}
