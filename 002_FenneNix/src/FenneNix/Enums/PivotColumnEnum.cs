/*
 * Pivot implicitly equals Column (2), and Data implicitly equals TotalOfSums (3).
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PivotColumnEnum
    {
        Row = 1,
        Pivot,
        Data,
        Column = 2,
        TotalOfSums = 3,
        XCol = 4,
        YCol = 5
    }
}
