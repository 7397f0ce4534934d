/*
 * Four increment preferences valued 0 to 3, with All as the default 0.
 */
namespace FenneNix
{
    public enum GetAvailableIncrementPrefEnum
    {
        All = 0,
        One = 1,
        OrderedOrOne = 2,
        OrderedOrAll = 3
    }
}
