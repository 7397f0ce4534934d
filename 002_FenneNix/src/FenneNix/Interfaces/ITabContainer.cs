using System.ComponentModel;

namespace FenneNix
{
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
    }
}
