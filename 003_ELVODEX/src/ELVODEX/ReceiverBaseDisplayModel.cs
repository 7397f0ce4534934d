/*
 * Builds the page model for a receiver or a vendor return, chosen by the record type given to the
 * constructor, which also picks the menu. LoadAll runs the page setup in order. First, LoadData
 * either creates a blank document with a fresh number and custom fields, or loads an existing one
 * with its lines, then refreshes its status and stores it in session history and state. LoadAll
 * then checks location access, prepares the model, builds layout containers, and loads the type's
 * statuses and active form templates.
 */
using FenneNix;
using System;
using System.Collections.Generic;

namespace ELVODEX
{
    public class ReceiverBaseDisplayModel : NCDisplayModel<ReceiverBase>
    {
        public ReceiverBaseDisplayModel(RecordTypeEnum type) : base(type)
        {
            // Any record type other than Receiver maps to the vendor return menu.
            if (type == RecordTypeEnum.Receiver)
                MenuId = (int)MenuEnum.Receivers;
            else
                MenuId = (int)MenuEnum.Vendor_Returns;
        }

        public List <DocStatus> Statuses { get; set; }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Native, PropertyUnits, Data, false, false, false);
        }

        public string fromPO { get; set; }

        public int ParentId { get; set; } //added for VendorReturn
        public RecordTypeEnum ParentType { get; set; } //added for VendorReturn

        public override void LoadData(int docNo)
        {
            // The created service object is cast to the document class for Type; if the registered
            // type doesn't match, the cast throws InvalidCastException.
            object service = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            if (Type == RecordTypeEnum.Receiver)
                Data = (Receiver)service;
            else
                Data = (VendorReturn)service;
            // A docNo of 0 means a new document. IsNew is set first because GetDocNo receives it
            // along with the still-unset DocNo.
            if (docNo == 0)
            {
                Data.IsNew = true;
                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, Type);
                CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                dynamic dataService = DataServiceHelper.GetService(Type, AppSession);
                Data = dataService.LoadAll(docNo, true); // a receiver or vendor return with its lines' fill bins and lots, which the page lists (Delete bin)
            }
            // Status is refreshed for both new and loaded documents. The cast by type lets the
            // dynamic call bind to the matching UpdateStatus overload.
            object statusService = DataServiceHelper.GetService(Type, AppSession);
            if (Type == RecordTypeEnum.Receiver)
            {
                ((dynamic)statusService).UpdateStatus((Receiver)Data);
            }
            else
            {
                ((dynamic)statusService).UpdateStatus((VendorReturn)Data);
            }
            // The history label is the type's display name, then " - ", then the number, so
            // receiver 42 would show as its display name followed by " - 42".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            //load the detail
            LoadData(docNo);

            //check the access rights
            int locationId = 0;
            // A document with no location reference is checked with location id 0.
            if (Data.LocationRef != null)
                locationId = Data.LocationRef.Id;
            
            SessionHelper.CheckLocationFilter(AppSession, locationId); 

            PrepareModel();

            LoadDisplayContainers();

            DocStatusService dStatusDataService = new DocStatusService(AppSession);
            Statuses = dStatusDataService.GetStatuses(Type);

            FormTemplateService templateService = new FormTemplateService(AppSession);
            // Both filters are hidden. They limit templates to active ones (IsActive = 1) whose
            // RecordType equals this type's integer value, written as a string.
            List<FilterField> filters = new List<FilterField>()
            {
                new FilterField()
                {
                    IsHidden = true,
                    FieldType = DataTypeEnum.ncYesNo,
                    PropertyName = "IsActive",
                    FilterValueArray = "1"
                },
             new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)Type).ToString() },
            };
            Templates = templateService.List(filters);
        }
        
    }

}
