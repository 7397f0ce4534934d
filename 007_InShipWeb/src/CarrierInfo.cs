/*
 * Stores seven integer settings and two text fields for one carrier entry, with plain getters and
 * setters and a Clone that copies the integers and gives the copy its own label and notes buffers.
 */
namespace MimeCore {
    using System;

    internal class CarrierInfo : ICloneable {
        private int rank;
        private int seqNumber;
        private int depth;
        private int scale;
        private int priority;
        private int offset;
        private int category;
        private TextBuffer label = new TextBuffer();
        private TextBuffer notes = new TextBuffer();
        /// <summary>
        /// All integers start at zero except scale, which starts at 1, so GetScale on a fresh
        /// object returns 1, not 0.
        /// </summary>
        public CarrierInfo() {
            rank = 0;
            seqNumber = 0;
            priority = 0;
            offset = 0;
            depth = 0;
            scale = 1;
            category = 0;
        }        public string GetNotes() {
            return notes.GetValue();
        }        public int GetRank() {
            return rank;
        }        public int GetSeqNumber() {
            return seqNumber;
        }        public int GetPriority() {
            return priority;
        }        public int GetOffset() {
            return offset;
        }        public int GetScale() {
            return scale;
        }        public int GetDepth() {
            return depth;
        }        public string GetLabel() {
            return label.GetValue();
        }        public int GetCategory() {
            return category;
        }        public void SetNotes(string value) {
            notes.SetValue(value);
        }        public void SetRank(int value) {
            rank = value;
        }        public void SetSeqNumber(int value) {
            seqNumber = value;
        }        public void SetPriority(int value) {
            priority = value;
        }        public void SetOffset(int value) {
            offset = value;
        }        public void SetScale(int value) {
            scale = value;
        }        public void SetDepth(int value) {
            depth = value;
        }        public void SetLabel(string value) {
            label.SetValue(value);
        }        public void SetCategory(int value) {
            category = value;
        }        public int CompareText(string first, string second) {
            // Returns 0 when the strings are equal by String.Equals and -1 otherwise, never a
            // positive value, so it signals equality only and cannot order values; a null first
            // argument throws NullReferenceException.
            return first.Equals(second) ? 0 : -1;
        }        public object Clone() {
            // MemberwiseClone carries the seven integers over by value; only the two TextBuffer
            // references need replacing, so that the copy's label and notes are separate objects.
            CarrierInfo copy = (CarrierInfo)MemberwiseClone();
            copy.label = new TextBuffer(label.q());
            copy.notes = new TextBuffer(notes.q());
            return copy;
        }
    }
}
