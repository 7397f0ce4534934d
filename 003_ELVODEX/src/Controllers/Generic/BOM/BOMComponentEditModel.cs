using FenneNix;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>A component (item and quantity) of a bill of materials' step (bomController EditBOMComponent/gComponent/sComponent),
    /// and the kit component a configurable BOM component is offered under (ConfigureKitComponent).</summary>
    public class BOMComponentEditModel : GenericEditorModel<BOMComponent>, IEditModelExtention
    {
        public BOMComponentEditModel() : base(RecordTypeEnum.BOMComponent, true) { }

        /// <summary>Id of the BOM step (process) the component belongs to.</summary>
        public int BOMProcessId { get; set; }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
        }

        public override void LoadData(int id)
        {
            base.LoadData(id);
            if (id == 0)
            {
                Data.BOMStepId = BOMProcessId;
            }
        }

        /// <summary>Saves the kit component posted from the BOM configuration form together with the kit selection that
        /// offers this BOM component's item in it (moving the selection when it sat under another kit component).</summary>
        public Dictionary<string, dynamic> ConfigureKitComponent(FormCollection formCollection)
        {
            int bomComponentId = Convert.ToInt32(formCollection["BOMComponentId"]);
            BOMComponent bomComponent = new BOMComponentService(AppSession).Load(bomComponentId);

            var component = new KitComponent();
            FormParsingHelper.ParseFormsCollection(component, formCollection, null, new[] { "IsActive" });

            KitSelection selection = new KitSelectionService(AppSession).GetByBomComponentId(bomComponentId)
                                     ?? new KitSelection { IsActive = true, BOMComponentId = bomComponentId };
            selection.ItemRef = bomComponent.ItemRef;
            selection.QuantityPer = string.IsNullOrEmpty(formCollection["QuantityPer"]) ? bomComponent.QuantityPer : Convert.ToDecimal(formCollection["QuantityPer"]);
            if (!string.IsNullOrEmpty(formCollection["PricePer"]))
            {
                selection.PricePer = Convert.ToDecimal(formCollection["PricePer"]);
            }

            var service = new KitComponentService(AppSession);
            int oldComponentId = selection.Id == 0 ? 0 : (selection.KitComponentRef != null ? selection.KitComponentRef.Id : selection.KitComponentId);
            if (oldComponentId > 0)
            {
                service.MoveConfigSelectionsAndSave(component, selection, oldComponentId);
            }
            else
            {
                service.SaveComponentAndSelection(component, selection);
            }

            return new Dictionary<string, dynamic> { { "KitComponent", component }, { "KitSelection", selection } };
        }
    }
}
