using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix.Master
{
    /// <summary>A tenant's subscription (master table TenantContract): the card it is billed to, the
    /// Authorize.Net subscription id (GatewayId) and the contracted items.</summary>
    public class TenantContract : IAORecord
    {
        public TenantContract()
        {
            Items = new List<TenantContractItem>();
        }

        public int Id { get; set; }
        public int TenantId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? CancelDate { get; set; }
        public bool IsConfirmed { get; set; }
        /// <summary>The amount the gateway subscription was last confirmed for.</summary>
        public decimal ConfirmedAmount { get; set; }
        public string GatewayId { get; set; }

        public string Email { get; set; }
        public string CardFirstName { get; set; }
        public string CardLastName { get; set; }
        public string CardAddress { get; set; }
        public string CardZip { get; set; }
        public string CardXXXX { get; set; }
        public short? CardExpMonth { get; set; }
        public short? CardExpYear { get; set; }

        /// <summary>The card's security code: handed to the gateway, never stored.</summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public string CVVData { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<TenantContractItem> Items { get; set; }

        /// <summary>What one billing period costs: each item's quantity times price, plus its tax (as the
        /// invoice made from the contract adds it up).</summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public decimal TotalAmount
        {
            get
            {
                return Items.Sum(i => Math.Round(i.Quantity * i.Price, 2))
                       + Items.Sum(i => Math.Round(i.Quantity * i.Price * i.TaxRate, 2));
            }
        }
    }

    /// <summary>A line of a tenant's contract (master table TenantContractItem); ItemId is a ContractItem.</summary>
    public class TenantContractItem : IAORecord
    {
        public int Id { get; set; }
        public int ContractId { get; set; }
        public int ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal TaxRate { get; set; }
    }

    /// <summary>An invoice billed to a tenant for a contract (master table TenantInvoice).</summary>
    public class TenantInvoice : IAORecord
    {
        public TenantInvoice()
        {
            Items = new List<TenantInvoiceItem>();
        }

        public int Id { get; set; }
        public int TenantId { get; set; }
        public int ContractId { get; set; }
        public DateTime Date { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PaidAmount { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<TenantInvoiceItem> Items { get; set; }
    }

    /// <summary>A line of a tenant invoice (master table TenantInvoiceItem).</summary>
    public class TenantInvoiceItem : IAORecord
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal TaxRate { get; set; }
    }

    /// <summary>A person's sign-in on the master database (master table Login).</summary>
    public class MasterLogin : IAORecord
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string PasswordEncrypted { get; set; }
        public int PasswordSalt { get; set; }
        public Guid? ResetPasswordGuid { get; set; }
        public DateTime? ResetPassTimeStamp { get; set; }
        public bool IsLocked { get; set; }
        public int LoginAttemptsFailed { get; set; }
        public bool IsActive { get; set; }

        /// <summary>The tenants the login may open (TenantLogin id, company name, zip).</summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<EntityRef> Tenants { get; set; }
    }

    /// <summary>A login's access to one tenant, tied to the tenant's user record (master table TenantLogin).</summary>
    public class TenantLogin : IAORecord
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int LoginId { get; set; }
        public bool IsActive { get; set; }
        public bool IsLoggedIn { get; set; }
        public int UserTypeId { get; set; }
        public int UniqueId { get; set; }
    }

    /// <summary>What a tenant may use: licensed and active users, trial state; cached per tenant under
    /// the key "LicenseInfo".</summary>
    [Serializable]
    public class LicenseInfo
    {
        public int TenantId { get; set; }
        public int LicensedUsers { get; set; }
        public int ActiveUsers { get; set; }
        public bool IsTrial { get; set; }
        /// <summary>A contract is being subscribed but the gateway has not confirmed it yet.</summary>
        public bool IsTemporaryWhileSubscribing { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime LastLicenseCheck { get; set; }
        public int StorageServerId { get; set; }
    }

    /// <summary>An item a contract can hold (master table ContractItem): users, or an app.</summary>
    public class ContractItem : IAORecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? AppId { get; set; }
        public ContractItemBillTypeEnum BillType { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>A file server tenants' files are kept on (master table StorageServer).</summary>
    public class StorageServer : IAORecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>An app a tenant has installed (master table TenantApp).</summary>
    public class TenantApp : IAORecord
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int AppId { get; set; }
        public bool IsActive { get; set; }
        public DateTime? InstalledDateTime { get; set; }
        /// <summary>The integration settings of the app, as XML (IntegratorConfiguration).</summary>
        public string SettingsText { get; set; }
    }
}
