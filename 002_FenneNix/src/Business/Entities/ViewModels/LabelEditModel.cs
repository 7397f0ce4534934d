/*
 * Carries everything a label editor view needs: the sheet size, the template, the target record
 * type, property and display units, and filters.
 */
using System.Collections.Generic;

namespace FenneNix
{
    public class LabelEditModel
    {
        public SavedLabelSize Container { get; set; }

        public LabelTemplate LabelTemplate { get; set; }

        public RecordTypeEnum RecordType { get; set; }

        public Dictionary<RecordTypeEnum, List<PropertyUnit>> PropertyUnits { get; set; }

        public List<DisplayUnit> DisplayUnits { get; set; }

        public List<DisplayUnit> DisplayUnitsHtml { get; set; }

        public Filter Filters { get; set; }
    }
}
