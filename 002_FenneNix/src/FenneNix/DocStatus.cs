/*
 * Describes a document status: a named, sortable status tied to one record type and one status
 * category, with audit columns mapped through attributes. The display hint makes Name the shown
 * text and Id the value when statuses are offered as choices.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class DocStatus : AOEntity
    {
        #region Property
        [NCColumn(Name = "Id")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        /// <summary>
        /// Maps the audit details onto the creation and modification date and user columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        public override bool IsActive { get => base.IsActive; set => base.IsActive = value; }

        public Int16 DisplayOrder { get; set; }

        /// <summary>
        /// Stored in the TranTypeId column; it identifies the kind of document that uses this
        /// status.
        /// </summary>
        [NCColumn(Name = "TranTypeId")]
        public RecordTypeEnum RecordType { get; set; }

        [NCColumn(Name = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }

        public bool IsSystem { get; set; }

        /// <summary>
        /// Neither loaded nor saved, so it lives only in memory and is set by callers after
        /// loading.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsDisabled { get; set; }

        #endregion


        #region Constructor
        public DocStatus()
        { }
        #endregion

    }
}
