/*
 * Builds and styles the layout data used to preview and edit a printable form for one primary
 * record type. GetDUofCompositeOrDisplayUnits turns property metadata for a form sub-section into
 * DisplayProperty entries. SetIsUsedDefaultDisplayItemGridProperties fills the primary section's
 * item grid with line-item columns and marks a default set as used, each with a fixed order slot.
 * SetDefaultContainer writes a full set of page defaults into base.Data.Container, while
 * InitObject only creates the parts that are missing. ProcessStyleCSS applies a container's color,
 * font, logo, barcode and margin settings to a loaded theme's stylesheet text.
 */
namespace ELVODEX
{
    using FenneNix;
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Web.Mvc;
    using System.Web.UI.HtmlControls;

    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// Maps a sub-section type to the DisplayProperty entries it offers, reading layout
        /// metadata for a record type chosen per case; ItemGrid, OnTheBill, Tax, Empty, TabLabel
        /// and any unlisted value return null, so callers must handle null as well as a list.
        /// </summary>
        private List<DisplayProperty> GetDUofCompositeOrDisplayUnits(FormSubSectionEnum type, DisplayComposite dc)
        {
            List<DisplayProperty> list = new List<DisplayProperty>();
            // The instance is created before the switch, so it is built even for cases that return
            // null; Activator.CreateInstance needs a public parameterless constructor on the
            // resolved type and throws otherwise.
            Type type2 = DataServiceHelper.GetType(this.PrimaryRecordType);
            object dataModel = Activator.CreateInstance(type2);
            // Captured by the Summary projection and incremented once per kept unit, so numbering
            // follows the order the metadata is returned in.
            int displayOrder = 1;
            switch (type)
            {
                // Always reads the Company details layout, whatever PrimaryRecordType is, drops
                // three keys and prefixes each remaining key with the composite's PropertyName.
                // Example: PropertyName "Company" with a key "City" gives "Company.City", one of
                // the names SortByPropName looks for; the first kept unit gets order 1, the second
                // 2.
                case FormSubSectionEnum.Summary:
                    new LayoutHelper(this.AppSession);
                    list = (from d in SessionHelper.GetPropertyUnits(RecordTypeEnum.Company, LayoutTypeEnum.Details, new List<CustomFieldDefinition>(), false, true).Where<PropertyUnit>(delegate (PropertyUnit d)
                    {
                        return d.Key != "NCCompanyID";
                    }).Where<PropertyUnit>(delegate (PropertyUnit d)
                    {
                        return d.Key != "SyncQB";
                    }).Where<PropertyUnit>(delegate (PropertyUnit d)
                    {
                        return d.Key != "CompanyLogo";
                    }).Select<PropertyUnit, DisplayProperty>(delegate (PropertyUnit d)
                    {
                        DisplayProperty displayProperty = new DisplayProperty {
                            PropertyName = dc.PropertyName + "." + d.Key,
                            Required = d.IsRequired,
                            Caption = d.Caption,
                            DisplayOrderToFormEdit = displayOrder++
                        };
                        return displayProperty;
                    })
                        select d).OfType<DisplayProperty>().ToList<DisplayProperty>();
                    return list;

                case FormSubSectionEnum.ItemGrid:
                    return null;

                case FormSubSectionEnum.ShipWhere:
                case FormSubSectionEnum.Shipto:
                    // For customers the address layout is used and captions come from a fresh
                    // CustomerAddress; each result is also appended to
                    // Data.Container.DisplayUnits, which the non-customer branch does not do.
                    if (this.PrimaryRecordType == RecordTypeEnum.Customer)
                    {
                        CustomerAddress customeraddress = new CustomerAddress();
                        list = (from d in SessionHelper.GetPropertyUnits(RecordTypeEnum.CustomerAddress, LayoutTypeEnum.Details, null, false, true).Where<PropertyUnit>(delegate (PropertyUnit d)
                        {
                            return !d.IsExcludeFromSave;
                        })
                            select new DisplayProperty {
                                PropertyName = d.Key,
                                Required = d.IsRequired,
                                Caption = string.IsNullOrEmpty(d.CustomCaption) ? (d.IsCustomField ? d.DisplayName : DataServiceHelper.GetPropertyLabel(customeraddress, d.Key)) : d.CustomCaption
                            }).OfType<DisplayProperty>().ToList<DisplayProperty>();
                        list.ForEach(delegate (DisplayProperty Du) {
                            base.Data.Container.DisplayUnits.Add(Du);
                        });
                        return list;
                    }
                    // Other record types take units from the already loaded Data.PropertyUnits of
                    // the primary type whose ParentProperty matches the composite; keys are used
                    // as they are, without the prefix the Summary case adds, and no display order
                    // is set.
                    list = (from d in base.Data.PropertyUnits[this.PrimaryRecordType].Where<PropertyUnit>(delegate (PropertyUnit d) {
                        return (d.ParentProperty == dc.PropertyName) && !d.IsExcludeFromSave;
                    })
                        select new DisplayProperty {
                            PropertyName = d.Key,
                            Required = d.IsRequired,
                            Caption = string.IsNullOrEmpty(d.CustomCaption) ? (d.IsCustomField ? d.DisplayName : DataServiceHelper.GetPropertyLabel(dataModel, d.Key)) : d.CustomCaption
                        }).OfType<DisplayProperty>().ToList<DisplayProperty>();
                    return list;

                // Reads the Contact layout minus RecordInfo and always prefixes with "Contact.",
                // not with the composite's PropertyName; no display order is assigned here.
                case FormSubSectionEnum.SalesDetails:
                    new LayoutHelper(this.AppSession);
                    list = (from d in SessionHelper.GetPropertyUnits(RecordTypeEnum.Contact, LayoutTypeEnum.Details, null, false, true).Where<PropertyUnit>(delegate (PropertyUnit d)
                    {
                        return d.Key != "RecordInfo";
                    })
                        select new DisplayProperty {
                            PropertyName = "Contact." + d.Key,
                            Required = d.IsRequired,
                            Caption = d.Caption
                        }).OfType<DisplayProperty>().ToList<DisplayProperty>();
                    return list;

                case FormSubSectionEnum.OnTheBill:
                    return null;

                case FormSubSectionEnum.Tax:
                    return null;

                case FormSubSectionEnum.Empty:
                    return null;

                case FormSubSectionEnum.TabLabel:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Expands a primary section whose first sub-section holds only an item grid into the grid
        /// plus all its line columns, then marks the default columns as used with order slots 1 to
        /// 7 and numbers everything else from 8 on. Throws if no section has the Primary type.
        /// </summary>
        private void SetIsUsedDefaultDisplayItemGridProperties()
        {
            FormSection section = base.Data.Container.Sections.First<FormSection>(delegate (FormSection s) {
                return s.Type == FormSectionEnum.Primary;
            });
            // Runs only while the sub-section holds exactly one unit and that unit is the grid;
            // once columns are appended the count exceeds one, so a second call leaves the list
            // unchanged as long as the list model produced any property units.
            if ((section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.Count == 1) && (section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.First<DisplayUnit>() is DisplayItemsGrid))
            {
                DisplayItemsGrid dig = (DisplayItemsGrid) section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.First<DisplayUnit>();
                DocItemGridModel model = new DocItemGridModel {
                    RecordType = dig.RecordType
                };
                INCList models = ListModelHelper.GetListModel(model.RecordType);
                models.LayoutType = LayoutTypeEnum.Preview;
                // Fulfillment lines build their property units directly with an empty custom-field
                // list instead of loading list parameters; the cast requires the list model
                // returned for that record type to be this generic type.
                if (dig.RecordType == RecordTypeEnum.FulfillmentSOLineFillSOLine)
                {
                    NCListModel<FulfillmentSOLineFillSOLine> model2 = (NCListModel<FulfillmentSOLineFillSOLine>) models;
                    model2.CustomFieldDefinitions = new List<CustomFieldDefinition>();
                    model2.BuildPropertyUnits();
                    models = model2;
                }
                else
                {
                    models.LoadListParameters(false);
                }
                // Plain columns are appended first, all unused; units whose parent is a reference
                // type are left for the next step.
                section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList = section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.Concat<DisplayUnit>(models.PropertyUnits.Where<PropertyUnit>(delegate (PropertyUnit p) {
                    return (p.ParentDataType != "EntityRef") && (p.ParentDataType != "LineItemSaleTaxCodeRef");
                }).Select<PropertyUnit, DisplayProperty>(delegate (PropertyUnit p) {
                    return new DisplayProperty {
                        Caption = p.Caption,
                        PropertyName = p.Key,
                        IsUsed = false
                    };
                })).ToList<DisplayUnit>();
                // From reference-typed parents only keys containing ".Name" are kept, so each
                // reference shows up as its name column.
                List<DisplayProperty> refProperties = models.PropertyUnits.Where<PropertyUnit>(delegate (PropertyUnit p) {
                    return ((p.ParentDataType == "EntityRef") || (p.ParentDataType == "LineItemSaleTaxCodeRef")) && p.Key.Contains(".Name");
                }).Select<PropertyUnit, DisplayProperty>(delegate (PropertyUnit p) {
                    return new DisplayProperty {
                        Caption = p.Caption,
                        PropertyName = p.Key,
                        IsUsed = false
                    };
                }).ToList<DisplayProperty>();
                // Resulting order in the list is: the grid, the plain columns, then the reference
                // name columns.
                section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList = section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.Concat<DisplayUnit>(refProperties).ToList<DisplayUnit>();
                // Starts one past the highest fixed slot, 7, so leftover columns sort after the
                // defaults.
                int displayOrder = 8;
                // Picks the default columns. "Amount" always qualifies, "Quantity" only when the
                // grid is not PaymentReceiptLine, and the bin, allocated-quantity and lot/serial
                // columns only for fulfillment lines. The ToList copies hold the same
                // DisplayProperty objects, so changes made here reach the sub-section's list.
                foreach (DisplayProperty property in section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.OfType<DisplayProperty>().ToList<DisplayProperty>().Where<DisplayProperty>(delegate (DisplayProperty i) {
                    return (i.PropertyName == "LineNo") || (i.PropertyName == "ItemRef.Name") || (i.PropertyName == "Description")
                        || (i.PropertyName == (model.RecordType == RecordTypeEnum.PaymentReceiptLine ? "Amount" : "Quantity")) || (i.PropertyName == "UomRef.Name") || (i.PropertyName == "Cost") || (i.PropertyName == "Price") || (i.PropertyName == "CostExt") || (i.PropertyName == "PriceExt") || (i.PropertyName == "Amount")
                        || ((i.PropertyName == "BinRef.Name") && (model.RecordType == RecordTypeEnum.FulfillmentSOLineFillSOLine))
                        || ((i.PropertyName == "QuantityAllocated") && (model.RecordType == RecordTypeEnum.FulfillmentSOLineFillSOLine))
                        || ((i.PropertyName == "LotOrSerialNo") && (model.RecordType == RecordTypeEnum.FulfillmentSOLineFillSOLine));
                }).ToList<DisplayProperty>())
                {
                    // On a packing list, Price is left unused with no slot, so it is numbered from
                    // 8 on with the other leftovers.
                    if ((property.PropertyName == "Price") && (model.RecordType == RecordTypeEnum.PackingList))
                    {
                        continue;
                    }
                    // Several names share a slot because only one of each group applies per grid
                    // type; for example Cost and Price both take 6, and on fulfillment lines
                    // BinRef.Name takes 4 alongside Quantity.
                    switch (property.PropertyName)
                    {
                        case "LineNo":
                            property.DisplayOrderToFormEdit = 1;
                            break;
                        case "ItemRef.Name":
                            property.DisplayOrderToFormEdit = 2;
                            break;
                        case "Description":
                            property.DisplayOrderToFormEdit = 3;
                            break;
                        case "BinRef.Name":
                        case "Amount":
                        case "Quantity":
                            property.DisplayOrderToFormEdit = 4;
                            break;
                        case "LotOrSerialNo":
                        case "UomRef.Name":
                            property.DisplayOrderToFormEdit = 5;
                            break;
                        case "QuantityAllocated":
                        case "Cost":
                        case "Price":
                            property.DisplayOrderToFormEdit = 6;
                            break;
                        case "PriceExt":
                        case "CostExt":
                            property.DisplayOrderToFormEdit = 7;
                            break;
                    }
                    property.IsUsed = true;
                }
                (from p in section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.OfType<DisplayProperty>().ToList<DisplayProperty>()
                    orderby p.DisplayOrderToFormEdit
                    select p).ToList<DisplayProperty>();
                // Every DisplayProperty still at order 0 is numbered in list order; with three
                // such columns they become 8, 9 and 10.
                section.SubSections.FirstOrDefault<FormSubSection>().DisplayUnitsList.OfType<DisplayProperty>().ToList<DisplayProperty>().Where<DisplayProperty>(delegate (DisplayProperty p) {
                    return p.DisplayOrderToFormEdit == 0;
                }).ToList<DisplayProperty>().ForEach(delegate (DisplayProperty du) {
                    du.DisplayOrderToFormEdit = displayOrder++;
                });
            }
        }

        /// <summary>
        /// Does not sort: returns at most three entries taken from the list, in the fixed order
        /// city, state, postal code, each being the first match among the listed address prefixes,
        /// and drops everything else. Company addresses match on PostalCode, the others on Zip; a
        /// list with no match yields an empty list.
        /// </summary>
        public List<DisplayProperty> SortByPropName(List<DisplayProperty> list)
        {
            List<DisplayProperty> list2 = new List<DisplayProperty>();
            if (list.Find(delegate (DisplayProperty p) {
                return ((p.PropertyName == "Company.City") || (p.PropertyName == "BillAddress.City")) || ((p.PropertyName == "ShipAddress.City") || (p.PropertyName == "FromAddress.City")) || ((p.PropertyName == "ToAddress.City") || (p.PropertyName == "Address.City")) || (p.PropertyName == "City");
            }) != null)
            {
                DisplayProperty item = list.Find(delegate (DisplayProperty p) {
                    return ((p.PropertyName == "Company.City") || (p.PropertyName == "BillAddress.City")) || ((p.PropertyName == "ShipAddress.City") || (p.PropertyName == "FromAddress.City")) || ((p.PropertyName == "ToAddress.City") || (p.PropertyName == "Address.City")) || (p.PropertyName == "City");
                });
                list2.Add(item);
            }
            if (list.Find(delegate (DisplayProperty p) {
                return ((p.PropertyName == "Company.State") || (p.PropertyName == "BillAddress.State")) || ((p.PropertyName == "ShipAddress.State") || (p.PropertyName == "FromAddress.State")) || ((p.PropertyName == "ToAddress.State") || (p.PropertyName == "Address.State")) || (p.PropertyName == "State");
            }) != null)
            {
                DisplayProperty item = list.Find(delegate (DisplayProperty p) {
                    return ((p.PropertyName == "Company.State") || (p.PropertyName == "BillAddress.State")) || ((p.PropertyName == "ShipAddress.State") || (p.PropertyName == "FromAddress.State")) || ((p.PropertyName == "ToAddress.State") || (p.PropertyName == "Address.State")) || (p.PropertyName == "State");
                });
                list2.Add(item);
            }
            if (list.Find(delegate (DisplayProperty p) {
                return ((p.PropertyName == "Company.PostalCode") || (p.PropertyName == "BillAddress.Zip")) || ((p.PropertyName == "ShipAddress.Zip") || (p.PropertyName == "FromAddress.Zip")) || ((p.PropertyName == "ToAddress.Zip") || (p.PropertyName == "Address.Zip")) || (p.PropertyName == "Zip");
            }) != null)
            {
                DisplayProperty item = list.Find(delegate (DisplayProperty p) {
                    return ((p.PropertyName == "Company.PostalCode") || (p.PropertyName == "BillAddress.Zip")) || ((p.PropertyName == "ShipAddress.Zip") || (p.PropertyName == "FromAddress.Zip")) || ((p.PropertyName == "ToAddress.Zip") || (p.PropertyName == "Address.Zip")) || (p.PropertyName == "Zip");
                });
                list2.Add(item);
            }
            return list2;
        }

        /// <summary>
        /// Overwrites every page setting of Data.Container.FormContainer and resets DetailsOption,
        /// discarding earlier values; FormContainer must already exist, which InitObject ensures.
        /// </summary>
        public void SetDefaultContainer(bool IsDefault = false)
        {
            // Puts a space before each capital that follows a lowercase letter or starts a new
            // capitalized word, then upper-cases the result; for example PackingList becomes
            // "Packing List" and then "PACKING LIST".
            base.Data.Container.FormContainer.Title = Regex.Replace(this.PrimaryRecordType.ToString(), @"((?<=\p{Ll})\p{Lu})|((?!\A)\p{Lu}(?>\p{Ll}))", " $0").ToUpper();
            base.Data.Container.FormContainer.Color = "#2c5781";
            base.Data.Container.FormContainer.Font = new FormFont();
            base.Data.Container.FormContainer.Font.Font = "Open+Sans";
            base.Data.Container.FormContainer.Font.ItemSize = 13;
            base.Data.Container.FormContainer.Font.SizeFont = 13;
            // IsDefault selects matching pairs: true gives white item text and theme 1 "Modern",
            // false gives DarkGrey text and theme 2 "No Style"; InitObject uses the same theme
            // pairing.
            base.Data.Container.FormContainer.Font.ItemFontColor = IsDefault ? "white" : "DarkGrey";
            base.Data.Container.FormContainer.FormLogo = new FormLogo();
            base.Data.Container.FormContainer.FormLogo.IsVisibleLogo = true;
            base.Data.Container.FormContainer.FormLogo.Placement = PositionEnum.Left;
            base.Data.Container.FormContainer.FormLogo.Size = SizeEnum.Medium;
            base.Data.Container.FormContainer.FormBarcode = new FormBarcode();
            base.Data.Container.FormContainer.FormBarcode.IsVisibleBarCode = true;
            base.Data.Container.FormContainer.FormBarcode.BCPlacement = PositionEnum.Left;
            base.Data.Container.FormContainer.FormBarcode.BCSize = SizeEnum.Medium;
            // Barcode dimensions are stored as strings, unlike the integer margins and font sizes.
            base.Data.Container.FormContainer.FormBarcode.heigth = "40";
            base.Data.Container.FormContainer.FormBarcode.width = "1";
            base.Data.Container.FormContainer.IncludeDateAndTime = true;
            base.Data.Container.FormContainer.IncludePageNumber = true;
            base.Data.Container.FormContainer.Margin = new MarginObject();
            base.Data.Container.FormContainer.Margin.Bottom = 10;
            base.Data.Container.FormContainer.Margin.Top = 10;
            base.Data.Container.FormContainer.Margin.Right = 10;
            base.Data.Container.FormContainer.Margin.Left = 10;
            base.Data.Container.FormContainer.RecordType = this.PrimaryRecordType;
            base.Data.Container.FormContainer.ThemeRef = new EntityRef {
                Id = IsDefault ? 1 : 2,
                Name = IsDefault ? "Modern" : "No Style"
            };
            // Starts with an empty display-unit list and the None printing option, so any detail
            // columns chosen earlier are dropped.
            base.Data.Container.DetailsOption = new DetailsOption {
                DisplayUnits = new List<DisplayProperty>(),
                Type = PrintingOptionType.None,
                IsNotStyle = false
            };
        }

        /// <summary>
        /// Creates only the container parts that are null and keeps every existing value, so it is
        /// safe to repeat; new font, logo, barcode and margin objects get no defaults, unlike in
        /// SetDefaultContainer.
        /// </summary>
        private void InitObject()
        {
            if (base.Data.Container.FormContainer == null)
            {
                base.Data.Container.FormContainer = new FormContainer();
            }
            if (base.Data.Container.FormContainer.Font == null)
            {
                base.Data.Container.FormContainer.Font = new FormFont();
            }
            if (base.Data.Container.FormContainer.FormLogo == null)
            {
                base.Data.Container.FormContainer.FormLogo = new FormLogo();
            }
            if (base.Data.Container.FormContainer.FormBarcode == null)
            {
                base.Data.Container.FormContainer.FormBarcode = new FormBarcode();
            }
            if (base.Data.Container.FormContainer.Margin == null)
            {
                base.Data.Container.FormContainer.Margin = new MarginObject();
            }
            if (base.Data.Container.FormContainer.ThemeRef == null)
            {
                // Uses this.IsDefault, not a parameter, to pick the theme when none is set.
                base.Data.Container.FormContainer.ThemeRef = new EntityRef {
                    Id = this.IsDefault ? 1 : 2,
                    Name = this.IsDefault ? "Modern" : "No Style"
                };
            }
            if (base.Data.Container.DetailsOption == null)
            {
                base.Data.Container.DetailsOption = new DetailsOption {
                    DisplayUnits = new List<DisplayProperty>(),
                    Type = PrintingOptionType.None,
                    IsNotStyle = false
                };
            }
        }

        /// <summary>
        /// Loads the theme referenced by the container and passes its stylesheet text through the
        /// edit helpers one after another, returning the final text. ThemeRef, Font, FormLogo,
        /// FormBarcode and Margin must be non-null, as InitObject or SetDefaultContainer leave
        /// them.
        /// </summary>
        public static string ProcessStyleCSS(FormContainer formContainer)
        {
            // A new instance is created only to reach the instance Edit helpers; it is not linked
            // to any session data.
            FormContainerPreviewModel model = new FormContainerPreviewModel();
            Theme theme = new ThemeService(SessionHelper.GetSessionInfo()).Load(formContainer.ThemeRef.Id);
            // Each step receives the text returned by the previous one, so later edits work on the
            // already modified stylesheet.
            theme.StyleSheetText = model.EditColor(theme.StyleSheetText, formContainer.Color);
            theme.StyleSheetText = model.EditFont("Font", theme.StyleSheetText, formContainer.Font.Font, formContainer);
            theme.StyleSheetText = model.EditFont("SizeFont", theme.StyleSheetText, formContainer.Font.SizeFont, formContainer);
            theme.StyleSheetText = model.EditFont("ItemSize", theme.StyleSheetText, formContainer.Font.ItemSize, formContainer);
            theme.StyleSheetText = model.EditItemColor(theme.StyleSheetText, formContainer.Font.ItemFontColor);
            theme.StyleSheetText = model.EditFormLogo("Size", formContainer, theme.StyleSheetText, formContainer.FormLogo.Size);
            theme.StyleSheetText = model.EditFormLogo("Placement", formContainer, theme.StyleSheetText, formContainer.FormLogo.Placement);
            theme.StyleSheetText = model.EditFormLogo("IsVisibleLogo", formContainer, theme.StyleSheetText, formContainer.FormLogo.IsVisibleLogo);
            // Only barcode placement and visibility are applied here; BCSize, height and width are
            // not passed on.
            theme.StyleSheetText = model.EditFormBarcode("BCPlacement", formContainer, theme.StyleSheetText, formContainer.FormBarcode.BCPlacement);
            theme.StyleSheetText = model.EditFormBarcode("IsVisibleBarCode", formContainer, theme.StyleSheetText, formContainer.FormBarcode.IsVisibleBarCode);
            theme.StyleSheetText = model.EditMarging("Left", theme.StyleSheetText, formContainer.Margin.Left, formContainer);
            theme.StyleSheetText = model.EditMarging("Right", theme.StyleSheetText, formContainer.Margin.Right, formContainer);
            theme.StyleSheetText = model.EditMarging("Top", theme.StyleSheetText, formContainer.Margin.Top, formContainer);
            theme.StyleSheetText = model.EditMarging("Bottom", theme.StyleSheetText, formContainer.Margin.Bottom, formContainer);
            return theme.StyleSheetText;
        }
    }
}
