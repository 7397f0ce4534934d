/*
 * Saves an item-customer link only when no other row has the same item, customer and customer part
 * number. That rule replaces the base Unique check, which is overridden here to do nothing.
 */
using System;

namespace FenneNix
{
    public class ItemCustomerService : DataServiceAttributes<ItemCustomer>
    {
        #region Constructors
        public ItemCustomerService(SessionInfo session) : base(session, "ItemCustomer", "ICID", RecordTypeEnum.ItemCustomer, true) { }
        #endregion

        #region Methods

        public override ItemCustomer Save(ItemCustomer data)
        {
            if (this.IsDuplicate(data.Id, data.ItemRef.Id, data.CustomerRef.Id, data.CustomerPartNo))
            {
                throw new Exception(Resources.ValidationErrors.DuplicateItem);
            }
            return base.Save(data);
        }

        /// <summary>
        /// Counts rows that match all three values while leaving out this ICID, so editing a record
        /// does not clash with itself. A count of 1 or more means a duplicate.
        /// </summary>
        public bool IsDuplicate(int itemcustomerid, int itemid, int customerid, string customerpartno)
        {
            // Reuses a DB context that is already set and fetches one from the session only when
            // none exists.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            try
            {
                string sql = string.Format(" SELECT COUNT(ICID) AS Expr1 FROM ItemCustomer WHERE ItemID ={0} AND CustomerID = {1} AND  CustomerNo = {2} AND ICID <> {3}",
                                                                        itemid, customerid, DBFunc.FixString(customerpartno), itemcustomerid);
                int cnt = Convert.ToInt32(DB.ExecScalar(sql));
                return cnt >= 1;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override void Unique(ItemCustomer data, int id, string dataText = "")
        {
            return;
        }

        #endregion
    }
}
