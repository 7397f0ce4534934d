/*
 * Says how a contract item is billed: per user (1) or per tenant (2).
 */
namespace FenneNix.Master
{
	public enum ContractItemBillTypeEnum
	{
		PerUser = 1,
		PerTenant = 2
	}
}
