namespace FenneNix
{
	public enum StyleTypeEnum
	{
		SingleItem = 1,
		MultipleItem = 2
	}
}
