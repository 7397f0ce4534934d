using System.Configuration;

namespace FenneNix.Properties
{
    /// <summary>
    /// The library's settings, read from the applicationSettings section "FenneNix.Properties.Settings" of the
    /// application's config file (Web.config / App.config); the defaults apply where the file sets nothing.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsSaaS { get { return (bool)this["IsSaaS"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsDebug { get { return (bool)this["IsDebug"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsBeta { get { return (bool)this["IsBeta"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsAWS { get { return (bool)this["IsAWS"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsQboSandbox { get { return (bool)this["IsQboSandbox"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int MaintenanceBannerMinutes { get { return (int)this["MaintenanceBannerMinutes"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("20")]
        public int CacheMinutes { get { return (int)this["CacheMinutes"]; } }

        /// <summary>Connection string of the SaaS master database.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string MasterContr { get { return (string)this["MasterContr"]; } }

        /// <summary>Addresses (;-separated) that receive a copy of outgoing mail.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string EmailForwarder { get { return (string)this["EmailForwarder"]; } }

        /// <summary>Runtime licence of the shipping components; none is shipped.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string NsoftRTL { get { return (string)this["NsoftRTL"]; } }
    }
}
