namespace FenneNix
{
    /// <summary>
    /// None is 0, so an unset placement reads as None.
    /// </summary>
    public enum LinkInfoPlacementEnum
    {
        /// <summary>
        /// The LinkInfo is used for a none UI objects
        /// </summary>
        None = 0,
        /// <summary>
        /// The LinkInfo is used for RowLink on the ConfiguredList
        /// </summary>
        RowLink = 1,
        /// <summary>
        /// The LinkInfo is used for a CheckBoxActions on the ConfiguredList
        /// </summary>
        CheckBoxActions = 2,
        /// <summary>
        /// The LinkInfo is used for a RowActions on the ConfiguredList
        /// </summary>
        RowActions = 3,
        /// <summary>
        /// The LinkInfo is used for a QuickLinks items on the Editor and Details
        /// </summary>
        QuickLinks = 4,
        /// <summary>
        /// The LinkInfo is used for a ListButtonContainer on the Editor and Details
        /// </summary>
        ListButtonContainer = 5,
        /// <summary>
		/// The LinkInfo is used for a RowImage on the ConfiguredList (Report mode)
		/// </summary>
		RowImage = 6,
        /// <summary>
        /// The members from DoNotUse to Inline have no summaries. Their values 7 to 11 continue
        /// after RowImage.
        /// </summary>
        DoNotUse = 7,
        Only = 8,
        Both = 9,
        LeftNav = 10,
        Inline = 11
    }
}
