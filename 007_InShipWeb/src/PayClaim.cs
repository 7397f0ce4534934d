/*
 * Keeps a claim's title, subtitle, three extra text buffers, two counters and three nested address
 * objects. The constructor runs Reset, so a new claim starts cleared. Clone copies every nested
 * object through its own Clone or a new TextBuffer.
 */
namespace MimeCore {
    using System;

    internal sealed class PayClaim : ICloneable {
        private int count;
        private int extra;
        private TextBuffer title = new TextBuffer();
        private TextBuffer subtitle = new TextBuffer();
        private TextBuffer bufferOne = new TextBuffer();
        private TextBuffer bufferTwo = new TextBuffer();
        private TextBuffer bufferThree = new TextBuffer();
        private AddressData address = new AddressData();
        private Address2 sender = new Address2();
        private Address2 labelSet = new Address2();
        public PayClaim() {
            // Reset is called here so the buffers and nested address objects go through the same
            // clearing path as a later reuse of the object.
            Reset();
        }        public void Reset() {
            title.Clear();
            subtitle.Clear();
            bufferOne.Clear();
            bufferTwo.Clear();
            bufferThree.Clear();
            count = 0;
            extra = 0;
            address.Clear();
            sender.ClearAll();
            labelSet.ClearAll();
        }        public Address2 GetLabelSet() {
            // Returns the live Address2 instance rather than a copy, so a caller's changes to it
            // land in this claim and last until the next Reset.
            return labelSet;
        }        public string GetTitle() {
            return title.GetValue();
        }        public string GetSubtitle() {
            return subtitle.GetValue();
        }        public int GetCount() {
            return count;
        }        public void SetTitle(string value) {
            title.SetValue(value);
        }        public void SetSubtitle(string value) {
            subtitle.SetValue(value);
        }        public void SetCount(int value) {
            count = value;
        }        public object Clone() {
            PayClaim copy = (PayClaim)MemberwiseClone();
            copy.title = new TextBuffer(title.q());
            copy.subtitle = new TextBuffer(subtitle.q());
            copy.bufferOne = new TextBuffer(bufferOne.q());
            copy.bufferTwo = new TextBuffer(bufferTwo.q());
            copy.bufferThree = new TextBuffer(bufferThree.q());
            // The nested address objects are cloned through their own Clone methods and cast back;
            // MemberwiseClone alone would leave both claims holding the same instances.
            copy.address = (AddressData)address.Clone();
            copy.sender = (Address2)sender.Clone();
            copy.labelSet = (Address2)labelSet.Clone();
            return copy;
        }
    }
}
