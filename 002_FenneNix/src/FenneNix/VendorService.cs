/*
 * Saves and deletes vendors through the generic data service, then runs alert processing on a
 * background task. Save keeps the vendor row, its primary bill address and a matching SalesRep
 * name in one transaction that rolls back on any failure. Load attaches the stored primary
 * address. Import preparation makes sure a bill address exists and fills it from
 * PrimaryBillAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenneNix;

namespace FenneNix
{
    public class VendorService : DataServiceAttributes<Vendor>
    {
        public VendorService(SessionInfo session) : base(session, "Vendor", "NCVendorID", RecordTypeEnum.Vendor, true)
        {

        }

        public override bool Delete(int id)
        {
            // The vendor is loaded before deletion so the alert can still receive its data once
            // the row is gone.
            Vendor vendor = base.Load(id);
            bool result = base.Delete(id);

            // The background task gets its own SessionInfo, filled from this session's common
            // properties, instead of using AppSession.
            SessionInfo newSessionClone = FenneNix.ReflectionHelper.CopyCommonProperties<FenneNix.SessionInfo, FenneNix.SessionInfo>(this.AppSession, new SessionInfo());

            // The task is not awaited, so the delete result is returned while the alert may still
            // be running.
            System.Threading.Tasks.Task t = Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(newSessionClone);
                alertService.ProcessAlert<Vendor>(vendor, RecordType, RunAlertAfterEnum.Delete);
            });

            return result;


        }

        public override Vendor Save(Vendor data)
        {
            Vendor result = null;
            DB = AppSession.GetDBContext();
            DB.OpenConnection();
            // This is checked before base.Save so that a new vendor is still reported to alerts as
            // Create.
            bool isCreate = (data.Id == 0);

            try
            {
                DB.StartTransaction();
                result = base.Save(data);
                // The address service shares this DB context, so its writes join the open
                // transaction.
                VendorAddressService service = new VendorAddressService(AppSession) { DB = this.DB };
                if (data.BillAddresses.Count == 0)
                {
                    data.BillAddresses.Add(new VendorAddress()
                    {
                        Name = "Primary",
                        IsPrimary = true,
                    });
                }
                // If addresses exist but none is marked primary, First throws; the catch then
                // rolls back and rethrows.
                VendorAddress address = data.BillAddresses.Where(a => a.IsPrimary).First();
                address.VendorRef = new EntityRef()
                {
                    Id = data.Id,
                };
                string[] excludePropertiesRefactor = null;
                // Only exclusions under the primary address are passed on, with the prefix
                // removed: "PrimaryBillAddress.City" becomes "City".
                if (this.ExcludeProperties != null)
                    excludePropertiesRefactor = this.ExcludeProperties.Where(e => e.IndexOf("PrimaryBillAddress.") != -1).Select(e => e.Replace("PrimaryBillAddress.", "")).ToArray();
                service.ExcludeProperties = excludePropertiesRefactor;
                service.Save(address);
                // The vendor name is copied to the SalesRep row whose uniqueId is the vendor Id;
                // FixString formats the name before it is put into the SQL.
                DB.ExecNonQuery(string.Format(" UPDATE SalesRep SET Name = {0} where uniqueId = {1} and  listTypeID  = {2}", FenneNix.DBFunc.FixString(result.Name, false), result.Id, 130));
                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                // The connection is closed whether the save commits or fails.
                FenneNix.DBFunc.HandleCloseConnection(this.DB);
            }

            // The alert is only reached after a successful commit, because failures rethrow above.
            SessionInfo newSessionClone = FenneNix.ReflectionHelper.CopyCommonProperties<FenneNix.SessionInfo, FenneNix.SessionInfo>(this.AppSession, new SessionInfo());

            System.Threading.Tasks.Task t = Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(newSessionClone);
                RunAlertAfterEnum action = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alertService.ProcessAlert<Vendor>(result, RecordType, action);
            });

            return result;
        }

        public override Vendor Load(int id)
        {
            Vendor result = base.Load(id);
            AddressService service = new AddressService(AppSession);
            result.BillAddresses.Add((VendorAddress)service.LoadPrimary(id, RecordTypeEnum.Vendor));
            return result;
        }

        public override void PrepareDataBeforeSaveOnImport(Vendor data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            if (data.BillAddresses.Count() == 0)
            {
                data.BillAddresses.Add(new VendorAddress()
                {
                    Name = "Primary",
                    IsPrimary = true,
                });
            }
            // The primary fields are copied into the first bill address, which is the default one
            // when the list was empty.
            ReflectionHelper.CopyCommonProperties<Address, VendorAddress>(data.PrimaryBillAddress, data.BillAddresses.FirstOrDefault());
        }
    }
}
