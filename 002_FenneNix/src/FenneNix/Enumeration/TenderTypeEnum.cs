/*
 * Payment tender kinds: CreditCard as 1 and CashCheck as 2, each with a Display resource.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum TenderTypeEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		CreditCard = 1,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		CashCheck = 2
	}
}
