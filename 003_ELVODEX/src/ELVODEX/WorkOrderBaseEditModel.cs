/*
 * Backs the editor for a work order or disassembly record and turns the posted form back into a
 * saved record. LoadAll checks the role for a new or existing record, then loads lookups, the
 * record, property units and finally the layout containers. This order means Data and
 * DisableQuantity are set before the containers are built. DisableQuantity is decided in LoadData
 * from the item's tracking and bin count and is passed to the layout to lock the quantity field.
 * SaveData and SaveDocData each start from a fresh instance filled from the form and return its
 * Id.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX
{
    public class WorkOrderBaseEditModel : GenericEditorModel<WorkOrderBase>, IEditModelExtention
    {
        public WorkOrderBaseEditModel(RecordTypeEnum type) : base(type, false) 
        {
            if (type == RecordTypeEnum.WorkOrder)
                MenuId = MenuConst.WORKORDER_EDIT;
            else
                MenuId = MenuConst.DISASSEMBLY_EDIT;
        }        
        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// Reads the item id from Data.ItemRef and gives 0 when there is no record or no item.
        /// Assignments are ignored.
        /// </summary>
        public int ParentId
        {
            get
            {
                if (Data != null && Data.ItemRef != null)
                    return Data.ItemRef.Id;
                else
                    return 0;
            }
            set
            { }
        }
        public bool DisableQuantity { get; set; }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            // A record with Id 0 has not been saved, so its quantity is locked and the bin or lot
            // tab is hidden after the bin structure is added.
            if (Data.Id == 0)
            {
                DisableQuantity = true;
            }
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Editor,
                PropertyUnits, Data, false, false, DisableQuantity);

            LayoutEditor layoutEditor = new LayoutEditor(DisplayContainers);
            layoutEditor.AddFillBinStructure(Data, 0);
            if (Data.Id == 0)
            {
                layoutEditor.HideTab("FillLineItemEdit_BinOrLots");
            }
        }
        public override void LoadData(int docNo)
        {
            object instance = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            if (Type == RecordTypeEnum.WorkOrder)
                Data = (WorkOrder)instance;
            else
                Data = (Disassembly)instance;
            Data.AppSession = AppSession;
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
                dynamic service = DataServiceHelper.GetService(Type, AppSession);
                Data = service.LoadByDocNo(docNo);
            }

            // Quantity is locked for unsaved records, and for tracked-quantity items that use lot
            // or serial tracking. For other tracked-quantity items it is locked only when the item
            // spans more than one bin: a bin count of 2 gives true and 1 gives false. Items that
            // are not tracked leave DisableQuantity unchanged.
            if (Data.Id == 0)
            {
                DisableQuantity = true;
            }
            else if (Data != null && ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (!Data.TrackLotOrSerial)
                {
                    WorkOrderService woService = new WorkOrderService(AppSession);
                    int binCount = woService.GetLineItemBinCount(Data.Id);
                    DisableQuantity = (binCount > 1);
                }
                else
                    DisableQuantity = true;
            }
        }
        public void LoadAll(int docNo)
        {
            CheckRole(docNo == 0);
            LoadLookupLists();
            LoadData(docNo);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            // For an existing record the document number is appended to the menu title, so a DocNo
            // of 42 gives the title followed by " - 42".
            PageTitle = Data.IsNew ? UIHelper.GetPageTitleFromMenu(MenuId, AppSession) : UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.DocNo;
        }
        public int SaveDocData(FormCollection formCollection)
        {
            object instance = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            if (Type == RecordTypeEnum.WorkOrder)
                Data = (WorkOrder)instance;
            else
                Data = (Disassembly)instance;
            CustomFieldDataService csService = new CustomFieldDataService(AppSession);
            GetCustomFieldSchema();
            Data.AppSession = AppSession;
            // ItemRef exists before parsing. The Id it holds afterwards is used to load the item,
            // whose type and lot or serial tracking are copied onto the record before
            // LoadBomAndSave runs.
            Data.ItemRef = new EntityRef();
            Data.CustomFields = csService.SetupCustomFields("tblWorkOrder", CustomFieldDefinitions, false);
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            ItemForUse item = new ItemForUse(AppSession, 0);
            item.Load(Data.ItemRef.Id);
            Data.ItemType = item.Type;
            Data.TrackLotOrSerial = item.TrackLotOrSerial;
            Data.LoadBomAndSave();

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            return Data.Id;
        }
        public override int SaveData(FormCollection formCollection)
        {
            CustomFieldDataService csService = new CustomFieldDataService(AppSession);
            GetCustomFieldSchema();

            // The record type comes from the posted tranType field rather than the model's Type,
            // and it is later stored on Data as TranType.
            RecordTypeEnum type = DataServiceHelper.GetRecordType(formCollection["tranType"]);

            if (type == RecordTypeEnum.WorkOrder)
                Data = new WorkOrder();
            else
                Data = new Disassembly();

            // A single docNo value is used as it is. With two comma-separated values, as when the
            // field is posted twice, the second is used only if IsUniqueDocNo accepts it;
            // otherwise a UIException with the duplicate message is thrown. For example, "7" gives
            // 7 and "7,9" checks 9.
            string[] ss = formCollection["docNo"].ToString().Split(',');
             if (ss.Length == 1)
                 Data.DocNo = Convert.ToInt32(ss[0]);
            else
            {
                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                int docNo = Convert.ToInt32(ss[1]);
                if (!docNoHelper.IsUniqueDocNo(Type, docNo))
                    throw new UIException(String.Format(FenneNix.Resources.ValidationErrors.DuplicateDocNo, docNo));
                else
                    Data.DocNo = docNo;
            }
            
            Data.AppSession = AppSession;
            Data.CustomFields = csService.SetupCustomFields("tblWorkOrder", CustomFieldDefinitions, false);
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            // A record posted without a unit falls back to the default unit of measure.
            if (Data.UomRef == null)
            {
                Data.UomRef = new EntityRef();
                Data.UomRef.Id = SystemConsts.DefaultUom;
            }

            decimal? actualQuantity = null;
            // When the form posts Quantity, it is passed to SaveWorkOrder as the actual quantity
            // and Data.Quantity stays as parsed. Otherwise hQuantity sets Data.Quantity and the
            // actual quantity stays null.
            if (formCollection["Quantity"] != null) // bin-based item
            {
                actualQuantity = Convert.ToDecimal(formCollection["Quantity"]);
            }
            else // non-bin-based item
            {
                Data.Quantity = Convert.ToDecimal(formCollection["hQuantity"]);
            }

            Data.TranType = type;
            Data.LocationRef = new EntityRef();
            Data.LocationRef.Id = Convert.ToInt32(formCollection["locationId"]);

            Data.SaveWorkOrder(Data, null, actualQuantity);
            return Data.Id;
        }
        public void LoadQuickLinks()
        {
            // Each call replaces the list with four links that share display order 2, with
            // separators after the inventory and new-item links.
            QuickLinks = new List<LinkInfo>();
            QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/item", LinkText = Resources.UIMsgs.SearchItems });
            QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/bom", LinkText = Resources.UIMsgs.SearchBillOfMaterials });
            QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/inventory", LinkText = Resources.UIMsgs.SearchInventory, HRAfter = true });
            QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/item/add/0", LinkText = String.Format(Resources.MiscLabels.NewSomething, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Item)), HRAfter = true });
        }
    }
}
