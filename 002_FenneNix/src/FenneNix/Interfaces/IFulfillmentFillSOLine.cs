/*
 * Internal contract for a fill against a sales order line: lot or serial, bin, allocated and
 * available quantities, and UOM rate.
 */
using System;

namespace FenneNix
{
    internal interface IFulfillmentFillSOLine : IAORecord
    {
        EntityRef LineRef { get; set; }
        String LotOrSerialNo { get; set; }
        EntityRef BinRef { get; set; }
        Decimal QuantityAllocated { get; set; }
        Decimal Available { get; set; }
        Boolean IsNew { get; set; }
        Decimal UomConversionRate { get; set; }
    }
}
