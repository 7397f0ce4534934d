/*
 * Reads and writes customer and vendor address rows through raw SQL, choosing the table and key
 * columns from the record type: Customer maps to tblAddresses keyed by AddSourceId and AddSeqNo,
 * and any other type maps to tblVendorAddresses keyed by VendorId and SeqNo. Every database method
 * uses the DB property, creates it from the session when unset, and passes it to
 * DBFunc.HandleCloseConnection in finally, so a caller can assign DB to share one connection
 * across services. Save builds a stored-procedure call that also numbers new records, then clears
 * AddDefault on the owner's other rows when the saved row is primary. Load joins lookup tables for
 * customers and adds custom fields. Sequence numbers count separately within each owner.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace FenneNix
{
    public class AddressService
    {

        private SessionInfo _session;

        public AddressService(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>
        /// Stays null until a method creates it from the session, and is then kept on the instance.
        /// The customer and vendor address services set it beforehand so that numbering runs on
        /// their connection.
        /// </summary>
        internal DBConn DB { get; set; }
        public SavedAddress Save(SavedAddress data, int nameId, RecordTypeEnum nameType)
        {
            // Built before anything is executed because BuildSaveSQL assigns data.Id to new
            // records, and the reset query below needs that Id.
            string sql = BuildSaveSQL(data, nameId, nameType);
            if (DB == null) { DB = _session.GetDBContext(); }
            try
            {
                DB.ExecNonQuery(sql);
                // if this is flagged as the new primary then reset all others
                if (data.IsPrimary)
                {
                    string table = getTable(nameType);
                    string foreignKey = nameType == RecordTypeEnum.Customer ? "AddSourceId" : "VendorId";
                    string primaryKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";
                    // Both tables name the flag AddDefault. For example, nameId 7 and data.Id 3
                    // give "Update tblAddresses SET AddDefault=0 WHERE AddSourceId = 7 AND
                    // AddSeqNo <> 3", which leaves row 3 as the single default.
                    DB.ExecNonQuery($"Update {table} SET AddDefault=0 WHERE {foreignKey} = {nameId} AND {primaryKey} <> {data.Id}");
                }
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return data;
        }

        /// <summary>
        /// Returns a CustomerAddress or a VendorAddress typed as SavedAddress. When no row matches,
        /// the new empty object is returned rather than null, with its Id left unset.
        /// </summary>
        public SavedAddress Load(int id, int nameId, RecordTypeEnum nameType)
        {
            SavedAddress rec = null;
            string strSelect;
            String tableName = getTable(nameType);
            strSelect = $" select {tableName}.*";
            string strFrom = $" from {tableName}";

            if (nameType == RecordTypeEnum.Customer)
            {
                rec = new CustomerAddress();
                // customer stuff
                strSelect += ",SalesTaxCode.Name AS SalesTaxCodeRef, ItemSalesTax.Name AS ItemSalesTaxRef, tblLocations.LocLocation as LocationRef ";
                // The joined names are aliased as LocationRef, SalesTaxCodeRef and
                // ItemSalesTaxRef, so that DBEntityRefValue below can pair each id column with its
                // display name.
                strFrom += @" LEFT OUTER JOIN  tblLocations ON tblAddresses.AddLocID = tblLocations.LocID LEFT OUTER JOIN  ItemSalesTax ON tblAddresses.AddItemSalesTaxRef = ItemSalesTax.NCItemSalesTaxID LEFT OUTER JOIN  SalesTaxCode ON tblAddresses.AddSalesTaxCodeRef = SalesTaxCode.NCSalesTaxCodeID ";
                strFrom += $" WHERE AddSourceID = {nameId} AND AddSeqNo = {id}";
            }
            else
            {
                rec = new VendorAddress();
                strFrom += $" WHERE VendorID = {nameId} AND SeqNo = {id}";
            }

            if (DB == null) { DB = _session.GetDBContext(); }

            SqlDataReader dr = null;
            try
            {
                var cfDataService = new CustomFieldDataService(_session);
                cfDataService.DB = DB;
                // The custom-field schema for this table is read on the same DB before the reader
                // opens. PopulateCustomField uses it for each row.
                var cfDefs = cfDataService.LoadCustomFieldSchema(false, tableName);

                dr = DB.ExecReader(strSelect + strFrom);
                // The key pair should match at most one row; if several matched, the last one read
                // would win.
                while (dr.Read())
                {
                    rec.Id = id;
                    LoadSharedProperties(dr, rec, tableName);
                    if (nameType == RecordTypeEnum.Customer)
                    {
                        var cutomerAddr = (CustomerAddress)rec; // should be save since test for nameType at the beginning
                        cutomerAddr.Website = DBFunc.DBStringValue(dr, "AddWebsite", "");
                        cutomerAddr.LocationRef = DBFunc.DBEntityRefValue(dr, "AddLocID", "LocationRef", "", "");
                        cutomerAddr.SalesTaxCodeRef = DBFunc.DBEntityRefValue(dr, "AddSalesTaxCodeRef", "SalesTaxCodeRef", "", "");
                        cutomerAddr.ItemSalesTaxRef = DBFunc.DBEntityRefValue(dr, "AddItemSalesTaxRef", "ItemSalesTaxRef", "", "");
                    }

                    // Runs for both record types, because custom fields are keyed by the table
                    // name.
                    rec.CustomFields = cfDataService.PopulateCustomField(dr, tableName, cfDefs);
                }
            }
            catch { throw; }
            finally
            {
                if (dr != null) { dr.Close(); }
                DBFunc.HandleCloseConnection(DB);
            }

            return rec;
        }

        public SavedAddress LoadPrimary(int nameId, RecordTypeEnum nameType)
        {
            // If no default row exists and the scalar comes back null, Convert.ToInt32 yields 0,
            // so Load is asked for sequence 0 and returns an empty record.
            int primarySeqNo = GetPrimarySeqNo(nameId, nameType);
            return Load(primarySeqNo, nameId, nameType);
        }

        public int GetPrimarySeqNo(int nameId, RecordTypeEnum nameType)
        {
            string table = getTable(nameType);
            string foreignKey = nameType == RecordTypeEnum.Customer ? "AddSourceId" : "VendorId";
            string primaryKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";

            if (DB == null) { DB = _session.GetDBContext(); }
            try
            {
                string sql = $"SELECT TOP 1 {primaryKey} FROM {table} WHERE AddDefault = 1 AND {foreignKey} = {nameId}";
                return Convert.ToInt32(DB.ExecScalar(sql));
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Returns the first matching sequence number for an exact title within one owner. A null
        /// scalar converts to 0.
        /// </summary>
        public int GetSeqNoByName(string name, int nameId, RecordTypeEnum nameType)
        {
            string table = getTable(nameType);
            string foreignKey = nameType == RecordTypeEnum.Customer ? "AddSourceId" : "VendorId";
            string primaryKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";

            if (DB == null) { DB = _session.GetDBContext(); }
            try
            {
                string sql = $"SELECT TOP 1 {primaryKey} FROM {table} WHERE [AddTitle] = {DBFunc.FixString(name)} AND {foreignKey} = {nameId}";
                return Convert.ToInt32(DB.ExecScalar(sql));
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        private string getTable(RecordTypeEnum nameType)
        {
            // Only Customer selects the customer table; every other value, not just Vendor,
            // selects the vendor table.
            return nameType == RecordTypeEnum.Customer ? "tblAddresses" : "tblVendorAddresses";
        }

        /// <summary>
        /// Both address tables share these Add-prefixed column names, so one reader works for
        /// either. Missing text defaults to an empty string and missing flags to false.
        /// </summary>
        private void LoadSharedProperties(SqlDataReader dr, SavedAddress addr, string tableName)
        {
            addr.Name = DBFunc.DBStringValue(dr, "AddTitle", "");
            addr.Addr1 = DBFunc.DBStringValue(dr, "AddAddr1", "");
            addr.Addr2 = DBFunc.DBStringValue(dr, "AddAddr2", "");
            addr.Addr3 = DBFunc.DBStringValue(dr, "AddAddr3", "");
            addr.Addr4 = DBFunc.DBStringValue(dr, "AddAddr4", "");
            addr.City = DBFunc.DBStringValue(dr, "AddCity", ""); ;
            addr.State = DBFunc.DBStringValue(dr, "AddState", ""); ;
            addr.Zip = DBFunc.DBStringValue(dr, "AddZip", ""); ;
            addr.Country = DBFunc.DBStringValue(dr, "AddCountry", "");
            addr.Contact = DBFunc.DBStringValue(dr, "AddContact", "");
            addr.AltContact = DBFunc.DBStringValue(dr, "AddAltContact", "");
            addr.Phone = DBFunc.DBStringValue(dr, "AddPhone", "");
            addr.AltPhone = DBFunc.DBStringValue(dr, "AddAltPhone", "");
            addr.Fax = DBFunc.DBStringValue(dr, "AddFax", "");
            addr.Email = DBFunc.DBStringValue(dr, "AddEmail", "");            
            addr.IsActive = DBFunc.DBBoolValue(dr, "AddIsActive", false);
            addr.IsPrimary = DBFunc.DBBoolValue(dr, "AddDefault", false);
        }

        /// <summary>
        /// Numbering is local to the owner. If owner 7 has rows 1, 2 and 5, the result is 6. With
        /// no rows, isnull turns the max into 0 and the result is 1.
        /// </summary>
        public int GetNextSeqNo(int nameId, RecordTypeEnum nameType)
        {
            string tableName = getTable(nameType);
            string idKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";
            string nameIdKey = nameType == RecordTypeEnum.Customer ? "AddSourceId" : "VendorId";

            if (DB == null) { DB = _session.GetDBContext(); }
            int nextSeqNo = 0;
            try
            {
                string strMax = $"SELECT isnull(max({idKey}),0)+ 1 FROM {tableName} WHERE {nameIdKey} = {nameId}";
                nextSeqNo = Convert.ToInt32(DB.ExecScalar(strMax));
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return nextSeqNo;
        }

        /// <summary>
        /// Returns the highest sequence number with this title for the owner, or 0 through isnull
        /// when none match. Unlike GetSeqNoByName, several rows with the same title resolve to the
        /// largest number.
        /// </summary>
        public int GetSeqNoByTitle(string title, int nameId, RecordTypeEnum nameType)
        {
            string tableName = getTable(nameType);
            string idKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";
            string nameIdKey = nameType == RecordTypeEnum.Customer ? "AddSourceID" : "VendorId";

            if (DB == null) { DB = _session.GetDBContext(); }
            int nextSeqNo = 0;
            try
            {
                string strMax = $"SELECT isnull(max({idKey}),0) FROM {tableName} WHERE {nameIdKey} = {nameId} AND AddTitle = {DBFunc.FixString(title)}";

                nextSeqNo = Convert.ToInt32(DB.ExecScalar(strMax));
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return nextSeqNo;

        }

        /// <summary>
        /// Emits a positional EXEC: owner id, Id, active flag, primary flag, the fifteen text
        /// fields, a literal NULL, the custom-field fragment, then four customer-only values. This
        /// order must match the stored procedure's parameter list. As a side effect, it sets
        /// data.Id on new records.
        /// </summary>
        private string BuildSaveSQL(SavedAddress data, int nameId, RecordTypeEnum nameType)
        {
            string table = getTable(nameType);
            StringBuilder strSQL = new StringBuilder();
            if (data.Id == 0) { data.Id = GetNextSeqNo(nameId, nameType); }
            if (nameType == RecordTypeEnum.Customer) { strSQL.Append("EXEC sp_Save_CustomerAddress "); }
            else { strSQL.Append("EXEC sp_Save_VendorAddress "); }
            strSQL.AppendLine($"{nameId},{data.Id},{DBFunc.FixBool(data.IsActive)},{DBFunc.FixBool(data.IsPrimary)}"); 
            strSQL.AppendLine($",{DBFunc.FixString(data.Name)},{DBFunc.FixString(data.Addr1)},{DBFunc.FixString(data.Addr2)},{DBFunc.FixString(data.Addr3)},{DBFunc.FixString(data.Addr4)}"); 
            strSQL.AppendLine($",{DBFunc.FixString(data.City)},{DBFunc.FixString(data.State)},{DBFunc.FixString(data.Zip)},{DBFunc.FixString(data.Country)},{DBFunc.FixString(data.Contact)}"); 
            strSQL.AppendLine($",{DBFunc.FixString(data.AltContact)},{DBFunc.FixString(data.Email)},{DBFunc.FixString(data.Fax)},{DBFunc.FixString(data.Phone)},{DBFunc.FixString(data.AltPhone)},{"NULL"}"); 
            var svc = new CustomFieldDataService(_session);
            // The custom-field values sit between the shared arguments and the customer-only tail,
            // so the procedures must declare them in that position.
            strSQL.AppendLine(svc.BuildSQL(data.CustomFields, table, SQLStmtTypeEnum.ncSP).ToString());
            if (nameType == RecordTypeEnum.Customer)
            {
                // The cast requires a CustomerAddress whenever nameType is Customer, and otherwise
                // throws InvalidCastException.
                var customerAddr = (CustomerAddress)data;
                strSQL.AppendLine($",{DBFunc.FixEntityRef(customerAddr.SalesTaxCodeRef)},{DBFunc.FixEntityRef(customerAddr.ItemSalesTaxRef)},{DBFunc.FixEntityRef(customerAddr.LocationRef)},{DBFunc.FixString(customerAddr.Website)}");
            }

            return strSQL.ToString();
        }

        /// <summary>
        /// Refuses to delete the owner's default address. When no row matches, the null scalar
        /// converts to false, the DELETE affects nothing, and true is still returned.
        /// </summary>
        public bool Delete(int id, int nameId, RecordTypeEnum nameType)
        {
            string table = getTable(nameType);
            string foreignKey = nameType == RecordTypeEnum.Customer ? "AddSourceId" : "VendorId";
            string primaryKey = nameType == RecordTypeEnum.Customer ? "AddSeqNo" : "SeqNo";

            if (DB == null) { DB = _session.GetDBContext(); }

            try
            {
                // it is illegal to delete the default
                if (Convert.ToBoolean(DB.ExecScalar($"select AddDefault FROM {table} WHERE {foreignKey} = {nameId} AND {primaryKey} = {id}")))
                {
                    throw new Exception(Resources.ValidationErrors.AttemptToDeletePrimary);
                }
                
                string strSQL = $"DELETE  FROM {table} WHERE {foreignKey} = {nameId} AND {primaryKey} = {id}";
                DB.ExecNonQuery(strSQL);
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return true;
        }
    }
}
