/*
 * Rebuilds the preview form's three sections, header, items and footer, for the current
 * PrimaryRecordType, filling each subsection with candidate display units plus the names of the
 * ones chosen for display. A switch on the record type sets the defaults: line item columns,
 * address blocks, total fields and the line item record type. When a saved form is passed in, its
 * chosen property lists, used flags, captions, footer message and details printing option replace
 * those defaults subsection by subsection. Two helpers supply the candidate properties of a
 * non-primary record type and the default property names of an address block.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using static ELVODEX.SessionHelper;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FenneNix.FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// savedContainer is null for a form that has no saved layout yet, and every default below
        /// is used as is; otherwise each subsection reads its choices back from the matching saved
        /// subsection found by section and subsection type.
        /// </summary>
        private void LoadDisplayContainersSections(FormEditModel savedContainer)
        {
            // Sections is replaced rather than cleared, so every call rebuilds the whole layout
            // from scratch and nothing from a previous call survives.
            Data.Container.Sections = new List<FormSection>();

            //HEADER SECTION
            FormSection headerSection = new FormSection
            {
                DisplayOrder = 1,
                Type = FormSectionEnum.Header,
                SubSections = new List<FormSubSection>(),
            };

            // Default header fields for a new form; they carry the "Company." prefix because the
            // candidate units from GetNonPrimaryDisplayUnits(Company, true) are named that way,
            // e.g. "Company.City".
            string[] headerSectionProperties = new string[] {
                "Company.CompanyName", "Company.Addr2", "Company.Addr3",
                "Company.City", "Company.State", "Company.PostalCode"
            };

            // Candidate pool for the company block: every company property with a "Company."
            // prefix, ordered by caption.
            var companyPropUnits = GetNonPrimaryDisplayUnits(RecordTypeEnum.Company, true);

            bool isHeaderSectionUsed = true;
            // The saved selection and used flag replace the defaults only when the saved company
            // subsection still holds a DisplayComposite; otherwise the default field list and a
            // used flag of true stay.
            if (savedContainer != null)
            {
                var headerSub = getSubSection(savedContainer, FormSectionEnum.Header, FormSubSectionEnum.Company);
                var headerDu = headerSub.DisplayUnitsList.OfType<DisplayComposite>().FirstOrDefault();
                if (headerDu != null)
                {
                    isHeaderSectionUsed = headerDu.IsUsed;
                    headerSectionProperties = getUsedSubSection(headerSub);
                }
            }

            // One counter numbers all header subsections in creation order, so for an InvoiceSales
            // form the company block gets 1, BillAddress 2, ShipAddress 3, property header 4,
            // property footer 5 and contact 6 when present.
            int subCounter = 1;

            FormSubSection headerSubSection = new FormSubSection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.Company,
                DisplayUnitsList = new List<DisplayUnit>{
                        new DisplayComposite {
                            Row = 7,
                            Column = 2,
                            DisplayAs = typeof(Company).Name,
                            PropertyName = "Company",
                            ShowLabel = true,
                            LabelTag = TagEnum.TR,
                            IsUsed = isHeaderSectionUsed,
                        }
                    }
            };

            setSectionDisplayUnits(
                headerSubSection,
                companyPropUnits,
                headerSectionProperties);

            headerSection.SubSections.Add(headerSubSection);

            // Property metadata of the primary record type; below it is searched by ParentProperty
            // to find the child fields of each address block.
            var entityPropertyUnits = Data.PropertyUnits[PrimaryRecordType];

            // Per-type defaults filled by the switch: columnsToCenter holds the total fields for
            // the summary, addInfoProperties maps an address subsection type to the address
            // property that feeds it, and the other lists are the fields preselected in the
            // header, the property footer, the line item grid and the footer.
            List<string> columnsToCenter = new List<string>();
            Dictionary<FormSubSectionEnum, string> addInfoProperties = new Dictionary<FormSubSectionEnum, string>();
            List<string> nonTransactionProperties = new string[] { "DocNo", "Date" }.ToList();
            List<string> headerFooterProperties = new List<string>();
            List<string> transactionLineItemProperties = new List<string>();
            List<string> footerProperties = new string[] { "RecordInfo.CreatedBy", "Memo" }.ToList();

            RecordTypeEnum lineItemType = RecordTypeEnum.None;
            // Any record type without a case here throws NotImplementedException, so a new record
            // type needs its own case before its form can be previewed.
            switch (PrimaryRecordType)
            {
                case RecordTypeEnum.InvoiceSales:
                case RecordTypeEnum.Sheet:
                case RecordTypeEnum.Bill:
                case RecordTypeEnum.Check:
                    // Sales-style documents show Price and PriceExt on their lines, while the
                    // purchase and inventory cases below show Cost and CostExt.
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description", "Quantity", "Price", "PriceExt", "UomRef.Name"}.ToList();
                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "BillAddress");
                    addInfoProperties.Add(FormSubSectionEnum.ShipAddress, "ShipAddress");

                    // Bill adds RefundAmount and BalanceAmount, Sheet stops at TotalAmount, and
                    // InvoiceSales and Check add PaidAmount and BalanceAmount.
                    if (PrimaryRecordType == RecordTypeEnum.Bill)
                    {
                        columnsToCenter = new string[]
                        {"SubTotalAmount", "ShipAmount", "DiscountAmount", "TaxAmount", "TotalAmount", "RefundAmount", "BalanceAmount"
                    }.ToList();
                    }
                    else if (PrimaryRecordType == RecordTypeEnum.Sheet)
                    {
                        columnsToCenter = new string[]
                        {"SubTotalAmount", "ShipAmount", "DiscountAmount", "TaxAmount", "TotalAmount"
                    }.ToList();
                    }
                    else
                    {
                        columnsToCenter = new string[]
                        {"SubTotalAmount", "ShipAmount", "DiscountAmount", "TaxAmount", "TotalAmount", "PaidAmount", "BalanceAmount"
                    }.ToList();
                    }

                    if (PrimaryRecordType == RecordTypeEnum.InvoiceSales
                            || PrimaryRecordType == RecordTypeEnum.Sheet)
                    {
                        nonTransactionProperties = new string[] { "DocNo", "Date", "Term", "PromiseDate" }.ToList();
                    }

                    // Each of the four case labels passes this test, so every record type in this
                    // group uses InvoiceSalesDetail as its line item record type.
                    if (PrimaryRecordType == RecordTypeEnum.InvoiceSales || PrimaryRecordType == RecordTypeEnum.Sheet
                            || PrimaryRecordType == RecordTypeEnum.Check || PrimaryRecordType == RecordTypeEnum.Bill)
                    {
                        lineItemType = RecordTypeEnum.InvoiceSalesDetail;
                    }
                    break;
                case RecordTypeEnum.PurchaseOrder:
                case RecordTypeEnum.Prepaid:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description", "Quantity", "Cost", "CostExt", "UomRef.Name"}.ToList();
                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "BillAddress");
                    addInfoProperties.Add(FormSubSectionEnum.ShipAddress, "ShipAddress");

                    columnsToCenter = new string[] { "TotalAmount" }.ToList();
                    // PurchaseOrder and Prepaid share line columns and address blocks and differ
                    // only in the line item record type.
                    if (PrimaryRecordType == RecordTypeEnum.PurchaseOrder)
                        lineItemType = RecordTypeEnum.PurchaseOrderLineItem;
                    else
                        lineItemType = RecordTypeEnum.PrepaidDetail;
                    break;
                case RecordTypeEnum.ReceiptPurchase:
                case RecordTypeEnum.CreditPurchase:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description", "Quantity", "Cost", "CostExt", "UomRef.Name"}.ToList();

                    // Receipts and purchase credits get only a BillAddress block, and both use
                    // ReceiptPurchaseDetail for their lines.
                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "BillAddress");

                    if (PrimaryRecordType == RecordTypeEnum.CreditPurchase)
                    {
                        columnsToCenter = new string[] { "TotalAmount" }.ToList();
                    }
                    else
                    {
                        columnsToCenter = new string[] { "SubTotalAmount", "TotalChargesAmount", "TotalAmount" }.ToList();
                    }

                    lineItemType = RecordTypeEnum.ReceiptPurchaseDetail;
                    break;
                // Production and Assembly add no address blocks, so the address loop below creates
                // no subsections for them.
                case RecordTypeEnum.Production:
                case RecordTypeEnum.Assembly:
                    transactionLineItemProperties = new string[] {
                        "StepRef.Name", "LineNo", "ItemRef.Name", "Description",
                        "Quantity", "StdCost", "StdCostExt",
                        "UomRef.Name"}.ToList();

                    columnsToCenter = new string[] { "TotalStdCostAmount" }.ToList();
                    lineItemType = RecordTypeEnum.AssemblyDetail;
                    break;
                case RecordTypeEnum.Location:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description",
                        "Quantity", "Cost", "CostExt",
                        "UomRef.Name"}.ToList();
                    // Location fills the BillAddress subsection from the "Address" property, so
                    // the address defaults become "Address.Addr1" through "Address.Zip".
                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "Address");
                    lineItemType = RecordTypeEnum.LocationDetail;
                    columnsToCenter = new string[] { "TotalAmount" }.ToList();
                    break;
                case RecordTypeEnum.TCCSales:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description",
                        "Amount"}.ToList();
                    columnsToCenter = new string[] { "TotalAmount" }.ToList();
                    lineItemType = RecordTypeEnum.TCCSalesDetail;
                    break;
                case RecordTypeEnum.Transfer:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description",
                        "Quantity","UomRef.Name"}.ToList();

                    // Transfer maps its source and destination addresses onto the bill and ship
                    // subsection types and sets no totals, so its summary starts empty.
                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "FromAddress");
                    addInfoProperties.Add(FormSubSectionEnum.ShipAddress, "ToAddress");

                    lineItemType = RecordTypeEnum.TransferDetail;
                    break;
                case RecordTypeEnum.SalesOrder:
                    transactionLineItemProperties = new string[] {
                        "LineNo", "ItemRef.Name", "Description", "BinRef.Name", "LotOrSerialNo",
                        "QuantityAllocated", "UomRef.Name"}.ToList();
                    // Sales orders start with no footer fields selected, and their single address
                    // block reads from "ShipAddress" under the BillAddress subsection type.
                    nonTransactionProperties = new string[] { "DocNo", "OrderDate" }.ToList();
                    footerProperties = new List<string>();

                    addInfoProperties.Add(FormSubSectionEnum.BillAddress, "ShipAddress");
                    lineItemType = RecordTypeEnum.SalesOrderLineItem;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Names of the address properties in use; this query is deferred and is read only when
            // the property header pool is built, after the dictionary is complete.
            var exludedProps = addInfoProperties.Select(d => d.Value);

            string[] defaultAddressProps;
            foreach (var addInfo in addInfoProperties)
            {
                bool isAddressSectionUsed = true;
                string sectionCaption = string.Empty;
                // Default for a new form, e.g. "BillAddress" gives "BillAddress.Addr1",
                // "BillAddress.Addr2", "BillAddress.City", "BillAddress.State" and
                // "BillAddress.Zip".
                defaultAddressProps = GetDefaultAddressProperties(addInfo.Value);
                if (savedContainer != null)
                {
                    var addSub = getSubSection(savedContainer, FormSectionEnum.Header, addInfo.Key);
                    var addressDu = addSub.DisplayUnitsList.OfType<DisplayComposite>().FirstOrDefault();
                    if (addressDu != null)
                    {
                        isAddressSectionUsed = addressDu.IsUsed;
                        defaultAddressProps = getUsedSubSection(addSub);
                    }
                    // The saved caption is kept even when the saved subsection has no
                    // DisplayComposite; only the field list and used flag depend on that
                    // composite.
                    sectionCaption = addSub.Caption;
                }

                // Candidates are the container's existing DisplayProperty units whose PropertyName
                // equals the key of a primary-type property whose parent is this address.
                var addVendorPropUnits =
                (from d in Data.Container.DisplayUnits.OfType<DisplayProperty>()
                 join p in entityPropertyUnits.Where(z => z.ParentProperty == addInfo.Value)
                 on d.PropertyName equals p.Key
                 select d).ToList();

                FormSubSection subSection1 = new FormSubSection
                {
                    DisplayOrder = subCounter++,
                    Type = addInfo.Key,
                    DisplayUnitsList = new List<DisplayUnit>
                        {
                            new DisplayComposite {
                                Row = 7, Column = 2,
                                DisplayAs = typeof(PhysicalAddress).Name,
                                PropertyName = addInfo.Value,
                                ShowLabel = true, LabelTag = TagEnum.TR,
                                IsUsed = isAddressSectionUsed,
                            }
                        }
                };

                // An empty saved caption falls back to the generated address name for this
                // subsection type and record type.
                if (string.IsNullOrEmpty(sectionCaption))
                {
                    subSection1.Caption = GetAddressName(addInfo.Key, PrimaryRecordType);
                }
                else
                {
                    subSection1.Caption = sectionCaption;
                }

                setSectionDisplayUnits(
                   subSection1,
                   addVendorPropUnits,
                   defaultAddressProps);

                headerSection.SubSections.Add(subSection1);
            }
            //END ADD INFO SECTION

            //PROPERTIES COLUMN HEADERS
            var propHeaderPropNames = columnsToCenter.Concat(
                entityPropertyUnits.Where(p =>
                        exludedProps.Contains(p.ParentProperty)).Select(p => p.Key).ToArray()
            ).ToArray();

            // The pool shared by the property header, the property footer in the header section
            // and the footer subsection combines the total fields with every property key under
            // any address property in use.
            var propHeaderPropUnits = getSectionDisplayUnits(propHeaderPropNames);

            FormSubSection subSection = new FormSubSection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.PropertyHeader,
                DisplayUnitsList = new List<DisplayUnit>()
            };

            // The same array variable is reused for every subsection's selected names, so each
            // block below sets it before use; here the default is the non-transaction fields, e.g.
            // "DocNo" and "Date".
            defaultAddressProps = nonTransactionProperties.ToArray();
            if (savedContainer != null)
            {
                var propHeaderSubSection = getSubSection(savedContainer, FormSectionEnum.Header, FormSubSectionEnum.PropertyHeader);
                // Unlike the company and address blocks, this saved selection is taken without
                // checking for a DisplayComposite first.
                defaultAddressProps = getUsedSubSection(propHeaderSubSection);
            }

            setSectionDisplayUnits(
                subSection,
                propHeaderPropUnits,
                defaultAddressProps);
            headerSection.SubSections.Add(subSection);
            //END PROPERTIES COLUMN HEADERS

            //FOOTER SECTION
            subSection = new FormSubSection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.PropertyFooter,
                DisplayUnitsList = new List<DisplayUnit>()
            };

            // headerFooterProperties stays empty in every case, so on a new form this subsection
            // starts with nothing selected.
            defaultAddressProps = headerFooterProperties.ToArray();
            if (savedContainer != null)
            {
                var footerSubSection = getSubSection(savedContainer, FormSectionEnum.Header, FormSubSectionEnum.PropertyFooter);
                defaultAddressProps = getUsedSubSection(footerSubSection);
            }

            setSectionDisplayUnits(subSection, propHeaderPropUnits, defaultAddressProps);
            headerSection.SubSections.Add(subSection);
            //END FOOTER SECTION

            //CONTACT SECTION
            if (CheckIfHaveContactRefProp(PrimaryRecordType))
            {
                // The contact block starts with no fields selected, whether the form is new or
                // saved.
                string captionForContact = string.Empty;
                defaultAddressProps = new string[0];
                bool isContactSectionUsed = true;
                if (savedContainer != null)
                {
                    var contactSub = getSubSection(savedContainer, FormSectionEnum.Header, FormSubSectionEnum.Contact);
                    var contactDu = contactSub.DisplayUnitsList.OfType<DisplayComposite>().FirstOrDefault();
                    // A saved contact subsection without a DisplayComposite is marked unused,
                    // whereas a new form marks it used.
                    if (contactDu != null)
                        isContactSectionUsed = contactDu.IsUsed;
                    else
                        isContactSectionUsed = false;

                    defaultAddressProps = getUsedSubSection(contactSub);
                    captionForContact = contactSub.Caption;
                }

                // Candidates are contact properties named with a "Contact." prefix.
                var contactPropUnits = GetNonPrimaryDisplayUnits(RecordTypeEnum.Contact, true);

                FormSubSection subSectionContact = new FormSubSection
                {
                    DisplayOrder = subCounter++,
                    Type = FormSubSectionEnum.Contact,
                    DisplayUnitsList = new List<DisplayUnit>
                        {
                            new DisplayComposite {
                                Row = 7, Column = 2,
                                DisplayAs = typeof(Contact).Name,
                                PropertyName = "Contact",
                                ShowLabel = true,
                                LabelTag = TagEnum.TR,
                                IsUsed = isContactSectionUsed
                            }
                        }
                };

                if (string.IsNullOrEmpty(captionForContact))
                {
                    // A missing or empty saved caption falls back to the CONTACTFORMEDIT resource
                    // label.
                    subSectionContact.Caption = Resources.MiscLabels.CONTACTFORMEDIT;
                }
                else
                {
                    subSectionContact.Caption = captionForContact;
                }

                setSectionDisplayUnits(
                    subSectionContact,
                    contactPropUnits,
                    defaultAddressProps);

                headerSection.SubSections.Add(subSectionContact);
            }

            // The header section is added only after the optional contact block, so it holds all
            // of its subsections once it is in the list.
            Data.Container.Sections.Add(headerSection);
            //END CONTACT SECTION

            //BODY SECTION
            subCounter = 1;
            // Body subsection numbering restarts at 1, because DisplayOrder is counted per
            // section.
            FormSection bodySection = new FormSection
            {
                DisplayOrder = 2,
                Type = FormSectionEnum.Items,
                SubSections = new List<FormSubSection>(),
            };

            // The grid and the subsection both use the line item record type chosen in the switch,
            // e.g. SalesOrderLineItem for a sales order.
            LineItemSubsection detailsSubSection = new LineItemSubsection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.ItemList,
                LineItemType = lineItemType,
                DisplayUnitsList = new List<DisplayUnit>
                    {
                        new DisplayItemsGrid
                        {
                            RecordType = lineItemType,
                            IsUsed = true
                        }
                    }
            };

            // Passing false leaves the record type prefix off, so candidate names such as "LineNo"
            // and "ItemRef.Name" match the default line item lists above.
            var propBodyHeaderPropUnits = GetNonPrimaryDisplayUnits(detailsSubSection.LineItemType, false);

            defaultAddressProps = transactionLineItemProperties.ToArray();
            if (savedContainer != null)
            {
                var bodySubSection = getSubSection(savedContainer, FormSectionEnum.Items, FormSubSectionEnum.ItemList);
                defaultAddressProps = getUsedSubSection(bodySubSection);
            }

            setSectionDisplayUnits(
                detailsSubSection,
                propBodyHeaderPropUnits,
                defaultAddressProps);
            bodySection.SubSections.Add(detailsSubSection);
            Data.Container.Sections.Add(bodySection);
            //END BODY SECTION

            //FOOTER SECTION
            subCounter = 1;
            // Footer subsection numbering restarts at 1 as well.
            FormSection footerSection = new FormSection
            {
                DisplayOrder = 3,
                Type = FormSectionEnum.Footer,
                SubSections = new List<FormSubSection>(),
            };

            // Only a non-empty saved custom message is copied; otherwise the new footer keeps its
            // own default.
            if (savedContainer != null)
            {
                var footerSection1 = savedContainer.Container.Sections.Where(f => f.Type == FormSectionEnum.Footer).FirstOrDefault();
                if (footerSection1 != null)
                {
                    if (!string.IsNullOrEmpty(footerSection1.CustomMessageFooter))
                        footerSection.CustomMessageFooter = footerSection1.CustomMessageFooter;
                }
            }

            // Summary candidates follow the order of columnsToCenter, and a total field with no
            // matching DisplayProperty in the container is dropped from the pool.
            var totalPropUnit =
            (from s in columnsToCenter
             join d in Data.Container.DisplayUnits.OfType<DisplayProperty>()
             on s equals d.PropertyName
             select d).ToList();

            defaultAddressProps = columnsToCenter.ToArray();
            subSection = new FormSubSection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.Summary,
                DisplayUnitsList = new List<DisplayUnit>()
            };

            if (savedContainer != null)
            {
                var footerSubSection = getSubSection(savedContainer, FormSectionEnum.Footer, FormSubSectionEnum.Summary);
                defaultAddressProps = getUsedSubSection(footerSubSection);
            }
            // Of all the subsections, only the summary passes the footer section value as an extra
            // argument.
            setSectionDisplayUnits(
                subSection,
                totalPropUnit,
                defaultAddressProps,
                (int)FormSectionEnum.Footer);
            footerSection.SubSections.Add(subSection);

            // The footer subsection draws from the same pool as the property header, defaulting to
            // created-by and memo except for sales orders.
            defaultAddressProps = footerProperties.ToArray();
            subSection = new FormSubSection
            {
                DisplayOrder = subCounter++,
                Type = FormSubSectionEnum.Footer,
                DisplayUnitsList = new List<DisplayUnit>()
            };

            if (savedContainer != null)
            {
                var footerSubSection = getSubSection(savedContainer, FormSectionEnum.Footer, FormSubSectionEnum.Footer);
                defaultAddressProps = getUsedSubSection(footerSubSection);
            }

            setSectionDisplayUnits(
                subSection,
                propHeaderPropUnits,
                defaultAddressProps);

            footerSection.SubSections.Add(subSection);
            Data.Container.Sections.Add(footerSection);
            //END FOOTER SECTION

            if (savedContainer != null
                && savedContainer.Container.DetailsOption != null
                && savedContainer.Container.DetailsOption.Type != PrintingOptionType.None)
            {
                // The saved option is used only when it exists and its Type is not None; otherwise
                // the else branch below creates an empty option.
                Data.Container.DetailsOption = savedContainer.Container.DetailsOption;
                // Names of the saved used units in their edit order; ToArray in the call below
                // reads them before DisplayUnits is reassigned.
                var displayUnitNames = savedContainer.Container
                    .DetailsOption.DisplayUnits
                    .Where(p => p.IsUsed)
                    .OrderBy(o => o.DisplayOrderToFormEdit)
                    .Select(p => p.PropertyName);

                // The saved option type is turned into a DisplayDetailsLineItemsEnum, and only
                // DisplayProperty results are kept in the rebuilt list.
                Data.Container.DetailsOption.DisplayUnits = GetPropertyUnitsListToDetailsLineItemOtions(
                    EnumHelper<DisplayDetailsLineItemsEnum>.ParseInt(savedContainer.Container.DetailsOption.Type),
                    displayUnitNames.ToArray()
                    ).OfType<DisplayProperty>().ToList();
            }
            else
            {
                Data.Container.DetailsOption = new DetailsOption()
                {
                    DisplayUnits = new List<DisplayProperty>(),
                    Type = 0,
                    IsNotStyle = false
                };
            }
        }

        /// <summary>
        /// Candidate display properties of any record type, sorted by caption; three fixed keys are
        /// left out, and entity references are kept only through their Name child.
        /// </summary>
        private List<DisplayProperty> GetNonPrimaryDisplayUnits(RecordTypeEnum recordType, bool appendRecordType = true)
        {
            int displayOrder = 1;
            // displayOrder is captured by the Select and advanced as ToList enumerates, so the
            // kept units get DisplayOrderToFormEdit values 1, 2, 3 and so on in caption order,
            // with no gaps left by filtered entries.
            return SessionHelper.GetPropertyUnits(recordType).OrderBy(c => c.Caption)
                .Where(d => d.Key != "NCCompanyID")
                .Where(d => d.Key != "SyncQB")
                .Where(d => d.Key != "CompanyLogo")
                .Where(d => !d.IsEntityRef || d.ChildProperty == "Name")
                .Select(d => new DisplayProperty
                {
                    PropertyName = (appendRecordType ? recordType.ToString() + "." : "") + d.Key,
                    Caption = d.Caption,
                    Required = d.IsRequired,
                    DisplayOrderToFormEdit = displayOrder++
                }).ToList();
        }

        /// <summary>
        /// Returns the five default address field names under the given parent, e.g. "ToAddress"
        /// gives "ToAddress.Addr1" through "ToAddress.Zip"; Addr3 is not among them.
        /// </summary>
        private string[] GetDefaultAddressProperties(string parent)
        {
            return new string[]
            {
                parent + ".Addr1" ,
                parent + ".Addr2",
                parent + ".City",
                parent + ".State",
                parent + ".Zip"
            };

        }
    }
}
