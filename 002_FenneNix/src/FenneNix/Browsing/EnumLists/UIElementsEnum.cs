/*
 * Kinds of input control numbered 0 to 8, so Input, at 0, is the enum's default value.
 */
namespace FenneNix
{
	public enum UIElementsEnum
	{
		Input = 0,
		DropDown = 1,
		Checkbox = 2,
        TextArea = 3,
        DateTimePicker = 4,
        Number = 5,
        TextBoxAutoComplete = 6,
        TextBoxMaskedDecimal = 7,
        TimePicker = 8
    }
}
