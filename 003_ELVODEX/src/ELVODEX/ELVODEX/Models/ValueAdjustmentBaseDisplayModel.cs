/*
 * Builds the read-only view of a value adjustment document. The constructor registers the
 * zero-amount validation message. LoadAll runs LoadData, which loads the document, refreshes its
 * status and records it in session history and state. It then calls PrepareModel, builds the
 * layout containers from Data, and loads statuses and active form templates for this record type.
 * LoadDisplayContainers reads Data, so it has to run after LoadData.
 */
#region Using directives

using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Web;

#endregion

namespace ELVODEX
{
    public class ValueAdjustmentBaseDisplayModel : NCDisplayModel<ValueAdjustment>
    {
        #region Constructors

        public ValueAdjustmentBaseDisplayModel(RecordTypeEnum type) : base(type)
        {
            MenuId = (int)MenuIdEnum.ValueAdjustment;
            Messages.Add(new Notification { Title = "AmountCannotBeZero", Message = ValidationErrors.AmountCannotBeZero });
        }

        #endregion

        #region Accessors

        public List<DocStatus> Statuses { get; set; }

        #endregion
        #region Methods

        public void LoadDisplayContainers()
        {
            LayoutEditorModel em = new LayoutEditorModel();
            DisplayContainers = em.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }

        public override void LoadData(int docNo)
        {
            ValueAdjustmentService service = new ValueAdjustmentService(AppSession);
            Data = service.LoadAll(docNo);

            // The service is resolved from Type at run time and UpdateStatus is bound dynamically,
            // so a service lacking that method fails only when this line runs.
            dynamic service2 = DataServiceHelper.GetService(Type, AppSession);
            service2.UpdateStatus(Data); // want to have StatusColors to come through
            // The history label is the record type's display name joined to the number, for
            // example "<type name> - 1042".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);

        }

        public void LoadAll(int docNo)
        {
            this.LoadData(docNo);

            this.PrepareModel();
            this.LoadDisplayContainers();

            DocStatusService docstatus = new DocStatusService(AppSession);
            this.Statuses = docstatus.GetStatuses(Type);

            FormTemplateService templateService = new FormTemplateService(AppSession);
            List<FilterField> filterFields = new List<FilterField>();
            // Templates are limited to active ones whose RecordType matches this model's Type,
            // passed as its integer value.
            filterFields.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
            filterFields.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)Type).ToString() });
            Templates = templateService.List(filterFields);

        }

        #endregion
    }
}
