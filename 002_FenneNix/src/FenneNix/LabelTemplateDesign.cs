/*
 * Holds the position, size, font and record type of an element placed on a label design.
 * Coordinates and dimensions are decimals.
 */
namespace FenneNix
{
    public class LabelTemplateDesign
    {
        public Point Position { get; set; }

        public LabelTemplateFont Font { get; set; }

        public RecordTypeEnum Type { get; set; }

        public Size Size { get; set; }

        /// <summary>
        /// This is nullable, so an element can exist without a line-item detail type.
        /// </summary>
        public DisplayDetailsLineItemsEnum? DetailType { get; set; }

    }

    public class Point
    {

        public decimal X { get; set; }

        public decimal Y { get; set; }

    }

    public class Size
    {

        public decimal Width { get; set; }

        public decimal Height { get; set; }
    }

    public class LabelTemplateFont
    {

        /// <summary>
        /// The font properties use lowercase names, and size and color are plain strings.
        /// </summary>
        public string font { get; set; }

        public string size { get; set; }

        public string color { get; set; }

        public bool underLine { get; set; }

        public bool bold { get; set; }

        public bool italic { get; set; }

    }
}
