/*
 * Each right is a distinct power of two, so rights combine in one integer bitmask; for example,
 * View plus Edit is 1 | 4 = 5.
 */
namespace FenneNix
{
	public enum RoleRightsEnum
	{
		View = 1,
		Create = 2,
		Edit = 4,
		PrintExport = 8,
		Delete = 16,
		AccessCustomizations = 32,
		Attach = 64,
		Custom1 = 128,
		EditRowAdd = 256,
		MasterAdminPermission = 512,
		NoPrices = 1024,
		Restricted = 2048,
		RoleRight = 4096
	}
}
