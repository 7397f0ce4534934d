using System;
using System.Collections.Generic;

namespace FenneNix.Synchronization
{
    /// <summary>A run of the accounting synchronisation (table SyncJob): the queue entries and the
    /// QBXML steps it takes are its details.</summary>
    public class SyncJob : IAORecord
    {
        public SyncJob()
        {
            Details = new List<SyncJobDetail>();
        }

        public int Id { get; set; }
        public DateTime Date { get; set; }
        /// <summary>The first synchronisation of the company (nothing synced before).</summary>
        public bool IsInitialSync { get; set; }
        public DateTime? CreateRequestsStartDateTime { get; set; }
        public bool IsFinished { get; set; }
        /// <summary>How many errors the run met (shown in the sync job list, as ImportJob.Errors).</summary>
        public int Errors { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public List<SyncJobDetail> Details { get; set; }
    }

    /// <summary>A step of a sync job (table SyncJobDetail): a queued record (SyncQueueId) or a QBXML
    /// request group (EntityRunOrder).</summary>
    public class SyncJobDetail : IAORecord
    {
        public int Id { get; set; }
        public int SyncJobId { get; set; }
        public int? SyncQueueId { get; set; }
        public int? EntityRunOrder { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}

namespace FenneNix
{
    /// <summary>An error a sync job step met, as listed to the user (record type SyncJobError).</summary>
    public class SyncJobError : IAORecord
    {
        public int Id { get; set; }
        public int SyncJobId { get; set; }
        public int? SyncQueueId { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
