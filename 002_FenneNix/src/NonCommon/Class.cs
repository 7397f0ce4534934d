
/*
 * Maps a class record to the NCClassID, FullName and TimeCreated/TimeModified columns. Each
 * override only forwards to the base so the mapping attributes can be attached.
 */
namespace FenneNix
{
    /// <summary>
    /// The display hint uses Id as the value and FullName as the text.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class Class : AOComplexSyncedEntity
    {

        [NCColumn(Name="NCClassID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCRecordInfoColumns(CreatedDate="TimeCreated",ModifiedDate="TimeModified")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name="FullName")]
        public override string FullName { get => base.FullName; set => base.FullName = value; }
    }
}
