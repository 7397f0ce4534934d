/*
 * Maps the LoginSession table, one row per login with its session id, login time and IP address,
 * through the base data service.
 */
using System;

namespace FenneNix.Master
{
    public class LoginSession
    {
        public int Id { get; set; }
        public int LoginId { get; set; }
        public string SessionId { get; set; }
        public DateTime LoginDateTime { get; set; }
        public string IPAddress { get; set; }
    }
    public class LoginSessionService : DataServiceNonFields<LoginSession>
    {
        public LoginSessionService() : base(null, "LoginSession", "Id", true)
        {

        }
    }
}
