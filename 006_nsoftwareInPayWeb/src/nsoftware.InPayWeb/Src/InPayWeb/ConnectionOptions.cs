/*
 * Holds connection settings as five text values (host, user, password, proxy host and proxy user)
 * and two integers, a timeout mode and a timeout. The constructor calls Reset, which empties the
 * text and restores the defaults 21 and 60. The Remote accessors at the end read the same fields
 * under other names.
 */
using System;

namespace PaymentGateway {
	internal sealed class ConnectionOptions : System.ICloneable {
		private int timeoutMode;
		private int timeout;
		public object Clone() {
			// Each TextBuilder is rebuilt from the original's current text, so the copy can be
			// changed without changing this object.
			ConnectionOptions copy = (ConnectionOptions)this.MemberwiseClone();
			copy.host = new TextBuilder(this.host.q());
			copy.user = new TextBuilder(this.user.q());
			copy.password = new TextBuilder(this.password.q());
			copy.proxyHost = new TextBuilder(this.proxyHost.q());
			copy.proxyUser = new TextBuilder(this.proxyUser.q());
			return copy;
		}

		private TextBuilder host = new TextBuilder();
		private TextBuilder user = new TextBuilder();
		private TextBuilder password = new TextBuilder();
		private TextBuilder proxyHost = new TextBuilder();
		private TextBuilder proxyUser = new TextBuilder();
		public ConnectionOptions() {
			this.Reset();
		}

		public int Reset() {
			this.host.X();
			this.user.X();
			this.password.X();
			this.proxyHost.X();
			this.proxyUser.X();
			timeoutMode = 21;
			timeout = 60;
			return 0;
		}

		public int SetHost(string value) {
			return this.host.Set(value);
		}

		public int SetUser(string value) {
			return this.user.Set(value);
		}

		public int SetPassword(string value) {
			return this.password.Set(value);
		}

		public int SetProxyHost(string value) {
			return this.proxyHost.Set(value);
		}

		public int SetProxyUser(string value) {
			return this.proxyUser.Set(value);
		}

		public int SetTimeoutMode(int value) {
			timeoutMode = value;
			return 0;
		}

		public int SetTimeout(int value) {
			// Zero or a negative value throws EngineException with code -1 and keeps the previous
			// timeout. SetTimeoutMode, by contrast, stores any value without a check.
			if (value <= 0) {
				throw new EngineException(-1, "Invalid timeout value.");
			}
			timeout = value;
			return 0;
		}

		public string GetHost() {
			return this.host.q();
		}

		public string GetUser() {
			return this.user.q();
		}

		public string GetPassword() {
			return this.password.q();
		}

		public string GetProxyHost() {
			return this.proxyHost.q();
		}

		public string GetProxyUser() {
			return this.proxyUser.q();
		}

		public int GetTimeoutMode() {
			return timeoutMode;
		}

		public int GetTimeout() {
			return timeout;
		}
		public string GetRemoteHost() { return GetHost(); }
		/// <summary>
		/// GetRemotePort returns the timeout mode, so right after Reset it yields 21.
		/// </summary>
		public int GetRemotePort() { return GetTimeoutMode(); }
		public string GetRemoteFile() { return GetProxyHost(); }
		public string GetRemotePath() { return GetProxyUser(); }
	}
}
