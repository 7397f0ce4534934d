/*
 * Tag and formatting kinds numbered 0 to 14; label, at 0, is the default value.
 */
namespace FenneNix
{
	public enum TagEnum
	{
		label = 0,
		h1 = 1,
		h2 = 2,
		h3 = 3,
		h4 = 4,
		Account = 5,
		Address = 6,
		Bold = 7,
		InBrackets = 8,
		InParenthesis = 9,
		Name = 10,
		Omit = 11,
		PhysicalAddress = 12,
		TR = 13,
		strong = 14
	};
}
