/*
 * Defines a saved report record and the data service that stores it. SavedReport carries the
 * report's name, grouping reference, render type, JSON body and owner id. SavedReportService ties
 * that type to the SavedReport table, keyed by Id. Charts point back to these records through
 * SavedReportRef.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class SavedReport : AOEntity
    {
        /// <summary>
        /// New reports start active unless the caller clears IsActive.
        /// </summary>
        public SavedReport()
        {
            IsActive = true;
        }
        /// <summary>
        /// The override only forwards to base, and exists to carry this attribute, which maps the
        /// audit fields to the table's column names.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", ModifiedDate = "DataTimeModified", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo { get { return base.RecordInfo; } set { base.RecordInfo = value; } }


        /// <summary>
        /// With AllowEmptyStrings false, a null, empty or whitespace-only name fails validation,
        /// and so does one longer than 255 characters.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }
        [NCJoinField(TableName = "refReportGrouping", ForeignKey = "GroupingId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef GroupingRef { get; set; }
        public ReportRenderTypeEnum RenderType { get; set; }
        public string RptJson { get; set; }
        public int UserId { get; set; }
        public bool CreatorOnly { get; set; }
        public bool IsCustom { get; set; }
        public int? DetailsReportId { get; set; }


    }

    public class SavedReportService : DataServiceAttributes<SavedReport>
    {


        public SavedReportService(SessionInfo session) : base(session, "SavedReport", "Id", RecordTypeEnum.SavedReport, true) { }

       
    }

}
