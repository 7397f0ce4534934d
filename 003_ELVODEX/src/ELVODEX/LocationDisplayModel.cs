/*
 * Shows a location's detail page. LoadAll loads the record, runs the session's location filter
 * check for that id, and prepares the model. It then builds the Details layout from the property
 * units and records the visit in session history under the location's name. The constructor adds a
 * RequiresRecalcAvail notification to every instance.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class LocationDisplayModel : NCDisplayModel<Location>
    {
        public LocationDisplayModel() : base(RecordTypeEnum.Location)
        {
            MenuId = MenuConst.LOCATION_DETAIL;

            Messages.Add(new Notification() { Title = "RequiresRecalcAvail", Message = Resources.UIMsgs.RequiresRecalcAvail });
        }

        public void LoadDisplayContainers()
        {
            var layoutService = new LayoutEditorModel();
            DisplayContainers = layoutService.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, false, false, false);
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            SessionHelper.CheckLocationFilter(AppSession, id);
            PrepareModel();
            LoadDisplayContainers();
            // Data.Name is read here, so LoadData must have produced a record.
            SessionHelper.SaveRecordHistory(AppSession, Type, id, Data.Name);
        }
    }
}
