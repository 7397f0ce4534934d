/*
 * Edits one step of a work order whose document is held in session state. LoadAll checks the role
 * for create or edit and builds the location, step, unit-of-measure and status dropdowns. It then
 * lays out a fixed single-column form and loads the step, letting WorkOrderHelper update its
 * status for ParentType. SaveData reads the step id, the parent id and type, and the prior
 * location and status ids from the form. It finds or creates the step on the session work order,
 * parses the form into it, saves it through the work order and stores the document back in
 * session. It also exposes the current step id and reload flag for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    public class WorkOrderStepEditModel : GenericEditorModel<WorkOrderStep>, IEditModelExtention
    {
        public WorkOrderStepEditModel() : base(RecordTypeEnum.WorkOrderStep, true)
        {
        }

        public RecordTypeEnum ParentType { get; set; }
        public int ParentId { get; set; }

        public List<DisplayContainer> DisplayContainers { get; set; }

        public void LoadAll(int id)
        {
            // The flag is true when id is 0, that is when a new step is being created.
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadDisplayContainers();
            // Loads the step last. ParentType must be set before LoadAll because both the status
            // lookup and LoadData use it.
            LoadData(id);
        }

        public override void LoadData(int id)
        {
            base.LoadData(id);
            WorkOrderHelper.UpdateStepStatusIfNecessary(Data, AppSession, ParentType);
        }

        public int CurrentWorkOrderStepId { get; private set; }
        public bool ReloadComponents { get; set; }

        public override void LoadLookupLists()
        {
            // One filter list is reused for every query below and changes between them. At this
            // point it matches active records only.
            List<FilterField> filterFields = new List<FilterField>();

            filterFields.Add(new FilterField()
            {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            dynamic lookupSource = new LocationService(AppSession);
            List<Location> locations = (List<Location>)lookupSource.List(filterFields);

            IEnumerable<SelectListItem> selectList = from a in locations select new SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.Name
            };

            LookupLists.Add("LocationRef", selectList);

            
            List<Step> steps = new StepService(AppSession).List(filterFields);

            selectList = from a in steps select new SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.Name
            };

            LookupLists.Add("StepRef", selectList);
            
            UomService uomService = new UomService(AppSession);
            // Adds a UOMIsDateTime = 0 condition, keyed by FieldName rather than PropertyName, so
            // the units list holds only active units that are not date-time units.
            filterFields.Add(new FilterField()
            {
                FieldName = "UOMIsDateTime",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncInt,
                FilterValueArray = "0"
            });
            List<Uom> uoms = uomService.List(filterFields);

            selectList = from a in uoms select new SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.Abbreviation
            };

            LookupLists.Add("UomRef", selectList);

            // Drops every filter whose PropertyName isn't "IsActive", which removes the
            // UOMIsDateTime filter, because its PropertyName is unset, before statuses are
            // queried.
            filterFields.RemoveAll(f => f.PropertyName != "IsActive");

            DocStatusService docStatusService = new DocStatusService(AppSession);
            // Limits statuses to those of the parent's record type whose status type isn't
            // Deleted.
            filterFields.Add(new FilterField() { PropertyName = "RecordType", FilterValueArray = string.Format("{0}", (int)ParentType) });
            filterFields.Add(new FilterField() { PropertyName = "StatusType", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = string.Format("{0}", (int)StatusTypeEnum.Deleted) });
            List<DocStatus> statuses = docStatusService.List(filterFields);
            
            selectList = from a in statuses select new SelectListItem
            {
                Value = a.Id.ToString(),
                Text = a.Name
            };


            LookupLists.Add("StatusRef", selectList);

        }

        public void LoadDisplayContainers()
        {

            DisplayContainers = new List<DisplayContainer>();

            PropertiesContainer container = new PropertiesContainer();
            // Each property takes the next row, giving rows 1 to 7 in list order. Inserting one
            // shifts every row below it.
            int counter = 1;
            container.DisplayOrder = 1;
            container.DisplayUnits = new List<DisplayUnit>
                {
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "StepRef" },
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "LocationRef" },
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "BudgetedTimeToComplete" },
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "ActualTimeToComplete" },
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "UomRef" },
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "Note"},
                    new DisplayProperty { Column = 1, Row = counter++, PropertyName = "StatusRef"}
                };

            DisplayContainers.Add(container);
        }

        public override int SaveData(FormCollection formCollection)
        {
            // Convert.ToInt32 returns 0 for a missing field, so a form without Id is treated as a
            // new step, and missing old ids become 0.
            int id = Convert.ToInt32(formCollection["Id"]);
            int parentId = Convert.ToInt32(formCollection["parentId"]);
            // Parent id and type come from the form, not from the ParentId and ParentType
            // properties.
            RecordTypeEnum parentType = EnumHelper<RecordTypeEnum>.ParseInt(Convert.ToInt32(formCollection["parentType"]));
            dynamic parentDoc = SessionHelper.GetDocFromSessionState(parentId, parentType);

            int oldLocationId = Convert.ToInt32(formCollection["oldLocId"]);
            int oldStatusId = Convert.ToInt32(formCollection["oldStatusId"]);


            // The cast throws if the session document isn't a WorkOrderBase.
            WorkOrderBase workOrder = (WorkOrderBase)parentDoc;

            if (id == 0)
            {
                Data = new WorkOrderStep();
            }
            else
            {
                // An id not found on the work order falls back to a new step instead of failing.
                Data = workOrder.Steps.Where(s => s.Id == id).FirstOrDefault();
                
                if (Data == null)
                {
                    Data = new WorkOrderStep();
                }
            }

            FormParsingHelper.ParseFormsCollection(Data, formCollection);

            workOrder.AppSession = AppSession;
            // These ids are set from the form's old values after parsing, so the step keeps its
            // pre-edit location and status alongside the new ones.
            Data.SetPreviousLocationId(oldLocationId);
            Data.SetPreviousStatusId(oldStatusId);
            
            // Data is replaced by what SaveStep returns, so the id returned below is that of the
            // saved step.
            Data = workOrder.SaveStep(Data);

            // Read after SaveStep so both values reflect the work order after this step was saved.
            CurrentWorkOrderStepId = ((WorkOrderBase)parentDoc).GetCurrentStep().Id;
            ReloadComponents = ((WorkOrderBase)parentDoc).ReloadComponents;

            SessionHelper.SaveDocInSessionState(parentDoc);
            return Data.Id;
        }
    }
}
