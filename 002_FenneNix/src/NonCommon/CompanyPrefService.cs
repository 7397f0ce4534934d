/*
 * Keeps every company preference in a per-tenant cache and answers lookups from it. LoadAll fills
 * the cache from the CompanyPreference table on a miss. The GetPrefValue overloads convert a
 * stored string to the requested type or fall back to a default. Save and Load keep the cached
 * list current through UpdateCache. The TurnOff methods run bulk UPDATEs that reset related fields
 * across whole tables.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;


namespace FenneNix
{

    public class CompanyPrefService : DataServiceNonFields<CompanyPref>
    {

        public CompanyPrefService(SessionInfo session) : base(session, "CompanyPreference", "NCPreferenceID", false)
        {
        }

        /// <summary>
        /// Matches names exactly and case-sensitively. Requested names with no stored row are
        /// simply absent from the result.
        /// </summary>
        public List<CompanyPref> GetPreferencesFromDB(params string[] prefNames)
        {
            return LoadAll().Where(p => prefNames.Contains(p.PreferenceName)).ToList();
        }
        public override List<CompanyPref> List()
        {
            return LoadAll();
        }
        /// <summary>
        /// The cache key combines the tenant id with "CompanyPrefs", so tenants never share lists.
        /// The finally block closes the connection even if the load throws.
        /// </summary>
        private List<CompanyPref> LoadAll()
        {
            string key = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CompanyPrefs");
            List<CompanyPref> cachedPrefs = (List<CompanyPref>)CacheManager.GetCache(key);
            if (cachedPrefs == null)
            {
                try
                {
                    DB = AppSession.GetDBContext();
                    cachedPrefs = base.List();
                    CacheManager.SetCache(key, cachedPrefs, 0);
                }
                finally
                {
                    DBFunc.HandleCloseConnection(DB);
                }
            }
            return cachedPrefs;
        }
        /// <summary>
        /// With no exact-name match, the value comes from GetDefaultValue, which returns a bool
        /// whatever returnType asks for. Otherwise the first match's string is converted.
        /// </summary>
        public dynamic GetPrefValue(List<CompanyPref> prefs, string prefName, Type returnType)
        {

            var list = prefs.Where(p => p.PreferenceName == prefName);
            if (list.Count() == 0)
            {
                return GetDefaultValue(prefName);
            }
            else
            {
                return ReflectionHelper.GetPropertyValueFromString(list.FirstOrDefault().PreferenceValue, returnType);
            }
        }
        /// <summary>
        /// An id of 0 marks a preference that was never saved, such as the placeholder Load
        /// creates, so its default is returned instead of its empty value.
        /// </summary>
        public dynamic GetPrefValue(CompanyPref pref, Type returnType)
        {
            if (pref.NCPreferenceID == 0)
            {
                return GetDefaultValue(pref.PreferenceName);
            }
            else
            {
                return ReflectionHelper.GetPropertyValueFromString(pref.PreferenceValue, returnType);
            }
        }
        /// <summary>
        /// Names are compared without case here, unlike the other lookups. A missing name returns
        /// the caller's defaultValue.
        /// </summary>
        public dynamic GetPrefValue(List<CompanyPref> prefs, string prefName, Type returnType, object defaultValue)
        {
            var list = prefs.Where(p => p.PreferenceName.ToLower() == prefName.ToLower());
            if (list.Count() == 0)
            {
                return defaultValue;
            }
            else
            {
                return ReflectionHelper.GetPropertyValueFromString(list.FirstOrDefault().PreferenceValue, returnType);
            }
        }
        public dynamic GetPrefValue(string prefName, Type returnType, dynamic defaultValue)
        {
            var prefs = LoadAll();
            return GetPrefValue(prefs, prefName, returnType, defaultValue);
        }

        /// <summary>
        /// Only RMA_In_Avail and InTran_In_Avail default to true. Every other name, including
        /// non-boolean ones, defaults to false.
        /// </summary>
        public object GetDefaultValue(string prefName)
        {
            object returnValue = null;
            if (prefName == "RMA_In_Avail" || prefName == "InTran_In_Avail")
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }


        /// <summary>
        /// A missing name gets a new unsaved entry with id 0, added only to the cache, so repeated
        /// calls return that same placeholder until it is saved.
        /// </summary>
        public CompanyPref Load(string name)
        {
            var prefs = LoadAll();
            CompanyPref cPref;
            CompanyPref pref = prefs.Where(p => p.PreferenceName == name).FirstOrDefault();
            if (pref == null)
            {
                cPref = new CompanyPref();
                cPref.PreferenceName = name;
                UpdateCache(cPref);
            }
            else
            {
                cPref = pref;
            }
            return cPref;
        }
        /// <summary>
        /// The cache is updated before the database write, so it already holds the new value if
        /// base.Save throws.
        /// </summary>
        public override CompanyPref Save(CompanyPref data)
        {
            UpdateCache(data);
            return base.Save(data);
        }
        /// <summary>
        /// Replaces the cached entry with the same name, or appends one. It then stores the list
        /// back under the tenant key.
        /// </summary>
        private void UpdateCache(CompanyPref pref)
        {
            var list = LoadAll();

            var newPref = list.Where(p => p.PreferenceName == pref.PreferenceName).FirstOrDefault();
            if (newPref == null)
            {
                list.Add(pref);
            }
            else
            {
                list[list.IndexOf(newPref)] = pref;
            }

            string key = CacheManager.ConstructKey(AppSession.TenantId,
            RecordTypeEnum.None, "CompanyPrefs");
            CacheManager.SetCache(key, list, 0);
        }

        /// <summary>
        /// Clears Currency on every Customer and Vendor row in one batch. The connection is opened
        /// explicitly and disposed by the using block.
        /// </summary>
        public void TurnOffForeignCurrencies()
        {
            var DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                DB.ExecNonQuery("UPDATE Customer Set Currency = NULL; UPDATE Vendor Set Currency = NULL");
            }
        }

        /// <summary>
        /// Sets POSent to 1 on every tblPO row.
        /// </summary>
        public void TurnOffPurchaseOrderApproval()
        {
            var DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                DB.ExecNonQuery("UPDATE tblPO SET POSent = 1");
            }
        }

        /// <summary>
        /// Sets SOApproved to 1 on every tblSalesOrder row.
        /// </summary>
        public void TurnOffSalesOrderApproval()
        {
            var DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                DB.ExecNonQuery("UPDATE tblSalesOrder SET SOApproved = 1");
            }
        }

        /// <summary>
        /// Outside SaaS the stored preference is used, defaulting to false when absent.
        /// </summary>
        public bool UsePurchUOMCosts { get
            {
                if (!SystemVariables.IsSaaS)
                    return GetPrefValue("UsePurchUOMCosts", typeof(bool), false);
                else
                    return true;//if saas, the uom is always the inventoryuom
            } }

        /// <summary>
        /// Outside SaaS it defaults to true when the preference is absent. Under SaaS it is always
        /// false.
        /// </summary>
        public bool StandardCostInHomeCurrency
        {
            get
            {

                if (!SystemVariables.IsSaaS)
                    return GetPrefValue("StandardCostInHomeCurrency", typeof(bool), true);
                else
                    return false;
            }
        }
        
    }
}
