namespace FenneNix
{
	public enum StyleTypeEnum
	{
		SingleItem = 1,
		MultipleItem = 2,
		Multiply = 3,
		VariationWithItemSku = 4,
		VariationWithOwnSKU = 5
	}
}
