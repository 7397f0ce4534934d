using System;

namespace PaymentGateway
{
    /// <summary>
    /// Field formatting and validation helpers.
    /// </summary>
    internal sealed class FieldFormatter
    {
        /// <summary>
        /// Whether or not to append a new line after each element.
        /// </summary>
        private bool appendNewLine;

        /// <summary>
        /// Whether or not elements with empty values are written.
        /// </summary>
        private bool writeEmpty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FieldFormatter()
        {
            this.appendNewLine = false;
            this.writeEmpty = false;
        }

        /// <summary>
        /// Sets whether a new line follows each element.
        /// </summary>
        /// <param name="value">Whether or not to append a new line.</param>
        /// <returns>Always 0.</returns>
        public int SetAppendNewLine(bool value)
        {
            this.appendNewLine = value;
            return 0;
        }

        /// <summary>
        /// Sets the flag that decides whether elements with empty values are written.
        /// </summary>
        /// <param name="value">Whether elements with empty values are written.</param>
        /// <returns>Always 0.</returns>
        public int SetOmitEmpty(bool value)
        {
            this.writeEmpty = value;
            return 0;
        }

        /// <summary>
        /// Writes an int to the record, left padded with zeros to the given width.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <returns>Always 0.</returns>
        public int WriteInt(RecordBuffer buffer, int value, int width)
        {
            return this.WriteIntPadded(buffer, value, width, '0', 2);
        }

        /// <summary>
        /// Writes a string to the record, left padded with zeros to the given width.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <returns>Always 0.</returns>
        public int WriteFixedString(RecordBuffer buffer, string value, int width)
        {
            return this.WritePaddedString(buffer, value, width, '0', 2);
        }

        /// <summary>
        /// Writes a long to the record, left padded with zeros to the given width.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <returns>Always 0.</returns>
        public int WriteLong(RecordBuffer buffer, long value, int width)
        {
            TextBuilder text = new TextBuilder();
            text.AppendNumber(value);
            return this.WriteBuilder(buffer, text, width, '0', 2);
        }

        /// <summary>
        /// Writes an int to the record with padding.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <param name="padChar">Padding character.</param>
        /// <param name="padType">Padding type (1 = right, 2 = left, otherwise none).</param>
        /// <returns>Always 0.</returns>
        public int WriteIntPadded(RecordBuffer buffer, int value, int width, char padChar, int padType)
        {
            return this.WriteLongPadded(buffer, value, width, padChar, padType);
        }

        /// <summary>
        /// Writes a long to the record with padding.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <param name="padChar">Padding character.</param>
        /// <param name="padType">Padding type (1 = right, 2 = left, otherwise none).</param>
        /// <returns>Always 0.</returns>
        public int WriteLongPadded(RecordBuffer buffer, long value, int width, char padChar, int padType)
        {
            TextBuilder text = new TextBuilder();
            text.AppendNumber(value);
            return this.WritePaddedString(buffer, text.q(), width, padChar, padType);
        }

