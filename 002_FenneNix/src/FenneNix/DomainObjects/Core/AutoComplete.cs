/*
 * Holds a value and label pair as two settable strings.
 */
namespace FenneNix
{
    public class AutoComplete
    {
        public string value { get; set; }
        public string label { get; set; }
    }
}
