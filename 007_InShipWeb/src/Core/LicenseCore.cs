// Licence core of the components (missing from the tree), written on the pattern its callers show and kept IN FORCE:
// no key is made, none is accepted. Every "is the check skipped / licensed" question answers no, every validation refuses
// with the component's own exception (InShip<Component>Exception), every key derivation yields nothing.
namespace MimeCore {
  using System;
  using System.ComponentModel;

  internal sealed class LicenseBlob : License {
    private readonly string key;
    public LicenseBlob(byte[] data) {
      key = data == null ? "" : System.Text.Encoding.Default.GetString(data).TrimEnd('\0');
    }
    public override string LicenseKey { get { return key; } }
    public override void Dispose() { }
  }

  internal static class LicenseHelper {
    internal const int NoLicenseCode = 10;

    // Refuses: there is no valid key in this build. Thrown as the component's own exception.
    private static void Refuse(int productId, Type component, string key) {
      string msg = (key == null || key.Length == 0)
        ? "No valid runtime license for " + (component == null ? "this component" : component.Name) + " (product " + productId + "): a license key is required."
        : "The runtime license key given for " + (component == null ? "this component" : component.Name) + " (product " + productId + ") is not valid.";
      EngineException inner = new EngineException(NoLicenseCode, msg);
      Type t = component == null ? null : component.Assembly.GetType("nsoftware.InShip.InShip" + component.Name + "Exception");
      if (t != null) {
        Exception e = null;
        try { e = (Exception)Activator.CreateInstance(t, new object[] { msg, inner }); } catch (Exception) { }
        if (e != null) throw e;
      }
      throw new nsoftware.InShip.InShipException(msg, inner);
    }

    // validation, under the names the components call it by
    public static void G(int id, Type t, string key) { Refuse(id, t, key); }
    public static void ValidateKey(int id, Type t, string key) { Refuse(id, t, key); }
    public static void ValidateRuntimeKey(int id, Type t, string key) { Refuse(id, t, key); }
    public static void Validate(int id, Type t, string key) { Refuse(id, t, key); }
    public static void SetKey(int id, Type t, string key) { Refuse(id, t, key); }
    public static void SetLicenses(int id, Type t, string key) { Refuse(id, t, key); }
    public static void SetLicensingInfo(int id, Type t, string key) { Refuse(id, t, key); }
    public static void ApplyRuntimeLicense(int id, Type t, string key) { Refuse(id, t, key); }
    public static void Register(int id, Type t, string key) { Refuse(id, t, key); }
    public static void CheckRuntimeLicense(int id, Type t, string key) { Refuse(id, t, key); }
    public static void AddSettings(int id, Type t, string key) { Refuse(id, t, key); }

    // runtime-key derivation from an installed developer licence: none is installed, so no key (status 0 = none)
    private static string NoKey(ref int status) { status = 0; return null; }
    public static string E(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetRuntimeKey(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetRuntimeLicense(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetLicenseKey(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetLicensingInfo(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetKey(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetDesignTimeKey(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetLicenses(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string GetTableString(int id, Type t, ref int status) { return NoKey(ref status); }
    public static string Load(int id, Type t, ref int status) { return NoKey(ref status); }
    // serial number of the installed developer licence (for the product page): none is installed
    public static string E(int id, Type t, ref int codeOffset, ref string serial, bool designTime) { codeOffset = 0; serial = null; return null; }
  }

  internal static class ConfigDefaults {
    // node id of this machine, as Config("NodeID") reports it (what a vendor key would be bound to)
    public static string GetNodeId() {
      string s = Environment.MachineName ?? "";
      uint h = 2166136261;
      foreach (char c in s.ToUpperInvariant()) { h ^= c; h *= 16777619; }
      return h.ToString("X8");
    }
    public static string GetNodeID() { return GetNodeId(); }
    public static string G() { return GetNodeId(); }
    public static string GetDllKey() { return GetNodeId(); }
  }
}
