/*
 * Describes an inventory count document whose properties are mapped to tblCount columns, joined
 * lookup tables and a calculated subquery through attributes that a generic load, save and layout
 * layer reads. The constructor sets the defaults for a new count. Status drives the read-only,
 * process and change-status flags. Assigning StatusRef works in two modes: before AppSession is
 * attached the value is simply stored, and afterwards the status is looked up again and a
 * change-status alert runs in the background. AdjustmentDocNo is filled by the calculated column,
 * and it decides whether the count counts as finalized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;

namespace FenneNix
{
    public class Count: IDoc
    {
        /// <summary>
        /// Backing field for StatusRef. It is internal so CountService.UpdateStatus can set it
        /// directly and skip the setter's status lookup and alert.
        /// </summary>
        internal EntityRef _statusRef;

        /// <summary>
        /// A new count starts as an owned-quantity document at revision 1, placed at the system
        /// default location, with an empty audit record.
        /// </summary>
        public Count()
        {
            QuatityType = QtyTypeEnum.Owned;
            RecordInfo = new RecordInfoDetail();
            Revision = 1;
            LocationRef = new EntityRef { Id = SystemConsts.DefaultLocation };
        }

        #region data
        /// <summary>
        /// Maps the audit details onto the four Cnt* audit columns. The UI cannot edit them.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CntDateCreated",
            ModifiedDate = "CntLastModified",
            CreatedBy = "CntCreatedBy",
            ModifiedBy = "CntModifiedBy")]
        [NCReadOnly]
        public RecordInfoDetail RecordInfo { get; set; }

        [NCColumn("CntID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public int DocNo { get; set; }

        /// <summary>
        /// Always reports Count. The empty setter lets generic code assign the property without
        /// error or effect.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCReadOnly]
        public RecordTypeEnum TranType
        {
            get { return  RecordTypeEnum.Count; }
            set { }
        }

        [NCColumn("CntDate")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        [NCColumn("CntMemo")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Memo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "CntLocID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Location)]
        public EntityRef LocationRef { get; set; }

        [NCJoinField(TableName = "Account", ForeignKey = "CntAccountID", PrimaryKey = "NCAccountID", PrimaryName = "FullName", PrimaryDesc = "AccountType", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        public EntityRef AccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "CntClassID", PrimaryKey = "NCClassID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }
        #endregion

        #region Doc Fields
        /// <summary>
        /// True only once a session is attached. The StatusRef setter uses this to tell a plain
        /// load from a later status change.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public bool IsLoaded
        {
            get { return AppSession != null; }
        }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public bool IsNew { get; set; }

        /// <summary>
        /// Derived from StatusType, so a Closed count is read-only. Assignments are discarded.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public bool IsReadOnly
        {
            get { return StatusType == StatusTypeEnum.Closed; }
            set { ;}
        }

        public List<CustomFieldData> CustomFields { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public string CustomFieldTable
        {
            // Names the table that custom fields attach to. It is the same table CountService is
            // built on.
            get { return "tblCount"; }
        }

        [NCColumn("CntType")]
        [NCExcludeFromLayout]
        public QtyTypeEnum QuatityType { get; set; }

        /// <summary>
        /// The joined status row supplies the name for this reference, and StatusType comes from
        /// the same join.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "tblRMAStatus",
            ForeignKey = "DocStatusId",
            PrimaryKey = "ID",
            PrimaryName = "Name",
            Type = JoinTypeEnum.Left,
            RecordType = RecordTypeEnum.DocStatus)]
        public EntityRef StatusRef { get {
                return _statusRef;
            }
            set {
                // Without a session, for example while the record is being loaded, the value is
                // stored as is. With a session, the status is reloaded by id, only Id and Name are
                // copied into the existing reference, and StatusType is refreshed.
                if (IsLoaded)
                {
                    var dsvc = new DocStatusService(AppSession);
                    var docStatus = dsvc.Load(value.Id);
                    _statusRef.Id = docStatus.Id;
                    _statusRef.Name = docStatus.Name;
                    StatusType = docStatus.StatusType;

                    // The alert runs on another thread, so it gets its own SessionInfo with the
                    // common properties copied over rather than the live session.
                    SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

                    Task.Factory.StartNew(() =>
                    {
                        var svc = new AlertService(sessionClone);
                        svc.ProcessAlert(this, RecordTypeEnum.Count, RunAlertAfterEnum.ChangeStatus);
                    });
                }
                else
                    _statusRef = value;
            }
        }
        /// <summary>
        /// Filled from the StatusTypeId column of the StatusRef join and never saved. It drives
        /// IsReadOnly, CanProcess and CanChangeStatus.
        /// </summary>
        [NCExcludeFromLayout][NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "StatusRef", FieldName = "StatusTypeId")]
        public StatusTypeEnum StatusType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public short Revision { get; set; }

        /// <summary>
        /// The subquery returns the first adjustment whose AdjCntID points at this count, or null
        /// when there is none. It is computed on load and never written back.
        /// </summary>
        [NCCalculatedField(" (select top 1 tblAdj.AdjID from tblAdj where tblAdj.AdjCntID = tblCount.CntID ) ")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        public int? AdjustmentDocNo { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCReadOnly]
        public bool IsFinilized
        {
            // A null or 0 document number gives false, and any other number gives true. For
            // example, null → false, 0 → false, 57 → true.
            get {
                if (AdjustmentDocNo.HasValue) {
                    return AdjustmentDocNo.Value != 0;
                } else {
                    return false;
                }
            }
        }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public SessionInfo AppSession { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool ReloadItems
        {
            // Always false for counts.
            get { return false; }
        }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool CanProcess
        {
            // Processing is allowed only while the status type is Approved.
            get { return StatusType == StatusTypeEnum.Approved; }
        }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool CanChangeStatus
        {
            // Once the count is Closed its status can no longer change.
            get { return StatusType != StatusTypeEnum.Closed; }
        }
        #endregion

        /// <summary>The properties callers name in code (PropertyMetaData.X.PropertyName).</summary>
        public static class PropertyMetaData
        {
            /// <summary>
            /// nameof keeps these metadata names in step with the property names if a property is
            /// renamed.
            /// </summary>
            public static readonly EntityPropertyMetaData DocNo = new EntityPropertyMetaData(nameof(Count.DocNo));
            public static readonly EntityPropertyMetaData Date = new EntityPropertyMetaData(nameof(Count.Date));
            public static readonly EntityPropertyMetaData LocationRef = new EntityPropertyMetaData(nameof(Count.LocationRef));
            public static readonly EntityPropertyMetaData AccountRef = new EntityPropertyMetaData(nameof(Count.AccountRef));
            public static readonly EntityPropertyMetaData ClassRef = new EntityPropertyMetaData(nameof(Count.ClassRef));
        }
    }
}
