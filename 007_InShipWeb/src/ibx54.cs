namespace MimeCore {
    using System;

    internal class AddressRecord : ICloneable {
        private TextBuffer line1 = new TextBuffer();
        private TextBuffer line2 = new TextBuffer();
        private TextBuffer line3 = new TextBuffer();
        private TextBuffer city = new TextBuffer();
        private TextBuffer county = new TextBuffer();
        private TextBuffer postcode = new TextBuffer();
        private TextBuffer country = new TextBuffer();
        private TextBuffer reference = new TextBuffer();
        private TextBuffer notes = new TextBuffer();
        private TextBuffer code = new TextBuffer();
        private TextBuffer label = new TextBuffer();
        public AddressRecord() {
        }        public string GetLine1() {
            return line1.GetValue();
        }        public string GetLine2() {
            return line2.GetValue();
        }        public string GetLine3() {
            return line3.GetValue();
        }        public string GetCity() {
            return city.GetValue();
        }        public string GetCounty() {
            return county.GetValue();
        }        public string GetPostcode() {
            return postcode.GetValue();
        }        public string GetCountry() {
            return country.GetValue();
        }        public string GetReference() {
            return reference.GetValue();
        }        public string GetNotes() {
            return notes.GetValue();
        }        public string GetCode() {
            return code.GetValue();
        }        public string GetLabel() {
            return label.GetValue();
        }        public void SetLine1(string value) {
            line1.SetValue(value);
        }        public void SetLine2(string value) {
            line2.SetValue(value);
        }        public void SetLine3(string value) {
            line3.SetValue(value);
        }        public void SetCity(string value) {
            city.SetValue(value);
        }        public void SetCounty(string value) {
            county.SetValue(value);
        }        public void SetPostcode(string value) {
            postcode.SetValue(value);
        }        public void SetCountry(string value) {
            country.SetValue(value);
        }        public void SetReference(string value) {
            reference.SetValue(value);
        }        public void SetNotes(string value) {
            notes.SetValue(value);
        }        public void SetCode(string value) {
            code.SetValue(value);
        }        public void SetLabel(string value) {
            label.SetValue(value);
        }        public object Clone() {
            AddressRecord copy = (AddressRecord)MemberwiseClone();
            copy.line1 = CopyBuffer(line1);
            copy.line2 = CopyBuffer(line2);
            copy.line3 = CopyBuffer(line3);
            copy.city = CopyBuffer(city);
            copy.county = CopyBuffer(county);
            copy.postcode = CopyBuffer(postcode);
            copy.country = CopyBuffer(country);
            copy.reference = CopyBuffer(reference);
            copy.notes = CopyBuffer(notes);
            copy.code = CopyBuffer(code);
            copy.label = CopyBuffer(label);
            return copy;
        }

        private static TextBuffer CopyBuffer(TextBuffer source) {
            TextBuffer buffer = new TextBuffer();
            buffer.SetValue(source.GetValue());
            return buffer;
        }
    }
}
