using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    /// <summary>A container of a layout that lists display units (properties, labels, widgets) in rows
    /// and columns.</summary>
    public class PropertiesContainer : DisplayContainer
    {
        public PropertiesContainer()
        {
            Type = DisplayContainerTypeEnum.Properties;
            DisplayUnits = new List<DisplayUnit>();
        }

        public List<DisplayUnit> DisplayUnits { get; set; }

        /// <summary>Number of columns the container lays its units out in.</summary>
        public int Columns { get; set; }

        /// <summary>The unit showing a property; null when the container does not show it.</summary>
        public DisplayProperty GetPropertyUnit(string propertyName)
        {
            return DisplayUnits.OfType<DisplayProperty>().FirstOrDefault(u => u.PropertyName == propertyName);
        }

        /// <summary>The columns in use: the set number, or the highest column a unit stands in.</summary>
        public int GetTotalCols()
        {
            return DisplayUnits.Count == 0 ? Columns : Math.Max(Columns, DisplayUnits.Max(u => u.Column));
        }
    }

    /// <summary>A widget on a layout; WidgetType says which.</summary>
    public class DisplayWidget : DisplayUnit
    {
        public DisplayWidget()
        {
            Type = DisplayUnitTypeEnum.Widget;
        }

        public WidgetTypeEnum WidgetType { get; set; }

        /// <summary>The property the widget shows (invitees, recurrence).</summary>
        public string PropertyName { get; set; }
    }

    /// <summary>A layout a company saved for one record type and layout type (table SavedLayout); the
    /// containers are kept as JSON.</summary>
    public class SavedLayout : IAORecord
    {
        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public LayoutTypeEnum LayoutType { get; set; }
        /// <summary>The record type of the parent a child list layout belongs to.</summary>
        public RecordTypeEnum ParentType { get; set; }
        public string Name { get; set; }
        /// <summary>The user the layout belongs to (none: the company's).</summary>
        [NCJoinField(TableName = "User", ForeignKey = "UserId", PrimaryKey = "NCUserID", PrimaryName = "Username", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.User)]
        public EntityRef UserRef { get; set; }
        /// <summary>The layout the user looked at last among his layouts of the kind.</summary>
        public bool IsLastViewed { get; set; }
        public bool IsActive { get; set; }
        public string LayoutJson { get; set; }
    }

    /// <summary>The saved layouts: one per record type and layout type.</summary>
    public class SavedLayoutService : DataServiceAttributes<SavedLayout>
    {
        public SavedLayoutService(SessionInfo session)
            : base(session, "SavedLayout", "Id", RecordTypeEnum.SavedLayout, true)
        {
        }

        /// <summary>The saved layout of a record type and layout type; an empty one (Id 0) when none is saved.</summary>
        public SavedLayout Load(RecordTypeEnum recordType, LayoutTypeEnum layoutType)
        {
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)recordType).ToString(), FieldType = DataTypeEnum.ncInt },
                new FilterField { IsHidden = true, PropertyName = "LayoutType", FilterValueArray = ((int)layoutType).ToString(), FieldType = DataTypeEnum.ncInt }
            };
            try
            {
                return Load(filters) ?? new SavedLayout { RecordType = recordType, LayoutType = layoutType };
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>The saved layouts of a record type and layout type the user sees (his own and the company's, which
        /// belong to no user); of one parent type when it is given.</summary>
        public List<SavedLayout> List(int userId, RecordTypeEnum recordType, LayoutTypeEnum layoutType, RecordTypeEnum? parentType = null)
        {
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)recordType).ToString(), FieldType = DataTypeEnum.ncInt },
                new FilterField { IsHidden = true, PropertyName = "LayoutType", FilterValueArray = ((int)layoutType).ToString(), FieldType = DataTypeEnum.ncInt }
            };
            try
            {
                // the user's own before the company's: the one a list takes is the last viewed among them
                return List(filters).Where(l => (l.UserRef == null || l.UserRef.Id == 0 || l.UserRef.Id == userId)
                    && (parentType == null || l.ParentType == parentType.Value)).OrderBy(l => l.UserRef == null || l.UserRef.Id != userId).ToList();
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>Saves the layout; a user's layout saved (a list layout saved from its list) is the one he last viewed of its
        /// record type, layout type and parent type, and his others of the kind are not.</summary>
        public override SavedLayout Save(SavedLayout data)
        {
            if (data.UserRef != null && data.UserRef.Id != 0)
            {
                foreach (SavedLayout other in List(data.UserRef.Id, data.RecordType, data.LayoutType, data.ParentType)
                    .Where(l => l.Id != data.Id && l.IsLastViewed && l.UserRef != null && l.UserRef.Id == data.UserRef.Id))
                {
                    UpdateSingle(other.Id, false, "IsLastViewed");
                }
                data.IsLastViewed = true;
            }
            return base.Save(data);
        }

        /// <summary>Deletes the saved layout when it is one of the record type and layout type: 1 when deleted, else 0. A user's
        /// last viewed layout deleted, his latest other one of the kind (if any) is his last viewed, as a list takes one.</summary>
        public int Delete(int id, int recordType, int layoutType)
        {
            SavedLayout layout = Load(id);
            if (layout == null || layout.Id == 0 || (int)layout.RecordType != recordType || (int)layout.LayoutType != layoutType)
                return 0;
            if (!Delete(id))
                return 0;
            if (layout.IsLastViewed && layout.UserRef != null && layout.UserRef.Id != 0)
            {
                SavedLayout left = List(layout.UserRef.Id, layout.RecordType, layout.LayoutType, layout.ParentType)
                    .Where(l => l.UserRef != null && l.UserRef.Id == layout.UserRef.Id).OrderByDescending(l => l.Id).FirstOrDefault();
                if (left != null)
                    UpdateSingle(left.Id, true, "IsLastViewed");
            }
            return 1;
        }
    }
}
