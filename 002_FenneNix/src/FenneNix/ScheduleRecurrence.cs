/*
 * Computes the future occurrence dates of a recurring schedule built from daily, weekly, monthly
 * or yearly rules. GetRecurringDates stores the current date in a field and then dispatches on
 * FrequencyType. Each generator starts from the later of that date and StartDate, runs up to
 * EndDate, and skips the starting day, week, month or year. OptionFrequency selects a sub-rule
 * whose meaning depends on FrequencyType, which is why the constants reuse the values 0 and 1.
 * Some generators repair an invalid Frequency or Month by writing the corrected value back to the
 * property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix
{
    public class ScheduleRecurrence
    {
        public const byte SCHEDULE_FREQUENCY_DAILY_EACHWEEKDAY = 0;
        public const byte SCHEDULE_FREQUENCY_DAILY_EVERYXDAYS = 1;
        public const byte SCHEDULE_FREQUENCY_WEEKLY = 0;
        public const byte SCHEDULE_FREQUENCY_MONTHLY_ONDAYOFMONTHOFEVERYXMONTHS = 0;
        public const byte SCHEDULE_FREQUENCY_MONTHLY_ONSPECIFICDAYOFWEEKOFEVERYXMONTHS = 1;
        public const byte SCHEDULE_FREQUENCY_YEARLY_ONDAYOFMONTHANDMONTH = 0;
        public const byte SCHEDULE_FREQUENCY_YEARLY_ONFIRSTTOLASTDAYOFWEEKANDMONTH = 1;

        private DateTime? _currentDate;

        public ScheduleRecurrence()
        {
            FrequencyType = ScheduleFrequencyTypeEnum.Daily;
            OptionFrequency = 0;
            FirstLastOf = ScheduleFrequencyFirstToLastOfMonthEnum.First;
            Month = 1;
            DayOfTheMonth = 1;
            Weekdays = new List<DayOfWeek>();
            Frequency = 1;
            StartDate = DateTime.Now.Date;
            // StartDate and FrequencyType must be set first, because the bound is derived from
            // both; changing either one later leaves EndDate as it is.
            EndDate = GetMaxEndDate();
        }

        public ScheduleFrequencyTypeEnum FrequencyType { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public List<DayOfWeek> Weekdays { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public int Frequency { get; set; }

        /// <summary>
        /// Read per FrequencyType. A daily schedule with a value other than 0 or 1 gets no dates,
        /// monthly and yearly schedules treat any non-zero value as the weekday rule, and weekly
        /// schedules ignore it.
        /// </summary>
        public byte OptionFrequency { get; set; }

        public int DayOfTheMonth { get; set; }

        public ScheduleFrequencyFirstToLastOfMonthEnum FirstLastOf { get; set; }

        public short Month { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<DateTime> GetRecurringDates(DateTime currentDate)
        {
            _currentDate = currentDate;

            switch (FrequencyType)
            {
                case ScheduleFrequencyTypeEnum.Monthly:
                    return GetRecurringDatesMonthly();
                case ScheduleFrequencyTypeEnum.Weekly:
                    return GetRecurringDatesWeekly();
                case ScheduleFrequencyTypeEnum.Yearly:
                    return GetRecurringDatesYearly();
                default:
                    return GetRecurringDatesDailey();
            }
        }

        private DateTime GetFromDate()
        {
            return _currentDate.HasValue && _currentDate.Value > StartDate
                       ? _currentDate.Value
                       : StartDate;
        }

        private List<DateTime> GetRecurringDatesDailey()
        {
            var dates = new List<DateTime>();
            var fromDate = GetFromDate();
            // Whole days between the two dates. The loop starts at day 1, so fromDate itself is
            // never returned. Example: if fromDate is a Friday and EndDate is ten days later, the
            // each-weekday rule keeps days 3 to 7 and day 10 (six dates), while every-3-days keeps
            // days 1, 4, 7 and 10.
            var totalDays = (EndDate.Date - fromDate.Date).TotalDays;

            if (totalDays > 0)
            {
                var step = 1;
                if (OptionFrequency == SCHEDULE_FREQUENCY_DAILY_EVERYXDAYS)
                {
                    step = Frequency;
                    // A zero or negative step would never advance the loop, so it falls back to 1;
                    // unlike the other generators, this does not change Frequency.
                    if (step <= 0)
                        step = 1;
                }

                for (var day = 1; day <= totalDays; day += step)
                {
                    var date = fromDate.AddDays(day);
                    var isWeekday = date.DayOfWeek != DayOfWeek.Sunday && date.DayOfWeek != DayOfWeek.Saturday;

                    if (OptionFrequency == SCHEDULE_FREQUENCY_DAILY_EVERYXDAYS ||
                        (OptionFrequency == SCHEDULE_FREQUENCY_DAILY_EACHWEEKDAY && isWeekday))
                        dates.Add(date);
                }
            }

            return dates;
        }

        private List<DateTime> GetRecurringDatesWeekly()
        {
            var dates = new List<DateTime>();
            // Adding seven days before taking the start of the week skips the week that holds the
            // from date.
            var weekStart = DateTimeHelper.BeginningOfWeek(GetFromDate().AddDays(7));
            var totalDays = (EndDate - weekStart).TotalDays;

            if (totalDays > 0)
            {
                if (Frequency <= 0)
                    Frequency = 1;

                // Frequency 2 gives a step of 14, so every other week is visited, at offsets 0,
                // 14, 28 and so on.
                var step = 7 * Frequency;
                for (var offset = 0; offset <= totalDays; offset += step)
                {
                    foreach (var weekday in Weekdays)
                    {
                        // DayOfWeek runs from Sunday as 0 to Saturday as 6, so each listed weekday
                        // lands that many days after weekStart. A day on weekStart itself or after
                        // EndDate is dropped, and dates come out week by week in the order of the
                        // Weekdays list.
                        var date = weekStart.AddDays(offset + (int)weekday);
                        if (date != weekStart && date <= EndDate)
                            dates.Add(date);
                    }
                }
            }

            return dates;
        }

        private List<DateTime> GetRecurringDatesMonthly()
        {
            var dates = new List<DateTime>();
            var monthStart = DateTimeHelper.BeginningOfMonth(GetFromDate());
            var totalMonths = DateTimeHelper.MonthDifference(EndDate, monthStart);

            if (totalMonths > 0)
            {
                if (Frequency <= 0)
                    Frequency = 1;

                var step = Frequency;
                // Starting at offset 1 skips the month that holds the from date.
                for (var offset = 1; offset <= totalMonths; offset += step)
                {
                    var firstOfMonth = monthStart.AddMonths(offset);
                    var lastOfMonth = DateTimeHelper.EndOfMonth(firstOfMonth);

                    if (OptionFrequency == SCHEDULE_FREQUENCY_MONTHLY_ONDAYOFMONTHOFEVERYXMONTHS)
                    {
                        // Clamps to the month's length, so day 31 becomes the 30th in a 30-day
                        // month; a DayOfTheMonth below 1 makes the DateTime constructor throw.
                        var day = Math.Min(DayOfTheMonth, DateTime.DaysInMonth(firstOfMonth.Year, firstOfMonth.Month));
                        dates.Add(new DateTime(firstOfMonth.Year, firstOfMonth.Month, day));
                    }
                    else
                    {
                        // Only the first listed weekday is used, and Monday is used when the list
                        // is empty.
                        var weekday = Weekdays.FirstOrDefault();
                        if (Weekdays.Count == 0)
                            weekday = DayOfWeek.Monday;

                        var occurrences = DateTimeHelper.CountDays(weekday, firstOfMonth, lastOfMonth);
                        // The integer value of FirstLastOf serves as a 1-based occurrence, capped
                        // at the number of such weekdays in the month. Occurrence 3 moves the
                        // search start 14 days past the 1st, and that start is handed to
                        // GetNextWeekday with the weekday.
                        var occurrence = Math.Min((int)FirstLastOf, occurrences);

                        dates.Add(DateTimeHelper.GetNextWeekday(firstOfMonth.AddDays((occurrence - 1) * 7), weekday));
                    }
                }
            }

            return dates;
        }

        private List<DateTime> GetRecurringDatesYearly()
        {
            var dates = new List<DateTime>();
            var yearStart = DateTimeHelper.BeginningOfYear(GetFromDate());
            var totalYears = DateTimeHelper.YearDifference(EndDate, yearStart);

            if (totalYears > 0)
            {
                // Frequency is not read here, so every year after the one holding the from date
                // gets an occurrence.
                for (var offset = 1; offset <= totalYears; offset++)
                {
                    var year = yearStart.AddYears(offset).Year;

                    // An out-of-range Month is reset to January and stored back before it reaches
                    // the DateTime constructor.
                    if (Month < 1 || Month > 12)
                        Month = 1;

                    if (OptionFrequency == SCHEDULE_FREQUENCY_YEARLY_ONDAYOFMONTHANDMONTH)
                    {
                        var day = Math.Min(DayOfTheMonth, DateTime.DaysInMonth(year, Month));
                        dates.Add(new DateTime(year, Month, day));
                    }
                    else
                    {
                        var firstOfMonth = new DateTime(year, Month, 1);
                        var weekday = Weekdays.FirstOrDefault();
                        if (Weekdays.Count == 0)
                            weekday = DayOfWeek.Monday;

                        // Uses the same occurrence rule as the monthly weekday option, applied to
                        // the chosen Month of each year.
                        var weeks = DateTimeHelper.CountDays(weekday, firstOfMonth, DateTimeHelper.EndOfMonth(firstOfMonth));
                        var occurrence = Math.Min((int)FirstLastOf, weeks);
                        var searchFrom = firstOfMonth.AddDays((occurrence - 1) * 7);

                        dates.Add(DateTimeHelper.GetNextWeekday(searchFrom, weekday));
                    }
                }
            }

            return dates;
        }

        /// <summary>
        /// Upper bound for EndDate by frequency, counted from StartDate: one year for daily, 18
        /// months for weekly, two years for monthly and five years for yearly.
        /// </summary>
        public DateTime GetMaxEndDate()
        {
            switch (FrequencyType)
            {
                case ScheduleFrequencyTypeEnum.Monthly:
                    return StartDate.AddYears(2);
                case ScheduleFrequencyTypeEnum.Weekly:
                    return StartDate.AddMonths(18);
                case ScheduleFrequencyTypeEnum.Yearly:
                    return StartDate.AddYears(5);
                default:
                    return StartDate.AddYears(1);
            }
        }
    }
}
