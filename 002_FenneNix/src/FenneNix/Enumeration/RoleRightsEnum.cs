namespace FenneNix
{
	public enum RoleRightsEnum
	{
		View = 1,
		Create = 2,
		Edit = 4,
		PrintExport = 8,
		Delete = 16
	}
}
