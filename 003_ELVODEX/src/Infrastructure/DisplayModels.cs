using FenneNix;

namespace ELVODEX
{
    // Details page models whose files are absent: each loads its record, the property units and the details layout
    // (the user's saved layout or the default one), like the other NCDisplayModel pages.

    public class CountDisplayModel : NCDisplayModel<Count>
    {
        public CountDisplayModel(RecordTypeEnum type) : base(type)
        {
            MenuId = 106;
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
            Statuses = new DocStatusService(AppSession).GetStatuses(Type);
        }

        /// <summary>The statuses a count may be given (count/changeStutus), as the other documents' models hold them.</summary>
        public System.Collections.Generic.List<DocStatus> Statuses { get; set; }
    }

    public class ContactDisplayModel : NCDisplayModel<Contact>
    {
        public ContactDisplayModel(RecordTypeEnum type) : base(type)
        {
            MenuId = 123;
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }
    }

    public class RepairOrderBaseDisplayModel : NCDisplayModel<RepairOrder>
    {
        public RepairOrderBaseDisplayModel() : base(RecordTypeEnum.RepairOrder)
        {
            MenuId = 181;
        }

        /// <summary>The repair order with its lines and their components (RepairOrderService.LoadAll), as the details
        /// page keeps it for the line editors and actions that follow (GetRepairOrderItem, allocate, createlinkedDoc).</summary>
        public override void LoadData(int docNo)
        {
            Data = new RepairOrderService(AppSession).LoadAll(docNo);
        }

        public void LoadAll(int docNo)
        {
            LoadData(docNo);
            Data.AppSession = AppSession;
            PrepareModel();
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }
    }

    public class BOMDetailModel : NCDisplayModel<BOM>
    {
        public BOMDetailModel() : base(RecordTypeEnum.BOM)
        {
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
            PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.Id;
            // its steps with their components (the page offers their editors); a BOM has no editor page of its own
            Data.Steps = new BOMService(AppSession).LoadAll(Data.ItemRef.Id).Steps;
            ShowEdit = false;
        }
    }
}
