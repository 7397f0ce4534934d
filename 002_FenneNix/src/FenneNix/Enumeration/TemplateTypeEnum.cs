namespace FenneNix
{
	public enum TemplateTypeEnum
	{
		Email = 0,
		Form = 1,
		Label = 2
	}
}
