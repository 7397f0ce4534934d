/*
 * Wraps the ASP.NET cache for string-keyed storage. GetCurrentCache uses the current request's
 * cache when an HttpContext exists and HttpRuntime.Cache otherwise, and every other method goes
 * through it. Only SetCache takes the static lock. It inserts with an absolute UTC expiry and no
 * sliding expiration.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using FenneNix.Properties;

namespace FenneNix
{
    public sealed class CacheManager
    {
        private static readonly object locker = new object();

        internal static Cache GetCurrentCache()
        {
            var ctx = HttpContext.Current;
            return ctx != null
                       ? ctx.Cache
                       : HttpRuntime.Cache;
        }

        public static object GetCache(string key)
        {
            return GetCurrentCache()[key];
        }

        public static void SetCache(string key, object data, int minutes = 0)
        {
            lock (locker)
            {
                // Only exactly 0 means "use Settings.Default.CacheMinutes". A negative value is
                // passed through and gives an expiry time already in the past.
                if(minutes==0)
                    minutes=Settings.Default.CacheMinutes;

                GetCurrentCache().Insert(key, data, null, DateTime.UtcNow.AddMinutes(minutes), Cache.NoSlidingExpiration);
            }
        }

        public static object RemoveCache(string key)
        {
            return GetCurrentCache().Remove(key);
        }

        public static string ConstructKey(int tenantId, RecordTypeEnum rType, object keyFrag)
        {
            // The enum is written as its number. For example, tenant 7, a type whose value is 3
            // and fragment "abc" give "7-3-abc".
            return string.Format("{0}-{1}-{2}", tenantId, (int) rType, keyFrag);
        }

        public static bool Exists(string key)
        {
            return GetCurrentCache()[key] != null;
        }
    }
}
