/*
 * Builds the details page model for a reorder analysis record: it loads the record, logs it in
 * session history, lays out its header fields and a strip of result-item grid tabs, and supplies
 * lookup lists. LoadAll sets the order of calls: LoadData sets Data, then the base PrepareModel
 * runs, then LoadDisplayContainer appends the layout containers, then LoadLookUpList builds the
 * location list. GiveMeModel builds the child list model for the grid type held in ROARIType. For
 * the ordering-mode grid, it also adds an active-vendor lookup. Re_Run starts the analysis on a
 * background task with a copied session, and IsAnyJobRunning asks the service whether any job is
 * in progress.
 */
using FenneNix;
using static FenneNix.Loggers;
using ELVODEX.Controllers;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebSockets;

namespace ELVODEX
{
    /// <summary>
    /// Display model bound to ReorderAnalysis records; the record type passed to the base
    /// constructor is what Type reports when it builds tab ids and history entries.
    /// </summary>
    public class ReorderAnalysisDetailsModel : NCDisplayModel<ReorderAnalysis>
    {
        public FenneNix.RecordTypeEnum ParentRecordType { get; set; }
        /// <summary>
        /// The constructor sets this to ReorderAnalysisResultItem. Assigning one of the
        /// ordering-mode or recalc-ROP types instead changes which list model GiveMeModel builds.
        /// </summary>
        public FenneNix.RecordTypeEnum ROARIType { get; set; }
        /// <summary>
        /// LoadLookUpList replaces this dictionary rather than merging into it, so its only key
        /// afterwards is "POLocations".
        /// </summary>
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }

        public ReorderAnalysisDetailsModel()
            : base(RecordTypeEnum.ReorderAnalysis)
        {
            MenuId = MenuConst.REORDERANALYSIS_DETAILS;
            ROARIType = RecordTypeEnum.ReorderAnalysisResultItem;
        }

