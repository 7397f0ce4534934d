namespace FenneNix
{
    /// <summary>
    /// Inner is 0, so an unset join type is an inner join.
    /// </summary>
    public enum JoinTypeEnum
    {
        /// <summary>
        /// The default join if nothing has been specified.
        /// </summary>
        Inner = 0,
        /// <summary>
        /// Specifies a Left Outer where performance if not a concern.
        /// Use when an inner join would not provide the correct results
        /// </summary>
        Left = 1,
        /// <summary>
        /// Specifies a Right Outer where performance is not a concern.
        /// Use when an inner join would not provide the correct results.
        /// </summary>
        Right = 2,
        /// <summary>
        /// Cross has no summary. Its value 3 continues after Right.
        /// </summary>
        Cross = 3,
    }
}
