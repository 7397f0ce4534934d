/*
 * Save variants numbered 0 to 10, with Normal at 0 as the default.
 */
namespace FenneNix
{
	public enum SaveModeEnum
	{
		Normal = 0,
		HeaderOnly = 1,
		Batch = 2,
		CloneOnly = 3,
		Insert = 4,
		NoTransactionAuditing = 5,
		SaveAs = 6,
		UpdateInventory = 7,
		UpdateOnly = 8,
		UseNewConnection = 9,
		SaveWithChildren = 10
	}
}