        public void LoadDisplayContainer()
        {
            // Units are placed on a Column/Row grid: column 1 holds general fields, column 2
            // demand options and column 3 item filters, and each column opens with a label at Row
            // 1. Column 2 has nothing at Row 5, so LeadTimeOption sits at Row 6.
            PropertiesContainer tab1PropsContNumberTime = new PropertiesContainer();
            tab1PropsContNumberTime.DisplayOrder = 1;
            tab1PropsContNumberTime.DisplayUnits = new List<DisplayUnit>();

            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayLabel()
            {
                Column = 1,
                Row = 1,
                Caption = Resources.MiscLabels.General,
                LabelTag = TagEnum.label,
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 1,
                Row = 2,
                PropertyName = "Id"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 1,
                Row = 3,
                PropertyName = "RecordType"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 1,
                Row = 4,
                PropertyName = "Name"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 1,
                Row = 5,
                PropertyName = "StartedDateTime"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 1,
                Row = 6,
                PropertyName = "FinishedDateTime"
            });

            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayLabel()
            {
                Column = 2,
                Row = 1,
                Caption = Resources.MiscLabels.DemandOptions,
                LabelTag = TagEnum.label,
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 2,
                Row = 2,
                PropertyName = "IntervalType"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 2,
                Row = 3,
                PropertyName = "NumberOfPeriods"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 2,
                Row = 4,
                PropertyName = "HistoricalOption"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 2,
                Row = 6,
                PropertyName = "LeadTimeOption"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 2,
                Row = 7,
                PropertyName = "DefaultLeadTime"
            });

            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayLabel()
            {
                Column = 3,
                Row = 1,
                Caption = Resources.MiscLabels.ItemFilters,
                LabelTag = TagEnum.label,
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 3,
                Row = 2,
                PropertyName = "ShowItemWhenOption"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 3,
                Row = 3,
                PropertyName = "ItemGroupRef"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 3,
                Row = 4,
                PropertyName = "ClassRef"
            });
            tab1PropsContNumberTime.DisplayUnits.Add(new DisplayProperty()
            {
                Column = 3,
                Row = 5,
                PropertyName = "VendorRef"
            });

            // Each call appends to DisplayContainers, so calling this method twice adds a second
            // copy of the header and the tabs.
            DisplayContainers.Add(tab1PropsContNumberTime);


            // DisplayOrder 2 places the tab strip after the header fields container, which has
            // DisplayOrder 1.
            TabsContainer tabsContainer = new TabsContainer()
            {
                DisplayOrder = 2            
            };
            tabsContainer.Tabs = new List<ITabContainer>();

            PropTabContainer propTabCont;

            // Each tab id joins the model's type name with a distinct suffix, so the three tab ids
            // differ from each other. Each tab's RecordType matches the grid inside it.
            propTabCont = new PropTabContainer() {
                Id = Type.ToString() + "ReorderAnalysisResultItem",
                DisplayOrder = 1,               
                Caption = MiscLabels.Items,
                RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItem       
            };

            PropertiesContainer propTab1Content = new PropertiesContainer();

            propTab1Content.DisplayUnits = new List<DisplayUnit>();
            // A tab holds one properties container with a single grid. The grid's RecordType
            // selects which result-item list it shows.
            propTab1Content.DisplayUnits.Add(new DisplayGrid() { RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItem });

            propTabCont.PropertiesContainers.Add(propTab1Content);

            tabsContainer.Tabs.Add(propTabCont);


            // The variable is reused for the next tab; the previous tab is already in Tabs, so
            // reassigning it does not change that tab.
            propTabCont = new PropTabContainer() {
                Id = Type.ToString() + "ReorderAnalysisResultItemOrderingMode",
                DisplayOrder = 2,
                Caption = MiscLabels.StartOrdering,
                RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItemOrderingMode
            };

            PropertiesContainer propTab2Content = new PropertiesContainer();

            propTab2Content.DisplayUnits = new List<DisplayUnit>();
            propTab2Content.DisplayUnits.Add(new DisplayGrid() { RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItemOrderingMode });

            propTabCont.PropertiesContainers.Add(propTab2Content);

            tabsContainer.Tabs.Add(propTabCont);




            propTabCont = new PropTabContainer() {
                Id = Type.ToString() + "ReorderAnalysisResultItemRecalcROPMode",
                DisplayOrder = 3,
                Caption = MiscLabels.RecalculateROP,
                RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItemRecalcROPMode
            };

            PropertiesContainer propTab3Content = new PropertiesContainer();

            propTab3Content.DisplayUnits = new List<DisplayUnit>();
            propTab3Content.DisplayUnits.Add(new DisplayGrid() { RecordType = FenneNix.RecordTypeEnum.ReorderAnalysisResultItemRecalcROPMode });

            propTabCont.PropertiesContainers.Add(propTab3Content);

            tabsContainer.Tabs.Add(propTabCont);


            DisplayContainers.Add(tabsContainer);
        }
        public override void LoadData(int id)
        {
            var svc = new ReorderAnalysisService(AppSession);
            // An id of 0 removes the history entry for (Type, 0) and throws the "record deleted"
            // message, so Data is never set and LoadAll stops before building the page.
            if (id == 0)
            {
                new RecordHistoryService(AppSession).Delete(Type, id);
                throw new Exception(string.Format(FenneNix.Resources.ValidationErrors.RecordDeleted, EnumHelper<FenneNix.RecordTypeEnum>.GetDisplayValue(Type), id));
            }
            Data = svc.Load(id);
            // Adds a session history entry captioned as the type's display name, " - " and the id;
            // for id 42 this gives "<display name> - 42".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.Id, EnumHelper<FenneNix.RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.Id);
        }

        public void LoadAll(int id)
        {
            // LoadData must run first, because it sets Data and throws on id 0; each later step
            // then runs on the loaded record.
            LoadData(id);
            PrepareModel();
            LoadDisplayContainer();
            LoadLookUpList();
        }
        public INCList GiveMeModel(int parentid)
        {
            INCList ncListModel = null;
            // Resolves the record type from the numeric value of ROARIType, written as a string.
            FenneNix.RecordTypeEnum type = FenneNix.DataServiceHelper.GetRecordType(((int)ROARIType).ToString());
            try
            {
                // ParentId is set after the list parameters are loaded and before LoadListData, so
                // the data load sees the parent id.
                ncListModel = ListModelHelper.GetListModel(type);
                ncListModel.LoadListParameters(false);
                ncListModel.ParentId = parentid;
                ncListModel.LoadListData();
                // Only the ordering-mode grid gets a VendorRef lookup. It holds active vendors
                // (IsActive equal to "1") ordered by name, with the vendor Id as value and the
                // Name as text.
                if (type == RecordTypeEnum.ReorderAnalysisResultItemOrderingMode)
                {
                    var svc = new VendorService(SessionHelper.GetSessionInfo());
                    var filterFieldList = new List<FilterField>();
                    filterFieldList.Add(new FilterField
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                    IEnumerable<SelectListItem> selectListItems =
                        svc.List(filterFieldList, null, "").OrderBy(v => v.Name).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
                    ncListModel.LookupLists.Add("VendorRef", selectListItems);

                }

            }
            catch (Exception x)
            {
                ApplicationLogger.Error(x, x.Message);
                SessionHelper.GetNotification(x, LayoutEnum.Public).Layout = LayoutEnum.None;
            }
            return ncListModel;
        }
        public void Re_Run(int ROAId)
        {
            // The background task gets its own SessionInfo, filled from the properties it shares
            // with AppSession, rather than the request's session object.
            var newSession = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            // The task is not awaited. Re_Run returns at once, and any exception from Run is not
            // seen by this caller.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                new ReorderAnalysisService(newSession).Run(ROAId);
            });
        }

        public void LoadLookUpList()
        {
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            var svc = new LocationService(AppSession);
            var filterFieldList = new List<FenneNix.FilterField>();
            // Restricts the location list to active locations through the yes/no IsActive field.
            filterFieldList.Add(new FenneNix.FilterField
            {
                FieldType = FenneNix.DataTypeEnum.ncYesNo,
                PropertyName = "IsActive",
                FilterValueArray = "1"
            });
            var listdata = svc.List(filterFieldList, null, "");
            // Select is deferred, so the SelectListItem projection runs when the list is
            // enumerated, not here.
            LookupLists.Add("POLocations", listdata.Select(l => new SelectListItem
            {
                Text = l.Name,
                Value = l.Id.ToString()
            }));
        }
        public bool IsAnyJobRunning()
        {
            // The service call takes no analysis id, so the answer covers every reorder analysis
            // job, not only this record's.
            return new ReorderAnalysisService(AppSession).IsAnyJobInProgress();
        }
    }
}
