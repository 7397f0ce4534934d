/*
 * Backs the editor for one bin record that belongs to a location. LoadAll checks the role,
 * treating id 0 as a new record, then loads lookup lists, card-list property units, a fixed
 * display layout and finally the record itself. A new bin takes its LocationRef from LocationId,
 * so ParentId or LocationId must be set before LoadAll(0). SaveData builds a fresh Bin from the
 * posted form, saves it through BinService and returns the saved id.
 */
using FenneNix;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using FenneNix.Resources;

namespace ELVODEX
{
    public class BinEditModel : GenericEditorModel<Bin>, IEditModelExtention
    {
        public int LocationId { get; set; }
        /// <summary>
        /// Registers the RequiresRecalcAvail notification in Messages under that title, with its
        /// text from the UI resources.
        /// </summary>
        public BinEditModel() : base(RecordTypeEnum.Bin, false)
        {
            Messages.Add(new Notification { Title = "RequiresRecalcAvail", Message = Resources.UIMsgs.RequiresRecalcAvail });
        }
        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// An id of 0 creates an empty Bin tied to LocationId with no service read; any other id
        /// loads the stored bin through BinService. If LocationId is unset, a new bin points at
        /// location 0.
        /// </summary>
        public override void LoadData(int id)
        {
            var service = new BinService(AppSession);

            if (id == 0)
            {               
                Data = new Bin();
                Data.LocationRef = new EntityRef { Id = LocationId };
            }
            else
                Data = service.Load(id);
        }
        public override void LoadLookupLists()
        {
            var locationService = new LocationService(AppSession);

            var filters = new List<FilterField>();
            var idFilter = new FilterField
            {
                PropertyName = $"{nameof(Bin.LocationRef)}.Id",
                FilterValueArray = LocationId.ToString()
            };
            filters.Add(idFilter);
        }

        /// <summary>
        /// Replaces any previous list with one container of four properties in column 1. Name,
        /// IsActive, IsAvailable and IsDefault go in rows 1 to 4.
        /// </summary>
        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var combinedContainer = new PropertiesContainer();
            combinedContainer.DisplayOrder = 1;
            combinedContainer.DisplayUnits = new List<DisplayUnit> 
            { 
                new DisplayProperty
                {
                    Column = 1,
                    Row = 1,
                    PropertyName = "Name"
                },
                new DisplayProperty
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "IsActive"
                },
                new DisplayProperty
                {
                    Column = 1,
                    Row = 3,
                    PropertyName = "IsAvailable"
                },
                new DisplayProperty
                {
                    Column = 1,
                    Row = 4,
                    PropertyName = "IsDefault"
                }
            };
            DisplayContainers.Add(combinedContainer);
        }

        /// <summary>
        /// Data is replaced by a new Bin before parsing, so only posted values fill it. The
        /// returned id is taken from the object that Save returns.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            dynamic result = null;

            //used for parsing all of the snowflake'd custom fields structure
            GetCustomFieldSchema();

            Data = new Bin();
            result = new BinService(AppSession);
            

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions,null);

            Data = result.Save(Data);
            return Data.Id;
        }

        /// <summary>
        /// CheckRole gets true only for a new record. LoadData runs last, after the layout is
        /// built.
        /// </summary>
        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.CardList);
            LoadDisplayContainers();    
            LoadData(id);
        }

        /// <summary>
        /// Reads and writes LocationId directly, so setting either one changes the same value.
        /// </summary>
        public int ParentId
        {
            get { return LocationId; }
            set { LocationId = value; }
        }
    }
}
