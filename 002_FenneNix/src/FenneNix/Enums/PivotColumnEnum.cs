using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PivotColumnEnum
    {
        Row = 1,
        Pivot,
        Data
    }
}
