/*
 * Writes an element the way the base class does, except that the value goes through AppendEscaped.
 * These static methods hide the base ones, and null or empty values are still skipped unless
 * always is set. The inherited Int and Long helpers still write their values unescaped.
 */
namespace PaymentGateway
{
    internal sealed class EscapedXmlElementWriter : XmlElementWriter
    {
        #region Declarations

        public static int WriteStringElement(TextBuilder output, string name, string value)
        {
            return WriteElementIf(output, name, value, false);
        }

        public static int WriteElementIf(TextBuilder output, string name, string value, bool always)
        {
            bool write = always;
            if (!write)
            {
                write = value != null && SafeLength(value) != 0;
                if (!write) return 0;
            }

            output.AppendChar('<');
            output.e(name);
            output.AppendChar('>');
            output.AppendEscaped(value);
            output.e("</");
            output.e(name);
            output.e(">");
            return 0;
        }

        #endregion

    }
}
