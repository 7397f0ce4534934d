using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using FenneNix;

namespace ELVODEX
{
    public partial class TemplateProcessorModel
    {
        /// <summary>The records a template prints, by name ("User", "Company", "Contact", the record type's name).</summary>
        public Dictionary<string, object> Objects { get; set; }

        /// <summary>The saved form or e-mail template being processed (loaded by the constructor).</summary>
        public SavedTemplateBase Template { get; set; }

        /// <summary>How many labels GenerateLabel lays out.</summary>
        private int times_to_repeat;

        /// <summary>How often each label repeats: the number held by the template's "property to repeat" on the printed record
        /// (rounded up; 1 when the property is empty or not a number).</summary>
        private int QtyFromDefinedPropToRepeat(string propertyToRepeat, TemplateProcessorModel model, LabelEditModel labelmodel)
        {
            object record;
            if (string.IsNullOrEmpty(propertyToRepeat) || model.Objects == null
                || !model.Objects.TryGetValue(labelmodel.LabelTemplate.RecordType.ToString(), out record))
                return 1;
            decimal qty;
            string value = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(record, propertyToRepeat, null, false), CultureInfo.InvariantCulture);
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out qty) && qty >= 1 ? (int)Math.Ceiling(qty) : 1;
        }

        /// <summary>Adds the JsBarcode calls that draw each barcode of the labels into its canvases (one list of canvas ids per barcode unit).</summary>
        private void GenerateBarcodeForLabel(TemplateProcessorModel model, LabelEditModel labelmodel, XElement body, List<KeyValuePair<object, List<string>>> barcodes)
        {
            foreach (KeyValuePair<object, List<string>> barcode in barcodes)
                BuilBarcodeForNotDetail(model, labelmodel, body, barcode.Key, barcode.Value);
        }
    }
}
