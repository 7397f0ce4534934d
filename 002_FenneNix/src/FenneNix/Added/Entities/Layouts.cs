using System.Collections.Generic;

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
    }

    /// <summary>A widget on a layout; WidgetType says which.</summary>
    public class DisplayWidget : DisplayUnit
    {
        public DisplayWidget()
        {
            Type = DisplayUnitTypeEnum.Widget;
        }

        public WidgetTypeEnum WidgetType { get; set; }
    }

    /// <summary>A layout a company saved for one record type and layout type (table SavedLayout); the
    /// containers are kept as JSON.</summary>
    public class SavedLayout : IAORecord
    {
        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public LayoutTypeEnum LayoutType { get; set; }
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
    }
}
