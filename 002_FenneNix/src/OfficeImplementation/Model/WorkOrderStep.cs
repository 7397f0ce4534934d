/*
 * Holds one step of a work order, linked to its parent through WOID. Each step carries joined
 * references to a process, location, time unit and status, plus budgeted and actual times, start
 * and end timestamps, a note, and a list of components. The two Set methods let the caller record
 * the previous location or status id before saving. They store that id in an internal field only
 * when it marks a real change on an already-saved step, and clear the field otherwise.
 * LocationRef, StatusRef and Id must therefore be set before either method is called.
 */
using System;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenneNix
{
    public class WorkOrderStep : IAORecord
    {
        public WorkOrderStep()
        {
            // Starts empty, so a new step has no components and callers can add to the list
            // without a null check.
            Components = new List<WorkOrderComponent>();
            WOPStatus = StatusTypeEnum.Waiting;
        }

        [NCColumn("WOPID")]
        public int Id { get; set; }

        [NCExcludeFromLayout]
        public int WOID { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblProcess", ForeignKey = "WOProcessID", PrimaryKey = "ProcessID", PrimaryName = "ProcessName", PrimaryDesc = "ProcessDescription", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Step)]
        public EntityRef StepRef { get; set; }

        [NCJoinFieldExtension(PropertyName = "StepRef", FieldName = "ProcessDescription")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [Display(ResourceType = typeof (PropertyNames))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "WOPLocID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        /// <summary>
        /// Int16 limits the step number to 32767.
        /// </summary>
        [NCColumn("WOPDisplayOrder")]
        public Int16 StepNo { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [Display(ResourceType = typeof (PropertyNames))]
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "WOPTimeUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        public EntityRef UomRef { get; set; }

        /// <summary>
        /// Required and limited to 1 through 43800 in whatever unit UomRef names.
        /// </summary>
        [NCColumn("WOPTimeToBudget")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [Range(1, 43800, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal BudgetedTimeToComplete {get; set;}

        /// <summary>
        /// Nullable, and a null value passes the Range check, so an unfinished step needs no actual
        /// time.
        /// </summary>
        [NCColumn("WOPTimeToActual")]
        [Range(1, 43800, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal? ActualTimeToComplete {get; set;}

        [NCColumn("WOPDateTimeStarted")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? StartDateTime {get; set;}

        [NCColumn("WOPDateTimeEnded")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? FinishedDateTime { get; set; }

        [NCColumn("WOPNotes")]
        [UIHint("TextArea")]
        [StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Note {get; set;}

        /// <summary>
        /// This is the step's own status enum, set to Waiting by the constructor and kept out of
        /// JSON output, separate from StatusType below.
        /// </summary>
        [JsonIgnore]
        [NCExcludeFromLayout]
        public StatusTypeEnum WOPStatus { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors), AllowEmptyStrings = false)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblRMAStatus", ForeignKey = "ProcessStatusId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get; set; }

        [NCJoinFieldExtension(FieldName = "StatusTypeId", PropertyName = "StatusRef")]
        [NCExcludeFromSave]
        public StatusTypeEnum StatusType { get; set; }

        [NCExcludeFromLoad()]
        [NCExcludeFromSave]
        public List<WorkOrderComponent> Components { get; set; }

        /// <summary>
        /// Example: with LocationRef.Id 5, Id 12 and an oldLocId of 3, the field becomes 3. An
        /// oldLocId of 5, or 0, or a step Id of 0, or a null LocationRef clears the field instead.
        /// </summary>
        public void SetPreviousLocationId(int oldLocId)
        {
            if (this.LocationRef != null && this.LocationRef.Id != oldLocId && oldLocId != 0 && this.Id != 0)
                _oldLocId = oldLocId;
            else
                _oldLocId = null;
        }

        /// <summary>
        /// When null, there is no earlier location to act on. It is internal, so only code in the
        /// same assembly can read it.
        /// </summary>
        internal int? _oldLocId;

        /// <summary>
        /// If beforeStatusChange is true, the old id is kept even when it equals the current
        /// StatusRef.Id. For example, with StatusRef.Id 4, oldStatusId 4 and Id 12, the field
        /// becomes 4 only when that flag is set.
        /// </summary>
        public void SetPreviousStatusId(int oldStatusId, bool beforeStatusChange = false)
        {
            if (this.StatusRef != null && (this.StatusRef.Id != oldStatusId || beforeStatusChange) && oldStatusId != 0 && this.Id != 0)
                _oldStatusId = oldStatusId;
            else
                _oldStatusId = null;
        }

        /// <summary>
        /// When null, there is no previous status recorded for this step.
        /// </summary>
        internal int? _oldStatusId;
    }
}
