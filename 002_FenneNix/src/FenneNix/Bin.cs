/*
 * Storage bin inside a location, keyed by BinID in tblBin and shown as a child of its location.
 * New bins start active, available and with an empty, non-null location reference, and the
 * inherited audit block is kept out of load, save, layout and role handling. IsDefault and
 * IsActive are acted on by BinService.Save when the bin is stored.
 */
namespace FenneNix
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name", ChildOfProperty = "LocationRef")]
    public class Bin : AOEntity
    {
        public Bin()
        {
            IsActive = true;
            LocationRef = new EntityRef();
            IsAvailable = true;
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name = "BinID")]
        [NCReadOnly]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Required, yet joined with a left join, so a bin whose location row is missing still
        /// loads.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "LocID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Location)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public override bool IsActive { get => base.IsActive; set => base.IsActive = value; }

        [NCColumn(Name = "BinName")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// When saved as true, BinService.Save clears the flag on the other bins of the same
        /// location.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsDefault { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsAvailable { get; set; }
    }

}
