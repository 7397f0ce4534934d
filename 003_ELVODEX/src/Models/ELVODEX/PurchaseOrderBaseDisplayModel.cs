/*
 * Prepares a purchase order for its detail display. LoadData either starts a new order with a
 * fresh document number and custom fields or loads an existing one. It then updates the order's
 * status and stores the order in session state and the record history. LoadAll calls LoadData
 * first. It then applies the location filter and loads the document statuses, disabling some of
 * them for roles without the Custom1 "IsApproved" right. Finally it loads the active form
 * templates for purchase orders, prepares the model, builds the display containers and
 * recalculates the order.
 */
using FenneNix;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web;

namespace ELVODEX
{
    public class PurchaseOrderBaseDisplayModel : NCDisplayModel<PurchaseOrder>
    {
        /// <summary>
        /// Registers four notification messages, each identified by its Title, alongside the
        /// purchase order menu id.
        /// </summary>
        public PurchaseOrderBaseDisplayModel() : base(RecordTypeEnum.PurchaseOrder) 
        {
            this.MenuId = MenuConst.PURCHASEORDER_DETAIL;
            this.Messages.Add(new Notification { Title = "Multiple", Message = Resources.MiscLabels.Mutliple });
            this.Messages.Add(new Notification { Title = "AssociateRequired", Message = Resources.MiscLabels.AssociateRequired });
            this.Messages.Add(new Notification { Title = "DependencyAssociationExeeded", Message = FenneNix.Resources.ValidationErrors.DependencyAssociationExeeded });
            this.Messages.Add(new Notification { Title = "POQuantityNotEnoughForAdditionalDeps", Message = FenneNix.Resources.ValidationErrors.POQuantityNotEnoughForAdditionalDeps });
        }
        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutEditorModel = new LayoutEditorModel();
            this.DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.FullList, this.PropertyUnits, this.Data, false, false, false);
        }

        public List<DocStatus> Statuses { get; set; }

        public override void LoadData(int docNo)
        {
            this.Data = new PurchaseOrder();
            this.Data.AppSession = this.AppSession;

            PurchaseOrderService pos = new PurchaseOrderService(AppSession);
            // A document number of 0 means a new order; any other value loads the existing order
            // with LoadAll.
            if (docNo == 0)
            {
                this.Data.IsNew = true;
                DocNoHelper doch = new DocNoHelper(AppSession);
                // The number is requested with IsNew set to true, before the order has a number of
                // its own.
                Data.DocNo = doch.GetDocNo(Data.IsNew, Data.DocNo, Type);
                CustomFieldDataService itsc = new CustomFieldDataService(this.AppSession);
                this.Data.CustomFields = itsc.SetupCustomFields(this.Data.CustomFieldTable, this.CustomFieldDefinitions, false);
            }
            else
            {
                Data = pos.LoadAll(docNo);
                // Set only for existing orders, as the negation of the promise-date editability
                // check; for new orders it stays false.
                this.HasMultiplePromiseDates = !Data.GetEditabilityOfPromiseDateAndShipTo();
            }
            // The status is updated on both paths, before the order is stored in session.
            pos.UpdateStatus(Data, false);
            // The order is stored in session, and later used by LoadAll, with AppSession set to
            // null.
            this.Data.AppSession = null;
            // save to SessionState
            SessionHelper.SaveDocInSessionState(Data);
            // The history label is the record type's display value, then " - ", then the document
            // number.
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.PurchaseOrder) + " - " + Data.DocNo);
        }
        public void LoadAll(int docNo)
        {
            this.LoadData(docNo);
            // Without a location reference the filter is checked with location 0.
            int locId = 0;
            if (this.Data.LocationRef != null)
            {
                 locId = Data.LocationRef.Id;
            }
            SessionHelper.CheckLocationFilter(this.AppSession, locId);
            DocStatusService dss = new DocStatusService(this.AppSession);
            this.Statuses = dss.GetStatuses(this.Type);
            bool isApproved = SessionHelper.GetRole(AppSession.RoleId).GetHasRight(this.Type, RoleRightsEnum.Custom1, "IsApproved");
            PurchaseOrder order = this.Data;

            // Only roles without the right are limited. If the order is approved, every status
            // still enabled is disabled. Otherwise only Aborted and Closed are disabled. Each
            // status is decided on its own, so the DisplayOrder sorting does not change the
            // outcome.
            if (!isApproved)
            {
                foreach (DocStatus status in this.Statuses.OrderBy(o => o.DisplayOrder))
                {
                    if (!status.IsDisabled)
                    {
                        if (order.IsApproved)
                        {
                            status.IsDisabled = true;
                        }
                        else if (status.StatusType == StatusTypeEnum.Aborted || status.StatusType == StatusTypeEnum.Closed)            // these are the statuses that need the right
                        {
                            status.IsDisabled = true;
                        }
                    }
                }
            }
            // The two hidden filters keep only templates with IsActive 1 and a RecordType equal to
            // the numeric value of this model's type.
            FormTemplateService fts = new FormTemplateService(AppSession);
            List<FilterField> FormTemplateFilter = new List<FilterField>();
            FormTemplateFilter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "IsActive",
                FilterValueArray = "1",
                FieldType = DataTypeEnum.ncYesNo
            });
            FormTemplateFilter.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = ((int)this.Type).ToString(),
            });
            this.Templates = fts.List(FormTemplateFilter);
            
            // PrepareModel runs before the display containers are built, and the order is
            // recalculated last.
            this.PrepareModel();
            this.LoadDisplayContainers();
            Data.Calculate();
        }
        public bool HasMultiplePromiseDates { get; set; }
    }
}