        /// <summary>
        /// Writes a string to the record, cut to the given width and padded as requested.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <param name="padChar">Padding character.</param>
        /// <param name="padType">Padding type (1 = right, 2 = left, otherwise none).</param>
        /// <returns>Always 0.</returns>
        public int WritePaddedString(RecordBuffer buffer, string value, int width, char padChar, int padType)
        {
            int length = this.GetStringLength(value);
            if (padType == 2)
            {
                for (int index = length; index < width; index++)
                {
                    buffer.AppendChar(padChar);
                }
            }
            for (int index = 0; index < width && index < length; index++)
            {
                buffer.AppendChar(value[index]);
            }
            if (padType == 1)
            {
                for (int index = length; index < width; index++)
                {
                    buffer.AppendChar(padChar);
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the builder's text to the record with padding.
        /// </summary>
        /// <param name="buffer">Record buffer.</param>
        /// <param name="value">The value.</param>
        /// <param name="width">Field width.</param>
        /// <param name="padChar">Padding character.</param>
        /// <param name="padType">Padding type (1 = right, 2 = left, otherwise none).</param>
        /// <returns>Always 0.</returns>
        public int WriteBuilder(RecordBuffer buffer, TextBuilder value, int width, char padChar, int padType)
        {
            return this.WritePaddedString(buffer, value.q(), width, padChar, padType);
        }

        /// <summary>
        /// Appends a string value as a tagged element.
        /// </summary>
        /// <param name="builder">Output being built.</param>
        /// <param name="name">Element name.</param>
        /// <param name="value">Element value.</param>
        /// <returns>Always 0.</returns>
        public int AppendElement(TextBuilder builder, string name, string value)
        {
            return this.AppendTaggedValue(builder, name, value, this.writeEmpty);
        }

        /// <summary>
        /// Appends an int value as a tagged element.
        /// </summary>
        /// <param name="builder">Output being built.</param>
        /// <param name="name">Element name.</param>
        /// <param name="value">Element value.</param>
        /// <returns>Always 0.</returns>
        public int p(TextBuilder builder, string name, string value) { return this.AppendElement(builder, name, value); }
        public int X(TextBuilder builder, string name, string value, bool force) { return this.AppendTaggedValue(builder, name, value, force); }
        public int GG(TextBuilder text) { return this.TrimQuotes(text); }
        public int WriteElement(TextBuilder builder, string name, string value) { return this.AppendElement(builder, name, value); }
        public int WriteElement(TextBuilder builder, string name, string value, bool force) { return this.AppendTaggedValue(builder, name, value, force); }
        public int WriteRequiredElement(TextBuilder builder, string name, string value, bool force) { return this.AppendTaggedValue(builder, name, value, force); }
        public int WriteElementWithAttributes(TextBuilder builder, string name, string value, bool force, string attributes) { return this.AppendTag(builder, name, value, force, attributes); }
        public int j(TextBuilder builder, string name, int value) { return this.AppendIntElement(builder, name, value); }
        public int y(RecordBuffer buffer, string value, int width) { return this.WriteFixedString(buffer, value, width); }
        public int hj(CardEntry card) { return this.GetNumberLength(card); }
        public int DetectCardType(CardEntry card) { return this.GetNumberLength(card); }
        public int Write(TextBuilder builder, string name, string value) { return this.AppendElement(builder, name, value); }
        public int SetValue(TextBuilder builder, string name, string value) { return this.AppendElement(builder, name, value); }
        public int WriteEscaped(TextBuilder builder, string name, string value, bool force) { return this.AppendTaggedValue(builder, name, System.Security.SecurityElement.Escape(value ?? ""), force); }
        public bool IsNumeric(string value) { return this.IsNumericString(value); }
        public bool IsInteger(string value) { return this.GetStringLength(value ?? "") > 0 && this.IsNumericString(value); }
        public string Unescape(string value) { return System.Net.WebUtility.HtmlDecode(value ?? ""); }
        public int Unescape(TextBuilder text) { return this.DecodeEntities(text); }
        public int AppendElement(TextBuilder builder, string name, string value, bool force) { return this.AppendTaggedValue(builder, name, value, force); }
        public int DecodeEntities(TextBuilder text) { return text.Set(System.Net.WebUtility.HtmlDecode(text.q())); }
        public int Gn(TextBuilder text) { return text.Trim(); }

        public int AppendIntElement(TextBuilder builder, string name, int value)
        {
            TextBuilder text = new TextBuilder();
            text.AppendNumber(value);
            return this.AppendTaggedValue(builder, name, text.q(), this.writeEmpty);
        }

        /// <summary>
        /// Appends a tagged element without attributes.
        /// </summary>
        /// <param name="builder">Output being built.</param>
        /// <param name="name">Element name.</param>
        /// <param name="value">Element value.</param>
        /// <param name="force">Whether to write the element even if the value is empty.</param>
        /// <returns>Always 0.</returns>
        public int AppendTaggedValue(TextBuilder builder, string name, string value, bool force)
        {
            return this.AppendTag(builder, name, value, force, "");
        }

        /// <summary>
        /// Appends a tagged element.
        /// </summary>
        /// <param name="builder">Output being built.</param>
        /// <param name="name">Element name.</param>
        /// <param name="value">Element value.</param>
        /// <param name="force">Whether to write the element even if the value is empty.</param>
        /// <param name="attributes">Element attributes.</param>
        /// <returns>Always 0.</returns>
        public int AppendTag(TextBuilder builder, string name, string value, bool force, string attributes)
        {
            int result = 0;
            if (!force && this.GetStringLength(value) == 0) return 0;
            builder.AppendChar('<');
            builder.e(name);
            if (this.GetStringLength(attributes) > 0)
            {
                builder.e(" ");
                builder.e(attributes);
            }
            builder.AppendChar('>');
            builder.e(value);
            builder.e("</");
            builder.e(name);
            builder.AppendChar('>');
            if (this.appendNewLine)
            {
                builder.AppendChar('\n');
            }
            return result;
        }

        /// <summary>
        /// Gets a number derived from the card's track data or card number.
        /// </summary>
        /// <param name="card">The <see cref="CardData"/> object.</param>
        /// <returns>The number, or 0 if it cannot be determined.</returns>
        protected internal int GetNumberLength(CardEntry card)
        {
            int result = 0;
            try
            {
                if (!card.IsKeyedEntry())
                {
                    CardNumberParser parser = new CardNumberParser();
                    parser.SetTrackData(card.GetTrackData());
                    parser.ParseTrack();
                    result = parser.GetCardType();
                }
                else
                {
                    result = CardNumberParser.GetBrand(card.GetAccountNumber());
                }
            }
            catch (EngineException)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Sets a property value without content validation.
        /// </summary>
        /// <param name="list">Property list.</param>
        /// <param name="index">Property index.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">Maximum allowed length.</param>
        /// <returns>Result of storing the value.</returns>
        public int SetProperty(CsvBuilder list, int index, string value, int maxLength)
        {
            return this.SetValidatedProperty(list, index, value, maxLength, 0);
        }


        /// <summary>
        /// Sets a property value after checking its index, length and content.
        /// </summary>
        /// <param name="list">Property list.</param>
        /// <param name="index">Property index.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">Maximum allowed length.</param>
        /// <param name="validation">Validation type (1 = alphanumeric, 2 = numeric, 3 = alpha, 4 = dollar amount).</param>
        /// <returns>Result of storing the value.</returns>
        public int SetValidatedProperty(CsvBuilder list, int index, string value, int maxLength, int validation)
        {
            if (index >= list.Count()) throw new EngineException(432, "Invalid Index (SetProp).");
            int length = this.GetStringLength(value);
            if (length == 0) return list.SetAt(index, "");
            if (length > maxLength)
            {
                TextBuilder message = new TextBuilder();
                message.Set("Maximum length for this property is ");
                message.AppendNumber(maxLength);
                throw new EngineException(501, message.q());
            }
            switch (validation)
            {
                case 0:
                break;
                case 1:
                if (!this.IsAlphanumeric(value)) throw new EngineException(502, "This property must be alphanumeric.");
                break;
                case 2:
                if (!this.IsNumericString(value)) throw new EngineException(502, "This property must be numeric. (Dollar amounts must be formatted without a period).");
                break;
                case 3:
                if (!this.IsAlphaOnly(value)) throw new EngineException(502, "This property must contain only alpha-characters.");
                break;
                case 4:
                if (!this.IsValidDollarAmount(value)) throw new EngineException(502, "This property must be formatted as a numeric dollar amount, including the decimal point.");
                break;
            }
            return list.SetAt(index, value);
        }

        /// <summary>
        /// Checks if the string contains only digits.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <returns>True if numeric.</returns>
        public bool IsNumericString(string value)
        {
            int length = this.GetStringLength(value);
            for (int index = 0; index < length; index++)
            {
                if (!this.IsDigitChar(value[index])) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if character is a number.
        /// </summary>
        /// <param name="value">Character to check.</param>
        /// <returns>True if digit.</returns>
        public bool IsDigitChar(char value)
        {
            return value >= '0' && !(value > '9');
        }

        /// <summary>
        /// Checks if character is a letter.
        /// </summary>
        /// <param name="value">Character to check.</param>
        /// <returns>True if letter.</returns>
        public bool IsAlphaChar(char value)
        {
            if (value >= 'a' && value <= 'z') return true;
            if (value >= 'A' && value <= 'Z') return true;
            return false;
        }

        /// <summary>
        /// Checks if the string is an alphanumeric.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <returns>True if alphanumeric.</returns>
        public bool IsAlphanumeric(string value)
        {
            int length = this.GetStringLength(value);
            for (int index = 0; index < length; index++)
            {
                if (!this.IsAlphanumericChar(value[index])) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if string is alphabetical.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <returns>True if alphabetical.</returns>
        public bool IsAlphaOnly(string value)
        {
            int length = this.GetStringLength(value);
            for (int index = 0; index < length; index++)
            {
                if (!this.IsAlphaChar(value[index])) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if char is alpha-numeric.
        /// </summary>
        /// <param name="value">Character to check.</param>
        /// <returns>True if character is alpha-numeric.</returns>
        public bool IsAlphanumericChar(char value)
        {
            if (value >= 'a' && value <= 'z') return true;
            if (value >= 'A' && value <= 'Z') return true;
            if (value >= '0' && value <= '9') return true;
            return false;
        }

        /// <summary>
        /// Checks the number, making sure the decimal is in the right place.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <returns>True if empty or a number with exactly two decimals.</returns>
        public bool IsValidDollarAmount(string value)
        {
            int length = this.GetStringLength(value);
            if (length == 0) return true;
            int decimalIndex = -1;
            for (int index = 0; index < length; index++)
            {
                char current = value[index];
                if (current == '.')
                {
                    if (decimalIndex != -1) return false;
                    decimalIndex = index;
                }
                else if (current < '0' || current > '9')
                {
                    return false;
                }
            }
            return decimalIndex == length - 3;
        }

        /// <summary>
        /// Remove double-quotes.
        /// </summary>
        /// <param name="text">Text to trim.</param>
        /// <returns>Result of the last removal, or 0.</returns>
        public int TrimQuotes(TextBuilder text)
        {
            int result = 0;
            if (text.Length() > 0 && text.CharAt(0) == '"')
            {
                text.RemoveStart(1);
            }
            if (text.Length() > 0 && text.CharAt(text.Length() - 1) == '"') return text.Truncate(text.Length() - 1);
            else return result;
        }

        /// <summary>
        /// Replaces the text with its encoded form.
        /// </summary>
        /// <param name="text">Text to encode.</param>
        /// <returns>Always 0.</returns>
        public int ApplyEncoding(TextBuilder text)
        {
            int result = 0;
            PayloadEncoder encoder = new PayloadEncoder(null, new object());
            encoder.SetInput(text.GetBytes());
            encoder.SetMode(3);
            encoder.ConvertInput();
            text.Set(encoder.GetOutput());
            return result;
        }

        /// <summary>
        /// Get string length.
        /// </summary>
        /// <param name="value">String to measure.</param>
        /// <returns>String length.</returns>
        protected internal int GetStringLength(string value)
        {
            return value.Length;
        }
    }
}
