/*
 * Loads an adjustment record for its details page. LoadAll fetches the record with its lines and
 * updates its status, then saves it to session history and state. It applies the location filter,
 * then builds the layout containers, the status list and the active form templates for the record
 * type. LoadDisplayContainers reads Data and PropertyUnits, so it must run after LoadData and
 * PrepareModel.
 */
using System.Collections.Generic;
using FenneNix;
using Resources;

namespace ELVODEX
{
    public class AdjustmentBaseDisplayModel : NCDisplayModel<Adjustment>
    {
        public AdjustmentBaseDisplayModel(RecordTypeEnum type) : base(type)
        {
            MenuId = MenuConst.ADJUSTMENT_DETAIL;
        }

        public void LoadDisplayContainers()
        {
            var editor = new LayoutEditorModel();
            DisplayContainers = editor.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }

        public override void LoadData(int docNo)
        {
            var s = new AdjustmentService(AppSession);
            Data = s.LoadAll(docNo, true); // with its lines' fill bins, which the page lists (Delete bin)

            var service = DataServiceHelper.GetService(Type, AppSession);
            // This runs before the session calls below, so they receive Data after the status
            // update.
            service.UpdateStatus(Data);

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            LoadData(docNo);
            // Uses 0 when the record has no location reference.
            int locationId = 0;
            if(Data.LocationRef != null)
                locationId = Data.LocationRef.Id;
            SessionHelper.CheckLocationFilter(AppSession, locationId);

            PrepareModel();
            LoadDisplayContainers();

            var service = new DocStatusService(AppSession);
            Statuses = service.GetStatuses(Type);

            GetTemplates();
        }
        public List<DocStatus> Statuses { get; set; }
        private void GetTemplates()
        {
            var s = new FormTemplateService(AppSession);
            var filters = new List<FilterField>();
            // Both hidden filters limit the list to active templates whose RecordType equals this
            // type's enum number as text.
            filters.Add(new FilterField { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)Type).ToString() });
            Templates = s.List(filters);
        }
    }
}
