/*
 * Pairs one CSS property name with its value; Separator and EndLine return the fixed ":" and ";"
 * strings.
 */
namespace FenneNix
{
    public class CssProperty
    {
        public string Separator
        {
            get
            {
                return ":";
            }
        }

        public string EndLine
        {
            get
            {
                return ";";
            }
        }

        public string CssProp { get; set; }
        public string CssPropertyValue { get; set; }
    }




}
