/*
 * Defines the User entity, whose attributes map its properties to User table columns, joined
 * lookup tables, validation rules and display, plus a UserService that reads and writes those rows
 * with SQL built from the service's table and id column. Most service methods share one DB field:
 * it is created on first need, used for one statement and closed in a finally block. Load adds a
 * licensed-user check and turns the stored comma-separated filter strings into integer lists.
 * Password changes go to the master login service in SaaS mode and to the local login service
 * otherwise, and LoadAO6User matches a user by name and password.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Linq;
    using System.Web.Mvc;
    using FenneNix.Resources;

    /// <summary>
    /// Description: User information
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class User : AOEntity
    {
        /// <summary>
        /// New users start active, with empty filter lists, so code that reads LocationFilter or
        /// SalesRepFilter gets an empty list rather than null until Load fills them.
        /// </summary>
        public User()
        {
            this.IsActive = true;
            this.LocationFilter = new List<int>();
            this.SalesRepFilter = new List<int>();
        }

        #region Properties
        /// <summary>
        /// Kept in the UserName column, required, and at most 50 characters.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "UserName")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        /// <summary>
        /// Overridden only to map the inherited id onto the NCUserID column, the same column
        /// UserService passes to its base as the id column.
        /// </summary>
        [NCColumn(Name = "NCUserID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        /// <summary>
        /// Names the four audit columns that hold the creating and modifying user and their
        /// timestamps.
        /// </summary>
        [NCRecordInfoColumns(CreatedBy = "UserCreated", ModifiedBy = "UserLastModified", ModifiedDate = "DateTimeModified", CreatedDate = "DateTimeCreated")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        /// <summary>
        /// Required, and stored as RoleId; a left join to refRole on Id supplies the role's Name as
        /// display text.
        /// </summary>
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "refRole", PrimaryKey = "Id", ForeignKey = "RoleId", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef RoleRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "UserGroup", PrimaryKey = "Id", ForeignKey = "UserGroupId", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef UserGroupRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Salutation { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string FirstName { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string MiddleName { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string LastName { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr1 { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr2 { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr3 { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Addr4 { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string City { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string State { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Zip { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Country { get; set; }

        /// <summary>
        /// Required, validated as an email address, and limited to 200 characters; CheckUserEmail
        /// searches this column.
        /// </summary>
        [Email]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(200, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Email { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Tel")]
        public string Phone { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Tel")]
        public string AltPhone { get; set; }

        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Fax { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesRep", PrimaryKey = "NCSalesRepID", ForeignKey = "SalesRepID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef SalesRepRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Employee", PrimaryKey = "NCEmployeeID", ForeignKey = "EmpId", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesRep)]
        public EntityRef EmployeeRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "refTimeZone", PrimaryKey = "Id", ForeignKey = "TimeZoneId", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.TimeZone)]
        public EntityRef TimeZoneRef { get; set; }


        /// <summary>
        /// Excluded from both save and load, so the attribute-driven mapping neither reads nor
        /// writes this value.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool IsLocked { get; set; }

        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Position { get; set; }

        /// <summary>
        /// Hidden from layouts only; UpdateIsSyncing writes this column with a direct UPDATE.
        /// </summary>
        [NCExcludeFromLayout]
        public bool IsSyncing { get; set; }

        /// <summary>
        /// Not saved or loaded by the mapping; Load builds this list from LocationFilterJson.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public List<Int32> LocationFilter { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public List<Int32> SalesRepFilter { get; set; }

        /// <summary>
        /// Despite the name, Load treats this as comma-separated integers: "3,7" becomes the list
        /// [3, 7].
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLayout]
        public string LocationFilterJson { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLayout]
        public string SalesRepFilterJson { get; set; }
        #endregion
    }

    public class UserService : DataServiceAttributes<User>
    {
        /// <summary>
        /// Fixes the table as "User" and the id column as NCUserID for every SQL string the methods
        /// below build from TableName and IdCol.
        /// </summary>
        public UserService(SessionInfo session) : base(session, "User", "NCUserID", RecordTypeEnum.User, true) { }

        #region Public methods
        public void UpdateIsSyncing(int userId, bool isSyncing)
        {          
            // For userId 5 this gives UPDATE on the table, setting IsSyncing from FixBool, where
            // the id column equals 5.
            string sql = "UPDATE " + this.TableName + " SET IsSyncing =" + DBFunc.FixBool(isSyncing) + " WHERE " + this.IdCol + "=" + userId;
            
            DBConn db = this.AppSession.GetDBContext();
            // Uses a local context rather than the shared DB field, and disposes its connection
            // once the statement has run.
            using (db.Connection)
            {
                db.OpenConnection();
                db.ExecNonQuery(sql);
            }
        }

        /// <summary>
        /// Checks if a user with the specified id exists
        /// </summary>
        /// <param name="id">User id</param>
        /// <returns>True if the user exists</returns>
        public override bool Exists(int id)
        {
            // Replaces the shared DB field with a new context, then disposes that context's
            // connection at the end of the using block.
            DB = this.AppSession.GetDBContext();

            using (DB.Connection)
            {
                string sql = string.Format("select count(*) from [{0}] where {1}={2}", this.TableName, this.IdCol, id);

                // The row count becomes a yes or no answer: any count above zero means the id
                // exists.
                return (Convert.ToInt32(DB.ExecScalar(sql)) > 0);
            }

        }

        /// <summary>
        /// Gets the length of the Password field from the model
        /// </summary>
        /// <returns>Length of text accepted in the Password field</returns>
        public Int32 GetPasswordLength()
        {
            // Fallback used when the Password property carries no StringLength attribute.
            int length = 12;

            Type m = (new User()).GetType();

            object[] attributes;

            // GetProperty also finds inherited public properties, and passing true asks for
            // inherited attributes as well.
            attributes = m.GetProperty("Password").GetCustomAttributes(typeof(StringLengthAttribute), true);

            if (attributes.Count() > 0)
            {
                // Only the first StringLength attribute's maximum is used.
                length = ((StringLengthAttribute)attributes.FirstOrDefault()).MaximumLength;
            }

            return length;
        }

        /// <summary>
        /// Loads the Password of specified user
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <returns>Stored password data</returns>
        private string GetPassword(int userId)
        {
            // Creates the shared context only if no earlier call made one; HandleCloseConnection
            // in the finally block closes it after each statement.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            string pass = "";

            try
            {
                string sqlStatement = string.Format("Select Password from [{0}] Where NCUserID = {1}", TableName, userId);

                // Returns the stored column value as it is, with no decryption.
                pass = (string)DB.ExecScalar(sqlStatement);
            }
            catch
            {
                // Rethrowing keeps the original exception and stack, while the finally block still
                // closes the connection.
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return pass;
        }

        /// <summary>
        /// Loads the email of specified user
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <returns>Email</returns>
        public string GetEmail(int userId)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            string email = "";

            try
            {
                string sqlStatement = string.Format("Select Email from [{0}] Where NCUserID = {1}", TableName, userId);

                email = (string)DB.ExecScalar(sqlStatement);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return email;
        }

        /// <summary>
        /// Loads a user and checks the licensed user limit
        /// </summary>
        /// <param name="id">User Id</param>
        /// <returns>User object</returns>
        public override User Load(int id)
        {
            // masterLoginId only records whether the user counts as having a login. For an
            // existing active SaaS user, or an on-premise user with a Login record, it is nonzero
            // and the license check is skipped. New records (id 0) and users without a login are
            // checked against the licence.
            User user = base.Load(id);

            int masterLoginId = 0;

            if (SystemVariables.IsSaaS)
            {
                if (user.IsActive)
                {
                    // 1 is a marker for an active user, not a real login id.
                    masterLoginId = 1;
                }
            }
            else
            {
                // With id 0 there is no login to look up, so masterLoginId stays 0 and the license
                // check runs.
                if (id != 0)
                {
                    LoginService ls = new LoginService(AppSession);
                    masterLoginId = ls.Load(RecordTypeEnum.User, id).Id;
                }
            }

            if (id == 0 || masterLoginId == 0)
            {
                // Both branches load the license information so it is in the cache before GetCache
                // reads it below.
                if (SystemVariables.IsSaaS)
                {
                    var ss = new Master.TenantService();
                    ss.LoadLicenseInfo(AppSession.TenantId);
                }
                else
                {
                    //Call to initialize to make sure cache is poulated
                    LicenseKeyService lks = new LicenseKeyService(AppSession);
                    lks.LoadLicenseKeys();
                }

                // The cache key is built from the tenant, RecordTypeEnum.None and "LicenseInfo",
                // so each tenant has its own entry.
                var li = (FenneNix.Master.LicenseInfo)CacheManager.GetCache(CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "LicenseInfo"));

                // With 5 licensed and 5 active users the limit is already reached and an exception
                // is thrown. Trial and temporary-subscription accounts get a message with the
                // licensed count; other accounts get one with both counts.
                if (li.ActiveUsers >= li.LicensedUsers)
                {                    
                    if (li.IsTemporaryWhileSubscribing || li.IsTrial)
                    {
                        throw new UIException(string.Format(ValidationErrors.TrialUserLimit, li.LicensedUsers));
                    }
                    else
                    {
                        throw new UIException(string.Format(ValidationErrors.LicensedUsersExceeded, li.LicensedUsers, li.ActiveUsers));
                    }
                }
            }

            if (user.SalesRepFilterJson != null && user.SalesRepFilterJson.Length > 0)
            {
                // "12,40" becomes [12, 40]. A trailing comma yields an empty entry, and int.Parse
                // throws FormatException on it; null or empty text leaves the list that base.Load
                // produced.
                user.SalesRepFilter = user.SalesRepFilterJson.Split(',').Select(int.Parse).ToList();
            }

            if (user.LocationFilterJson != null && user.LocationFilterJson.Length > 0)
            {
                user.LocationFilter = user.LocationFilterJson.Split(',').Select(int.Parse).ToList();
            }

            return user;
        }

        /// <summary>
        /// Saves the password encrypted for the specified user
        /// </summary>
        /// <param name="password">Encrypted password data</param>
        /// <param name="userId">User Id</param>
        public void SaveUserPassword(string password, int userId)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            
            try
            {
                // FixString is applied to the password as given; the method stores the text it
                // receives, with no encryption of its own.
                string sqlStatement = string.Format("Update [{0}] SET Password = {1} Where NCUserID = {2}", TableName, DBFunc.FixString(password), userId);

                DB.ExecNonQuery(sqlStatement);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Changes the password encrypted for the specified user
        /// </summary>
        /// <param> id</param>
        /// <param>password</param>
        public void ChangePassword(int id, string password, RecordTypeEnum userType = RecordTypeEnum.User)
        {
            // Both branches do the same three steps: load the login for this id and user type, set
            // the password on it with GeneratePassword, then save it. SaaS logins are also keyed
            // by tenant.
            if (SystemVariables.IsSaaS)
            {
                var mls = new Master.MasterLoginService();
                var ml = mls.Load(AppSession.TenantId, id, userType);
                mls.GeneratePassword(password, ml);
                mls.Save(ml);
            }
            else
            {
                LoginService ls = new LoginService(AppSession);
                Login l = ls.Load(userType, id);
                ls.GeneratePassword(password, l);
                ls.Save(l);
            }
        }

        /// <summary>
        /// Validates entered passwords.
        /// </summary>
        /// <param name="password"></param>
        /// <param name="confirm"></param>
        /// <returns></returns>
        public bool ValidatePassword(string password, string confirm)
        {
            // Needs 8 to 12 characters inclusive and an exact, case-sensitive match with the
            // confirmation: "abc12345" twice passes, while 13 characters fails.
            return password.Length >= 8 && password.Length<=12 && password.Equals(confirm);
        }
         
        /// <summary>
        /// Gets User id by entered email where not associated with given 
        /// id. Otherwise return -1
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="id">user id</param>
        /// <returns></returns>
        public int CheckUserEmail(string mail, int id)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            int result = -1;

            try
            {
                // Placeholder {3} (the id column) appears twice: the query selects the id of a
                // user, other than the given id, whose Email equals the trimmed address.
                string sqlStatement = String.Format("Select {3} from [{0}] Where {3} <> {1} AND Email = {2}",
                    TableName, id, DBFunc.FixString(mail.Trim()), IdCol);

                result = Convert.ToInt32(DB.ExecScalar(sqlStatement));
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return result;
        }
        #endregion

        #region Override methods
        public override bool Delete(int id)
        {
            // Users can never be removed through this service; every call throws with a localized
            // message.
            throw new Exception(ValidationErrors.UserCannotBeDeleted);
        }
        #endregion

        #region Update from AO6.0
        /// <summary>
        /// Loads the user for desktop.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>User.</returns>
        public User LoadAO6User(string username, string password)
        {
            // An empty password matches only rows whose password column is NULL. Otherwise the
            // password is compared for equality, possibly after being replaced by the stored
            // encrypted value below.
            string filter = "where username = " + DBFunc.FixString(username) + " AND password ";

            if (password.Length == 0)
                filter += " IS NULL";
            else
            {
                //Check to see whether users enabled to used Encrypted Passwords
                CompanyPrefService svc = new CompanyPrefService(AppSession);
                var prefs = svc.GetPreferencesFromDB(new[] { "UseEncryptedPasswords" });

                // The preference defaults to false when it is missing, so plain-text comparison is
                // then used.
                if (svc.GetPrefValue(prefs, "UseEncryptedPasswords", typeof(bool), false))
                {
                    if (DB == null)
                    {
                        DB = AppSession.GetDBContext();
                    }

                    try
                    {
                        string sqlStatement = "Select Password from [User] Where username = " + DBFunc.FixString(username);

                        // Convert.ToString turns a null result into an empty string, so a user
                        // with no stored password skips decryption.
                        string checkPassword = Convert.ToString(DB.ExecScalar(sqlStatement));

                        // If the decrypted stored value equals the entered password, the stored
                        // encrypted text is substituted so the equality filter below matches the
                        // row. If not, the entered text is compared as it stands.
                        if (checkPassword.Length > 0 && password == CryptoHelper.DecryptAOData(checkPassword))
                        {
                            password = checkPassword;
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        DBFunc.HandleCloseConnection(DB);
                    }
                }

                filter += "=" + DBFunc.FixString(password);
            }

            // Calls the base overload that takes a filter string, not the Load(int) override
            // above, so no license check or filter parsing runs here.
            return Load(filter);
        }
        #endregion

    }
}
