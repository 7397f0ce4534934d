namespace FenneNix
{
    /// <summary>
    /// Values start at 1, so 0, a field's default, matches no operator.
    /// </summary>
    public enum FilterOpEnum
    {
        // Do not change any of these numbers! These numbers are database values!

        ncEqualTo = 1,
        ncGreaterThan = 2,
        ncLessThan = 3,
        ncGreaterThanOrEqualTo = 4,
        ncLessThanOrEqualTo = 5,
        ncNotEqualTo = 6,
        ncBetween = 7,
        ncIn = 8,
        ncNotIn = 9,
        ncIsNull = 10,
        ncNotIsNull = 11,
        ncLike = 12,
        ncNotLike = 13
    }
}
