/*
 * Builds the detail-page model for either a shipping document or a customer return, chosen by the
 * record type given to the constructor. LoadAll is the entry point. It first calls LoadData, which
 * creates or loads the document, refreshes its status, narrows the edit flag and stores the
 * document in session history and session state. It then applies the sales rep and location
 * filters from the loaded document and prepares the status list, the layout containers and the
 * form templates. LoadDisplayContainers reads Data.TermType, so it must run after LoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;
namespace ELVODEX
{
    public class ShipDocBaseDisplayModel : NCDisplayModel<ShipDocBase>
    {
        public ShipDocBaseDisplayModel(RecordTypeEnum type)
            : base(type)
        {
            // Customer return detail is the default menu, so any record type other than ShipDoc
            // keeps it.
            MenuId = MenuConst.CUSTOMER_RETURN_DETAIL;
            if (type == RecordTypeEnum.ShipDoc)
                MenuId = MenuConst.SHIPDOC_DETAIL;
        }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel lem = new LayoutEditorModel();
            // Builds the containers from the saved Details layout for this record type and the
            // current data. The LayoutEditor below hides tabs inside these same containers.
            DisplayContainers = lem.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, false, false, false);
            LayoutEditor le = new LayoutEditor(DisplayContainers);
            // The package tab is hidden for every type except ShipDoc.
            if (Type != RecordTypeEnum.ShipDoc)
            {
                le.HideTab("ShipDocPackage");
            }
            // Documents on COD terms hide the payments tab.
            if (Data.TermType == TermPayTypeEnum.COD)
            {
                le.HideTab("ShipDocPayments");
            }
        }

        public override void LoadData(int docNo)
        {
            // An instance of the class mapped to the record type is created and then cast to the
            // matching concrete document class.
            object obj = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            if (Type == RecordTypeEnum.ShipDoc)
                Data = (ShipDoc)obj;
            else
                Data = (CustomerReturn)obj;

            Data.AppSession = AppSession;
            // A docNo of 0 means a new document: a number is generated and the custom fields are
            // set up empty, with nothing loaded from storage.
            if (docNo == 0)
            {
                Data.IsNew = true;
                DocNoHelper dnh = new DocNoHelper(AppSession);
                Data.DocNo = dnh.GetDocNo(Data.IsNew, Data.DocNo, Type);
                CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfds.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                dynamic service = DataServiceHelper.GetService(Type, AppSession);
                Data = service.LoadAll(docNo, true); // with its lines' fill bins and lots, which the page lists (Delete bin), as a receiver's
            }
            // The status is refreshed for both new and loaded documents, before the edit flag is
            // checked.
            dynamic docService = DataServiceHelper.GetService(Type, AppSession);
            if (Type == RecordTypeEnum.ShipDoc)
                docService.UpdateStatus((ShipDoc)Data);
            else
                docService.UpdateStatus((CustomerReturn)Data);

            if (Type == RecordTypeEnum.ShipDoc)
            {
                // ShowEdit stays true only if it was already true and the menu for this document
                // type is active.
                ShowEdit = ShowEdit && UIHelper.IsMenuActive(91, false);
            }
            else
            {
                ShowEdit = ShowEdit && UIHelper.IsMenuActive(94, false);
            }
            // The history label is the type's display name, a dash and the document number.
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);

            SessionHelper.SaveDocInSessionState(Data);
        }

        public void LoadAll(int docNo)
        {
            LoadData(docNo);

            // 0 is passed to the filter checks when the document has no sales rep or location.
            int salesRepId = 0;
            if (Data.SalesRepRef != null)
            {
                salesRepId = Data.SalesRepRef.Id;
            }
            SessionHelper.CheckSalesRepFilter(AppSession, salesRepId);
            int locationId = 0;
            if (Data.LocationRef != null)
            {
                locationId = Data.LocationRef.Id;
            }
            SessionHelper.CheckLocationFilter(AppSession, locationId);

            DocStatusService docStatusService = new DocStatusService(AppSession);
            Statuses = docStatusService.GetStatuses(Type);
            if (Type == RecordTypeEnum.ShipDoc)
            {
                bool hasRight = SessionHelper.GetRole(AppSession.RoleId).GetHasRight(Type, RoleRightsEnum.RoleRight, "IsShipped");
                ShipDoc shipDoc = (ShipDoc)Data;
                if (!hasRight)
                {
                    // Without the IsShipped right, an already shipped document has every enabled
                    // status disabled, so its status cannot be changed. Otherwise only
                    // Shipped-type statuses are disabled, so the user cannot mark it shipped.
                    foreach (DocStatus o in Statuses.OrderBy(o => o.DisplayOrder))
                    {
                        if (!o.IsDisabled)
                        {
                            if (shipDoc.IsShipped == true)
                            {
                                o.IsDisabled = true;
                            }
                            else if ((DocStatusTypeEnum)o.StatusType == DocStatusTypeEnum.Shipped)
                            {
                                o.IsDisabled = true;
                            }
                        }
                    }
                }
            }
            PrepareModel();
            LoadDisplayContainers();
            GetTemplates();
        }

        public bool HasMultipleShipTos { get; set; }
        public bool HasMultiplePromiseDates { get; set; }
        public bool HasActiveCarrierEstimatorServices { get; set; }
        public List<FenneNix.DocStatus> Statuses { get; set; }
        /// <summary>
        /// Keeps only active form templates whose record type matches this model's type.
        /// </summary>
        private void GetTemplates()
        {
            FormTemplateService formTemplateService = new FormTemplateService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)Type).ToString() });
            Templates = formTemplateService.List(filters);
        }
    }
}
