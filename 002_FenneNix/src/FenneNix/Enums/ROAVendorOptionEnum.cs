/*
 * Vendor selection options valued 0 to 3, with All as the default 0.
 */
using System;

namespace FenneNix
{
    public enum ROAVendorOptionEnum
    {
        All = 0,
        Selected = 1,
        Type = 2,
        VendorList = 3
    }
}
