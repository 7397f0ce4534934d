
/*
 * Models kit and configured-BOM lines on a shipping document. KitShipDocLineItem derives its
 * quantity, unit price, standard cost and standard price from its Selections collection. Compute
 * recalculates them on each collection change, scaling the selections' quantities by how much of
 * the kit was ordered. The selection classes carry kit component, selection, group and item ids,
 * and KitShipDocLineItemSelection derives a per-kit quantity. ConfigBomShipDocLineItem holds
 * linked ConfigBOM entries and unlinked selections side by side.
 */
using FenneNix.Resources;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.ComponentModel.DataAnnotations;

using System.Linq;




namespace FenneNix

{
    public class ConfigBomShipDocLineItem : ShipDocLineItem

    {



        public ConfigBomShipDocLineItem()

            : base()

        {

            // Both lists start empty, so callers can add to them without null checks.
            this.LinkedSelections = new List<ConfigBOM>();

            this.UnlinkedSelections = new List<ConfigBOMShipDocSelection>();

        }

        public List<ConfigBOM> LinkedSelections { get; set; }

        public List<ConfigBOMShipDocSelection> UnlinkedSelections { get; set; }



        public int KitGroupId { get; set; }



    }

    public class ConfigBOMShipDocSelection : ShipDocLineItem

    {

        /// <summary>
        /// The setters are internal, so only code in this assembly assigns these kit ids.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        public int KitComponentId { get; internal set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        public int KitSelectionId { get; internal set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        internal int KitGroupId { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        internal int KitItemId { get; set; }





    }



    public class KitShipDocLineItem : LineItem

    {



        /// <summary>
        /// These backing fields are written only by Compute, and Quantity, Price, StdCost and
        /// StdPrice expose them read-only.
        /// </summary>
        private decimal _quantity;

        private decimal _price;

        private decimal _stdprice;

        private decimal _stdcost;



        public KitShipDocLineItem()

            : base()

        {

            Selections = new ObservableCollection<KitShipDocLineItemSelection>();

            // Compute runs when selections are added, removed, replaced or cleared. Editing
            // Quantity or Price on a selection already in the collection does not raise this
            // event. Assigning a new collection to Selections does not attach the handler.
            Selections.CollectionChanged += Compute;

            // LinkedInfo must be non-null before the first selection is added, because Compute
            // reads LinkedInfo.QuantityOrdered.
            LinkedInfo = new LinkedLineItemInfo();

        }



        public ObservableCollection<KitShipDocLineItemSelection> Selections { get; set; }

        public EntityRef UomRef { get; set; }



        public int KitGroupId { get; set; }



        [UIHint("Price")]

        public decimal Price

        {

            get

            {

                return _price;

            }

        }



        [UIHint("Cost")]

        public decimal StdCost

        {

            get

            {

                return _stdcost;

            }

        }



        [UIHint("Price")]

        public decimal StdPrice

        {

            get

            {

                return _stdprice;

            }

        }



        [UIHint("Quantity")]

        public override decimal Quantity

        {

            // Reading gives the value Compute derived from the selections. Assigning passes the
            // value to the base class and leaves _quantity unchanged.
            get

            {

                return _quantity;

            }

            set

            {

                base.Quantity = value;

            }

        }



        [UIHint("Image")]

        [Display(ResourceType = typeof(PropertyNames))]

        public string ImageFile { get; set; }



        [UIHint("Amount")]

        public decimal PriceExt

        {

            get

            {

                // For example, Price 17.50 times Quantity 4 gives 70.00. The empty protected
                // setter discards any assignment.
                return this.Price * this.Quantity;

            }

            protected set { }

        }



        public LinkedLineItemInfo LinkedInfo { get; set; }



        void Compute(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)

        {

            // With no selections or nothing ordered, the method returns early. The last computed
            // values therefore remain after the final selection is removed.
            if (this.Selections.Count == 0 || this.LinkedInfo.QuantityOrdered == 0)

                return;

            decimal qtyOrderedSelection = LinkedInfo.QuantityOrdered;

            decimal qtySelection = Selections.Sum(i => i.Quantity);

            decimal tQty = Selections.Sum(i => i.LinkedInfo.QuantityOrdered);

            if (tQty == 0)

                return;

            // The kit quantity ordered is scaled by shipped over ordered selection quantities and
            // rounded to two places. Example: kit ordered 10, selections ordered 20 and 30 (tQty
            // 50), shipped 8 and 12 (qtySelection 20), giving 10 * 20 / 50 = 4.
            this._quantity = Math.Round(qtyOrderedSelection * qtySelection / tQty, 2);

            LinkedInfo.QuantityFilled = _quantity;

            // This guards the divisions below; at zero quantity the previous price and cost values
            // remain.
            if (_quantity == 0)

                return;

            // Unit values are quantity-weighted totals per kit unit. Continuing the example with
            // selections priced 5 and 2.50: (8*5 + 12*2.50) / 4 = 70 / 4 = 17.50.
            this._price = Selections.Sum(i => i.Quantity * i.Price) / _quantity;

            this._stdcost = Selections.Sum(i => i.Quantity * i.StdCost) / _quantity;

            this._stdprice = Selections.Sum(i => i.Quantity * i.StdPrice) / _quantity;



        }



    }



    public class KitShipDocLineItemSelection : ShipDocLineItem

    {

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        public int KitComponentId { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        public int KitSelectionId { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]

        public decimal KitQuantity { get; set; }



        [NCExcludeFromSave, NCExcludeFromLoad, UIHint("Quantity"), Display(ResourceType = typeof(PropertyNames))]

        public decimal QuantityPer

        {

            get

            {

                // This avoids division by zero, so a selection with KitQuantity 0 reports 0 per
                // kit. Otherwise, Quantity 12 with KitQuantity 4 gives 3.
                if (KitQuantity == 0)

                    return 0;

                return Quantity / KitQuantity;

            }

        }



        [NCExcludeFromSave, NCExcludeFromLoad, UIHint("Price"), Display(ResourceType = typeof(PropertyNames))]

        public decimal PricePer

        {

            get

            {

                // Price is returned as is, without dividing by KitQuantity.
                return this.Price;

            }

        }



        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]

        [NCColumn("KitGroupID")]

        public int KitGroupId { get; set; }



        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]

        [NCColumn("KitItemID")]

        public int KitItemId { get; set; }



        /// <summary>
        /// JsonIgnore keeps IsActive out of Newtonsoft serialization and deserialization.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad, JsonIgnore]

        public bool IsActive { get; set; }





    }

}
