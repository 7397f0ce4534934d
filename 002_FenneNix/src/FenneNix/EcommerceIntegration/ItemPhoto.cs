/*
 * A photo attached to an item: its name, file path and default flag.
 */
namespace FenneNix.EcommerceIntegration
{
    public class ItemPhoto
    {
        public string PhotoName { get; set; }
        public string FilePath { get; set; }
        public bool IsDefault { get; set; }
    }
}
