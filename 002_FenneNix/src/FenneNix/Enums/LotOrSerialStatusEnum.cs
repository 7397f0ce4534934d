/*
 * Lot or serial status: New 0, Existing 1, Duplicate 2.
 */
namespace FenneNix
{
    public enum LotOrSerialStatusEnum
    {
        New = 0,
        Existing = 1,
        Duplicate = 2
    }
}
