/*
 * Holds the parts of a laid-out form as plain settable properties: its container, sections,
 * display units, details option and filter settings.
 */
using System.Collections.Generic;

namespace FenneNix
{
    public class FormObjectModel
    {
        public FormObjectModel()
        {
        }

        public FormContainer FormContainer { get; set; }
        public List<FormSection> Sections { get; set; }
        public List<DisplayUnit> DisplayUnits { get; set; }
        public DetailsOption DetailsOption { get; set; }
        public Filter Filters { get; set; }
    }
}
