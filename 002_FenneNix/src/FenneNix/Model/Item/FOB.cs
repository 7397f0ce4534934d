/*
 * Maps the FOB lookup record: Id in the FOBID column, Name in the FOB column, and audit fields in
 * CreatedBy, CreatedDateTime, ModifiedBy and ModifiedDateTime. The display hint pairs Id as value
 * with Name as text.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class FOB : AOEntity
    {
        #region Properties
        [NCColumn(Name = "FOBID")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Required with AllowEmptyStrings set to false rejects a name that is null, empty or only
        /// whitespace.
        /// </summary>
        [NCColumn(Name = "FOB")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedBy = "CreatedBy", CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo
        {
            get => base.RecordInfo;
            set => base.RecordInfo = value;
        }
        #endregion
    }
}
