/*
 * Describes one status result as an integer flag set, a level and five text fields. Four short
 * constructors chain into the six-argument one, which fills every field except label. The Is
 * methods and GetStatusCode each decode individual bits of flags.
 */
namespace MimeCore {
    using System;

    internal class StatusRecord : ICloneable {
        private int flags;
        private int level;
        private TextBuffer label = new TextBuffer();
        private TextBuffer detail = new TextBuffer();
        private TextBuffer code = new TextBuffer();
        private TextBuffer note = new TextBuffer();
        private TextBuffer reason = new TextBuffer();
        /// <summary>
        /// The parameterless constructor leaves all five buffers as created, label included; only
        /// the six-argument constructor and the setters put text into them.
        /// </summary>
        public StatusRecord() {
            flags = 0;
            level = 0;
        }        public StatusRecord(int flags, string detail, string note) : this(flags, 0, detail, "", note, "") {
        }        public StatusRecord(int flags, string detail) : this(flags, 0, detail, "", "", "") {
        }        public StatusRecord(int flags, int level, string detail) : this(flags, level, detail, "", "", "") {
        }        public StatusRecord(string reason, string code) : this(0, 0, "", reason, "", code) {
        }        public StatusRecord(int flags, int level, string detail, string reason, string note, string code) {
            // Argument order is flags, level, detail, reason, note, code. The shorter overloads
            // fill the gaps with 0 and empty strings, and the two-string overload puts its first
            // argument into reason and its second into code.
            this.flags = flags;
            this.level = level;
            this.detail.SetValue(detail);
            this.reason.SetValue(reason);
            this.note.SetValue(note);
            this.code.SetValue(code);
        }        public string GetLabel() {
            return label.GetValue();
        }        public string GetDetail() {
            return detail.GetValue();
        }        public int GetStatusCode() {
            // Bit 0x40 is checked first, so it wins when both bits are set: flags 0xC0 gives 1,
            // flags 0x80 alone gives 2, and a value with neither bit gives 0 whatever other bits
            // are set.
            if ((flags & 0x40) != 0) {
                return 1;
            } else if ((flags & 0x80) != 0) {
                return 2;
            } else return 0;
        }        public string GetCode() {
            return code.GetValue();
        }        public string GetNote() {
            return note.GetValue();
        }        public bool IsFlagOne() {
            // Each Is method tests one bit of flags on its own; for flags 0x105, IsFlagOne,
            // IsFlagFour and IsFlag256 are true while IsFlagTwo and IsFlagEight are false.
            return ((flags & 1) != 0);
        }        public bool IsFlagTwo() {
            return ((flags & 2) != 0);
        }        public bool IsFlagFour() {
            return ((flags & 4) != 0);
        }        public bool IsFlagEight() {
            return ((flags & 8) != 0);
        }        public bool IsFlag256() {
            return ((flags & 0x100) != 0);
        }        public string GetReason() {
            return reason.GetValue();
        }        public int GetFlags() {
            return flags;
        }        public int GetLevel() {
            return level;
        }        public void SetLabel(string value) {
            label.SetValue(value);
        }        public void SetDetail(string value) {
            detail.SetValue(value);
        }        public void SetCode(string value) {
            code.SetValue(value);
        }        public void SetNote(string value) {
            note.SetValue(value);
        }        public void SetReason(string value) {
            reason.SetValue(value);
        }        public void SetFlags(int value) {
            flags = value;
        }        public void SetLevel(int value) {
            level = value;
        }        public object Clone() {
            // MemberwiseClone copies flags and level by value; the five buffers are then rebuilt,
            // so text set on the copy does not reach this record.
            StatusRecord copy = (StatusRecord)MemberwiseClone();
            copy.label = new TextBuffer(label.q());
            copy.detail = new TextBuffer(detail.q());
            copy.code = new TextBuffer(code.q());
            copy.note = new TextBuffer(note.q());
            copy.reason = new TextBuffer(reason.q());
            return copy;
        }
    }
}
