// The socket layer under Check21's FTP upload, written from its callers: the control-channel side of ResponseBase that
// FtpConnection (PaymentGateway/FtpConnection.cs) drives (remote host and port, line replies, explicit and
// implicit TLS, pending errors, event hooks), SocketServerBase (one data connection, made or accepted, whose events
// FileListener in PaymentGateway/ListenerBase.cs handles on its own thread) and the small helpers both use. Sockets and
// TLS are System.Net's (TcpClient, Socket, SslStream).
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PaymentGateway {
	internal partial class ResponseBase {
		private string remoteHost = "";
		private int remotePort;
		private bool lineMode;
		private bool connecting;
		private bool replyPending;
		private bool outOfBand;
		private int receiveBufferSize = 65536;
		private int sendBufferSize = 65536;
		private int sslProvider;
		private string sslCertStore = "";
		private string sslCertSubject = "";
		private Stream plainStream;
		private System.Threading.Tasks.Task<int> pendingRead;
		private readonly byte[] readChunk = new byte[4096];
		private readonly MemoryStream replyBytes = new MemoryStream();
		private readonly System.Collections.Generic.Dictionary<string, string> sslSettings = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The last reply line read on the control connection.</summary>
		protected internal string lastReply = "";
		/// <summary>Local interface to bind to ("" for any).</summary>
		protected internal string abe = "";
		protected internal string localHost { get { return abe; } set { abe = value ?? ""; } }
		/// <summary>Firewall of the connection; null for a direct one.</summary>
		protected internal FirewallInfo firewall;
		/// <summary>SSL state of the control connection: 0 none, 3 established.</summary>
		protected internal int sslState;
		protected internal int timeoutSeconds { get { return GetTimeout(); } }
		/// <summary>Milliseconds per timeout unit.</summary>
		protected internal const int timeoutFactor = 1000;
		protected internal string localFile = "";
		protected internal DataStream uploadStream;
		protected internal DataStream downloadStream;
		protected internal bool ownsStreams;
		/// <summary>Upload (0) and download (1) progress.</summary>
		protected internal TransferProgress[] progress = { new TransferProgress(), new TransferProgress() };
		/// <summary>The thread that made the connection; events from other threads are handed to it.</summary>
		protected internal Thread eventThread;
		/// <summary>Read state of the control connection: the default mode, 1 while a reply is awaited, 0 or the
		/// subclass's idle mark after it.</summary>
		protected internal int readMode;
		/// <summary>Text codec of the connection's data.</summary>
		protected internal TextCodec zc = new TextCodec();
		protected internal object syncRoot { get { return GetSyncRoot() ?? this; } }

		public virtual void SetEventListener(object listener) { owner = listener; }
		public void SetRemoteHost(string value) { remoteHost = value ?? ""; }
		public string GetRemoteHost() { return remoteHost; }
		public void SetRemotePort(int value) {
			if (value < 0 || value > 65535) throw new EngineException(112, "Invalid port " + value + ".");
			remotePort = value;
		}
		public int GetRemotePort() { return remotePort; }
		public void SetDefaultMode(int mode) { readMode = mode; }
		public void SetLineMode(bool value) { lineMode = value; }
		public int GetSslStartMode() { return sslStartMode; }
		public int GetSslProvider() { return sslProvider; }
		public CertificateData GetSslCert() { return GetSSLCert(); }
		public string GetSslCertStore() { return sslCertStore; }
		public CertificateData GetSslServerCert() { return GetSSLServerCert(); }
		public string GetSslCertSubject() { return sslCertSubject; }
		public int GetTimeoutSeconds() { return GetTimeout(); }
		public virtual void SetReceiveBufferSize(int size) { receiveBufferSize = size; }
		public virtual void SetSendBufferSize(int size) { sendBufferSize = size; }
		public void SetLocalFileName(string value) { localFile = value ?? ""; }
		public bool IsConnected() { return stream != null; }
		public void SetConnecting(bool value) { connecting = value; }
		public void SetReplyPending(bool value) { replyPending = value; }
		public void SetOutOfBand(bool value) { outOfBand = value; }
		/// <summary>Is the remote host an IPv6 address.</summary>
		public bool IsIPv6() {
			IPAddress address;
			return IPAddress.TryParse(remoteHost, out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
		}
		/// <summary>The local address of the connection (the bound interface when not connected).</summary>
		public string GetLocalHost() {
			if (socket != null && socket.Client != null && socket.Client.LocalEndPoint is IPEndPoint) return ((IPEndPoint)socket.Client.LocalEndPoint).Address.ToString();
			return abe;
		}
		public string lG() { return GetLocalHost(); }
		/// <summary>The TLS session of the control connection, named by the host it was made with (data connections
		/// made with the same name resume it).</summary>
		public string lo() { return remoteHost; }
		/// <summary>Reports the percent done of the running transfer, as the data connection gives it.</summary>
		public void ll(int value) { Trace(2, "Transfer " + value + "% done."); }

		// pending errors: one raised on another thread or by an event handler is thrown when the action ends
		public new void ReportError(EngineException error) { setLastError(error); }
		public void y(Exception error) { setLastError(error as EngineException ?? new EngineException(error)); }
		public EngineException GetPendingError() { return lastError; }
		public void ResetErrors() { lastError = null; }
		public void FinishAction() { ThrowLastError(); }

		// event hooks the FTP engine overrides; these defaults keep the state the events carry
		public virtual void Trace(int direction, string message) {
			System.Diagnostics.Trace.WriteLine((direction == 0 ? "> " : direction == 1 ? "< " : "") + message);
		}
		public virtual void LogMessage(string message, int level, string source, string extra) { Trace(2, message); }
		public virtual void RaiseStatus(int direction) { progress[direction].Done = 0; }
		public virtual void RaiseDataReceived(int direction, long bytesTransferred, byte[] text) { progress[direction].Done = bytesTransferred; }
		public virtual void RaiseDataFinished(int direction) { progress[direction].Total = progress[direction].Done; }
		public void FireSSLStatus(string message) {
			ICertificateHost host = owner as ICertificateHost;
			if (host != null) host.FireSSLStatus(message);
		}
		protected internal virtual string DecodeBytes(byte[] buffer, int offset, int length) { return zc.DecodeText(buffer, offset, length); }
		/// <summary>Marks the control connection idle after a reply.</summary>
		internal virtual void MarkIdle() { readMode = 0; }
		public void ClearReply() {
			lastReply = "";
			replyPending = false;
			MarkIdle();
		}

		/// <summary>Waits up to <paramref name="timeout"/> ms for other threads, releasing the sync object when held.</summary>
		internal virtual void ProcessEvents(int timeout) {
			object sync = syncRoot;
			if (Monitor.IsEntered(sync)) Monitor.Wait(sync, Math.Max(1, timeout));
			else Thread.Sleep(Math.Max(1, timeout));
		}
		public override void DoEvents() { ProcessEvents(1); }

		// the connection
		public void Connect() {
			if (remoteHost.Length == 0) throw new EngineException(111, "No remote host was given.");
			eventThread = Thread.CurrentThread;
			try { b(remoteHost, remotePort); }
			finally { connecting = false; }
			socket.ReceiveBufferSize = receiveBufferSize;
			socket.SendBufferSize = sendBufferSize;
			plainStream = stream;
			replyBytes.SetLength(0);
			pendingRead = null;
		}

		/// <summary>Disconnects (true is handled by the subclass's own connect).</summary>
		public void SetBaseConnected(bool value) {
			if (value) return;
			Mq(false);
			pendingRead = null;
			plainStream = null;
			sslState = 0;
		}
		public virtual void Disconnect() { SetBaseConnected(false); }
		/// <summary>Stops what the connection is doing: it is closed.</summary>
		internal virtual void CancelOperation() { SetBaseConnected(false); }
		public virtual void Dispose(bool disposing) {
			if (disposing) SetBaseConnected(false);
		}

		/// <summary>TLS over the connection, as a client, with the client certificate when one is set.</summary>
		public void StartSsl() {
			if (stream == null) throw new EngineException(155, "Not connected.");
			SslStream ssl = new SslStream(stream, true, (sender, certificate, chain, errors) => AcceptServerCertificate(certificate, errors));
			System.Security.Cryptography.X509Certificates.X509CertificateCollection certificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();
			if (GetSSLCert() != null && GetSSLCert().Encoded.Length > 0) certificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate(GetSSLCert().Encoded));
			try { ssl.AuthenticateAsClient(remoteHost, certificates, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false); }
			catch (Exception ex) { SetBaseConnected(false); throw new EngineException(ex, 154, "SSL handshake with " + remoteHost + " failed: " + ex.Message); }
			stream = ssl;
			sslState = 3;
			FireSSLStatus("SSL negotiation with " + remoteHost + " complete.");
		}

		/// <summary>Ends TLS on the connection (after CCC): it goes on in the clear.</summary>
		public void StopSsl() {
			if (sslState != 3 || plainStream == null) return;
			try { ((SslStream)stream).ShutdownAsync().Wait(GetTimeout() * 1000); } catch (Exception) { Trace(2, "SSL shutdown was not acknowledged."); }
			stream = plainStream;
			sslState = 0;
		}

		/// <summary>Sends bytes on the connection (as urgent data once after SetOutOfBand(true), on a clear connection).</summary>
		public void SendBytes(byte[] data) {
			if (stream == null) throw new EngineException(155, "Not connected.");
			bool urgent = outOfBand;
			outOfBand = false;
			try {
				if (urgent && sslState != 3) socket.Client.Send(data, SocketFlags.OutOfBand);
				else { stream.Write(data, 0, data.Length); stream.Flush(); }
			}
			catch (Exception ex) { throw new EngineException(ex, 156, "Send failed: " + ex.Message); }
		}

		public void SendLine(string line) { SendBytes(Encoding.GetEncoding(GetCharset()).GetBytes(line)); }

		/// <summary>Reads the next line on the connection into lastReply (without the line end), handling events
		/// meanwhile; fails after the timeout or when the server closes.</summary>
		public void ReadLine() {
			readMode = 1;
			DateTime deadline = GetTimeout() > 0 ? DateTime.UtcNow.AddSeconds(GetTimeout()) : DateTime.MaxValue;
			for (;;) {
				byte[] buffered = replyBytes.ToArray();
				int end = Array.IndexOf(buffered, (byte)'\n');
				if (end >= 0 || (!lineMode && buffered.Length > 0)) {
					int length = end >= 0 ? end : buffered.Length;
					replyBytes.SetLength(0);
					if (end >= 0) replyBytes.Write(buffered, end + 1, buffered.Length - end - 1);
					lastReply = DecodeBytes(buffered, 0, length).TrimEnd('\r');
					replyPending = false;
					return;
				}
				if (stream == null) throw new EngineException(301, "Not connected.");
				if (pendingRead == null) pendingRead = stream.ReadAsync(readChunk, 0, readChunk.Length);
				while (!pendingRead.IsCompleted) {
					if (DateTime.UtcNow > deadline) { SetBaseConnected(false); throw new EngineException(301, "Timeout."); }
					ProcessEvents(5);
					if (stream == null) throw new EngineException(301, "Interrupted.");
				}
				int read;
				try { read = pendingRead.Result; }
				catch (AggregateException ex) { SetBaseConnected(false); throw new EngineException(ex.InnerException, 157, "Receive failed: " + ex.InnerException.Message); }
				finally { pendingRead = null; }
				if (read <= 0) { SetBaseConnected(false); throw new EngineException(301, "The server closed the connection."); }
				replyBytes.Seek(0, SeekOrigin.End);
				replyBytes.Write(readChunk, 0, read);
			}
		}

		/// <summary>The socket settings of the connection; the rest go to the engine's own.</summary>
		protected internal virtual string GetSetting(PropertyRequest request) {
			if (request.Is("SSLIncludeCertChain") || request.Is("SSLSecurityFlags") || request.Is("SSLAlgorithmList") || request.Is("GracefullyShutDownSSL")) {
				string value;
				if (request.IsGet()) return sslSettings.TryGetValue(request.GetName(), out value) ? value : "";
				sslSettings[request.GetName()] = request.RawValue();
				return "";
			}
			if (request.Is("SSLProvider")) {
				if (request.IsGet()) return sslProvider.ToString();
				sslProvider = request.IntValue();
				return "";
			}
			if (request.Is("SSLCertStore") || request.Is("SSLCertSubject")) {
				bool store = request.Is("SSLCertStore");
				if (request.IsGet()) return store ? sslCertStore : sslCertSubject;
				if (store) sslCertStore = request.RawValue(); else sslCertSubject = request.RawValue();
				return "";
			}
			return base.RenderField(request);
		}

		protected internal override string RenderField(PropertyRequest request) { return GetSetting(request); }
	}

	/// <summary>A growing byte array.</summary>
	internal sealed class ByteBuilder {
		private readonly MemoryStream bytes = new MemoryStream();

		public void h(byte[] data, int offset, int length) { bytes.Write(data, offset, length); }
		public byte[] X() { return bytes.ToArray(); }
	}

	/// <summary>Bytes done and to do of one transfer direction.</summary>
	internal sealed class TransferProgress {
		public long Total;
		public long Done;

		/// <summary>Percent of Total that <paramref name="bytes"/> make (0 when the total is unknown).</summary>
		public int GetPercent(long bytes) {
			if (Total <= 0 || bytes < 0) return 0;
			return (int)Math.Min(100, bytes * 100 / Total);
		}
	}

	/// <summary>Text of the wire in the engine's charset (UTF-8 unless set).</summary>
	internal sealed class TextCodec {
		private static readonly Encoding Utf8 = new UTF8Encoding(false);
		private Encoding encoding = Utf8;

		/// <summary>Bytes as UTF-8 text.</summary>
		public static string Decode(byte[] buffer, int offset, int length) { return Utf8.GetString(buffer, offset, length); }
		public string DecodeText(byte[] buffer, int offset, int length) { return encoding.GetString(buffer, offset, length); }
		public string ld(byte[] data) { return DecodeText(data, 0, data.Length); }
	}

	/// <summary>A firewall (proxy) a connection goes through: type, host, port and credentials.</summary>
	internal sealed class FirewallInfo : CloneableBase {
		public int Type;
		public string Host = "";
		public int Port;
		public string User = "";
		public string Password = "";
	}

	/// <summary>Socket, address and monitor helpers.</summary>
	internal static class SocketUtil {
		public static Thread CurrentThread() { return Thread.CurrentThread; }
		public static void PulseAll(object sync) { lock (sync) Monitor.PulseAll(sync); }
		public static void p(object sync) { PulseAll(sync); }
		public static void Wait(object sync, int milliseconds) { lock (sync) Monitor.Wait(sync, milliseconds); }
		/// <summary>Local port of a socket.</summary>
		public static int ll(Socket socket) { return ((IPEndPoint)socket.LocalEndPoint).Port; }
		/// <summary>Local address of a socket.</summary>
		public static string lM(Socket socket) { return ((IPEndPoint)socket.LocalEndPoint).Address.ToString(); }
		/// <summary>Remote address and port of a socket.</summary>
		public static string ld(Socket socket) { return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString(); }
		public static int lh(Socket socket) { return ((IPEndPoint)socket.RemoteEndPoint).Port; }
		/// <summary>This machine's first IPv4 address (the loopback when it has none).</summary>
		public static string X() {
			foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
				if (address.AddressFamily == AddressFamily.InterNetwork) return address.ToString();
			return IPAddress.Loopback.ToString();
		}
	}

	internal static class AddressHelper {
		/// <summary>The any-address to listen on when the preferred family fails: IPv4's where the system has IPv4.</summary>
		public static IPAddress v() { return Socket.OSSupportsIPv4 ? IPAddress.Any : IPAddress.IPv6Any; }
	}

	/// <summary>The local interface a listener binds to, as bytes.</summary>
	internal sealed class LocalAddress {
		private byte[] address = new byte[0];

		public void MC(byte[] value) { address = value ?? new byte[0]; }
		public byte[] GetBytes() { return address; }
	}

	/// <summary>A file read through a buffer, as the engine's byte stream.</summary>
	internal sealed class BufferedReadStream : DataStream {
		private readonly BufferedStream stream;
		private readonly Stream source;

		public BufferedReadStream(Stream source) {
			this.source = source;
			stream = new BufferedStream(source, 65536);
		}

		public override void Write(byte[] data, int offset, int length) { throw new IOException("The stream is open for reading."); }
		public override int ReadByte() { return stream.ReadByte(); }
		public override int Read(byte[] data, int offset, int length) {
			int read = stream.Read(data, offset, length);
			return read <= 0 ? -1 : read;
		}
		public override long GetLength() { return source.Length; }
		public override void CloseStream() { base.CloseStream(); stream.Close(); }
	}

	/// <summary>A file written through a buffer, as the engine's byte stream.</summary>
	internal sealed class BufferedWriteStream : DataStream {
		private readonly BufferedStream stream;

		public BufferedWriteStream(Stream target) {
			stream = new BufferedStream(target, 65536);
		}

		public override void Write(byte[] data, int offset, int length) { stream.Write(data, offset, length); }
		public override int ReadByte() { throw new IOException("The stream is open for writing."); }
		public override void Flush() { base.Flush(); stream.Flush(); }
		public override void CloseStream() { base.CloseStream(); stream.Close(); }
	}

	/// <summary>One data connection, made to a host or taken from a listener, whose events (connected, data,
	/// disconnected) run on its own thread: the FTP data channel's base.</summary>
	internal abstract class SocketServerBase : ITimeoutSettings {
		protected internal object owner;
		/// <summary>Local interface to bind to ("" for any).</summary>
		protected internal string abe = "";
		protected internal LocalAddress abg = new LocalAddress();
		protected internal bool isInitialized = true;
		/// <summary>SSL state of the connection: 0 none, 2 negotiating, 3 established.</summary>
		protected internal int act;
		private Socket socket;
		private Stream stream;
		private Thread worker;
		private int open;
		private bool sending;
		private string remoteHost = "";
		private int remotePort;
		private int localPort;
		private bool acceptData = true;
		private bool lineMode;
		private int maxLineLength = 2048;
		private byte[] endOfLine = new byte[0];
		private bool linger = true;
		private int lingerTime;
		private long maxTransferRate;
		private int receiveBufferSize = 65536;
		private int sendBufferSize = 65536;
		private int sslStartMode = 3;
		private int sslProvider;
		private CertificateData sslCert;
		private CertificateData sslServerCert;
		private string sslCertStore = "";
		private string sslCertSubject = "";
		private string sslTarget = "";
		private bool reuseSslSession = true;
		private bool disconnectWhenSslComplete;
		private bool sslCompleted;
		private bool ipv6;
		private bool enabled = true;
		private int idleTimeout;
		private int percent;
		private FirewallInfo firewall;
		private readonly System.Collections.Generic.Dictionary<string, string> sslSettings = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		protected SocketServerBase(object owner, object context) : base(context) {
			this.owner = owner;
		}

		// events, on the connection's thread
		/// <summary>The connection is made (code 0) or failed (another code); called again once TLS is up.</summary>
		public abstract void ProcessSend(int code, string text);
		public abstract void OnData(byte[] data, bool last);
		public abstract void OnAbort(int code, string text);
		public virtual void OnProgress(int value) { percent = value; }
		public virtual void FireSSLStatus(string message) { System.Diagnostics.Trace.WriteLine(message); }
		public virtual void ReportException(Exception ex) { FireError(EngineException.j(ex), ex.Message); }

		// settings
		protected internal virtual string DescribeEndpoint(PropertyRequest request) {
			if (request.Is("SSLIncludeCertChain") || request.Is("SSLSecurityFlags") || request.Is("SSLAlgorithmList")) {
				string value;
				if (request.IsGet()) return sslSettings.TryGetValue(request.GetName(), out value) ? value : "";
				sslSettings[request.GetName()] = request.RawValue();
				return "";
			}
			return base.RenderField(request);
		}
		protected internal override string RenderField(PropertyRequest request) { return DescribeEndpoint(request); }

		public virtual void SetLocalPort(int port) { localPort = port; }
		public virtual int GetLocalPort() { return socket != null ? SocketUtil.ll(socket) : localPort; }
		public virtual void SetLocalHost(string host) { abe = host ?? ""; abg.MC(ByteArrayCopier.ToAsciiBytes(abe)); }
		public virtual string GetLocalHost() { return socket != null ? SocketUtil.lM(socket) : abe; }
		public void SetRemoteHost(string host) { remoteHost = host ?? ""; }
		public string GetRemoteHost() { return remoteHost; }
		public void SetRemotePort(int port) { remotePort = port; }
		public void Mb(string host) { SetRemoteHost(host); }
		public void Mo(int port) { SetRemotePort(port); }
		public void SetReceiveBufferSize(int size) { receiveBufferSize = Math.Max(512, size); }
		public virtual void SetSendBufferSize(int size) { sendBufferSize = Math.Max(512, size); }
		public void SetWriteBufferSize(int size) { SetSendBufferSize(size); }
		/// <summary>Size of the chunks sent (0: the default).</summary>
		public int MZ() { return sendBufferSize; }
		public void SetSslStartMode(int mode) { sslStartMode = mode; }
		public int ly() { return sslStartMode; }
		public void SetSslProvider(int value) { sslProvider = value; }
		public int GetSslProvider() { return sslProvider; }
		public void SetSslCert(CertificateData value) { sslCert = value; }
		public CertificateData ld() { return sslCert; }
		public void SetSslCertStore(string value) { sslCertStore = value ?? ""; }
		public void SetSslServerCert(CertificateData value) { sslServerCert = value; }
		public CertificateData GetSslServerCert() { return sslServerCert; }
		public void SetSslCertSubject(string value) { sslCertSubject = value ?? ""; }
		/// <summary>Reuse the TLS session of <see cref="lf"/>'s connection.</summary>
		public void lp(bool value) { reuseSslSession = value; }
		/// <summary>The TLS session to resume, named by its host.</summary>
		public void lf(string session) { sslTarget = session ?? ""; }
		/// <summary>Disconnect once the TLS negotiation is done.</summary>
		public void lv(bool value) { disconnectWhenSslComplete = value; }
		public void SetIPv6(bool value) { ipv6 = value; }
		public bool lA() { return ipv6; }
		public void SetEnabled(bool value) { enabled = value; }
		public void SetIdleTimeout(int seconds) { idleTimeout = seconds; }
		public void SetFirewall(FirewallInfo value) {
			if (value != null && value.Type != 0) throw new EngineException(158, "Firewall type " + value.Type + " is not supported by the data connection.");
			firewall = value;
		}
		public bool GetLinger() { return linger; }
		public void SetLinger(bool value) { linger = value; }
		public int GetLingerTime() { return lingerTime; }
		public void SetLingerTime(int value) { lingerTime = value; }
		public int GetMaxLineLength() { return maxLineLength; }
		public void SetMaxLineLength(int value) { maxLineLength = value; }
		public void Mv(int value) { SetMaxLineLength(value); }
		public long GetMaxTransferRate() { return maxTransferRate; }
		/// <summary>Upper bound of bytes sent per second (0: none).</summary>
		public void SetMaxTransferRate(long value) { maxTransferRate = value; }
		/// <summary>Split received data into lines at the line end.</summary>
		public void lW(bool value) { lineMode = value; }
		public void MC(byte[] value) { endOfLine = value ?? new byte[0]; }
		/// <summary>Hand received data to OnData (false holds it in the socket).</summary>
		public void MX(bool value) { acceptData = value; }
		public bool MX() { return Volatile.Read(ref open) == 1; }
		public bool IsConnected() { return MX(); }
		/// <summary>Clears what the last connection left: its SSL state.</summary>
		public void lh() { act = 0; sslCompleted = false; }
		/// <summary>Is data still being sent.</summary>
		public bool HasPendingData() { return sending; }
		/// <summary>No connection and its thread has ended.</summary>
		public bool IsReady() { return !MX() && worker == null; }

		internal virtual void ProcessEvents(int timeout) {
			object sync = GetSyncRoot();
			if (sync != null && Monitor.IsEntered(sync)) Monitor.Wait(sync, Math.Max(1, timeout));
			else Thread.Sleep(Math.Max(1, timeout));
		}

		/// <summary>Takes a connection a listener accepted.</summary>
		public void MG(Socket accepted) { socket = accepted; }

		/// <summary>Connects (to the remote host, unless a listener handed a connection in) and starts the
		/// connection's event thread; false disconnects.</summary>
		public void q(bool connect, bool wait) {
			if (!connect) { CloseConnection(false, false); return; }
			if (!enabled) throw new EngineException(113, "The connection is disabled.");
			if (socket == null) {
				if (firewall != null && firewall.Type != 0) throw new EngineException(158, "Firewall type " + firewall.Type + " is not supported by the data connection.");
				Socket made = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try {
					string bindHost = Encoding.ASCII.GetString(abg.GetBytes());
					if (bindHost.Length > 0 || localPort != 0) made.Bind(new IPEndPoint(bindHost.Length > 0 ? IPAddress.Parse(bindHost) : (ipv6 ? IPAddress.IPv6Any : IPAddress.Any), localPort));
					IAsyncResult pending = made.BeginConnect(remoteHost, remotePort, null, null);
					if (!pending.AsyncWaitHandle.WaitOne(GetTimeout() > 0 ? GetTimeout() * 1000 : -1)) throw new TimeoutException("Timeout connecting to " + remoteHost + ":" + remotePort + ".");
					made.EndConnect(pending);
				}
				catch (Exception ex) {
					made.Close();
					throw new EngineException(ex, EngineException.j(ex) != 0 ? EngineException.j(ex) : 153, "Connection to " + remoteHost + ":" + remotePort + " failed: " + ex.Message);
				}
				socket = made;
			}
			socket.ReceiveBufferSize = receiveBufferSize;
			socket.SendBufferSize = sendBufferSize;
			socket.LingerState = new LingerOption(linger && lingerTime > 0, lingerTime);
			stream = new NetworkStream(socket, true);
			lh();
			Volatile.Write(ref open, 1);
			worker = new Thread(Run);
			worker.IsBackground = true;
			worker.Start();
		}

		/// <summary>Starts TLS on the connection, as a client (the FTP client is the TLS client on its data
		/// connections too); the connected event runs again once it is up.</summary>
		public void Ml(int unused) {
			SslStream ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => {
				bool accept = errors == SslPolicyErrors.None || (sslServerCert != null && sslServerCert.Accepts(certificate)) || (sslCert != null && sslCert.Subject == "*");
				if (certificate != null) sslServerCert = new CertificateData(certificate);
				return accept;
			});
			System.Security.Cryptography.X509Certificates.X509CertificateCollection certificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();
			if (sslCert != null && sslCert.Encoded.Length > 0) certificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate(sslCert.Encoded));
			string target = reuseSslSession && sslTarget.Length > 0 ? sslTarget : remoteHost;
			ssl.AuthenticateAsClient(target, certificates, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false);
			stream = ssl;
			act = 3;
			sslCompleted = true;
			FireSSLStatus("SSL negotiation complete.");
			if (disconnectWhenSslComplete) CloseConnection(false, false);
		}

		/// <summary>Sends data on the connection (at most MaxTransferRate bytes a second when one is set).</summary>
		public void d(byte[] data, int offset, int length, int mode) {
			Stream target = stream;
			if (target == null) throw new EngineException(155, "Not connected.");
			sending = true;
			try {
				DateTime start = DateTime.UtcNow;
				target.Write(data, offset, length);
				if (maxTransferRate > 0) {
					double due = length * 1000.0 / maxTransferRate - (DateTime.UtcNow - start).TotalMilliseconds;
					if (due > 0) Thread.Sleep((int)due);
				}
			}
			catch (IOException ex) { throw new EngineException(ex, 156, "Send failed: " + ex.Message); }
			finally { sending = false; }
		}

		/// <summary>Closes the connection; the disconnected event runs once for it.</summary>
		public void CloseConnection(bool graceful, bool wait) {
			if (Interlocked.Exchange(ref open, 0) != 1) return;
			Stream closing = stream;
			stream = null;
			try {
				if (closing != null) closing.Close();
				else if (socket != null) socket.Close();
			}
			catch (IOException) { FireError(157, "The connection did not close cleanly."); }
			socket = null;
			OnAbort(0, "");
		}

		private void Run() {
			try {
				ProcessSend(0, "");
				if (sslCompleted && MX()) { sslCompleted = false; ProcessSend(0, ""); }
				byte[] chunk = new byte[receiveBufferSize];
				MemoryStream line = new MemoryStream();
				while (MX()) {
					if (!acceptData) { Thread.Sleep(2); continue; }
					Stream source = stream;
					if (source == null) break;
					int read = source.Read(chunk, 0, chunk.Length);
					if (read <= 0) break;
					if (!lineMode || endOfLine.Length == 0) { OnData(ByteArrayCopier.CopyRange(chunk, 0, read), false); continue; }
					for (int index = 0; index < read; index++) {
						line.WriteByte(chunk[index]);
						byte[] held = line.GetBuffer();
						long count = line.Length;
						bool atEnd = count >= endOfLine.Length;
						for (int e = 0; atEnd && e < endOfLine.Length; e++) atEnd = held[count - endOfLine.Length + e] == endOfLine[e];
						if (atEnd || count >= maxLineLength) {
							OnData(ByteArrayCopier.CopyRange(held, 0, (int)count - (atEnd ? endOfLine.Length : 0)), false);
							line.SetLength(0);
						}
					}
				}
				if (line.Length > 0) OnData(line.ToArray(), true);
			}
			catch (Exception ex) {
				if (MX()) ReportException(ex);
			}
			finally {
				CloseConnection(false, false);
				worker = null;
			}
		}

		public override void Dispose() {
			CloseConnection(false, false);
			base.Dispose();
		}
	}
}
