/*
 * Vendor address service built on the attribute-driven base, over tblVendorAddresses keyed by
 * SeqNo within VendorID. Save numbers new rows through AddressService on a shared connection and
 * inserts or updates under a hidden VendorId filter. When the row is primary, Save clears the
 * vendor's other defaults and copies the address fields onto the Vendor row. Saves run in a
 * transaction only when the service opened its own connection. Load and Delete need the vendor id,
 * and the single-key overloads throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.Web;
using FenneNix.Resources;
using System.Reflection;

namespace FenneNix
{
    public class VendorAddressService : DataServiceAttributes<VendorAddress>
    {
        public VendorAddressService(SessionInfo session) : base(session, "tblVendorAddresses", "SeqNo", RecordTypeEnum.VendorAddress) { }

        /// <summary>
        /// A lone SeqNo does not identify a row, since numbering restarts for every vendor.
        /// </summary>
        public override VendorAddress Load(int id) { throw new InvalidOperationException(); }
        public VendorAddress Load(int vendorId, int id)
        {
            // For example, vendorId 12 and id 3 give " WHERE SeqNo = 3 AND VendorID = 12".
            return Load(" WHERE SeqNo = " + id + " AND VendorID = " + vendorId);
        }

        public override bool GetIsDefaultOrPrimary(int id, int parentId = 0)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
                return Convert.ToBoolean(DB.ExecScalar(string.Format("select top 1 AddDefault from {0} where {1}={2} and [VendorID]={3}", TableName, "SeqNo", id, parentId)));
        }

        public override VendorAddress Save(VendorAddress data)
        {
            bool usingExistingDb = false;
            // A preset DB belongs to the caller, so commit and rollback below are left to that
            // caller's transaction.
            if (DB == null) { DB = AppSession.GetDBContext(); }
            else { usingExistingDb = true; }

            AddressService svc = new AddressService(AppSession);
            svc.DB = DB;
            bool isNew = false;
            if (data.Id == 0) {
                // The number is assigned before the try block, so an existing DB is used as is. If
                // the insert later fails, data keeps this Id.
                data.Id = svc.GetNextSeqNo(data.VendorRef.Id, RecordTypeEnum.Vendor);
                isNew = true;
            }

            try
            {
                if (!usingExistingDb)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                // The hidden filter carries the vendor id into the base Insert and Update. It is
                // removed afterwards, but a failure before that point leaves it in DefaultFilters.
                DefaultFilters = new List<FilterField>();
                FilterField ff = new FilterField() { IsHidden = true, FieldName = "VendorId", FilterValueArray = data.VendorRef.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                DefaultFilters.Add(ff);

                // A primary address must also be active.
                if (data.IsPrimary) { data.IsActive = true; } // can't make something primary and not Active
                if (isNew)
                {
                    data = base.Insert(data);
                }
                else
                {
                    data = base.Update(data);
                }
                DefaultFilters.Remove(ff);

                // if this one was flagged as the new primary then reset all others
                if (data.IsPrimary)
                {
                    // reset any other primaries for this vendor
                    DB.ExecNonQuery($"Update {TableName} SET AddDefault=0 WHERE VendorId  = {data.VendorRef.Id} AND SeqNo <> {data.Id}");

                    // default properties need to be set in the vendor record.
                    StringBuilder strSQL = new StringBuilder();
                    if (ExcludeProperties == null) { ExcludeProperties = new string[0]; }
                                        // Column names are taken from the Address type's
                                        // properties that are not marked NCExcludeFromSave. Each
                                        // name must exist both as a Vendor column and as a
                                        // property of the saved object.
                                        var props = new Address().GetType().GetProperties(ReflectionHelper.GetFlags(false))
                        .Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0);
                    foreach (var prop in props)
                    {
                        if (!ExcludeProperties.Contains(prop.Name))
                        {
                            dynamic dataValue = data.GetType().GetProperty(prop.Name).GetValue(data, null);
                            // A null value becomes an empty string so that ToString can be called
                            // on it.
                            if (dataValue == null) dataValue = string.Empty;
                            // A comma goes before every entry except the first, which produces a
                            // list such as "Addr1=…" followed by ",City=…".
                            strSQL.AppendLine($"{((strSQL.Length == 0)? "" :",")}{prop.Name}={DBFunc.FixString(dataValue.ToString())}");
                        }
                    }

                    if (strSQL.Length > 0)
                    {
                        // Skipped when every property is excluded, which would otherwise produce
                        // an empty SET clause.
                        DB.ExecNonQuery($" UPDATE Vendor SET {strSQL.ToString()} WHERE NCVendorID = {data.VendorRef.Id}");
                    }
                }

                if (DB.HasTransaction && !usingExistingDb) { DB.CommitTransaction(); }
            }
            catch
            {
                if (DB.HasTransaction && !usingExistingDb) { DB.RollBackTransaction(); }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return data;
        }

        /// <summary>
        /// dataText, when given, replaces data.Name as the title to check.
        /// </summary>
        public override void Unique(VendorAddress data, int id, string dataText = "")
        {
            DB = AppSession.GetDBContext();
            // basically we don't want two records w/ same title..makes absolutely no sense when you've got 100+ records in this table...
            // Not checking addeess as they can all be same thing Egt(Null)
            // also we need to use dataText if this is being read out of import (so we didn't actually set it)
            string addressTitle = data.Name;
            if(!string.IsNullOrEmpty(dataText)) { addressTitle = dataText;  }
            // Counts this vendor's other rows with the same title, excluding row id. A new record
            // passes 0, so every existing row is compared.
            using (DB.Connection)
                if (Convert.ToInt32(DB.ExecScalar(string.Format("select count(*) from {0} where {1}<>{2} and VendorID={3} and AddTitle={4}", TableName, "SeqNo", id, data.VendorRef.Id, DBFunc.FixString(addressTitle)))) > 0)
                    throw new UniqueEntityException(string.Format(ValidationErrors.Unique, PropertyNames.Name));
        }



        public override bool Delete(int id)
        {
            throw new Exception("This load method has been overriden - use Deleted(vendorId, id)");
        }

        /// <summary>
        /// The delete goes through AddressService, which throws if this address is the vendor's
        /// default.
        /// </summary>
        public bool Delete(int vendorId, int id)
        {
            AddressService svc = new AddressService(AppSession);
            return svc.Delete(id, vendorId, RecordTypeEnum.Vendor);
        }

        
    }
}
