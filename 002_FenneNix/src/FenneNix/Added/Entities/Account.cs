using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    /// <summary>An account of the chart of accounts synced from the accounting application (table Account).</summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class Account : AOComplexSyncedEntity
    {
        [NCColumn(Name = "NCAccountID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCColumn(Name = "FullName")]
        public override string FullName { get => base.FullName; set => base.FullName = value; }

        public string AccountType { get; set; }

        public string AccountNumber { get; set; }

        /// <summary>The properties callers name in code (PropertyMetaData.X.PropertyName).</summary>
        public static class PropertyMetaData
        {
            public static readonly EntityPropertyMetaData IsActive = new EntityPropertyMetaData(nameof(Account.IsActive));
        }
    }

    /// <summary>The chart of accounts.</summary>
    public class AccountService : DataServiceAttributes<Account>
    {
        public AccountService(SessionInfo session)
            : base(session, "Account", "NCAccountID", RecordTypeEnum.Account, true)
        {
        }

        /// <summary>The active accounts of an account type (as the accounting application names it).</summary>
        public List<Account> GetAccountsByType(string accountType)
        {
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, PropertyName = "AccountType", FilterValueArray = accountType, FieldType = DataTypeEnum.ncString },
                new FilterField { IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo }
            };
            return List(filters).OrderBy(a => a.FullName).ToList();
        }
    }
}
