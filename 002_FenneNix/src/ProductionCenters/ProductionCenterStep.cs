/*
 * Defines one step of a production center: a row in ProductionCenterSteps that pairs a production
 * center with a process. Both references use Left joins, so a step can still load when the
 * referenced center or process row is missing. ProductionCenterStepService provides persistence
 * under the key ID.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{

    /// <summary>
    /// Implements IAORecord directly rather than extending AOEntity, so it has only the Id and the
    /// two references declared here.
    /// </summary>
    public class ProductionCenterStep : IAORecord
    {
        #region Attributes

        [NCColumn(Name = "ID")]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ProductionCenter", ForeignKey = "ProdCenterID",
             PrimaryKey = "ProdCenterID", PrimaryName = "Name",
             Type = JoinTypeEnum.Left)]
        public EntityRef ProductionCenterRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblProcess", ForeignKey = "ProcessID",
            PrimaryKey = "ProcessID", PrimaryName = "ProcessName",
            Type = JoinTypeEnum.Left)]
        public EntityRef ProcessRef { get; set; }

        #endregion
    }

    public class ProductionCenterStepService : DataServiceAttributes<ProductionCenterStep>
    {
        #region Constructors
        public ProductionCenterStepService(SessionInfo session) : base(session, "ProductionCenterSteps", "ID",
            RecordTypeEnum.ProductionCenter, true)
        {
        }
        #endregion
    }

}
