/*
 * Turns a saved template and a record into printable output. The partial model method walks a
 * label template's display units once per label and appends text, caption, barcode-canvas and
 * image divs into successive "label" divs of a body. It returns the barcode units grouped by
 * property name with the canvas ids generated for them. The controller builds a
 * TemplateProcessorModel and renders form HTML (through Razor or a layout built with XElement) or
 * label HTML, then returns it as HTML, converts it to PDF, or sends a PDF to a printer. Page
 * actions go through Answer, which logs any exception and redirects to the notification page;
 * Label's printer path returns its notification as JSON instead.
 */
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
        /// <summary>
        /// Writes into the body's "label" divs starting at index startLabel, moving to the next div
        /// after every pass over the display units. The body therefore needs repeat × (sum of each
        /// line's count) divs past startLabel. For example, a repeat of 2 and three lines with
        /// counts 1, 2 and 1 fill 2 × 4 = 8 divs, startLabel through startLabel+7.
        /// </summary>
        private List<KeyValuePair<object, List<string>>> BuildComponentsLabel(XElement body, dynamic obj, LabelEditModel labelmodel, TemplateProcessorModel model, int startLabel)
        {
            // Every div under body needs a class attribute, since Value is read on it directly.
            // The query is lazy and runs again on each comp.ToList().
            var comp = body.Descendants("div").Where(d => d.Attribute("class").Value == "label");
            var listItems = new List<KeyValuePair<object, List<string>>>();
            // The result: one entry per barcode property name, holding the canvas ids of all its
            // copies.
            List<KeyValuePair<object, List<string>>> unionHelper = new List<KeyValuePair<object, List<string>>>();
            // Holds the id just generated; it is replaced after each barcode, so each listItems
            // entry owns a list with one id.
            List<string> barCodeheightWidth = new List<string>();
            // Both start at 1, so the loops run once when nothing repeats and there are no line
            // items.
            int qtyFromPropToRepeat = 1, qty = 1;
            dynamic lineItems = null;
            dynamic lineItemsDetails = null;

            if (labelmodel.LabelTemplate.RepeatBasedOnProp)
                qtyFromPropToRepeat = QtyFromDefinedPropToRepeat(labelmodel.LabelTemplate.PropertyToRepeat, model, labelmodel);

            if (labelmodel.LabelTemplate.IncludeLineItems)
            {
                //Just to see if exist line items
                lineItems = GetLineItems(labelmodel, model);
                // With no lines, qty becomes 1 so one label still prints; the Count > 0 checks
                // below then leave singleRow null.
                qty = lineItems.Count;
                if (qty == 0)
                    qty = 1;
            }
            // lineItems is still null here when IncludeLineItems is off.
            if (labelmodel.LabelTemplate.IncludeLineItemDetails)
                lineItemsDetails = GetLineItemsDetail(labelmodel, model, lineItems);


            for (var i = 0; i < qtyFromPropToRepeat; i++)
            {
                for (var j = 0; j < qty; j++)
                {
                    // Copies of line j to print; 1 when there are no lines.
                    int currentCount = 1;
                    if (lineItems != null && lineItems.Count > 0)
                        currentCount = GetCurrentCount(lineItems[j]);

                    for (var k = 0; k < currentCount; k++)
                    {
                        foreach (dynamic disPlayObj in labelmodel.DisplayUnitsHtml)
                        {
                            // The first style entry goes on the inner p and the last on the outer
                            // div; a single entry serves both, and an empty list gives "" to both.
                            List<string> classNameStyles = GenerateStyleLabel(disPlayObj.LabelDesign);
                            string styleClassClose = string.IsNullOrEmpty(classNameStyles.LastOrDefault()) ? "" : classNameStyles.LastOrDefault();
                            string styleClassOpen = string.IsNullOrEmpty(classNameStyles.FirstOrDefault()) ? "" : classNameStyles.FirstOrDefault();


                            if (disPlayObj is DisplayProperty)
                            {
                                dynamic singleRow = null;
                                if (lineItems != null && lineItems.Count > 0)
                                    singleRow = lineItems[j];

                                dynamic sizeHeaderRow = null;
                                // Details are read at index j, like lineItems, so they must line
                                // up with the lines; they are used only for units that set a
                                // DetailType.
                                if (lineItemsDetails != null && lineItemsDetails.Count > 0 && disPlayObj.LabelDesign.DetailType != null)
                                    sizeHeaderRow = lineItemsDetails[j];

                                // The value comes from the current line and its detail row when
                                // they exist, otherwise from the record alone.
                                string outputValue = GetValueProperty(labelmodel, disPlayObj, model, singleRow, sizeHeaderRow);

                                // The value is added as XElement text, which is escaped when the
                                // body is serialized.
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
                                    new XElement("p", new XAttribute("style", styleClassOpen), System.Web.HttpUtility.HtmlEncode(disPlayObj.Caption))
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

                            // The key is the unit object itself, so one barcode unit printed on n
                            // labels adds n entries here, each with one id.
                            if (disPlayObj is DisplayBarCode)
                            {
                                listItems.Add(new KeyValuePair<object, List<string>>(disPlayObj, barCodeheightWidth));
                                barCodeheightWidth = new List<string>();
                            }
                        }
                        // Each k pass fills exactly one label div.
                        startLabel = startLabel + 1;
                    }

                }
            }

            if (listItems != null && listItems.Count > 0)
            {
                foreach (var val in listItems)
                {
                    // When no match exists, FirstOrDefault yields a default pair whose Key is
                    // null, and the entry is added as new. For example, unit "Sku" on three
                    // labels, [(u,[a]),(u,[b]),(u,[c])], merges into (u,[a,b,c]) through the first
                    // entry's own list.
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

namespace ELVODEX.Controllers
{
    /// <summary>Prints a record through a saved template (TemplateProcessorModel): through a form template as HTML (Index)
    /// or as the PDF EvoPdf makes of it (Print), the type's default template when none is named; through a label template
    /// as HTML (Label), sent as PDF to a PrintNode printer when one is named: the page's notice names the job PrintNode made
    /// (its number) or the reason it made none.</summary>
    public class TemplateProcessorController : System.Web.Mvc.Controller
    {
        public System.Web.Mvc.ActionResult Index(int recordType, int recordId, int templateId = 0)
        {
            // A templateId of 0 picks the record type's default form template in FormModel.
            return Answer(() => Content(FormHtml(FormModel(recordType, recordId, templateId)), "text/html"));
        }

        public System.Web.Mvc.ActionResult Print(int recordType, int recordId, int templateId = 0)
        {
            return Answer(() =>
            {
                TemplateProcessorModel model = FormModel(recordType, recordId, templateId);
                FormTemplate template = (FormTemplate)model.Template;
                // Without saved designer JSON, an empty container still lets the footer and
                // watermark steps run.
                FormObjectModel form = string.IsNullOrEmpty(template.FormContainerJson)
                    ? new FormObjectModel { FormContainer = new FormContainer() } : JsonHelper.ToObjectAuto<FormObjectModel>(template.FormContainerJson);
                var converter = new EvoPdf.HtmlToPdfConverter();
                model.DrawFooter(converter, form);
                // The scheme, host and port serve as the base URL, so relative resource paths in
                // the HTML resolve during conversion.
                byte[] pdf = model.DrawWaterMark(converter, form, FormHtml(model), Request.Url.GetLeftPart(UriPartial.Authority), string.Empty);
                // The download name is built from the template name and record id, e.g.
                // "Invoice_42.pdf".
                return File(pdf, "application/pdf", template.Name + "_" + recordId + ".pdf");
            });
        }

        public System.Web.Mvc.ActionResult Label(int templateId, int recordType, int recordId, int printerId = 0)
        {
            // With no printer, the label is only shown as HTML.
            if (printerId == 0)
            {
                LabelEditModel shown;
                return Answer(() => Content(LabelHtml(templateId, recordType, recordId, out shown), "text/html"));
            }
            Notification notice;
            try
            {
                LabelEditModel label;
                // The out parameter supplies the loaded template, whose name is used for the job
                // and the message.
                byte[] pdf = new EvoPdf.HtmlToPdfConverter().ConvertHtmlToPdfDocumentObject(LabelHtml(templateId, recordType, recordId, out label), Request.Url.GetLeftPart(UriPartial.Authority)).Save();
                SessionInfo session = SessionHelper.GetSessionInfo();
                FenneNix.User user = new UserService(session).Load(session.AOId);
                // The record is passed as an object carrying only DocNo, keyed by the record
                // type's name.
                dynamic record = new System.Dynamic.ExpandoObject();
                record.DocNo = recordId;
                int job = new PrintNodeHelper(session.TenantId, session.AOId, user.Email, user.Name, user.LastName)
                    .PrintJobs(printerId, label.LabelTemplate.Name, new KeyValuePair<string, object>(DataServiceHelper.GetRecordType(recordType).ToString(), record), label, Convert.ToBase64String(pdf));
                // The message is formatted with the template name and the returned job number, and
                // the job number is also stored as NewId.
                notice = new Notification { Message = string.Format(Resources.UIMsgs.RecordHasBeenCreated, label.LabelTemplate.Name, job), NewId = job, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // The notification built from the exception gets Layout None, the same as the
                // success notice.
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }
            // AllowGet is needed because this action answers GET requests with JSON.
            return Json(notice, System.Web.Mvc.JsonRequestBehavior.AllowGet);
        }

        /// <summary>The record's label laid out through the label template (GetHtmlFromObjectLabel), with the template it loaded;
        /// repeated by its record's property when it keeps one (RepeatBasedOnProp is neither saved nor loaded: the designer's
        /// choice is kept as PropertyToRepeat).</summary>
        private static string LabelHtml(int templateId, int recordType, int recordId, out LabelEditModel label)
        {
            RecordTypeEnum type = DataServiceHelper.GetRecordType(recordType);
            var model = new TemplateProcessorModel(TemplateTypeEnum.label, templateId, type, recordId);
            var preview = new LabelContainerPreviewModel(type);
            preview.LoadData(new LabelTemplateService(model.AppSession).Load(templateId));
            label = preview.Data;
            label.LabelTemplate.RepeatBasedOnProp = !string.IsNullOrEmpty(label.LabelTemplate.PropertyToRepeat);
            // Rendering starts at the first label div.
            return model.GetHtmlFromObjectLabel(preview.Data, model, 0);
        }

        private static TemplateProcessorModel FormModel(int recordType, int recordId, int templateId)
        {
            // A templateId of 0 is replaced by the record type's default template id.
            if (templateId == 0)
                templateId = new FormTemplateService(SessionHelper.GetSessionInfo()).GetTemplateDefaultId(recordType);
            return new TemplateProcessorModel(TemplateTypeEnum.Form, templateId, DataServiceHelper.GetRecordType(recordType), recordId);
        }

        /// <summary>The form template's Razor text run on the model (@Html.DATA, @Html.LINEITEM of TemplateHelper); a layout saved in the
        /// form designer: its title and the values of each of its subsections (GetValueFromSubSection) under its styles (GenerateStylesCSS),
        /// set on the classes they name (editable_font, editable_color), a section's custom message after them (its instructions); an empty
        /// subsection is written open and closed (not as a self-closing div, which HTML reads as opening one).</summary>
        private static string FormHtml(TemplateProcessorModel model)
        {
            FormTemplate template = (FormTemplate)model.Template;
            if (template.IsRawHtmlMethod || string.IsNullOrEmpty(template.FormContainerJson))
            {
                // The base template type is global Razor configuration and must be set before
                // Parse, so that the template can use the helper methods.
                RazorEngine.Razor.Configuration.BaseTemplateType = typeof(TemplateProcessorExtension<>);
                return RazorEngine.Razor.Parse(template.TemplateText, model);
            }
            FormObjectModel layout = JsonHelper.ToObjectAuto<FormObjectModel>(template.FormContainerJson);
            var body = new XElement("body", new XAttribute("class", "editable_font"),
                new XElement("h1", new XAttribute("class", "formEdit_Title editable_color editable_font"), layout.FormContainer.Title ?? string.Empty));
            foreach (FormSection section in layout.Sections)
            {
                foreach (FormSubSection subSection in section.SubSections)
                {
                    var element = new XElement("div", new XAttribute("class", subSection.Type.ToString()), string.Empty);
                    // The sibling subsection types are passed so the case handling a subsection
                    // can see the others in its section.
                    model.GetValueFromSubSection(section.Type, subSection.Type, layout, element, model, section.SubSections.Select(s => s.Type).ToList());
                    // Only when GetValueFromSubSection wrote no child element does the designer
                    // layout fallback fill it.
                    if (!element.HasElements)
                        PrintSubSection(model, layout, subSection, element);
                    body.Add(element);
                }
                if (!string.IsNullOrEmpty(section.CustomMessageFooter))
                {
                    var message = new XElement("div", new XAttribute("class", FormSubSectionEnum.InstructionsHeader.ToString()), string.Empty);
                    // The footer message is rendered through the InstructionsHeader case.
                    model.GetValueFromSubSection(section.Type, FormSubSectionEnum.InstructionsHeader, layout, message, model);
                    body.Add(message);
                }
            }
            // The layout's CSS goes into the head so the classes named on the body elements take
            // effect.
            return new XElement("html", new XElement("head", new XElement("style", model.GenerateStylesCSS(layout))), body).ToString();
        }

        /// <summary>A subsection as the designer lays it out where GetValueFromSubSection has no case for it (CompanyInfo,
        /// PropertyHeader, ItemList ...): each property it uses with its caption and value; a line item list's for each line.</summary>
        private static void PrintSubSection(TemplateProcessorModel model, FormObjectModel layout, FormSubSection subSection, XElement element)
        {
            // Only properties marked used appear, in their form-designer order.
            var used = subSection.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed).OrderBy(p => p.DisplayOrderToFormEdit).ToList();
            string type = layout.FormContainer.RecordType.ToString();
            // A missing value prints as an empty string instead of failing.
            Func<System.Web.Mvc.MvcHtmlString, string> text = v => v == null ? "" : v.ToHtmlString();
            if (!subSection.DisplayUnitsList.OfType<DisplayItemsGrid>().Any())
            {
                foreach (DisplayProperty p in used)
                    element.Add(new XElement("p", new XElement("b", p.Caption), " ",
                        text(TemplateHelper.DATA(model, model.Objects.ContainsKey(p.PropertyName.Split('.')[0]) ? p.PropertyName : type + "." + p.PropertyName))));
                return;
            }
            // The header row's cells are the captions, in the same order as the cells of each
            // line.
            var table = new XElement("table", new XElement("tr", new XAttribute("class", "editable_color"), used.Select(p => new XElement("th", p.Caption))));
            // Each line of the record's LineItems becomes one row, with one cell per used
            // property.
            foreach (object line in ((dynamic)model.Objects[type]).LineItems)
                table.Add(new XElement("tr", used.Select(p => new XElement("td", text(TemplateHelper.LINEITEM(model, line, p.PropertyName))))));
            element.Add(table);
        }

        /// <summary>
        /// Runs the action and turns any exception into a logged notification page.
        /// </summary>
        private System.Web.Mvc.ActionResult Answer(Func<System.Web.Mvc.ActionResult> print)
        {
            try
            {
                return print();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                Notification notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The notification is kept in session, and only its token travels in the redirect.
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
        }
    }
}
