namespace ELVODEX
{
    public partial class FormContainerPreviewModel
    {
        /// <summary>Values of DetailsOption.Type the preview sets itself; None (0) = no line item details section,
        /// which is what LoadDisplayContainersSections tests a saved container's DetailsOption.Type against.</summary>
        public static class PrintingOptionType
        {
            public const int None = 0;
        }
    }
}
