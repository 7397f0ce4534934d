/*
 * Ways to link a style to an item, numbered 1 to 3.
 */
namespace FenneNix
{
	public enum StyleItemLinkOptionEnum
	{
		ExistingItem = 1,
		CreateNewItem = 2,
		ManuallyLinkItem = 3
	}
}
