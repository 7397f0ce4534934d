/*
 * Defines an RMA type with a required name and a required repair type, and a service that stores
 * these types in tblRMAType under the key ID. New instances start with IsDefault set to true. The
 * repair type is resolved from refRepairType by ID and displayed by Name.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{

    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class RMAType: AOEntity
    {
        #region Constructor
        public RMAType()
        {
            // Every new RMAType starts as default until a caller sets IsDefault to false.
            IsDefault = true;
        }
        #endregion

        #region Attributes
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime",
                             CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        /// <summary>
        /// Required is checked on the reference object, while the Left join still lets a row load
        /// when its repair-type row is missing.
        /// </summary>
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "refRepairType", ForeignKey = "RepairTypeID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef RepairTypeRef { get; set; }

        [NCColumn(Name = "IsDefault")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }
        #endregion
    }

    public class RMATypeService : DataServiceAttributes<RMAType>
    {
        #region Constructors
        public RMATypeService(SessionInfo session) : base(session, "tblRMAType", "ID", RecordTypeEnum.RMAType, true)
        {
        }
        #endregion
    }

}
