/*
 * Holds a user's login account: identity and user type, email, an encrypted password with an
 * integer salt, a password-reset token and timestamp, and lockout state; the constructor starts
 * every account active with zero failed attempts.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class Login : IAORecord
    {
        public Login()
        {
            this.IsActive = true;
            this.LoginAttemptsFailed = 0;
        }
        public int Id { get; set; }
        public RecordTypeEnum UserTypeId { get; set; }
        public int UnqiueId { get; set; }
        public string Email { get; set; }
        public string PasswordEncrypted { get; set; }
        public int PasswordSalt { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Nullable, so an account may have no time zone.
        /// </summary>
        public short? TimeZoneId { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedDateTime { get; set; }
        public Guid? ResetPasswordGuid { get; set; }
        public DateTime? ResetPassTimeStamp { get; set; }
        public bool IsLocked { get; set; }
        public int LoginAttemptsFailed { get; set; }
        public bool IsLoggedIn { get; set; }
    }
}
