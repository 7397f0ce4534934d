/*
 * Reminder settings for an activity: an alarm flag, an optional date-time and a count of minutes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public interface IActivityReminder
    {
        bool IsAlarmed { get; set; }
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        DateTime? ReminderDateTime { get; set; }
        int ReminderMinutes { get; set; }
    }
}
