namespace ELVODEX
{
    public partial class FormContainerPreviewModel
    {
        /// <summary>Values of DetailsOption.Type the preview sets itself; None (0) = no line item details section,
        /// which is what the saved container's "DetailsOption.Type != 0" check tests.</summary>
        public static class PrintingOptionType
        {
            public const int None = 0;
        }
    }
}
