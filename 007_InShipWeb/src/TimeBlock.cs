/*
 * Holds start, end and label text for one time range, and is the element type that WorkSchedule
 * casts its effective, exceptional and rest hour entries to.
 */
namespace MimeCore {
    using System;

    internal sealed class TimeBlock : ICloneable {
        private TextBuffer start = new TextBuffer();
        private TextBuffer end = new TextBuffer();
        private TextBuffer label = new TextBuffer();
        public TimeBlock() {
        }        public string GetStart() {
            return start.GetValue();
        }        public string GetEnd() {
            return end.GetValue();
        }        public string GetLabel() {
            return label.GetValue();
        }        public void SetStart(string value) {
            start.SetValue(value);
        }        public void SetEnd(string value) {
            end.SetValue(value);
        }        public void SetLabel(string value) {
            label.SetValue(value);
        }        public int CompareText(string first, string second) {
            return first.Equals(second) ? 0 : -1;
        }        public object Clone() {
            // Clone builds a fresh object and copies the three values through the public getters
            // and setters, so the copy never shares a buffer with the original.
            TimeBlock copy = new TimeBlock();
            copy.SetStart(GetStart());
            copy.SetEnd(GetEnd());
            copy.SetLabel(GetLabel());
            return copy;
        }
    }
}
