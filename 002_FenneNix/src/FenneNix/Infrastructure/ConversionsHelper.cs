using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// Conversions between the stored form of quantities and amounts (base unit, home currency, signed by inventory
    /// direction) and their displayed form (the line's unit of measure, the document's currency, positive).
    /// A UoM conversion rate is the number of base units in one displayed unit; an exchange rate is the home-currency
    /// value of one unit of the document's currency.
    /// </summary>
    public static partial class ConversionsHelper
    {
        private static decimal Rate(decimal rate)
        {
            return rate == 0 ? 1 : rate;
        }

        #region Quantities and amounts

        public static decimal GetDisplayQty(this decimal uomConversionRate, decimal quantity)
        {
            return quantity / Rate(uomConversionRate);
        }

        public static decimal GetSaveQty(this decimal uomConversionRate, decimal quantity)
        {
            return quantity * Rate(uomConversionRate);
        }

        /// <summary>A stored per-base-unit amount in home currency, per displayed unit in the document's currency.</summary>
        public static decimal GetDisplayAmount(this decimal uomConversionRate, decimal amount, decimal exchangeRate = 1)
        {
            return amount * Rate(uomConversionRate) / Rate(exchangeRate);
        }

        public static decimal GetSaveAmount(this decimal uomConversionRate, decimal amount, decimal exchangeRate = 1)
        {
            return amount / Rate(uomConversionRate) * Rate(exchangeRate);
        }

        public static decimal GetDisplayFX(decimal amount, decimal exchangeRate)
        {
            return amount / Rate(exchangeRate);
        }

        public static decimal GetSaveFX(decimal amount, decimal exchangeRate)
        {
            return amount * Rate(exchangeRate);
        }

        /// <summary>SQL that re-expresses a stored home-currency column after the document's exchange rate changed.</summary>
        public static string ChangeExhangeRateSQLSnippet(string column, decimal oldExchangeRate, decimal newExchangeRate)
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] = [{0}] / {1} * {2}", column, Rate(oldExchangeRate), Rate(newExchangeRate));
        }

        /// <summary>Rounds toward zero to the given number of decimals.</summary>
        public static decimal RoundDown(decimal value, int decimals)
        {
            decimal factor = (decimal)Math.Pow(10, decimals);
            return Math.Truncate(value * factor) / factor;
        }

        /// <summary>Parts and assemblies are counted in inventory; services, charges, kits are not.</summary>
        public static bool IsTrackQuantityType(this ItemTypeEnum itemType)
        {
            return itemType == ItemTypeEnum.Part || itemType == ItemTypeEnum.Assembly;
        }

        #endregion

        #region Inventory direction

        /// <summary>+1 when the document brings the item into inventory, -1 when it takes it out.</summary>
        private static decimal Direction(RecordTypeEnum tranType, bool isComponent)
        {
            switch (tranType)
            {
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.VendorReturn:
                case RecordTypeEnum.CashSale:
                case RecordTypeEnum.ARInvoice:
                    return -1;
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.RepairOrder:
                case RecordTypeEnum.Transfer:
                    // components are consumed; on a transfer the "component" side is the from-location
                    return isComponent ? -1 : 1;
                case RecordTypeEnum.Disassembly:
                    // the assembly is taken apart, its components come back
                    return isComponent ? 1 : -1;
                default:
                    return 1;
            }
        }

        /// <summary>Sign of a stored fill-bin quantity for the document type.</summary>
        public static decimal GetFillBinFactor(RecordTypeEnum tranType, bool isComponent = false)
        {
            return Direction(tranType, isComponent);
        }

        /// <summary>Sign of a stored item-line quantity for the document type (adjustments and counts store the signed change as entered).</summary>
        public static decimal GetFillItemLineFactor(RecordTypeEnum tranType, bool isComponent = false)
        {
            if (tranType == RecordTypeEnum.Adjustment || tranType == RecordTypeEnum.Count)
                return 1;
            return Direction(tranType, isComponent);
        }

        #endregion

        #region Lines and documents

        private static readonly string[] QuantityProperties = { "Quantity", "QuantityPer" };
        private static readonly string[] UnitAmountProperties = { "Price", "Cost", "StdCost" };
        private const int AmountDecimals = 2;

        private static decimal GetDecimal(object obj, string name, decimal defaultValue)
        {
            PropertyInfo p = obj.GetType().GetProperty(name, ReflectionHelper.GetFlags());
            if (p == null || !p.CanRead) return defaultValue;
            object v = p.GetValue(obj, null);
            return v == null ? defaultValue : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        private static void ConvertProperties(object obj, IEnumerable<string> names, Func<decimal, decimal> f)
        {
            foreach (string name in names)
            {
                PropertyInfo p = obj.GetType().GetProperty(name, ReflectionHelper.GetFlags());
                if (p != null && p.PropertyType == typeof(decimal) && p.CanRead && p.CanWrite && p.GetSetMethod() != null)
                    p.SetValue(obj, f((decimal)p.GetValue(obj, null)), null);
            }
        }

        /// <summary>A line's quantities and unit amounts from the displayed form (line unit, document currency) to the stored form.</summary>
        public static void PrepareLineForSave(this object line, object doc)
        {
            decimal uom = GetDecimal(line, "UomConversionRate", 1);
            decimal fx = GetDecimal(doc, "ExchangeRate", 1);
            ConvertProperties(line, QuantityProperties, q => GetSaveQty(uom, q));
            ConvertProperties(line, UnitAmountProperties, a => GetSaveAmount(uom, a, fx));
        }

        /// <summary>A line's quantities and unit amounts from the stored form to the displayed form.</summary>
        public static void PrepareLineForDisplay(this object line, object doc)
        {
            decimal uom = GetDecimal(line, "UomConversionRate", 1);
            decimal fx = GetDecimal(doc, "ExchangeRate", 1);
            ConvertProperties(line, QuantityProperties, q => GetDisplayQty(uom, q));
            ConvertProperties(line, UnitAmountProperties, a => GetDisplayAmount(uom, a, fx));
        }

        /// <summary>A ship date loaded for an order line: its quantity from the stored form to the line's unit.</summary>
        public static void PrepareOrderLineItemDateForDisplay(object line, object lineDate)
        {
            decimal uom = GetDecimal(line, "UomConversionRate", 1);
            ConvertProperties(lineDate, QuantityProperties, q => GetDisplayQty(uom, q));
        }

        private static void ConvertDocAmounts(object doc, Func<decimal, decimal> f)
        {
            decimal fx = GetDecimal(doc, "ExchangeRate", 1);
            if (fx == 1 || fx == 0)
                return;
            var amounts = doc.GetType().GetProperties(ReflectionHelper.GetFlags())
                .Where(p => p.Name.EndsWith("Amount", StringComparison.Ordinal)).Select(p => p.Name).ToList();
            ConvertProperties(doc, amounts, f);
            foreach (string taxInfo in new[] { "FedSalesTaxInfo", "StateSalesTaxInfo" })
            {
                PropertyInfo p = doc.GetType().GetProperty(taxInfo, ReflectionHelper.GetFlags());
                object info = p == null ? null : p.GetValue(doc, null);
                if (info != null)
                    ConvertProperties(info, new[] { "TaxableAmount", "TaxAmount" }, f);
            }
        }

        /// <summary>A document's header amounts from the document's currency to home currency.</summary>
        public static void PrepareDocForSave(object doc)
        {
            decimal fx = GetDecimal(doc, "ExchangeRate", 1);
            ConvertDocAmounts(doc, a => GetSaveFX(a, fx));
        }

        /// <summary>A document's header amounts from home currency to the document's currency, rounded to cents.</summary>
        public static void PrepareDocForDisplay(object doc)
        {
            decimal fx = GetDecimal(doc, "ExchangeRate", 1);
            ConvertDocAmounts(doc, a => Math.Round(GetDisplayFX(a, fx), AmountDecimals));
        }

        #endregion
    }
}
