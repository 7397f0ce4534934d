/*
 * Builds the editor model for a reorder analysis record. It loads the record, fills lookup lists
 * from enums and from active classes, item groups, vendors and locations, and lays out a form with
 * two tabs. LoadAll runs these steps in a fixed order. SaveData builds a fresh record from the
 * posted form, saves it, and, if the saved record has a nonzero id, starts the analysis run on a
 * background task that uses a copied session. SetLocations turns the form's JSON list of location
 * ids into the record's location filter.
 */
using FenneNix;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class ReorderAnalysisEditModel : GenericEditorModel<ReorderAnalysis>, IEditModelExtention
    {
        /// <summary>
        /// The base receives the ReorderAnalysis record type, and the inherited Type is then used
        /// both for tab ids and for finding the data service.
        /// </summary>
        public ReorderAnalysisEditModel() : base(RecordTypeEnum.ReorderAnalysis)

        {
            MenuId = MenuConst.REORDERANALYSIS_EDIT;
        }
        public List<DisplayContainer> DisplayContainers { get; set; }
        public int ParentId { get; set; }
        public RecordTypeEnum ParentRecordType { get; set; }

        public void LoadDisplayContainers()
        {
            // The list is rebuilt on each call, so calling it again replaces the layout instead of
            // appending tabs.
            DisplayContainers = new List<DisplayContainer>();
            TabsContainer tc = new TabsContainer();
            tc.DisplayOrder = 2;
            tc.Tabs = new System.Collections.Generic.List<ITabContainer>();


            PropTabContainer mainProp = new PropTabContainer();
            mainProp.PropertiesContainers = new System.Collections.Generic.List<PropertiesContainer>();

            mainProp = new PropTabContainer()
            {
                Id = Type.ToString() + "DemandOptions",
                DisplayOrder = 1,
                Caption = Resources.MiscLabels.DemandOptions
            };

            // First column of the Demand Options tab. Within the column, the Row values set the
            // order: name, a time-horizon composite of interval type and number of periods, then
            // the historical option.
            var left = new PropertiesContainer();
            left.DisplayUnits = new System.Collections.Generic.List<DisplayUnit>
            {
                new DisplayLabel
                {
                    Column=1,Row=1,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.General
                },
                new DisplayProperty
                {
                    Column =1,Row=2,PropertyName="Name"
                },
                new DisplayLabel
                {
                    Column=1,Row=3,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.TimeHorizon
                },
                new DisplayComposite
                {
                    Column=1,Row=4,PropertyName="IntervalType_NumberOfPeriods",ShowLabel=false,SubItems=new List<DisplayUnit>
                    {
                        new DisplayProperty
                        {
                            Column=1,Row=5,PropertyName="IntervalType"
                        },
                        new DisplayProperty
                        {
                            Column=1,Row=6,PropertyName="NumberOfPeriods"
                        }
                    }
                },
                new DisplayLabel
                {
                    Column=1,Row=7,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.HistoricalDB
                },
                new DisplayProperty
                {
                    Column=1,Row=8,PropertyName="HistoricalOption"
                }

            };


            // Columns appear in the order their containers are added, so this container becomes
            // the first column.
            mainProp.PropertiesContainers.Add(left);
            //second column

            left = new PropertiesContainer();
            // The For values on these labels name the properties they caption.
            left.DisplayUnits = new System.Collections.Generic.List<DisplayUnit>
            {
                new DisplayLabel
                {
                    Column=1,Row=1,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.LocationsFilters,For="HasSpecificLocation"
                },
                new DisplayProperty
                {
                    Column =1,Row=2,PropertyName="HasSpecificLocation"
                },
                new DisplayLabel
                {
                    Column=1,Row=3,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.LeadTimeOption,For="LeadTimeOption"
                },
                new DisplayProperty
                {
                    Column =1,Row=4,PropertyName="LeadTimeOption"
                },
                new DisplayProperty
                {
                    Column =1,Row=5,PropertyName="DefaultLeadTime"
                }

            };



            mainProp.PropertiesContainers.Add(left);

            tc.Tabs.Add(mainProp);

            // The second tab's DisplayOrder of 2 places it after Demand Options inside the same
            // tab container.
            mainProp = new PropTabContainer()
            {
                Id = Type.ToString() + "ItemFilters",
                DisplayOrder = 2,
                Caption = Resources.MiscLabels.ItemFilters
            };

            left = new PropertiesContainer();
            // ClassRef and ItemGroupRef use the same names as the lookup list keys built in
            // LoadLookupLists, and both are shown vertically.
            left.DisplayUnits = new System.Collections.Generic.List<DisplayUnit>
            {
                new DisplayLabel
                {
                    Column=1,Row=1,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.ShowItemsWhenOption
                },
                new DisplayProperty
                {
                    Column =1,Row=2,PropertyName="ShowItemWhenOption"
                },
                new DisplayLabel
                {
                    Column=1,Row=3,LabelTag=TagEnum.strong
                },
                new DisplayProperty
                {
                    Column =1,Row=4,PropertyName="ClassRef",Orientation=OrientationEnum.Vertical
                },
                new DisplayProperty
                {
                    Column =1,Row=5,PropertyName="ItemGroupRef",Orientation=OrientationEnum.Vertical
                },
                new DisplayLabel
                {
                    Column=1,Row=6,LabelTag=TagEnum.strong
                }

            };


            mainProp.PropertiesContainers.Add(left);

            left = new PropertiesContainer();
            left.DisplayUnits = new System.Collections.Generic.List<DisplayUnit>
            {
                new DisplayLabel
                {
                    Column=1,Row=1,LabelTag=TagEnum.strong,Caption=Resources.MiscLabels.Vendors,For="VendorOption"
                },
                new DisplayProperty
                {
                    Column =1,Row=2,PropertyName="VendorOption"
                },
                new DisplayProperty
                {
                    Column =1,Row=3,PropertyName="VendorRef"
                },
            };


            mainProp.PropertiesContainers.Add(left);

            tc.Tabs.Add(mainProp);

            this.DisplayContainers.Add(tc);


        }

        /// <summary>
        /// Builds everything the editor needs in sequence: property units, then data, lookups and
        /// layout. LoadDisplayContainers reads only Type and resource captions, not the loaded
        /// data.
        /// </summary>
        public void LoadAll(int id)
        {
            
                      
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
            LoadLookupLists();
            LoadDisplayContainers();
        }

        /// <summary>
        /// An id of 0 means a new record, so an empty ReorderAnalysis is kept and the service is
        /// not called. Any other id is loaded through the service for this record type.
        /// </summary>
        public override void LoadData(int id)
        {
            Data = new ReorderAnalysis();
            if (id != 0)
            {
                var service = DataServiceHelper.GetService(Type, AppSession);
                Data = service.Load(id);

            }
        }

        public override void LoadLookupLists()
        {

            // This single filter is shared by all four service List calls below, so each lookup
            // holds only records whose yes/no IsActive field equals "1".
            List<FilterField> filter = new List<FilterField>();

            filter.Add(new FilterField
            {
                 FilterValueArray="1",
                 PropertyName="IsActive",
                 Operator= FilterOpEnum.ncEqualTo,
                  FieldType=DataTypeEnum.ncYesNo
                 
            });
            // Keeps only the items whose Value text equals the integer of day or of week, so the
            // interval choice offers just those two.
            var intervals = EnumHelper<DisplayDateIntervalEnum>.GetSelectList().Where(i => i.Value == ((int)DisplayDateIntervalEnum.day).ToString() || i.Value == ((int)DisplayDateIntervalEnum.week).ToString());

            LookupLists.Add("Interval", intervals);

            var historicals = EnumHelper<HistoricalOptionEnum>.GetSelectList();

            LookupLists.Add("Historical", historicals);

            // Lead-time and vendor-option texts come from the EnumStrings resource, evaluation
            // texts from the library's EnumNames, and historical texts from the helper's default.
            var leads = EnumHelper<LeadTimeOptionEnum>.GetSelectList(typeof(Resources.EnumStrings));

            LookupLists.Add("Lead", leads);

            var evaluations = EnumHelper<ShowItemWhenOptionEnum>.GetSelectList(typeof(FenneNix.Resources.EnumNames));

            LookupLists.Add("EvaluationQty",evaluations);



            IEnumerable<SelectListItem> select;
            var service = new ClassService(AppSession);            
            // The call through dynamic binds List(filter) at runtime, and the cast requires a
            // List<Class> result. Otherwise a RuntimeBinderException or InvalidCastException is
            // thrown. Each item's value is the id as a string and its text is FullName.
            select= ((List<Class>)((dynamic)service).List(filter)).Select<Class, SelectListItem>(a => new SelectListItem { Value = a.Id.ToString(), Text = a.FullName }); 

            LookupLists.Add("ClassRef",select);


            var group = new ItemGroupService(AppSession);
            
            // Item groups with a null or empty FullName are dropped before projection.
            select = ((List<ItemGroup>)((dynamic)group).List(filter)).Where<ItemGroup>(a => !string.IsNullOrEmpty(a.FullName)).Select<ItemGroup, SelectListItem>(a => new SelectListItem { Value = a.Id.ToString(), Text = a.FullName });

            LookupLists.Add("ItemGroupRef", select);

            var vendor = new VendorService(AppSession);

            // Vendors are sorted by Name with the default string comparer before they become
            // options.
            select = ((List<Vendor>)((dynamic)vendor).List(filter)).OrderBy<Vendor,string>(v=>v.Name).Select<Vendor, SelectListItem>(a=> new SelectListItem { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("VendorRef",select);

            // Removes the VendorList choice from the vendor options.
            var vos = EnumHelper<ROAVendorOptionEnum>.GetSelectList(typeof(Resources.EnumStrings)).Where<SelectListItem>(vo => vo.Value != ((int)ROAVendorOptionEnum.VendorList).ToString());

            LookupLists.Add("VendorOptions", vos);

            var location = new LocationService(AppSession);

            // Locations keep the service's order and are stored under the key "Locations".
            select = ((List<Location>)((dynamic)location).List(filter)).Select<Location, SelectListItem>(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("Locations", select);

        }

        public override int SaveData(FormCollection formCollection)
        {
           
          
            // Starts from a new record, so nothing from an earlier LoadData survives and every
            // value comes from the form.
            Data = new ReorderAnalysis();
            
            // Must run after Data is replaced, because it writes LocationFilter on the new record,
            // and before the fields below are removed.
            SetLocations(formCollection);

            // These two fields are removed so the generic parser does not set them from raw form
            // values; the location filter has already been set from LocationsIds.
            formCollection.Remove("Locations");
            formCollection.Remove("HasSpecificLocation");
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection);
            var service = DataServiceHelper.GetService(Type, AppSession);
            // Clears any finished time taken from the form before the record is saved.
            Data.FinishedDateTime = null;
            Data = service.Save(Data);

            // A zero id after the save means no analysis run is started.
            if (Data.Id != 0) //Run the Reorder Analysis
            {

                // The copy is made before the task starts, so the task never reads the request's
                // own session.
                var sessionClone = FenneNix.ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo()); // Not the session object of request
                // The task is not awaited. SaveData returns the id before the analysis ends, and
                // an exception from Run does not reach this caller.
                Task task = Task.Factory.StartNew(() =>
                {

                    var analysisService = new ReorderAnalysisService(sessionClone);
                    analysisService.Run(Data.Id);

                });
            }

            return Data.Id;
        }

        /// <summary>
        /// The form must contain LocationsIds. An empty value leaves LocationFilter as the new
        /// record created it.
        /// </summary>
        private void SetLocations(FormCollection collection)
        {
            string masterDataArray = collection["LocationsIds"].ToString();
            if (!string.IsNullOrEmpty(masterDataArray))
            {
                var deserializedList = JsonHelper.ToObjectAuto<List<LocationStruct>>(masterDataArray);
                Data.LocationFilter = new List<int>();
                // Each id is converted with Convert.ToInt32, so entries with ids 5 and 7 give a
                // filter of [5, 7]. A non-numeric id throws a FormatException.
                deserializedList.ForEach(l => { Data.LocationFilter.Add(Convert.ToInt32(l.id));  });
                                                            
            }
        }


    }
   
}
