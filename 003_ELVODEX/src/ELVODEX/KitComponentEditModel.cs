/*
 * Drives the editor for a kit component, both on its own page and inside bill-of-materials
 * configuration. LoadAll and LoadForBomConfiguration set IsforBOMConfig before LoadLookupLists
 * reads it, and that flag decides whether the Rule type can be chosen. SaveData builds the
 * component from the posted form and saves it. When an existing component is saved as a Rule, its
 * stored rules are deleted. LoadDataForBomConfiguration returns a component carrying one
 * KitSelection tied to a BOM component: a default selection for a new component, or the stored
 * selection otherwise.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;
using System.Web;
using System.Data;

namespace ELVODEX
{
    public class KitComponentEditModel : GenericEditorModel<KitComponent>, IEditModelExtention
    {
        public KitComponentEditModel() : base(RecordTypeEnum.KitComponent, true)
        {
        }

        public int ParentId
        {
            get;
            set;
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        public int TargetKitComponentId
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute only annotates the property; the auto-property still starts as false by
        /// language default, and both load paths set it explicitly.
        /// </summary>
        [DefaultValue(false)]
        public bool IsforBOMConfig
        {
            get;
            set;
        }

        public override void LoadLookupLists()
        {
            var typeList = EnumHelper<KitCompTypeEnum>.GetSelectList();
            IEnumerable<SelectListItem> filtered = null;
            // In BOM configuration the Rule entry is dropped by comparing each item's numeric
            // Value with the enum. Everywhere else every KitCompTypeEnum value is offered.
            if (IsforBOMConfig)
                filtered = typeList.Where(l => Convert.ToInt32(l.Value) != (int)KitCompTypeEnum.Rule);
            else
                filtered = typeList;

            // The list is stored under the key "Type", which matches the Type row in the layout.
            LookupLists.Add("Type", filtered.ToList());
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var container = new PropertiesContainer() { DisplayOrder = 1 };
            container.DisplayUnits = new List<DisplayUnit>();
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Name" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 2, PropertyName = "Type" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 3, PropertyName = "Description" });
            container.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 4, PropertyName = "IsActive" });
            DisplayContainers.Add(container);
        }

        public override void LoadData(int id)
        {
            var service = new KitComponentService(AppSession);
            Data = new KitComponent();
            Data = service.Load(id);
        }

        public override int SaveData(FormCollection formCollection)
        {
            dynamic service = null;

            // The posted Id is read before parsing, so a non-zero value later marks this save as
            // an edit and zero marks a new component.
            var id = Convert.ToInt32(formCollection["Id"]);

            Data = new KitComponent();
            service = new KitComponentService(AppSession);

            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, null);

            Data = service.Save(Data);
            // Rules are deleted only when an existing component is saved with type Rule. A newly
            // created component skips this step, and so does an existing component of any other
            // type.
            if(id != 0)
            {
                if (Data.Type == KitCompTypeEnum.Rule)
                    new KitRuleService(AppSession).DeleteRules(Data.Id);//delete any existing rules
            }
           
            return Data.Id;
        }

        public void LoadAll(int id)
        {
            // Resetting the flag makes LoadLookupLists offer the full type list, including Rule.
            IsforBOMConfig = false;
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadData(id);
        }

        /// <summary>
        /// This path does no role check and loads no record, unlike LoadAll; the data for this mode
        /// comes from LoadDataForBomConfiguration. Property units are loaded before the lookup
        /// lists here, which is the reverse of LoadAll.
        /// </summary>
        public void LoadForBomConfiguration()
        {
            IsforBOMConfig = true;
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadLookupLists();
            LoadDisplayContainers();
        }

        /// <summary>
        /// With getDefault true, builds an unsaved, active selection that copies QuantityPer and
        /// ItemRef from the BOM component and takes its price from ItemService.GetPrice for that
        /// item. With getDefault false, returns whatever KitSelectionService holds for the BOM
        /// component.
        /// </summary>
        private KitSelection GetKitSelectionForBomConfiguration(int bomComponentId, bool getDefault)
        {
            KitSelection kitSelection = null;
            if (getDefault)
            {
                var service = new BOMComponentService(AppSession);
                var bomComp = service.Load(bomComponentId);
                 kitSelection = new KitSelection() 
                { 
                    QuantityPer = bomComp.QuantityPer, 
                    IsActive = true, 
                    BOMComponentId = bomComponentId,
                    ItemRef = bomComp.ItemRef
                };
                var itemService = new ItemService(AppSession);
                kitSelection.PricePer =  itemService.GetPrice(bomComp.ItemRef.Id);  
            }

            else
            {
                var service = new KitSelectionService(AppSession);
                kitSelection = service.GetByBomComponentId(bomComponentId);
               
                
            }
            return kitSelection;
        }

        public KitComponent LoadDataForBomConfiguration(int id, int bomComponentId)
        {
            KitComponent kitComponent = null;

            // A BOM component id of 0 raises InvalidOperationException, since both paths below tie
            // the selection to that component.
            if (bomComponentId == 0)
                throw new InvalidOperationException();

            // A positive id loads the stored component and attaches its saved selection. Zero or a
            // negative id creates a new Inventory component with a default selection. Example: id
            // 0 and bomComponentId 12 give an Inventory component with one selection. That
            // selection has BOMComponentId 12, the BOM line's QuantityPer and ItemRef, and the
            // item's current price.
            if (id > 0)
            {
                var service = new KitComponentService(AppSession);
                kitComponent = service.Load(id);
                KitSelection kitSelection = null;
                if (kitComponent.Type == KitCompTypeEnum.Choice)
                {
                   kitSelection =  GetKitSelectionForBomConfiguration(bomComponentId, false);
                }
                else
                {
                    kitSelection = GetKitSelectionForBomConfiguration(bomComponentId, false);
                }
                kitComponent.Selections.Add(kitSelection);
            }
            else
            {
                kitComponent = new KitComponent() { Type = KitCompTypeEnum.Inventory };
                var kitSelection = GetKitSelectionForBomConfiguration(bomComponentId, true);
                kitComponent.Selections.Add(kitSelection);
            }
            return kitComponent;
        }
    }
}
