/*
 * Fill state: None 0, Partial 1, All 2; None is the default.
 */
namespace FenneNix
{
    public enum FilledStatusEnum
    {
        None = 0,
        Partial = 1,
        All = 2
    }
}
