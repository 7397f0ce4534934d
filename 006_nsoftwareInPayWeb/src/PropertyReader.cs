/*
 * Reads text and integer values from an XmlDocument by path, turning a missing path or a failed
 * read into an empty string and empty text into 0.
 */
namespace PaymentGateway {
    internal sealed class PropertyReader {
        public string ReadStringProperty(XmlDocument document, string name) {
            if (document.HasPath(name)) {
                try {
                    document.SelectPath(name);
                    return document.GetText();
                }
                catch (EngineException) {
                    return "";
                }
            }
            else
                return "";
        }
        
        public int ReadIntProperty(XmlDocument document, string name) {
            return this.ParseInt(this.ReadStringProperty(document, name));
        }
        
        public int WriteProperty(XmlDocument document, string name, TextBuilder output) {
            // Unlike ReadStringProperty, there is no path check or catch here, so an exception
            // from SelectPath reaches the caller.
            document.SelectPath(name);
            return output.Set(document.GetText());
        }
        
        public int ParseInt(string text) {
            if ((text == null) || (text.Length == 0)) {
                return 0;
            }
            
            int result;
            int sign;
            int index;
            sign = 1;
            index = 0;
            
            // An optional leading minus is read, then digits up to the first other character: 12ab
            // gives 12, -7 gives -7, and x5 or a lone minus gives 0.
            if ('-' == text[0]) {
                sign = -1;
                index++;
            }
            
            for (result = 0; index < text.Length; index++) {
                if ((text[index] < '0') || (text[index] > '9')) {
                    return (sign * result);
                }
                
                result = (10 * result) + (text[index] - '0');
            }
            
            return (sign * result);
        }
    }
}
