using System;

namespace FenneNix
{
    /// <summary>
    /// Public Enum ROPItemProperties
    ///    ROPItemProperties_Leadtime          = 0
    ///    ROPItemProperties_ReorderPoint      = 1
    ///    ROPItemProperties_MaxQty            = 2
    /// End Enum
    /// </summary>
    public enum ROPItemPropertiesEnum
    {
        Leadtime = 0,
        ReorderPoint = 1,
        MaxQty = 2,
        /// <summary>
        /// Cost (3) is not in the summary list above; values 0 to 3 have no gaps.
        /// </summary>
        Cost = 3
    }
}
