using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>A transfer's header form (transfer/Edit): its from and to locations, date, shipping; saved by TransferService.</summary>
    public class TransferEditModel : GenericEditorModel<Transfer>, IEditModelExtention
    {
        public TransferEditModel()
            : base(RecordTypeEnum.Transfer, false)
        {
            this.MenuId = MenuConst.TRANSFER_EDIT;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }

        public int ParentId { get { return 0; } set { } }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new LayoutEditorModel().GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data);
            new LayoutEditor(DisplayContainers).ToggleDisableDisplayUnit("DocNo", true);
        }

        public override void LoadLookupLists()
        {
            var filters = new List<FilterField>();
            filters.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            var locations = new LocationService(AppSession).List(filters).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name }).ToList();
            LookupLists.Add("FromLocationRef", locations);
            LookupLists.Add("ToLocationRef", locations);
            LookupLists.Add("ShipMethodRef", new ShipMethodService(AppSession).List(filters).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name }).ToList());
        }

        public override int SaveData(FormCollection formCollection)
        {
            int docNo = Convert.ToInt32(formCollection["DocNo"]);
            formCollection.Remove("DocNo");

            var service = new TransferService(AppSession);
            Data = service.Load(docNo);
            Data.IsNew = Data.DocNo == 0;
            Data.DocNo = docNo;

            this.GetCustomFieldSchema();
            Data.CustomFields = new CustomFieldDataService(AppSession).SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions, false);
            Data.AppSession = AppSession;   // a date changed on a saved transfer moves its ledgers (TransferService.Save)
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            service.Save(Data);

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            return Data.DocNo;
        }

        public override void LoadData(int docNo)
        {
            if (docNo == 0)
            {
                Data = new Transfer();
                Data.IsNew = true;
                Data.DocNo = new DocNoHelper(AppSession).GetDocNo(Data.IsNew, Data.DocNo, Type);
                new DateIntervalInfo(AppSession).InitializeDates(Data);
                Data.CustomFields = new CustomFieldDataService(AppSession).SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                Data = new TransferService(AppSession).Load(docNo);
            }
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            CheckRole(docNo == 0);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(docNo);
            LoadDisplayContainers();
            LoadLookupLists();
            SessionHelper.CheckLocationFilter(AppSession, Data.FromLocationRef.Id);
        }
    }
}
