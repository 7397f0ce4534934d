/*
 * Describes one subsection of a form: its kind, its position through DisplayOrder, a caption and
 * the display units it contains.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class FormSubSection
    {
        public FormSubSection()
        {
        }
     
        public FormSubSectionEnum Type { get; set; }
        public int DisplayOrder { get; set; }
        public List<DisplayUnit> DisplayUnitsList { get; set; }
        public string Caption { get; set; }
          
    }
}
