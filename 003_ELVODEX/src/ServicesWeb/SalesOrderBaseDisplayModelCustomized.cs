/*
 * Builds the details view model for a sales order or a quote, with extra conversion messages when
 * constructed for a lead. LoadAll drives the flow: LoadData either prepares a new record with a
 * document number or loads, recalculates and refreshes the status of an existing one, then records
 * it in history and session state. After that, sales rep and location filters are checked, the
 * model is prepared, carrier availability and the layout are loaded, statuses are fetched and
 * restricted for non-supervisors, and active form templates for the type are listed. Data is
 * shared by all these steps, so LoadData has to run first.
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
    public class SalesOrderBaseDisplayModel : NCDisplayModel<SalesOrderBase>
    {
        #region Constructors
        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="type"></param>
        public SalesOrderBaseDisplayModel(RecordTypeEnum type)
            : base(type)
        {
            // Every type other than SalesOrder, including Lead, gets the Quote menu.
            if (type == RecordTypeEnum.SalesOrder)
                MenuId = (int)MenuTypeEnum.SalesOrder;
            else
                MenuId = (int)MenuTypeEnum.Quote;

            // The "Multiple" message is added for every type; the two conversion messages only for
            // a Lead.
            Messages.Add(new Notification
            {
                Title = "Multiple",
                Message = Resources.MiscLabels.Mutliple,
            });

            if (type == RecordTypeEnum.Lead)
            {
                Messages.Add(new Notification
                {
                    Title = "ConfirmConverToSalesOrder",
                    Message = Resources.UIMsgs.ConfirmConverToSalesOrder,
                });

                Messages.Add(new Notification
                {
                    Title = "ConfirmConverToSalesOrderWithLead",
                    Message = Resources.UIMsgs.ConfirmConverToSalesOrderWithLead,
                });
            }
            // The label design flag is read once, when the model is constructed.
            IsLabelDesignActivate = UIHelper.CheckIfIsLabelActivate();
        }
        #endregion

        /// <summary>
        /// Load display container
        /// </summary>
        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutModel = new LayoutEditorModel();
            DisplayContainers = layoutModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);

            // The payments tab is hidden for leads and whenever the term type is Undefined.
            if ((Data.TranType == RecordTypeEnum.Lead) || Data.TermType == TermPayTypeEnum.Undefined)
            {
                var layoutEdit = new LayoutEditor(this.DisplayContainers);
                layoutEdit.HideTab("SalesOrderPayments");
            }
        }
        /// <summary>
        /// Load data
        /// </summary>
        /// <param name="docNo"></param>
        public override void LoadData(int docNo)
        {
            // An instance of the data type mapped to Type is created with AppSession as its
            // constructor argument; a SalesOrder type is cast to SalesOrder and every other type
            // to Quote, so a type that maps to neither class throws here.
            object dService = Activator.CreateInstance(DataServiceHelper.GetType(Type), AppSession);

            if (this.Type == RecordTypeEnum.SalesOrder)
                Data = (SalesOrder)dService;
            else
                Data = (Quote)dService;

            Data.AppSession = AppSession;
            // A document number of 0 means a new record.
            if (docNo == 0)
            {
                Data.IsNew = true;
                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, Type);
                CustomFieldDataService cService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                // The service is dynamic so LoadAll and UpdateStatus can be called on either
                // service type.
                dynamic service = null;
                if (Type == RecordTypeEnum.SalesOrder)
                    service = new SalesOrderService(AppSession);
                else
                    service = new QuoteService(AppSession);

                Data = service.LoadAll(docNo);

                // A loaded record with DocNo 0 is treated as deleted: its record history entry is
                // removed and an exception names the type and the requested number.
                if (Data.DocNo == 0)
                {
                    RecordHistoryService rhService = new RecordHistoryService(AppSession);
                    rhService.Delete(Type, docNo);
                    throw new Exception(string.Format(ValidationErrors.RecordDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type), docNo));
                }

                Data.Calculate();

                // Element 0 is the promise date flag and element 1 the ship-to flag; not editable
                // means multiple values, so [false, true] gives HasMultiplePromiseDates true and
                // HasMultipleShipTos false.
                bool[] arrEditabilityOfPromiseDateAndShipTo = Data.GetEditabilityOfPromiseDateAndShipTo();
                HasMultiplePromiseDates = !arrEditabilityOfPromiseDateAndShipTo[0];
                HasMultipleShipTos = !arrEditabilityOfPromiseDateAndShipTo[1];

                // The cast tells the dynamic call which concrete record type it is updating.
                if (Type == RecordTypeEnum.SalesOrder)
                    service.UpdateStatus((SalesOrder)(Data));
                else
                    service.UpdateStatus((Quote)(Data));


            }

            // Runs for new and loaded records alike; for document 1005 the history caption is the
            // type's display name followed by " - 1005".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            SessionHelper.SaveDocInSessionState(Data);
        }
        /// <summary>
        /// Loads all the details related to a sales order
        /// </summary>
        /// <param name="docNo"></param>
        public void LoadAll(int docNo)
        {
            LoadData(docNo);

            // The rep id and the location id below stay 0 when the record has no reference.
            int repId = 0;
            if (Data.SalesRepRef != null)
                repId = Data.SalesRepRef.Id;

            SessionHelper.CheckSalesRepFilter(AppSession, repId);

            int locId = 0;
            if (Data.LocationRef != null)
                locId = Data.LocationRef.Id;

            SessionHelper.CheckLocationFilter(AppSession, locId);

            PrepareModel();
            CheckActiveCarrierEstimatorServices();
            LoadDisplayContainers();

            DocStatusService docService = new DocStatusService(AppSession);
            Statuses = docService.GetStatuses(Type);

            if (Type == RecordTypeEnum.SalesOrder)
            {
                // A supervisor is a role allowed to edit IsApproved on this record type.
                bool isSupervisor = SessionHelper.GetRole(AppSession.RoleId).GetHasRight(Type, RoleRightsEnum.Edit, "IsApproved");
                var salesOrder = (SalesOrder)Data;
                if (!isSupervisor)
                {
                    // For non-supervisors, an approved order disables every status that is still
                    // enabled, while an unapproved one disables only WaitingForApproval.
                    foreach (DocStatus status in Statuses.OrderBy(o => o.DisplayOrder))
                    {
                        if (!status.IsDisabled)
                        {
                            if (salesOrder.IsApproved)
                            {
                                status.IsDisabled = true;
                                continue;
                            }
                            if ((DocStatusTypeEnum)status.StatusType == DocStatusTypeEnum.WaitingForApproval)
                                status.IsDisabled = true;
                        }
                    }
                }
            }

            FormTemplateService tempService = new FormTemplateService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            // Templates are limited to active ones whose RecordType equals this model's type as an
            // integer.
            filters.Add(new FilterField
            {
                IsHidden = true,
                FieldType = DataTypeEnum.ncYesNo,
                PropertyName = "IsActive",
                FilterValueArray = "1",
            });
            filters.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = ((int)Type).ToString()
            });
            Templates = tempService.List(filters);
            // Label templates are always left empty here.
            LabelTemplates = new List<LabelTemplate>();
        }

        /// <summary>
        /// Loads the estimator values from the databse
        /// </summary>
        private void CheckActiveCarrierEstimatorServices()
        {
            ShippingCarrierAccountService accSvc = new ShippingCarrierAccountService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField
            {
                IsHidden = true,
                FieldType = DataTypeEnum.ncYesNo,
                PropertyName = "IsActive",
                FilterValueArray = "1"
            });
            var carrierList = accSvc.List(filters);

            // True when at least one active carrier account exists.
            HasActiveCarrierEstimatorServices = carrierList.Count > 0;
        }

        /// <summary>
        /// Gets or sets the HasMultipleShipTos
        /// </summary>
        public bool HasMultipleShipTos { get; set; }
        /// <summary>
        /// Gets or sets the HasMultiplePromiseDates
        /// </summary>
        public bool HasMultiplePromiseDates { get; set; }
        /// <summary>
        /// HasActiveCarrierEstimatorServices
        /// </summary>
        public bool HasActiveCarrierEstimatorServices { get; set; }

        /// <summary>
        /// Gets or sets the Statuses
        /// </summary>
        public List<DocStatus> Statuses { get; set; }
        /// <summary>
        /// Gets the IsCustomerLead
        /// </summary>
        public bool IsCustomerLead
        {
            get
            {
                // Returns false when there is no record or no customer; otherwise each read makes
                // a service call using session info taken from SessionHelper.
                if (Data != null && Data.CustomerRef != null)
                {
                    CustomerOrLeadService clService = new CustomerOrLeadService(SessionHelper.GetSessionInfo());
                    return clService.IsLead(Data.CustomerRef.Id);
                }
                return false;
            }
        }

        public bool IsLabelDesignActivate { get; set; }
    }
}
