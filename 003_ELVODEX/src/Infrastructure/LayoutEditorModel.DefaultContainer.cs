using System.Collections.Generic;
using System.Linq;
using FenneNix;

namespace ELVODEX
{
    public partial class LayoutEditorModel
    {
        /// <summary>
        /// The layout used when the user has saved none: customer and vendor addresses get their address layout
        /// (GetDisplayContainerVA_CA); any other record one properties container holding its property units in order, two columns,
        /// and the tabs container (no tab yet) that LayoutEditor adds a document's tabs to (AddFillBinStructure, HideTab).
        /// </summary>
        private List<DisplayContainer> GetDefaultDisplayContainer(RecordTypeEnum type, LayoutTypeEnum layout, List<PropertyUnit> propertyUnits,
            object data, bool isForCRMCenter, bool isOnlyForLayout, bool disableQty, object helperObject)
        {
            if (type == RecordTypeEnum.CustomerAddress || type == RecordTypeEnum.VendorAddress)
            {
                GetDisplayContainerVA_CA(type, propertyUnits);
                return DisplayContainers;
            }

            var container = new PropertiesContainer { DisplayOrder = 1, DisplayUnits = new List<DisplayUnit>() };
            int i = 0;
            foreach (PropertyUnit unit in propertyUnits ?? new List<PropertyUnit>())
            {
                container.DisplayUnits.Add(new DisplayProperty { Column = i % 2 + 1, Row = i / 2 + 1, PropertyName = unit.Key });
                i++;
            }
            DisplayContainers = new List<DisplayContainer> { container, new TabsContainer { DisplayOrder = 2, Tabs = new List<ITabContainer>() } };
            return DisplayContainers;
        }
    }
}
