using System;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    public static partial class ConversionsHelper
    {
        /// <summary>Inventory figures (stored in base units) in the displayed unit.</summary>
        public static void GetInventoryDisplayQuantities(Inventory inventory, decimal uomConversionRate)
        {
            foreach (PropertyInfo p in inventory.GetType().GetProperties(ReflectionHelper.GetFlags()))
                if (p.PropertyType == typeof(decimal) && p.CanRead && p.CanWrite && p.GetSetMethod() != null)
                    p.SetValue(inventory, GetDisplayQty(uomConversionRate, (decimal)p.GetValue(inventory, null)), null);
        }

        /// <summary>The quantity to order from a vendor: at least its minimum order, rounded up to its order increment (both in the purchase unit).</summary>
        public static decimal GetVendorQuantity(ItemVendor itemVendor, decimal quantity, decimal uomConversionRate)
        {
            if (itemVendor == null)
                return quantity;
            decimal qty = GetDisplayQty(uomConversionRate, quantity);
            if (itemVendor.MinOrder.HasValue && qty < itemVendor.MinOrder.Value)
                qty = itemVendor.MinOrder.Value;
            if (itemVendor.OrderIncrement.HasValue && itemVendor.OrderIncrement.Value > 0)
                qty = Math.Ceiling(qty / itemVendor.OrderIncrement.Value) * itemVendor.OrderIncrement.Value;
            return GetSaveQty(uomConversionRate, qty);
        }

        /// <summary>A stored (signed) fill-bin quantity as displayed on the document.</summary>
        public static decimal FixFillBinQuantity(FillBinBase fillBin, RecordTypeEnum tranType, bool isComponent)
        {
            return fillBin.Quantity * GetFillBinFactor(tranType, isComponent);
        }

        /// <summary>A stored (signed) line and its bins as displayed on the document.</summary>
        public static void FixFillLineQuantities(this FillLineItem line, RecordTypeEnum tranType, bool isComponent)
        {
            line.Quantity = line.Quantity * GetFillItemLineFactor(tranType, isComponent);
            PropertyInfo binsProperty = line.GetType().GetProperty("Bins", ReflectionHelper.GetFlags());
            var bins = binsProperty == null ? null : binsProperty.GetValue(line, null) as System.Collections.IEnumerable;
            if (bins != null)
                foreach (FillBinBase fb in bins.OfType<FillBinBase>())
                    fb.Quantity = FixFillBinQuantity(fb, tranType, isComponent);
        }
    }
}
