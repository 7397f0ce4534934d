/*
 * Binds the base data service to tblRepairOrderItemProblemCode, keyed by ROIPCID, with flag true.
 */
namespace FenneNix
{
	public class RepairOrderItemProblemCodeService : DataServiceAttributes<RepairOrderItemProblemCode>
	{
		public RepairOrderItemProblemCodeService(SessionInfo session)
			: base(session, "tblRepairOrderItemProblemCode", "ROIPCID", RecordTypeEnum.RepairOrderItemProblemCode, true)
		{
		}
	}
}
