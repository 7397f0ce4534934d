/*
 * Bundles what a form editor works with: the form's object model, its template, its record type
 * and property units grouped by record type.
 */
using System.Collections.Generic;

namespace FenneNix
{
    public class FormEditModel
    {
        public FormEditModel()
        {
        }

        public FormObjectModel Container { get; set; }
        public FormTemplate FormTemplate { get; set; }
        public RecordTypeEnum RecordType { get; set; }

        public Dictionary<RecordTypeEnum, List<PropertyUnit>> PropertyUnits { get; set; }
    }
}
