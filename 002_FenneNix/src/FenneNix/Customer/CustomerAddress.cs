using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;

namespace FenneNix
{
    /// <summary>
    /// Service for customer addresses in tblAddresses. A row is identified by the pair AddSourceID
    /// (customer) and AddSeqNo, so single-key entry points are replaced by two-key overloads.
    /// </summary>
    public class CustomerAddressService : DataServiceAttributes<CustomerAddress>
    {
        public CustomerAddressService(SessionInfo session) : base(session, "tblAddresses", "AddSeqNo", RecordTypeEnum.CustomerAddress) { }

        /// <summary>
        /// A lone id cannot find a row because AddSeqNo repeats across customers. Use
        /// Load(customerId, id).
        /// </summary>
        public override CustomerAddress Load(int id) { throw new InvalidOperationException(); }
        public CustomerAddress Load(int customerId, int id)
        {
            // Both keys are required because AddSeqNo restarts for each customer. For example,
            // customers 7 and 9 can each own address 1.
            return Load(" WHERE AddSeqNo = " + id + " AND   AddSourceID = " + customerId);            
        }

        /// <summary>
        /// parentId is the customer id. With the default 0 the query filters on AddSourceID=0.
        /// </summary>
        public override bool GetIsDefaultOrPrimary(int id, int parentId = 0)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
                return Convert.ToBoolean(DB.ExecScalar(string.Format("select top 1 AddDefault from {0} where {1}={2} and AddSourceID={3}", TableName, "AddSeqNo", id, parentId)));
        }

        public override CustomerAddress Save(CustomerAddress data)
        {
            // If a caller has already set DB, this save joins that caller's connection and
            // transaction and leaves commit or rollback to it.
            bool usingExistingDb = false;
            if (DB == null) { DB = AppSession.GetDBContext(); }
            else { usingExistingDb = true; }

            AddressService svc = new AddressService(AppSession);
            svc.DB = DB;
            bool isNew = false;
            if(data.Id == 0) {
               // The sequence number is taken before the transaction starts. It is the customer's
               // highest AddSeqNo plus one, so existing 1, 2 and 5 give 6.
               data.Id = svc.GetNextSeqNo(data.CustomerRef.Id, RecordTypeEnum.Customer);
               isNew = true;
            }

            try
            {
                if (!usingExistingDb)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                // The hidden AddSourceID filter is present only around the base Insert/Update call
                // and is removed afterwards.
                DefaultFilters = new List<FilterField>();
                FilterField ff = new FilterField() { IsHidden = true, FieldName = "AddSourceID", FilterValueArray = data.CustomerRef.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                DefaultFilters.Add(ff);

                if (data.IsPrimary) { data.IsActive = true; } // can't make something primary and not Active
                if (isNew)
                {
                    data = base.Insert(data);
                } else
                {
                    data = base.Update(data);
                }
                DefaultFilters.Remove(ff);

                // if this one was flagged as the new primary then reset all others
                if (data.IsPrimary)
                {
                    // reset any other primaries for this customer
                    DB.ExecNonQuery($"Update {TableName} SET AddDefault=0 WHERE AddSourceId  = {data.CustomerRef.Id} AND AddSeqNo <> {data.Id}");

                    // default tax options need to be set in the customer record.  this should be done in addition to properties below
                    DB.ExecNonQuery($" update customer set ItemSalesTaxRef={((data.ItemSalesTaxRef.IsNullOrZero())? "null" : data.ItemSalesTaxRef.Id.ToString())}, SalesTaxCodeRef = {((data.SalesTaxCodeRef.IsNullOrZero())? "null": data.SalesTaxCodeRef.Id.ToString())} where NCCustomerID = {data.CustomerRef.Id}");

                    // default properties need to be set in the customerequivalent.
                    StringBuilder strSQL = new StringBuilder();
                    // A null exclude list is treated as empty, so every ship field below is copied
                    // to the customer.
                    if(ExcludeProperties == null) { ExcludeProperties = new string[0]; }
                    // please note AddTitle is handled seperately because Customer.Name is primarily obtained from Company name. If the user wants to change it it needs to be done in Customer record which is handled seperately <<Used to avoid unique record error
                    if(!ExcludeProperties.Contains("Addr1")) { strSQL.AppendLine($"ShipAddr1={DBFunc.FixString(data.Addr1)}"); }
                    // A comma is prefixed only once something is already in the builder. Any
                    // subset of exclusions still yields a valid SET list; excluding Addr1 makes
                    // ShipAddr2 the first assignment.
                    if (!ExcludeProperties.Contains("Addr2")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipAddr2={DBFunc.FixString(data.Addr2)}"); }
                    if (!ExcludeProperties.Contains("Addr3")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipAddr3={DBFunc.FixString(data.Addr3)}"); }
                    if (!ExcludeProperties.Contains("Addr4")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipAddr4={DBFunc.FixString(data.Addr4)}"); }
                    if (!ExcludeProperties.Contains("City")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipCity={DBFunc.FixString(data.City)}"); }
                    if (!ExcludeProperties.Contains("State")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipState={DBFunc.FixString(data.State)}"); }
                    if (!ExcludeProperties.Contains("Zip")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipZip={DBFunc.FixString(data.Zip)}"); }
                    if (!ExcludeProperties.Contains("Country")) { strSQL.AppendLine($"{((strSQL.Length > 0) ? "," : "")}ShipCountry={DBFunc.FixString(data.Country)}"); }

                    // If all eight fields are excluded, the customer update is skipped instead of
                    // sending an empty SET.
                    if(strSQL.Length > 0)
                    {
                        DB.ExecNonQuery($" UPDATE Customer SET {strSQL.ToString()} WHERE NCCustomerID = {data.CustomerRef.Id}");
                    }
                    
                }

                // The transaction is committed only when this call opened it.
                if (DB.HasTransaction && !usingExistingDb) { DB.CommitTransaction(); }
            }
            catch
            {
                // The rollback covers the address write, the primary reset and both customer
                // updates together, and the original exception is then rethrown.
                if (DB.HasTransaction && !usingExistingDb) { DB.RollBackTransaction(); }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return data;
        }

        public override bool Delete(int id)
        {
            // A single-id delete is blocked for the same reason as Load(int).
            throw new Exception("This load method has been overriden - use Deleted(customerid, id)");
        }

        /// <summary>
        /// Deletion goes through AddressService, which refuses to remove the primary address.
        /// </summary>
        public bool Delete(int customerId, int id)
        {
            AddressService svc = new AddressService(AppSession);
            return svc.Delete(id, customerId, RecordTypeEnum.Customer);            
        }

        /// <summary>
        /// Titles must be unique per customer. The row being saved (id) is left out of the count,
        /// so re-saving under its own title passes.
        /// </summary>
        public override void Unique(CustomerAddress data, int id, string dataText = "")
        {
            DB = AppSession.GetDBContext();
            // basically we don't want two records w/ same title..makes absolutely no sense when you've got 100+ records in this table...
            // Not checking addeess as they can all be same thing Egt(Null)
            string addressTitle = data.Name;
            // A non-empty dataText replaces data.Name as the title that is checked.
            if (!string.IsNullOrEmpty(dataText)) { addressTitle = dataText; }
            using (DB.Connection)
                if (Convert.ToInt32(DB.ExecScalar(string.Format("select count(*) from {0} where {1}<>{2} and AddSourceID={3} and AddTitle={4}", TableName, "AddSeqNo", id, data.CustomerRef.Id, DBFunc.FixString(addressTitle)))) > 0)
                    throw new UniqueEntityException(string.Format(ValidationErrors.Unique, PropertyNames.Name));
        }
    }
}
