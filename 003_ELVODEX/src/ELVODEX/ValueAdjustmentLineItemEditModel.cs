/*
 * Backs the edit page for one line item of a value adjustment document that is kept in session
 * state. LoadAll loads the line from the parent document in session, then the property units, then
 * a fixed layout of one properties container and one tabs container, then a location lookup, and
 * finally sets the page title. SaveData reads the parent from session again, finds the line by
 * AdjustmentLineId, parses the posted form into it and hands it back through the parent's
 * SaveLineItem. ParentId and TransactionType, set in the constructor, are the session keys that
 * both paths depend on.
 */
using FenneNix;
using FenneNix.Resources;
using ELVODEX.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class ValueAdjustmentLineItemEditModel : GenericEditorModel<ValueAdjustmentLineItem>, IEditModelExtention
    {
        #region Constructor

        /// <summary>
        /// Constructor method.
        /// </summary>
        public ValueAdjustmentLineItemEditModel(RecordTypeEnum rType, int docNo, int valueAdjustmentlineid)
            : base(RecordTypeEnum.ValueAdjustmentLineItem, false)
        {
            // rType and docNo locate the parent document in session for LoadData and SaveData;
            // valueAdjustmentlineid is read only by SaveData to pick the line, while LoadData uses
            // its own id argument.
            this.TransactionType = rType;
            this.ParentId = docNo;
            this.AdjustmentLineId = valueAdjustmentlineid;

            // Registers the localized zero-amount message under the title key "AmountCannotBeZero"
            // so it travels with the model.
            this.Messages.Add(
                new Notification()
                {
                    Title = "AmountCannotBeZero",
                    Message = ValidationErrors.AmountCannotBeZero
                });

            this.MenuId = AppEnvModel.MenuIdEnum.SalesOrder_ValueAdjustmentLineItemEdit;
        }

        #endregion

        #region Properties

        public int ParentId { get; set; }

        public int AdjustmentLineId { get; set; }

        public RecordTypeEnum TransactionType { get; set; }

        /// <summary>
        /// Copied from the parent document in LoadData, so it stays false until LoadData runs.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Set to false in LoadData and read when the Amount property is built, so LoadData must
        /// run before LoadDisplayContainers for the value to take effect.
        /// </summary>
        public bool DisableAmount { get; set; }

        #endregion

        #region DisplayContainer stuff

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Replaces any earlier list and adds the properties container before the tabs container;
        /// the tab builder reads Data.ItemType and PropertyUnits, so both must already be loaded.
        /// </summary>
        public void LoadDisplayContainers()
        {
            // Value Adjustments have a static layout, so we don't need to do layout.Eval.
            this.DisplayContainers = new List<DisplayContainer>();

            this.AddPropertiesContainerToDisplayContainer();
            this.AddTabsContainerToDisplayContainer();
        }

        /// <summary>
        /// The order matters: LoadData sets Data, LoadPropertyUnits supplies the custom fields
        /// enumerated by the tab builder, and only then can the containers be built; id must match
        /// a line of the parent or Data is left null.
        /// </summary>
        public void LoadAll(int id)
        {
            this.LoadData(id);

            this.LoadPropertyUnits(LayoutTypeEnum.Editor);

            this.LoadDisplayContainers();

            this.LoadLookupLists();

            // The second format argument joins the transaction type's display name and the parent
            // id with a space, so parent 42 gives that name followed by " 42".
            this.PageTitle = string.Format(MiscLabels.LineItemEditFor,
                                            EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type),
                                            EnumHelper<RecordTypeEnum>.GetDisplayValue(this.TransactionType) + " " + this.ParentId.ToString());
        }

        #endregion

        #region Load Data

        public override void LoadData(int id)
        {
            // The parent is looked up by ParentId and TransactionType, and the line is taken from
            // it with FirstOrDefault, which yields null when no line has the given id.
            ValueAdjustment parentDoc = (ValueAdjustment)SessionHelper.GetDocFromSessionState(this.ParentId, this.TransactionType);

            //Load correct Item.
            this.Data = (ValueAdjustmentLineItem)parentDoc.LineItems.FirstOrDefault(i => i.Id == id);

            this.DisableAmount = false;

            //Save Session State.
            SessionHelper.SaveDocInSessionState(parentDoc);

            //Check whether or not the document is read-only.
            this.IsReadOnly = parentDoc.IsReadOnly;
        }

        #endregion

        #region Save Data

        public override int SaveData(FormCollection formCollection)
        {
            //Get Document from the Session so we can reset it.
            ValueAdjustment parentDoc = (ValueAdjustment)SessionHelper.GetDocFromSessionState(this.ParentId, this.TransactionType);
            // The parent receives this model's AppSession before its line is saved.
            parentDoc.AppSession = this.AppSession;

            // The ValueAdjLineItem id was passed through the line item edit page mapping.
            this.Data = (ValueAdjustmentLineItem)parentDoc.LineItems.FirstOrDefault(a => a.Id.Equals(this.AdjustmentLineId));

            //Get CustomFieldData here.
            this.GetCustomFieldSchema();

            //Parse Header properties.  
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions);

            //The line has been updated, but we need to reset the docNo.
            this.Data.DocNo = parentDoc.DocNo;
            // DocNo is reset to the parent's number before SaveLineItem, so the saved line stays
            // tied to its parent even if the parsed form changed that field.
            parentDoc.SaveLineItem(this.Data);

            // The parent's document number is returned, not the line id.
            return Data.DocNo;
        }

        #endregion
        #region Analysis layout units

        /// <summary>
        /// Adds three rows in column 1: ItemRef with a link whose template embeds #ItemRef.Id#,
        /// then LineNo and UomRef, each with an empty LinkInfo.
        /// </summary>
        void AddPropertiesContainerToDisplayContainer()
        {
            // adding item info
            PropertiesContainer analysisInfo = new PropertiesContainer();
            analysisInfo.DisplayUnits = new List<DisplayUnit>();

            analysisInfo.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 1,
                PropertyName = "ItemRef",
                Link = new LinkInfo
                {
                    Uri = "~/item/details/#ItemRef.Id#"
                }
            });

            analysisInfo.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 2,
                PropertyName = "LineNo",
                Link = new LinkInfo
                {
                }
            });

            analysisInfo.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 3,
                PropertyName = "UomRef",
                Link = new LinkInfo
                {
                }
            });

            this.DisplayContainers.Add(analysisInfo);
        }

        void AddTabsContainerToDisplayContainer()
        {

            // DisplayOrder 2 places the tabs after the properties container.
            var tabsContainer = new TabsContainer
            {
                DisplayOrder = 2,
                Tabs = new List<ITabContainer>()
            };

            // Concatenating the enum with a string uses its name, so Type ValueAdjustmentLineItem
            // gives the id "ValueAdjustmentLineItemGeneral".
            var generalPropsContainerTab1 = new PropTabContainer
            {
                Id = this.Type + "General",
                DisplayOrder = 1,
                Caption = MiscLabels.General,
                PropertiesContainers = {
                    //Units
                    new PropertiesContainer
                    {
                        // The collection initializer without new adds to the list the
                        // PropTabContainer already holds; Amount's Disabled flag comes from
                        // DisableAmount at the time this method runs.
                        DisplayUnits  = new List<DisplayUnit>
                        {
                            new DisplayProperty
                            {
                                Column = 1,
                                Row = 1,
                                PropertyName = "Description"
                            },
                            new DisplayProperty
                            {
                                Column = 1,
                                Row = 2,
                                PropertyName = "Amount",
                                Disabled = this.DisableAmount
                            }
                        }
                    }
                }

            };

            tabsContainer.Tabs.Add(generalPropsContainerTab1);

            // Unlike the general tab, this tab is given a fresh list, which the single custom
            // container is then added to.
            var customPropsContainerTab2 = new PropTabContainer
            {
                Id = this.Type + "Custom",
                DisplayOrder = 2,
                Caption = MiscLabels.Custom,
                PropertiesContainers = new List<PropertiesContainer>()
            };

            // add existing custom fields
            var container = new PropertiesContainer();
            container.DisplayUnits = new List<DisplayUnit>();

            var startRow = 1;
            // Custom fields are numbered in the order PropertyUnits yields them, so three custom
            // fields land on rows 1, 2 and 3; with none the container stays empty but the tab is
            // still added.
            foreach (var property in this.PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {
                container.DisplayUnits.Add(new DisplayProperty
                {
                    Column = 1,
                    Row = startRow,
                    PropertyName = property.Key
                });

                startRow++;
            }

            customPropsContainerTab2.PropertiesContainers.Add(container);

            tabsContainer.Tabs.Add(customPropsContainerTab2);

            // Quantity Type Items could have entries
            if (ConversionsHelper.IsTrackQuantityType(this.Data.ItemType))
            {
                // No list is assigned here, so the container is added to the list the tab already
                // holds.
                var entriesPropsContainerTab3 = new PropTabContainer
                {
                    Id = this.Type + "Entries",
                    DisplayOrder = 2,
                    Caption = MiscLabels.Entries
                };

                var entriesContainer = new PropertiesContainer();
                entriesContainer.DisplayUnits = new List<DisplayUnit>();

                // The tab holds a single grid bound to the entry record type instead of individual
                // properties.
                entriesContainer.DisplayUnits.Add(
                    new DisplayGrid
                    {
                        RecordType = RecordTypeEnum.ValueAdjustmentLineItemEntry
                    }
                );

                entriesPropsContainerTab3.PropertiesContainers.Add(entriesContainer);

                tabsContainer.Tabs.Add(entriesPropsContainerTab3);
            }

            this.DisplayContainers.Add(tabsContainer);
        }
        #endregion

        #region Load LookupLists

        /// <summary>
        /// The filter keeps only locations whose IsActive yes/no field equals "1".
        /// </summary>
        public override void LoadLookupLists()
        {
            //Add location lookup list.
            List<FilterField> filterList = new List<FilterField>();
            filterList.Add(new FilterField
            {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            var locations = new LocationService(this.AppSession).List(filterList, null, "");

            // The query is deferred, so the projection to Id and Name runs when the lookup is
            // enumerated, not here.
            var locationLookup = from a in locations
                                 select new SelectListItem
                                 {
                                     Value = a.Id.ToString(),
                                     Text = a.Name
                                 };

            // The key "LocationRef" ties the list to the property of that name.
            this.LookupLists.Add("LocationRef", locationLookup);
        }

        #endregion

    }
}
