/*
 * Holds the outcome of a column toggle request: a list of source keys, each with a disabled flag,
 * plus a model string; the list starts empty rather than null.
 */
using System.Collections.Generic;
using System.Web;

namespace ELVODEX
{
    public class AddRemoveColumnsResults
    {
        public AddRemoveColumnsResults()
        {
            this.SourceToggle = new List<SourceToggleUI>();
        }
        public List<SourceToggleUI> SourceToggle { get; set; }

        public string Model { get; set; }
    }

    public class SourceToggleUI
    {
        public SourceToggleUI()
        {
        }

        public string Key { get; set; }

        public bool IsDisabled { get; set; }
    }
}
