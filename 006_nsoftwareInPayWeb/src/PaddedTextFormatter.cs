/*
 * Writes fixed-width fields into a RecordBuffer, padding text or numbers to a width and cutting
 * longer values, and offers ASCII checks for digits, letters and alphanumeric strings. The
 * fixed-width writers all funnel into WriteStringPadded, which always returns 0.
 */
namespace PaymentGateway {
    internal sealed class PaddedTextFormatter {
        private bool initialized;
        
        public PaddedTextFormatter() {
            this.initialized = false;
        }
        
        public int WriteSpacePadded(RecordBuffer buffer, string value, int width) {
            return this.WriteStringPadded(buffer, value, width, ' ', 1);
        }
        
        public int WriteLongZeroPadded(RecordBuffer buffer, long value, int width) {
            return this.WriteLongPadded(buffer, value, width, '0', 2);
        }
        
        public int WriteIntZeroPadded(RecordBuffer buffer, int value, int width) {
            return this.WriteIntPadded(buffer, value, width, '0', 2);
        }
        
        public int WriteStringZeroPadded(RecordBuffer buffer, string value, int width) {
            return this.WriteStringPadded(buffer, value, width, '0', 2);
        }
        
        public int WriteLongPadded(RecordBuffer buffer, long value, int width, char padChar, int alignment) {
            // Numbers become their decimal text first, so -5 zero-padded to width 4 gives 00-5.
            string text = "" + value;
            return this.WriteStringPadded(buffer, text, width, padChar, alignment);
        }
        
        public int WriteStringPadded(RecordBuffer buffer, string value, int width, char padChar, int alignment) {
            int index = 0;
            int length = this.GetLength(value);
            
            // Alignment 2 pads before the value and 1 after it, and any other value writes no
            // padding; zero-padding 42 to width 5 gives 00042, and space-padding AB to width 4
            // gives AB followed by two spaces.
            if (alignment == 2) {
                for (index = length; index < width; index++) {
                    buffer.AppendChar(padChar);
                }
            }
            
            // Copying stops at the width, so ABCDEF at width 4 is written as ABCD.
            for (index = 0; (index < width) && (index < length); index++) {
                buffer.AppendChar(value[index]);
            }
            
            if (alignment == 1) {
                for (index = length; index < width; index++) {
                    buffer.AppendChar(padChar);
                }
            }
            
            return 0;
        }
        
        public int WriteIntPadded(RecordBuffer buffer, int value, int width, char padChar, int alignment) {
            return this.WriteLongPadded(buffer, value, width, padChar, alignment);
        }
        
        public bool IsNumeric(string value) {
            // An empty string counts as numeric, and likewise as alphabetic and alphanumeric
            // below, because the loop never runs; a null string throws in GetLength.
            int length = this.GetLength(value);
            
            for (int index = 0; index < length; index++) {
                if (!(this.IsDigit(value[index]))) {
                    return false;
                }
            }
            
            return true;
        }
        
        public bool IsDigit(char value) {
            return ((value >= '0') && (value <= '9'));
        }
        
        public bool IsLetter(char value) {
            // Only ASCII a to z and A to Z count as letters, so accented and other Unicode letters
            // fail.
            if (((value >= 'a') && (value <= 'z'))) {
                return true;
            }
            
            if (((value >= 'A') && (value <= 'Z'))) {
                return true;
            }
            
            return false;
        }
        
        public bool IsAlphanumeric(string value) {
            int length = this.GetLength(value);
            
            for (int index = 0; index < length; index++) {
                if (!(this.IsAlphanumericChar(value[index]))) {
                    return false;
                }
            }
            
            return true;
        }
        
        public bool IsAlphabetic(string value) {
            int length = this.GetLength(value);
            
            for (int index = 0; index < length; index++) {
                if (!(this.IsLetter(value[index]))) {
                    return false;
                }
            }
            
            return true;
        }
        
        public bool IsAlphanumericChar(char value) {
            // Same ASCII ranges as IsLetter and IsDigit combined.
            if (((value >= 'a') && (value <= 'z'))) {
                return true;
            }
            
            if (((value >= 'A') && (value <= 'Z'))) {
                return true;
            }
            
            if (((value >= '0') && (value <= '9'))) {
                return true;
            }
            
            return false;
        }
        
        public int GetLength(string value) {
            return value.Length;
        }
    }
}
