using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum OrientationEnum //MUST be on one line per field (enumreader) and keep field values set
    {
        Vertical = 0,
        /// <summary>
        /// Horizontal and None take 1 and 2 after Vertical = 0; Left and Right continue at 3 and 4.
        /// </summary>
        Horizontal,
        None,
        Left = 3,
        Right = 4
    }
}
