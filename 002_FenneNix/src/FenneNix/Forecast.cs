/*
 * Describes a forecast header: an entity with an id, record-audit info, an active flag, a name of
 * up to 50 characters and a memo of up to 600, plus the date interval and grouping it uses.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Forecast : AOEntity
    {
        #region Constructors
        /// <summary>
        /// A new forecast starts with a monthly interval, while GroupingType keeps the enum's
        /// default value.
        /// </summary>
        public Forecast()
        {
            Interval = DisplayDateIntervalEnum.month;
        }
        #endregion

        #region Property
        /// <summary>
        /// These overrides only forward to the base members, so they exist to attach the column
        /// attributes shown.
        /// </summary>
        [NCColumn("forecastId")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCRecordInfoColumns(CreatedBy = "createdBy", CreatedDate = "createDate", ModifiedBy = "modifiedBy", ModifiedDate = "modifiedDate")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn("isActive")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public override bool IsActive { get => base.IsActive; set => base.IsActive = value; }

        /// <summary>
        /// A name longer than 50 characters fails validation with the MaxStringLen resource
        /// message.
        /// </summary>
        [NCColumn("forecastName")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Name { get; set; }

        [UIHint("TextArea")]
        [StringLength(600, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string Memo { get; set; }

        public DisplayDateIntervalEnum Interval { get; set; }

        public ForecastGroupingTypeEnum GroupingType { get; set; }

        #endregion
    }
}
