/*
 * Builds the detail-view layout for one activity record. The layout says which properties sit in
 * which column and row, plus tabs for custom fields, invitees and attachments. LoadAll is the
 * entry point: it loads the record by id and takes ActivityType from the loaded data, which
 * replaces the type given to the constructor. It then records the visit in history and calls
 * PrepareModel before LoadDisplayContainers. LoadDisplayContainers reads both ActivityType and
 * Data, so the record must be loaded before it runs.
 */
using System.Collections.Generic;
using FenneNix;
using Resources;
using System.Linq;

namespace ELVODEX
{
    public class ActivityDisplayModel : NCDisplayModel<Activity>
    {
        public ActivityTypeEnum ActivityType { get; set; }

        public ActivityDisplayModel(RecordTypeEnum modelType, ActivityTypeEnum actType) : base(modelType)
        {
            MenuId = 110;
            ActivityType = actType;
        }

        public void LoadDisplayContainers()
        {
            // Rows are fixed slots, not a running count, so a type that skips some units leaves
            // gaps. For example, a Task has no rows 5 and 6, yet IsAlarmed still lands at row 7.
            var c0 = new PropertiesContainer() { DisplayOrder = 1 };
            c0.DisplayUnits = new List<DisplayUnit>();
            c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "AssignedToRef" });
            c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "Subject" });
            c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 3, PropertyName = "TypeRef" });
            c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 4, PropertyName = "DueDate" });

            if(ActivityType == ActivityTypeEnum.Event)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 5, PropertyName = "IsAllDay" });
                c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 6, PropertyName = "EndDate" });
            }
            if(ActivityType != ActivityTypeEnum.Note)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 7, PropertyName = "IsAlarmed" });
                // ReminderDateTime is added only when the loaded record already has its alarm flag
                // set.
                if(Data.IsAlarmed)
                    c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 8, PropertyName = "ReminderDateTime" });
            }

            // Status and priority are shown for every type except Note and Event. A Telephone
            // activity also gets Phone and Email at rows 6 and 7.
            if(ActivityType != ActivityTypeEnum.Note && ActivityType != ActivityTypeEnum.Event)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 1, PropertyName = "StatusRef", });
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 5, PropertyName = "Priority", });
            }

            if(ActivityType == ActivityTypeEnum.Telephone)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 6, PropertyName = "Phone", });
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 7, PropertyName = "Email", });
            }

            if(ActivityType == ActivityTypeEnum.Event && Data.IsRecurring)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 8, PropertyName = "IsRecurring" });
            }

            // A related document takes precedence over a related entity, and only one of the two
            // links is added. The Uri holds the numeric type and a #…# token naming the id
            // property, not the id value. For example, document type 3 gives
            // "~/utils/redirectThroughLink?type=3&id=#RelatedToDocNo#".
            if(Data.RelatedToDocType > 0)
            {
                c0.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 3, PropertyName = "RelatedToTranTypeAndDocNo",
                    Link = new LinkInfo { Uri = "~/utils/redirectThroughLink?type=" + (int)Data.RelatedToDocType + "&id=#RelatedToDocNo#" } });
            }
            else
            {
                var unit = new DisplayProperty { Column = 2, Row = 2, PropertyName = "RelatedToEntityRef",
                    Link = new LinkInfo { Uri = "~/utils/redirectThroughLink?type=" + (int)Data.RelatedToEntityType + "&id=#RelatedToEntityRef.Id#" }};
                c0.DisplayUnits.Add(unit);
            }

            if(Data.ContactRef != null)
            {
                var unit = new DisplayProperty { Column = 3, Row = 1, PropertyName = "ContactRef",
                    Link = new LinkInfo { Uri = "~/contact/details/#ContactRef.Id#" }};
                c0.DisplayUnits.Add(unit);
            }

            DisplayContainers.Add(c0); // Primary

            c0 = new PropertiesContainer() { DisplayOrder = 2 };
            c0.DisplayUnits = new List<DisplayUnit>();
            c0.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "Description" });
            DisplayContainers.Add(c0);

            // The tabs container has the same DisplayOrder, 2, as the description container above.
            var tabs = new TabsContainer { DisplayOrder = 2 };
            tabs.Tabs = new List<ITabContainer>();

            var tt = new PropTabContainer { Id = Type + "Custom", DisplayOrder = 1, Caption = MiscLabels.Custom };
            tt.PropertiesContainers = new List<PropertiesContainer>();
            var pp = new PropertiesContainer();
            pp.DisplayUnits = new List<DisplayUnit>();
            // r gives each custom field its own row in column 1, following PropertyUnits order.
            // With no custom fields, the Custom tab is still added but holds no units.
            int r = 1;
            foreach(var pu in PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {
                pp.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = r, PropertyName = pu.Key });
                ++r;
            }
            tt.PropertiesContainers.Add(pp);
            tabs.Tabs.Add(tt);

            if(ActivityType == ActivityTypeEnum.Event)
            {
                tt = new PropTabContainer { Id = Type + "Invitee", DisplayOrder = 2, Caption = MiscLabels.Invitees };
                tt.PropertiesContainers = new List<PropertiesContainer>();
                pp = new PropertiesContainer();
                pp.DisplayUnits = new List<DisplayUnit>();
                // Invitees are the other activities whose InviteeMasterId equals this record's Id.
                // The whole result of List() is filtered here, and only each invitee's assignee
                // name is kept.
                var s = new ActivityService(AppSession);
                var list = s.List().Where(x => x.InviteeMasterId == Data.Id).Select(x => x.AssignedToRef.Name).ToList();
                pp.DisplayUnits.Add(new DisplayList { Column = 1, Row = 2, Caption = Resources.MiscLabels.Name, DisplayListString = list });
                tt.PropertiesContainers.Add(pp);
                tabs.Tabs.Add(tt);
            }

            tt = new PropTabContainer { Id = Type + "ActivityAttachment", DisplayOrder = 2, Caption = MiscLabels.ActivityAttachment, RecordType = RecordTypeEnum.ActivityAttachment };
            pp = new PropertiesContainer();
            pp.DisplayUnits = new List<DisplayUnit>();
            // The attachments tab is added for every activity type and shows a grid of
            // ActivityAttachment records.
            pp.DisplayUnits.Add(new DisplayGrid { RecordType = RecordTypeEnum.ActivityAttachment });
            tt.PropertiesContainers.Add(pp);
            tabs.Tabs.Add(tt);

            DisplayContainers.Add(tabs);
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            if(Data != null)
            {
                ActivityType = Data.BaseType;
                // A record that loads with Id 0 is treated as deleted. Its history entry is
                // removed, and the exception message names the record type's display value and the
                // requested id.
                if(Data.Id == 0)
                {
                    var rs = new RecordHistoryService(AppSession);
                    rs.Delete(Type, id);
                    throw new System.Exception(string.Format(FenneNix.Resources.ValidationErrors.RecordDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type), id));
                }
                // The history entry stores the subject as the record's label.
                SessionHelper.SaveRecordHistory(AppSession, Type, id, Data.Subject);
            }
            // The layout is built last, so the ActivityType taken from Data is already in place
            // when the containers are chosen.
            PrepareModel();
            LoadDisplayContainers();
        }
    }
}
