/*
 * Gives ReceiverBase records a data service over the tblBill table, keyed by BillID.
 */
namespace FenneNix {
public class ReceiverBaseService : DataServiceAttributes<ReceiverBase> {

	public ReceiverBaseService(SessionInfo session): base(session, "tblBill", "BillID", FenneNix.RecordTypeEnum.ReceiverBase, false) { 
	}
}
}
