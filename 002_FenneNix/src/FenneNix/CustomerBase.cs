/*
 * Persists one customer or lead, with its primary contact and primary ship address, as a single
 * row of the Customer table using attribute-mapped columns. Save runs the main-row save and the
 * primary ship address save on one shared DB context inside a single transaction. For customers
 * with an account number, a duplicate check can run first, depending on a company preference.
 * After the connection closes, Save and Delete hand a copy of the session to a background task
 * that raises alerts. AppSession must be set before Save, Delete or Load, or they throw
 * MissingSessionInfoException.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// Base class for all Customer and Leads
    /// Lead class inherits from Customer
    /// </summary>
    public class CustomerBase : AOComplexSyncedEntity
    {
        #region Initializers

        /// <summary>
        /// Sets the session before SetDefaults, so a new instance has its session and non-null
        /// collections from the start.
        /// </summary>
        public CustomerBase(SessionInfo session) { AppSession = session; SetDefaults(); }

        /// <summary>
        /// Leaves AppSession null, so Save, Delete and Load throw until a caller assigns it.
        /// </summary>
        public CustomerBase() { SetDefaults(); }

        #endregion

        #region Session and CRUD Related

        /// <summary>
        /// The session is runtime context only; the attributes keep it out of database mapping and
        /// JSON.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, JsonIgnore]
        public SessionInfo AppSession { get; set; }
        /// <summary>
        /// Customers and leads share this table and id column; they are told apart by IsLead and
        /// the record type passed to the data service.
        /// </summary>
        string _table = "Customer";
        string _idCol = "NCCustomerID";
        /// <summary>
        /// Entries in excludedProperties are passed to the main-row save. Entries containing
        /// "PrimaryShipAddress." also go to the ship address save with that prefix removed, so
        /// "PrimaryShipAddress.Zip" becomes "Zip".
        /// </summary>
        public void Save(string[] excludedProperties = null)
        {
            var data = this;

            var rType = RecordTypeEnum.Customer;
            // Captured before anything is saved, so the alert reports Create when the caller
            // passed Id 0 and Modify otherwise.
            bool isCreate = data.Id == 0;

            //see if it actually lead and make sure that the value is true
            if (this is Lead)
            {
                rType = RecordTypeEnum.Lead;
                // Forces the flag on, so a Lead is saved as one even if the caller never set
                // IsLead.
                data.IsLead = true;
            }

            // Thrown before any database work, so a missing session writes nothing.
            if (AppSession == null) throw new MissingSessionInfoException();

            var dbpData = new DataServiceAttributes<CustomerBase>(AppSession, _table, _idCol, rType);
            // This context is later given to the address service, so both saves join the same
            // transaction.
            dbpData.DB = AppSession.GetDBContext();
            //if customer and has account, check that account is unique
            if(rType == RecordTypeEnum.Customer)
            {
                var customer = (Customer)data;
                if (!string.IsNullOrEmpty(customer.AccountNumber))
                {
                    //check if preference allows customer to have duplicate account numbers
                    var cpService = new CompanyPrefService(AppSession);
                    // The preference defaults to false, so the duplicate check runs only when a
                    // company turns it on.
                    var duplicateCompanyPref = cpService.GetPrefValue("PreventDuplicateAccountNo", typeof(bool), false);


                    if (duplicateCompanyPref)
                    {
                        // Counts rows other than this one with the same account number. For a new
                        // record Id is 0, so every existing row is compared. The account number is
                        // passed through FixString before it goes into the SQL.
                        string query = $" select count(*) from {dbpData.TableName} where {dbpData.IdCol} <> {data.Id} AND AccountNumber = {DBFunc.FixString(customer.AccountNumber)}";
                        using (dbpData.DB.Connection)
                        {
                            // Example: account "A100" is on record 7 and record 9 is being saved,
                            // so the count is 1 and a UIException names "A100". This runs before
                            // the transaction opens, so nothing has been written yet.
                            if (Convert.ToInt32(dbpData.DB.ExecScalar(query)) > 0) throw new UIException(string.Format(ValidationErrors.AccountNumberInUse, customer.AccountNumber));
                        }
                    }
                }
            }

            // Applies the caller's exclusions, unprefixed, to the main Customer row save.
            dbpData.ExcludeProperties = excludedProperties;
            dbpData.DB.OpenConnection();
            try
            {
                // Every write from here to the commit, including the stored procedure and the ship
                // address save, is part of this transaction.
                dbpData.DB.StartTransaction();
                // A null or empty FullName falls back to Name, so the row always gets a FullName
                // when Name is set.
                if (data.FullName == null || data.FullName.Length == 0)
                {
                    data.FullName = data.Name;
                }
                //if onHOLD flag is changed, update relevant sales orders according to dependency rules
                if(this is Customer)
                {
                    //Consider On hold status of customer before Edit
                    dbpData.DB.ExecNonQuery($"exec sp_UpdateSalesOrderStatusAfterEditCustomerOnHold {this.Id},{DBFunc.FixBool(((Customer)this).OnCreditHold)}");
                }

                // The record returned by the data service replaces data, so the steps that follow
                // and the background alert use the saved instance.
                data = dbpData.Save(data);
                //make sure there is at least 1 contact
                if (data.Contacts.Count == 0)
                {
                    // A record that comes back with no contacts gets one in-memory contact, marked
                    // primary and named "Primary".
                    data.Contacts.Add(new Contact() { IsPrimary = true, Name = "Primary" });
                }

                //point the customer ship address to the latest bill address
                // if it the first one
                var aService = new CustomerAddressService(AppSession);
                string[] excludedShip = null;
                if (excludedProperties != null)
                {
                    // Example: the exclusions { "Note", "PrimaryShipAddress.Zip" } give { "Zip" }
                    // for the ship address save.
                    excludedShip = excludedProperties.Where(e => e.IndexOf("PrimaryShipAddress.") != -1)
                                                .Select(e => e.Replace("PrimaryShipAddress.", "")).ToArray();
                }
                // Sharing the DB context keeps the ship address write inside the open transaction,
                // so a failure there also rolls back the customer row.
                aService.DB = dbpData.DB;
                aService.ExcludeProperties = excludedShip;

                // With no ship addresses, a primary entry named "Primary" is created and filled
                // from the PrimaryShipAddress fields the caller supplied.
                if (data.ShipAddresses.Count == 0)
                {
                    data.ShipAddresses.Add(new CustomerAddress() { Name = "Primary", IsPrimary = true });
                    ReflectionHelper.CopyCommonProperties(data.PrimaryShipAddress, data.ShipAddresses.FirstOrDefault());
                }
                // The first address flagged primary receives the customer's tax code and item
                // sales tax references, so the ship address carries the same tax settings.
                var primaryShipAddress = data.ShipAddresses.Where(a => a.IsPrimary).FirstOrDefault();
                primaryShipAddress.ItemSalesTaxRef = data.ItemSalesTaxRef;
                primaryShipAddress.SalesTaxCodeRef = data.SalesTaxCodeRef;

                // A missing or zero customer link is set from the saved record's Id, so the
                // address points at this customer.
                if (primaryShipAddress.CustomerRef.IsNullOrZero())
                {
                    primaryShipAddress.CustomerRef = new EntityRef() { Id = data.Id };
                }
                // Saves only the primary ship address. Any other entries in ShipAddresses are not
                // written here.
                aService.Save(primaryShipAddress);
                // Commits only if the transaction is still open on the shared context.
                if (dbpData.DB.HasTransaction)
                {
                    dbpData.DB.CommitTransaction();
                }
            }
            catch
            {
                // Any failure, including the stored procedure or the address save, rolls back the
                // whole transaction.
                if (dbpData.DB.HasTransaction)
                {
                    dbpData.DB.RollBackTransaction();
                }
                // Rethrows the original exception after the rollback, so the caller sees what
                // actually failed.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the connection is handed back either way.
                dbpData.DB.HandleCloseConnection();
            }

            // run alerts in background thread
            var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            // The task works on a copied SessionInfo and is not awaited. Save returns without
            // waiting for alerts, and an exception inside the task does not reach the caller.
            Task.Factory.StartNew(() =>
            {
                var alerter = new AlertService(sessionClone);
                // Create or Modify depends on the Id the caller supplied, captured before the
                // save.
                var action = (isCreate) ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alerter.ProcessAlert(data, rType, action);
            });
        }

        /// <summary>
        /// Loads the record first, so the alert still has its data after the row is deleted. No
        /// transaction wraps the load and the delete.
        /// </summary>
        public bool Delete(int id)
        {
            if (AppSession == null) throw new MissingSessionInfoException();
            var rType = RecordTypeEnum.Customer;
            if (this is Lead)
            {
                rType = RecordTypeEnum.Lead;
            }
            // there is not service for customer become it complicated enough
            DataServiceAttributes<CustomerBase> dbpData = new DataServiceAttributes<CustomerBase>(AppSession, _table, _idCol, rType);
            // load - to have data to pass into Delete alert
            var data = dbpData.Load(id);
            // The data service's result is returned as-is.
            bool result = dbpData.Delete(id);

            // run alerts in background thread
            var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            // The Delete alert is queued whether Delete returned true or false.
            Task.Factory.StartNew(() =>
            {
                var alerter = new AlertService(sessionClone);
                alerter.ProcessAlert(data, rType, RunAlertAfterEnum.Delete);
            });

            return result;
        }

        /// <summary>
        /// Load data into an exinsitng obejct
        /// </summary>
        /// <param name="id">id of record to load</param>
        public void Load(int id, bool disableDefaultFilter = false)
        {

            // Checks the session first, then chooses the loader from the runtime type. The primary
            // ship address is then loaded with RecordTypeEnum.Customer for both customers and
            // leads.
            if (AppSession == null) throw new MissingSessionInfoException();
            //if is lead call appropriate load methor
            if (this is Lead)
            {
                this.LoadLead(id, disableDefaultFilter);
            }
            else
            {
                this.LoadCustomer(id, disableDefaultFilter);
            }

            // A separate context is used for the address load and closed in the finally block.
            var db = AppSession.GetDBContext();
            try
            {
                var service = new AddressService(AppSession);
                service.DB = db;
                // shipping address stored in Customer Address record (compare to billing address holds on Customer record)
                // load the address from customer address
                var address = (CustomerAddress)service.LoadPrimary(id, RecordTypeEnum.Customer);
                // The same object is assigned to PrimaryShipAddress and appended to ShipAddresses,
                // so changes through either reference affect both.
                this.PrimaryShipAddress = address;
                this.ShipAddresses.Add(address);
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>
        /// Builds an UPDATE for the IsLead flag, the bill address and phone or contact columns, and
        /// the primary contact's name parts. Every string goes through FixString.
        /// </summary>
        [Obsolete]
        private string GetSupplemenaryUpdateSQL()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine($"UPDATE {_table} SET ");
            // IsLead is always written first, so each later column line can safely start with a
            // comma.
            sb.AppendLine($"IsLead={(this is Lead ? 1 : 0)}");
            //append bill address elements
            if (this.BillAddress != null)
            {
                var ad = this.BillAddress;
                sb.AppendLine($",BillAddr1={DBFunc.FixString(ad.Addr1)}");
                sb.AppendLine($",BillAddr2={DBFunc.FixString(ad.Addr2)}");
                sb.AppendLine($",BillAddr3={DBFunc.FixString(ad.Addr3)}");
                sb.AppendLine($",BillAddr4={DBFunc.FixString(ad.Addr4)}");
                sb.AppendLine($",BillCity={DBFunc.FixString(ad.City)}");
                sb.AppendLine($",BillState={DBFunc.FixString(ad.State)}");
                sb.AppendLine($",BillZip={DBFunc.FixString(ad.Zip)}");
                sb.AppendLine($",BillCountry={DBFunc.FixString(ad.Country)}");
                sb.AppendLine($",Phone={DBFunc.FixString(ad.Phone)}");
                sb.AppendLine($",AltPhone={DBFunc.FixString(ad.AltPhone)}");
                sb.AppendLine($",Fax={DBFunc.FixString(ad.Fax)}");
                sb.AppendLine($",Email={DBFunc.FixString(ad.Email)}");
                sb.AppendLine($",Contact={DBFunc.FixString(ad.Contact)}");
                sb.AppendLine($",AltContact={DBFunc.FixString(ad.AltContact)}");
            }
            //append primary contact elements
            var ct = this.Contacts.Where(c => c.IsPrimary).FirstOrDefault();
            sb.AppendLine($",Salutation={DBFunc.FixString(ct.Salutation)}");
            sb.AppendLine($",FirstName={DBFunc.FixString(ct.FirstName)}");
            sb.AppendLine($",MiddleName={DBFunc.FixString(ct.MiddleName)}");
            sb.AppendLine($",LastName={DBFunc.FixString(ct.LastName)}");
            // Limits the update to this record's row through the shared id column.
            sb.AppendLine($" WHERE {_idCol} = {this.Id}");

            return sb.ToString();
        }

        /// <summary>
        /// Loads supplementary data elements not part of the standard data retrival loads
        /// </summary>
        /// <param name="db"></param>
        [Obsolete]
        private void LoadSupplemenaryData(DBConn db)
        {
            // Reads this record's row and maps the same columns the obsolete update writes. For
            // each row read, BillAddress is replaced and one primary contact is appended to
            // Contacts.
            using (db.Connection)
            {
                using (var dr = db.ExecReader($"Select * from {_table} where {_idCol} = {Id}"))
                {
                    while (dr.Read())
                    {
                        //load bill address elements
                        BillAddress = new Address()
                        {
                            Addr1 = DBFunc.DBStringValue(dr, "BillAddr1"),
                            Addr2 = DBFunc.DBStringValue(dr, "BillAddr2"),
                            Addr3 = DBFunc.DBStringValue(dr, "BillAddr3"),
                            Addr4 = DBFunc.DBStringValue(dr, "BillAddr4"),
                            City = DBFunc.DBStringValue(dr, "BillCity"),
                            State = DBFunc.DBStringValue(dr, "BillState"),
                            Zip = DBFunc.DBStringValue(dr, "BillZip"),
                            Country = DBFunc.DBStringValue(dr, "BillCountry"),
                            Phone = DBFunc.DBStringValue(dr, "Phone"),
                            AltPhone = DBFunc.DBStringValue(dr, "AltPhone"),
                            Fax = DBFunc.DBStringValue(dr, "Fax"),
                            Email = DBFunc.DBStringValue(dr, "Email"),
                            Contact = DBFunc.DBStringValue(dr, "Contact"),
                            AltContact = DBFunc.DBStringValue(dr, "AltContact")
                        };
                        var c = new Contact()
                        {
                            IsPrimary = true,
                            Salutation = DBFunc.DBStringValue(dr, "Salutation"),
                            FirstName = DBFunc.DBStringValue(dr, "FirstName"),
                            MiddleName = DBFunc.DBStringValue(dr, "MiddleName"),
                            LastName = DBFunc.DBStringValue(dr, "LastName"),
                        };
                        this.Contacts.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Fills this instance in place through a filter on the table-qualified id column. With
        /// disableDefaultFilter, the service's default filters are switched off, so records they
        /// would hide can still load.
        /// </summary>
        private void LoadLead(int id, bool disableDefaultFilter = false)
        {
            var dpService = new DataServiceAttributes<Lead>(AppSession, _table, _idCol, RecordTypeEnum.Lead);

            if (disableDefaultFilter)
            {
                dpService.DisableDefaultFilters();
            }

            dpService.Load($" WHERE {_table}.{_idCol}={id}", this as Lead);
        }

        /// <summary>
        /// Works like LoadLead, but maps through the Customer type and record type.
        /// </summary>
        private void LoadCustomer(int id, bool disableDefaultFilter = false)
        {
            var dpService = new DataServiceAttributes<Customer>(AppSession, _table, _idCol, RecordTypeEnum.Customer);

            if (disableDefaultFilter)
            {
                dpService.DisableDefaultFilters();
            }

            dpService.Load($" WHERE {_table}.{_idCol}={id}", this as Customer);
        }

        /// <summary>
        /// Non-null collections are needed because Save checks Contacts.Count and
        /// ShipAddresses.Count and Load appends to ShipAddresses.
        /// </summary>
        private void SetDefaults()
        {
            Contacts = new List<Contact>();
            BillAddress = new Address();
            ShipAddresses = new List<CustomerAddress>();
            PrimaryContact = new Person();
            PrimaryShipAddress = new Address();
        }

        #endregion

        #region Non-Database Bound Properties

        #endregion

        #region Database Bound Properties

        /// <summary>
        /// Maps Id to NCCustomerID. Read-only for mapping; Save uses 0 to mean a new record.
        /// </summary>
        [NCReadOnly, NCColumn(Name = "NCCustomerID")]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// Maps the audit details to the TimeCreated, TimeModified, UserCreated and
        /// UserLastModified columns.
        /// </summary>
        [NCExcludeFromImport, NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified",
                  CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames), Name = "RecordInfo")]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames), Name = "IntegrationRef")]
        public override ExternalRef IntegrationRef
        {
            get { return base.IntegrationRef; }
            set { base.IntegrationRef = value; }
        }

        [Display(ResourceType = typeof(PropertyNames), Name = "CompanyName")]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string CompanyName { get; set; }

        /// <summary>
        /// A left join from the Proxy column back into the Customer table, showing the linked
        /// customer's FullName.
        /// </summary>
        [NCJoinField(TableName = "Customer", ForeignKey = "Proxy", PrimaryKey = "NCCustomerID",
                        PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        [Display(ResourceType = typeof(PropertyNames), Name = "ProxyRef")]
        public virtual EntityRef ProxyRef { get; set; }

        /// <summary>
        /// Kept in memory only; Save adds a default contact here, but the mapping never reads or
        /// writes this list.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromRole, NCExcludeFromLayout, JsonIgnore]
        public List<Contact> Contacts { get; set; }
        [Display(ResourceType = typeof(PropertyNames), Name = "PrimaryContact")]
        public Person PrimaryContact { get; set; }

        /// <summary>
        /// Address fields map to "Bill"-prefixed columns such as BillCity, and contact fields map
        /// to unprefixed columns such as Phone and Email.
        /// </summary>
        [NCAddressColumns(PrefixPhysical = "Bill", PrefixContact = "", ExcludeContact = false)]
        [Display(ResourceType = typeof(PropertyNames), Name = "BillAddress")]
        public Address BillAddress { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout, NCExcludeFromRole, JsonIgnore]
        public List<CustomerAddress> ShipAddresses { get; set; }

        /// <summary>
        /// Address fields map to "Ship"-prefixed columns; contact fields are excluded, so they are
        /// not written for the ship address.
        /// </summary>
        [NCAddressColumns(PrefixPhysical = "Ship", PrefixContact = "", ExcludeContact = true)]
        [Display(ResourceType = typeof(PropertyNames), Name = "PrimaryShipAddress")]
        public Address PrimaryShipAddress { get; set; }

        [NCColumn(Name = "Notes")]
        [Display(ResourceType = typeof(PropertyNames), Name = "Note")]
        [UIHint("TextArea")]
        [StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Note { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "TypeRef")]
        [NCJoinField(TableName = "CustomerType", ForeignKey = "Type", PrimaryKey = "NCCustomerTypeID",
             PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.CustomerType)]
        public EntityRef TypeRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "TermRef")]
        [NCJoinField(TableName = "Term", ForeignKey = "TermsRef", PrimaryKey = "NCTermID", PrimaryName = "Name",
             Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Term)]
        public EntityRef TermRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "SalesRepRef")]
        [NCJoinField(TableName = "SalesRep", ForeignKey = "SalesRepRef", PrimaryKey = "NCSalesRepID",
             PrimaryName = "Name", PrimaryDesc = "Initial", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef SalesRepRef { get; set; }

        /// <summary>
        /// Joins through PriceNameID to the tblPriceLevel table and shows its Name.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames), Name = "PriceLevelRef")]
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "PriceNameID", PrimaryKey = "PriceLevelID", PrimaryName = "Name",
             Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PriceLevel)]
        public EntityRef PriceLevelRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "ShipMethod")]
        [NCJoinField(TableName = "ShipMethod", ForeignKey = "ShipMethodRef", PrimaryKey = "NCShipMethodID",
                        PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ShipMethod)]
        public EntityRef ShipMethodRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "Currency")]
        [NCJoinField(TableName = "Currency", ForeignKey = "Currency", PrimaryKey = "NCCurrencyID",
             PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Currency)]
        public EntityRef CurrencyRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "FOBRef")]
        [NCJoinField(TableName = "FOB", ForeignKey = "FOB", PrimaryKey = "FOBID", PrimaryName = "FOB",
             Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.FOB)]
        public EntityRef FOBRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "DiscountRef")]
        [NCJoinField(TableName = "ItemDiscount", ForeignKey = "DiscountRef", PrimaryKey = "NCItemDiscountID",
             PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Discount)]
        public EntityRef DiscountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "ClassRef")]
        [NCJoinField(TableName = "Class", ForeignKey = "DftClassId", PrimaryKey = "NCClassID",
             PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public EntityRef ClassRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "SalesTaxCodeRef")]
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "SalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID",
             PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode)]
        public EntityRef SalesTaxCodeRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "ItemSalesTaxRef")]
        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "ItemSalesTaxRef", PrimaryKey = "NCItemSalesTaxID",
             PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ItemSalesTax)]
        public EntityRef ItemSalesTaxRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "SalesTaxCertificate")]
        [StringLength(15, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string SalesTaxCertificate { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "TaxRegistrationNumber")]
        public string TaxRegistrationNumber { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "Website")]
        [Url(ErrorMessageResourceName = "Url", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Url")]
        public string Website { get; set; }

        /// <summary>
        /// Set to true by Save for Lead instances and excluded from layout and import.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromImport]
        public bool IsLead { get; set; }
        public List<CustomFieldData> CustomFields { get; set; }

        // Proxy Leads could exist only in online store and is not supported in the adminConsole yet
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromImport, NCExcludeFromLayout]
        [JsonIgnore]

        public bool HasProxy
        {
            // True only when ProxyRef exists and has a non-zero Id; the value is always derived
            // from ProxyRef.
            get
            {
                return this.ProxyRef != null && this.ProxyRef.Id != 0;
            }
            // Assigned values are discarded, so setting HasProxy has no effect on the record.
            set
            {
                //do nothing
            }
        }
        #endregion
    }
}
