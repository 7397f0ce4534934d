/*
 * Defines the Task record, an ActivityBase whose reminder is kept as a number of minutes before
 * DueDate, with the alarm flag and reminder time derived from that number. TaskService stores
 * tasks in the same Activity table under RecordTypeEnum.Task. It routes saving, date conversion
 * and import preparation through ActivityBaseHelper.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Subject", RequiresIdForUpdate = true)]
    public class Task : ActivityBase, IActivityReminder
    {
        /// <summary>
        /// Code in FenneNix that writes Task.Factory binds to this class, so this property forwards
        /// to the library's factory.
        /// </summary>
        public static System.Threading.Tasks.TaskFactory Factory { get { return System.Threading.Tasks.Task.Factory; } } // Task.Factory.StartNew in namespace FenneNix
        public Task()
            : base()
        {
            this.BaseType = ActivityTypeEnum.Task;
            this.Priority = PriorityEnum.Normal;
        }


        // Reminder properties. 
        [NCExcludeFromImport]
        public bool IsAlarmed { get; set; }

        [NCExcludeFromImport]
        public DateTime? ReminderDateTime
        {
            get
            {
                // Zero minutes means no reminder. Otherwise the reminder is DueDate minus the
                // minutes, so a 10:00 due date with 30 minutes gives 09:30.
                if (ReminderMinutes == 0)
                    return null;
                return DueDate.AddMinutes(-ReminderMinutes);
            }

            set
            {
                if (value == null)
                {
                    ReminderMinutes = 0;
                    return;
                }

                // Depends on DueDate already being set. A reminder at 09:30 for a 10:00 due date
                // stores 30, and a reminder after the due date gives a negative count.
                TimeSpan ts = DueDate - value.Value;
                ReminderMinutes = Convert.ToInt32(ts.TotalMinutes);
            }
        }

        private int _reminderMinutes;
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Range(0, 20160, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public int ReminderMinutes
        {
            get
            {
                return _reminderMinutes;
            }
            set
            {
                _reminderMinutes = value;
                // Setting the minutes also sets the alarm flag, so zero or a negative value turns
                // it off. Validation caps the value at 20160, that is 14 days.
                IsAlarmed = value > 0;
            }
        }

        public PriorityEnum Priority { get; set; }  
    }

    public class TaskService: DataServiceAttributes<Task>
    {
        

        public TaskService(SessionInfo session) 
            : base(session, "Activity", "Id", RecordTypeEnum.Task)
        {
        }

        public override Task Save(Task data) 
        {
            // Helper preparation runs before the base save, as in ActivityService.Save, but
            // without the past-event close.
            ActivityBaseHelper.PreparForSave(data, this);
            return base.Save(data);
        }

        internal override void ApplyDataConversion(object data)
        {
            if (IgnoreDataConversion) return;
            // The dynamic cast makes the helper overload be chosen for the runtime type of data.
            ActivityBaseHelper.ConvertDatesToDisplay((dynamic)data, AppSession);
        }

        /// <summary>
        /// For calling from UpdateFromX multiselects 
        /// </summary>
        /// <param name="data"></param>
        public override void PrepareDataBeforeSaveOnImport(Task data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            ActivityBaseHelper.PrepareDataBeforeSaveOnImport(data, AppSession);
        }

        public override void PrepareDataBeforeImport(Task data)
        {
            // just apply settings from company prefs, no other initializations 
            ActivityBaseHelper.ApplyRules(data, AppSession);
        }
    }
}
