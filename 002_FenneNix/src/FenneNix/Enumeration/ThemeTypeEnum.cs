/*
 * Theme choices: NoStyle as 1 and Modern as 2, so zero matches neither.
 */
namespace FenneNix
{
	public enum ThemeTypeEnum
	{
		NoStyle = 1,
		Modern = 2
	}
}
