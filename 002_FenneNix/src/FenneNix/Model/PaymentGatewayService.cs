/*
 * Stores payment gateways in the Gateways table and keeps one row flagged as the default. Save and
 * Delete each read the current default before opening a transaction. They then adjust IsDefault on
 * other rows and call the base operation inside that same transaction, rolling back and rethrowing
 * on any error. GetDefault reads the flagged row back.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class PaymentGatewayService : DataServiceAttributes<PaymentGateway>
    {
        #region Constructors
        public PaymentGatewayService(SessionInfo session) : base(session, "Gateways", "ID", RecordTypeEnum.PaymentGateway, true) { }
        #endregion

        #region Methods

        public override PaymentGateway Save(PaymentGateway data)
        {
            DB = AppSession.GetDBContext();
            int defaultId = 0;
            try
            {
                // This lookup runs only for a non-default save and looks for another row that is
                // already the default. For a new record data.Id is 0, so no row is excluded.
                if (!data.IsDefault)
                {
                    object obj = DB.ExecScalar(string.Format("select top 1 ID from {0} where [IsDefault] = 1 and  ID<>{1}", TableName, data.Id));
                    if (obj != null)
                    {
                        defaultId = System.Convert.ToInt32(obj);
                    }
                }

                DB.OpenConnection();
                DB.StartTransaction();

                // Clears the flag on every other row before saving. For a new record data.Id is 0,
                // so every existing row is cleared.
                if (data.IsDefault)
                {
                    DB.ExecNonQuery(string.Format("UPDATE [Gateways] SET [IsDefault] = 0 where ID <> {0}", data.Id));
                }

                data = base.Save(data);

                // defaultId stays 0 when this record is the default or when no other default
                // exists, so the saved row gets flagged. For example, saving a non-default gateway
                // into a table with no default makes it the default anyway.
                if (defaultId == 0)
                {
                    DB.ExecNonQuery(string.Format("UPDATE [Gateways] SET [IsDefault] = 1 where ID = {0}", data.Id));
                }

                if (DB.HasTransaction)
                    DB.CommitTransaction();

                return data;
            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            var paymentGateway = this.Load(id);
            int defaultId = 0;
            try
            {
                // Deleting the default passes the flag to another row, picked with top 1 and no
                // ordering, before this row is removed.
                if (paymentGateway.IsDefault)
                {
                    object obj = DB.ExecScalar(string.Format("select top 1 ID from {0} where ID<>{1}", TableName, id));
                    if (obj != null)
                    {
                        defaultId = System.Convert.ToInt32(obj);
                    }
                }

                DB.OpenConnection();
                DB.StartTransaction();

                if (defaultId != 0)
                {
                    DB.ExecNonQuery(string.Format("UPDATE [Gateways] SET [IsDefault] = 1 where ID = {0}", defaultId));
                }

                base.Delete(id);

                if (DB.HasTransaction)
                    DB.CommitTransaction();

                return true;
            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Returns null when no row has IsDefault set, and the first listed row when more than one
        /// does.
        /// </summary>
        public PaymentGateway GetDefault()
        {
            var filter = new List<FilterField>();
            filter.Add(new FilterField() { PropertyName = "IsDefault", FilterValueArray = "1", IsHidden = true, FieldType = DataTypeEnum.ncYesNo });
            var confList = this.List(filter);
            if (confList.Count == 0)
            {
                return null;
            }
            else
            {
                return confList.FirstOrDefault();
            }
        }

        #endregion
    }
}
