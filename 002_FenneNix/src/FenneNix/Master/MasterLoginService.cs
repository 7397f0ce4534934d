/*
 * Manages master login accounts: checking a password against its stored salted hash, setting a new
 * hash and salt, loading a login by email with its active tenant links, and clearing a tenant
 * login's logged-in flag. Password reset runs in two steps. GeneratePasswordResetGuid stamps a new
 * Guid and the UTC time on the login. ResetPassword later finds the login by that Guid, rejects it
 * if it is missing or over a day old, then stores the new password and clears the token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace FenneNix.Master
{
    public class MasterLoginService : DataServiceNonFields<MasterLogin>
    {
        public MasterLoginService()
            : base(null, "Login", "Id", true)
        {

        }

        /// <summary>
        /// Clears the flags in the database (an alternative to a session table)
        /// </summary>
        /// <returns></returns>
        public Boolean Logout(SessionInfo session)
        {
            DBConn db = GetDBConn();
            using (db.Connection)
            {
                // Only the TenantLogin row matching both the session's tenant and login is
                // flagged; the method returns true once the update call returns.
                string sql = string.Format("UPDATE TenantLogin SET IsLoggedIn = 0 where TenantId = {0} and LoginId = {1}", session.TenantId, session.LoginId );
                db.ExecNonQuery(sql);
                return true;
            }
        }


        /// <summary>
        /// Checks the Password Hash
        /// </summary>
        /// <returns></returns>
        public bool IsPasswordValid(MasterLogin login, string password)
        {
            // The stored salt is reused, so the hashes match only when the password is the same;
            // the comparison is plain string equality.
            var hash = new Password().ComputeSaltedHash(password, login.PasswordSalt );
            if (login.PasswordEncrypted == hash) { return true; }
            return false;
        }

        /// <summary>
        /// Computes the new Encrypted Password
        /// </summary>
        public void GeneratePassword(string newpassword, MasterLogin login)
        {
            Password pass = new Password();
            pass.GenerateEncrptedPassword(newpassword);
            login.PasswordEncrypted = pass.EncryptedPassword;
            // The salt must be stored with the hash, or IsPasswordValid could not recompute a
            // matching hash later.
            login.PasswordSalt = pass.Salt;
        }

       
        public MasterLogin Load(string email, bool loadtentants = true)
        {

            DBConn db = GetDBConn();
            try
            {
                // With top 1, only one row is used if several share an email; an empty Email below
                // is treated as no match, so the tenant query is skipped.
                MasterLogin obj = Load<MasterLogin>(db, "select top 1 * from " + TableName + " where Email  = " + DBFunc.FixString(email, false) );

                if (!string.IsNullOrEmpty(obj.Email) && loadtentants)
                {
                    obj.Tenants = new List<EntityRef>();
                    string sql = string.Format( @" SELECT TenantLogin.Id, Tenant.CompanyName, Tenant.Zip FROM  Tenant INNER JOIN TenantLogin  ON Tenant.Id = TenantLogin.TenantId INNER JOIN  [Login] ON TenantLogin.LoginId = Login.Id  WHERE Login.Id = {0} AND TenantLogin.IsActive = 1", obj.Id);

                    using( db.Connection )
                    {
                       using (SqlDataReader rdr = db.ExecReader(sql))
                       {
                          while (rdr.Read())
                          {
                             // Only active links are listed; Id is the TenantLogin row id, not the
                             // tenant id, with the company name as Name and the zip as
                             // Description.
                             obj.Tenants.Add(new EntityRef {  Id = DBFunc.DBInt32Value(rdr, "Id", 0), Name = DBFunc.DBStringValue(rdr, "CompanyName", ""), Description = DBFunc.DBStringValue(rdr, "Zip", "")});
                          }
                       }
                    }
                }
                return obj;
            }
            finally { DBFunc.HandleCloseConnection(db); }

        }

		public MasterLogin Load(int tenantid, int userId, RecordTypeEnum userType)
		{
			TenantLoginService tls = new TenantLoginService();

			//get guid
			TenantLogin tl = tls.Load(tenantid, userId, RecordTypeEnum.User);
			// The tenant-user link is resolved first, and its LoginId then selects the master
			// login.
			return Load(tl.LoginId);
		}

		public bool ResetPassword(Guid resetGuid, string pw)
        {
            try
            {
                DBConn db = GetDBConn();

                MasterLogin obj = Load<MasterLogin>(db, " select * from " + TableName + "  where ResetPasswordGuid  = " +  DBFunc.FixString(resetGuid.ToString(), false));

                // Id 0 means no row matched; a token stamped 25 hours ago is rejected, while one
                // stamped 23 hours ago passes.
                if (obj.Id == 0 || obj.ResetPassTimeStamp < DateTime.UtcNow.AddDays(-1)) { throw new Exception( Resources.ValidationErrors.ResetGuidNotFound); }

                Password p = new Password();


                p.GenerateEncrptedPassword( pw );
                obj.PasswordEncrypted = p.EncryptedPassword;
                obj.PasswordSalt = p.Salt;
                // Unlocking and zeroing failed attempts let the user sign in at once, and nulling
                // the Guid and timestamp makes the token single-use.
                obj.IsLocked = false;
                obj.LoginAttemptsFailed = 0;
                obj.ResetPassTimeStamp = null;
                obj.ResetPasswordGuid = null;
                Save(obj);
                return true;

            }
            finally { DBFunc.HandleCloseConnection(DB); }

        }

		public MasterLogin GeneratePasswordResetGuid(string email)
		{
			// Tenants are not needed here, so loadtentants is false; a null Email means no account
			// and yields null.
			MasterLogin ml = Load(email, false);
			if (ml.Email == null)
				return null;
			return GeneratePasswordResetGuid(ml);
		}

		 

		public MasterLogin GeneratePasswordResetGuid(MasterLogin login, bool saveit = true)
        {
            // A new Guid overwrites any earlier one, so older reset links stop matching; passing
            // saveit false leaves saving to the caller.
            login.ResetPasswordGuid = Guid.NewGuid();
            login.ResetPassTimeStamp = DateTime.UtcNow;
            if (saveit) { Save(login); }
            return login;
        }


        
    }
}
