/*
 * Shipping carrier choices numbered 1 to 4; zero matches no member.
 */
namespace FenneNix
{
	public enum ShippingCarrierType
	{
		AO_Fedex = 1,
		AO_UPS = 2,
		AO_USPS = 3,
		AO_CanadaPost = 4
	}
}
