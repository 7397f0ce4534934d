/*
 * Builds a display model for one fulfillment sales order. The constructor loads the record by id,
 * lays out its fields in one container, then takes the ship address from the sales order loaded by
 * the record's document number. LoadDisplayContainers only names properties, so it can run before
 * that address is copied onto Data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FenneNix;
using Resources;

namespace ELVODEX
{
    public class FulfillmentSODetailsModel : NCDisplayModel<FulfillmentSalesOrder>
    {
        public FulfillmentSODetailsModel(int id) : base(RecordTypeEnum.FulfillmentSalesOrder)
        {
            SetModel(id);
        }

        private void SetModel(int id)
        {
            DisplayContainers = new List<DisplayContainer>();
            PrepareModel();
            Data = new FulfillmentSalesOrder();
            var svc = new FulfillmentSalesOrderService(AppSession);
            // Load replaces the empty instance created just above.
            Data = svc.Load(id);
            LoadDisplayContainers();
            var salesOrderSvc = new SalesOrderService(AppSession);
            // Data.DocNo is used as the sales order key, and the fulfillment record's ship address
            // is overwritten with that order's.
            Data.ShipAddress = salesOrderSvc.Load(Data.DocNo).ShipAddress;
        }

        public void LoadDisplayContainers()
        {
            var general = new PropertiesContainer();
            general.DisplayUnits = new List<DisplayUnit>();
            // Column 1 holds this heading in row 1 and four properties in rows 2 to 5, while
            // columns 2 and 3 each start at row 1.
            general.DisplayUnits.Add(new DisplayLabel { Column = 1, Row = 1, Caption = MiscLabels.GeneralSubTitle, LabelTag = TagEnum.h3 });
            general.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "DocNo", Link = new LinkInfo { Uri = "~/salesorder/Details/#DocNo#" } });
            general.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 3, PropertyName = "CustomerRef", Link = new LinkInfo { Uri = "~/customer/Details/#CustomerRef.Id#" } });
            general.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 4, PropertyName = "OrderDate" });
            general.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 5, PropertyName = "PromiseDate" });
            general.DisplayUnits.Add(new DisplayComposite { Column = 2, Row = 1, DisplayAs = typeof(PhysicalAddress).Name, PropertyName = "ShipAddress", ShowLabel = true, LabelTag = TagEnum.h3 });
            general.DisplayUnits.Add(new DisplayWidget { Column = 3, Row = 1, PropertyName = "MarkedAsFilled", ShowLabel = true, LabelTag = TagEnum.h3 });
            DisplayContainers.Add(general);
        }

    }
}
