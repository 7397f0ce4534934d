/*
 * Struct holding only a fill bin count, which is zero by default.
 */
namespace FenneNix
{
	public struct TransferEdit
	{
		public int FillBinCount;
	}
}
