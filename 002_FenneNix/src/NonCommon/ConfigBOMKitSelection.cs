/*
 * Sales order line for a kit selection. Its component reference is loaded through an inner join to
 * KitComponent on KitComponentID, using ComponentName and Description.
 */
using System;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace FenneNix
{
    public class ConfigBOMKitSelection : RegularSalesOrderLineItem
    {
        [NCJoinField(TableName = "KitComponent", ForeignKey = "KitComponentID",
          PrimaryKey = "KitComponentID",
           PrimaryName = "ComponentName", PrimaryDesc = "Description",  Type = JoinTypeEnum.Inner)]
        public EntityRef KitComponentRef { get; internal set; }

        public int KitSelectionId { get; internal set; }

        internal int KitGroupId { get; set; }
        internal int KitItemId { get; set; }
    }
}
