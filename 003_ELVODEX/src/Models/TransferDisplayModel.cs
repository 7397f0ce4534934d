using System.Collections.Generic;
using FenneNix;

namespace ELVODEX
{
    /// <summary>A transfer's details page (transfer/Details): its data and lines, held in session state for its line editor.</summary>
    public class TransferDisplayModel : NCDisplayModel<Transfer>
    {
        public TransferDisplayModel() : base(RecordTypeEnum.Transfer)
        {
            MenuId = MenuConst.TRANSFER_DETAILS;
        }

        public override void LoadData(int docNo)
        {
            var service = new TransferService(AppSession);
            Data = service.LoadAll(docNo);
            service.UpdateStatus(Data);

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            LoadData(docNo);
            SessionHelper.CheckLocationFilter(AppSession, Data.FromLocationRef.Id);

            PrepareModel();
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);

            var filters = new List<FilterField>();
            filters.Add(new FilterField { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)Type).ToString() });
            Templates = new FormTemplateService(AppSession).List(filters);
        }
    }
}
