/*
 * Static helpers that append a simple element, made of a name tag around a value, to a
 * TextBuilder, writing the value as given and unescaped. The If variants take an always flag; the
 * others pass false, so null or empty values are skipped.
 */
namespace PaymentGateway
{
    internal class XmlElementWriter
    {
        #region Declarations

        /// <summary>
        /// When always is true, the element is written even for a null or empty value.
        /// </summary>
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
            output.e(value);
            output.e("</");
            output.e(name);
            output.e(">");
            return 0;
        }

        /// <summary>
        /// The number is turned into text by concatenation, so even 0 becomes "0" and the emptiness
        /// check never skips Int or Long elements.
        /// </summary>
        public static int WriteIntElementIf(TextBuilder output, string name, int value, bool always)
        {
            return WriteElementIf(output, name, "" + value, always);
        }

        public static int WriteStringElement(TextBuilder output, string name, string value)
        {
            return WriteElementIf(output, name, value, false);
        }

        public static int WriteIntElement(TextBuilder output, string name, int value)
        {
            return WriteIntElementIf(output, name, value, false);
        }

        /// <summary>
        /// Treats null as length 0.
        /// </summary>
        protected internal static int SafeLength(string value)
        {
            if (value == null) return 0;
            else return value.Length;
        }

        public static int WriteLongElementIf(TextBuilder output, string name, long value, bool always)
        {
            return WriteElementIf(output, name, "" + value, always);
        }

        public static int WriteLongElement(TextBuilder output, string name, long value)
        {
            return WriteLongElementIf(output, name, value, false);
        }

        public XmlElementWriter()
        {
        }

        #endregion
    }
}
