using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// A reorder-analysis definition (table ReorderAnalysis): which items to look at (record type, item group,
    /// vendor, class, locations), over how many periods of which interval, how lead times and history are
    /// taken, which items to show; and when it last ran.
    /// </summary>
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class ReorderAnalysis : AOEntity
    {
        public ReorderAnalysis()
        {
            LocationFilter = new List<int>();
            IntervalType = DisplayDateIntervalEnum.month;
            NumberOfPeriods = 1;
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", CreatedBy = "UserCreated")]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        /// <summary>The documents the analysis suggests: purchase orders or work orders.</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum RecordType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "ItemGroupID", PrimaryKey = "MakeUseTypeID", PrimaryName = "MakeUseTypeName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemGroup)]
        public EntityRef ItemGroupRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Vendor", ForeignKey = "VendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        public EntityRef VendorRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "ClassID", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        /// <summary>Location ids the analysis covers (none = all), stored comma separated in LocationFilterJson.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public List<int> LocationFilter { get; set; }

        [NCExcludeFromLayout]
        public string LocationFilterJson { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public DisplayDateIntervalEnum IntervalType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Range(1, 999, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public int NumberOfPeriods { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public LeadTimeOptionEnum LeadTimeOption { get; set; }

        /// <summary>Lead time in days for items that have none.</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public short DefaultLeadTime { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public HistoricalOptionEnum HistoricalOption { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public ShowItemWhenOptionEnum ShowItemWhenOption { get; set; }

        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? StartedDateTime { get; set; }

        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? FinishedDateTime { get; set; }

        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? LastResultsDateTime { get; set; }
    }
}
