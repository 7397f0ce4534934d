/*
 * Reads license keys from the NCKeys table, decodes each into a registration month, a user count
 * and a product code, and caches a LicenseInfo summary per tenant. LoadLicenseKeys keeps only
 * unexpired, distinct keys. It takes the trial flag and expiry from the first AOW key, requires an
 * AO key and sums AO user counts, then records active users and the check time in the cache.
 * AddKey reloads the list first so it can reject duplicates, then validates and inserts a new AOW
 * key and clears the cached LicenseInfo. IsAOStartCompleted reports whether the Login table has
 * any rows.
 */
using FenneNix.Master;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Decoded license key. ExpirationDate is computed from the registration date on each read, not
    /// stored.
    /// </summary>
    internal class LicenseKey
    {
        internal string Key { get; set; }

        internal short Users { get; set; }

        /// <summary>
        /// Registration date, set by LoadKey to the first day of the month after the encoded month.
        /// </summary>
        internal DateTime mRegDate;

        /// <summary>
        /// Non-trial keys run 12 months from mRegDate. LoadLicenseKeys adds its own 30-day grace
        /// period on top, while AddKey compares against this date with no grace period.
        /// </summary>
        internal DateTime ExpirationDate
        {
            get
            {
                // Trial keys are good for 2 weeks
                if (IsTrialKey)
                    return mRegDate.AddDays(14);
                else
                    return mRegDate.AddMonths(12);
            }
        }

        internal short ProductCode { get; set; }

        /// <summary>
        /// Set only by LoadKey, and only when the decoded user count is 0.
        /// </summary>
        internal bool IsTrialKey { get; set; }
    }

    public class LicenseKeyService
    {
        #region Private Constants
        
        /// <summary>
        /// 36-character alphabet; GetColValues shifts each key character's index in it during
        /// decoding.
        /// </summary>
        private const string ENC_ASP_CHARS = "MSJI75OCXVDN4F2A3EQUBZHL8PRYWKTG9106";
        
        #endregion
        #region Private Variables
        
        /// <summary>
        /// Keys accepted by the last LoadLicenseKeys call; null until that method runs.
        /// </summary>
        private List<LicenseKey> _list;
        private SessionInfo _session;

        #endregion

        #region Constructors

        public LicenseKeyService(SessionInfo session)
        {
            _session = session;
        }
        #endregion

        #region Public Methods (License Keys)

        /// <summary>
        /// Rebuilds _list from every NCKeys row and refreshes the tenant's cached LicenseInfo. A
        /// key that fails to decode throws out of the loop. An empty or all-expired table ends in
        /// the "No valid AO license key found" exception before anything is cached.
        /// </summary>
        public void LoadLicenseKeys()
        {
            _list = new List<LicenseKey>();

            // Load all keys from NCKeys database
            string sql = "USE NCKEYS; SELECT * FROM NCKeys ORDER BY ProdCode";

            DBConn dc;

            // When tempContStr is non-empty it supplies the connection string; otherwise the
            // default DBConn is used.
            if (SystemVariables.tempContStr != null && SystemVariables.tempContStr.Length != 0)
            {
                // need to use server login password so database will establish a connection if it's connected locally
                dc = new DBConn(SystemVariables.tempContStr);
            }
            else
            {
                dc = new DBConn();
            }
            
            using (dc.Connection)
            {
                using (var dr = dc.ExecReader(sql))
                {

                    while (dr.Read())
                    {
                        var lk = LoadKey(DBFunc.DBStringValue(dr, "LicKey", "").Trim());

                        // Get the expiration date of the key
                        DateTime ed = lk.ExpirationDate;

                        // Add an additional 30 days grace period on top of license key expiration date
                        if (!lk.IsTrialKey)
                            ed = ed.AddDays(30);

                        // Add a unexpired license key or different from the existing keys
                        if ((ed - DateTime.Now).TotalDays > 0 && _list.Where(p => p.Key == lk.Key).Count() == 0)
                            _list.Add(lk);
                    }
                }
            }

            // Fetch all the AOW key
            var aow = _list.Where(p => p.ProductCode == SystemConsts.ProductCode_AOW);

            // The cache key is per tenant. An existing cached entry is updated rather than
            // replaced.
            string cacheKey = CacheManager.ConstructKey(_session.TenantId, RecordTypeEnum.None, "LicenseInfo");

            LicenseInfo li = (LicenseInfo)CacheManager.GetCache(cacheKey);
            if (li == null)
                li = new LicenseInfo() { TenantId = _session.TenantId };

            // With no AOW key, IsTrial and ExpirationDate keep whatever the cached entry held, or
            // their defaults for a new entry.
            if (aow.Count() > 0)
            {
                LicenseKey s = aow.First();
                li.IsTrial = s.IsTrialKey;
                li.ExpirationDate = s.ExpirationDate;
            }

            // Fetch all the AO licenses
            var ao = _list.Where(p => p.ProductCode == SystemConsts.ProductCode_AO).FirstOrDefault();

            // An unexpired AO key is required. The exception propagates and leaves the cache
            // untouched.
            if (ao == null)
                throw new Exception("No valid AO license key found");

            if (ao.IsTrialKey)
            {
                li.LicensedUsers = 3; // trial key always allows 3 users
            }
            else
            {
                // Non-trial users are summed over all AO keys; for example, keys for 5 and 10
                // users give 15. Trial status is judged only from the first AO key, so a trial key
                // found first yields 3 users even when paid AO keys are also present.
                li.LicensedUsers = _list.Where(p => p.ProductCode == SystemConsts.ProductCode_AO).Sum(z => z.Users);
            }

            LoginService u = new LoginService(_session);
            li.ActiveUsers = u.GetActiveUsers(new[] { RecordTypeEnum.User} );
            li.LastLicenseCheck = DateTime.UtcNow;

            CacheManager.SetCache(cacheKey, li,0);
        }

        /// <summary>
        /// Decodes a key string through GetColValues. s[0] holds a two-digit month followed by a
        /// two-digit year offset from 2000, and s[1] and s[2] are parsed as the user count and the
        /// product code.
        /// </summary>
        private LicenseKey LoadKey(string key)
        {
            LicenseKey lk = new LicenseKey();

            string[] s = GetColValues(key);

            int regYear = 2000 + Convert.ToInt32(s[0].ToString().Mid(2, 2));
            int regMonth = Convert.ToInt32(s[0].ToString().Mid(0, 2));

            // AddMonths(1) moves to the first of the next month, so month 12 rolls into January of
            // the following year.
            lk.mRegDate = new DateTime(regYear, regMonth, 1).AddMonths(1);
            lk.Users = Convert.ToInt16(s[1]);
            lk.ProductCode = Convert.ToInt16(s[2]);

            // A user count of 0 marks a trial key. When that key is the AO key, LoadLicenseKeys
            // grants it 3 users.
            if (lk.Users == 0)
                lk.IsTrialKey = true;
            
            lk.Key = key;

            return lk;
        }

        /// <summary>
        /// Decodes a key. The last two characters give a count chk, and each of the first chk*2
        /// characters is mapped back through ENC_ASP_CHARS by subtracting 3*(position+1), with
        /// non-positive results raised by 36. The decoded text must repeat its first chk characters
        /// in its last chk characters, or the key is rejected. From the first half, four characters
        /// are dropped and the next eight are split into parts of 4, 2 and 2 characters.
        /// </summary>
        private string[] GetColValues(string Value)
        {
            int i = 0;
            int ind = 0;
            int chk = 0;
            string enc = "";
            string[] ret = new string[3];

            // Non-numeric last two characters throw from Convert.ToInt32 before any decoding.
            chk = Convert.ToInt32(Value.Right(2));
            Value = Value.Left(Value.Length - 2);
            for (i = 0; i < chk * 2; i++)
            {
                ind = (( (ENC_ASP_CHARS.IndexOf(Value.Mid(i, 1)) - (((i + 1) * 3))) % 36));
                if (ind <= 0)
                    ind += 36;
                enc = enc + ENC_ASP_CHARS.Mid(ind, 1);
            }
            // This repeat check is the only consistency test on the decoded characters.
            if (enc.Left(chk) != enc.Right(chk))
                throw new Exception(ValidationErrors.InvalidLicenseKey);    

            enc = enc.Left(chk);

            // truncate checksum numbers
            enc = enc.Mid(4, enc.Length - 4);

            // Characters 4-7, 8-9 and 10-11 of the checked half become the three returned values.
            ret[0] = enc.Left(4);
            ret[1] = enc.Mid(4, 2);
            ret[2] = enc.Mid(6, 2);

            return ret;
        }

        /// <summary>
        /// Validates and stores a new key, returning true or throwing. Any decoding failure is
        /// rethrown with the InvalidLicenseKey message. A key is refused if its expiry has already
        /// passed, if it is already in the loaded list, or if its product code is not AOW. Because
        /// LoadLicenseKeys runs first, this method also throws when no valid AO key exists yet.
        /// </summary>
        public bool AddKey(string key)
        {
            // Make sure that we're not adding an expired key or already added key, 
            // since an expired key can't be re-used within the grace period
            this.LoadLicenseKeys();

            LicenseKey lk = null;

            try
            {
                lk = this.LoadKey(key);
            }
            catch
            {
                throw new Exception(ValidationErrors.InvalidLicenseKey);
            }

            if ((lk.ExpirationDate - DateTime.Now).TotalDays <= 0 || _list.Where(p => p.Key == lk.Key).Count() != 0)
                throw new Exception("License key entered is expired or already entered");

            // Make sure the name is right
            if (lk.ProductCode != SystemConsts.ProductCode_AOW)
                throw new Exception("License key must be for All Orders Web");

            DBConn dc = new DBConn();
            using (dc.Connection)
            {
                // Save the key to NCkeys
                string sql = " USE NCKEYS; INSERT INTO NCKeys (LicKey,ProdCode) ";
                // Only the key text and product code are stored; users and registration month are
                // decoded from LicKey on every load.
                sql += "VALUES(" + DBFunc.FixString(lk.Key, false) + ", " + lk.ProductCode + ")";
                dc.ExecNonQuery(sql);
            }

            // Dropping the cached LicenseInfo makes the next LoadLicenseKeys build a fresh entry
            // that includes the new key.
            CacheManager.RemoveCache(CacheManager.ConstructKey(_session.TenantId, RecordTypeEnum.None, "LicenseInfo"));
            return true;
        }

        /// <summary>
        /// Returns true once the Login table holds at least one row.
        /// </summary>
        public bool IsAOStartCompleted()
        {
            DBConn dc = new DBConn();
            using (dc.Connection)
            {
                string sql = " SELECT COUNT(*) FROM Login ";

                int x = 0;
                using (var dr = dc.ExecReader(sql))
                {
                    if (dr.Read())
                        x = (int)dr.GetValue(0);
                }

                return x != 0;
            }
        }
        #endregion
    }
}
