/*
 * Defines a problem code with a required name of at most 50 characters and an optional
 * description. ProblemCodeService stores these in tblProblemCode under the key ID, and the
 * RecordInfo attribute names the audit columns for creation and modification.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class ProblemCode : AOEntity
    {
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Name { get; set; }

        /// <summary>
        /// Maps the audit details to the CreatedDateTime, ModifiedDateTime, CreatedBy and
        /// ModifiedBy columns.
        /// </summary>
        [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime",
            CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        [NCColumn(Name = "Description")]
        public string Description { get; set; }
    }

    public class ProblemCodeService : DataServiceAttributes<ProblemCode>
    {
        #region Constructors
        public ProblemCodeService(SessionInfo session) : base(session, "tblProblemCode", "ID", RecordTypeEnum.ProblemCode,
            true)
        {
        }
        #endregion
    }

}
