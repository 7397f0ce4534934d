/*
 * Has only two distinct values: Multiply and VariationWithOwnSKU equal MultipleItem, and
 * VariationWithItemSku equals SingleItem.
 */
namespace FenneNix
{
	public enum StyleTypeEnum
	{
		SingleItem = 1,
		MultipleItem = 2,
		Multiply = MultipleItem,
		VariationWithItemSku = SingleItem,
		VariationWithOwnSKU = MultipleItem
	}
}
