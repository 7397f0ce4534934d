/*
 * Computes date ranges and document dates relative to the session's server or user clock. The
 * macro constructor turns a named period into FromDate and ToDate, with ToDate at the last second
 * of its final day; the session-only constructor leaves both for the caller to set. The period
 * helpers split that range into day, week, month, quarter or year buckets. They store the chosen
 * interval in DisplayDateInterval because IntervalCount and GetEndOfPeriod read it, so each public
 * entry point sets it before use. Other methods choose posting, production and movement dates for
 * a document and convert audit dates between server and display time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class DateIntervalInfo
    {
        /// <summary>
        /// Supplies the server, user-current and display clocks; only the macro constructor
        /// tolerates it being null.
        /// </summary>
        private SessionInfo _session;

        /// <summary>
        /// now is the session's server date, or the UTC date when there is no session; without a
        /// session, the trailing-12-months preference stays false. To-date cases add one day to now
        /// and subtract a second, so today runs from 00:00:00 to 23:59:59 of the current date.
        /// Full-period cases apply the same step to the helper's period end.
        /// </summary>
        public DateIntervalInfo(DateMacroEnum macro, SessionInfo session)
        {
            _session = session;

            DateTime now = DateTime.UtcNow.Date;

            if (_session != null)
            {
                now = _session.GetServerDateTime().Date;
                var pref = new CompanyPrefService(_session);

                // This method returns either the boolean value or the boolean default.
                includecurrent = pref.GetPrefValue("IncludeCurrentMonthIn12MonthTrailing", typeof(bool), false);
            }

            switch (macro)
            {
                case DateMacroEnum.all:
                    FromDate = new DateTime(1970, 1, 1);
                    ToDate = DateTime.MaxValue;
                    break;
                case DateMacroEnum.lastmonth:
                    FromDate = DateTimeHelper.BeginningOfMonth(now.AddMonths(-1));
                    ToDate = DateTimeHelper.EndOfMonth(now.AddMonths(-1)).AddDays(1).AddSeconds(-1);
                    break;
                // Ends on the same day number one month back; AddMonths clamps to the shorter
                // month, so from the 31st the range ends on the 30th when the previous month has
                // 30 days.
                case DateMacroEnum.lastmonthtodate:
                    FromDate = DateTimeHelper.BeginningOfMonth(now.AddMonths(-1));
                    ToDate = now.AddMonths(-1).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastquarter:
                    FromDate = DateTimeHelper.BeginningOfQuarter(now.AddMonths(-3));
                    ToDate = DateTimeHelper.EndOfQuarter(now.AddMonths(-3)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastquartertodate:
                    FromDate = DateTimeHelper.BeginningOfQuarter(now.AddMonths(-3));
                    ToDate = now.AddMonths(-3).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastweek:
                    FromDate = DateTimeHelper.BeginningOfWeek(now.AddDays(-7));
                    ToDate = DateTimeHelper.EndOfWeek(now.AddDays(-7)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastweektodate:
                    FromDate = DateTimeHelper.BeginningOfWeek(now.AddDays(-7));
                    ToDate = now.AddDays(-7).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastyear:
                    FromDate = DateTimeHelper.BeginningOfYear(now.AddYears(-1));
                    ToDate = DateTimeHelper.EndOfYear(now.AddYears(-1)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.lastyeartodate:
                    FromDate = DateTimeHelper.BeginningOfYear(now.AddYears(-1));
                    ToDate = now.AddYears(-1).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.month:
                    FromDate = DateTimeHelper.BeginningOfMonth(now);
                    ToDate = DateTimeHelper.EndOfMonth(now).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.monthdodate:
                    FromDate = DateTimeHelper.BeginningOfMonth(now.Date);
                    ToDate = now.AddDays(1).AddSeconds(-1);
                    break;
                // Starts the day after the current week's end, so the current week is excluded,
                // and ends with the week containing the date 28 days ahead.
                case DateMacroEnum.next4weeks:
                    FromDate = DateTimeHelper.EndOfWeek(now).AddDays(1);
                    ToDate = DateTimeHelper.EndOfWeek(now.AddDays(28)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.nextmonth:
                    FromDate = DateTimeHelper.BeginningOfMonth(now.AddMonths(1));
                    ToDate = DateTimeHelper.EndOfMonth(now.AddMonths(1)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.nextquarter:
                    FromDate = DateTimeHelper.BeginningOfQuarter(now.AddMonths(3));
                    ToDate = DateTimeHelper.EndOfQuarter(now.AddMonths(3)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.nextweek:
                    FromDate = DateTimeHelper.BeginningOfWeek(now.AddDays(7));
                    ToDate = DateTimeHelper.EndOfWeek(now.AddDays(7)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.nextyear:
                    FromDate = DateTimeHelper.BeginningOfYear(now.AddYears(1));
                    ToDate = DateTimeHelper.EndOfYear(now.AddYears(1)).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.quarter:
                    FromDate = DateTimeHelper.BeginningOfQuarter(now);
                    ToDate = DateTimeHelper.EndOfQuarter(now).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.quartertodate:
                    FromDate = DateTimeHelper.BeginningOfQuarter(now);
                    ToDate = now.AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.today:
                    FromDate = now;
                    ToDate = now.AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.week:
                    FromDate = DateTimeHelper.BeginningOfWeek(now);
                    ToDate = DateTimeHelper.EndOfWeek(now).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.weektodate:
                    FromDate = DateTimeHelper.BeginningOfWeek(now);
                    ToDate = now.AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.year:
                    FromDate = DateTimeHelper.BeginningOfYear(now);
                    ToDate = DateTimeHelper.EndOfYear(now).AddDays(1).AddSeconds(-1);
                    break;
                case DateMacroEnum.yeartodate:
                    FromDate = DateTimeHelper.BeginningOfYear(now);
                    ToDate = now.AddDays(1).AddSeconds(-1);
                    break;
                // Runs from the start of the previous day to one second before today's midnight.
                case DateMacroEnum.yesterday:
                    FromDate = now.AddDays(-1);
                    ToDate = now.AddSeconds(-1);
                    break;
                // FromDate is the first day of the month twelve months back. Without the
                // preference, ToDate is the end of the month eleven months after that, which is
                // the month before the current one, giving twelve whole months. With the
                // preference, the range runs on through today, so the current month's days so far
                // are added.
                case DateMacroEnum.trailing12months:
                    FromDate = DateTimeHelper.BeginningOfMonth(now.AddMonths(-12));

                    if (includecurrent)
                    {
                        ToDate = now.AddDays(1).AddSeconds(-1);
                    }
                    else
                    {
                        ToDate = DateTimeHelper.EndOfMonth(FromDate.AddMonths(11)).AddDays(1).AddSeconds(-1);
                    }
                    break;
                // FromDate and ToDate keep DateTime.MinValue until they are assigned.
                case DateMacroEnum.custom:
                    // Set the FromDate and ToDate after instantiating DateIntervalInfo.
                    break;
                // Any macro value not listed above throws.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Leaves FromDate and ToDate at their defaults and the trailing-12-months preference
        /// false.
        /// </summary>
        public DateIntervalInfo(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>
        /// When true, the posting and movement date methods return the document's own date
        /// unchanged.
        /// </summary>
        internal bool IsRerecord { get; set; }

        /// <summary>
        /// Outside a rerecord, the result is the later of the user's current date and the document
        /// date, so a posting never falls before its document. Example: a document dated the 20th
        /// with the user's date on the 15th gives the 20th.
        /// </summary>
        public DateTime GetPostingDate(IDoc doc)
        {
            if (IsRerecord)
            {
                return doc.Date;
            }
            else
            {
                var postingDate = _session.GetUserCurrentDateTime().Date;

                if (postingDate < doc.Date)
                {
                    postingDate = doc.Date;
                }

                return postingDate;
            }
        }

        public DateTime GetInProductionDate(IDoc doc)
        {
            return GetInProductionDateAndTime(doc).Date;
        }

        /// <summary>
        /// Keeps the time of day: the user's current date and time, unless the document date is
        /// later. A document dated today at midnight therefore yields the current time, which
        /// GetInProductionDate then truncates.
        /// </summary>
        public DateTime GetInProductionDateAndTime(IDoc doc)
        {
            var inproduction = _session.GetUserCurrentDateTime();
            if (inproduction < doc.Date)
            {
                inproduction = doc.Date;
            }

            return inproduction;
        }

        /// <summary>
        /// Builds the date in steps whose order matters. It starts from the user's current date and
        /// takes the stored MovementStartDate when the ledger row already exists (nonzero Id). It
        /// then forces the document date for the types in PostingIsDocDate, or otherwise raises the
        /// date to the document date, and finally caps it at ClosedDate. Because the cap runs last,
        /// a closed date earlier than the document date wins. The ledger must not be null, and the
        /// document must implement IPostingDoc or the cast throws InvalidCastException.
        /// </summary>
        public DateTime GetMovementStartDate(IDoc doc, InventoryLedger ledger)
        {
            DateTime result;

            if (IsRerecord)
            {
                result = doc.Date;
                return result;
            }
            else
            {
                var computedDate = _session.GetUserCurrentDateTime().Date;

                // Authoritative dates from the database override computed dates.
                if (ledger.Id != 0)
                {
                    computedDate = ledger.MovementStartDate;
                }

                // Documents with a special logic override other dates. 
                if (PostingIsDocDate(doc.TranType))
                {
                    computedDate = doc.Date;
                }
                else if (computedDate < doc.Date)
                {
                    computedDate = doc.Date;
                }

                var closeable = (IPostingDoc)doc;
                if (closeable.ClosedDate.HasValue && computedDate > closeable.ClosedDate.GetValueOrDefault())
                {
                    computedDate = closeable.ClosedDate.Value;
                }

                return computedDate;
            }
        }

        /// <summary>
        /// True only for ARInvoice, SalesReturn, Transfer and ValueAdjustment.
        /// </summary>
        private bool PostingIsDocDate(RecordTypeEnum rType)
        {
            if (rType == RecordTypeEnum.ARInvoice || rType == RecordTypeEnum.SalesReturn
                || rType == RecordTypeEnum.Transfer || rType == RecordTypeEnum.ValueAdjustment)
            {
                return true;
            }

            return false;
        }

        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Read only by the trailing12months case of the macro constructor.
        /// </summary>
        private bool includecurrent;   // Value comes from company preferences.

        /// <summary>
        /// Sets the document date to the user's current date and copies it into the follow-up date
        /// field of the first type in the chain that matches; a document of none of these types
        /// gets only its Date.
        /// </summary>
        public void InitializeDates(IDoc doc)
        {
            doc.Date = _session.GetUserCurrentDateTime().Date;

            if (doc is SalesOrderBase)
            {
                ((SalesOrderBase)doc).PromiseDate = doc.Date;
            }
            else if (doc is RepairOrder)
            {
                ((RepairOrder)doc).EstCompletionDate = doc.Date;
            }
            else if (doc is PurchaseOrderBase)
            {
                ((PurchaseOrderBase)doc).PromiseDate = doc.Date;
            }
            else if (doc is WorkOrderBase)
            {
                ((WorkOrderBase)doc).PromiseDate = doc.Date;
            }
            else if (doc is ReceiverBase)
            {
                ((ReceiverBase)doc).ExpectedDate = doc.Date;
            }
            else if (doc is Adjustment)
            {
                ((Adjustment)doc).PostingDate = doc.Date;
            }
        }

        /// <summary>
        /// Selected bucket size; IntervalCount and GetEndOfPeriod read it, so the public methods
        /// below assign it first.
        /// </summary>
        public DisplayDateIntervalEnum DisplayDateInterval { get; set; }

        // ToDate and FromDate are datetime values. One date must be subtracted from another at a precision.
        private int IntervalCount
        {
            // Day counts round the span because ToDate normally ends at 23:59:59: FromDate at
            // midnight and ToDate six days later at 23:59:59 differ by about 6.99999 days, which
            // rounds to 7. The other intervals add one to the helper's difference between the two
            // dates. Unlisted values give 0.
            get
            {
                switch (DisplayDateInterval)
                {
                    case DisplayDateIntervalEnum.day:
                        return Convert.ToInt32(Math.Round((this.ToDate - this.FromDate).TotalDays));
                    case DisplayDateIntervalEnum.month:
                        return DateTimeHelper.MonthDifference(this.ToDate, this.FromDate) + 1;
                    case DisplayDateIntervalEnum.quarter:
                        return DateTimeHelper.QuarterDifference(this.ToDate, this.FromDate) + 1;
                    case DisplayDateIntervalEnum.week:
                        return DateTimeHelper.WeekDifference(this.ToDate, this.FromDate) + 1;
                    case DisplayDateIntervalEnum.year:
                        return DateTimeHelper.YearDifference(this.ToDate, this.FromDate) + 1;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Sets DisplayDateInterval before reading IntervalCount, because the count depends on it.
        /// </summary>
        public int[] GetNumberSequence(DisplayDateIntervalEnum interval)
        {
            this.DisplayDateInterval = interval;

            return DateTimeHelper.GetNumberSequence(IntervalCount);
        }

        /// <summary>
        /// Produces one date per bucket, formats each as yyyy-MM-dd and joins them with '|' for use
        /// in SQL text; two month buckets, for example, give two month-end dates separated by a
        /// pipe. Any interval without its own case, including year, uses GetYears.
        /// </summary>
        public string GetConcatenatedDateStringForSQL(DisplayDateIntervalEnum interval)
        {
            this.DisplayDateInterval = interval;

            var itemCount = this.IntervalCount;

            IEnumerable<DateTime> dates = null;

            switch (interval)
            {
                case DisplayDateIntervalEnum.day:
                    dates = GetDays(itemCount);
                    break;
                case DisplayDateIntervalEnum.month:
                    dates = GetMonths(itemCount);
                    break;
                case DisplayDateIntervalEnum.quarter:
                    dates = GetQuarters(itemCount);
                    break;
                case DisplayDateIntervalEnum.week:
                    dates = GetWeeks(itemCount);
                    break;
                default:
                    dates = GetYears(itemCount);
                    break;
            }

            return string.Join("|", dates.Select(a => a.ToString("yyyy-MM-dd")));
        }

        /// <summary>
        /// Returns the end of the period that contains FromDate for the given interval.
        /// </summary>
        public DateTime GetLowerBoundDate(DisplayDateIntervalEnum interval)
        {
            DisplayDateInterval = interval;
            return GetEndOfPeriod(FromDate);
        }

        /// <summary>
        /// Moves number periods on from lowerbound and snaps to that period's end; days return
        /// midnight of the shifted date. Quarters step in 90-day blocks before snapping: from a
        /// quarter's last day, 90 days lands inside the next quarter, whose end is returned.
        /// </summary>
        public DateTime GetNextInterval(DisplayDateIntervalEnum interval, DateTime lowerbound, int number)
        {
            this.DisplayDateInterval = interval;

            switch (DisplayDateInterval)
            {
                case DisplayDateIntervalEnum.day:
                    return lowerbound.AddDays(number).Date;
                case DisplayDateIntervalEnum.month:
                    return GetEndOfPeriod(lowerbound.AddMonths(number));
                case DisplayDateIntervalEnum.quarter:
                    return GetEndOfPeriod(lowerbound.AddDays(number * 90));
                case DisplayDateIntervalEnum.week:
                    return GetEndOfPeriod(lowerbound.AddDays(number * 7));
                default:
                    return GetEndOfPeriod(lowerbound.AddYears(number));
            }
        }

        /// <summary>
        /// Reads DisplayDateInterval, so callers must set it first. Day truncates to midnight, and
        /// any interval without its own case, including year, snaps to the year end.
        /// </summary>
        private DateTime GetEndOfPeriod(DateTime date)
        {
            switch (DisplayDateInterval)
            {
                case DisplayDateIntervalEnum.day:
                    return date.Date;
                case DisplayDateIntervalEnum.month:
                    return DateTimeHelper.EndOfMonth(date);
                case DisplayDateIntervalEnum.quarter:
                    return DateTimeHelper.EndOfQuarter(date);
                case DisplayDateIntervalEnum.week:
                    return DateTimeHelper.EndOfWeek(date);
                default:
                    return DateTimeHelper.EndOfYear(date);
            }
        }

        /// <summary>
        /// Each bucket is the end of the month lying i - 1 months after FromDate.
        /// </summary>
        public IEnumerable<DateTime> GetMonths(int count)
        {
            var sequence = DateTimeHelper.GetNumberSequence(count);
            var firstdate = this.FromDate;
            // Months are 1-based.
            return sequence.Select(i => DateTimeHelper.EndOfMonth(firstdate.AddMonths(i - 1)));
        }

        /// <summary>
        /// Each bucket passes the date w - 1 weeks after FromDate, together with Saturday, to
        /// GetNextWeekday.
        /// </summary>
        public IEnumerable<DateTime> GetWeeks(int count)
        {
            var sequence = DateTimeHelper.GetNumberSequence(count);
            var firstdate = this.FromDate;
            return sequence.Select(w => DateTimeHelper.GetNextWeekday(firstdate.AddDays((w - 1) * 7), DayOfWeek.Saturday));
        }

        public IEnumerable<DateTime> GetYears(int count)
        {
            var sequence = DateTimeHelper.GetNumberSequence(count);
            var firstdate = this.FromDate;
            // Years are 1-based.
            return sequence.Select(y => DateTimeHelper.EndOfYear(firstdate.AddYears(y - 1)));
        }

        /// <summary>
        /// Every element keeps FromDate's time of day.
        /// </summary>
        public IEnumerable<DateTime> GetDays(int count)
        {
            var sequence = DateTimeHelper.GetNumberSequence(count);
            var firstdate = this.FromDate;
            // Days are 1-based.
            return sequence.Select(d => firstdate.AddDays(d - 1));
        }

        /// <summary>
        /// Shifting FromDate back three months and passing it to EndOfQuarter gives the quarter end
        /// before FromDate's quarter, so step q adds 3q months to reach the q-th quarter counted
        /// from FromDate's own. Example: with FromDate on a quarter's first day, firstdate becomes
        /// the previous quarter's end, and q = 1 gives the end of FromDate's quarter.
        /// </summary>
        public IEnumerable<DateTime> GetQuarters(int count)
        {
            var sequence = DateTimeHelper.GetNumberSequence(count);
            var firstdate = this.FromDate.AddMonths(-3).AddDays(1).AddSeconds(-1);
            firstdate = DateTimeHelper.EndOfQuarter(firstdate);
            return sequence.Select(q => DateTimeHelper.EndOfQuarter(DateTimeHelper.EndOfMonth(firstdate.AddMonths(q * 3))));
        }

        /// <summary>
        /// Stamps only ModifiedDate, using server time rather than the user's clock.
        /// </summary>
        public void SetSaveDates(RecordInfoDetail info)
        {
            // There are no modified or created dates when creating new records with an interface entity.
            if (info == null) { return; }

            info.ModifiedDate = _session.GetServerDateTime();
        }

        /// <summary>
        /// Converts the stored modified and created dates in place through the session's display
        /// conversion; a value that is null is left null.
        /// </summary>
        public void SetDisplayDates(RecordInfoDetail info)
        {
            // There are no modified or created dates when creating new records with an interface entity.
            if (info == null) { return; }

            if (info.ModifiedDate != null)
            {
                info.ModifiedDate = _session.GetDisplayDateTime(info.ModifiedDate.Value);
            }

            if (info.CreatedDate != null)
            {
                info.CreatedDate = _session.GetDisplayDateTime(info.CreatedDate.Value);
            }
        }
    }
}
