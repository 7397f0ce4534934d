/*
 * Builds printable label sheets as XHTML and counts how many units a document line item stands
 * for. GenerateLabel writes the repetition count into the times_to_repeat field. It then adds one
 * absolutely sized wrapper per page to the body, fills each wrapper with a full grid of empty
 * label slots and returns whatever BuildComponentsLabel produces from that body. GetCurrentCount
 * picks its count by the runtime type of a dynamic line item, and it queries lot or serial records
 * through session-bound services when a line tracks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using System.Xml.Linq;
using System.Web.Configuration;
using System.Net.Mail;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        /// <summary>
        /// Produces the page markup first and then delegates to BuildComponentsLabel, passing
        /// startLabel through unchanged. The list it returns comes entirely from that call.
        /// </summary>
        private List<KeyValuePair<object, List<string>>> GenerateLabel(XElement body, LabelEditModel labelmodel, TemplateProcessorModel model, int startLabel)
        {

            // The repetition count is stored on the instance rather than in a local, so it stays
            // set after this method returns.
            times_to_repeat = GetRepetitions(labelmodel, model);
            // Any unit other than CM is treated as inches, and this suffix is appended to every
            // CSS length below.
            var label_uom = labelmodel.Container.UnitOfMeasurement == UnitOfMeasurementEnum.CM ? "cm" : "in";
            var leftmargin = labelmodel.Container.LeftMargin;
            var topmargin = labelmodel.Container.TopMargin;
            var LabelWidth = labelmodel.Container.LabelWidth;
            var LabelHeight = labelmodel.Container.LabelHeight;
            var Rows = labelmodel.Container.Rows;
            var Column = labelmodel.Container.Columns;
            var Horizontal = labelmodel.Container.HorizantalPitch;
            var Vertical = labelmodel.Container.VerticalPitch;
            short row = 0;
            short col = 0;
            short ipages = 1;
            decimal left = 0;
            decimal top = 0;

            short nooflabelsperpageheight;
            short nooflabelsperpagewidth;

            // Decides which grid dimension the outer loop walks. In either mode the slots still
            // cover Rows by Columns positions; only the order in which they are created changes.
            if (labelmodel.Container.ColumnDirection == ColumnDirectionEnum.DownThenAccross)
            {
                nooflabelsperpageheight = Rows;
                nooflabelsperpagewidth = Column;
            }
            else
            {
                nooflabelsperpageheight = Column;
                nooflabelsperpagewidth = Rows;
            }
            #region
            // Pages are rounded up, for example 7 repetitions on a 2 by 3 grid give ceil(7/6) = 2
            // pages. If Rows or Columns is zero, the decimal division throws
            // DivideByZeroException.
            var totalcnt = Convert.ToInt32(Math.Ceiling((decimal)times_to_repeat / (Rows * Column)));
            // With zero repetitions, one empty page is still produced.
            if (totalcnt == 0) { totalcnt = 1; }
            ipages = 0;            
            while (ipages<totalcnt)
            {
                decimal mLabelwidth = 0;
                decimal mLabelheight = 0;
                // Spans the grid edge to edge without a trailing pitch, for example 3 columns of
                // width 2 with pitch 0.5 give 2*2.5+2 = 7.
                mLabelwidth = (Column - 1) * (LabelWidth + Horizontal) + LabelWidth;
                 mLabelheight = (Rows - 1) * (LabelHeight + Vertical) + LabelHeight;
                body.Add(new XElement("div", new XAttribute("class", "labelwrapper"), new XAttribute("id", "lw" + ipages), new XAttribute("style", "margin-left:" + leftmargin + label_uom + ";" + "margin-bottom:3px " + ";" + "margin-top:" + topmargin + label_uom + ";" + "width:" + mLabelwidth + label_uom + ";" + "height:" + mLabelheight + label_uom)
                    ));
               
                // Label slots reuse the same id, but the wrapper is added before its children, so
                // document order returns the wrapper.
                var parent = body.Descendants("div").FirstOrDefault(d => d.Attribute("id").Value == "lw" + ipages);
                #region

                    row = 0;
                    for (; row < nooflabelsperpageheight; row++)
                    {
                        if (labelmodel.Container.ColumnDirection == ColumnDirectionEnum.DownThenAccross)
                        {
                            left = 0;
                            // Row 2 with height 1 and vertical pitch 0.25 gives top = 2*1.25 =
                            // 2.5.
                            top = (row * (LabelHeight + Vertical));
                        }
                        else
                        {
                            top = 0;
                            left = (row * (LabelWidth + Horizontal));
                        }
                        col = 0;

                        // Every page gets the full grid, even when the last page needs fewer
                        // labels than Rows times Columns.
                        for (; col < nooflabelsperpagewidth; col++)
                        {
                            if (labelmodel.Container.ColumnDirection == ColumnDirectionEnum.DownThenAccross)
                            {
                                left = (col * (LabelWidth + Horizontal));
                            }
                            else
                            {
                                top = (col * (LabelHeight + Vertical));
                            }
                            // Each slot is an empty span that is positioned relative to its
                            // wrapper. It carries the page id, not a per-slot id.
                            parent.Add(
                                    new XElement
                                        ("div",
                                            new XAttribute("class", "label")
                                            , new XAttribute("id", "lw" + ipages)
                                            , new XAttribute("style", "left:" + left + label_uom + "; top:" + top + label_uom + ";" + "width:" + LabelWidth + label_uom + ";" + "height:" + LabelHeight + label_uom)
                                            , new XElement("span")
                                        ));
                        }
                    }
                #endregion
                // Closes each page with a forced page break, so every wrapper prints on its own
                // sheet.
                body.Add(new XElement
                            (
                                "p",
                                    new XAttribute("style", "page-break-before: always;height:0.2px"),
                                string.Empty
                            ));
                ipages++;
            }           
            var wv = body.Descendants("div").FirstOrDefault(d => d.Attribute("class").Value == "labelwrapper");
            string margin_left, margin_top;
            margin_left = leftmargin.ToString();
            margin_top = topmargin.ToString();
            margin_left = ConvertPxToInt(margin_left).ToString();
            margin_top = ConvertPxToInt(margin_top).ToString();
            margin_left = margin_left + "px";
            margin_top = margin_top + "px";
            #endregion
            return BuildComponentsLabel(body, null, labelmodel, model, startLabel);

        }

        /// <summary>
        /// Because line_item is dynamic, the explicit type checks must run before members such as
        /// Dates or Bins are read. Otherwise the member lookup would fail at runtime for types that
        /// lack them.
        /// </summary>
        private int GetCurrentCount(dynamic line_item)
        {
            if (line_item is KitSalesOrderLineItem)
            {
                return ((KitSalesOrderLineItem)line_item).Selections.Count;
            }
            else if (line_item is KitShipDocLineItem)
            {
                return ((KitShipDocLineItem)line_item).Selections.Count;
            }
            else if (line_item is ConfigBOMSalesOrderLineItem)
            {
                return ((ConfigBOMSalesOrderLineItem)line_item).Dates.Count;
            }
            else if (line_item is RegularSalesOrderLineItem || line_item is PurchaseOrderLineItem)
            {
                // Both types are read through dynamic dispatch and need a Dates collection at
                // runtime.
                return line_item.Dates.Count;
            }
            if (line_item is DocFillLotOrSerial ||
                line_item is ShipDocLineItem ||
                line_item is DocFillLotOrSerial ||
                line_item is AdjustmentLineItem ||
                line_item is DocFillLotOrSerial ||
                line_item is WorkOrderComponent ||
                line_item is DocFillLotOrSerial ||
                line_item is TransferLineItem)
            {
                // Only quantity-tracked items are counted by bins or lots; every other item in
                // this group counts as 1.
                if (ConversionsHelper.IsTrackQuantityType(line_item.ItemType))
                {
                    if (line_item.TrackLotOrSerial)
                    {
                        FillLineItem fillline = ((FillLineItem)line_item);
                        SessionInfo info = SessionHelper.GetSessionInfo();
                        CustomFieldDataService cdservice = new CustomFieldDataService(info);
                        DocFillLotOrSerialService service = new DocFillLotOrSerialService(info);
                        cdservice.SetupCustomFields(service.TableName, null, false);
                        List<FilterField> filter = new List<FilterField>();
                        // Restricts the listing to the ids of every lot or serial across all bins
                        // of the fill line, joined as a comma-separated value.
                        filter.Add(new FilterField
                        {
                            IsHidden = true,
                            PropertyName = "Id",
                            FilterValueArray = string.Join(",", fillline.Bins.SelectMany(b => b.LotOrSerials).Select(f=>f.Id))
                        });
                        // The count is the number of records the service returns for those ids,
                        // not the number of ids that were sent.
                        return service.List(filter, null, "").Count;
                    }
                    // Transfer lines count as one even when they are tracked, and even if they
                    // hold several bins.
                    if (line_item is TransferLineItem)
                    {
                        return 1;
                    }
                    // For tracked lines without lot or serial tracking, each bin counts once.
                    return line_item.Bins.Count;
                }
                return 1;
            }
            else
            {
                // Any type not listed above counts as a single unit.
                return 1;
            }
        }

    }
}
