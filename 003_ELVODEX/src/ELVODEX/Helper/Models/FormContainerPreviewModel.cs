/*
 * Builds and edits the display-unit layout for forms of the primary record type.
 * PopulateDisplayUnits refills Data.Container.DisplayUnits with one DisplayProperty per eligible
 * property unit and one DisplayComposite per address parent. BuildCompositeProperty,
 * GetDisplayUnitbySection and ChangeUsedPropertys then group, regroup or reorder those units, so
 * they read whatever PopulateDisplayUnits last stored. LoadLookupLists resets and fills the select
 * lists for logo, barcode and line-item detail options. The line-item helpers pick which child
 * record type supplies the detail columns for a chosen option.
 */
using FenneNix;
using ELVODEX.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        #region make DisplayUnits

        /// <summary>
        /// Collects the editable child property units under parentPropName in DisplayOrder order,
        /// then attaches the matching DisplayProperty entries from the container as ChildDisplays.
        /// </summary>
        public CompositePropertyLayoutEditorUnit BuildCompositeProperty(string parentPropName, FormSubSection section, DisplayComposite dc)
        {
            var compositeProp = new CompositePropertyLayoutEditorUnit();
            compositeProp.Display = dc;
            compositeProp.ChildProps.AddRange(Data.PropertyUnits[PrimaryRecordType].Where(p => p.ParentProperty == parentPropName && !p.IsExcludeFromSave && !p.IsReadOnly).OrderBy(o => o.DisplayOrder));
            // In default mode the address fields are picked by fixed names. "BillAddress" takes
            // the five BillAddress fields, and any other composite name takes the five ShipAddress
            // fields.
            if (IsDefault)
            {
                IEnumerable<DisplayProperty> fprops = null;
                if (dc.PropertyName == "BillAddress")
                {
                    fprops = Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == "BillAddress.Addr1"
                                                                                         || fprop.PropertyName == "BillAddress.Addr2"
                                                                                         || fprop.PropertyName == "BillAddress.City"
                                                                                         || fprop.PropertyName == "BillAddress.State"
                                                                                         || fprop.PropertyName == "BillAddress.Zip");
                }
                else
                {
                    fprops = Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(fprop => fprop.PropertyName == "ShipAddress.Addr1"
                                                                                         || fprop.PropertyName == "ShipAddress.Addr2"
                                                                                         || fprop.PropertyName == "ShipAddress.City"
                                                                                         || fprop.PropertyName == "ShipAddress.State"
                                                                                         || fprop.PropertyName == "ShipAddress.Zip");
                }
                //update Property Units only with columns that has the same Key and FormProperty
                var FormProps = (from p in compositeProp.ChildProps
                                 join d in fprops on p.Key equals d.PropertyName
                                 select d);

                // Each selected address field is flagged IsUsed on the container list. The
                // non-default branch below keeps only IsUsed displays, so this makes them survive
                // later rebuilds. FormProps is a deferred query and only runs at AddRange, after
                // these flags are set.
                foreach (var item in fprops.ToList())
                {
                    var propForm = Data.Container.DisplayUnits.OfType<DisplayProperty>().ToList().Find(i => item.PropertyName == i.PropertyName);
                    propForm.IsUsed = true;
                }
                // Join keeps the order of the outer sequence, so ChildDisplays follow the
                // DisplayOrder of ChildProps rather than the container order.
                compositeProp.ChildDisplays.AddRange(FormProps);
            }
            else
            {
                // Outside default mode, every container DisplayProperty whose name equals a child
                // Key is kept only if IsUsed. For example, if Addr1 and City are used but Addr2 is
                // not, only Addr1 and City are attached.
                var FormProps = (from p in compositeProp.ChildProps
                                 join d in Data.Container.DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
                                 select new { p, d }).Where(a => a.d.IsUsed).Select(a => a.d);
                compositeProp.ChildDisplays.AddRange(FormProps);
            }
            return compositeProp;
        }


        /// <summary>
        /// Replaces the container's display units with a fresh list, so any earlier units and their
        /// IsUsed flags are discarded. dataObj is an instance of the record type and is only used
        /// to look up property labels.
        /// </summary>
        public void PopulateDisplayUnits()
        {
            object dataObj = Activator.CreateInstance(DataServiceHelper.GetType(PrimaryRecordType));
            Data.Container.DisplayUnits = new List<DisplayUnit>();
            int order = 1;
            // Units are visited alphabetically by Caption, and that order becomes the initial edit
            // order.
            foreach (var prop in Data.PropertyUnits[PrimaryRecordType].OrderBy(o => o.Caption))
            {
                bool shouldAdd = true;
                // Entity references show up only through their "Name" child. The
                // "UpdateCustomerRecord" child is always left out.
                if (prop.IsEntityRef)
                    shouldAdd = (prop.ChildProperty == "Name");
                if (prop.ChildProperty == "UpdateCustomerRecord")
                    shouldAdd = false;
                if (!shouldAdd)
                    continue;
                string key = prop.Key;
                // For an entity reference the label is looked up by its parent name. For example,
                // a unit with ParentProperty CustomerRef and ChildProperty Name gets CustomerRef's
                // label, but PropertyName stays the unit's own Key.
                if (prop.IsEntityRef)
                {
                    key = prop.ParentProperty;
                }
                DisplayProperty displayProp = new DisplayProperty { PropertyName = prop.Key, Required = prop.IsRequired };
                // Caption precedence is the custom caption, then DisplayName for custom fields,
                // then the data object's label. An empty result falls back to DisplayName below.
                displayProp.Caption =
                    !string.IsNullOrEmpty(prop.CustomCaption) ? prop.CustomCaption : 
                    prop.IsCustomField ? prop.DisplayName :
                    DataServiceHelper.GetPropertyLabel(dataObj, key);
                if(string.IsNullOrEmpty(displayProp.Caption))
                {
                        displayProp.Caption = prop.DisplayName;
                }

                // Only units that were actually added consume a number, so orders run 1, 2, 3
                // without gaps.
                displayProp.DisplayOrderToFormEdit = order++;
                Data.Container.DisplayUnits.Add(displayProp);
            }
            // Second pass: editable units of the four address types are grouped by ParentProperty,
            // and each group yields one DisplayComposite. Composites are appended after all
            // properties and get no DisplayOrderToFormEdit.
            foreach (var item in Data.PropertyUnits[PrimaryRecordType].Where(p => !p.IsExcludeFromSave && !p.IsReadOnly && (p.ParentDataType == "Address" ||
                        p.ParentDataType == "CustomerAddress" ||
                        p.ParentDataType == "PhysicalAddress" ||
                        p.ParentDataType == "VendorAddress")).GroupBy(l => l.ParentProperty))
            {
                DisplayComposite dispCom = new DisplayComposite { PropertyName = item.Key };
                dispCom.Caption = ReflectionHelper.GetResourceString(item.Key, typeof(global::FenneNix.Resources.PropertyNames));
                dispCom.DisplayAs = "PhysicalAddress";
                dispCom.LabelTag = TagEnum.strong;
                Data.Container.DisplayUnits.Add(dispCom);
            }
        }

        #endregion

        /// <summary>
        /// Returns one tab per subsection, in subsection order. Within a tab, units are regrouped
        /// as all properties, then composites, then item grids, each keeping its relative order.
        /// Units of any other subtype are not carried over.
        /// </summary>
        public List<FormContainerDataTab> GetDisplayUnitbySection(FormSection section, List<PropertyUnit> punits)
        {
            var dataTabs = new List<FormContainerDataTab>();
            foreach (var subSection in section.SubSections)
            {
                IEnumerable<DisplayUnit> units = new List<DisplayUnit>();
                units = units.Concat(subSection.DisplayUnitsList.OfType<DisplayProperty>().ToList());
                units = units.Concat(subSection.DisplayUnitsList.OfType<DisplayComposite>().ToList());
                units = units.Concat(subSection.DisplayUnitsList.OfType<DisplayItemsGrid>().ToList());
                dataTabs.Add(new FormContainerDataTab { Type = subSection.Type, DisplayUnits = units.ToList() });
            }
            return dataTabs;
        }

        /// <summary>
        /// Reads Data.PropertyUnits, not the container's display units. First throws
        /// InvalidOperationException when no unit has that Key.
        /// </summary>
        public DisplayProperty GetDisplayPropertyFromDisplayUnitList(string propertyName)
        {
            return Data.PropertyUnits[PrimaryRecordType].Where(p => p.Key == propertyName).Select(p => new DisplayProperty { Caption = p.Caption, PropertyName = p.Key }).First();
        }

        /// <summary>
        /// Every lookup dictionary is recreated before filling, so repeated calls start empty and
        /// the Add calls below cannot hit duplicate keys.
        /// </summary>
        public override void LoadLookupLists()
        {
            Data.Container.FormContainer.FormLogo.LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            if (this.Data.Container.FormContainer.FormBarcode == null) {
                this.Data.Container.FormContainer.FormBarcode = new FormBarcode();
            }
            this.Data.Container.FormContainer.FormBarcode.LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            // The base dictionary must be reset here before
            // LoadLookupListsForDisplayLineItemsOptions adds its entry at the end.
            base.LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            // The Select is deferred, so new SelectListItem objects are produced each time the
            // list is enumerated.
            IEnumerable<SelectListItem> listSize = EnumHelper<SizeEnum>.GetSelectList(null).Select(s => new SelectListItem() { Value = s.Value, Text = s.Text, Selected = s.Selected });
            Data.Container.FormContainer.FormLogo.LookupLists.Add("FormLogo.Size", listSize);
            // The barcode size and placement entries reuse the same enumerables as the logo
            // entries rather than building new ones.
            Data.Container.FormContainer.FormBarcode.LookupLists.Add("FormBarcode.Size", Data.Container.FormContainer.FormLogo.LookupLists["FormLogo.Size"]);

            IEnumerable<SelectListItem> listPlacement = EnumHelper<PositionEnum>.GetSelectList(null).Select(p => new SelectListItem() { Value = p.Value, Text = p.Text, Selected = p.Selected });
            Data.Container.FormContainer.FormLogo.LookupLists.Add("FormLogo.Placement", listPlacement);
            Data.Container.FormContainer.FormBarcode.LookupLists.Add("FormBarcode.Placement", Data.Container.FormContainer.FormLogo.LookupLists["FormLogo.Placement"]);
            LoadLookupListsForDisplayLineItemsOptions();
        }

        /// <summary>
        /// Adds at most one detail-option list to base.LookupLists, under a key specific to the
        /// record-type group. Record types not listed add nothing.
        /// </summary>
        private void LoadLookupListsForDisplayLineItemsOptions()
        {
            // DetailsOption is created when missing because each Selected lambda below reads its
            // Type. Those lambdas are deferred, so they read Type when the list is enumerated, not
            // now.
            if (this.Data.Container.DetailsOption == null) {
                this.Data.Container.DetailsOption = new DetailsOption();
            }
            IEnumerable<SelectListItem> listDetailsOption = EnumHelper<DisplayDetailsLineItemsEnum>.GetSelectList(null);
            RecordTypeEnum rt = Data.RecordType;
            // Each branch keeps a fixed subset of the enum's option values. Selected marks the
            // option whose Value string equals DetailsOption.Type.ToString().
            if (rt == RecordTypeEnum.salesOrder || rt == RecordTypeEnum.estimate)
            {
                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "1001" || l.Value == "2002" || l.Value == "3003").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("salesOrderdeatilsOption", list);
                return;
            }
            if (rt == RecordTypeEnum.purchaseOrder)
            {

                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "1001" || l.Value == "2002").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("purchaseOrderdetailsOption", list);
                return;
            }
            if (rt == RecordTypeEnum.receive || rt == RecordTypeEnum.generalreceipt)
            {

                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "4004").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("receiverOrderdetailsOption", list);
                return;
            }

            if (rt == RecordTypeEnum.pickTicket)
            {

                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "2002" || l.Value == "4004" || l.Value == "3003").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("shipDoOnlycOrderdetailsOption", list);
                return;

            }
            if (rt == RecordTypeEnum.invoice || rt == RecordTypeEnum.return_ || rt == RecordTypeEnum.fulfillment || rt == RecordTypeEnum.workOrder)
            {

                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "4004").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("adj_workOrderOrderdetailsOption", list);
                return;

            }
            if (rt == RecordTypeEnum.transferorder)
            {
                IEnumerable<SelectListItem> list = listDetailsOption.Where(l => l.Value == "6006" || l.Value == "7007").Select(l => new SelectListItem() { Value = l.Value, Text = l.Text, Selected = l.Value == this.Data.Container.DetailsOption.Type.ToString() });
                base.LookupLists.Add("transferOrderdetailsOption", list);
                return;
            }
        }

        /// <summary>
        /// Chooses the child record type that supplies detail columns for detailOption, then fills
        /// temp through setSectionDisplayUnitsOnly. savedProps, when given, replaces the default
        /// column names. Options with no case return an empty list.
        /// </summary>
        public List<DisplayUnit> GetPropertyUnitsListToDetailsLineItemOtions(DisplayDetailsLineItemsEnum detailOption, string[] savedProps = null)
        {
            var FormContainerPropertyunits = new List<string>();
            var PropertyUnitslist = new List<DisplayProperty>();
            var temp = new List<DisplayUnit>();
            switch (detailOption)
            {
                case DisplayDetailsLineItemsEnum.All:

                    // Under All, only the listed record types produce units; any other
                    // PrimaryRecordType leaves temp empty.
                    switch (PrimaryRecordType)
                    {
                        case RecordTypeEnum.SalesOrder:
                        case RecordTypeEnum.estimate:
                            PropertyUnitslist = GetNonPrimaryDisplayUnits(RecordTypeEnum.SalesOrderLineItem, false);
                            FormContainerPropertyunits = (savedProps != null) ? savedProps.ToList() : GetDefaultItemDetailsProperties(RecordTypeEnum.SalesOrderLineItem).ToList();
                            setSectionDisplayUnitsOnly(temp, PropertyUnitslist, FormContainerPropertyunits.ToArray(), 1);
                            break;
                        case RecordTypeEnum.PurchaseOrder:
                            PropertyUnitslist = GetNonPrimaryDisplayUnits(RecordTypeEnum.PurchaseOrderLineItem, false);
                            FormContainerPropertyunits = (savedProps != null) ? savedProps.ToList() : GetDefaultItemDetailsProperties(RecordTypeEnum.PurchaseOrderLineItem).ToList();
                            setSectionDisplayUnitsOnly(temp, PropertyUnitslist, FormContainerPropertyunits.ToArray(), 1);
                            break;
                    }
                    break;
                case DisplayDetailsLineItemsEnum.Vertical:
                    PropertyUnitslist = GetNonPrimaryDisplayUnits(RecordTypeEnum.WorkOrderComponent, false);
                    FormContainerPropertyunits = (savedProps != null) ? savedProps.ToList() : GetDefaultItemDetailsProperties(RecordTypeEnum.WorkOrderComponent).ToList();
                    setSectionDisplayUnitsOnly(temp, PropertyUnitslist, FormContainerPropertyunits.ToArray(), 1);
                    break;
                case DisplayDetailsLineItemsEnum.BinLotExpiration:
                case DisplayDetailsLineItemsEnum.LotExpiration:
                case DisplayDetailsLineItemsEnum.LotSerialNumber:
                case DisplayDetailsLineItemsEnum.SerialNumber:
                    PropertyUnitslist = GetNonPrimaryDisplayUnits(RecordTypeEnum.LotOrSerial, false);
                    FormContainerPropertyunits = (savedProps != null) ? savedProps.ToList() : GetDefaultItemDetailsProperties(RecordTypeEnum.LotOrSerial).ToList();
                    setSectionDisplayUnitsOnly(temp, PropertyUnitslist, FormContainerPropertyunits.ToArray(), 1);
                    break;
                default:
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Default column names for each line-item record type. Any record type without a case
        /// throws NotImplementedException.
        /// </summary>
        public string[] GetDefaultItemDetailsProperties(RecordTypeEnum recordType)
        {
            switch (recordType)
            {
                case RecordTypeEnum.SalesOrderLineItem:
                case RecordTypeEnum.PurchaseOrderLineItem:
                    return new string[] { "PromiseDate", "Quantity", "QuantityUnfilled" };
                case RecordTypeEnum.WorkOrderComponent:
                    return new string[] { "ItemRef.Name", "Description", "QuantityPer" };
                case RecordTypeEnum.LotOrSerial:
                    return new string[] { "BinRef.Name", "LotOrSerialNo", "Quantity" };
                case RecordTypeEnum.Bin:
                    return new string[] { "BinRef.Name", "Quantity" };
                default:
                    throw new NotImplementedException();
            }
        }

        #region php
        /// <summary>
        /// List.Find returns null when no tab has this row and column.
        /// </summary>
        public FormContainerDataTab GetDataTab(int row, int col)
        {
            return DataTab.Find(dt => dt.datacolumn == col && dt.datarow == row);
        }

        /// <summary>
        /// Moves the toggled property within its subsection. Checking places it just after the last
        /// used property, and unchecking places it after the last property of all. For example,
        /// with [A used, B used, C, D], checking D gives [A, B, D, C]. Then unchecking A gives [B,
        /// D, C, A]. Order numbers are rebuilt only when something moved.
        /// </summary>
        public FormObjectModel ChangeUsedPropertys(FormObjectModel model, string propertyName,  FormSubSectionEnum subsectionType, FormSectionEnum sectionType, bool isChecked)
        {
            // The section and subsection must exist. FirstOrDefault returns null otherwise, and
            // the following member access throws.
            var subsection = model.Sections.Where(s => s.Type == sectionType).FirstOrDefault().SubSections.Where(ss => ss.Type == subsectionType).FirstOrDefault();
            var property = subsection.DisplayUnitsList.OfType<DisplayProperty>().Where(d => d.PropertyName == propertyName).FirstOrDefault();

            // Positions are indexes in the mixed DisplayUnitsList, which also holds composites and
            // grids.
            int oldOrder = subsection.DisplayUnitsList.IndexOf(property);

            var updateOrder = true;
            DisplayUnit lastUsedProp;

            if (isChecked)
            {
                // This runs before IsUsed is updated, so the lookup sees the property's previous
                // flag.
                lastUsedProp = subsection.DisplayUnitsList.OfType<DisplayProperty>().Where(d => d.IsUsed).LastOrDefault();
            }
            else
            {
                lastUsedProp = subsection.DisplayUnitsList.OfType<DisplayProperty>().LastOrDefault();
            }
            int lastUsedOrder = 0;
            if (lastUsedProp != null)
            {
                lastUsedOrder = subsection.DisplayUnitsList.IndexOf(lastUsedProp) + 1;//add one to it cuz its 0index
            }

            if (oldOrder != lastUsedOrder)
            {
                subsection.DisplayUnitsList.RemoveAt(oldOrder);
                if (lastUsedOrder > oldOrder)
                {
                    // Removing at oldOrder shifts every later element down by one, so a target
                    // index beyond it must shift too.
                    lastUsedOrder--;
                }
                subsection.DisplayUnitsList.Insert(lastUsedOrder, property);
            }
            else
            {  //no need to change display order.
                updateOrder = false;
            }
            property.IsUsed = isChecked;

            if (updateOrder)
            {
                int displayOrder = 1;
                // Row and DisplayOrderToFormEdit both get 1..n following the new list order. Only
                // DisplayProperty entries are counted.
                subsection.DisplayUnitsList.OfType<DisplayProperty>().ToList().ForEach(x => x.Row = x.DisplayOrderToFormEdit = displayOrder++);
            }

            return model;
        }
        
        /// <summary>
        /// Builds a list in newOrder order from the existing DisplayProperty objects and renumbers
        /// them from 1. Because the same objects are reused, their numbers also change inside
        /// oldOrderedList. Entries absent from newOrder are dropped. A name with no match makes
        /// Find return null, and the renumbering line then throws.
        /// </summary>
        public static List<DisplayProperty> ReorderLineItemsDetailsProps(List<ELVODEX.Controllers.DisplayOrderStruct> newOrder, List<DisplayProperty> oldOrderedList)
        {
            List<DisplayProperty> display = new List<DisplayProperty>();
            int row = 1;
            foreach (var item in newOrder)
            {
                display.Add(oldOrderedList.Find(d =>  d.PropertyName == item.propertyname));
                display[display.Count - 1].DisplayOrderToFormEdit = row++;
            }
            return display;
        }

        #endregion
    }


}
