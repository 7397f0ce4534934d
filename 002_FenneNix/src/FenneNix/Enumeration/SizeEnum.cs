/*
 * Three sizes whose values are 60, 80 and 130 rather than 0, 1 and 2.
 */
namespace FenneNix
{
	public enum SizeEnum
	{
		Small = 60,
		Medium = 80,
		Large = 130
	}
}
