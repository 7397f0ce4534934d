/*
 * Sales order line that groups its kit's linked BOM selections and its unlinked kit selections.
 */
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace FenneNix
{
    public class ConfigBOMSalesOrderLineItem : RegularSalesOrderLineItem
    {
        /// <summary>
        /// Both lists start empty, so callers can add to them without a null check.
        /// </summary>
        public ConfigBOMSalesOrderLineItem()
        {
            LinkedSelections = new List<ConfigBOM>();
            UnlinkedSelections = new List<ConfigBOMKitSelection>();
        }

        public int KitGroupId { get; set; }
        public int KitItemId { get; set; }
        public List<ConfigBOM> LinkedSelections { get; set; }
        public List<ConfigBOMKitSelection> UnlinkedSelections { get; set; }
    }
}
