// Root classes of every engine (missing from the tree), written from their callers:
// LicenseChecker - static licence questions (all answer "not licensed": the check stays in force) and the text helpers
//                  every engine uses (length, comparisons, number parsing);
// ITimeoutSettings - the engine base: owner component, sync root, timeout, charset, error reporting, Config(), Dispose.
namespace MimeCore {
  using System;
  using System.Globalization;

  internal class LicenseChecker {
    internal static readonly byte[] mj = new byte[0];
    internal static readonly byte[] mm = new byte[] { 13, 10 };     // CRLF
    internal static readonly byte[] DefaultPostData = mj;
    // an error that was dealt with and is only recorded (trace)
    public void Lq(EngineException error) { if (error != null) System.Diagnostics.Trace.WriteLine("[" + error.v() + "] " + error.y()); }

    // "is the licence check skipped / already satisfied?" - never, in this build
    public static bool v() { return false; }
    public static bool IsLicensed() { return false; }
    public static bool IsRuntimeLicensed() { return false; }
    public static bool IsRoyaltyLicense() { return false; }
    public static bool HasValidLicense() { return false; }
    public static bool IsLicenseCheckSkipped() { return false; }
    public static bool IsPackaged() { return false; }
    public static bool IsUnlocked() { return false; }
    public static bool IsDesignTime() { return false; }
    public static bool Check() { return false; }
    public static bool IsFullyLicensed() { return false; }
    public static bool IsValid() { return false; }
    public static bool Validate() { return false; }
    public static bool IsCheckRequired() { return true; }

    // length of a possibly null string
    public int Lv(string s) { return s == null ? 0 : s.Length; }
    public int TextLength(string s) { return Lv(s); }
    // case-insensitive compare (0 = equal)
    public int I(string a, string b) { return string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }
    public int CompareNoCase(string a, string b) { return I(a, b); }
    // case-sensitive compare (0 = equal)
    public int K(string a, string b) { return string.CompareOrdinal(a ?? "", b ?? ""); }
    // case-insensitive compare of the first count characters (0 = equal)
    public int E(string a, string b, int count) { return string.Compare(a ?? "", 0, b ?? "", 0, count, StringComparison.OrdinalIgnoreCase); }
    // integer value of a text (0 when it is none)
    public int FF(string s) {
      long r; if (long.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out r)) return (int)r;
      double d; if (double.TryParse((s ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
      return 0;
    }
    public int ParseInt(string s) { return FF(s); }
    public static string Fr(int value) { return value.ToString(CultureInfo.InvariantCulture); }
    public static string ToText(int value) { return Fr(value); }
    public static string Fx(bool value) { return value ? "True" : "False"; }
    // a flag set as Config() reports it
    public static string FormatFlags(int flags) { return flags.ToString(CultureInfo.InvariantCulture); }

    // Config("Name") reads a setting, Config("Name=Value") sets it
    public virtual string Config(string configuration) { return GetOptionValue(new FieldReader(configuration)); }
    public string Lr(string configuration) { return Config(configuration); }
    public string ProcessConfig(string configuration) { return Config(configuration); }
    public string QueryConfig(string configuration) { return Config(configuration); }
    public string GetConfig(string configuration) { return Config(configuration); }
    protected internal virtual string GetOptionValue(FieldReader option) {
      if (option.y()) return "";
      throw new EngineException(589, "Unknown configuration setting: " + option.Name());
    }
  }

  // milliseconds clock (request ids, time stamps)
  internal static class Clock {
    public static long H() { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
  }

  internal class ITimeoutSettings : LicenseChecker, IDisposable {
    protected internal object owner;
    protected internal object mw;          // sync root shared with the component
    private int timeout = 60;
    private string charset = "UTF-8";

    public ITimeoutSettings(object context) : this(null, context) { }

    public ITimeoutSettings(object owner, object context) {
      this.owner = owner;
      this.mw = context ?? new object();
    }

    public object y() { return mw; }
    public object GetSyncRoot() { return mw; }
    public void A(object value) { mw = value ?? new object(); }
    public void SetSyncRoot(object value) { A(value); }

    public void Z(int seconds) { timeout = seconds; }
    public void SetTimeout(int seconds) { timeout = seconds; }
    public int GetTimeout() { return timeout; }
    public int My() { return timeout; }
    // the accessor names the freight rate and Canada Post components call
    public int get_Timeout() { return timeout; }
    public void set_Timeout(int seconds) { Z(seconds); }
    public object get_SyncRoot() { return y(); }
    public void set_SyncRoot(object value) { A(value); }
    public string get_Charsetl() { return b(); }
    public void FireErrorInfo(EngineException e) { w(e); }

    public string b() { return charset; }
    public string GetCharset() { return charset; }
    public void SetCharset(string value) { charset = string.IsNullOrEmpty(value) ? "UTF-8" : value; }
    public void P(string value) { SetCharset(value); }

    // an exception thrown by the component's own event handler: reported back through the component's OnError
    public void w(EngineException e) { if (e != null) ReportError(e); }  // null: nothing pending (reset)
    public void ReportException(EngineException e) { ReportError(e); }
    public void ReportEventError(EngineException e) { ReportError(e); }
    // lets the threads that raise events (transfers running elsewhere) take their turn
    public void DoEvents() { System.Threading.Thread.Sleep(0); }
    public void ReportError(EngineException e) { ReportError(e.v(), e.y()); }
    public void RaiseException(EngineException e) { ReportError(e.v(), e.y()); }
    public virtual void ReportError(int code, string description) {
      IComponentEvents sink = owner as IComponentEvents;
      if (sink != null) sink.FireError(code, description);
    }

    protected internal override string GetOptionValue(FieldReader option) { return ResolveValue(option); }

    protected internal virtual string ResolveValue(FieldReader option) {
      if (option.A("Timeout")) { if (option.y()) return GetTimeout().ToString(CultureInfo.InvariantCulture); Z(option.K()); return ""; }
      if (option.A("Charset") || option.A("CodePage")) { if (option.y()) return charset; SetCharset(option.d()); return ""; }
      return base.GetOptionValue(option);
    }

    public virtual void Release(bool disposing) { }
    // lets pending work (the connection's data, the UI) run
    public virtual void MA() { System.Threading.Thread.Sleep(1); }
    // ends the connection, if any
    public void MI() { Release(false); }
    public void Dispose() { Release(true); }
  }

  // the engine -> component callbacks every component implements
  internal interface IComponentEvents {
    void FireError(int errorCode, string description);
    void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
    void FireSSLStatus(string message);
  }
}
