/*
 * Models a calendar event activity whose reminder is stored only as a minute offset before
 * DueDate, with the absolute reminder time derived from it on demand. ReminderMinutes is the
 * single backing state: setting it also updates IsAlarmed, and ReminderDateTime reads and writes
 * through it relative to DueDate. DueDate should therefore be set before ReminderDateTime is
 * assigned, or the stored offset will be measured from the wrong time.
 */
namespace FenneNix
{
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Subject", RequiresIdForUpdate = true)]
    public class Event : ActivityBase,IActivityReminder
    {
        private int _reminderMinutes;

        public Event()
        {
            BaseType = ActivityTypeEnum.Event;
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn("DueDateTime")]
        public override DateTime DueDate { get => base.DueDate; set => base.DueDate = value; }

        #region Database Fields - NonModifiable

        [NCExcludeFromImport]
        public bool IsAlarmed { get; set; }

        [NCExcludeFromImport]
        public DateTime? ReminderDateTime
        {
            get
            {
                // A zero offset means no reminder, so no time is produced.
                if (ReminderMinutes == 0)
                    return null;

                // The offset is subtracted from the due time, e.g. a due time of 10:00 with 15
                // minutes gives 09:45.
                return DueDate.AddMinutes(-ReminderMinutes);
            }
            set
            {
                if (value == null)
                    ReminderMinutes = 0;
                else
                {
                    // A due time of 10:00 and a reminder of 09:30 give a 30-minute difference,
                    // stored as 30; a reminder later than DueDate yields a negative offset.
                    var diff = DueDate - value.Value;
                    // Convert.ToInt32 rounds fractional minutes to the nearest whole number
                    // instead of truncating.
                    ReminderMinutes = Convert.ToInt32(diff.TotalMinutes);
                }
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, 20160, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public int ReminderMinutes
        {
            get => _reminderMinutes;
            set
            {
                _reminderMinutes = value;
                // IsAlarmed follows the offset, so zero or negative minutes clear it and any
                // positive value sets it.
                IsAlarmed = value > 0;
            }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsAllDay { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn("EndDateTime")]
        public DateTime? EndDate { get; set; }
        #endregion

        #region Referenced Table Actual Fields

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport]
        [JsonIgnore]
        [NCJoinField(TableName="ActivityStatus",ForeignKey="StatusId",
            PrimaryKey="Id",Type=JoinTypeEnum.Left,PrimaryName="Name")]
        public override EntityRef StatusRef { get => base.StatusRef; set => base.StatusRef = value; }
        #endregion
    }
}
