using FenneNix;

namespace ELVODEX
{
    /// <summary>The logo image placed on a form or label layout (display unit type Image).</summary>
    public class DisplayImage : DisplayUnit
    {
        public DisplayImage()
        {
            Type = DisplayUnitTypeEnum.Image;
        }
    }

    /// <summary>A barcode placed on a label layout (display unit type Barcode).</summary>
    public class DisplayBarCode : DisplayUnit
    {
        public DisplayBarCode()
        {
            Type = DisplayUnitTypeEnum.Barcode;
        }
    }
}
