namespace FenneNix
{
	public enum TagEnum
	{
		label = 0,
		h1 = 1,
		h2 = 2,
		h3 = 3,
		h4 = 4
	};
}
