/*
 * Item entry modes: Search is 0, the default, and Scan implicitly takes 1.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum ItemEnterModeEnum
    {
        Search = 0,
        Scan
    } 
}
