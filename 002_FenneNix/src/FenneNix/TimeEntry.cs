/*
 * A time entry record whose start and end are held as DateTime values. Separate date and time
 * strings for each carry the attributes that exclude them from save, load and layout. Hours is not
 * stored; it is computed from the two DateTimes, and setting it moves EndDate. The string
 * constructor parses the strings into the DateTimes. The SetDate and SetEndDate methods go the
 * other way, refilling the strings from the DateTimes, so callers set the DateTimes first.
 */
using System;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Globalization;

namespace FenneNix
{
    /// <summary>
    /// There are three Timeentry types. 1)Employee, 2)Vendor, 3)Order (works incidental to the order line)
    /// </summary>

    public class TimeEntry : IAORecord
    {
        public TimeEntry()
        {
            RecordInfo = new RecordInfoDetail();
            StartDate = DateTime.Today;
            EndDate = DateTime.Today;
        }

        /// <summary>
        /// Parses date and time strings into StartDate and EndDate. This constructor does not chain
        /// to the parameterless one, so any date it skips keeps default(DateTime) rather than
        /// today.
        /// </summary>
        public TimeEntry(string startdate, string starttime, string enddate, string endtime)
        {
            RecordInfo = new RecordInfoDetail();
            // With all four strings non-null, both dates are parsed, but only if the start strings
            // are non-empty. Empty end strings are still passed to the parser.
            if (startdate != null && starttime != null && enddate != null && endtime != null)
            {

                if (startdate != "" && starttime != "")
                {
                    StartDate = ConfigDateStartDate(startdate, starttime);
                    EndDate = ConfigDateEndtDate(enddate, endtime);
                }
            }
            else
            {
                // When any string is null, only the start is parsed, so EndDate stays at
                // default(DateTime).
                if (startdate != null && starttime != null)
                {

                    if (startdate != "" && starttime != "")
                    {
                        StartDate = ConfigDateStartDate(startdate, starttime);
                    }

                }
            }
        }

        [NCColumn("APTCounter")]
        public int Id { get; set; }

        [NCColumn("APTDocNo")]
        public virtual int DocNo { get; set; }

        [NCColumn("APTTranTypeID")] //Order's recordtype
        public virtual RecordTypeEnum TranType { get; set; }

        [NCColumn(Name = "APTCategoryID", SetEnumToNullIfZero = false, ConditionalName = "NameTypeID")]
        public RecordTypeEnum EmployeeOrVendorType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCParedJoinField(TableName = "qryrptTimeNames", ForeignKey = "APTNameID",
            PrimaryKey = "NameID", PrimaryName = "Name", Type = JoinTypeEnum.Left,
            RecordType = RecordTypeEnum.EmployeeOrVendor, SourceForeignKey = "APTCategoryID", SourcePrimaryKey = "NameTypeID")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef EmployeeOrVendorRef { get; set; } //In the nflookup/tblnamestype to determine our employee or vendors.

        [NCRecordInfoColumns(CreatedDate = "APTDateTimeCreated", ModifiedDate = "APTDateTimeModified", CreatedBy = "APTCreatedBy", ModifiedBy = "APTModifiedBy")]
        public virtual RecordInfoDetail RecordInfo { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn("APTStartDt")]
        public virtual DateTime StartDate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public string StartDateDate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public string StartDateTime { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn("APTEndDt")]
        public virtual DateTime EndDate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public string EndDateDate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public string EndDateTime { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "APTCostingItemID",
            PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [NCColumn(Name = "APTComment")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Memo { get; set; }

        /// <summary>
        /// Derived from the span between StartDate and EndDate. The Range upper bound of 8760
        /// equals 365 days times 24 hours.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLoad]
        [Range(0, 8760, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Fill please")]
        public double Hours
        {
            get
            {
                // For example, a start at 8:00 and an end at 9:20 gives 1.3333 after rounding to
                // four decimals.
                TimeSpan ts = EndDate.Subtract(StartDate);
                return Math.Round(Convert.ToDouble(ts.TotalHours), 4);
            }
            set
            {
                // Anchors on the current StartDate, so StartDate must be set before Hours. A
                // negative value would place EndDate before StartDate.
                EndDate = StartDate.AddHours(value);
            }
        }

        private DateTime ConfigDateStartDate(string startdate, string starttime)
        {
            return Format(startdate, starttime);
        }

        private DateTime ConfigDateEndtDate(string enddate, string endtime)
        {

            return Format(enddate, endtime);
        }

        /// <summary>
        /// Joins date and time with a space and parses them with the invariant culture, so slash
        /// dates are read month first. Text that cannot be parsed makes Convert.ToDateTime throw a
        /// FormatException.
        /// </summary>
        private DateTime Format(string date, string time)
        {
            CultureInfo iv = CultureInfo.InvariantCulture;

            return Convert.ToDateTime($"{date} {time}", iv);
        }

        /// <summary>
        /// This is needed to be able to enter time directly from the time sheet. The default time of 8am is set
        /// </summary>
        public void SetDateWhenIsNew()
        {
            StartDate = DateTime.Today.Add(TimeSpan.FromHours(8));
            // ToShortDateString and ToShortTimeString use the current culture, while Format parses
            // with the invariant culture.
            StartDateDate = StartDate.ToShortDateString();
            StartDateTime = StartDate.ToShortTimeString();

            // Runs after StartDate is set, so EndDate becomes equal to the new 8:00 start, giving
            // a zero-length entry.
            Hours = 0;
        }
        /// <summary>
        /// Refreshes only the start strings from the existing StartDate; EndDate and its strings
        /// are left as they are.
        /// </summary>
        public void SetDateWhenIsNotNew()
        {
            StartDateDate = StartDate.ToShortDateString();
            StartDateTime = StartDate.ToShortTimeString();
        }

        /// <summary>
        /// An id of 0 resets EndDate to 8:00 today before filling the end strings. Any other id
        /// keeps the current EndDate and only refreshes its strings.
        /// </summary>
        public void SetEndDate(int id)
        {
            if (id == 0)
            {
                //Default time set as 8
                EndDate = DateTime.Today.Add(TimeSpan.FromHours(8));
                EndDateDate = EndDate.ToShortDateString();
                EndDateTime = EndDate.ToShortTimeString();
            }
            else
            {
                EndDateDate = EndDate.ToShortDateString();
                EndDateTime = EndDate.ToShortTimeString();
            }
        }

        [NCColumn("APTLineNo")]
        public int? LineNoOrStepId { get; set; } //MormalLineId or StepId 
    }
}
