/*
 * Storage lifetime levels from None at 0 to Permanent at 3.
 */
namespace FenneNix
{
	public enum StorageLifecycleEnum
	{
		None = 0,
		Immediate = 1,
		Intermediate = 2,
		Permanent = 3
	}
}
