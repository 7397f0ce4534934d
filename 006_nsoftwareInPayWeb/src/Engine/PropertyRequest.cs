// One Config() request ("Name" reads a setting, "Name=value" writes it), written from the RenderField dispatchers
// that read it under short and readable names.
using System;

namespace PaymentGateway {
	internal sealed class PropertyRequest {
		private readonly string name;
		private readonly string value;
		private readonly bool isGet;
		private readonly int index;

		public PropertyRequest(string request) {
			request = request ?? "";
			int equals = request.IndexOf('=');
			isGet = equals < 0;
			name = (isGet ? request : request.Substring(0, equals)).Trim();
			value = isGet ? "" : request.Substring(equals + 1);
			index = -1;
			int open = name.IndexOf('[');
			if (open > 0 && name.EndsWith("]")) {
				int parsed;
				if (int.TryParse(name.Substring(open + 1, name.Length - open - 2), out parsed)) index = parsed;
				name = name.Substring(0, open);
			}
		}

		public string GetName() { return name; }

		// does the request name this setting (case-insensitive)
		public bool p(string setting) { return string.Equals(name, setting, StringComparison.OrdinalIgnoreCase); }
		public bool Is(string setting) { return p(setting); }
		public bool Matches(string setting) { return p(setting); }
		public bool IsNamed(string setting) { return p(setting); }

		// a read (no "=value"): X, IsGet and IsWrite all answer this; IsSet answers the opposite
		public bool X() { return isGet; }
		public bool IsGet() { return isGet; }
		public bool IsWrite() { return isGet; }
		public bool IsSet() { return !isGet; }

		// the value written
		public string u() { return value; }
		public string v() { return value; }
		public string GetString() { return value; }
		public string StringValue() { return value; }
		public string GetValue() { return value; }
		public string RawValue() { return value; }
		public bool f() { string v = value.Trim(); return string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) || v == "1"; }
		public bool GetBool() { return f(); }
		public bool BoolValue() { return f(); }
		public int t() { return new PropertyReader().ParseInt(value.Trim()); }
		public int GetInt() { return t(); }
		public int IntValue() { return t(); }
		public long NumberValue() { long parsed; return long.TryParse(value.Trim(), out parsed) ? parsed : t(); }
		/// <summary>The index in "Name[i]", -1 when none was given.</summary>
		public int GetIndex() { return index; }
	}

	/// <summary>Base of the engine objects behind the components: owner context, sync root, errors and Config().</summary>
	internal class ITimeoutSettings : LicenseChecker {
		private object syncRoot;
		private string charset = "utf-8";
		private int timeout = 60;

		public ITimeoutSettings(object context) : base(context) {
			syncRoot = context;
		}

		/// <summary>Error event of the owning component; engines that have one override it. Without an owner the
		/// error goes to the diagnostics trace.</summary>
		public virtual void FireError(int code, string description) {
			System.Diagnostics.Trace.WriteLine("InPay engine error " + code + ": " + description);
		}

		public object GetSyncRoot() { return syncRoot; }
		public void SetSyncRoot(object value) { syncRoot = value; }
		public string GetCharset() { return charset; }
		public int GetTimeout() { return timeout; }
		public int getTimeout() { return timeout; }
		public int lv() { return timeout; }
		public virtual void SetTimeout(int value) {
			if (value < 0) throw new EngineException(505, "Timeout must be a positive number of seconds.");
			timeout = value;
		}

		/// <summary>Waits a moment for other threads (a data connection, a listener) to go on; releases the engine's
		/// sync object meanwhile when this thread holds it.</summary>
		public void lp() {
			object sync = GetSyncRoot();
			if (sync != null && System.Threading.Monitor.IsEntered(sync)) System.Threading.Monitor.Wait(sync, 10);
			else System.Threading.Thread.Sleep(1);
		}

		/// <summary>Reports an error through the owner's error event.</summary>
		public virtual void RaiseError(EngineException error) { FireError(error.GetCode(), error.Message); }
		public void ReportError(EngineException error) { RaiseError(error); }
		public void df(EngineException error) { RaiseError(error); }

		/// <summary>Lets the host process pending work during long operations.</summary>
		public virtual void DoEvents() {
			System.Threading.Thread.Sleep(0);
		}

		/// <summary>Runs a Config("Name[=value]") request against the engine's settings.</summary>
		public string Config(string request) {
			return RenderField(new PropertyRequest(request));
		}

		/// <summary>The settings every engine has; engines override this for their own and fall back to it.</summary>
		protected internal virtual string RenderField(PropertyRequest request) {
			if (request.p("CodePage") || request.p("Charset")) {
				if (request.X()) return charset;
				System.Text.Encoding.GetEncoding(request.u());
				charset = request.u();
				return "";
			}
			if (request.p("Timeout")) {
				if (request.X()) return timeout.ToString();
				SetTimeout(request.t());
				return "";
			}
			throw new EngineException(508, "Unknown configuration setting: " + request.GetName());
		}

		/// <summary>Releases the owner's synchronization object.</summary>
		public virtual void Dispose() {
			syncRoot = null;
		}
	}
}
