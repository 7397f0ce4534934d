/*
 * A display unit placed by row and column, with a kind and a size.
 */
using System;

namespace FenneNix
{
    public interface IDisplayUnit
    {
        int Row { get; set; }
        int Column { get; set; }
        DisplayUnitTypeEnum Type { get; set; }
        int Size { get; set; }
    }
}
