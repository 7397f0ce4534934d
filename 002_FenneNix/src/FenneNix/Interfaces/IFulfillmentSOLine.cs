/*
 * Internal contract for a sales order line within a batch ship, carrying item, UOM and quantity.
 */
using System;

namespace FenneNix
{
    internal interface IFulfillmentSOLine : IAORecord
    {
        Int32 BatchShipSalesOrdersId { get; set; }
        EntityRef ItemRef { get; set; }
        EntityRef UomRef { get; set; }
        String Description { get; set; }
        /// <summary>
        /// LineNo is Int16, so the largest line number it can hold is 32767.
        /// </summary>
        Int16 LineNo { get; set; }
        Decimal QuantityAllocated { get; set; }
        Decimal UomConversionRate { get; set; }
    }
}
