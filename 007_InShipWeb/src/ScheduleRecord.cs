/*
 * Holds one schedule or location entry as twenty-six text fields, each a TextBuffer, plus a
 * PostalAddress2 kept in AuxLog. The fields are internal, so code in the same assembly can reach
 * the buffers directly as well as through the Get and Set wrappers. Those wrappers pass values
 * straight through to GetValue and SetValue. The constructor calls ResetAll, so a new record and a
 * reset one start from the same cleared state.
 */
namespace MimeCore {
    using System;

    internal sealed class ScheduleRecord : ICloneable {
        /// <summary>
        /// Each buffer is created once here and no method in this class replaces it; ResetAll and
        /// the setters change its contents in place, so a reference taken from one of these fields
        /// stays tied to this record.
        /// </summary>
        internal TextBuffer RecordId = new TextBuffer();
        internal TextBuffer SourceName = new TextBuffer();
        internal TextBuffer Region = new TextBuffer();
        internal TextBuffer District = new TextBuffer();
        internal TextBuffer Town = new TextBuffer();
        internal TextBuffer Postcode = new TextBuffer();
        internal TextBuffer Street = new TextBuffer();
        internal TextBuffer County = new TextBuffer();
        internal TextBuffer Phone = new TextBuffer();
        internal TextBuffer Mobile = new TextBuffer();
        internal TextBuffer Email = new TextBuffer();

        internal TextBuffer Fax = new TextBuffer();
        internal TextBuffer Website = new TextBuffer();
        internal TextBuffer Notes = new TextBuffer();
        internal TextBuffer Reference = new TextBuffer();
        internal TextBuffer Status = new TextBuffer();
        internal TextBuffer StartDate = new TextBuffer();
        internal TextBuffer EndDate = new TextBuffer();
        internal TextBuffer Amount = new TextBuffer();
        internal TextBuffer TaxCode = new TextBuffer();
        internal TextBuffer Unit = new TextBuffer();
        internal TextBuffer Rate = new TextBuffer();
        internal TextBuffer Category = new TextBuffer();
        internal TextBuffer Group = new TextBuffer();
        internal TextBuffer Tier = new TextBuffer();
        internal TextBuffer Comment = new TextBuffer();
        /// <summary>
        /// Apart from the clear in ResetAll, this class writes AuxLog only through the SetAux
        /// methods below, and no getter here reads it back.
        /// </summary>
        internal PostalAddress2 AuxLog = new PostalAddress2();

