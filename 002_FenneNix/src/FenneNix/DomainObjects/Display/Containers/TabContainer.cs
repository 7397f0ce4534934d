using System.Collections.Generic;

namespace FenneNix
{
    /// <summary>
    /// Tabs start visible. Type is set to Tab here but can still be reassigned.
    /// </summary>
    public class TabContainer : DisplayContainer, ITabContainer
    {
        public TabContainer()
        {
            Type = DisplayContainerTypeEnum.Tab;
            IsVisible = true;
        }

        public string Caption { get; set; }
        public string Id { get; set; }

        public bool IsVisible { get; set; }
        public bool IsRequired { get; set; }

        /// <summary>
        /// This property is to indicate whether the tab is a custom tab.
        /// </summary>
        public bool IsCustom { get; set; }
        public bool IsNotADefaultTab { get; set; }
        public bool IsTabRequired { get; set; }
        public string CaptionResourceName { get; set; }
        public string CustomCaption { get; set; }
    }
    public class DisplayContainer : IDisplayContainer
    {
       public int DisplayOrder { get; set; }

       /// <summary>
       /// (TabContainer, ListContainer, SummaryContainer)
       /// </summary>
       public DisplayContainerTypeEnum Type { get; set; }
        public string Key { get; set; }
        public bool NoDefaultContainer { get; set; }
    }
    /// <summary>
    /// Implements IDisplayContainer directly instead of inheriting DisplayContainer, so
    /// DisplayOrder, Type and Key are declared again here and must be kept in step by hand.
    /// </summary>
    public class PropTabContainer : IDisplayContainer, ITabContainer
    {
        public PropTabContainer()
        {
            PropertiesContainers = new List<PropertiesContainer>();
            Type = DisplayContainerTypeEnum.Tab;
            IsVisible = true;
            // None until set. Finding required custom fields needs a real record type.
            RecordType = RecordTypeEnum.None;
        }
        public string Caption { get; set; }
        public string Id { get; set; }
        public int DisplayOrder { get; set; }
        public DisplayContainerTypeEnum Type { get; set; }

        /// <summary>
        /// This should only ever have one item unless we use this later to build tabs for the form edit pages.
        /// </summary>
        public List<PropertiesContainer> PropertiesContainers { get; set; }
       
        public bool IsVisible { get; set; }
        public RecordTypeEnum RecordType { get; set; } // used to find required custom fields.
        public string Key { get; set; }
        public bool IsNotADefaultTab { get; set; }
        public bool IsTabRequired { get; set; }
        public ListLayourEditorEnums CombinedTabTypes { get; set; }
        public string CaptionResourceName { get; set; }
        public string CustomCaption { get; set; }
    }
    public class TabsContainer : DisplayContainer
    {
        /// <summary>
        /// This should only ever have two items unless we use this later to build tabs for the form edit pages.
        /// </summary>
        public List<ITabContainer> Tabs { get; set; }
        /// <summary> Used when in form edit to search for required hidden Properties </summary>
        public string RecordType { get; set; }
        /// <summary>
        /// Tabs is not created here and stays null; callers must assign a list before adding tabs.
        /// </summary>
        public TabsContainer()
        {
            Type = DisplayContainerTypeEnum.Tabs;
            // Null means there is no record type to search for required hidden properties.
            RecordType = null;
        }
    }
}
