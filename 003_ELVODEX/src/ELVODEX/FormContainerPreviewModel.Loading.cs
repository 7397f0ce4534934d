/*
 * Builds the view model used to preview a form template. LoadAll drives the sequence: LoadData
 * turns the template into Data, either from its saved container JSON or from a default container,
 * then SetMissingCaptions fills blank captions in certain sub-sections, and finally the Inquiry
 * property units, the fixed tab and template-text containers and the lookup lists are loaded.
 * Data, Data.Container and Data.PropertyUnits are shared state that later steps read, so LoadData
 * must run first. The other members are helpers for layout grids (max row, max column, lookup by
 * cell), sample address data, custom-field and composite display units, and detecting a ContactRef
 * property by reflection.
 */
using FenneNix;
using static FenneNix.Loggers;
using Newtonsoft.Json;
using Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// Load the Custom fields inside their respective subsection
        /// </summary>
        private void AddCustomFieldDisplayUnits(FormSubSection subsection, int orderNum)
        {
            // Resolves the data service of the primary record type only to get its TableName,
            // which keys both the custom-field schema load and the setup call below.
            var service = DataServiceHelper.GetService(this.PrimaryRecordType, this.AppSession);
            CustomFieldDataService customFieldDataService = new CustomFieldDataService(AppSession);
            // The result is dynamic, so its shape is checked only at run time, when
            // SetupCustomFields and the foreach below consume it.
            dynamic customFields = customFieldDataService.LoadCustomFieldSchema(false, service.TableName);

            dynamic customFieldSchema = customFieldDataService.SetupCustomFields(service.TableName, customFields);
            // Each element is converted to CustomFieldData at run time, so an element of another
            // type fails there rather than at compile time.
            foreach (CustomFieldData customField in customFieldSchema)
            {
                // Every custom field lands in the same cell (column 1, row 5) and starts unused;
                // only DisplayOrderToFormEdit differs. orderNum is a by-value parameter, so with
                // orderNum 10 and three fields the orders are 10, 11 and 12, and the caller's
                // variable stays 10.
                subsection.DisplayUnitsList.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 5,
                    PropertyName = "CustomField." + customField.Name,
                    IsUsed = false,
                    DisplayOrderToFormEdit = orderNum++
                });
            }
        }

        /// <summary>
        /// Load the display containers
        /// </summary>
        public void LoadDisplayContainers()
        {
            // Replaces any previous list, so calling this twice does not duplicate containers. The
            // result holds two top-level entries: the tab container and, with DisplayOrder 2, a
            // properties container for the template text.
            DisplayContainers = new List<DisplayContainer>();
            #region Properties Container
            PropertiesContainer container = new PropertiesContainer();
            container.DisplayOrder = 1;
            container.DisplayUnits = new List<DisplayUnit>();
            #endregion
            // Tabs are added in display order General (1), Design (2) and Data (3); each tab Id is
            // this.Type's string form followed by the tab name, which keeps the ids distinct per
            // type.
            TabsContainer tabContainer = new TabsContainer();
            tabContainer.DisplayOrder = 1;
            tabContainer.Tabs = new List<ITabContainer>();

            #region General Tab Container
            PropTabContainer tab = new PropTabContainer();

            tab = new PropTabContainer()
            {
                Id = this.Type.ToString() + "General",
                DisplayOrder = 1,
                Caption = MiscLabels.General,
                IsVisible = true
            };
            tab.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer propertiesContainer = new PropertiesContainer();
            propertiesContainer.DisplayUnits = new List<DisplayUnit>();


            // The General tab lists the four header fields on rows 1 to 4 of column 1, each with
            // its label on the left; only Description sets a Size, 50.
            propertiesContainer.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 1,
                PropertyName = "Name",
                Orientation = OrientationEnum.Left
            });

            propertiesContainer.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 2,
                PropertyName = "Description",
                Orientation = OrientationEnum.Left,
                Size = 50,
            });

            propertiesContainer.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 3,
                PropertyName = "IsActive",
                Orientation = OrientationEnum.Left
            });

            propertiesContainer.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 4,
                PropertyName = "IsDefault",
                Orientation = OrientationEnum.Left
            });


            tab.PropertiesContainers.Add(propertiesContainer);
            tabContainer.Tabs.Add(tab);
            #endregion

            #region Design tab container
            int orderNum = 0;
            tab = new PropTabContainer()
            {
                Id = this.Type.ToString() + "Design",
                DisplayOrder =2,
                Caption = MiscLabels.Design,
                IsVisible = true
            };
            tab.PropertiesContainers = new List<PropertiesContainer>();

            // The Design tab holds a single properties container, and no display units are
            // assigned to it here.
            propertiesContainer = new PropertiesContainer();
            tab.PropertiesContainers.Add(propertiesContainer); 
            
            tabContainer.Tabs.Add(tab);
            #endregion


            #region Data tab container
            tab = new PropTabContainer()
            {
                Id = this.Type.ToString() + "Data",
                DisplayOrder = 3,
                Caption = MiscLabels.Data,
                IsVisible = true
            };
            tab.PropertiesContainers = new List<PropertiesContainer>();
            // The Data tab holds a single properties container whose unit list starts empty.
            propertiesContainer = new PropertiesContainer();
            propertiesContainer.DisplayUnits = new List<DisplayUnit>();
            
            tab.PropertiesContainers.Add(propertiesContainer);
            
            tabContainer.Tabs.Add(tab);
            #endregion

            // Only the tab container is added at this point; the TemplateText container follows as
            // the second entry.
            DisplayContainers.Add(tabContainer);


            #region Properties Container
            container = new PropertiesContainer();
            container.DisplayOrder = 2;
            container.DisplayUnits = new List<DisplayUnit>();
            #endregion

            #region TemplateText
            // orderNum starts at 1 and is post-incremented, so TemplateText takes row 1 and a unit
            // added after it would take row 2.
            orderNum = 1;
            container.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = orderNum++,
                PropertyName = "TemplateText",
                Orientation = OrientationEnum.Left
            });

            #endregion 

            #region Add container
            DisplayContainers.Add(container);

            #endregion
        }

        /// <summary>
        /// Checks whether the current recordtype has a contact ref prop
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool CheckIfHaveContactRefProp(RecordTypeEnum type)
        {
            // The record type is mapped to a Type that Activator.CreateInstance instantiates; a
            // type without a public parameterless constructor makes it throw instead of returning
            // false.
            var service = DataServiceHelper.GetType(type);
            //1. Create an object of this type
            var obj = Activator.CreateInstance(service);
            //2. get the typeinfo of the service
            var objtypeinfo = obj.GetType();
            //3. load the properties
            var props = objtypeinfo.GetProperties();
            // GetProperties returns public properties only, so a non-public ContactRef is not
            // found; the match is by exact, case-sensitive name.
            var prop = props.Where(p => p.Name == "ContactRef").Select(p => p).FirstOrDefault();
            if (prop == null)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Loads this class information
        /// </summary>
        /// <param name="form"></param>
        public void LoadAll(FenneNix.FormTemplate form, bool isDefault = false)
        {
            // Order matters: LoadData builds Data, its Container and its PropertyUnits, which
            // SetMissingCaptions reads. When the template is not a Form, LoadData leaves Data as
            // it was.
            this.LoadData(form, isDefault);
            SetMissingCaptions();
            // These Inquiry-layout units come from the session and are kept apart from
            // Data.PropertyUnits, which LoadData filled from the record type's data service.
            this.PropertyUnits = SessionHelper.GetPropertyUnits(this.Type, LayoutTypeEnum.Inquiry, null, false, true);
            this.LoadDisplayContainers();
            LoadLookupLists();
        }

        /// <summary>
        /// returns the max row 
        /// </summary>
        /// <param name="subsections"></param>
        /// <returns></returns>
        public int GetMaxRow(List<FormSubSection> subsections)
        {
            // Example: sub-sections whose units sit on rows {1, 3} and {2, 5} give per-section
            // maxima 3 and 5, so the result is 5. Sub-sections with no units are skipped.
            List<int> temprow = new List<int>();
            //----To find the Max row
            //1. get the subsections where the displayunit collection is greater than zero
            //2. Select the rows of the displayunit, finds the max in the row

            foreach (FormSubSection item in subsections.Where(p => p.DisplayUnitsList.Count > 0).ToList())
            {
                temprow.Add(item.DisplayUnitsList.Select(d => d.Row).Max());
            }
            // If no sub-section has any unit, the list is empty and Max throws
            // InvalidOperationException.
            return temprow.Select(d => d).Max();
        }
        /// <summary>
        /// returns the max col 
        /// </summary>
        public int GetMaxCol(List<FormSubSection> subsections)
        {
            // Same approach as GetMaxRow applied to Column: columns {1, 2} and {3} give 3, and an
            // all-empty input makes Max throw.
            List<int> tempcol = new List<int>();
            //----To find the Max column
            //1. get the subsections where the displayunit collection is greater than zero
            //2. Select the column of the displayunit, finds the max in the column
            foreach (FormSubSection item in subsections.Where(p => p.DisplayUnitsList.Count > 0).ToList())
            {
                tempcol.Add(item.DisplayUnitsList.Select(d => d.Column).Max());
            }

            return tempcol.Select(d => d).Max();
        }

        /// <summary>
        /// Gets the property with the row and column values
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="displayUnits"></param>
        /// <returns></returns>
        public DisplayProperty GetDisplayPropertyByRowAndCol(int row, int col, List<DisplayUnit> displayUnits)
        {
            // Returns the first unit in that cell, or null when none matches; the cast throws
            // InvalidCastException if that first unit is some other DisplayUnit type rather than a
            // DisplayProperty.
            return (DisplayProperty)displayUnits.Where(d => d.Row == row && d.Column == col).FirstOrDefault();
        }
        /// <summary>
        /// Loads the class data
        /// </summary>
        /// <param name="form"></param>
        /// <param name="isDefault"></param>
        public void LoadData(FenneNix.FormTemplate form, bool isDefault = false)
        {
            // Units are fetched for PrimaryRecordType but stored under form.RecordType below,
            // while SetMissingCaptions looks them up by PrimaryRecordType.
            var propunits = DataServiceHelper.GetPropertyUnits(this.AppSession, this.PrimaryRecordType);
            IsDefault = isDefault;

            // Only Form templates are loaded; for any other TemplateType, Data is not rebuilt and
            // only IsDefault changes.
            if (form.TemplateType == TemplateTypeEnum.Form)
            {
                // Raw-HTML form templates are not loaded; they are rejected with a generic
                // exception carrying the UnexpectedError message.
                if (form.IsRawHtmlMethod)
                {
                    throw new Exception(UIMsgs.UnexpectedError);
                }

                // A fresh model replaces Data on each call, so nothing from an earlier template
                // carries over.
                this.Data = new FormEditModel();
                this.Data.Container = new FormObjectModel();

                this.Data.PropertyUnits = new Dictionary<RecordTypeEnum, List<PropertyUnit>>();
                this.Data.PropertyUnits.Add(form.RecordType, propunits);

                this.PopulateDisplayUnits();


                // A saved layout is restored from FormContainerJson; a null or empty string means
                // no saved layout, so the default container is built instead.
                if (!String.IsNullOrEmpty(form.FormContainerJson))
                {
                    try
                    {
                        //Extracting the form container from the json response
                        var formContainerJson = JsonHelper.ToObjectAuto<FormObjectModel>(form.FormContainerJson);
                        //Recaling the variable formContainerJson to format the SavedTemplateSchema into FormEditModel
                        FormEditModel tempForm = new FormEditModel();
                        tempForm.Container = new FormObjectModel();
                        tempForm.Container = formContainerJson;
                        // Only FormContainer and Filters are copied from the deserialized model;
                        // Data.Container itself stays the instance created above.
                        this.Data.Container.FormContainer = tempForm.Container.FormContainer;
                        this.Data.Container.Filters = tempForm.Container.Filters;
                        this.Data.RecordType = form.RecordType;
                        this.Data.FormTemplate =
                        form;

                        //Loading the display containers
                        LoadDisplayContainersSections(tempForm);
                    }

                    catch (Exception e)
                    {
                        // Any failure in the block, malformed JSON included, is logged and
                        // swallowed. Data keeps whatever was assigned before the throw, so a
                        // deserialization error leaves RecordType, FormTemplate and FormContainer
                        // not assigned from the template.
                        ApplicationLogger.Error(e, e.Message);
                    }
                }

                else
                {
                    // Without saved JSON the template gets an empty FormContainer,
                    // SetDefaultContainer is called with IsDefault, and sections are then loaded
                    // with a null source model.
                    this.Data.FormTemplate = form;
                    this.Data.RecordType = form.RecordType;
                    this.Data.Container.FormContainer = new FormContainer();
                    this.SetDefaultContainer(IsDefault);
                    this.LoadDisplayContainersSections(null);
                }
            }
        }

        /// <summary>
        /// Sets the missing captions for few fields
        /// </summary>
        private void SetMissingCaptions()
        {

            // Only sub-sections of these five types get their blank captions filled; sub-sections
            // of any other type keep their captions as they are.
            var subSecTypeListToCheck = new List<FormSubSectionEnum>{
                FormSubSectionEnum.Orderer, FormSubSectionEnum.Invoice, FormSubSectionEnum.Shipment,  FormSubSectionEnum.Transfer, FormSubSectionEnum.Transaction
            };

            foreach (var section in Data.Container.Sections)
            {
                foreach (var subSec in section.SubSections)
                {

                    if (subSecTypeListToCheck.Contains(subSec.Type))
                    {

                        // OfType skips units of other kinds, such as composites, so only plain
                        // display properties are given captions.
                        foreach (DisplayProperty dispUnit in subSec.DisplayUnitsList.OfType<DisplayProperty>().ToList())
                        {

                            if (string.IsNullOrEmpty(dispUnit.Caption))
                            {
                                // Takes the caption of the property unit whose Key equals the
                                // display property's name. The indexer throws KeyNotFoundException
                                // if Data.PropertyUnits has no entry under PrimaryRecordType, and
                                // when no key matches, the caption is set to null and stays blank.
                                string captionFromRecordType = Data.PropertyUnits[PrimaryRecordType].Where(d => d.Key == dispUnit.PropertyName).FirstOrDefault()?.Caption;
                                dispUnit.Caption = captionFromRecordType;
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a customer address for creating mock address on form preview
        /// </summary>
        /// <returns></returns>
        public CustomerAddress GetGenericCustomerAddress()
        {
            // Fixed sample values for the preview. A new instance is built on each call, so a
            // caller can change it without affecting later previews.
            CustomerAddress Address = new CustomerAddress();
            Address.Addr1 = "MacBeth Products, Inc.";
            Address.Addr2 = "101 Willow Greene Drive";
            Address.City = "Linden";
            Address.State = "CA";
            Address.Zip = "90210";
            Address.Addr3 = "Suite 200";
            Address.Addr4 = "Bob Jones";
            Address.AltContact = "J.D Jhones";
            Address.AltPhone = "555-0101";
            Address.Contact = "J.P Fines";
            Address.Country = "US";
            Address.Email = "preview@noreply.example";
            Address.Fax = "555-0102";
            Address.Phone = "555-0103";
            Address.CustomerRef = new EntityRef() { Name = "MacBeth Products" };
            return Address;
        }

        /// <summary>
        /// Sets default display units of composite fields (isused as trues)
        /// </summary>
        private void SetIsUsedDefaultDisplayCompositeProperties()
        {

            // allDpToSet gathers every property marked in any sub-section, so the second pass can
            // mark the same names in Data.Container.DisplayUnits. The Where queries below are
            // deferred and re-run each time they are enumerated.
            IEnumerable<DisplayProperty> allDpToSet = new List<DisplayProperty>();
            IEnumerable<DisplayProperty> dpToSet;
            List<DisplayProperty> displayUnitOfDisplayComposite = null;
            DisplayUnit displayUnitOfFormSection;
            DisplayComposite displayComposite;
            foreach (var section in Data.Container.Sections)
            {
                foreach (var subSec in section.SubSections)
                {
                    if (subSec.DisplayUnitsList.Count > 0)
                    {
                        // Only the first DisplayComposite of a sub-section is expanded. Its units
                        // are appended to the sub-section's own list before marking, so they can
                        // be marked too.
                        displayUnitOfFormSection = subSec.DisplayUnitsList.Find(ig => ig is DisplayComposite);
                        if (displayUnitOfFormSection != null)
                        {
                            displayComposite = (DisplayComposite)displayUnitOfFormSection;
                            displayUnitOfDisplayComposite = GetDUofCompositeOrDisplayUnits(subSec.Type, displayComposite);
                            displayUnitOfDisplayComposite.ForEach(Du => subSec.DisplayUnitsList.Add(Du));
                            dpToSet = new List<DisplayProperty>();
                            // Payment marks the bill, from and plain address lines (Addr1, Addr2,
                            // City, State, Zip) found among the container-level units.
                            if (subSec.Type == FormSubSectionEnum.Payment)
                            {


                                dpToSet = Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == "BillAddress.Addr1" || fprop.PropertyName == "BillAddress.Addr2" || fprop.PropertyName == "BillAddress.City" || fprop.PropertyName == "BillAddress.State"
                                        || fprop.PropertyName == "BillAddress.Zip" || fprop.PropertyName == "FromAddress.Addr1" || fprop.PropertyName == "FromAddress.Addr2" || fprop.PropertyName == "FromAddress.City"
                                        || fprop.PropertyName == "FromAddress.State" || fprop.PropertyName == "FromAddress.Zip" || fprop.PropertyName == "Address.Addr1" || fprop.PropertyName == "Address.Addr2"
                                        || fprop.PropertyName == "Address.City" || fprop.PropertyName == "Address.State" || fprop.PropertyName == "Address.Zip");
                            }


                            else if (subSec.Type == FormSubSectionEnum.ShipTo)
                            {
                                // Inside this branch RecordType equals SalesOrder, so each ternary
                                // yields its second operand and the query matches the bare names
                                // Addr1, Addr2, City, State and Zip rather than the ShipAddress or
                                // ToAddress forms.
                                if (Data.RecordType == RecordTypeEnum.SalesOrder)
                                {
                                    dpToSet = Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ShipAddress.Addr1" : "Addr1") ||
                                fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ShipAddress.Addr2" : "Addr2") || fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ShipAddress.City" : "City") ||
                                fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ShipAddress.State" : "State") || fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ShipAddress.Zip" : "Zip") ||
                                fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ToAddress.Addr1" : "Addr1") || fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ToAddress.Addr2" : "Addr2") ||
                                fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ToAddress.City" : "City") || fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ToAddress.State" : "State") ||
                                fprop.PropertyName == (Data.RecordType != RecordTypeEnum.SalesOrder ? "ToAddress.Zip" : "Zip"));
                                }
                                else
                                {
                                    // Other record types match the ShipAddress and ToAddress forms
                                    // of the five address lines.
                                    dpToSet = Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == "ShipAddress.Addr1" ||
                                    fprop.PropertyName == "ShipAddress.Addr2" || fprop.PropertyName == "ShipAddress.City" || fprop.PropertyName == "ShipAddress.State" ||
                                    fprop.PropertyName == "ShipAddress.Zip" || fprop.PropertyName == "ToAddress.Addr1" || fprop.PropertyName == "ToAddress.Addr2" || fprop.PropertyName == "ToAddress.City" ||
                                    fprop.PropertyName == "ToAddress.State" || fprop.PropertyName == "ToAddress.Zip");
                                }
                            }

                            else if (subSec.Type == FormSubSectionEnum.Company)
                            {
                                // Company is the one case that picks from the composite's own
                                // units rather than from Data.Container.DisplayUnits, and it uses
                                // PostalCode in place of Zip.
                                dpToSet = displayUnitOfDisplayComposite.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == "Company.CompanyName" || fprop.PropertyName == "Company.Addr1" || fprop.PropertyName == "Company.Addr2" ||
                            fprop.PropertyName == "Company.City" || fprop.PropertyName == "Company.State" || fprop.PropertyName == "Company.PostalCode");
                            }

                            // Sub-section types not handled above leave dpToSet empty and mark
                            // nothing.
                            if (dpToSet.ToList().Count > 0)
                            {
                                foreach (DisplayProperty filterDisplayU in subSec.DisplayUnitsList.OfType<DisplayProperty>().ToList())
                                {
                                    // Marking is by name: each DisplayProperty in the sub-section
                                    // whose PropertyName appears in dpToSet gets IsUsed set to
                                    // true.
                                    if (dpToSet.OfType<DisplayProperty>().ToList().Find(d => d.PropertyName == filterDisplayU.PropertyName) != null)
                                    {
                                        filterDisplayU.IsUsed = true;

                                    }
                                }

                                // Concat is also deferred, so allDpToSet is not evaluated until
                                // the second pass below.
                                allDpToSet = allDpToSet.Concat(dpToSet);
                            }

                        }
                    }

                }
            }


            // Second pass: for each collected name, the first DisplayProperty with that name in
            // Data.Container.DisplayUnits is marked used. For Payment and ShipTo that is normally
            // the collected unit itself, while for Company it carries the mark from the composite
            // over to the container-level unit.
            if (allDpToSet.ToList().Count > 0)
            {
                foreach (DisplayProperty item in allDpToSet.ToList())
                {
                    DisplayProperty dp = Data.Container.DisplayUnits.OfType<DisplayProperty>().ToList()
                    .Find(i => item.PropertyName == i.PropertyName);
                    if (dp != null)
                    {
                        dp.IsUsed = true;
                    }

                }
            }
        }

    }
}
