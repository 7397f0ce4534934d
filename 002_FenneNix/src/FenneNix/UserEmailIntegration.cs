/*
 * Holds one user's email-sync settings, keyed by NCUserID. Name and Email are loaded but excluded
 * from saving, so only the sync dates, settings JSON and integration type are written back.
 */
namespace FenneNix {

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class UserEmailIntegration : IAORecord {
        #region Properties

        // User Data
        [NCColumn(Name = "NCUserID")]
        public int Id { get; set; }

        [NCColumn(Name = "UserName")]
        [NCExcludeFromSave]
        public string Name { get; set; }

        [NCExcludeFromSave]
        public string Email { get; set; }

        // User Integration Data
        public System.Nullable<System.DateTime> EmailStartSyncDateTime { get; set; }

        public System.Nullable<System.DateTime> LastEmailSyncDateTime { get; set; }

        public string EmailIntegrationSettingsJson { get; set; }

        [NCExcludeFromLayout]
        public EmailIntTypeEnum EmailIntType { get; set; }

        #endregion

    }

}
