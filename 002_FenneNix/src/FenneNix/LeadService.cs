/*
 * Manages leads, which are stored in the Customer table and told apart from customers by a hidden
 * default filter of IsLead equal to 1. Deleting a lead runs the delete alerts on a background task
 * that uses a separately built session. Imports get the same primary ship address and primary
 * contact preparation as customers. ConvertToCustomer clears IsLead and moves the lead's
 * activities, attachments and history to the customer record type in one transaction. It then
 * reloads the record as a customer and queues it for sync.
 */
using FenneNix.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenneNix
{
    /// <summary>
    /// Create, Read, Update and Delete records of lead table.
    /// </summary>
    public class LeadService : DataServiceAttributes<Lead>
    {
        public LeadService(SessionInfo session) : base(session, "Customer", "NCCustomerID", RecordTypeEnum.Lead, true) {
            DefaultFilters = new List<FilterField>{
                new FilterField{
                    IsHidden = true,
                    Operator = FilterOpEnum.ncEqualTo,
                    PropertyName="IsLead",
                    FilterValueArray="1",
                }};
        }

        public override bool Delete(int id) {
            // The lead is loaded before the delete, so the alert task still has its data once the
            // row is gone.
            var lead = Load(id);
            bool ret = base.Delete(id);
            // The alert runs on another task, so it gets a new SessionInfo filled from AppSession
            // instead of sharing the service's session object.
            var cs = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            Task.Factory.StartNew(() => {
                var svc = new AlertService(cs);
                svc.ProcessAlert(lead, RecordType, RunAlertAfterEnum.Delete);
            });

            // Returns without waiting for the alert task, so an alert failure never reaches the
            // caller.
            return ret;
        }
        public override Lead Save(Lead data) {
            data.AppSession = AppSession;
            data.Save(ExcludeProperties);
            return data;
        }

        public override void PrepareDataBeforeSaveOnImport(Lead data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null) {
            AddressService svc = new AddressService(this.AppSession);
            // The address is looked up under the Customer record type, as in CustomerService.
            CustomerAddress primaryship = (CustomerAddress)svc.LoadPrimary(data.Id, RecordTypeEnum.Customer);
            if (primaryship.Id != 0) {  //ship address may has been copied from main address, make sure this
                data.ShipAddresses.Add(primaryship);
                ReflectionHelper.CopyCommonProperties(data.PrimaryShipAddress, primaryship);
            }
            if (data.Contacts.Count() == 0) {
                data.Contacts.Add(new Contact { IsPrimary = true, Name = "Primary" });
            }
            ReflectionHelper.CopyCommonProperties(data.PrimaryContact, data.Contacts.FirstOrDefault());
            if (string.IsNullOrEmpty(data.Name)) {
                data.Name = data.FullName;
            }
        }
        public bool ConvertToCustomer(int id)
        {
            // Assigns the service's DB field a context from the session. The finally block below
            // closes its connection.
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();
                //  mark ncCustomer.isLead=0
                string sql = $" update [{TableName}] set IsLead=0 where {IdCol} = {id}";
                DB.ExecNonQuery(sql);
                // The id stays the same because leads and customers share one table, so only the
                // type tag on related rows changes from lead to customer.
                sql = $" update [Activity] set RelatedToTypeId  = {(int)RecordTypeEnum.Customer} where RelatedToTypeId = {(int)RecordTypeEnum.Lead} and RelatedToId={id}";
                DB.ExecNonQuery(sql);
                //  update attachment where record type is lead set type to customer
                sql = $" Update [Attachment] set TranType  = {(int)RecordTypeEnum.Customer} where TranType = {(int)RecordTypeEnum.Lead} and EntityID={id}";
                DB.ExecNonQuery(sql);
                //  update history where record type is lead set type to customer
                sql = $" Update [RecordHistory] set RecordType  = {(int)RecordTypeEnum.Customer} where RecordType = {(int)RecordTypeEnum.Lead} and UniqueId={id}";
                DB.ExecNonQuery(sql);
                // The commit comes before the reload and sync queueing, so these see the record as
                // a customer.
                if (DB.HasTransaction) { DB.CommitTransaction(); }
                Customer info = new CustomerService(AppSession).Load(id);
                SyncQueueService syncsvc = new SyncQueueService(AppSession);
                syncsvc.AddToSyncQ(RecordTypeEnum.Customer, id, info);
                return true;
            }
            catch
            {
                if (DB.HasTransaction) { DB.RollBackTransaction(); }
                // Rethrows the original exception after any rollback.
                throw;
            }
            finally
            {
                // Runs on both return and rethrow, so the connection is handled on every path.
                DBFunc.HandleCloseConnection(DB);
            }
        }

    }
}
