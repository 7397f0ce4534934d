/*
 * Loads, lists, saves and deletes contacts in the Contact table, keyed by ID, while keeping a
 * single default contact per customer. Each method reuses DB when a caller has already set it;
 * otherwise it takes a context from the session. Save and Delete open a connection and transaction
 * only in that second case, and only then commit or roll back, so an outer transaction is left to
 * its owner. Each method hands DB to DBFunc.HandleCloseConnection when it finishes.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;

    public class ContactService : DataServiceAttributes<Contact>
    {
        public ContactService(SessionInfo session)
            : base(session, "Contact", "ID", RecordTypeEnum.Contact, true)
        {
        }

        /// <summary>
        /// Returns the ID of the customer's active default contact. If ExecScalar yields null,
        /// Convert.ToInt32 gives 0.
        /// </summary>
        public int GetPrimaryContactId(int recordId)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            int id = 0;

            try
            {
                string strSql = String.Format("SELECT ID FROM [{0}] WHERE CustomerID = {1} AND IsDefault = 1 and IsActive = 1", this.TableName, recordId);
                id = Convert.ToInt32(DB.ExecScalar(strSql));
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return id;
        }

        /// <summary>
        /// Turns id into a customer id according to recordType, then lists that customer's contacts
        /// using hidden filters.
        /// </summary>
        public List<Contact> GetContacts(RecordTypeEnum recordType, int id, bool getAll = true)
        {
            int filterCustomerId = id;

            // The instance is created only to test the entity type. For sales documents, id is a
            // document id, so the document is loaded and its customer is used instead.
            if (Activator.CreateInstance(DataServiceHelper.GetType(recordType)) is SalesDoc)
            {
                var docService = DataServiceHelper.GetService(recordType, this.AppSession);
                filterCustomerId = ((SalesDoc)docService.Load(id)).CustomerRef.Id;
            }

            // For Contact, id is a contact id, and that contact's customer is used when the load
            // returns a positive Id. Any other record type leaves id unchanged and treats it as
            // the customer id.
            if (recordType == RecordTypeEnum.Contact)
            {
                Contact cont = Load(id);
                if (cont.Id > 0)
                {
                    filterCustomerId = cont.CustomerRef.Id;
                }
            }

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, FieldName = "CustomerID", FilterValueArray = filterCustomerId.ToString() });
            // only display the contacts that have email 
            if (!getAll)
            {
                filters.Add(new FilterField() { IsHidden = true, FieldName = "[Contact].Email", Operator = FilterOpEnum.ncNotIsNull });
            }

            return List(filters, null);
        }

        public override Contact Save(Contact data)
        {
            bool isExternal = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                isExternal = true;
            }

            try
            {
                if (!isExternal)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                // A primary contact is always saved active, so GetPrimaryContactId's IsActive = 1
                // test can still find it.
                if (data.IsPrimary)
                {
                    data.IsActive = true;
                }

                //Ensures only one primary record
                if (data.IsPrimary)
                {
                    // Runs before the base save and inside the same transaction. For a new
                    // contact, data.Id is still 0 here, so "ID <> 0" matches every existing row
                    // and clears every current default of that customer.
                    DB.ExecNonQuery("Update " + this.TableName + " SET IsDefault=0 WHERE CustomerID  = " + data.CustomerRef.Id + " AND " + this.IdCol + "  <> " + data.Id);
                }

                data = base.Save(data);

                // Commits only a transaction opened in this call. When DB came from a caller, its
                // transaction stays open for that caller.
                if (DB.HasTransaction && !isExternal)
                {
                    DB.CommitTransaction();
                }
            }
            catch
            {
                if (DB.HasTransaction && !isExternal)
                {
                    DB.RollBackTransaction();
                }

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
            bool isExternal = false;

            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                isExternal = true;
            }

            // The contact is loaded, and any successor default is looked up, before the
            // transaction starts.
            Contact contactToDelete = Load(id);
            int firstRecord = 0;

            if (contactToDelete.IsPrimary)
            {
                // When the deleted contact is the default, any other active contact of the same
                // customer is chosen as successor. The query uses top 1 with no ordering.
                object o = DB.ExecScalar(
                                string.Format("select top 1 {0} from {1}  where CustomerID = {2} and  {0} <> {3} and IsActive = 1 "
                                , this.IdCol, this.TableName, contactToDelete.CustomerRef.Id, contactToDelete.Id));

                if (o != null)
                {
                    firstRecord = Convert.ToInt32(o);
                }
            }

            try
            {
                if (!isExternal)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                string strSql = string.Empty;
                
                base.Delete(id);

                // firstRecord stays 0 when the contact was not the default or no other active
                // contact exists. In that case no contact is made default.
                if (firstRecord != 0)
                {
                    strSql = string.Format("update {0} set IsDefault = 1 where ID = {1}", this.TableName, firstRecord);
                    DB.ExecNonQuery(strSql);
                }

                if (DB.HasTransaction && !isExternal)
                {
                    DB.CommitTransaction();
                }
                // The method returns true only after the commit. Failures are rethrown rather than
                // returned as false.
                return true;
            }
            catch
            {
                if (DB.HasTransaction && !isExternal)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
