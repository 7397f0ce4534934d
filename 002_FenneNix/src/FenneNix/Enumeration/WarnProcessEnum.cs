/*
 * Three levels from SaveWithOutProcessing at 0 to BlockSaving at 2.
 */
namespace FenneNix
{
	public enum WarnProcessEnum
	{
		SaveWithOutProcessing = 0,
		WarnIfNotProcessed = 1,
		BlockSaving = 2
	}
}
