using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix.Synchronization
{
    public class SyncQueue: IAORecord
    {

        public SyncQueue()
        {
            RecordInfo = new RecordInfoDetail();
            RecordInfo.CreatedDate = DateTime.UtcNow;
             
        }

        [NCColumn("SyncQID")]
        public int Id { get; set; }

        [NCColumn("TxnTypeID")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public RecordTypeEnum  RecordType { get; set; } 


        [NCColumn("UniqueID")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public int UniqueId { get; set; }
        
        [NCColumn("ForDelete")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public bool IsForDelete { get; set; }

        [NCColumn("EntityText")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string  RecordText { get; set; }

        [NCColumn("QBType")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string ExternalType { get; set; }

        [NCColumn("ListID")]
        public string  ExternalId { get; set; }

        [NCExcludeFromLayout]
        public int? SyncQJobId { get; set; }
         
        
        [NCRecordInfoColumns(CreatedDate = "SyncDateTime")]
        public RecordInfoDetail RecordInfo { get; set; }

    
    }
}
