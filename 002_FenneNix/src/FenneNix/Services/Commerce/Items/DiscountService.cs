/*
 * Discount service whose base is set up with the ItemDiscount table and its key column, and which
 * adds a query for one discount's rate.
 */
using System;
using System.Linq;

namespace FenneNix
{
    public class DiscountService : DataServiceAttributes<Discount>
    {
        public DiscountService(SessionInfo session)
            : base(session, "ItemDiscount", "NCItemDiscountID", RecordTypeEnum.Discount, true)
        {
        }

        public decimal GetRate(int discountId)
        {
            decimal rate = 0;
            // Gets a context from the session when none is set yet.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            // The connection is disposed when the block ends.
            using (DB.Connection)
            {
                // isnull turns a NULL DiscountRate into 0.
                rate = Convert.ToDecimal(DB.ExecScalar("Select Top 1 isnull(DiscountRate,0) from ItemDiscount where NCItemDiscountID=" + discountId));
            }
            return rate;
        }
    }
}
