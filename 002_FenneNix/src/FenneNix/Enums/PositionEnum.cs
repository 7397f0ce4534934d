/*
 * Left is 1, so Right and Center implicitly take 2 and 3.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PositionEnum
    {
        Left = 1,
        Right,
        Center
    }
}
