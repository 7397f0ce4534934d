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
            RecurrenceSettings = new ScheduleRecurrence(); // the edit form posts its fields (RecurrenceSettings.Frequency …)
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

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsAllDay { get; set; }

        /// <summary>The record a link from the activity opens: the related document, else the related name.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport, NCExcludeFromLayout]
        public RecordTypeEnum RelatedToTypeDisplay
        {
            get
            {
                if (RelatedToDocNo.HasValue && RelatedToDocType != RecordTypeEnum.None)
                    return RelatedToDocType;
                return RelatedToEntityRef != null && RelatedToEntityRef.Id != 0 ? RelatedToEntityType : RecordTypeEnum.None;
            }
        }

        /// <summary>Id of the record RelatedToTypeDisplay names.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport, NCExcludeFromLayout]
        public int? RelatedToIdDisplay
        {
            get
            {
                if (RelatedToDocNo.HasValue && RelatedToDocType != RecordTypeEnum.None)
                    return RelatedToDocNo;
                return RelatedToEntityRef == null ? (int?)null : RelatedToEntityRef.Id;
            }
        }

        /// <summary>The related document as its type and number ("Sales Order 1024").</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport]
        [Display(ResourceType = typeof(PropertyNames))]
        public string RelatedToTranTypeAndDocNo
        {
            get
            {
                if (!RelatedToDocNo.HasValue) return string.Empty;
                return ReflectionHelper.GetResourceString(RelatedToDocType.ToString(), typeof(EnumNames)) + " " + RelatedToDocNo.Value;
            }
        }

        /// <summary>The related name with its type ("Customer: Acme").</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport]
        public string RelatedToTypeAndEntityDisplay
        {
            get
            {
                if (RelatedToEntityRef == null || RelatedToEntityRef.Id == 0) return string.Empty;
                return ReflectionHelper.GetResourceString(RelatedToEntityType.ToString(), typeof(EnumNames)) + ": " + RelatedToEntityRef.Name;
            }
        }
    }
}
