/*
 * Holds a title, body and footer in TextBuffers plus three integer counters, with Reset to clear
 * them, IsEmpty to test them and Duplicate to copy them.
 */
namespace MimeCore {
    internal class NoteRecord {
        private int count;
        private int offset;
        private int priority;
        private TextBuffer title = new TextBuffer();
        private TextBuffer body = new TextBuffer();
        private TextBuffer footer = new TextBuffer();
        public NoteRecord() {
        }        public void Reset() {
            // Clears the same six fields that IsEmpty checks; the buffers keep their identity and
            // are emptied in place rather than replaced.
            title.Clear();
            body.Clear();
            footer.Clear();
            count = 0;
            offset = 0;
            priority = 0;
        }        public string GetTitle() {
            return title.GetValue();
        }        public string GetBody() {
            return body.GetValue();
        }        public string GetFooter() {
            return footer.GetValue();
        }        public int GetPriority() {
            return priority;
        }        public int GetCount() {
            return count;
        }        public int GetOffset() {
            return offset;
        }        public bool IsEmpty() {
            // True only when all three buffers have Length 0 and count, offset and priority are
            // all 0; for example, a note with empty text but priority 2 is not empty.
            return ((((((title.Length() == 0) && (body.Length() == 0)) && (footer.Length() == 0)) && (priority == 0)) && (count == 0)) && (
                    offset == 0));
        }        public void SetTitle(string value) {
            title.SetValue(value);
        }        public void SetBody(string value) {
            body.SetValue(value);
        }        public void SetFooter(string value) {
            footer.SetValue(value);
        }        public void SetPriority(int value) {
            priority = value;
        }        public void SetCount(int value) {
            count = value;
        }        public void SetOffset(int value) {
            offset = value;
        }        public object Duplicate() {
            // Works like Clone in the sibling classes, though this class does not implement
            // ICloneable: the integers come over with MemberwiseClone, and the three buffers are
            // rebuilt so the copy's text can change on its own.
            NoteRecord copy = (NoteRecord)MemberwiseClone();
            copy.title = new TextBuffer(title.q());
            copy.body = new TextBuffer(body.q());
            copy.footer = new TextBuffer(footer.q());
            return copy;
        }
    }
}
