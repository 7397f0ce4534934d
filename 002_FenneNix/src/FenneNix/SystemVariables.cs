/*
 * Exposes application settings as static read-only flags, plus a site URL that falls back to a
 * fixed default.
 */
using FenneNix.Properties;

namespace FenneNix
{
  public class SystemVariables
  {
    internal static string tempContStr { get; set; }
    public static bool IsSaaS 
    {
      get { return Settings.Default.IsSaaS; }
    }
    public static bool IsDebug
    {
      get { return Settings.Default.IsDebug; }
    }
    public static bool IsBeta
    {
      get { return Settings.Default.IsBeta; }
    }

    public static bool IsAWSHosted
    {
      // AWS hosting counts only when the SaaS flag is also on.
      get { return Settings.Default.IsAWS && Settings.Default.IsSaaS; }
    }

    public static bool IsQboSandbox
    {
      get { return Settings.Default.IsQboSandbox; }
    }

    private static string _siteUrl = string.Empty;
    public static string SiteUrl
    {
      // A null or empty assigned value makes the getter return the default URL, so setting
      // string.Empty restores it.
      get { return string.IsNullOrEmpty(_siteUrl) ? "https://app.webapp.example" : _siteUrl; }
      set { _siteUrl = value; }
    }

    public static int MaintenanceBannerMinutes
    {
      get { return Settings.Default.MaintenanceBannerMinutes; }
    }
  }
}
