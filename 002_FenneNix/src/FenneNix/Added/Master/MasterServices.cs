using System;
using System.Linq;

namespace FenneNix.Master
{
    /// <summary>Tenants on the master database, and what each may use (its licence).</summary>
    public class TenantService : DataServiceNonFields<Tenant>
    {
        /// <summary>Users a tenant without a confirmed contract (a trial) may have, as for a trial key.</summary>
        private const int TrialUsers = 3;

        public TenantService() : base(null, "Tenant", "Id", true) { }

        /// <summary>
        /// The tenant's licence from its current contract: the users item's quantity while a confirmed
        /// contract runs; while the newest contract waits for the gateway's confirmation its users count only
        /// temporarily; without a contract the tenant is on trial. Active users are its active user logins.
        /// Cached under the tenant's "LicenseInfo" key, where the user checks read it.
        /// </summary>
        public LicenseInfo LoadLicenseInfo(int tenantId)
        {
            var tenant = Load(tenantId);
            if (tenant == null || tenant.Id == 0)
                throw new Exception("Tenant " + tenantId + " not found");

            var li = new LicenseInfo { TenantId = tenantId, StorageServerId = tenant.StorageServerId ?? 0 };
            var contractService = new TenantContractService();
            TenantContract contract = contractService.LoadCurrent(tenantId, true);
            if (contract == null || contract.Id == 0)
            {
                contract = new TenantContractService().LoadCurrent(tenantId, false);
                li.IsTemporaryWhileSubscribing = contract != null && contract.Id != 0;
            }

            if (contract != null && contract.Id != 0)
            {
                li.IsTrial = false;
                li.LicensedUsers = (int)contract.Items.Where(i => i.ItemId == (int)ContractItemEnum.Users).Sum(i => i.Quantity);
                li.ExpirationDate = contract.EndDate ?? DateTime.MaxValue;
            }
            else
            {
                li.IsTrial = true;
                li.LicensedUsers = TrialUsers;
            }

            li.ActiveUsers = new TenantLoginService().GetActiveUsers(tenantId);
            li.LastLicenseCheck = DateTime.UtcNow;
            CacheManager.SetCache(CacheManager.ConstructKey(tenantId, RecordTypeEnum.None, "LicenseInfo"), li, 0);
            return li;
        }
    }

    /// <summary>The apps tenants have installed (master table TenantApp).</summary>
    public class TenantAppService : DataServiceNonFields<TenantApp>
    {
        public TenantAppService() : base(null, "TenantApp", "Id", true) { }
    }

    /// <summary>The file servers of the hosted product (master table StorageServer).</summary>
    public class StorageServerService : DataServiceNonFields<StorageServer>
    {
        public StorageServerService() : base(null, "StorageServer", "Id", true) { }
    }

    /// <summary>The items contracts are made of (master table ContractItem).</summary>
    public class ContractItemService : DataServiceNonFields<ContractItem>
    {
        public ContractItemService() : base(null, "ContractItem", "Id", true) { }
    }

    /// <summary>
    /// Stand-in for the marketing platform the hosted product tells about a tenant's subscription state
    /// (a marketing service is not rebuilt): it records the change for every active login of the tenant
    /// in the application log.
    /// </summary>
    public class Marketing
    {
        public void UpdateAllContacts(Tenant tenant, SubscriptionStatusEnum status, string note)
        {
            var logins = new TenantLoginService().List(" TenantId = " + tenant.Id + " AND IsActive = 1");
            foreach (var login in logins)
            {
                Loggers.ApplicationLogger.Info("Marketing: tenant {0} ({1}) login {2} is now {3}{4}",
                    tenant.Id, tenant.CompanyName, login.LoginId, status, string.IsNullOrEmpty(note) ? "" : ": " + note);
            }
        }
    }
}
