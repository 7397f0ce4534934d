/*
 * Payment arrangements for terms, numbered 1 to 7, with Undefined last at 7.
 */
namespace FenneNix
{
	public enum TermPayTypeEnum
	{
		AccountsRec = 1,
		PaidInFullUponOrdering = 2,
		ManualPayments = 3,
		PaidInFullUponShipping = 4,
		PaymentUponOrderingPaidInFullUponShipping = 5,
		COD = 6,
		Undefined = 7
	}
}
