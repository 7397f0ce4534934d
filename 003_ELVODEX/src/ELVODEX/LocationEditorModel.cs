/*
 * Edits a location through the configurable Editor layout, including custom fields. LoadAll checks
 * rights and loads property units, layout and lookup lists before the record. A new location (id
 * 0) gets its custom fields set up from the "Location" definitions. SaveData builds a new Location
 * from the form with its custom fields, restricts the properties an update writes according to the
 * role, saves, and records the location in session history. Locations have no parent, so ParentId
 * is always 0 and writes to it are ignored.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class LocationEditorModel: GenericEditorModel<Location>, IEditModelExtention
    {
        public LocationEditorModel() : base(RecordTypeEnum.Location)
        {
            MenuId = MenuConst.LOCATION_EDIT;

            Messages.Add(new Notification() { Title = "RequiresRecalcAvail", Message = Resources.UIMsgs.RequiresRecalcAvail });
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }

        public void LoadDisplayContainers()
        {
            var layoutService = new LayoutEditorModel();
            DisplayContainers = layoutService.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data, false, false, false);
        }

        public override void LoadData(int id)
        {
            base.LoadData(id);
            // For id 0, custom field entries are created from CustomFieldDefinitions so the editor
            // has fields to fill. Existing records are left as base.LoadData returned them.
            if(id == 0)
            {
                var cfdService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfdService.SetupCustomFields("Location", CustomFieldDefinitions);
            }
        }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadLookupLists();
            LoadData(id);
            SessionHelper.CheckLocationFilter(AppSession, id);
            // The page title is the menu title, then " - ", then the location name.
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.Name;
        }

        public override void LoadLookupLists()
        {
            
            var locType = EnumHelper<RecordTypeEnum>.GetSelectList();

            // Each option uses the enum name as both its text and its value, so the form posts
            // back the name rather than the number.
            var acceptableLocTypes = locType.Select(a => new SelectListItem() { Text = a.Text, Value = a.Text });
            LookupLists.Add("RecordType", acceptableLocTypes);
        }

        public override int SaveData(FormCollection formCollection)
        {
            Data = new Location();
            // The schema is fetched first because SetupCustomFields reads CustomFieldDefinitions.
            // The same definitions go to the parser, so posted custom field values land in
            // Data.CustomFields.
            GetCustomFieldSchema();
            
            var cfdService = new CustomFieldDataService(AppSession);
            Data.CustomFields = cfdService.SetupCustomFields("Location", CustomFieldDefinitions);
          
            // IsActive and IsAvailable are excluded from parsing, so posted values for them are
            // not copied onto Data.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, this.CustomFieldDefinitions, new[] { "IsActive", "IsAvailable" });

            var service = new LocationService(AppSession);
            // Only an update, meaning a non-zero Id after parsing, gets the role's list of
            // properties excluded from editing. The service gets null when that list is null, and
            // a new location is saved with no exclusions set here.
            if(Data.Id != 0)
            {
                var exclude = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, this.Type, RoleRightsEnum.Edit);
                service.ExcludeProperties = exclude==null? null: exclude.ToArray();
            }
           
            service.Save(Data);

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.Id, Data.Name);
            return Data.Id;
        }

        public int ParentId { get => 0; set { } }
    }
}
