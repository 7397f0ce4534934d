using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        private List<KeyValuePair<object, List<string>>> BuildComponentsLabel(XElement body, dynamic obj, LabelEditModel labelmodel, TemplateProcessorModel model, int startLabel)
        {
            var comp = body.Descendants("div").Where(d => d.Attribute("class").Value == "label");
            var listItems = new List<KeyValuePair<object, List<string>>>();
            List<KeyValuePair<object, List<string>>> unionHelper = new List<KeyValuePair<object, List<string>>>();
            List<string> barCodeheightWidth = new List<string>();
            int qtyFromPropToRepeat = 1, qty = 1;
            dynamic lineItems = null;
            dynamic lineItemsDetails = null;

            if (labelmodel.LabelTemplate.RepeatBasedOnProp)
                qtyFromPropToRepeat = QtyFromDefinedPropToRepeat(labelmodel.LabelTemplate.PropertyToRepeat, model, labelmodel);

            if (labelmodel.LabelTemplate.IncludeLineItems)
            {
                //Just to see if exist line items
                lineItems = GetLineItems(labelmodel, model);
                qty = lineItems.Count;
                if (qty == 0)
                    qty = 1;
            }
            if (labelmodel.LabelTemplate.IncludeLineItemDetails)
                lineItemsDetails = GetLineItemsDetail(labelmodel, model, lineItems);


            for (var i = 0; i < qtyFromPropToRepeat; i++)
            {
                for (var j = 0; j < qty; j++)
                {
                    int currentCount = 1;
                    if ((lineItems != null))
                        currentCount = GetCurrentCount(lineItems[j]);

                    for (var k = 0; k < currentCount; k++)
                    {
                        foreach (dynamic disPlayObj in labelmodel.DisplayUnitsHtml)
                        {
                            List<string> classNameStyles = GenerateStyleLabel(disPlayObj.LabelDesign);
                            string styleClassClose = string.IsNullOrEmpty(classNameStyles.LastOrDefault()) ? "" : classNameStyles.LastOrDefault();
                            string styleClassOpen = string.IsNullOrEmpty(classNameStyles.FirstOrDefault()) ? "" : classNameStyles.FirstOrDefault();


                            if (disPlayObj is DisplayProperty)
                            {
                                dynamic singleRow = null;
                                if (lineItems != null && lineItems.Count > 0)
                                    singleRow = lineItems[j];

                                dynamic sizeHeaderRow = null;
                                if (lineItemsDetails != null && lineItemsDetails.Count > 0 && disPlayObj.LabelDesign.DetailType != null)
                                    sizeHeaderRow = lineItemsDetails[j];

                                string outputValue = GetValueProperty(labelmodel, disPlayObj, model, singleRow, sizeHeaderRow);

                                comp.ToList()[startLabel].Add(
                                    new XElement("div", new XAttribute("class", "label-text ui-widget-content"), new XAttribute("style", styleClassClose),
                                        new XElement("p", new XAttribute("style", styleClassOpen), outputValue)));
                            }
                            else if (disPlayObj is DisplayLabel)
                            {
                                XElement doc = comp.ToList()[startLabel];
                                object[] newRow = new object[]{
                                    new XAttribute("class", "label-text ui-widget-content"),
                                    new XAttribute("style", styleClassClose),
                                    new XElement("p", new XAttribute("style", styleClassOpen), disPlayObj.Caption)
                                };
                                doc.Add(new XElement("div", newRow));
                            }
                            else if (disPlayObj is DisplayBarCode)
                            {
                                // Barcode aqui
                                string barcodeId = GenerateBarcodeId(25);
                                barCodeheightWidth.Add(barcodeId);

                                
                                XElement barcodeControl = comp.ToList()[startLabel];
                                object[] newRow = new object[]
                                {
                                    new XAttribute("class", "label-text ui-widget-content"),
                                    new XAttribute("style", styleClassClose),
                                    new XElement("canvas",
                                        new XAttribute("id", barcodeId),
                                        new XAttribute("style", "width:" + disPlayObj.LabelDesign.Size.Width + "px;height:" + disPlayObj.LabelDesign.Size.Height + "px"),
                                        new XElement("span")
                                    )
                                };

                                barcodeControl.Add(new XElement("div", newRow));
                            }
                            else if (disPlayObj is DisplayImage)
                            {
                                XElement barcodeControl = comp.ToList()[startLabel];
                                
                                object[] newRow = new object[]{
                                    new XAttribute("class", "label-text ui-widget-content"),
                                    new XAttribute("style", styleClassClose),
                                    new XElement("img",
                                        new XAttribute("class", "editable_logo form_logo logo_displayprop"),
                                        new XAttribute("style", "width:" + disPlayObj.LabelDesign.Size.Width + "px;height:" + disPlayObj.LabelDesign.Size.Height + "px"),
                                        new XAttribute("src", UIHelper.GetLogoPath())
                                    )
                                };

                                barcodeControl.Add(new XElement("div", newRow));
                            }

                            if (disPlayObj is DisplayBarCode)
                            {
                                listItems.Add(new KeyValuePair<object, List<string>>(disPlayObj, barCodeheightWidth));
                                barCodeheightWidth = new List<string>();
                            }
                        }
                        startLabel = startLabel + 1;
                    }

                }
            }

            if (listItems != null && listItems.Count > 0)
            {
                foreach (var val in listItems)
                {
                    object existingKey = unionHelper.Where(key => ((dynamic)key.Key).PropertyName == ((dynamic)val.Key).PropertyName).FirstOrDefault().Key;
                    if (existingKey != null)
                    {
                        unionHelper.Where(key => ((dynamic)key.Key).PropertyName == ((dynamic)val.Key).PropertyName).FirstOrDefault().Value.Add(val.Value.FirstOrDefault());
                    }
                    else
                    {
                        unionHelper.Add(val);
                    }
                }
            }

            return unionHelper;
        }

    }
}
