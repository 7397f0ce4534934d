/*
 * Template body formats: Text as 0, which is the default, and Html as 1.
 */
namespace FenneNix
{
	public enum TemplateFormatTypeEmun
	{
		Text = 0,
		Html = 1
	}
}