        public ScheduleRecord() {
            ResetAll();
        }        public void ResetAll() {
            RecordId.Clear();
            // AuxLog is emptied by PostalAddress2's own Clear, following that class's rules rather
            // than field by field here.
            AuxLog.Clear();
            SourceName.Clear();
            Region.Clear();
            District.Clear();
            Town.Clear();
            Postcode.Clear();
            Street.Clear();
            County.Clear();
            Phone.Clear();
            Mobile.Clear();
            Email.Clear();
            Fax.Clear();
            Website.Clear();
            Notes.Clear();
            Reference.Clear();
            Status.Clear();
            StartDate.Clear();
            EndDate.Clear();
            Amount.Clear();
            TaxCode.Clear();
            Unit.Clear();
            Rate.Clear();
            Category.Clear();
            Group.Clear();
            Tier.Clear();
            Comment.Clear();
        }        public string GetRecordId() {
            // Getters make no state checks and read the buffer as it stands, so before any setter
            // runs they return the cleared value left by ResetAll.
            return RecordId.GetValue();
        }        public string GetSourceName() {
            return SourceName.GetValue();
        }        public string GetRegion() {
            return Region.GetValue();
        }        public string GetDistrict() {
            return District.GetValue();
        }        public string GetTown() {
            return Town.GetValue();
        }        public string GetStreet() {
            return Street.GetValue();
        }        public string GetPostcode() {
            return Postcode.GetValue();
        }        public string GetPhone() {
            return Phone.GetValue();
        }        public string GetMobile() {
            return Mobile.GetValue();
        }        public string GetEmail() {
            return Email.GetValue();
        }        public string GetFax() {
            return Fax.GetValue();
        }        public string GetWebsite() {
            return Website.GetValue();
        }        public string GetNotes() {
            return Notes.GetValue();
        }        public string GetReference() {
            return Reference.GetValue();
        }        public string GetStatus() {
            return Status.GetValue();
        }        public string GetStartDate() {
            return StartDate.GetValue();
        }        public string GetEndDate() {
            return EndDate.GetValue();
        }        public string GetAmount() {
            return Amount.GetValue();
        }        public string GetTaxCode() {
            return TaxCode.GetValue();
        }        public string GetUnit() {
            return Unit.GetValue();
        }        public string GetRate() {
            return Rate.GetValue();
        }        public string GetCategory() {
            return Category.GetValue();
        }        public string GetCategoryCopy() {
            // Reads the same Category buffer as GetCategory, so the two always return the same
            // text.
            return Category.GetValue();
        }        public string GetTier() {
            return Tier.GetValue();
        }        public string GetComment() {
            return Comment.GetValue();
        }        public void SetAuxCode(string value) {
            // The SetAux methods store into PostalAddress2 slots whose names differ from the
            // method names: code goes to the street slot, total to unit, kind to city, label to
            // province, number to country and flag to postal code. Code that reads AuxLog back
            // must use the slot names, not the SetAux names.
            AuxLog.SetStreet(value);
        }        public void SetAuxTotal(string value) {
            AuxLog.SetUnit(value);
        }        public void SetAuxKind(string value) {
            AuxLog.SetCity(value);
        }        public void SetAuxLabel(string value) {
            AuxLog.SetProvince(value);
        }        public void SetAuxNumber(string value) {
            AuxLog.SetCountry(value);
        }        public void SetAuxFlag(string value) {
            AuxLog.SetPostalCode(value);
        }        public void SetRecordId(string value) {
            // Setters write into the existing buffer in place without validating the string;
            // whatever SetValue keeps is what the matching getter returns.
            RecordId.SetValue(value);
        }        public void SetSourceName(string value) {
            SourceName.SetValue(value);
        }        public void SetRegion(string value) {
            Region.SetValue(value);
        }        public void SetDistrict(string value) {
            District.SetValue(value);
        }        public void SetTown(string value) {
            Town.SetValue(value);
        }        public void SetPostcode(string value) {
            Postcode.SetValue(value);
        }        public void SetStreet(string value) {
            Street.SetValue(value);
        }        public void SetCounty(string value) {
            // County and Group have setters but no getter in this class, so their values can be
            // read only through the internal fields.
            County.SetValue(value);
        }        public void SetPhone(string value) {
            Phone.SetValue(value);
        }        public void SetMobile(string value) {
            Mobile.SetValue(value);
        }        public void SetEmail(string value) {
            Email.SetValue(value);
        }        public void SetFax(string value) {
            Fax.SetValue(value);
        }        public void SetWebsite(string value) {
            Website.SetValue(value);
        }        public void SetNotes(string value) {
            Notes.SetValue(value);
        }        public void SetReference(string value) {
            Reference.SetValue(value);
        }        public void SetStatus(string value) {
            Status.SetValue(value);
        }        public void SetStartDate(string value) {
            StartDate.SetValue(value);
        }        public void SetEndDate(string value) {
            EndDate.SetValue(value);
        }        public void SetAmount(string value) {
            Amount.SetValue(value);
        }        public void SetTaxCode(string value) {
            TaxCode.SetValue(value);
        }        public void SetUnit(string value) {
            Unit.SetValue(value);
        }        public void SetRate(string value) {
            Rate.SetValue(value);
        }        public void SetCategory(string value) {
            Category.SetValue(value);
        }        public void SetGroup(string value) {
            Group.SetValue(value);
        }        public void SetTier(string value) {
            Tier.SetValue(value);
        }        public void SetComment(string value) {
            Comment.SetValue(value);
        }        public object Clone() {
            return MemberwiseClone();
        }
    }
}
