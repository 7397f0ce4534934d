/*
 * Holds state records with a Rate value and a service that lists them. The full list is read from
 * CacheManager under a fixed key and loaded from the base service only on a cache miss. Country
 * filtering then works on that cached list.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FenneNix.Master
{
    public class refState : cState
    {
        /// <summary>
        /// Asks the UI to render Rate with its "Percent" template.
        /// </summary>
        [UIHint("Percent")]
        public decimal Rate { get; set; }
    }



    public class refStateService : DataServiceNonFields<refState>
    {
        public refStateService() : base(null, "refStates", "StateID", true) { }

        /// <summary>
        /// Cached List
        /// </summary>
        public override List<refState> List()
        {
            List<refState> ret = null;
            // The key is fixed for this table, so every caller shares one cached list.
            var key = CacheManager.ConstructKey(0, RecordTypeEnum.None, "refStates");
            ret = (List<refState>)CacheManager.GetCache(key);
            if (ret == null)
            {
                ret = base.List();
                CacheManager.SetCache(key, ret, 0);
            }
            return ret;
        }

        /// <summary>
        /// List of refState for the selected countryCode
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public List<refState> List( string countryCode)
        {
            // Uses exact string equality on StateCountryID, so "us" does not match "US"; the
            // result is a new list built from the cached one.
            return List().Where(x => x.StateCountryID == countryCode).ToList();
        }

       
    }
}
