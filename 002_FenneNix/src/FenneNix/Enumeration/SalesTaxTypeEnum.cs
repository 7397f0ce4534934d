/*
 * Sales tax scopes spaced ten apart; None is 40, so zero matches no member.
 */
namespace FenneNix
{
	//Keytype = 910
	public enum SalesTaxTypeEnum
	{
		StateAndFed = 10,
		FedOnly = 20,
		StateOnly = 30,
		None = 40
	}
}
