/*
 * Sales-tax kinds with fixed values 85 and 80; a default 0 matches neither.
 */
using System;

namespace FenneNix
{
    public enum ItemSalesTaxTypeEnum
    {
        Single = 85,
        Group = 80
    }
}
