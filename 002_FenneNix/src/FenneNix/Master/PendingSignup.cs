/*
 * Defines the stored pending-signup record and the SaasSignupInfo detail object, plus a set of
 * named registration-status strings. A PendingSignup carries a Guid and email that identify the
 * invitation, and send and completion timestamps. Its nullable TenantId and completion time stay
 * empty until those values are set. SaasSignupInfo carries file-part paths, region, customer and
 * beta flags along with a RegistrationStatus string, which SaasSignupStatus supplies named values
 * for.
 */
using System;
using System.Web;

namespace FenneNix.Master
{
    public class PendingSignup : IAORecord
    {
        public int Id { get; set; }
        public Guid SignupGuid { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DatetimeSent { get; set; }
        /// <summary>
        /// Null until the signup is completed, so a null value distinguishes an open invitation
        /// from a finished one.
        /// </summary>
        public DateTime? DatetimeCompletedSignup { get; set; }
        public int? TenantId { get; set; }
        public string Referrer { get; set; }
        public string SignupInfo { get; set; }

        public int? MarketingId { get; set; }

    }

    public class SaasSignupInfo  
    {
        public string FilePartRootPath { get; set; }
        public string FilePartListCSV   { get; set; }
        public string RegistrationStatus { get; set; }
        public string TimezoneId { get; set; }
        public string CustomerId { get; set; }
        public string CountryCode { get; set; }
        public string StateCode { get; set; }

        public bool IsBeta { get; set; }
        public bool IsBetaAgreed { get; set; }

        /// <summary>
        /// Chains to the status constructor, so a parameterless instance starts with
        /// "DefaultStatus", a value not listed in SaasSignupStatus.
        /// </summary>
        public SaasSignupInfo() : this("DefaultStatus")  { }


        /// <summary>
        /// Every string field except the given status becomes "", so callers get empty strings
        /// rather than null; the two bool flags start false.
        /// </summary>
        public SaasSignupInfo(string status)
        {
            this.RegistrationStatus = status;
            this.FilePartListCSV = "";
            this.FilePartRootPath = "";
            this.TimezoneId = "";
            this.CustomerId = "";
            this.CountryCode = "";
            this.StateCode = "";
        }
    }

    public static class SaasSignupStatus
    {
        public static string Unfinished = "Unfinished";
        public static string ComfirmationEmailSent = "ComfirmationEmailSent";
        public static string RegistrationComplete = "RegistrationComplete";
        public static string DatabasePartReceived = "DatabasePartReceived";
        public static string DatabaseTransferComplete = "DatabaseTransferComplete";
    }
}
