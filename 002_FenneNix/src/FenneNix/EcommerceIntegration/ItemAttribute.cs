/*
 * A name and value pair attached to an item, with an IsPickList flag.
 */
namespace FenneNix.EcommerceIntegration
{
    public class ItemAttribute
    {
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
        public bool IsPickList { get; set; }
    }
}
