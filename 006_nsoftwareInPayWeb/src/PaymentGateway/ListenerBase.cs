/*
 * Opens a TCP listening socket, binds it and runs an accept loop on its own thread. The bind
 * address comes from the local host setting, exclusive or reuse address options are applied, and
 * the port is either the configured one or successive ports from a comma-separated list of ports
 * and ranges. Each accepted socket is handed to a subclass hook or closed. FileListener uses this
 * for one data transfer tied to a connection object: the first accepted socket ends listening, and
 * an integer transfer state then selects whether data is sent from a source stream, written to a
 * target stream, forwarded, or split into lines for the connection. FileInfoParser maps field
 * names from a header onto values in later lines, and ListingEntry is a cloneable record.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PaymentGateway
{
	#region class ListenerBase

	/// <summary>
	/// The abstract base class for SSL Servers.
	/// </summary>
	internal abstract class ListenerBase : SocketServerBase
	{

	#region Member Declarations
	    /// <summary>
	    /// Checked under zg for each accepted client; returning false makes ListenLoop report "Out
	    /// of connection slots." and close that client.
	    /// </summary>
	    protected internal abstract bool HasConnectionSlot();
	    /// <summary>
	    /// Takes over an accepted socket. Returning false makes ListenLoop shut down and close it;
	    /// a throw also closes it and is reported through FireError and ReportException.
	    /// </summary>
	    protected internal abstract bool HandleAccepted(System.Net.Sockets.Socket socket);

	    /// <summary>
	    /// Set by Activate when the accept loop starts and cleared by ListenLoop as its last step;
	    /// StopInternal(true) keeps waiting until it is null.
	    /// </summary>
	    public System.Threading.Thread ListenerThread = null;

	    private System.Net.Sockets.Socket serverSocket = null;
	    /// <summary>
	    /// True makes Activate set ExclusiveAddressUse (except on Mono) and turn ReuseAddress off;
	    /// false turns ReuseAddress on.
	    /// </summary>
	    protected internal bool ExclusiveBind = true;
	    /// <summary>
	    /// Zero means Listen is called with a backlog of 50.
	    /// </summary>
	    protected internal int Backlog = 0;

	    /// <summary>
	    /// Set true by the listener thread itself at the start of ListenLoop, which is what
	    /// Activate waits for; StopInternal clears it to end the loop.
	    /// </summary>
	    protected internal bool Listening = false;
	    /// <summary>
	    /// Consulted only by GetLocalHost, and only when not listening and no host is stored.
	    /// </summary>
	    protected internal bool ServeLocally = false;
	    /// <summary>
	    /// Enables the fallback in Activate that builds a socket on AddressHelper.v()'s address
	    /// when the first socket creation failed and no host is set.
	    /// </summary>
	    protected internal bool UseAnyAddress = false;

	    /// <summary>
	    /// Comma-separated ports or low-high ranges, tried in order by Activate; empty means only
	    /// the configured local port is used.
	    /// </summary>
	    private String bindList = "";
	    /// <summary>
	    /// Last port taken from bindList; -1 means start at the first entry. It is kept after a
	    /// successful bind, so a later Activate starts from that same port.
	    /// </summary>
	    private int currentPort = -1;
	#endregion

	#region Constructors
	    internal ListenerBase(Object owner, Object context):base(owner, context)
		{
	    }

	    internal ListenerBase(Object context):this(null, context)
		{
	    }
	#endregion

	#region Settings
	    /// <summary>
	    /// Handles "BindExclusively" and "ServerSocketHandle" and passes any other name to the base
	    /// class. For "BindExclusively", when request.X() is true the flag is returned as text
	    /// ("True" or "False"); otherwise the value from request.f() is applied and "" returned.
	    /// The socket handle is returned as a decimal string only while a socket with a nonzero
	    /// handle exists, else "".
	    /// </summary>
	    protected internal override String DescribeEndpoint(PropertyRequest request)
	    {
	        if (request.p("BindExclusively"))
	        {
	            if (request.X())
	            {
	                return "" + GetExclusiveBind();
	            }
	            SetExclusiveBind(request.f());
	        }
	        else if (request.p("ServerSocketHandle") && request.X())
	        {
	            return ((serverSocket != null) && (serverSocket.Handle != IntPtr.Zero)) ? serverSocket.Handle.ToString() : "";
	        }
	        else
				return base.DescribeEndpoint(request);

			return "";
		}

		/// <summary>
		/// Rejected with error 106 while listening; the check and the update both run under zg, the
		/// lock StopInternal and ListenLoop hold while changing Listening and serverSocket.
		/// </summary>
		public override void SetLocalPort(int port)
	    {
	        lock (zg)
	        {
	            if (Listening)
					throw new EngineException(106, "Cannot change LocalPort when Listening is true.");

				base.SetLocalPort(port);
	        }
	    }

	    /// <summary>
	    /// Same guard as SetLocalPort, with error 107. The host is stored as text in abe and also
	    /// passed to abg.MC as ASCII bytes.
	    /// </summary>
	    public override void SetLocalHost(String host)
	    {
	        lock (zg)
	        {
	            if (Listening)
					throw new EngineException(107, "Cannot change LocalHost when Listening is true.");

				abe = host;
	            abg.MC(ByteArrayCopier.ToAsciiBytes(host));
	        }
	    }

	    /// <summary>
	    /// While listening, reports the port actually bound on the server socket, which may come
	    /// from the bind list, rather than the configured one.
	    /// </summary>
	    public override int GetLocalPort()
	    {
	        lock (zg)
	        {
	            return Listening ? SocketUtil.ll(serverSocket) : base.GetLocalPort();
	        }
	    }

	    /// <summary>
	    /// Order of precedence: the bound socket's address while listening, then the stored host,
	    /// then GetDefaultLocalHost when ServeLocally is set, otherwise "". An empty result makes
	    /// Activate bind to the wildcard address.
	    /// </summary>
	    public override String GetLocalHost()
	    {
	        lock (zg)
	        {
	            if (Listening)
					return SocketUtil.lM(serverSocket);
				else if ((abe != null) && (abe.Length > 0))
					return abe;
				else if (ServeLocally)
					return GetDefaultLocalHost();

				return "";
			}
		}

		protected internal virtual String GetDefaultLocalHost()
	    {
	        return SocketUtil.X();
	    }

	#endregion

	#region Properties
	    public void SetExclusiveBind(bool exclusive)
	    {
	        ExclusiveBind = exclusive;
	    }

	    public bool GetExclusiveBind()
	    {
	        return ExclusiveBind;
	    }

	    public String GetBindList()
	    {
	        return bindList;
	    }

	    public void SetBindList(String list)
	    {
	        // Resetting currentPort makes the next Activate start again from the list's first
	        // entry; null is stored as "".
	        currentPort = -1;
	        bindList = (list == null) ? "" : list;
	    }

    #endregion

	#region Activation

	    /// <summary>
		/// Activates/Deactivates the component for
		/// listening.
		/// </summary>
		public virtual void Activate(bool enable)
	    {
	        String message;
	        IPAddress address;
	        String host;
	        int port;
	        Exception lastError;
	        IPHostEntry hostEntry;
	        int index;
	        Exception error;
	        bool reuseDisabled;
	        int errorCode;

	        // A running listener is stopped first, so calling Activate(true) again rebinds instead
	        // of failing.
	        if (enable)
	        {
	            if (Listening)
				{
	                Stop();
				}

	            lh();

	            if ((isInitialized && (ly() == 1)) && (ld() == null))
	            {
	                message = "A valid certificate is required before the server can be activated.";
	                throw new EngineException(282, message);
	            }

		    address = null;
	            host = GetLocalHost();
	            port = GetLocalPort();
	            lastError = null;

	            try
	            {
	                // The wildcard address of the family chosen by lA() is the default; it stays
	                // in use when the host is empty or equals "localhost" (case-insensitive).
	                address = lA() ? IPAddress.IPv6Any : IPAddress.Any;

	                if (host.Length > 0)
	                {
		                if (!ByteArrayCopier.EqualsIgnoreCase(host, "localhost"))
	                    {
	                        // Takes the first resolved address whose family matches the preferred
	                        // one; if none matches, the loop ends on the last address. E.g. IPv4
	                        // preferred and [v6, v4] gives the v4 address; [v6a, v6b] gives v6b.
	                        hostEntry = Dns.GetHostByName(host);
	                        if (hostEntry.AddressList.Length > 0)
	                        {
	                            index = 0;
	                            do
	                            {
	                                address = hostEntry.AddressList[index];
	                                if (hostEntry.AddressList[index].AddressFamily == (lA() ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
											break;
								} while (++index < hostEntry.AddressList.Length);
	                        }
	                    }
	                }

		        // A failure here, from DNS or socket creation, is not thrown yet; it is kept in
		        // lastError so the UseAnyAddress fallback below can still try.
		        serverSocket = new System.Net.Sockets.Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
	            }
	            catch (Exception ex)
	            {
	                error = ex;
	                serverSocket = null;
	                lastError = error;
	            }

	            try
	            {
	                // The fallback runs only when the first attempt left no socket and no host was
	                // given.
	                if ((serverSocket == null) && ((host == null || host.Length == 0) && UseAnyAddress))
	                {
	                    address = AddressHelper.v();
	                    serverSocket = new System.Net.Sockets.Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
	                }
	            }
	            catch (Exception ex)
	            {
	                error = ex;
	                serverSocket = null;
	                lastError = error;
	            }

	            if (serverSocket == null)
	            {
	                message = "Could not create server socket";
	                if (lastError != null)
						message += ": " + EngineException.p(lastError);
					else
						message += ".";

					// The error code is the SocketException's ErrorCode when the last failure was
					// one, otherwise 0.
					throw new EngineException((lastError is SocketException) ? ((SocketException) lastError).ErrorCode : 0, message);
				}

	            try
	            {
        		// Mono is detected by whether the Mono.Runtime type exists; ExclusiveAddressUse is
        		// set only on other runtimes.
        		bool isMono = (Type.GetType("Mono.Runtime", false) != null); 
	                if (!isMono)
	                {
        			serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, ExclusiveBind ? 1 : 0);
        		}
	                // ReuseAddress is made the opposite of ExclusiveBind, but only written when it
	                // differs; e.g. ExclusiveBind true with reuse currently 1 writes 0.
	                reuseDisabled = (int) serverSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress) != 1;

	                if (reuseDisabled != ExclusiveBind)
					    serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ExclusiveBind ? 0 : 1);
	            }
	            catch (Exception ex)
	            {
	                error = ex;
	                serverSocket = null;
	                message = "Could not configure server socket: " + EngineException.p(error);
	                throw new EngineException((error is SocketException) ? ((SocketException) error).ErrorCode : 0, message);
	            }

		    // With a bind list, the port from GetLocalPort is replaced by the list's current port;
		    // the first time, NextPortInList(list, -1) returns the first entry's low value.
		    if((bindList != null) && bindList.Length > 0)
		    {
			if(currentPort == -1)
			    currentPort = NextPortInList(bindList, currentPort);

			port = currentPort;
		    }

	            // Each bind or listen failure with a bind list moves to the next port and is
	            // reported through FireError; without a list, or once the list is exhausted, the
	            // error is thrown. E.g. list "5000-5002" with 5000 and 5001 busy tries 5000, 5001,
	            // then binds 5002.
	            for (; ; )
	            {
	                try
	                {
	                    serverSocket.Bind(new IPEndPoint(address, port));
	                    serverSocket.Listen((Backlog == 0) ? 50 : Backlog);
			    currentPort = port;
	                    break;
	                }
	                catch (Exception ex)
	                {
	                    error = ex;
	                    errorCode = EngineException.j(error);
	                    message = "Could not bind server socket: " + EngineException.p(error);

	                    if ((bindList == null) || (bindList.Length == 0) || ((currentPort = NextPortInList(bindList, currentPort)) == -1))
	                    {
	                        serverSocket = null;
	                        throw new EngineException(errorCode, message);
	                    }

		            port = currentPort;
		            FireError(errorCode, message);
	                }
	            }

	            try
	            {
	                // Activate then calls lp() repeatedly until the new thread sets Listening; an
	                // EngineException raised during this wait stops the listener before it is
	                // rethrown.
	                ListenerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ListenLoop));
	                ListenerThread.Start();
	                while (!Listening)
	                    ((ITimeoutSettings)this).lp();
	            }
	            catch (EngineException ex)
	            {
	                Stop();
	                throw ex;
	            }
	        }
	        else if (Listening)
			    Stop();
	    }

	    /// <summary>
	    /// Returns the next port after current. Entries are scanned in order: one whose low bound
	    /// exceeds current returns that low bound; otherwise a range whose high bound exceeds
	    /// current returns current + 1. With "21,5000-5002": -1 gives 21, 21 gives 5000, 5001 gives
	    /// 5002, 5002 gives -1. Entries that fail to parse are skipped, and -1 means the list is
	    /// exhausted.
	    /// </summary>
	    private static int NextPortInList(String list, int current)
	    {
	        String[] entries = ByteArrayCopier.Tokenize(list, ",", true);
	        int index = 0;
		    for (; index < entries.Length; index++)
	        {
	            if (entries[index].Length == 0)
					continue;

				String[] range = ByteArrayCopier.Tokenize(entries[index], "-", true);
	            int low = 0, high = 0;
	            try
	            {
	                if (range.Length > 0)
	                {
	                    low = int.Parse(range[0]);
	                    if (low > current)
							return low;
				}
	                if (range.Length > 1)
	                {
	                    high = int.Parse(range[1]);
	                    if (current < high)
							return current + 1;
				}
			}
	            catch (Exception)
	            {
	            }
	        }
	        return -1;
	    }

	    protected internal void Stop()
	    {
	        StopInternal(true);
	    }

	    /// <summary>
	    /// Returns at once when there is neither a listening state nor a listener thread. Clearing
	    /// Listening and closing the socket ends ListenLoop's Accept and its loop.
	    /// FileListener.HandleAccepted calls this with wait false because it runs on the listener
	    /// thread itself; with wait true, lp() is called until ListenLoop clears ListenerThread.
	    /// </summary>
	    protected internal virtual void StopInternal(bool wait)
	    {
	        lock (zg)
	        {
	            if (!Listening && ListenerThread == null)
					return;

			Listening = false;

	            if (serverSocket != null)
	            {
	                try
	                {
	                    // Exceptions from Shutdown and IOExceptions from Close are ignored, so
	                    // stopping goes on even when the socket is already unusable.
	                    serverSocket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
	                }
	                catch (Exception)
	                {
	                }
	                try
	                {
	                    serverSocket.Close();
	                }
	                catch (IOException)
	                {
	                }
	            }

	            SocketUtil.p(zg);

	            if (wait)
	            {
	                while (ListenerThread != null)
	                    ((ITimeoutSettings)this).lp();
	            }
	        }
	    }

	    /// <summary>
	    /// Runs on ListenerThread, and setting Listening here releases Activate's wait. Each
	    /// accepted client is checked for a slot and passed to HandleAccepted under zg. Refused,
	    /// declined or failed hand-offs shut down and close the client. SocketException and
	    /// IOException are ignored silently, other exceptions are reported through FireError, and
	    /// the loop goes on while Listening stays true. On exit it clears serverSocket and then
	    /// ListenerThread.
	    /// </summary>
	    protected internal virtual void ListenLoop()
	    {
	        Listening = true;
	while (Listening)
	        {
	            lock (zg)
	            {
	                // Rechecked under zg because StopInternal clears Listening under the same
	                // lock.
	                if (!Listening)
					break;
			}

	            try
	            {
	                // Blocks until a client connects or the socket is closed by StopInternal.
	                System.Net.Sockets.Socket client = serverSocket.Accept();
		    lock (zg)
		    {
			if (!HasConnectionSlot())
			{
			    FireError(0, "Out of connection slots.");
			    try
			    {
				client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
			    }
			    catch (Exception)
			    {
			    }
			    try
			    {
				client.Close();
			    }
			    catch (Exception)
			    {
			    }
			}
			else
			{
			    try
			    {
				if (!HandleAccepted(client))
				{
				    try
				    {
					client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				    }
				    catch (Exception)
				    {
				    }
				    try
				    {
					client.Close();
				    }
				    catch (Exception)
				    {
				    }
				}
			    }
			    catch (Exception ex)
			    {
				try
				{
				    client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				}
				catch (Exception)
				{
				}
				try
				{
				    client.Close();
				}
				catch (Exception)
				{
				}
				String message = "Listening error: " + EngineException.p(ex);
				FireError(0, message);
				ReportException(ex);
			    }
			}
		    }
			}
	            catch (System.Net.Sockets.SocketException)
	            {
	            }
	            catch (IOException)
	            {
	            }
	            catch (Exception ex)
	            {
	                FireError(0, EngineException.p(ex));
	            }
	        }

	        lock (zg)
	        {
	            serverSocket = null;
	            SocketUtil.p(zg);
	        }

	        // Cleared last and outside the lock; StopInternal(true) waits for this.
	        ListenerThread = null;
	    }
	#endregion
	}
	#endregion


	#region class FileListener

	/// <summary>
	/// Listener for one data transfer owned by a connection object. Settings are copied from the
	/// connection before listening, the first accepted socket ends listening and becomes the
	/// transfer socket, and transferState selects what ProcessSend and OnData do with the data.
	/// </summary>
	internal sealed class FileListener : ListenerBase
	{
	    private FtpConnection connection = null;
	    /// <summary>
	    /// Running count reported to the connection: bytes read before compression when sending,
	    /// bytes after decompression when receiving.
	    /// </summary>
	    private long bytesTransferred = 0L;
		/// <summary>
		/// 2 sends sourceStream; 3 writes to targetStream; 1 forwards data to the connection; 4 to
		/// 6 split text into lines for ParseListEntry; 0 is idle.
		/// </summary>
		private int transferState = 0;
		private DataStream sourceStream = null;
		private DataStream targetStream = null;
		/// <summary>
		/// While true, ProcessSend waits until MX() turns false; set by Activate(true) and
		/// GetDefaultLocalHost, cleared by GetExclusiveBind.
		/// </summary>
		private bool awaitingConnection = false;
		private DeflateHelper deflater = null;
	    /// <summary>
	    /// Holds an incomplete trailing line between OnData calls when compressed text is split
	    /// into lines.
	    /// </summary>
	    private String partialLine = null;
	    /// <summary>
	    /// When true, sending keeps polling the source stream for more data until the idle deadline
	    /// passes, and progress is reported with a total of -1.
	    /// </summary>
	    private bool keepOpen = false;
	    /// <summary>
	    /// Passed to SetDeadlineSeconds to set the idle deadline used while keepOpen waits for more
	    /// source data.
	    /// </summary>
	    private int timeout = 1;

	    public FileListener(FtpConnection connection, Object context) : base(context)
	    {
	        this.connection = connection;
	        lW(true);
	        Mv(65536);
	    }

	    public void GetDefaultLocalHost()
	    {
	        // Copies session settings and, when the connection has a stored host, its host, then
	        // sets awaitingConnection and calls q(true, false) without opening a listening socket.
	        lp(connection.GetReuseSslSession());
	        if (connection.GetReusePiSslSession())
	        {
	            lf(connection.lo());
	        }
	        lv(connection.GetDisconnectWhenSslComplete());
	        if (!ByteArrayCopier.IsNullOrEmpty(connection.abe))
	        {
	            SetLocalHost(connection.lG());
	        }
	        MX(false);

	        awaitingConnection = true;
	        q(true, false);
	    }

		// Settings

	    public override void Activate(bool enable)
	    {
	        // Session settings are copied from the connection on every call; when enabling,
	        // awaitingConnection makes the first ProcessSend wait.
	        lp(connection.GetReuseSslSession());
	        if (connection.GetReusePiSslSession())
	        {
                lf(connection.lo());
	        }
	        lv(connection.GetDisconnectWhenSslComplete());
	        // Stopping must come first: SetLocalHost below throws error 107 while Listening is
	        // true.
	        if (Listening)
	            StopInternal(true);
	        SetLocalHost(connection.lG());
	        MX(false);

	        if (enable)
	            awaitingConnection = true;

	        base.Activate(enable);
	    }

	    public void GetExclusiveBind()
	    {
	        // Lets ProcessSend proceed without waiting on MX().
	        awaitingConnection = false;
	    }

		#region YGet

		// Properties
	    public override void SetSendBufferSize(int size)
	    {
	        base.SetSendBufferSize(size);
	    }

		#endregion

		#region YSet

		// Properties
	    public void SetSourceStream(DataStream stream)
	    {
	        sourceStream = stream;
	    }

	    public void SetTargetStream(DataStream stream)
	    {
	        targetStream = stream;
	    }

	    public void SetBytesTransferred(long count)
	    {
	        bytesTransferred = count;
	    }

		#endregion

		// Events

	    public override void ReportException(Exception ex)
	    {
	        if (ex != null)
				connection.y(ex);
		}

	    public int GetBindList()
	    {
	        return transferState;
	    }

	    /// <summary>
	    /// States 1 to 3 and 4 to 6 switch lW and MC in opposite directions; any other value is
	    /// only stored.
	    /// </summary>
	    public void SetTransferState(int state)
	    {
	        transferState = state;
	        switch (state)
	        {
	            case 1:
	            case 2:
	            case 3:
	                lW(false);
	                MC(LicenseChecker.yu);
	                break;
	            case 4:
	            case 5:
	            case 6:
	                MC(LicenseChecker.d);
	                lW(true);
	                break;
	        }
	    }

	    public void ToggleCompression(bool enable, int level)
	    {
	        if (enable)
	        {
	            deflater = new DeflateHelper();
	            // Maps a 0 to 9 level onto 0 to 6 in floating point, truncated: level 9 gives 6,
	            // level 5 gives 3 (5/9*6 = 3.33), level 1 gives 0. partialLine is reset so
	            // leftovers from an earlier transfer are not prepended.
	            deflater.SetCompressionLevel((int)(level / 9.0 * 6.0));
	            lW(false);
	            MC(LicenseChecker.yu);
	            partialLine = null;
	        }
	        else
	        {
	            if (deflater != null)
	            {
	                // Disabling flushes and drops the deflater, so later data passes through
	                // uncompressed.
	                deflater.FlushAndClose();
	                deflater = null;
	            }
	        }
	    }

	    public bool Stop()
	    {
	        return keepOpen;
	    }

	    public void SetKeepOpen(bool value)
	    {
	        keepOpen = value;
	    }

	    public int ListenLoop()
	    {
	        return timeout;
	    }

	    public void SetTimeout(int value)
	    {
	        timeout = value;
	    }

	    /// <summary>
	    /// Without a deflater the decoded text goes to ParseListEntry whole. With one, it is split
	    /// on CRLF, a trailing piece without CRLF is kept in partialLine, and that piece is
	    /// prefixed to the first line of the next call. E.g. "a\r\nb" then "c\r\n" parses "a", then
	    /// "bc".
	    /// </summary>
	    private void ProcessLines(byte[] data, int state)
	    {
	        String text = connection.zc.ld(data);
	        if (deflater != null)
	        {
	            String[] lines = ByteArrayCopier.t(text, "\r\n");
	            for (int index = 0; index < lines.Length; index++)
	            {
	                if ((index == lines.Length - 1 && !(text.EndsWith("\r\n"))))
	                {
	                    partialLine = lines[index];
	                }
	                else
	                {
	                    if ((index == 0 && partialLine != null))
	                    {
	                        lines[index] = partialLine + lines[index];
	                        partialLine = null;
	                    }
	                    connection.ParseListEntry(lines[index], state);
	                }
	            }
	        }
	        else
	        {
	            connection.ParseListEntry(text, state);
	        }
	    }

		// Implementations

	    protected internal override bool HasConnectionSlot()
	    {
	        // A client is accepted only while MX() returns false.
	        return !MX();
	    }

	    /// <summary>
	    /// Passes values read from the socket to Mb and Mo, stops listening without waiting, adopts
	    /// the socket through MG and calls q(true, false). Returning true keeps ListenLoop from
	    /// closing the socket, and the cleared Listening flag ends the loop after this one client.
	    /// </summary>
	    protected internal override bool HandleAccepted(System.Net.Sockets.Socket socket)
	    {
	        Mb(SocketUtil.ld(socket));
	        Mo(SocketUtil.lh(socket));

	        StopInternal(false);

	        MG(socket);

	        q(true, false);

	        return true;
	    }

	    /// <summary>
	    /// Waits while awaitingConnection and MX() are both true. If MX() is then false, a nonzero
	    /// code resets transferState. Otherwise, when ly() is 2 and act is 0, it sets act to 2,
	    /// calls Ml(0) and returns; else state 2 sends the source stream and any other state raises
	    /// status 1 and calls MX(true).
	    /// </summary>
	    public override void ProcessSend(int code, String text)
	    {
	        while (awaitingConnection && MX())
	            ((ITimeoutSettings)this).lp();

	        if (!MX())
	        {
	            if (code != 0)
	                transferState = 0;
	        }
	        else
	        {
	            if (ly() == 2 && act == 0)
	            {
	                act = 2;
	                Ml(0);
	                return;
	            }
	            if (connection != null)
	            {
					switch (transferState)
					{
						case 2:
							try
							{
		                        connection.RaiseStatus(0);
		                        // Buffer size comes from MZ(), with 65536 when it is zero.
		                        Byte[] buffer = new byte[(MZ() == 0) ? 65536 : MZ()];
		                        int count = 0;
		                        SessionIdGenerator lastActivity = new SessionIdGenerator().SetDeadlineSeconds(timeout);
		                        bool waitForMore = false;
		                        // Each read chunk is sent, compressed when a deflater exists, and
		                        // renews the idle deadline; the loop stops early once MX() is
		                        // false. Without keepOpen this is one pass to the end of the
		                        // stream; with it, a zero read calls connection.lp() and reads
		                        // again while lastActivity.hd(Now()) stays positive.
		                        do {
		                            while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
		                            {
		                                if (!MX())
		                                    break;
		                                if (deflater != null)
		                                {
		                                    byte[] compressed = deflater.Compress(buffer, 0, count);
		                                    d(compressed, 0, compressed.Length, 3);
		                                }
		                                else
		                                {
		                                    d(buffer, 0, count, 3);
		                                }
		                                bytesTransferred += count;
		                                connection.RaiseDataReceived(0, keepOpen ? -1 : bytesTransferred, LicenseChecker.yu);
		                                lastActivity = new SessionIdGenerator().SetDeadlineSeconds(timeout);
		                            }
		                            waitForMore = keepOpen && count <= 0 && lastActivity.hd(SessionIdGenerator.Now()) > 0;
		                            if (waitForMore) {
		                            	((ITimeoutSettings)connection).lp();
		                            }
		                        } while (waitForMore);
							}
		                    catch (IOException ex)
							{
		                        String message = "Could not read LocalFile: " + EngineException.p(ex);
		                        connection.y(new EngineException(303, message)); }
							catch (Exception ex) {
		                        connection.y(ex);
		                    }
							finally
							{
								// Runs after success or failure; errors have already gone to
								// connection.y, with a read IOException wrapped as error 303.
								connection.RaiseDataFinished(0);
								q(false, false);
							}
							break;
						default:
		                    connection.RaiseStatus(1);
		                    MX(true);
							break;
					} // switch
				} // if
	        } // if
	    }

	    public override void OnAbort(int code, String text)
	    {
	        // State 2 raises DataFinished(0) itself in ProcessSend, so only other states raise
	        // DataFinished(1) here; the deflater is flushed and dropped and the state reset.
	        if (transferState != 2)
	            connection.RaiseDataFinished(1);

			if (deflater != null)
	        {
	            deflater.FlushAndClose();
	            deflater = null;
	        }

	        transferState = 0;
	    }

	    public override void OnData(byte[] data, bool last)
	    {
	        // Data is decompressed first, so bytesTransferred counts decompressed bytes.
	        if (deflater != null)
				data = deflater.Decompress(data, 0, data.Length);

			bytesTransferred += data.Length;
	        // State 3 writes to targetStream and throws error 304 to the caller on an IOException;
	        // state 1 hands the data to RaiseDataReceived; 4 to 6 go through ProcessLines; any
	        // other state only counts the bytes.
	        switch (transferState)
	        {
	            case 3:
	                try
	                {
	                    targetStream.Write(data, 0, data.Length);
	                    connection.RaiseDataReceived(1, bytesTransferred, LicenseChecker.yu);
	                }
	                catch (IOException ex)
	                {
	                    String message = "Can't write to LocalFile: " + EngineException.p(ex);
	                    throw new EngineException(304, message);
	                }
					break;
	            case 1:
	                connection.RaiseDataReceived(1, bytesTransferred, data);
					break;
	            case 4:
	            case 5:
	            case 6:
	                ProcessLines(data, transferState);
					break;
			}
		}

		public override void FireError(int code, String description)
	    {
	        // Errors and SSL status from this listener reach the connection's handlers prefixed
	        // with "[DI] ".
	        connection.FireError(code, "[DI] " + description);
		}

	    public override void OnProgress(int value)
	    {
	        // Progress goes to connection.ll before the base class handles it.
	        connection.ll(value);
	        base.OnProgress(value);
		}

		public override void FireSSLStatus(String message)
	    {
	        connection.FireSSLStatus("[DI] " + message);
		}
	}
	#endregion


	#region class FileInfoParser

	/// <summary>
	/// Header and data lines are both split on spaces and semicolons, and field names are matched
	/// to values by position.
	/// </summary>
	internal sealed class FileInfoParser
	{
	    private String[] fieldNames = null;
	    private String sourceLine = null;
	    private bool parsed = false;
	    private long fileSize = 0L;
	    private String fileTime = "";
	    private String fileName = "";

	    internal FileInfoParser(String header)
	    {
	        ParseHeader(header);
	    }

	    public String GetSourceLine()
	    {
	        return sourceLine;
	    }

	    public void ParseHeader(String header)
	    {
	        BundleList names = new BundleList();
	        // Tokens are trimmed and kept in order as field names; the header text is kept as
	        // sourceLine.
	        StringTokenizer tokenizer = new StringTokenizer(header, " ;");
	        while (tokenizer.HasMoreTokens())
	        {
	            String name = tokenizer.NextToken();
	            name = name.Trim();
	            names.Add(name);
	        }
	        fieldNames = (String[]) names.ToArray(typeof(String));
	        sourceLine = header;
	    }

	    public bool IsParsed()
	    {
	        return parsed;
	    }

	    public long GetFileSize()
	    {
	        return fileSize;
	    }

	    public String GetFileTime()
	    {
	        return fileTime;
	    }

	    public String GetFileName()
	    {
	        return fileName;
	    }

	    /// <summary>
	    /// Walks names and tokens in pairs and stops when either runs out. Names match
	    /// case-insensitively: "filename" sets fileName, "filesize" parses a long (a non-numeric
	    /// token throws FormatException), and each "filetime" token is appended with a space. E.g.
	    /// header "filetime filetime filesize filename" with line "d1 t1 42 a.txt" gives fileTime
	    /// "d1 t1", size 42, name "a.txt". Only fileTime is reset per call; fileName and fileSize
	    /// keep earlier values when absent.
	    /// </summary>
	    public void ParseFields(String line)
	    {
	        StringTokenizer tokenizer = new StringTokenizer(line, " ;");
	        fileTime = "";
	        for (int index = 0; index < fieldNames.Length && tokenizer.HasMoreTokens(); index++)
	        {
	            String value = tokenizer.NextToken();
	            String field = fieldNames[index];
	            if (ByteArrayCopier.EqualsIgnoreCase(field, "filename"))
	                fileName = value;
	            else if (ByteArrayCopier.EqualsIgnoreCase(field, "filetime"))
	            {
	                if (fileTime.Length > 0)
	                    fileTime += " ";
	                fileTime += value;
	            }
	            else if (ByteArrayCopier.EqualsIgnoreCase(field, "filesize"))
	                fileSize = long.Parse(value);
	        }
	    }
	}
	#endregion


	#region class ListingEntry

	/// <summary>
	/// Holds one listing entry; Clone is a shallow MemberwiseClone, and since the fields are
	/// strings, a bool and a long, the copy shares no mutable state.
	/// </summary>
	internal sealed class ListingEntry : CloneableBase
	{
		protected internal String Name; protected internal String Path;
		protected internal bool IsDirectory; protected internal long Size; protected internal String Description;

		// Constructors
		public ListingEntry(String name, String path, bool isDirectory, long size, String description){
	    Name = name; Path = path; IsDirectory = isDirectory; Size = size; Description = description;}

	    public ListingEntry()
		{
	    // The default entry uses empty strings rather than null for its text fields.
	    Name = ""; Path = ""; IsDirectory = false; Size = 0L; Description = "";}

		// Methods

		public String GetPath()
		{
	        return Path;
		}


	    // ICloneable members

	    public override Object Clone()
		{
	        return MemberwiseClone();
		}
	}
	#endregion


}
