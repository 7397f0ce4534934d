/*
 * Holds eleven text fields of one address-style record, each in its own TextBuffer, and exposes
 * them through matching Get and Set pairs that read and write those buffers. Clone gives a copy
 * whose buffers are new objects, so editing the copy through its setters leaves the original
 * untouched.
 */
namespace MimeCore {
    using System;

    internal class AddressRecord : ICloneable {
        /// <summary>
        /// Every field starts as a fresh TextBuffer at construction, so the getters below can be
        /// called on a new record without a null check; the constructor adds nothing further.
        /// </summary>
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
            // Getters return whatever the buffer's GetValue yields, and setters pass the value
            // straight to SetValue with no trimming, validation or length check at this level; the
            // same pattern holds for all eleven fields.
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
            // MemberwiseClone copies the object shell first, which would leave the copy pointing
            // at this record's eleven TextBuffer objects; the lines that follow replace every one
            // of them.
            AddressRecord copy = (AddressRecord)MemberwiseClone();
            // Each replacement is a new TextBuffer built from the source buffer's q() result, so a
            // later SetLine1 on the copy writes into its own buffer rather than a shared one. A
            // field added to the class needs a matching line here, or it stays shared between
            // original and copy.
            copy.line1 = new TextBuffer(line1.q());
            copy.line2 = new TextBuffer(line2.q());
            copy.line3 = new TextBuffer(line3.q());
            copy.city = new TextBuffer(city.q());
            copy.county = new TextBuffer(county.q());
            copy.postcode = new TextBuffer(postcode.q());
            copy.country = new TextBuffer(country.q());
            copy.reference = new TextBuffer(reference.q());
            copy.notes = new TextBuffer(notes.q());
            copy.code = new TextBuffer(code.q());
            copy.label = new TextBuffer(label.q());
            return copy;
        }
    }
}
