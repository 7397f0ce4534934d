/*
 * Subscription states, from Registered at 0 through Trial, Customer, Expired and Canceled.
 */
namespace FenneNix.Master
{
	public enum SubscriptionStatusEnum
	{
		Registered = 0,
		Trial = 1,
		Customer = 2,
		Expired = 3,
		Canceled = 4
	}
}
