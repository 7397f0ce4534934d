/*
 * Data service for CustomerLedgerAppliedSalesDoc rows in CustomerLedgerApplied; it only overrides
 * Save to add the save and display preparation.
 */
namespace FenneNix
{
    public class CustomerLedgerAppliedSalesDocService : DataServiceAttributes<CustomerLedgerAppliedSalesDoc>
    {
        public CustomerLedgerAppliedSalesDocService(SessionInfo session)
            : base(session, "CustomerLedgerApplied", "ID", RecordTypeEnum.CustomerLedgerAppliedSalesDoc, true) { }

        public override CustomerLedgerAppliedSalesDoc Save(CustomerLedgerAppliedSalesDoc data)
        {
            // SetForSave must precede base.Save, and SetForDisplay(true) runs on the returned
            // object.
            data.SetForSave();
            data = base.Save(data);
            data.SetForDisplay(true);
            return data;
        }
    }
}
