/*
 * Holds an OAuth token response with its JSON field names, and expires_in and ext_expires_in are
 * integer seconds.
 */
namespace FenneNix
{
    public class EmailIntegrationSettingJson
    {
        public string token_type { get; set; }
        public string scope { get; set; }
        public int expires_in { get; set; }
        public int ext_expires_in { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string id_token { get; set; }
    }
}
