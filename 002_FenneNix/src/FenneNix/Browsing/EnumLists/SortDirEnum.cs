/*
 * Sort directions, Asc as 1 and Desc as 2, so zero matches neither.
 */
namespace FenneNix
{
	public enum SortDirEnum
	{
		Asc = 1,
		Desc = 2
	}
}
