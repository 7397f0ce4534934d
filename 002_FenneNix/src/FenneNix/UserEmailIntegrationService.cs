/*
 * Reads and resets the email-integration columns of the User table. Delete keeps the row and only
 * blanks the sync start time and settings JSON through UpdateMultiple. The query methods read the
 * row for the session's AOId and close the connection in finally, even when the query throws.
 */
namespace FenneNix {
    using System.Collections.Generic;

    public class UserEmailIntegrationService : DataServiceAttributes<UserEmailIntegration> {
        public UserEmailIntegrationService(SessionInfo session) : base(session, "User", "NCUserID", RecordTypeEnum.User, true) { }

        /// <summary>
        /// Always returns true; id is the NCUserID of the row whose integration columns are reset.
        /// </summary>
        public override bool Delete(int id) {

            var dict = new Dictionary<string, object>();
            dict.Add("EmailStartSyncDateTime", null);
            dict.Add("EmailIntegrationSettingsJson", string.Empty);

            UpdateMultiple(id, dict);

            return true;
        }

        #region Public Methods

        /// <summary>
        /// Returns true only when the stored JSON is neither null nor empty; jsonconfig receives
        /// the raw value either way.
        /// </summary>
        public bool HasIntegration(out string jsonconfig) {

            string sqlStatement = string.Format("SELECT EmailIntegrationSettingsJson FROM [User] where NCUserID = {0}", AppSession.AOId.ToString());
            var dbConn = AppSession.GetDBContext();
            try {
                var json = dbConn.ExecScalarString(sqlStatement);

                jsonconfig = json;
                return !string.IsNullOrEmpty(json);

            }
            catch {
                throw;
            }
            finally {
                DBFunc.HandleCloseConnection(dbConn);
            }
        }

        public EmailIntTypeEnum GetTypeEmailIntg() {

            string sqlStatement = string.Format("SELECT EmailIntType FROM [User] where NCUserID = {0}", AppSession.AOId);
            var dbConn = AppSession.GetDBContext();
            try {

                var result = System.Convert.ToInt32(dbConn.ExecScalarString(sqlStatement));

                // Only the stored value 2 maps to Gmail; every other number gives Outlook365.
                if (result == 2)
                    return EmailIntTypeEnum.Gmail;
                else
                    return EmailIntTypeEnum.Outlook365;

            }
            catch {
                throw;
            }
            finally {
                DBFunc.HandleCloseConnection(dbConn);
            }
        }
        #endregion
    }
}
