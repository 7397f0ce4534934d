/*
 * Builds printable HTML fragments for a form template by appending LINQ to XML elements to an
 * element the caller supplies. A switch on the subsection kind picks the layout: company header
 * lines, custom field caption/value pairs, a ship-document grid, bill-to or ship-to address
 * blocks, a two-column footer table, a decoded instructions message, or a line-item table with
 * optional detail rows under each line. The subsection's layout is taken from the container
 * section whose Type equals sect, using only DisplayProperty entries marked IsUsed. Values are
 * fetched by dotted property paths through TemplateHelper.DATA and TemplateHelper.LINEITEM against
 * the model, and most paths are prefixed with the container's record type. The element is changed
 * in place and nothing is returned, so repeated calls with the same element keep adding content to
 * it.
 */
namespace ELVODEX {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using Filter = FenneNix.Filter;
    using System.Web.UI;
    using System.Xml.Linq;
    using FenneNix;
    using System.Linq.Expressions;
    using System.Reflection;

    public partial class TemplateProcessorModel : AppPageModel {

        /// <summary>
        /// Appends the markup for one subsection to element. sect selects the section and
        /// subsection selects the case. A null subsection, or a value that no case handles, adds
        /// nothing. listForFooter is read only by the ShipFooter/BillFooter case, where it must be
        /// non-null because it is enumerated there. The model is passed separately from this
        /// instance, and every value lookup goes through it.
        /// </summary>
        public void GetValueFromSubSection(FormSectionEnum sect, FormSubSectionEnum? subsection, FormObjectModel container, XElement element, TemplateProcessorModel model, List<FormSubSectionEnum> listForFooter = null) {
            // These locals are shared by all cases. row is reused as whichever table section
            // (tbody or thead) the current case is filling, not as a single tr.
            FormSubSection subSect = null;
            IEnumerable<DisplayProperty> properties = new List<DisplayProperty>();
            XElement row = null;
            switch (subsection) {
                case FormSubSectionEnum.UserDefinedHeader: {
                        // First() throws InvalidOperationException if the section or subsection is
                        // missing, so callers must only ask for subsections that exist in the
                        // container. Every case that looks up subSect this way has the same
                        // precondition.
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        // Ordering by DisplayOrderToFormEdit sets the printed order. ToList runs
                        // the query once, so the later scans of properties for sibling fields
                        // reuse that fixed list.
                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed).OrderBy(o => o.DisplayOrderToFormEdit).ToList();
                        bool cityFlag = false;
                        bool address3Flag = false;
                        // When this preference is true, Addr2 and Addr3 each print as their own
                        // paragraph. When it is false, they are merged into one line by the branch
                        // further down.
                        dynamic printSuiteOnSeperateLine = SessionHelper.GetPrefValue("PrintSuiteOnSeperateLine", typeof(bool), true);
                        foreach (DisplayProperty prop in properties) {
                            // A null value skips the property entirely. This also means the
                            // combined city/state/postal line is only started by one of those
                            // three fields when DATA returns a value for it.
                            MvcHtmlString v = TemplateHelper.DATA(model, prop.PropertyName);
                            if (v != null) {
                                if (prop.PropertyName == "Company.CompanyLogo") {
                                    // The logo image source comes from UIHelper.GetLogoPath rather
                                    // than from the property value, and the company name is used
                                    // as its alt text.
                                    element.Add(new XElement("img", new XAttribute("class", "company_logo_format"), new XAttribute("src", UIHelper.GetLogoPath()), new XAttribute("alt", TemplateHelper.DATA(model, "Company.CompanyName").ToHtmlString())));
                                } else if (prop.PropertyName == "Company.CompanyName") {
                                    element.Add(new XElement("h5", new XAttribute("class", "editable_color editable_font"), TemplateHelper.DATA(model, "Company.CompanyName")));
                                } else if ((prop.PropertyName == "Company.State" || prop.PropertyName == "Company.City" || prop.PropertyName == "Company.PostalCode") && !cityFlag) {
                                    // Whichever of City, State or PostalCode comes first in
                                    // display order builds one combined line from all three.
                                    // cityFlag stops the later ones from repeating it.
                                    string cityvalue = string.Empty;
                                    string statevalue = string.Empty;
                                    string postalvalue = string.Empty;
                                    // The siblings are looked up in the full ordered list, so
                                    // their values are included even if they come later in the
                                    // display order.
                                    var cityprop = properties.Where(x => x.IsUsed && x.PropertyName == "Company.City").FirstOrDefault();
                                    if (cityprop != null) {
                                        cityvalue = TemplateHelper.DATA(model, cityprop.PropertyName).ToHtmlString();
                                    }
                                    cityprop = properties.Where(x => x.IsUsed && x.PropertyName == "Company.State").FirstOrDefault();
                                    if (cityprop != null) {
                                        statevalue = TemplateHelper.DATA(model, cityprop.PropertyName).ToHtmlString();
                                    }
                                    cityprop = properties.Where(x => x.IsUsed && x.PropertyName == "Company.PostalCode").FirstOrDefault();
                                    if (cityprop != null) {
                                        postalvalue = TemplateHelper.DATA(model, cityprop.PropertyName).ToHtmlString();
                                    }
                                    // Example: "Austin", "TX" and "78701" give "Austin, TX" and
                                    // then "Austin, TX 78701". With only a postal code, final is
                                    // empty, so no space is added and the result is "78701".
                                    string final = cityvalue + (string.IsNullOrEmpty(cityvalue) ? "" : ", ") + statevalue;
                                    if (!string.IsNullOrEmpty(final) && !string.IsNullOrEmpty(postalvalue)) {
                                        final += " ";
                                    }
                                    final += postalvalue;
                                    // If all three values are empty, no paragraph is added at all.
                                    if (!string.IsNullOrEmpty(final)) {
                                        element.Add(new XElement("p", final));
                                    }
                                    cityFlag = true;
                                } else if ((prop.PropertyName == "Company.Addr2" || prop.PropertyName == "Company.Addr3") && !address3Flag && !printSuiteOnSeperateLine) {
                                    // Runs only when the suite is not printed on its own line. The
                                    // first of Addr2 or Addr3 builds one merged line, and
                                    // address3Flag blocks a second one.
                                    List<DisplayProperty> columns = properties.Where(dp => dp.IsUsed && (dp.PropertyName == "Company.Addr2" || dp.PropertyName == "Company.Addr3")).ToList();
                                    string addr2value = string.Empty;
                                    string addr3value = string.Empty;
                                    var colprop = columns.Where(cp => cp.PropertyName == "Company.Addr2").FirstOrDefault();
                                    if (colprop != null) {
                                        addr2value = TemplateHelper.DATA(model, colprop.PropertyName).ToHtmlString();
                                    }
                                    colprop = columns.Where(cp => cp.PropertyName == "Company.Addr3").FirstOrDefault();
                                    if (colprop != null) {
                                        addr3value = TemplateHelper.DATA(model, colprop.PropertyName).ToHtmlString();
                                    }
                                    // Example: "Suite 4" and "Floor 2" give "Suite 4 Floor 2". If
                                    // Addr2 is empty, final becomes "Floor 2". If both are empty,
                                    // nothing is added.
                                    string final = addr2value;
                                    if (!string.IsNullOrEmpty(final) && !string.IsNullOrEmpty(addr3value)) {
                                        final += " " + addr3value;
                                    } else if (!string.IsNullOrEmpty(addr3value)) {
                                        final = addr3value;
                                    }
                                    if (!string.IsNullOrEmpty(final)) {
                                        element.Add(new XElement("p", final));
                                    }
                                    address3Flag = true;
                                } else {
                                    // City, State and PostalCode are always left out here because
                                    // the combined line covers them, even on their later visits.
                                    // Addr2 and Addr3 print here only when the
                                    // suite-on-separate-line preference is true.
                                    if (prop.PropertyName != "Company.State" && prop.PropertyName != "Company.City" && prop.PropertyName != "Company.PostalCode"
                                    && (printSuiteOnSeperateLine || (prop.PropertyName != "Company.Addr2" && prop.PropertyName != "Company.Addr3"))
                                    ) {
                                        element.Add(new XElement("p", v.ToHtmlString()));
                                    }
                                }
                            }
                        }
                        break;
                    }
                case FormSubSectionEnum.CustomFields: {
                        // Unlike the header case, custom fields keep the order of DisplayUnitsList
                        // and are not sorted.
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);

                        // When no properties are used, one empty caption/value paragraph is still
                        // added so the block has a row.
                        if (properties.ToList().Count == 0) {
                            element.Add(new XElement("p", new XElement("b", ""), new XElement("span", "")));
                            break;
                        }

                        foreach (var prop in properties.ToList()) {
                            // Each field is read inside its own try, so an exception for one field
                            // becomes an empty row and the remaining fields still print.
                            try {
                                // The lookup path is the record type name, a dot, and then the
                                // property name. Custom field names are therefore resolved
                                // relative to the form's record.
                                var valueFromSource = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + prop.PropertyName);

                                if (valueFromSource != null) {
                                    element.Add(new XElement("p", new XElement("b", prop.Caption), new XElement("span", valueFromSource.ToHtmlString())));
                                } else {
                                    element.Add(new XElement("p", new XElement("b", ""), new XElement("span", "")));
                                }
                            } catch {
                                element.Add(new XElement("p", new XElement("b", ""), new XElement("span", "")));
                            }
                        }
                        break;
                    }
                // Lays out a two-row grid: one row of captions and one row of values. Both rows
                // iterate the same property sequence, so each value sits under its caption.
                case FormSubSectionEnum.ShipDoc: {
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);
                        element.Add(new XElement("table", new XElement("tbody")));
                        // This finds the first table in element. It is the table added just above
                        // only if element held no earlier table.
                        row = element.Descendants("table").FirstOrDefault().Descendants("tbody").FirstOrDefault();
                        // The header row is marked by class so the loop below can locate it again.
                        row.Add(new XElement("tr", new XAttribute("class", "docbasic_tr_header")));
                        foreach (var prop in properties.ToList()) {
                            // The header row is searched for again on every pass, using its class
                            // attribute, before each caption cell is appended.
                            row.Descendants("tr").Where(d => d.Attribute("class") != null).Where(a => a.Attribute("class").Value == "docbasic_tr_header").FirstOrDefault().Add(new XElement("td", new XAttribute("class", "docbasic_header_info"), prop.Caption));
                        }
                        row.Add(new XElement("tr", new XAttribute("class", "docbasic_tr_body")));
                        foreach (var prop in properties.ToList()) {
                            var v = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + prop.PropertyName);
                            // A null value still adds an empty cell, so the value columns stay
                            // aligned with the captions.
                            row.Descendants("tr").Where(d => d.Attribute("class") != null).Where(a => a.Attribute("class").Value == "docbasic_tr_body").FirstOrDefault().Add(new XElement("td", v != null ? v.ToHtmlString() : string.Empty));
                        }
                        break;
                    }
                case FormSubSectionEnum.BillTo:
                case FormSubSectionEnum.ShipTo: {
                        // BillTo and ShipTo share this layout. The subsection caption becomes the
                        // block's h3 title.
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        element.Add(new XElement("h3", new XAttribute("class", "editable_color editable_font"), subSect.Caption));
                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed).OrderBy(o => o.DisplayOrderToFormEdit).ToList();

                        bool cityFlag = false;
                        bool address3Flag = false;
                        // This is the same preference as in the header case, and it controls
                        // Addr2/Addr3 merging the same way.
                        dynamic printSuiteOnSeperateLine = SessionHelper.GetPrefValue("PrintSuiteOnSeperateLine", typeof(bool), true);
                        foreach (DisplayProperty prop in properties) {
                            // PropertyName must contain a dot, or indexing [1] throws. For
                            // example, "Parent.City" gives parentProp "Parent" and propName
                            // "City". Any segments after the second are ignored.
                            string[] splitpropname = prop.PropertyName.Split('.');
                            string propName = splitpropname[1];
                            string parentProp = splitpropname[0];
                            if (propName == "Addr1") {
                                // Addr1 becomes the h4 heading. A null value adds no content,
                                // because LINQ to XML ignores null content, so an empty h4
                                // results.
                                element.Add(new XElement("h4", new XAttribute("class", "editable_font"), TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + prop.PropertyName)));
                            } else {
                                // Matching is on the short name, with Zip in place of PostalCode.
                                // Sibling lookups are built from parentProp, so only fields under
                                // the same parent are combined.
                                if (propName == "State" || propName == "City" || propName == "Zip") {
                                    // The first of City, State or Zip builds the combined line.
                                    // Later ones fall into this branch and add nothing, because
                                    // cityFlag is already set.
                                    if (!cityFlag) {
                                        string cityvalue = string.Empty;
                                        string statevalue = string.Empty;
                                        string postalvalue = string.Empty;
                                        if (properties.Where(x => x.IsUsed && x.PropertyName == parentProp + ".City").FirstOrDefault() != null) {
                                            cityvalue = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + parentProp + ".City").ToString();
                                        }
                                        if (properties.Where(x => x.IsUsed && x.PropertyName == parentProp + ".State").FirstOrDefault() != null) {
                                            statevalue = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + parentProp + ".State").ToString();
                                        }
                                        if (properties.Where(x => x.IsUsed && x.PropertyName == parentProp + ".Zip").FirstOrDefault() != null) {
                                            postalvalue = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + parentProp + ".Zip").ToString();
                                        }
                                        // Same joining rule as the company header. For example,
                                        // "Reno", "NV" and "89501" give "Reno, NV 89501".
                                        string final = cityvalue + (string.IsNullOrEmpty(cityvalue) ? "" : ", ") + statevalue;
                                        if (!string.IsNullOrEmpty(final) && !string.IsNullOrEmpty(postalvalue)) {
                                            final += " ";
                                        }
                                        final += postalvalue;
                                        if (!string.IsNullOrEmpty(final)) {
                                            element.Add(new XElement("p", final));
                                        }
                                        cityFlag = true;
                                    }
                                } else if ((propName == "Addr2" || propName == "Addr3") && !address3Flag && !printSuiteOnSeperateLine) {
                                    string addr2value = string.Empty;
                                    string addr3value = string.Empty;
                                    if (properties.Where(x => x.IsUsed && x.PropertyName == parentProp + ".Addr2").FirstOrDefault() != null) {
                                        addr2value = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + parentProp + ".Addr2").ToString();
                                    }
                                    if (properties.Where(x => x.IsUsed && x.PropertyName == parentProp + ".Addr3").FirstOrDefault() != null) {
                                        addr3value = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + parentProp + ".Addr3").ToString();
                                    }
                                    string final = addr2value;
                                    if (!string.IsNullOrEmpty(final) && !string.IsNullOrEmpty(addr3value)) {
                                        final += " " + addr3value;
                                    } else if (!string.IsNullOrEmpty(addr3value)) {
                                        final = addr3value;
                                    }
                                    if (!string.IsNullOrEmpty(final)) {
                                        element.Add(new XElement("p", final));
                                    }
                                    address3Flag = true;
                                } else {
                                    // Skips Addr2 and Addr3 only in merged mode, because the
                                    // branch above has already printed them. Everything else, such
                                    // as Country or other fields, is printed here.
                                    if (!(!printSuiteOnSeperateLine && (propName == "Addr2" || propName == "Addr3"))) {
                                        var valuFromSource = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + prop.PropertyName);
                                        // Empty or null values are left out, so no empty caption
                                        // line appears.
                                        if (valuFromSource != null && !string.IsNullOrEmpty(valuFromSource.ToString())) {
                                            // Country and the suite lines print as bare text. Any
                                            // other field gets its caption in bold followed by the
                                            // value.
                                            if (propName != "Country" && propName != "Addr2" && propName != "Addr3") {
                                                element.Add(new XElement("p", new XElement("b", prop.Caption), new XElement("span", valuFromSource.ToHtmlString())));
                                            } else {
                                                element.Add(new XElement("p", valuFromSource.ToHtmlString()));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                case FormSubSectionEnum.ShipAddress: {
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        // The heading is the subsection caption, followed by a fixed
                        // ShipAddress.Addr1 path under the record type as the h4 line.
                        element.Add(new XElement("h3", new XAttribute("class", "editable_color editable_font"), subSect.Caption));

                        element.Add(new XElement("h4", new XAttribute("class", "editable_font"), TemplateHelper.DATA(model, container.FormContainer.RecordType + ".ShipAddress.Addr1")));

                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);
                        foreach (var prop in properties.ToList()) {
                            // Here DATA is called with the property name as stored, without the
                            // record type prefix used in the BillTo/ShipTo case. Null values are
                            // skipped.
                            var v = TemplateHelper.DATA(model, prop.PropertyName);
                            if (v != null) {
                                element.Add(new XElement("p", v.ToHtmlString()));
                            }
                        }
                        break;
                    }
                case FormSubSectionEnum.ShipFooter:
                // Both footer kinds build one shared table. Ship-to fields fill the left column,
                // and totals fill caption/value cells on the right.
                case FormSubSectionEnum.BillFooter: {
                        //Create table and tbody
                        element.Add(new XElement("table", new XElement("tbody",
                            new XAttribute("class", "footer_table_Section"),
                            new XElement("tr", new XAttribute("class", "table_divider_row"),
                                new XElement("td"),
                                new XAttribute("colspan", "6"), ""))));
                        //Check Type of Footer
                        var hasShipTo = listForFooter.Where(s => s == FormSubSectionEnum.ShipFooter).FirstOrDefault();
                        var hasTransferFromTo = listForFooter.Where(s => s == FormSubSectionEnum.BillFooter).FirstOrDefault();
                        IEnumerable<DisplayProperty> propertiesShipTo = new List<DisplayProperty>();
                        IEnumerable<DisplayProperty> propertiesTotals = new List<DisplayProperty>();
                        // Each listed subsection that HasSubSection reports as present supplies
                        // properties. ShipFooter feeds the left column, and any other listed kind
                        // feeds the totals. If the same kind is listed twice, the later entry's
                        // properties replace the earlier ones.
                        foreach (var item in listForFooter) {
                            if (HasSubSection(container, item)) {
                                if (item == FormSubSectionEnum.ShipFooter) {
                                    subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == item).First();
                                    propertiesShipTo = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);
                                } else {
                                    subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == item).First();
                                    propertiesTotals = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);
                                }
                            }
                        }

                        // row is the tbody of the first table in element. That is the footer table
                        // added above only if element held no earlier table.
                        row = element.Descendants("table").FirstOrDefault().Descendants("tbody").FirstOrDefault();
                        // The row count is the longer of the two lists. For example, 3 ship-to
                        // fields and 5 totals give 5 rows, and rows 3 and 4 get an empty left
                        // cell.
                        int totalCount = Math.Max(propertiesShipTo.ToList().Count, propertiesTotals.ToList().Count);

                        for (int i = 0; i < totalCount; i++) {
                            // The loop index is stored as the row's id so that the row can be
                            // found again just below.
                            row.Add(new XElement("tr", new XAttribute("class", "final_row"), new XAttribute("id", i)));

                            XElement thisElement = row.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == i.ToString()).FirstOrDefault();

                            // The left cell shows "Caption : value" across four columns. When the
                            // ship-to list is shorter, an empty four-column cell keeps the totals
                            // in place.
                            if (propertiesShipTo.ToList().Count > i) {
                                thisElement.Add(new XElement("td", new XAttribute("class", "table_info"), new XAttribute("colspan", "4"),
                                        new XElement("b", new XAttribute("class", "editable_color"), propertiesShipTo.OfType<DisplayProperty>().ToList()[i].Caption),
                                         " : ",
                                        TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + propertiesShipTo.ToList()[i].PropertyName)));

                            } else {
                                thisElement.Add(new XElement("td", new XAttribute("class", "table_info"), new XAttribute("colspan", "4")));
                            }

                            // When the totals list is shorter, the row keeps only its left cell
                            // and no padding cells are added.
                            if (propertiesTotals.ToList().Count > i) {
                                var captionsForTotals = propertiesTotals.OfType<DisplayProperty>().ToList()[i].Caption;
                                thisElement.Add(new XElement("td", new XAttribute("class", "table_title editable_color"), captionsForTotals));
                                var valuesForTotals = TemplateHelper.DATA(model, container.FormContainer.RecordType + "." + propertiesTotals.ToList()[i].PropertyName);
                                thisElement.Add(new XElement("td", new XAttribute("class", "table_total"), valuesForTotals));
                            }

                        }
                        break;
                    }
                // Shows the section's CustomMessageFooter text as a single h6 instead of using
                // display properties.
                case FormSubSectionEnum.InstructionsHeader: {
                        var FormSection = container.Sections.Where(s => s.Type == sect).First();
                        var messageFromSetup = string.Empty;
                        if (!string.IsNullOrEmpty(FormSection.CustomMessageFooter)) {
                            messageFromSetup = FormSection.CustomMessageFooter;
                            // The stored message is tried as Base64-encoded UTF-8. If it is not
                            // valid Base64, the exception is swallowed and the stored text is used
                            // as it is.
                            try {
                                byte[] data = Convert.FromBase64String(messageFromSetup);
                                messageFromSetup = Encoding.UTF8.GetString(data);
                            } catch {
                            }
                            // MvcHtmlString.ToHtmlString returns the wrapped string unchanged.
                            // Because it is added as string content of an XElement, any markup in
                            // it is written out as escaped text.
                            messageFromSetup = new MvcHtmlString(messageFromSetup).ToHtmlString();
                        }
                        // A single space stands in for an empty message so the h6 still has
                        // content.
                        element.Add(new XElement("h6", new XAttribute("class", "editable_font"), string.IsNullOrEmpty(messageFromSetup) ? " " : messageFromSetup));
                        break;
                    }
                // Builds a table with one caption row in thead and one tr per line item in tbody.
                // A hidden detail row may follow each line item.
                case FormSubSectionEnum.LineItems: {
                        element.Add(new XElement("table", new XElement("thead"), new XElement("tbody")));
                        row = element.Descendants("table").FirstOrDefault().Descendants("thead").FirstOrDefault();
                        row.Add(new XElement("tr", new XAttribute("class", "editable_color")));
                        var rowValues = row.Descendants("tr").FirstOrDefault();
                        subSect = container.Sections.Where(s => s.Type == sect).First().SubSections.Where(sub => sub.Type == subsection).First();
                        properties = subSect.DisplayUnitsList.OfType<DisplayProperty>().Where(p => p.IsUsed);
                        foreach (var prop in properties.ToList()) {
                            rowValues.Add(new XElement("td", new XElement("label", new XAttribute("class", "data-label textarea editable_font editable_color"), prop.Caption)));
                        }

                        // From here on, row is the tbody that receives the line-item rows.
                        row = element.Descendants("table").FirstOrDefault().Descendants("tbody").FirstOrDefault();
                        XElement currentRow = null;
                        // Id numbers the main rows and is also the suffix of each detail row's
                        // ids. It is advanced once per line item, including when building the
                        // details fails.
                        int Id = 0;
                        // If loading the record or its lines fails, or anything else fails outside
                        // the per-line try, the table stops where it is. The catch at the end then
                        // adds one empty cell.
                        try {
                            var typeRow = DataServiceHelper.GetType(container.FormContainer.RecordType);
                            // The record is taken from model.Objects by the record type's name and
                            // converted to the runtime type that DataServiceHelper maps it to.
                            // dynamic is used so that members such as Steps, Lines and LineItems
                            // can be read without a cast.
                            dynamic instance = Convert.ChangeType(model.Objects[container.FormContainer.RecordType.ToString()], typeRow);
                            dynamic service = DataServiceHelper.GetService(DataServiceHelper.GetRecordType((int)container.FormContainer.RecordType), AppSession);
                            List<LineItem> list_ls = null;
                            dynamic getLineItems;
                            // Work orders and disassemblies have no direct line list. Their lines
                            // are the Components of each step, or, when filters are set, a
                            // filtered query run once per step.
                            if (instance is WorkOrder || instance is Disassembly) {
                                List<int> wosId = new List<int>();
                                IEnumerable<WorkOrderStep> steps = instance.Steps;

                                if (container.Filters != null) {
                                    // Filters apply only when they have fields or filter logic. A
                                    // Filters object with neither falls back to the unfiltered
                                    // components.
                                    if (container.Filters.Fields.Count > 0 || !string.IsNullOrEmpty(container.Filters.FilterLogic)) {
                                        list_ls = new List<LineItem>();
                                        foreach (var step in steps) {
                                            // A fresh filter is built for each step, and the
                                            // container's fields are copied into it, so adding the
                                            // ParentId condition does not change
                                            // container.Filters.
                                            Filter tmpfilter = new Filter();

                                            tmpfilter.Fields = new List<FilterField>();
                                            container.Filters.Fields.ForEach(
                                            delegate (FilterField f) {
                                                tmpfilter.Fields.Add(f);
                                            });
                                            // This hidden condition limits the query to lines
                                            // whose ParentId equals the current step's Id.
                                            tmpfilter.Fields.Add(new FilterField() {
                                                IsHidden = true,
                                                PropertyName = "ParentId",
                                                FilterValueArray = step.Id.ToString(),
                                                Operator = FilterOpEnum.ncEqualTo,
                                                FieldType = DataTypeEnum.ncInt
                                            });
                                            // Each step's results are appended to list_ls, so the
                                            // lines come out grouped by step, in step order. The
                                            // query asks for page 1 with very large page limits.
                                            list_ls.AddRange(((IEnumerable<LineItem>)service.GetListWithPaging(instance, new Paging() {
                                                MaxRecordsPerPage = 10000000,
                                                PageNumber = 1,
                                                RecordsPerPage = 100000000,
                                                TotalRecords = 100000000
                                            }, tmpfilter)).ToList());
                                        }
                                        getLineItems = list_ls;
                                    } else {
                                        getLineItems = steps.SelectMany(se => se.Components);
                                    }
                                } else {
                                    getLineItems = steps.SelectMany(se => se.Components);
                                }
                            } else if (instance is FulfillmentSalesOrder) {
                                // Fulfillment sales order lines are converted by
                                // FulfillmentSOLineFillSOLineService before they are rendered.
                                FulfillmentSOLineFillSOLineService fsf = new FulfillmentSOLineFillSOLineService();
                                getLineItems = fsf.GetFulfillmentSOLineFillSOLineServiceObj(instance.Lines);
                            } else {
                                // For all other records, the container's filters are passed to the
                                // service query unchanged when they have fields or logic.
                                // Otherwise the record's own LineItems are used.
                                if (container.Filters != null) {
                                    if (container.Filters.Fields.Count > 0 || !string.IsNullOrEmpty(container.Filters.FilterLogic)) {
                                        list_ls = ((IEnumerable<LineItem>)service.GetListWithPaging(instance,
                                        new Paging() {
                                            MaxRecordsPerPage = 10000000,
                                            PageNumber = 1,
                                            RecordsPerPage = 100000000,
                                            TotalRecords = 100000000
                                        }, container.Filters)).ToList();
                                    }
                                }
                                if (list_ls != null) {
                                    getLineItems = list_ls;
                                } else {
                                    getLineItems = instance.LineItems;
                                }
                            }
                            foreach (var rowInfo in getLineItems) {
                                row.Add(new XElement("tr", new XAttribute("id", Id)));
                                // Main rows are found again by their numeric id. Detail ids carry
                                // text prefixes, so they never match this lookup.
                                currentRow = row.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == Id.ToString()).FirstOrDefault();
                                List<CustomFieldData> lstcustomdata = new List<CustomFieldData>();
                                foreach (var prop in properties.ToList()) {
                                    // The ImageFile column is read by reflection and must be a
                                    // string. If it is empty, or if resolving the image path
                                    // returns an empty string, a fixed placeholder image is used.
                                    if (prop.PropertyName == "ImageFile") {
                                        string value = (string)rowInfo.GetType().GetProperty(prop.PropertyName).GetValue(rowInfo, null);
                                        var v = "~/content/webimages/no_preview_img.jpg";
                                        if (!String.IsNullOrEmpty(value)) {
                                            FenneNix.ItemImage ii = new FenneNix.ItemImage() {
                                                PhysicalPath = value,
                                                IsAwsHosted = SystemVariables.IsAWSHosted
                                            };
                                            // A value whose Left(4), lowercased, equals "http" is
                                            // flagged as a web resource before the image path is
                                            // resolved.
                                            if (value.Left(4).ToLower() == "http") {
                                                ii.IsWebResource = true;
                                            }
                                            v = SessionHelper.GetImagePath(ii);
                                            if (v.Length == 0) { v = "~/content/webimages/no_preview_img.jpg"; }
                                        }
                                        currentRow.Add(new XElement("td", new XElement("img", new XAttribute("src", v), new XAttribute("width", 70))));
                                    } else {
                                        // Every other column is rendered by
                                        // TemplateHelper.LINEITEM from the line object and the
                                        // property name.
                                        currentRow.Add(new XElement("td",
                                        new XElement("label", new XAttribute("class", "item_table_font_color"), TemplateHelper.LINEITEM(model, rowInfo, prop.PropertyName))));
                                    }
                                }
                                // If building the details for one line fails, the catch moves on
                                // to the next line. The main row already added stays in the table.
                                try {
                                    if (container.DetailsOption.Type != (int)DisplayDetailsLineItemsEnum.None) {
                                        // The detail row starts hidden. It is switched to
                                        // table-row only after its content has been built.
                                        row.Add(new XElement("tr", new XAttribute("id", "line_item_details_row_id" + Id.ToString()), new XAttribute("style", "display:none")));
                                        XElement currentRowDetails = row.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "line_item_details_row_id" + Id.ToString()).FirstOrDefault();
                                        // The blank first cell indents the details under the main
                                        // row, and the second cell spans ten columns and holds a
                                        // nested table.
                                        currentRowDetails.Add(new XElement("td", " "));
                                        currentRowDetails.Add(new XElement("td", new XAttribute("id", "line_item_details_col_id" + Id.ToString()), new XAttribute("colspan", "10")));
                                        XElement currentRowDetailsCol = currentRowDetails.Descendants("td").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "line_item_details_col_id" + Id.ToString()).FirstOrDefault();
                                        currentRowDetailsCol.Add(new XElement("table", new XAttribute("id", "line_item_details_table_id" + Id.ToString())));
                                        XElement currentRowDetailsColTab = currentRowDetailsCol.Descendants("table").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "line_item_details_table_id" + Id.ToString()).FirstOrDefault();
                                        currentRowDetailsColTab.Add(new XElement("thead"), new XElement("tbody"));
                                        XElement tableRowDetailsThead = currentRowDetailsColTab.Descendants("thead").FirstOrDefault();
                                        XElement tableRowDetailsTBody = currentRowDetailsColTab.Descendants("tbody").FirstOrDefault();
                                        tableRowDetailsThead.Add(new XElement("tr", new XAttribute("id", "table_thead_tr_lineItemDetails" + Id.ToString()), new XAttribute("class", "editable_color")));
                                        XElement rowValuesLI = tableRowDetailsThead.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "table_thead_tr_lineItemDetails" + Id.ToString()).FirstOrDefault();

                                        dynamic createLine = null;
                                        // Every detail type except NetSelections fills a generic
                                        // nested table from tmp_da. NetSelections is handled by
                                        // the style matrix branch further down.
                                        if (container.DetailsOption.Type != (int)DisplayDetailsLineItemsEnum.NetSelections) {
                                            bool idFlg = false;
                                            bool isSerial = false;
                                            // With no detail display units, no nested content is
                                            // built, but the detail row is still made visible
                                            // below.
                                            if (container.DetailsOption.DisplayUnits.Count > 0) {

                                                dynamic tmp_da = null;
                                                int idToLineItemsDetail = 1;
                                                // Kit sales order and kit ship document lines in
                                                // FromSelections mode list their Selections.
                                                if (rowInfo is KitSalesOrderLineItem && container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.FromSelections) {
                                                    tmp_da = rowInfo.Selections;
                                                } else if (rowInfo is KitShipDocLineItem && container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.FromSelections) {
                                                    tmp_da = rowInfo.Selections;
                                                } else if (rowInfo is ConfigBOMSalesOrderLineItem && container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.FromSelections) {
                                                    if (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.FromDates) {
                                                        tmp_da = rowInfo.Dates;
                                                    } else {
                                                        tmp_da = rowInfo.LinkedSelections;
                                                    }
                                                } else if (rowInfo is RegularSalesOrderLineItem || rowInfo is PurchaseOrderLineItem) {
                                                    tmp_da = rowInfo.Dates;

                                                    // Custom field definitions are fetched from the
                                                    // service for the line's date record type and passed
                                                    // to SetupCustomFields.
                                                    var sessionInfo = SessionHelper.GetSessionInfo();
                                                    var customFieldDataService = new CustomFieldDataService(sessionInfo);
                                                    if (rowInfo is RegularSalesOrderLineItem) {
                                                        dynamic service_cf = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItemShipDate, sessionInfo);
                                                        dynamic definition = service_cf.GetCustomFieldDefinitions();
                                                        List<CustomFieldData> customFieldData = customFieldDataService.SetupCustomFields("tblSalesOrderShipDate", definition);
                                                    } else {
                                                        dynamic service_cf = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrderLineItemDate, sessionInfo);
                                                        dynamic definition = service_cf.GetCustomFieldDefinitions();
                                                        List<CustomFieldData> customFieldData = customFieldDataService.SetupCustomFields("tblSalesOrderShipDate", definition);
                                                    }
                                                } else if (rowInfo is DocFillLotOrSerial || (rowInfo is ShipDocLineItem && (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.BomComponents || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.DocFillLotOrSerial) || (rowInfo is DocFillLotOrSerial || (rowInfo is AdjustmentLineItem && (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.BomComponents || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.DocFillLotOrSerial) || (rowInfo is DocFillLotOrSerial || (rowInfo is ReceiverLineItem && (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.BomComponents || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.DocFillLotOrSerial) || (rowInfo is DocFillLotOrSerial || (rowInfo is WorkOrderComponent && (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.BomComponents || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.DocFillLotOrSerial) || (rowInfo is DocFillLotOrSerial || rowInfo is TransferLineItem && (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.BomComponents || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.TransferToBins || container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.TransferBins)))))))))) {
                                                    // idFlg sends non-serial bin details through the
                                                    // filtered property set below.
                                                    idFlg = true;
                                                    // Only track-quantity item types get details. For
                                                    // any other type, tmp_da stays null and no nested
                                                    // table is built.
                                                    if (ConversionsHelper.IsTrackQuantityType(rowInfo.ItemType)) {
                                                        if (rowInfo.TrackLotOrSerial) {
                                                            var thisItem = (FillLineItem)rowInfo;
                                                            // isSerial makes the filtered branch below be
                                                            // skipped, so lot and serial rows are rendered with
                                                            // all of the detail display units.
                                                            isSerial = true;
                                                            var sessionInfo = SessionHelper.GetSessionInfo();
                                                            var customFieldDataService = new CustomFieldDataService(sessionInfo);
                                                            DocFillLotOrSerialService service_tmp_da = new DocFillLotOrSerialService(sessionInfo);
                                                            customFieldDataService.SetupCustomFields(service_tmp_da.TableName, null, false);
                                                            var filter_ser_lots = new List<FilterField>();
                                                            // The ids of every lot or serial under every bin are
                                                            // joined with commas. When there are none, an empty
                                                            // list is used and no query runs.
                                                            if (string.Join(",", thisItem.Bins.SelectMany(b => b.LotOrSerials).Select(f => f.Id)).Length == 0) {
                                                                tmp_da = new List<DocFillLotOrSerial>();
                                                            } else {
                                                                // For example, ids 12 and 15 give the value "12,15"
                                                                // for the In condition on Id.
                                                                filter_ser_lots.Add(new FilterField() { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", thisItem.Bins.SelectMany(b => b.LotOrSerials).Select(f => f.Id)) });
                                                                tmp_da = service_tmp_da.List(filter_ser_lots, null, "");
                                                                // The loaded list is passed to PrepareListForDisplay
                                                                // before it is rendered.
                                                                service_tmp_da.PrepareListForDisplay(tmp_da);
                                                            }
                                                        } else {
                                                            if (rowInfo is TransferLineItem) {
                                                                // For transfers, TransferBins lists the source Bins
                                                                // and TransferToBins lists ToBins. BomComponents
                                                                // leaves tmp_da null, so no nested table is built.
                                                                switch (DataServiceHelper.GetDisplayDetailsLineItemsEnum(container.DetailsOption.Type)) {
                                                                    case DisplayDetailsLineItemsEnum.TransferBins:
                                                                        tmp_da = rowInfo.Bins;
                                                                        break;
                                                                    case DisplayDetailsLineItemsEnum.TransferToBins:
                                                                        tmp_da = rowInfo.ToBins;
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }

                                                            } else {
                                                                // For other non-serial lines, the details are the
                                                                // line's Bins.
                                                                tmp_da = rowInfo.Bins;
                                                            }
                                                        }
                                                    }
                                                } else {
                                                    // Lines that match no detail source get an empty
                                                    // list, so neither rendering branch below runs for
                                                    // them.
                                                    createLine = rowInfo;
                                                    tmp_da = new List<object>();
                                                }

                                                // For bin details, only display units whose
                                                // PropertyName is a key among the property units for
                                                // record type 1120's full list are used. Both the
                                                // captions and the cells use that filtered set.
                                                if (tmp_da != null && tmp_da.Count > 0 && idFlg && !isSerial) {
                                                    List<PropertyUnit> propertyUnits = SessionHelper.GetPropertyUnits((RecordTypeEnum)1120, LayoutTypeEnum.FullList, null, false, false);
                                                    List<DisplayProperty> detailProperties = new List<DisplayProperty>();
                                                    foreach (DisplayProperty detailProp in container.DetailsOption.DisplayUnits) {
                                                        if (propertyUnits.Exists(e => e.Key == detailProp.PropertyName)) {
                                                            detailProperties.Add(detailProp);
                                                        }
                                                    }
                                                    foreach (var prop in detailProperties.Where(d => d.IsUsed).ToList()) {
                                                        rowValuesLI.Add(new XElement("td", new XElement("label", new XAttribute("class", "data-label textarea editable_font editable_color"), prop.Caption)));
                                                    }
                                                    // Detail rows are numbered from 1 for each line
                                                    // item, so their ids are unique only within one
                                                    // nested table.
                                                    foreach (var rowInfoDetails in tmp_da) {
                                                        tableRowDetailsTBody.Add(new XElement("tr", new XAttribute("id", "table_tbody_tr_lineItemDetails" + idToLineItemsDetail.ToString())));
                                                        XElement currentRowRowInfoDetails = tableRowDetailsTBody.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "table_tbody_tr_lineItemDetails" + idToLineItemsDetail.ToString()).FirstOrDefault();
                                                        foreach (var prop in detailProperties.Where(d => d.IsUsed).ToList()) {
                                                            currentRowRowInfoDetails.Add(new XElement("td",
                                                            new XElement("label", new XAttribute("class", "item_table_font_color"),
                                                            TemplateHelper.LINEITEM(model, rowInfoDetails, prop.PropertyName))));
                                                        }
                                                        idToLineItemsDetail++;
                                                    }
                                                } else if (tmp_da != null && tmp_da.Count > 0 && !(rowInfo is StyleShipDocLineItem) && !(rowInfo is StyleSalesOrderLineItem) && !(rowInfo is StylePurchaseOrderLineItem)) {

                                                    foreach (var prop in container.DetailsOption.DisplayUnits.Where(d => d.IsUsed).ToList()) {
                                                        rowValuesLI.Add(new XElement("td", new XElement("label", new XAttribute("class", "data-label textarea editable_font editable_color"), prop.Caption)));
                                                    }
                                                    foreach (var rowInfoDetails in tmp_da) {
                                                        tableRowDetailsTBody.Add(new XElement("tr", new XAttribute("id", "table_tbody_tr_lineItemDetails" + idToLineItemsDetail.ToString())));
                                                        XElement currentRowRowInfoDetails = tableRowDetailsTBody.Descendants("tr").Where(d => d.Attribute("id") != null).Where(a => a.Attribute("id").Value == "table_tbody_tr_lineItemDetails" + idToLineItemsDetail.ToString()).FirstOrDefault();
                                                        foreach (var prop in container.DetailsOption.DisplayUnits.Where(d => d.IsUsed).ToList()) {
                                                            currentRowRowInfoDetails.Add(new XElement("td",
                                                            new XElement("label", new XAttribute("class", "item_table_font_color"),
                                                            TemplateHelper.LINEITEM(model, rowInfoDetails, prop.PropertyName))));
                                                        }
                                                        idToLineItemsDetail++;
                                                    }
                                                }
                                            }
                                            // Reached whenever the generic branch finishes, even
                                            // when no detail rows were added.
                                            currentRowDetails.Attribute("style").Value = "display:table-row";
                                        } else if (container.DetailsOption.Type == (int)DisplayDetailsLineItemsEnum.NetSelections) {
                                            // Only style ship document, sales order and purchase
                                            // order lines produce a style matrix. For any other
                                            // line s stays null, and the detail row stays hidden.
                                            StyleWizardModel s = null;
                                            if (rowInfo is StyleShipDocLineItem) {
                                                createLine = (StyleShipDocLineItem)rowInfo;
                                                // A ship document line builds its wizard model from
                                                // its transaction type, document number, line number
                                                // and item id. The sales and purchase lines pass the
                                                // line object itself.
                                                s = new StyleWizardModel(createLine.TranType, createLine.DocNo, createLine.LineNo, createLine.ItemRef.Id);
                                            } else if (rowInfo is StyleSalesOrderLineItem) {
                                                createLine = (StyleSalesOrderLineItem)rowInfo;
                                                s = new StyleWizardModel(createLine);
                                            } else if (rowInfo is StylePurchaseOrderLineItem) {
                                                createLine = (StylePurchaseOrderLineItem)rowInfo;
                                                s = new StyleWizardModel(createLine);
                                            }
                                            if (s != null) {
                                                // The header row and body of the nested table are
                                                // handed to BuildStyleMatrix, and the detail row is
                                                // shown afterwards.
                                                BuildStyleMatrix(s, rowValuesLI, tableRowDetailsTBody);
                                                currentRowDetails.Attribute("style").Value = "display:table-row";
                                            }
                                        }
                                    }
                                } catch (Exception) {
                                    // Id is still advanced, matching the normal path, so the next
                                    // line item's ids cannot collide with a partly built detail
                                    // row.
                                    Id++;
                                    continue;
                                }
                                Id++;
                            }
                        } catch {
                            // Adds an empty cell to the last main row that was started. If the
                            // failure came before the first row, the table keeps only its caption
                            // row.
                            if (currentRow != null) {
                                currentRow.Add(new XElement("td",
                                new XElement("label", new XAttribute("class", "item_table_font_color"), String.Empty)));
                            }
                        }
                        break;
                    }
            }
        }

    }
}
