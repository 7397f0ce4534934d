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

        /// <summary>The property of the record whose value the barcode encodes.</summary>
        public string PropertyName { get; set; }

        /// <summary>The barcode kind JsBarcode draws, "1" (CODE128) to "16" (codabar) (TemplateProcessorModel.BuilBarcodeForNotDetail).</summary>
        public string Symbology { get; set; }
    }
}
