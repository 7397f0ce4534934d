/*
 * Prepares the read-only detail view of a work order or disassembly record. The constructor picks
 * the detail menu from the record type. LoadAll then loads the record, prepares the model, builds
 * the layout containers from the loaded data, fetches the document statuses and lists the form
 * templates, in that order, because the containers and the history entry need Data to be set
 * first.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX
{
    public class WorkOrderBaseDisplayModel : NCDisplayModel<WorkOrderBase>
    {
        public WorkOrderBaseDisplayModel(RecordTypeEnum type): base(type)
        {
            // Any record type other than WorkOrder gets the disassembly detail menu.
            if (type == RecordTypeEnum.WorkOrder)
                MenuId = MenuConst.WORKORDER_DETAIL;
            else
                MenuId = MenuConst.DISASSEMBLY_DETAIL;
            Statuses = new List<DocStatus>();
        }
        public List<DocStatus> Statuses { get; set; }
        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }

        public override void LoadData(int docNo)
        {
            // The concrete class is chosen by the record type, so the casts that follow decide
            // whether Data holds a WorkOrder or a Disassembly.
            object instance = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            if (Type == RecordTypeEnum.WorkOrder)
                Data = (WorkOrder)instance;
            else
                Data = (Disassembly)instance;
            Data.AppSession = AppSession;
            dynamic service = DataServiceHelper.GetService(Type, AppSession);
            // A docNo of 0 means a blank record, which gets a generated document number and empty
            // custom fields. Otherwise the created instance is replaced by the one the service
            // loads.
            if (docNo == 0) // new
            {
                Data.IsNew = true;
                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, Type);
                CustomFieldDataService csService = new CustomFieldDataService(AppSession);
                Data.CustomFields = csService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                Data = service.LoadByDocNo(docNo);
            }

            // Because service is dynamic, the cast picks the matching UpdateStatus overload at run
            // time.
            if (Type == RecordTypeEnum.WorkOrder)
                service.UpdateStatus((WorkOrder)Data);
            else
                service.UpdateStatus((Disassembly)Data);
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
        }
        public void LoadAll(int docNo)
        {
            LoadData(docNo);
            PrepareModel();
            LoadDisplayContainers();
            DocStatusService service = new DocStatusService(AppSession);
            Statuses = service.GetStatuses(Type);
            GetTemplates();
        }
        private void GetTemplates()
        {
            FormTemplateService service = new FormTemplateService(AppSession);
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField()
            {
                IsHidden = true,
                FieldType = DataTypeEnum.ncYesNo,
                PropertyName = "IsActive",
                FilterValueArray = "1"
            });
            // Limits the templates to this record type, matched by its numeric enum value as text.
            filter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = ((int)Type).ToString()
            });
            Templates = service.List(filter);
        }
    }
}
