using System;

namespace FenneNix.Synchronization
{


    public class SyncObject : IAORecord
    {
        [NCColumn("RunOrder")]
        public int Id { get; set; }
        [NCColumn("DisplayText")]
        public string Name { get; set; }
        [NCColumn("RequestTag")]
        [NCExcludeFromLayout]
        public string SyncName { get; set; }

        [NCColumn("LastUpdate")]
        public DateTime LastSyncDateTime { get; set; }

        [NCColumn("TranTypeId")]
        public RecordTypeEnum RecordType { get; set; }

        [NCColumn("Active")]
        public bool IsActive { get; set; } 

        public string ListKey { get; set; }
     
    }


    public class SyncObjectDetail : IAORecord
    {
        [NCColumn("QBXMLTagID")]
        public int Id { get; set; }
         

        [NCJoinField(TableName = "QBXMLTag", ForeignKey = "RunOrder", 
            PrimaryKey = "RunOrder", PrimaryName ="DisplayText", 
            Type =  JoinTypeEnum.Inner, RecordType = RecordTypeEnum.SyncObject)]
        public EntityRef SyncObjectRef { get; set; }

        public int FieldOrder { get; set; }
        public string XMLTag { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
        public string DefaultValue { get; set; }
        public string ExceptionSQL { get; set; }
         


    }

    public class SyncObjectService : DataServiceAttributes<SyncObject>
    {
        public SyncObjectService(SessionInfo session)
                                            : base(session, "QBXMLInfo", "RunOrder", RecordTypeEnum.SyncObject, true)
        {
            
        }
    }

    public class SyncObjectDetailService : DataServiceAttributes<SyncObjectDetail>
    {
        public SyncObjectDetailService(SessionInfo session)
                                            : base(session, "QBXMLTag", "QBXMLTagID", RecordTypeEnum.SyncObjecDetail, true)
        {
        }
    }


}
