/*
 * Template purposes numbered 0 to 3, with Email as the default value.
 */
namespace FenneNix
{
	public enum TemplateTypeEnum
	{
		Email = 0,
		Form = 1,
		Notification = 2,
		label = 3
	}
}
