/*
 * Applies one edited barcode setting from a form preview to the container's FormBarcode and
 * returns what the preview needs next. The current value of the named property, read by
 * reflection, picks the branch by its type. A bool sets visibility, a SizeEnum sets the size and
 * returns JSON bar dimensions, and any other type sets placement. The visibility and placement
 * branches return the CSS string. A #barcode_id rule is appended only when the incoming CSS
 * already contains that selector.
 */
using System;
using System.Linq;
using FenneNix;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        public string EditFormBarcode(string propertyName, FormContainer container, string css,dynamic value)
        {
            // If propertyName is not a public property of FormBarcode, GetProperty returns null
            // and the GetValue call throws.
            var currentValue = container.FormBarcode.GetType().GetProperty(propertyName).GetValue(container.FormBarcode);
            if (currentValue is bool)
            {
                container.FormBarcode.IsVisibleBarCode = Convert.ToBoolean(value);
                if(container.FormBarcode.IsVisibleBarCode)
                {
                    if(css.Contains("#barcode_id"))
                        css += "#barcode_id{display: initial}";
                }
                else
                {
                    if (css.Contains("#barcode_id"))
                        css += "#barcode_id{display: none}";
                }
            }
            else if (currentValue is SizeEnum)
            {
                container.FormBarcode.BCSize = DataServiceHelper.GetFormLogoSizeEnum(Convert.ToInt32(value));

                // A size outside these three cases leaves the switch, and the unchanged css is
                // returned instead of JSON.
                switch (container.FormBarcode.BCSize)
                {
                    case SizeEnum.Small:
                        return JsonHelper.ToJSON(new  { Width = "1", Height = "30" });
                    case SizeEnum.Medium:
                        return JsonHelper.ToJSON(new  { Width = "1.3", Height = "60" });
                    case SizeEnum.Large:
                        return JsonHelper.ToJSON(new  { Width = "1.7", Height = "90" });

                }
            }
            else
            {
                container.FormBarcode.BCPlacement = DataServiceHelper.GetFormLogoPositionEnum(Convert.ToInt32(value));
                switch (container.FormBarcode.BCPlacement)
                {
                    case PositionEnum.Left:
                    case PositionEnum.Right:

                        // Left pins the barcode to the left edge, and Right moves it to 80% of the
                        // container width.
                        if (container.FormBarcode.BCPlacement == PositionEnum.Left)
                        {
                            if(css.Contains("#barcode_id"))
                                css += "#barcode_id{left: 0}";
                        }
                        else
                        {
                            if(css.Contains("#barcode_id"))
                                css += "#barcode_id{left: 80%}";
                        }
                        break;
                    case PositionEnum.Center:
                        if(css.Contains("#barcode_id"))
                            css += "#barcode_id{left :35%}";
                        break;
                }
            }
            // Reached by the visibility and placement branches, and by a size with no matching
            // case.
            return css;
        }
    }
}
