using System.ComponentModel;

namespace FenneNix
{
    /// <summary>
    /// Inherits Key, DisplayOrder and Type from IDisplayContainer. [DefaultValue] below only
    /// describes the default; false comes from bool's own default.
    /// </summary>
    public interface ITabContainer : IDisplayContainer
    {
        string Caption { get; set; }
        string Id { get; set; }
        bool IsVisible { get; set; }

        /// <summary>
        /// Indicates if this tab is a "special" tab or a regular tab (i.e. Notes tab)
        /// </summary>
        [DefaultValue(false)]
        bool IsNotADefaultTab { get; set; }

        /// <summary>
        /// Value used for validation of records before they can be saved
        /// </summary>
        [DefaultValue(false)]
        bool IsTabRequired { get; set; }

        /// <summary>Resource class (type name) that holds the text of Caption as a key; empty when Caption is the text.</summary>
        string CaptionResourceName { get; set; }

        /// <summary>Caption the user gave the tab in the layout editor.</summary>
        string CustomCaption { get; set; }
    }
}
