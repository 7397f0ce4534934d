/*
 * Maps vendor types onto the VendorType table: the id goes to NCVendorTypeID, the audit times to
 * TimeCreated and TimeModified, and FullName to its own column.
 */
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class VendorType : AOComplexSyncedEntity
    {

        [NCColumn(Name = "NCVendorTypeID")]
        public override int Id { get { return base.Id; } set { base.Id = value; } }


        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo { get { return base.RecordInfo; } set { base.RecordInfo = value; } }

        /// <summary>
        /// SubLevel is kept out of both loading and saving, so it has no column here.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public override int SubLevel { get => base.SubLevel; set => base.SubLevel = value; }

        [NCColumn(Name = "FullName")]
        public override string FullName { get => base.FullName; set => base.FullName = value; }

    }

    public class VendorTypeService : DataServiceAttributes<VendorType>
    {
        public VendorTypeService(SessionInfo session) : base(session, "VendorType", "NCVendorTypeID", RecordTypeEnum.VendorType){}
    }

}
