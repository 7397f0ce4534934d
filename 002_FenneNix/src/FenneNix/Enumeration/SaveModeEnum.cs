namespace FenneNix
{
	public enum SaveModeEnum
	{
		Normal = 0,
		HeaderOnly = 1,
		Batch = 2
	}
}
