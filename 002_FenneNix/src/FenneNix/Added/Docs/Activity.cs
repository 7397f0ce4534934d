using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// A row of table Activity of any kind (task, event, log), as ActivityService loads and saves it: the
    /// common ActivityBase fields plus reminder, end time, the invitees' copies (InviteeMasterId) and the
    /// recurring copies (RecurrenceMasterId, settings kept as JSON).
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Subject", RequiresIdForUpdate = true)]
    public class Activity : ActivityBase
    {
        public Activity()
        {
            Invitees = new List<Invitee>();
        }

        public Activity(ActivityTypeEnum type) : this()
        {
            BaseType = type;
        }

        [NCExcludeFromImport]
        public bool IsAlarmed { get; set; }

        [NCExcludeFromImport]
        public DateTime? ReminderDateTime { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("EndDateTime")]
        public DateTime? EndDate { get; set; }

        [NCExcludeFromImport]
        public bool IsRecurring { get; set; }

        /// <summary>The recurrence as stored; RecurrenceSettings is its object form.</summary>
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        public string RecurrenceSettingsJson { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport]
        public ScheduleRecurrence RecurrenceSettings { get; set; }

        /// <summary>Id of the activity this one repeats; null on the master.</summary>
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        public int? RecurrenceMasterId { get; set; }

        /// <summary>Id of the activity this one is an invitee's copy of; null on the master.</summary>
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        public int? InviteeMasterId { get; set; }

        /// <summary>The alert that created the activity.</summary>
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [NCJoinField(TableName = "Alert", ForeignKey = "AlertId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef AlertRef { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport]
        public List<Invitee> Invitees { get; set; }
    }
}
