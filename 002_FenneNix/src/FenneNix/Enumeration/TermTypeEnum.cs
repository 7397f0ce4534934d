/*
 * Term kinds: Standard as 1 and DateDriven as 2, so zero matches neither.
 */
namespace FenneNix
{
	public enum TermTypeEnum
	{
		Standard = 1,
		DateDriven = 2
	}
}
