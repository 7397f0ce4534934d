/*
 * Handles user logins stored in the Login table. It looks up a login by email, by user type and
 * unique id, or by password-reset GUID. Passwords are checked by salting and hashing the input
 * with the stored salt. A successful check copies the user's identity into the service's session.
 * A reset first stamps a new GUID and a time; ResetPassword accepts that GUID only within one day,
 * stores a fresh salted hash, and clears the reset fields along with the lockout state.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace FenneNix
{
    public class LoginService : DataServiceAttributes<Login>
    {
        public LoginService(SessionInfo session) :
            base(session, "Login", "Id", RecordTypeEnum.None, true)
        {
        }

        public Login Load(string email)
        {
            // The email is passed through DBFunc.FixString before it goes into the where clause.
            var login = base.Load("where email = " + DBFunc.FixString(email, false));

            // A missing login and an inactive one throw the same message, so the caller cannot
            // tell them apart.
            if (login.Id == 0)
                throw new Exception(Resources.ValidationErrors.InvalidLoginMessage);

            if (!login.IsActive)
                throw new Exception(Resources.ValidationErrors.InvalidLoginMessage);

            return login;
        }

        public bool Logout()
        {
            // Logout also clears the lock and the failed-attempt count for the session's login,
            // then saves.
            var login = base.Load(AppSession.LoginId);
            if (login != null && login.Id > 0)
            {
                login.IsLoggedIn = false;
                login.IsLocked = false;
                login.LoginAttemptsFailed = 0;
                this.Save(login);
            }
            return true;
        }

        public Login Load(RecordTypeEnum userType, int uniquieId)
        {
           return base.Load( "where UserTypeId = " + (int)userType + " AND UnqiueId = " + uniquieId);
        }

        internal Login Load(System.Guid resetGuid)
        {
            var login = base.Load("where ResetPasswordGuid  = " + DBFunc.FixString(resetGuid.ToString(), false));

            // A reset GUID expires 24 hours after it was generated. For example, one stamped 25
            // hours ago throws ResetGuidNotFound.
            if (login.Id == 0 || login.ResetPassTimeStamp < System.DateTime.UtcNow.AddDays(-1))
                throw new Exception(Resources.ValidationErrors.ResetGuidNotFound);

            return login;
        }

        public Login GeneratePasswordResetGuid(Login login)
        {
            login.ResetPasswordGuid = Guid.NewGuid();
            login.ResetPassTimeStamp = System.DateTime.UtcNow;
            this.Save(login);

            return login;
        }

        public bool IsPasswordValid(Login login, string password)
        {
            var pass = new Password();
            // The candidate password is hashed with the login's stored salt and compared as a
            // string with the stored hash.
            string hashedPass = pass.ComputeSaltedHash(password, login.PasswordSalt);
            if (login.PasswordEncrypted == hashedPass)
            {
                // The session is changed only on a match. A failed check leaves it as it was.
                SetSessionUser(login);
                return true;
            }
            return false;
        }

        /// <summary>Once the password is checked the service's session is the user's: login, user record, type, name, role, master admin.</summary>
        private void SetSessionUser(Login login)
        {
            AppSession.LoginId = login.Id;
            AppSession.AOId = login.UnqiueId;
            AppSession.UserType = login.UserTypeId;
            AppSession.UserName = login.FullName;
            AppSession.UserEmail = login.Email;
            // Role and master-admin status are set only for logins of type User. Other user types
            // leave whatever RoleId and IsMasterAdmin the session already had.
            if (login.UserTypeId == RecordTypeEnum.User)
            {
                var role = new UserService(AppSession).Load(login.UnqiueId).RoleRef;
                // A user without a role gets RoleId 0.
                AppSession.RoleId = role == null ? 0 : role.Id;
                AppSession.IsMasterAdmin = login.UnqiueId == SystemConsts.AdminUserId; // the company's administrator account (UserBaseEditModel.IsMasterAdmin)
            }
        }

        public bool ResetPassword(string newpassword, System.Guid resetGuid)
        {
            // This load throws if the GUID is unknown or expired, so nothing is changed in that
            // case.
            var login = this.Load(resetGuid);
            GeneratePassword(newpassword, login);
            login.IsLocked = false;
            login.LoginAttemptsFailed = 0;
            // Clearing the GUID and its timestamp means the same reset link cannot be used a
            // second time.
            login.ResetPassTimeStamp = null;
            login.ResetPasswordGuid = null;
            this.Save(login);
            return true;
        }

        public void GeneratePassword(string newpassword, Login login)
        {
            var pass = new Password();
            // Each call creates a new salt together with its hash, and both are stored on the
            // login.
            pass.GenerateEncrptedPassword(newpassword);
            login.PasswordEncrypted = pass.EncryptedPassword;
            login.PasswordSalt = pass.Salt;
        }

        public int GetActiveUsers(RecordTypeEnum[] userTypes)
        {
            // Counts active logins whose UserTypeId is in the given list. The enum values are
            // joined as integers.
            var query = " select count(*) from " + this.TableName + " where IsActive =1 and UserTypeId in (" + string.Join(",", userTypes.Cast<int>().ToArray()) + ")";

            int count = 0;

            DBConn DB;

            // Uses its own connection built from SystemVariables.tempContStr when that string is
            // non-empty, not the session's DB context.
            if (FenneNix.SystemVariables.tempContStr != null && FenneNix.SystemVariables.tempContStr.Length != 0)
                DB = new DBConn(FenneNix.SystemVariables.tempContStr);
            else
                DB = new DBConn();
            using (DB.Connection)
            {
                count = Convert.ToInt32(DB.ExecScalar(query));
            }
            return count;
        }

        public int CheckUserEmail(string mail, int id)
        {
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            int i = -1;
            try
            {
                // Looks for a different login, excluding the given id, that has the same trimmed
                // email, and returns its Id.
                string str = string.Format("Select {3} from [{0}] Where {3} <> {1} AND Email = {2}", TableName, id, DBFunc.FixString(mail.Trim(), false), IdCol);
                i = Convert.ToInt32(this.DB.ExecScalar(str));
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }
            return i;
        }
    }

    
}
