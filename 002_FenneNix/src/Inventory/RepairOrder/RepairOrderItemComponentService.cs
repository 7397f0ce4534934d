/*
 * Loads and saves repair order item components in tblRepairOrderItemComponent, keyed by ROICID,
 * and builds new components from an inventory item. Load fills in TranType and DocNo, which are
 * not part of the component itself.
 */
using System;
namespace FenneNix
{
    public class RepairOrderItemComponentService : DataServiceAttributes<RepairOrderItemComponent>
    {

        public RepairOrderItemComponentService(SessionInfo session)
       : base(session, "tblRepairOrderItemComponent", "ROICID", RecordTypeEnum.RepairOrderItemComponent, true)
        {

        }

        public override RepairOrderItemComponent Load(int id)
        {
            RepairOrderItemComponent r = base.Load(id);
            r.TranType = RecordTypeEnum.RepairOrder;
            // Loads the parent repair order line through ParentId so the component carries that
            // line's DocNo.
            RepairOrderLineItem li = new RepairOrderLineItemService(AppSession).Load(r.ParentId);
            r.DocNo = li.DocNo;


            return r;

        }

        public override RepairOrderItemComponent Save(RepairOrderItemComponent comp)
        {
            return base.Save(comp);
        }
        /// <summary>
        /// Builds a component for the item, to be added to the line item with the parent id
        /// </summary>
        public RepairOrderItemComponent AddRepairOrderComponent(int itemId, int parentId, decimal qty = 1, int lineNo = 0)
        {
            RepairOrderItemComponent comp = new RepairOrderItemComponent();

            Item item = new ItemService(AppSession).Load(itemId);
            // Item fields are copied only when the loaded item has a positive id; otherwise the
            // component comes back with only EstQuantity set.
            if (item.Id > 0)
            {
                comp.ItemRef = new EntityRef { Id = item.Id, Name = item.FullName };
                comp.UomRef = new EntityRef { Id = 5 };
                comp.Description = item.Description;
                comp.ParentId = parentId;
                var csrv = new CustomFieldDataService(AppSession);
                // Creates blank custom fields for the component's table, then copies values across
                // from the item's custom fields.
                comp.CustomFields = csrv.SetupCustomFields(comp.CustomFieldTable, null, true);
                csrv.ObjectCopyCustomFields(item.CustomFields, comp.CustomFields , item.CustomFieldTable , comp.CustomFieldTable , true);
                // A lineNo of 3 gives LineNo 4, and the default of 0 gives 1; Convert.ToInt16
                // throws if the result falls outside the short range.
                comp.LineNo = Convert.ToInt16(lineNo + 1);

            }
            // The quantity is applied even when no item was found.
            comp.EstQuantity = qty;

            return comp;

        }


    }
}
