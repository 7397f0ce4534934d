/*
 * Send choices; Both is 3, the sum of Print (1) and Email (2).
 */
namespace FenneNix
{
	public enum SendMethodEnum
	{
		None = 0,
		Print = 1,
		Email = 2,
		Both = 3,
		System = 4
	}
}
