/*
 * Persists customer types in the CustomerType table through the shared data service. Save for an
 * existing type first writes the type's price level onto every Customer row of that type and then
 * saves the type. Both steps share one transaction, so a failure rolls back the customer price
 * update too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using System.Transactions;
using FenneNix.Synchronization;

namespace FenneNix
{
    public class CustomerTypeService : DataServiceAttributes<CustomerType>
    {
        public CustomerTypeService(SessionInfo session)
            : base(session, "CustomerType", "NCCustomerTypeID", RecordTypeEnum.CustomerType, true) { }

        [Obsolete]
        public List<CustomerType> GetCustomerType()
        {
            // Returns the same list as List.
            return this.List();
        }

        /// <summary>
        /// modified to update the price on customer record
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override CustomerType Save(CustomerType data)
        {
            try
            {
                DB = this.AppSession.GetDBContext();
                DB.OpenConnection();
                DB.StartTransaction();
                // New types (Id 0) skip the customer update. A price level that is null or has id
                // 0 writes NULL into PriceNameID.
                if (data.Id != 0)
                {
                    string sqlUpdatePriceId = string.Format("UPDATE [Customer] SET [PriceNameID] = {0} WHERE [Type]={1}",
                        EntityRefExtensions.IsNullOrZero(data.PriceLevelRef) ? "NULL" : data.PriceLevelRef.Id.ToString(), data.Id);
                    DB.ExecNonQuery(sqlUpdatePriceId);
                }
                data = base.Save(data);
                DB.CommitTransaction();
                return data;
            }
            catch
            {
                DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
