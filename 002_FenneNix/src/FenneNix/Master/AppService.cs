/*
 * Holds the App record and a service that reads App rows, keeping the whole list in a cache so
 * later reads skip the base data service. GetConnectionSettings finds an app in that cached list,
 * decrypts its ConnectionSettings through DecCS and splits the text on semicolons into an array of
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FenneNix.Master
{
    public class App
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid AppGuid { get; set; }
        public short AppType { get; set; }
        public string Publisher { get; set; }
        public string PublisherURL { get; set; }
        public string PublisherPhone { get; set; }
        public string PublisherEmail { get; set; }
        public bool IsActive { get; set; }
        public bool IsCommingSoon { get; set; }
        public short DisplayOrder { get; set; }
        public DateTime CreatedDated { get; set; }
        public string LogoUri { get; set; }
        public bool IsSystem { get; set; }
        public string ConnectionSettings { get; set; }
        /// <summary>
        /// Decrypts ConnectionSettings with a fixed key on every read; the plain text is never
        /// stored on the object.
        /// </summary>
        [NCExcludeFromSave]
        internal string DecCS
        {
            get
            {
                string key = "<CONNECTION_SETTINGS_KEY>";
                return CryptoHelper.DecryptData(ConnectionSettings, key);
            }
        }
    }

    public class AppService : DataServiceNonFields<App>
    {
        public AppService() : base(null, "App", "Id",true) {
            
        }
        /// <summary>
        /// A cache hit returns the stored list as is; on a miss the rows come from the base service
        /// and are cached under the same key, so later calls find them there.
        /// </summary>
        public override List<App> List()
        {
            List<App> apps = null;
            string key = CacheManager.ConstructKey(0, RecordTypeEnum.None, "App");
            apps = (List<App>)CacheManager.GetCache(key);
            if (apps == null)
            {
                apps = base.List();
                CacheManager.SetCache(key, apps, 0);
            }
            return apps;
        }

        public string[] GetConnectionSettings(AppEnum appId)
        {

            App a = List().Where(x => x.Id == (int)appId).FirstOrDefault();
            List<string> css = new List<string>();
            // A null or empty ConnectionSettings skips decryption and gives an empty array;
            // otherwise a decrypted "a;;b" gives three items, the middle one empty, since Split
            // keeps empty entries.
            if (!string.IsNullOrEmpty(a.ConnectionSettings))
            {
                string[] values = a.DecCS.Split(';');
                for (int x = 0; x < values.Length; x++)
                {
                    css.Add(values[x]);
                }
            }
            return css.ToArray();
        }
    }
}
