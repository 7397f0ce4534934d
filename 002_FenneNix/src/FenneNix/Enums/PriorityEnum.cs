/*
 * Priorities in rising order, Low 0 to Critical 3, so numeric comparison ranks them.
 */
namespace FenneNix
{
    public enum PriorityEnum
    {
        Low = 0,
        Normal = 1,
        High = 2,
        Critical = 3
    }
}
