/*
 * Builds the HTML and PDF pieces used when rendering a template: a style-matrix table written into
 * a caller-supplied header row and tbody, a check for a subsection type, CSS delegated to
 * FormContainerPreviewModel, an EvoPdf footer with optional page number and timestamp, a watermark
 * stamped onto a converted document, and a complete label page as an HTML string. The table and
 * label builders add XElements to nodes the caller passes in rather than returning new trees.
 * DrawFooter changes only the converter's options, while DrawWaterMark performs the conversion and
 * returns the saved PDF bytes.
 */
using FenneNix;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        private void BuildStyleMatrix(StyleWizardModel model, XElement table_thead_tr_lineItemDetails, XElement tbody)
        {
            StyleItemDoc item = null;
            // Quantity decimals come from the user preference, defaulting to 2; with qtyDP 3 the
            // format is "N3", so 1234.5 prints as 1,234.500 in an en-US culture.
            int qtyDP = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2, null);

            // Header layout: one th for each of the first NameColumns attributes, then one th for
            // each selection of the last attribute, then quantity and extended price.
            for (int k = 0; k < model.NameColumns; k++)
            {
                table_thead_tr_lineItemDetails.Add(new XElement("th", model.Data.Attributes[k].Name));
            }
            foreach (var vari in model.Data.Attributes.Last().Selections)
            {
                table_thead_tr_lineItemDetails.Add(new XElement("th", vari.Name));
            }
            //Include the quantity and amount columns
            table_thead_tr_lineItemDetails.Add(new XElement("th", Resources.MiscLabels.Quantity));
            table_thead_tr_lineItemDetails.Add(new XElement("th", FenneNix.Resources.PropertyNames.PriceExt));

            // Without a matrix the table has a single data row, built from row 0 of the item,
            // quantity and amount data.
            if (model.Matrix == null)
            {
                tbody.Add(new XElement("tr"));
                // The new row is located as the first tr under tbody, which is the one just added
                // when tbody started empty.
                var tr_asseccoiresTest = tbody.Descendants("tr").FirstOrDefault();

                foreach (var vari in model.Data.Attributes.Last().Selections)
                {
                    // A missing item for a row and selection renders as a not-applicable cell
                    // instead of a quantity.
                    item = model.GetItem(0, vari.Id);

                    if (item == null)
                    {
                        tr_asseccoiresTest
                            .Add(new XElement("td", Resources.MiscLabels.NotApplicable));
                    }
                    else
                    {
                        tr_asseccoiresTest.Add(new XElement("td", item.Quantity.ToString("N" + qtyDP.ToString())));
                    }
                }
                tr_asseccoiresTest.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-qty"), model.RowQuantities[0].ToString("N" + qtyDP.ToString())));
                // Amounts always use two decimals, independent of the quantity preference.
                tr_asseccoiresTest.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-amount"), model.RowAmounts[0].ToString("N2")));
            }
            else
            {
                for (int row = 0; row < model.Rows; row++)
                {
                    // Rows whose total quantity is zero are left out of the table entirely.
                    if (model.RowQuantities[row] != 0)
                    {
                        var dvar = new XElement("tr", new XAttribute("id", "style_row_id" + row));
                        tbody.Add(dvar);
                        // The row just added is found again through its unique style_row_id plus
                        // row index, so later cells go into the right tr.
                        var tr_asseccoires = tbody.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "style_row_id" + row).FirstOrDefault();
                        for (int col = 0; col < model.NameColumns; col++)
                        {
                            // Each Matrix cell holds a selection id for a name column, and
                            // GetSelection turns it into the displayed name.
                            var style = model.GetSelection(model.Matrix[row, col]);
                            tr_asseccoires
                              .Add(new XElement("td", style.Name));
                        }
                        foreach (var vari in model.Data.Attributes.Last().Selections)
                        {
                            item = model.GetItem(row, vari.Id);

                            if (item == null)
                            {
                                tr_asseccoires
                                    .Add(new XElement("td", Resources.MiscLabels.NotApplicable));
                            }
                            else
                            {
                                tr_asseccoires.Add(new XElement("td", item.Quantity.ToString("N" + qtyDP.ToString())));
                            }
                        }
                        tr_asseccoires.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-qty"), model.RowQuantities[row].ToString("N" + qtyDP.ToString())));
                        tr_asseccoires.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-amount"), model.RowAmounts[row].ToString("N2")));
                    }
                }
            }

            // A totals row is added only when there are name columns, because the Total label
            // takes the first name-column cell.
            if (model.NameColumns > 0)
            {
                tbody.Add(new XElement("tr"));
                var tr_Total = tbody.Descendants("tr").LastOrDefault();
                tr_Total.Add(new XElement("td", Resources.MiscLabels.Total));
                // Blank cells fill the remaining name columns so the totals line up; with
                // NameColumns 3 the row starts with Total followed by two blanks.
                for (int t = 0; t < model.NameColumns - 1; t++)
                {
                    tr_Total.Add(new XElement("td", " "));
                }
                // i walks ColumnQuantities in the same order as the last attribute's selections,
                // one total per selection column.
                var i = 0;
                foreach (var vari in model.Data.Attributes.Last().Selections)
                {
                    tr_Total.Add(new XElement("td", new XAttribute("class", "doc-item-style-col-qty"), model.ColumnQuantities[i].ToString("N" + qtyDP.ToString())));
                    i++;
                }
                // The grand amount sums RowAmounts over every row, including rows skipped above
                // for zero quantity.
                tr_Total.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-qty"), model.ColumnQuantities.Sum(s => s).ToString("N" + qtyDP.ToString())));
                tr_Total.Add(new XElement("td", new XAttribute("class", "doc-item-style-row-amount"), model.RowAmounts.Sum(s => s).ToString("N2")));
            }
        }
        /// <summary>
        /// Returns true as soon as any section contains a subsection of the given type, and false
        /// when there are no sections.
        /// </summary>
        public bool HasSubSection(FormObjectModel container, FormSubSectionEnum subsect)
        {
            bool result = false;
            foreach (var section in container.Sections)
            {
                var subSection = section.SubSections.Where(sub => sub.Type == subsect).FirstOrDefault();

                if (subSection != null)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public string GenerateStylesCSS(FormObjectModel container)
        {
            return FormContainerPreviewModel.ProcessStyleCSS(container.FormContainer);
        }
        #region Footer

        public void DrawFooter(EvoPdf.HtmlToPdfConverter htmlToPdfConverte, FormObjectModel model)
        {
            // The footer HTML is read from a fixed path under the application's base directory.
            var footerHtmlPath = Path.Combine(new string[]
                                      {
                AppDomain.CurrentDomain.BaseDirectory,
                                        "Views", "templateNewFormEdit", "pdfFooter",
                                        "footer.html"
                                      });

            htmlToPdfConverte.PdfDocumentOptions.ShowFooter = true;
            htmlToPdfConverte.PdfDocumentOptions.BottomSpacing = float.Parse("2");
            htmlToPdfConverte.PdfFooterOptions.FooterHeight = 50;
            htmlToPdfConverte.PdfFooterOptions.FooterBackColor = System.Drawing.Color.White;


            //add a footer  (this is from an html file)
            EvoPdf.HtmlToPdfElement footerHtml = new EvoPdf.HtmlToPdfElement(footerHtmlPath);
            footerHtml.FitHeight = true;

            htmlToPdfConverte.PdfFooterOptions.AddElement(footerHtml);

            // Usable width is page width minus both margins, so the separator line spans the
            // content area from the footer's left edge at y 0.
            float x = htmlToPdfConverte.PdfDocumentOptions.PdfPageSize.Width - htmlToPdfConverte.PdfDocumentOptions.LeftMargin - htmlToPdfConverte.PdfDocumentOptions.RightMargin;

            //add a line
            EvoPdf.LineElement line = new EvoPdf.LineElement(0, 0, x, 0);
            line.ForeColor = System.Drawing.Color.WhiteSmoke;
            htmlToPdfConverte.PdfFooterOptions.AddElement(line);

            // Page number text sits at y 30 inside the 50-point footer; the &p; and &P;
            // placeholders are filled by EvoPdf with the current page and page count.
            if (model.FormContainer.IncludePageNumber)
            {
                //add page number element
                EvoPdf.TextElement pageNumberText = new EvoPdf.TextElement(0, 30, "Page &p; of &P;  ", new System.Drawing.Font(new System.Drawing.FontFamily("Times New Roman"),
                    8, GraphicsUnit.Point));
                pageNumberText.TextAlign = EvoPdf.HorizontalTextAlign.Right;
                // FormContainer.Color must be an HTML color string, such as #336699, that
                // ColorTranslator.FromHtml can parse.
                pageNumberText.ForeColor = System.Drawing.ColorTranslator.FromHtml(model.FormContainer.Color);

                // if the font is not installed we still can use it because it is embedded in PDF
                pageNumberText.EmbedSysFont = true;

                htmlToPdfConverte.PdfFooterOptions.AddElement(pageNumberText);
            }

            // The timestamp is the server's local time, formatted with the current culture's
            // general date and time pattern.
            if (model.FormContainer.IncludeDateAndTime)
            {
                //add date & time to footer (we will use a text element - we choose one of the text elements installed on the server)
                EvoPdf.TextElement dateText = new EvoPdf.TextElement(0, 30, "  Created at "
                    + DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat),
                    new System.Drawing.Font(new System.Drawing.FontFamily("Times New Roman"),
                    8, GraphicsUnit.Point));
                dateText.TextAlign = EvoPdf.HorizontalTextAlign.Justify;
                dateText.ForeColor = System.Drawing.ColorTranslator.FromHtml(model.FormContainer.Color);
                dateText.EmbedSysFont = true;
                htmlToPdfConverte.PdfFooterOptions.AddElement(dateText);
            }
        }
        #endregion
        #region Water Mark

        /// <summary>
        /// Converts the page HTML to an EvoPdf document, places a 500 by 600 template holding the
        /// watermark HTML, and returns the saved PDF bytes.
        /// </summary>
        public byte[] DrawWaterMark(EvoPdf.HtmlToPdfConverter htmlToPdfConverter, FormObjectModel model,
            string html, string url, string watermarkhtml)
        {
            EvoPdf.Document theDoc = null;
            var templatePath = Path.Combine(new string[]
                                      {
                AppDomain.CurrentDomain.BaseDirectory,
                                        "Views", "templates", "watermark",
                                        "watermark.html"
                                      });

            // The empty buffer is replaced by the saved PDF; any exception from conversion or
            // saving still propagates to the caller.
            byte[] outPdfBuffer = new Byte[0];

            try
            {

                theDoc = htmlToPdfConverter.ConvertHtmlToPdfDocumentObject(html, url);

                float templateWidth = 500;
                float templateHeight = 600;
                // The template origin is one sixth across and one quarter down the first page's
                // client area; a 540-point-wide area gives x = 90.
                float xLocation = theDoc.Pages[0].ClientRectangle.Width / 6;
                float yLocation = theDoc.Pages[0].ClientRectangle.Height / 4;
                RectangleF templateLocation = new RectangleF(xLocation, yLocation, templateWidth, templateHeight);
                EvoPdf.Template template = theDoc.AddTemplate(templateLocation);
                // The watermark template file path is passed as the base URL, so relative
                // references in the watermark HTML resolve against that folder.
                EvoPdf.HtmlToPdfElement htmlToPdfElement = new EvoPdf.HtmlToPdfElement(watermarkhtml, templatePath);
                htmlToPdfElement.HtmlViewerWidth = 600;
                htmlToPdfElement.HtmlViewerHeight = 600;
                template.AddElement(htmlToPdfElement);

                // save the pdf document to a memory buffer
                outPdfBuffer = theDoc.Save();
            }
            finally
            {
                // Closing in finally releases the document even when conversion or saving throws.
                if (theDoc != null)
                    theDoc.Close();
            }

            return outPdfBuffer;

        }
        /// <summary>
        /// Assembles a full HTML page for labels: a head with CSS, a body with script tags, label
        /// markup from GenerateLabel, and barcode markup when barcodes are returned.
        /// </summary>
        public string GetHtmlFromObjectLabel(LabelEditModel labelmodel, TemplateProcessorModel model, int startLabel)
        {
            // MapPath yields physical server file paths, which are used directly as script src
            // values.
            var jsfilepath = HttpContext.Current.Server.MapPath("~/Scripts/jquery-2.1.1.min.js");
            var jsfilepath2 = HttpContext.Current.Server.MapPath("~/Scripts/JsBarcode.all.min.js");
            var units = labelmodel.DisplayUnitsHtml;
            var css = GetCss();
            XDocument xdoc = new XDocument(new XElement("html"));
            var html = xdoc.Element("html");
            html.Add(new XAttribute("lang", "en"));
            html.Add(new XElement("head",
                                  new XElement("meta", new XAttribute("http-equiv", "utf-8"),
                                      new XAttribute("content", "text/html; charset=utf-8")),
                                  new XElement("style", new XAttribute("type", "text/css"), new XAttribute("id", "form_edit_style_managment"), css),
                                  new XElement("link", new XAttribute("href", "https://fonts.googleapis.com/css?family="), new XAttribute("rel", "stylesheet"))
                               ));

            html.Add(new XElement("body"));
            var body = html.Element("body");

            body.Add(
                    new XElement("script", new XAttribute("type", "text/javascript"), new XAttribute("src", jsfilepath), " "),
                    new XElement("script", new XAttribute("type", "text/javascript"), new XAttribute("src", jsfilepath2), " ")
                    );

            // GenerateLabel fills body and returns the barcodes it needs; the barcode step runs
            // only for a non-empty list.
            var list_of_barcodes = GenerateLabel(body, labelmodel, model, startLabel);
            if (list_of_barcodes != null && list_of_barcodes.Count > 0)
            {
                GenerateBarcodeForLabel(model, labelmodel, body, list_of_barcodes);
            }

            // HtmlDecode turns entity-escaped text, such as &gt; in the inserted CSS, back into
            // raw characters before the page is returned.
            string html_response = System.Web.HttpUtility.HtmlDecode(html.ToString());

            // The doctype is added by hand because it is the html element that gets serialized,
            // not the XDocument.
            html_response = "<!DOCTYPE html>" + html_response;
            return html_response;
        }
        #endregion
    }
}
