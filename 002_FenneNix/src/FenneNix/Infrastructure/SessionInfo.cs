using System;
using System.Configuration;
using System.Data.SqlClient;

namespace FenneNix
{
    /// <summary>
    /// The user's session: tenant, user, filters and time zones. Services take it in their constructor and open their
    /// database connection through GetDBContext.
    /// </summary>
    [Serializable]
    public class SessionInfo
    {
        public SessionInfo()
        {
            SaveMode = SaveModeEnum.Normal;
            UserTimeZoneId = TimeZoneInfo.Local.Id;
            ServerUtcOffsetMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
        }

        public SessionInfo(int tenantId) : this()
        {
            TenantId = tenantId;
        }

        public SessionInfo(string userEmail) : this()
        {
            UserEmail = userEmail;
        }

        /// <summary>The session of the login that was sent the password reset link with this id; ResetGuidNotFound when none was or it was sent over a day ago.</summary>
        public SessionInfo(Guid resetPasswordGuid) : this()
        {
            Login login = new LoginService(this).Load(resetPasswordGuid);
            LoginId = login.Id;
            UserEmail = login.Email;
        }

        public int TenantId { get; set; }
        /// <summary>Tenant database (Initial Catalog); empty uses the catalog of the DatabaseConnection connection string.</summary>
        public string DatabaseName { get; set; }
        public string CompanyName { get; set; }

        public int AOId { get; set; }
        public int LoginId { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public RecordTypeEnum UserType { get; set; }
        public int RoleId { get; set; }
        public bool IsMasterAdmin { get; set; }
        public bool IsTemporary { get; set; }
        public int[] UserGroup { get; set; }

        public int[] SalesRefFilter { get; set; }
        public int[] LocationFilter { get; set; }

        public SaveModeEnum SaveMode { get; set; }
        public bool IsRecording { get; set; }
        public DateTime? LastUploadDateTime { get; set; }

        public bool HasAccountingIntegration { get; set; }
        public bool PostInventoryToAccounting { get; set; }
        public bool SyncInventoryToAccounting { get; set; }

        /// <summary>Windows or IANA id of the user's time zone.</summary>
        public string UserTimeZoneId { get; set; }
        /// <summary>Offset of the database server's clock from UTC.</summary>
        public int ServerUtcOffsetMinutes { get; set; }

        /// <summary>Connection to the tenant database, from the DatabaseConnection connection string.</summary>
        public DBConn GetDBContext()
        {
            string connectionString = ConfigurationManager.ConnectionStrings["DatabaseConnection"].ConnectionString;
            if (!string.IsNullOrEmpty(DatabaseName))
            {
                var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = DatabaseName };
                connectionString = builder.ConnectionString;
            }
            return new DBConn(connectionString);
        }

        /// <summary>The accounting integration's settings; null when the tenant has none.</summary>
        public AccountingIntegrationContainer GetAccountingSettings()
        {
            return HasAccountingIntegration ? new AccountingIntegrationContainer(this) : null;
        }

        /// <summary>Reads the database server's offset from UTC.</summary>
        public void ReloadServerUtcOffset()
        {
            var db = GetDBContext();
            try
            {
                ServerUtcOffsetMinutes = Convert.ToInt32(db.ExecScalar("SELECT DATEDIFF(minute, GETUTCDATE(), GETDATE())"));
            }
            finally
            {
                db.CloseConnection();
            }
        }

        private TimeZoneInfo UserTimeZone
        {
            get
            {
                if (string.IsNullOrEmpty(UserTimeZoneId))
                    return TimeZoneInfo.Local;
                try { return TimeZoneInfo.FindSystemTimeZoneById(UserTimeZoneId); }
                catch (TimeZoneNotFoundException) { return TimeZoneInfo.Local; }
            }
        }

        /// <summary>Now, on the database server's clock (the time stored in the database).</summary>
        public DateTime GetServerDateTime()
        {
            return DateTime.SpecifyKind(DateTime.UtcNow.AddMinutes(ServerUtcOffsetMinutes), DateTimeKind.Unspecified);
        }

        /// <summary>Now, in the user's time zone.</summary>
        public DateTime GetUserCurrentDateTime()
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, UserTimeZone);
        }

        /// <summary>A time the user entered (user's time zone) as it is stored (server time).</summary>
        public DateTime GetSaveDateTime(DateTime userDateTime)
        {
            var utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(userDateTime, DateTimeKind.Unspecified), UserTimeZone);
            return DateTime.SpecifyKind(utc.AddMinutes(ServerUtcOffsetMinutes), DateTimeKind.Unspecified);
        }

        /// <summary>A stored time (server time) in the user's time zone.</summary>
        public DateTime GetDisplayDateTime(DateTime serverDateTime)
        {
            var utc = DateTime.SpecifyKind(serverDateTime.AddMinutes(-ServerUtcOffsetMinutes), DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, UserTimeZone);
        }
    }
}
