using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// A configurable assembly sold like a kit. The selections of components that belong to the assembly's
    /// bill of materials (linked: they have a BOM component) are built into the item; the others (unlinked)
    /// go on the order as lines of their own. Cost and price of the built item follow the linked selections.
    /// </summary>
    public class ConfigBOMForSale : KitItemForSale
    {
        public ConfigBOMForSale(SessionInfo session, CartDisplay cart) : base(session, cart) { }

        public ConfigBOMForSale(SessionInfo session, SalesOrderBase order) : base(session, order) { }

        public ConfigBOMForSale() { }

        /// <summary>Cost of the assembly as set up (its default configuration).</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public decimal DefaultStdCost { get; set; }

        /// <summary>Standard price of the assembly as set up.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public decimal DefaultStdPrice { get; set; }

        /// <summary>Price of the assembly as set up, before selections change it.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public decimal DefaultPrice { get; set; }

        /// <summary>Selected choices that are built into the assembly.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<KitSelectionForSale> LinkedSelectedList
        {
            get { return Selected(true); }
        }

        /// <summary>Selected choices that are sold as lines of their own.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public List<KitSelectionForSale> UnlinkedSelectedList
        {
            get { return Selected(false); }
        }

        /// <summary>What the unlinked selections add to the price of one unit.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, UIHint("Price")]
        public decimal UnlinkedAdjPrice
        {
            get
            {
                if (Quantity == 0) return 0;
                return UnlinkedSelectedList.Sum(s => s.QuantityPer * (s.IsOneTime ? 1 : Quantity) * s.PricePer) / Quantity;
            }
        }

        /// <summary>Standard cost of one unit as configured: the linked selections' costs, else the default cost.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, UIHint("Amount")]
        public decimal StdCost
        {
            get
            {
                var linked = LinkedSelectedList;
                return linked.Count == 0 ? DefaultStdCost : linked.Sum(s => s.QuantityPer * s.StdCost);
            }
        }

        /// <summary>Standard price of one unit as configured: the linked selections' prices, else the default price.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, UIHint("Price")]
        public decimal StdPrice
        {
            get
            {
                var linked = LinkedSelectedList;
                return linked.Count == 0 ? DefaultStdPrice : linked.Sum(s => s.QuantityPer * s.StdPrice);
            }
        }

        /// <summary>The custom fields of a sales order line, with the values of the line given, become the item's.</summary>
        public void SetupOrderCustomFields(ConfigBOMSalesOrderLineItem line)
        {
            var service = new CustomFieldDataService(AppSession);
            var fields = service.SetupCustomFields(line.CustomFieldTable);
            if (line.CustomFields != null)
                service.ObjectCopyCustomFields(line.CustomFields, fields, line.CustomFieldTable, line.CustomFieldTable);
            CustomFields = fields;
        }

        private List<KitSelectionForSale> Selected(bool linked)
        {
            return Components.Where(c => c.HasLinkedSelections == linked)
                             .SelectMany(c => c.Selections.OfType<KitSelectionForSale>())
                             .Where(s => s.IsSelected)
                             .ToList();
        }
    }
}
