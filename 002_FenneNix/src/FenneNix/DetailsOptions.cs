/*
 * Holds a type number, a list of DisplayProperty entries and an IsNotStyle flag; it has no
 * behavior.
 */
using System.Collections.Generic;

namespace FenneNix
{
    public class DetailsOption
    {
        public DetailsOption()
        {
        }

        public int Type { get; set; }

        public List<DisplayProperty> DisplayUnits{ get; set; }

        public bool IsNotStyle { get; set; }
    }
}
