/*
 * Maps steps onto tblProcess, with ProcessID as the Id and ProcessName as the name, and gives new
 * steps a default location. StepService protects the step whose Id equals
 * SystemConsts.DefaultBOMStep: deleting it throws a UIException, and saving it always leaves it
 * active.
 */
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;


namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Step : AOEntity
    {
        public Step()
        {
            // New steps start at SystemConsts.DefaultLocation.
            LocationRef = new EntityRef { Id = SystemConsts.DefaultLocation };
        }

        [NCColumn(Name = "ProcessID")]
        [JsonProperty("Id")]
        public override int Id { get; set; }

        [NCColumn(Name = "ProcessName")]
        [JsonProperty("Name")]
        [Required(AllowEmptyStrings = false,
          ErrorMessageResourceName = "Required",
          ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen",
              ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "CreatedDateTIme", CreatedBy = "CreatedBy",
        ModifiedBy = "ModifiedBy", ModifiedDate = "ModifiedDateTime")]
        public override RecordInfoDetail RecordInfo { get; set; }

        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblLocations",
            ForeignKey = "LocationID", PrimaryKey = "LocID",
            PrimaryName = "LocLocation", Type = JoinTypeEnum.Left)]
        public EntityRef LocationRef { get; set; }

        [NCColumn(Name = "ProcessDescription")]
        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Description { get; set; }

    }

    public class StepService : DataServiceAttributes<Step>
    {
        public StepService(SessionInfo session) : base(session, "tblProcess", "ProcessID", RecordTypeEnum.Step, false)
        {
        }

        public override bool Delete(int id)
        {
            // The check runs before base.Delete, so the protected row is never reached.
            if (id == SystemConsts.DefaultBOMStep)
            {
                throw new UIException(ValidationErrors.CannotDeleteSystemRecord);
            }

            return base.Delete(id);
        }

        public override Step Save(Step data)
        {
            // Forces the protected step active whatever the caller sent, so it cannot be
            // deactivated through Save.
            if(data.Id == SystemConsts.DefaultBOMStep)
            {
                data.IsActive = true;
            }

            return base.Save(data);
        }
    }
}
