namespace FenneNix
{
	public enum UIElementsEnum
	{
		Input = 0,
		DropDown = 1,
		Checkbox = 2,
        TextArea = 3
    }
}
