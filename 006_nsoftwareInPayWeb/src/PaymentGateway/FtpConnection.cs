/*
 * Runs an FTP client session: a line-mode control connection carries commands and replies, and a
 * separate FileListener data connection carries file transfers and directory listings. Start*
 * methods, Disconnect and some setters call RunAction. Under syncRoot, RunAction refuses a second
 * action while one is running, logs on first if needed, sends the FTP commands for the action,
 * waits on the data channel, then drains it, closes streams, reads any outstanding reply and
 * reports a single error. PrepareDataChannel negotiates PASV/EPSV or PORT/EPRT before each
 * transfer. Listing lines are parsed by ParseListEntry, and event callbacks are queued to the
 * event thread when SynchronizeDIEvents is on.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace PaymentGateway
{
  internal class FtpConnection : ResponseBase
  {
    /// <summary>
    /// When true, Logon sends CCC after login and stops SSL on the control connection.
    /// SetGracefulSslShutdown also sets GracefullyShutDownSSL when this is turned on.
    /// </summary>
    private bool clearCommandChannel = false;
    /// <summary>
    /// When true, the data connection is kept without SSL: PrepareDataChannel gives it SSL start
    /// mode 3 and Logon sends PROT C instead of PROT P.
    /// </summary>
    private bool clearDataChannel = false;
    /// <summary>
    /// Chooses "AUTH SSL" over "AUTH TLS" in OpenSession. When true, OpenSession also skips the
    /// HOST, login and PROT P that otherwise follow AUTH there, so they are left to the Logon
    /// action.
    /// </summary>
    private bool authSsl = false;
    /// <summary>
    /// When true, Logon sends PBSZ 0 and PROT P in the cases where OpenSession started SSL
    /// immediately after connecting.
    /// </summary>
    private bool useProtWhenImplicit = true;
    /// <summary>
    /// Checked in the Logoff action's finally block: when true and sslState is 3, SSL is stopped
    /// before the socket is closed.
    /// </summary>
    private bool stopSslBeforeDisconnecting = false;
    private bool disconnectWhenSslComplete = false;
    private bool reuseSslSession = true;
    private bool reusePiSslSession = false;
    private String customCommand = "";
    private FileListener dataChannel = null;
    /// <summary>
    /// Holds the action code RunAction is running, or 0 when idle. While it is nonzero, RunAction
    /// accepts only cancel (0) or abort (1), and SetWorkingDirectory throws error 143.
    /// </summary>
    private int currentAction = 0;
    /// <summary>
    /// A value of 1 makes Logon send TYPE A and 2 makes it send TYPE I; any other value sends no
    /// TYPE command.
    /// </summary>
    internal int transferType = 0;
    /// <summary>
    /// Parsed with Int64.Parse at the start of each action; an empty string means offset 0. Any
    /// text other than empty or "0" is also sent verbatim with REST before RETR, STOR, APPE or
    /// STOU.
    /// </summary>
    private string startByte = "0";
    /// <summary>
    /// ParseListEntry drops any listing line that starts with one of these prefixes, compared
    /// without case.
    /// </summary>
    private String[] ignoredEntries = new string[0];
    /// <summary>
    /// Three-digit reply codes that ReadReply will not raise as errors. The list is emptied at the
    /// end of every RunAction, so it must be set again before each action that needs it.
    /// </summary>
    private string[] ignorableErrors = new String[0];
    /// <summary>
    /// When true, Login skips reply lines that do not start with a digit while waiting for the
    /// answer to USER.
    /// </summary>
    private bool multilineBanner = false;
    private bool passiveMode = false;
    private string userName = "";
    private string proxyUser = "";
    private string password = "";
    private string account = "";
    private bool loggedIn = false;
    private string workingDirectory = "";
    private string remoteFile = "";
    private string newRemoteFile = "";
    /// <summary>
    /// Passed as acceptPreliminary for the Command action, so a 1xx reply is enough to end reading.
    /// </summary>
    private bool singleLineCommandResponse = false;
    /// <summary>
    /// Cleared each time a command is written and set when ReadReply finishes. RunAction reads one
    /// more reply after an action if this is still false.
    /// </summary>
    private bool responseReceived = false;
    /// <summary>
    /// When false, Download refuses an existing local file unless AppendToLocalFile is set.
    /// </summary>
    private bool overwrite = true;
    private bool appendToLocalFile = false;
    /// <summary>
    /// EPSV and EPRT replace PASV and PORT when these are set. PrepareDataChannel forces both on
    /// for IPv6 connections without changing these fields.
    /// </summary>
    private bool useEpsv = false;
    private bool useEprt = false;
    /// <summary>
    /// When true, PrepareDataChannel blocks after a passive reply until the data connection is
    /// established, before the transfer command is sent.
    /// </summary>
    private bool connectDataFirst = false;
    /// <summary>
    /// When true, the host inside a PASV reply is ignored and the data connection goes to the
    /// control connection's remote host; only the port from the reply is used.
    /// </summary>
    private bool useRemoteHostAddressForPassive = true;
    /// <summary>
    /// When not empty, this text is sent verbatim as the PORT or EPRT argument instead of the
    /// address PrepareDataChannel would build.
    /// </summary>
    private string activeModePortAddress = "";

    /// <summary>
    /// A value of -1 stores every listing entry, and a positive value stores at most that many.
    /// Zero or any other negative value stores none, while OnDirList still fires for every entry.
    /// </summary>
    private int maxDirEntries = -1;
    private string fileTimeFormat = "M/d/yyyy hh:mm:ss tt";
    /// <summary>
    /// When not empty, replaces the data channel's local host in a PORT or EPRT address that
    /// PrepareDataChannel builds itself.
    /// </summary>
    private string activeModeIp = "";
    /// <summary>
    /// Built from the DirEntryFormat setting. ParseListEntry uses it only when no DirEntryPattern
    /// regex is set, or when that regex does not match.
    /// </summary>
    private FileInfoParser dirEntryFormat = null;
    /// <summary>
    /// Built by SetDirEntryPattern; it takes precedence over every other way of parsing LIST-style
    /// lines.
    /// </summary>
    private RegexMatcher dirEntryRegex = null;
    private string dirEntryPattern = "";

    /// <summary>
    /// Capture group numbers taken from DirEntryPattern; -1 means that field is not read from the
    /// match.
    /// </summary>
    private int sizeGroup = -1;
    private int timeGroup = -1;
    private int nameGroup = -1;
    private int dirFlagGroup = -1;
    /// <summary>
    /// When dirFlagGroup is set, an entry is a directory only if that group's text equals this
    /// value exactly.
    /// </summary>
    private string dirFlagValue = "";

    // matches <perms> <x> <owner> <group> <size> <mon> <d> <h:m> <filename>
    private RegexMatcher unixListRegex = new RegexMatcher("([dl\\-])(?:(?:[r\\-][w\\-][x\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)", 5);

    // matches <mm>-<dd>-<yy> <hh>:<mm>(AM|PM)? <DIR> or size <filename>
    private RegexMatcher windowsListRegex = new RegexMatcher("(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)", 5);

    // matches IBM-style entries: <flags>-TCP|FTP A <owner> <n> <size> <mon dd hh:mm> <filename>
    private RegexMatcher ibmListRegex = new RegexMatcher("[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)", 5);

    /// <summary>
    /// Set only when the listener implements IFtpEventSink; each event method that reaches the sink
    /// checks it for null first.
    /// </summary>
    private IFtpEventSink eventSink = null;
    /// <summary>
    /// Holds event calls made on other threads until the event thread runs them from ProcessEvents.
    /// </summary>
    private DeferredOperation deferred = null;
    /// <summary>
    /// When true, events raised off eventThread are queued and the raising thread blocks until the
    /// event thread has delivered them.
    /// </summary>
    private bool synchronizeEvents = true; //SynchronizeDIEvents
    /// <summary>
    /// Entries from the last listing. The list is cleared when a listing starts, after a directory
    /// change, and at the end of FindRemoteEntry.
    /// </summary>
    private BundleList entries = new BundleList();
    private bool calculatePercentDone = true;//CalculatePercentDone
    private bool modeZ = false;
    /// <summary>
    /// Level sent with "OPTS MODE Z LEVEL"; the default is 7.
    /// </summary>
    private int modeZLevel = 7;
    /// <summary>
    /// The single-entry MLST path is used only when useMlst is set and useMlsd is not; useMlsd
    /// replaces both NLST and LIST with MLSD.
    /// </summary>
    private bool useMlsd = false;
    private bool useMlst = false;
    /// <summary>
    /// The lines between the first and last line of the latest multiline reply, each followed by
    /// CRLF. It is reset only when a new multiline reply starts. The MLST path reads its entry from
    /// here.
    /// </summary>
    private string multilineReply = "";
    /// <summary>
    /// When set, sent with HOST after the banner and before USER.
    /// </summary>
    private string virtualHostName = "";

    /// <summary>
    /// Passed to the data channel's SetLocalPort each time PrepareDataChannel runs.
    /// </summary>
    private int dataLocalPort = 0;//DI Local port

    /// <summary>
    /// Registers the listener, so eventSink is set when it implements IFtpEventSink, then builds
    /// the data channel and resets defaults in Initialize.
    /// </summary>
    public FtpConnection(object eventListener, object context)
      : base(eventListener, context)
    {
      this.SetEventListener(eventListener);
      this.Initialize();
    }

    /// <summary>
    /// Keeps a typed reference for the FTP-specific callbacks, then passes the listener on to the
    /// base class for its own handling.
    /// </summary>
    public override void SetEventListener(object listener)
    {
      if (listener is IFtpEventSink)
      {
        eventSink = (IFtpEventSink)listener;
      }
      base.SetEventListener(listener);
    }

    /// <summary>
    /// The data channel is given the same syncRoot, so locking on it serializes control and data
    /// work. Its buffers start at 262144 bytes (256 KiB). Port 21 is the default, which also makes
    /// SSL start mode 0 choose explicit AUTH in OpenSession.
    /// </summary>
    private void Initialize()
    {
      deferred = new DeferredOperation(this, syncRoot);
      dataChannel = new FileListener(this, syncRoot);
      dataChannel.SetReceiveBufferSize(262144);
      dataChannel.SetWriteBufferSize(262144);

      this.SetRemotePort(21);
      this.SetDefaultMode(LicenseChecker.DefaultMode);
      this.SetLineMode(true);
      currentAction = 0;
      transferType = 0;
      passiveMode = false;
      this.overwrite = true;
      authSsl = false;
      this.useProtWhenImplicit = true;
      this.useEpsv = this.useEprt = false;
      this.connectDataFirst = false;
      this.useRemoteHostAddressForPassive = true;
      loggedIn = false;
      this.singleLineCommandResponse = false;
      this.ResetCredentials();
    }

    /// <summary>
    /// Disposes the data channel before the control connection's base cleanup.
    /// </summary>
    public override void Dispose(bool disposing)
    {
      if (dataChannel != null)
      {
        dataChannel.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Turning the value off does not undo the GracefullyShutDownSSL setting applied when it was
    /// turned on.
    /// </summary>
    public void SetGracefulSslShutdown(bool value)
    {
      this.clearCommandChannel = value;
      if (value)
      {
        this.Config("GracefullyShutDownSSL=true");
      }
    }

    public bool GetGracefulSslShutdown()
    {
      return this.clearCommandChannel;
    }

    public void SetClearDataChannel(bool value)
    {
      this.clearDataChannel = value;
    }

    public bool GetClearDataChannel()
    {
      return this.clearDataChannel;
    }

    public void SetImplicitSsl(bool value)
    {
      this.authSsl = value;
    }

    public bool GetImplicitSsl()
    {
      return this.authSsl;
    }

    public bool GetDisconnectWhenSslComplete()
    {
      return this.disconnectWhenSslComplete;
    }

    public void SetDisconnectWhenSslComplete(bool value)
    {
      this.disconnectWhenSslComplete = value;
    }

    public bool GetReuseSslSession()
    {
      return this.reuseSslSession;
    }

    public void SetReuseSslSession(bool value)
    {
      this.reuseSslSession = value;
    }
    public bool GetReusePiSslSession()
    {
      return this.reusePiSslSession;
    }

    public void SetReusePiSslSession(bool value)
    {
      this.reusePiSslSession = value;
    }

    /// <summary>
    /// Cancels any running action first, so the data channel is closed before the control
    /// connection is dropped.
    /// </summary>
    public override void Disconnect()
    {
      this.CancelOperation();
      this.SetConnected(false);
    }

    /// <summary>
    /// Runs action 8 (ListDirectory) and returns once it ends, leaving the results in entries.
    /// </summary>
    public void StartList()
    {
      this.RunAction(8);
    }

    /// <summary>
    /// Runs action 3 (Logoff): sends QUIT if connected, then disconnects.
    /// </summary>
    public void StartQuit()
    {
      this.RunAction(3);
    }

    /// <summary>
    /// Runs action 2 (Logon), which connects, logs in and applies the session settings.
    /// </summary>
    public void StartIdle()
    {
      this.RunAction(2);
    }

    /// <summary>
    /// Runs action 5 (Upload): STOR of the local file or upload stream to the remote file name.
    /// </summary>
    public void StartUpload()
    {
      this.RunAction(5);
    }

    #region Properties

    /// <summary>
    /// Dispatches one named setting. A get returns the value as text, where "" + bool gives "True"
    /// or "False", and a set returns an empty string. Several names are aliases of one field, such
    /// as BlockConnectOnPASV and ConnectDIFirst. Unknown names go to the base class.
    /// </summary>
    protected internal override String GetSetting(PropertyRequest request)
    {
      if (request.Is("BlockConnectOnPASV") || (request.Is("ConnectDIFirst")))
      {
        if (request.IsGet())
        {
          return "" + this.GetConnectDataFirst();
        }
        else
        {
          this.SetConnectDataFirst(request.BoolValue());
          return "";
        }
      }
      else if (request.Is("MultilineBanner"))
      {
        if (request.IsGet())
        {
          return "" + this.multilineBanner;
        }
        this.multilineBanner = request.BoolValue();
        return "";
      }
      else if (request.Is("FTPProxyUser"))
      {
        if (request.IsGet())
        {
          return proxyUser;
        }
        proxyUser = request.RawValue();
        return "";
      }
      else if (request.Is("PortRange"))
      {
        if (request.IsGet())
        {
          // Reads the bind list through the ListenerBase view of the data channel.
          return "" + ((ListenerBase)dataChannel).GetBindList();
        }
        dataChannel.SetBindList(request.RawValue());
        return "";
      }
      else if (request.Is("UseRemoteHostAddressForPassive"))
      {
        if (request.IsGet())
        {
          return "" + this.useRemoteHostAddressForPassive;
        }
        useRemoteHostAddressForPassive = request.BoolValue();
        return "";
      }
      else if (request.Is("ActiveModePORTAddress"))
      {
        if (request.IsGet())
        {
          return "" + activeModePortAddress;
        }
        activeModePortAddress = request.StringValue();
        return "";
      }
      else if (request.Is("MaxDirEntries"))
      {
        if (request.IsGet())
        {
          return "" + maxDirEntries;
        }

        // See maxDirEntries for how -1, 0 and positive values act.
        maxDirEntries = request.IntValue();
        return "";
      }
      else if (request.Is("UseClearChannel") || request.Is("UseClearCommandChannel"))
      {
        if (request.IsGet())
        {
          return "" + this.GetGracefulSslShutdown();
        }
        this.SetGracefulSslShutdown(request.BoolValue());
        return "";
      }
      else if (request.Is("UseClearDataChannel"))
      {
        if (request.IsGet())
        {
          return "" + this.GetClearDataChannel();
        }
        this.SetClearDataChannel(request.BoolValue());
        return "";
      }
      else if (request.Is("IgnorableErrors"))
      {
        if (request.IsGet())
        {
          // Codes are set and read as one comma-separated string; RunAction empties the list after
          // each action.
          return ByteArrayCopier.Join(this.ignorableErrors, ",");
        }
        ignorableErrors = ByteArrayCopier.Split(request.StringValue(), ",");
        return "";
      }
      else if (request.Is("IgnoreDISSLHandshakeErrors"))
      {
        // Reads always report False, and a set is accepted and discarded.
        if (request.IsGet())
        {
          return "" + false;
        }
        return "";
      }
      else if (request.Is("StopSSLBeforeDisconnecting"))
      {
        if (request.IsGet())
        {
          return "" + this.stopSslBeforeDisconnecting;
        }
        this.stopSslBeforeDisconnecting = request.BoolValue();
        return "";
      }
      else if (request.Is(""))
      {
        if (request.IsGet())
        {
          return "" + this.GetImplicitSsl();
        }
        this.SetImplicitSsl(request.BoolValue());
        return "";
      }
      else if (request.Is("DisconnectDIWhenSSLComplete"))
      {
        if (request.IsGet())
        {
          return "" + this.GetDisconnectWhenSslComplete();
        }
        this.SetDisconnectWhenSslComplete(request.BoolValue());
        return "";
      }
      else if (request.Is("ReuseSSLSessionInDI"))
      {
        if (request.IsGet())
        {
          return "" + this.GetReuseSslSession();
        }
        this.SetReuseSslSession(request.BoolValue());
        return "";
      }
      else if (request.Is("ReusePISSLSessionInDI"))
      {
        if (request.IsGet())
        {
          return "" + this.GetReusePiSslSession();
        }
        this.SetReusePiSslSession(request.BoolValue());
        return "";
      }
      else if (request.Is("UseProtWhenImplicit"))
      {
        if (request.IsGet())
        {
          return "" + this.useProtWhenImplicit;
        }
        this.useProtWhenImplicit = request.BoolValue();
        return "";
      }
      else if (request.Is("UseEPSV"))
      {
        if (request.IsGet())
        {
          return "" + this.useEpsv;
        }
        this.useEpsv = request.BoolValue();
        return "";
      }
      else if (request.Is("UseEPRT"))
      {
        if (request.IsGet())
        {
          return "" + this.useEprt;
        }
        this.useEprt = request.BoolValue();
        return "";
      }
      else if (request.Is("SingleLineCommandResponse"))
      {
        if (request.IsGet())
        {
          return "" + this.singleLineCommandResponse;
        }
        this.singleLineCommandResponse = request.BoolValue();
        return "";
      }
      else if (request.Is("DirEntryFormat"))
      {
        if (request.IsGet())
        {
          // A get returns the text the FileInfoParser was built from, or an empty string when none
          // is set.
          return (this.dirEntryFormat != null) ? this.dirEntryFormat.GetSourceLine() : "";
        }
        this.dirEntryFormat = new FileInfoParser(request.StringValue());
        return "";
      }
      else if (request.Is("DirEntryPattern"))
      {
        if (request.IsGet())
        {
          return this.GetDirEntryPattern();
        }
        this.SetDirEntryPattern(request.StringValue());
        return "";
      }
      else if (request.Is("IgnoreEntries"))
      {
        if (request.IsGet())
        {
          return ByteArrayCopier.Join(this.ignoredEntries, ",");
        }
        this.ignoredEntries = ByteArrayCopier.SplitEx(request.StringValue(), ",", true, false);
        return "";
      }
      else if (request.Is("SynchronizeDIEvents"))
      {
        if (request.IsGet())
        {
          return "" + this.synchronizeEvents;
        }
        this.synchronizeEvents = request.BoolValue();
        return "";
      }
      else if (request.Is("CalculatePercentDone"))
      {
        if (request.IsGet())
        {
          return "" + this.GetCalculatePercentDone();
        }
        this.SetCalculatePercentDone(request.BoolValue());
        return "";
      }
      else if (request.Is("FileTimeFormat"))
      {
        if (request.IsGet())
        {
          return this.fileTimeFormat;
        }
        this.fileTimeFormat = request.StringValue();
        return "";
      }
      else if (request.Is("UseModeZ"))
      {
        // A set goes through SetModeZCompression, which sends MODE Z or MODE S at once when
        // connected.
        if (request.IsGet())
        {
          return "" + this.GetModeZCompression();
        }
        this.SetModeZCompression(request.BoolValue());
        return "";
      }
      else if (request.Is("ModeZCompressionLevel"))
      {
        // A set goes through SetCompressionLevel, which sends the new level at once when
        // connected.
        if (request.IsGet())
        {
          return "" + this.GetCompressionLevel();
        }
        this.SetCompressionLevel(request.IntValue());
        return "";
      }
      else if (request.Is("DILinger"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.GetLinger();
        }
        this.dataChannel.SetLinger(request.BoolValue());
        return "";
      }
      else if (request.Is("DILingerTime"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.GetLingerTime();
        }
        this.dataChannel.SetLingerTime(request.IntValue());
        return "";
      }
      else if (request.Is("DIMaxLineLength"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.GetMaxLineLength();
        }
        this.dataChannel.SetMaxLineLength(request.IntValue());
        return "";
      }
      else if (request.Is("RealTimeUpload"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.Stop();
        }
        this.dataChannel.SetKeepOpen(request.BoolValue());
        return "";
      }
      else if (request.Is("RealTimeUploadAgeLimit"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.ListenLoop();
        }
        this.dataChannel.SetTimeout(request.IntValue());
        return "";
      }
      else if (request.Is("MaxTransferRate"))
      {
        if (request.IsGet())
        {
          return "" + this.dataChannel.GetMaxTransferRate();
        }
        this.dataChannel.SetMaxTransferRate(request.NumberValue());
        return "";
      }
      else if (request.Is("AppendToLocalFile"))
      {
        if (request.IsGet())
          return this.appendToLocalFile ? "True" : "False";
        this.appendToLocalFile = request.BoolValue();
        return "";
      }
      else if (request.Is("UseMLSD"))
      {
        if (request.IsGet())
          return this.useMlsd ? "True" : "False";
        this.useMlsd = request.BoolValue();
        return "";
      }
      else if (request.Is("UseMLST"))
      {
        if (request.IsGet())
          return this.useMlst ? "True" : "False";
        this.useMlst = request.BoolValue();
        return "";
      }
      else if (request.Is("ActiveModeIP"))
      {
        if (request.IsGet())
        {
          return "" + activeModeIp;
        }
        activeModeIp = request.StringValue();
        return "";
      }
      else if (request.Is("DILocalPort"))
      {
        if (request.IsGet())
        {
          return "" + this.dataLocalPort;
        }
        this.dataLocalPort = request.IntValue();
        return "";
      }
      else if (request.Is("VirtualHostName"))
      {
        if (request.IsGet())
        {
          return this.virtualHostName;
        }
        this.virtualHostName = request.StringValue();
        return "";
      }
      else
      {
        return base.GetSetting(request);
      }
    }

    /// <summary>
    /// A non-empty name clears uploadStream, so the file becomes the upload source. An empty name
    /// leaves any stream in place.
    /// </summary>
    public void SetLocalFile(string fileName)
    {
      this.SetLocalFileName(fileName);
      if (this.localFile.Length != 0)
      {
        this.uploadStream = null;
      }
    }

    public bool GetCalculatePercentDone()
    {
      return this.calculatePercentDone;
    }

    public void SetCalculatePercentDone(bool value)
    {
      this.calculatePercentDone = value;
    }

    private bool GetConnectDataFirst()
    {
      return this.connectDataFirst;
    }

    private void SetConnectDataFirst(bool value)
    {
      this.connectDataFirst = value;
    }
    #endregion

    #region Timeout Routines

    /// <summary>
    /// Applies one timeout to both the data channel and the control connection under the shared
    /// lock.
    /// </summary>
    public override void SetTimeout(int timeout)
    {
      lock (this.syncRoot)
      {
        if (dataChannel != null)
        {
          ((ITimeoutSettings)dataChannel).SetTimeout(timeout);
        }
        base.SetTimeout(timeout);
      }
    }
    /// <summary>
    /// Applies the same buffer size to the control socket and the data channel.
    /// </summary>
    public override void SetReceiveBufferSize(int size)
    {
      lock (this.syncRoot)
      {
        base.SetReceiveBufferSize(size);
        dataChannel.SetReceiveBufferSize(size);
      }
    }

    public override void SetSendBufferSize(int size)
    {
      lock (this.syncRoot)
      {
        base.SetSendBufferSize(size);
        dataChannel.SetWriteBufferSize(size);
      }
    }
    #endregion

    #region New FTP routines
    /// <summary>
    /// Besides the login fields, this also clears the remote file, working directory and local
    /// file, and turns CalculatePercentDone back on.
    /// </summary>
    private void ResetCredentials()
    {
      this.calculatePercentDone = true;
      this.remoteFile = this.workingDirectory = this.localFile = this.account = this.password = this.userName = "";
    }

    public string GetDirEntryPattern()
    {
      return this.dirEntryPattern;
    }

    /// <summary>
    /// Expects "name,size,time,dirflag[=value]|regex". The text before the first '|' gives four
    /// group numbers, and everything after it is the regex. For example,
    /// "4,2,3,1=d|(d|-)\S+\s+(\d+)\s+(\S+)\s+(.*)" sets nameGroup 4, sizeGroup 2, timeGroup 3,
    /// dirFlagGroup 1 and dirFlagValue "d". Fewer than four comma fields throws. Null or empty
    /// removes the regex but keeps the old group numbers.
    /// </summary>
    public void SetDirEntryPattern(string pattern)
    {
      if ((pattern == null) || (pattern.Length == 0))
      {
        this.dirEntryRegex = null;
      }
      else
      {
        int separator = pattern.IndexOf("|");
        string[] groups = ByteArrayCopier.Tokenize(ByteArrayCopier.Slice(pattern, 0, separator), ",", true);
        this.nameGroup = Int32.Parse(groups[0]);
        this.sizeGroup = Int32.Parse(groups[1]);
        this.timeGroup = Int32.Parse(groups[2]);
        string[] dirFlag = ByteArrayCopier.Tokenize(groups[3], "=", true);
        this.dirFlagGroup = Int32.Parse(dirFlag[0]);
        this.dirFlagValue = "";
        if (dirFlag.Length > 1)
        {
          this.dirFlagValue = dirFlag[1];
        }
        this.dirEntryRegex = new RegexMatcher(ByteArrayCopier.SliceFrom(pattern, separator + 1), 5);
      }
      this.dirEntryPattern = pattern;
    }

    /// <summary>
    /// Reports whether the remote file name appears in a listing of that name, compared without
    /// case. Logs on if needed and lifts the MaxDirEntries cap to -1 so every entry is stored. Any
    /// exception counts as not found. The finally block clears reported errors and the entries, and
    /// restores the cap, so a found result leaves entries empty as well.
    /// </summary>
    public bool FindRemoteEntry()
    {
      bool connected = IsConnected();
      if (!connected)
      {
        StartIdle();
      }
      int savedMaxDirEntries = this.maxDirEntries;
      this.maxDirEntries = -1;
      try
      {
        ((ITimeoutSettings)this).DoEvents();
        this.StartList();
        for (int i = 0; i < this.entries.Count(); i++)
        {
          ListingEntry entry = (ListingEntry)(entries.Get(i));
          if (ByteArrayCopier.EqualsIgnoreCase(this.remoteFile, entry.GetPath()))
          {
            return true;
          }
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        ReportError(null);
        this.entries.Clear();
        this.maxDirEntries = savedMaxDirEntries;
      }
      return false;
    }

    /// <summary>
    /// Each SendCommand overload waits for the reply, so a 4xx or 5xx answer throws from ReadReply
    /// before the caller's next command is sent.
    /// </summary>
    private void SendCommand(string cmd)
    {
      WriteCommand(cmd, null, false, true /*wait for response*/);
    }

    private void SendCommand(string cmd, string argument)
    {
      WriteCommand(cmd, argument, false, true /*wait for response*/);
    }

    private void SendCommand(string cmd, string argument, bool acceptPreliminary)
    {
      WriteCommand(cmd, argument, acceptPreliminary, true /*wait for response*/);
    }

    /// <summary>
    /// The argument is added after one space only when it is not empty: ("CWD", "/pub") sends "CWD
    /// /pub\r\n", and ("QUIT", null) sends "QUIT\r\n". The PASS argument is masked in the trace.
    /// responseReceived is cleared so RunAction knows a reply is still owed.
    /// </summary>
    private void WriteCommand(string cmd, string argument, bool acceptPreliminary, bool waitForReply /*wait for response*/)
    {
      string line = cmd;
      if ((argument != null) && (argument.Length > 0))
      {
        line += " " + argument;
      }
      Trace(0, cmd == "PASS" ? "PASS ********" : line);
      this.responseReceived = false;
      SendLine(line + "\r\n");

      if (waitForReply)
      {
        this.ReadReply(acceptPreliminary);
      }
    }

    /// <summary>
    /// Reply bytes are turned into text with TextCodec before line parsing.
    /// </summary>
    protected internal override string DecodeBytes(byte[] buffer, int offset, int length)
    {
      return TextCodec.Decode(buffer, offset, length);
    }
    private void ReadReply(bool acceptPreliminary)
    {
      ReadReply(acceptPreliminary, true);
    }

    /// <summary>
    /// Reads until one complete final reply is found. marker holds the three-digit code of an open
    /// multiline reply plus a space. For "230-Welcome", then "Hello", then "230 Done", the first
    /// line sets marker to "230 " and "Hello" is appended to multilineReply. "230 Done" closes the
    /// reply and is dispatched on its first digit. Empty lines are skipped. responseReceived is set
    /// even when an error is about to be thrown.
    /// </summary>
    private void ReadReply(bool acceptPreliminary, bool throwOnError)
    {
      bool done = false;
      char[] marker = new char[5];
      EngineException error = null;
      while (!done)
      {
        do
        {
          ReadLine();
          Trace(1, lastReply);
        }
        while (lastReply.Length == 0);
        // marker[0] is empty only while the first line of a reply is awaited.
        if (marker[0] == '\0')
        {
          // a multiline reply is collected until its last line, which carries no '-' after the code
          if ((this.lastReply.Length > 3) && (this.lastReply[3] == '-'))
          {
            marker[0] = lastReply[0];
            marker[1] = lastReply[1];
            marker[2] = lastReply[2];
            marker[3] = ' ';
            marker[4] = '\0';
            multilineReply = "";
            continue;
          }
        }
        else
        {
          // A closing line repeats the three-digit code followed by a space, end of text, or a
          // NUL. Any other line, including "230-more", is body text.
          bool lastLine = (lastReply.Length >= 3) && (marker[0] == lastReply[0]) && (marker[1] == lastReply[1]) && (marker[2] == lastReply[2])
            && ((lastReply.Length == 3) || (lastReply[3] == '\0') || (marker[3] == lastReply[3]));
          if (!lastLine)
          {
            this.multilineReply = this.multilineReply + this.lastReply + "\r\n";
            continue;
          }
          marker[0] = '\0';
        }
        // 1xx replies keep the loop reading unless acceptPreliminary is set, so commands such as
        // RETR normally wait past "150" for the completion reply.
        switch (lastReply[0])
        {
          case '1':
            this.dataChannel.GetExclusiveBind();
            if (acceptPreliminary)
            {
              done = true;
            }
            break;

          case '2':
          case '3':
            done = true;
            break;

          case '4':
          case '5':
            // A failure reply closes any data connection, and the transfer state is reset once it
            // is no longer connected, so a refused transfer does not leave the data channel
            // waiting.
            this.dataChannel.CloseConnection(false, false);
            if (!this.dataChannel.IsConnected())
              this.dataChannel.SetTransferState(0);
            String code = ByteArrayCopier.Slice(this.lastReply, 0, 3);
            // The code is the first three characters of the reply, matched exactly against
            // IgnorableErrors.
            if (ByteArrayCopier.Contains(this.ignorableErrors, code))
            {
              throwOnError = false;
            }
            if (throwOnError)
            {
              error = new EngineException(141, "FTP protocol error: " + lastReply);
            }
            done = true;
            break;

          default:
            // Any reply whose first character is not 1 to 5 also ends reading, and throws only
            // when errors are wanted.
            if (throwOnError)
            {
              error = new EngineException(141, "Unexpected server response: " + lastReply);
            }
            done = true;
            break;
        }
      }
      responseReceived = true;
      if (throwOnError && (error != null))
      {
        throw error;
      }
    }
    /// <summary>
    /// Null is stored as an empty string, so Login skips USER for both null and empty values.
    /// </summary>
    public void SetUserName(string value)
    {
      this.userName = (value == null) ? "" : value;
    }

    public void SetPassword(string value)
    {
      this.password = (value == null) ? "" : value;
    }

    /// <summary>
    /// While connected, the change runs at once as action 16: CDUP for "..", otherwise CWD. While
    /// disconnected, the path is only stored, and the next Logon changes to it.
    /// </summary>
    public void SetWorkingDirectory(string path)
    {
      if (this.currentAction != 0)
      {
        throw new EngineException(143, "Busy performing current action.");
      }
      if (path == null)
      {
        path = "";
      }
      this.workingDirectory = path;
      if (IsConnected())
      {
        RunAction(16);
      }
    }

    public void SetRemoteFileName(string value)
    {
      this.remoteFile = (value == null) ? "" : value;
    }

    public string GetRemoteFileName()
    {
      return this.remoteFile;
    }

    public virtual void SetPassiveMode(bool value)
    {
      this.passiveMode = value;
    }

    public void SetTransferType(int type)
    {
      if (IsConnected())
      {
        if (type == 1)
        {
          RunAction(14);
        }
        else if (type == 2)
        {
          RunAction(15);
        }
      }
      this.transferType = type;
    }

    /// <summary>
    /// While connected, MODE Z or MODE S is sent through actions 20 and 21 before the flag changes.
    /// The flag then controls whether Logon and PrepareDataChannel use compression.
    /// </summary>
    public void SetModeZCompression(bool value)
    {
      if (IsConnected())
      {
        RunAction(value ? 20 : 21);
      }
      this.modeZ = value;
    }

    public bool GetModeZCompression()
    {
      return modeZ;
    }

    /// <summary>
    /// The level is stored before action 22 runs, because that action sends this field's value.
    /// </summary>
    public void SetCompressionLevel(int level)
    {
      this.modeZLevel = level;
      if (IsConnected())
      {
        this.RunAction(22);
      }
    }

    public int GetCompressionLevel()
    {
      return this.modeZLevel;
    }

    /// <summary>
    /// Sets up the data channel for the next transfer command. It closes any earlier data
    /// connection and pumps events until the channel is ready. It then copies SSL, idle timeout,
    /// compression and local address settings from the control connection, and negotiates the
    /// address with the server. Any failure resets the transfer state to 0 and is rethrown as an
    /// EngineException.
    /// </summary>
    private void PrepareDataChannel()
    {
      dataChannel.CloseConnection(false, false);
      while (!dataChannel.IsReady())
      {
        ((ITimeoutSettings)this).DoEvents();
        dataChannel.ProcessEvents(20);
      }

      dataChannel.GetRemoteHost();
      // The data channel gets SSL start mode 3 when the control connection uses mode 3 or a clear
      // data channel is wanted. Otherwise it gets mode 2 and the control connection's certificate
      // and SSL settings.
      if ((this.GetSslStartMode() == 3) || this.clearDataChannel)
      {
        dataChannel.SetSslStartMode(3);
      }
      else
      {
        //SSL property propagation
        dataChannel.SetSslStartMode(2);
        dataChannel.SetSslProvider(this.GetSslProvider());
        dataChannel.SetSslCert(this.GetSslCert());
        dataChannel.SetSslCertStore(this.GetSslCertStore());
        dataChannel.SetSslServerCert(this.GetSslServerCert());
        dataChannel.SetSslCertSubject(this.GetSslCertSubject());
        dataChannel.Config("SSLIncludeCertChain=" + this.Config("SSLIncludeCertChain"));
        dataChannel.Config("SSLSecurityFlags=" + this.Config("SSLSecurityFlags"));
        dataChannel.Config("SSLAlgorithmList=" + this.Config("SSLAlgorithmList"));
      }
      dataChannel.SetEnabled(true);
      dataChannel.SetIdleTimeout(this.GetTimeoutSeconds());
      bool extendedPassive = this.useEpsv;
      bool extendedPort = this.useEprt;

      // IPv6 needs the extended commands, since PASV and PORT carry only four IPv4 octets.
      if (this.IsIPv6())
      {
        extendedPassive = extendedPort = true;
        dataChannel.SetIPv6(true);
      }

      if (!ByteArrayCopier.IsNullOrEmpty(localHost))
        dataChannel.SetLocalHost(GetLocalHost());
      dataChannel.ToggleCompression(modeZ, modeZLevel);
      this.dataChannel.SetLocalPort(dataLocalPort);
      try
      {
        if (this.passiveMode)
        {
          if (extendedPassive)
            this.SendCommand("EPSV");
          else
            this.SendCommand("PASV");
          // Only replies starting with "22", such as 227 or 229, are parsed. Any other reply fires
          // error 141 as an event without throwing, and the caller's transfer command is still
          // sent.
          if ((lastReply[0] == '2') && (lastReply[1] == '2'))
          {
            if (firewall == null)
            {
              this.dataChannel.SetFirewall((FirewallInfo)null);
            }
            else
            {
              // A firewall that fails to clone leaves the data channel's firewall setting
              // unchanged.
              try
              {
                this.dataChannel.SetFirewall((FirewallInfo)firewall.Clone());
              }
              catch (Exception)
              {
                // Ignored
              }
            }
            // begin is the index after '(' and end the index of the following ')'. With no '(',
            // begin is 0.
            int begin = this.lastReply.IndexOf("(") + 1;
            int end = this.lastReply.IndexOf(")", begin);
            // For EPSV the range is narrowed to the outer '|' characters. Scanning starts after
            // the reply code when there is no '(', and runs to the end of the reply when there is
            // no ')'.
            if (extendedPassive)
            {
              if (begin == 0)
                begin = 4;
              if (end == -1)
                end = lastReply.Length;
              while ((begin < lastReply.Length) && (lastReply[begin] != '|'))
                begin++;
              while ((end > begin) && (lastReply[end - 1] != '|'))
                end--;
            }
            string address = ByteArrayCopier.Slice(lastReply, begin, end);
            string[] parts;
            int port = 0;
            string host = "";
            if (extendedPassive)
            {
              // For "229 Extended Passive Mode (|||6446|)" the sliced text is "|||6446|". Split on
              // '|', parts[3] is the port 6446. An empty parts[1] means no address was given, so
              // the control connection's host is used.
              parts = ByteArrayCopier.SplitEx(address, "|", true, true);
              if (parts.Length < 4)
              {
                const string message = "FTP protocol error: invalid server response to EPSV command.";
                throw new EngineException(141, message);
              }
              if (parts[1].Length > 0)
                host = parts[2];
              else
                host = this.GetRemoteHost();
              try
              {
                port = (int.Parse(parts[3]));
              }
              catch (FormatException ex)
              {
                String message = "FTP protocol error: cannot parse port (" + EngineException.Describe(ex) + ").";
                throw new EngineException(141, message);
              }
            }
            else
            {
              parts = ByteArrayCopier.Tokenize(address, ",", true);
              if (parts.Length < 6)
              {
                const string message = "FTP protocol error: invalid server response to PASV command.";
                throw new EngineException(141, message);
              }
              try
              {
                // Shifting by 8 bits and adding is the same as high*256+low.
                for (int i = 0; i < 2; i++)
                {
                  port <<= 8;
                  port += (int.Parse(parts[4 + i]));
                }
              }
              catch (FormatException ex)
              {
                string message = "FTP protocol error: cannot parse port (" + EngineException.Describe(ex) + ").";
                throw new EngineException(141, message);
              }
              if (this.useRemoteHostAddressForPassive)// use remote address
              {
                host = this.GetRemoteHost();
              }
              else
              {
                host = ByteArrayCopier.JoinRange(".", parts, 0, 4);
              }
            }
            dataChannel.SetRemoteHost(host);
            dataChannel.SetRemotePort(port);
            // If opening on the configured interface fails, an error event is fired, the local
            // host is cleared and one retry is made. A second failure propagates.
            try
            {
              dataChannel.GetDefaultLocalHost();
            }
            catch (EngineException ex)
            {
              FireError(ex.GetCode(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
              dataChannel.SetLocalHost("");
              dataChannel.GetDefaultLocalHost();
            }

            if (this.connectDataFirst)
            {
              while (dataChannel.IsConnected() == false)
              {
                ((ITimeoutSettings)this).DoEvents();
              }
            }
          }
          else
          {
            FireError(141, "Unexpected server reply.");
          }
        }
        else
        {
          // In active mode the data channel listens first, so its local port is known before PORT
          // or EPRT is sent.
          dataChannel.Activate(true); //wait for remote connection
          string address = this.activeModePortAddress;
          if ((address == null) || (address.Length == 0))
          {
            int port = dataChannel.GetLocalPort();
            string host = ByteArrayCopier.IsNullOrEmpty(activeModeIp) ? dataChannel.GetLocalHost() : activeModeIp;
            if (extendedPort)
            {
              int protocol = 1;
              if (this.IsIPv6())
              {
                protocol = 2;
                int zone = host.IndexOf("%");
                if (zone > -1)
                  host = ByteArrayCopier.Slice(host, 0, zone);
              }
              address = "|" + protocol + "|" + host + "|" + port + "|";
            }
            else
            {
              string[] octets = ByteArrayCopier.Tokenize(host, ".", true);
              address = ByteArrayCopier.JoinWith(",", octets) + "," + (port / 256) + "," + (port % 256);
            }
          }
          if (extendedPort)
            this.SendCommand("EPRT", address);
          else
            this.SendCommand("PORT", address);
        }
      }
      catch (Exception ex)
      {
        dataChannel.SetTransferState(0);
        throw new EngineException(ex);
      }
    }

    /// <summary>
    /// After each event pump, the event thread runs any queued deferred call, even when the base
    /// pump throws. That is what releases threads blocked in WaitForDeferred.
    /// </summary>
    internal override void ProcessEvents(int timeout)
    {
      try
      {
        base.ProcessEvents(timeout);
      }
      finally
      {
        if ((SocketUtil.CurrentThread() == this.eventThread) && !this.deferred.IsIdle())
        {
          this.deferred.Execute();
        }
      }
    }
    /// <summary>
    /// Blocks the calling thread, polling every 20 ms with no time limit, until the event thread
    /// has run the queued call. The event thread must keep pumping ProcessEvents for this to
    /// return.
    /// </summary>
    private void WaitForDeferred()
    {
      lock (this.syncRoot)
      {
        SocketUtil.PulseAll(this.syncRoot);
        while (!this.deferred.IsIdle())
        {
          SocketUtil.Wait(this.syncRoot, 20);
        }
        SocketUtil.PulseAll(this.syncRoot);
      }
    }
    internal override void MarkIdle()
    {
      this.readMode = 3;
    }

    /// <summary>
    /// Connects and then sets up SSL by start mode. Mode 0 uses explicit AUTH on port 21 and starts
    /// SSL at once on any other port. Mode 1 starts SSL at once, mode 2 uses explicit AUTH, and
    /// other modes leave the connection unencrypted. On the explicit path the banner must be read
    /// before AUTH. With TLS, HOST, login and PROT P follow over the encrypted channel, and
    /// loggedIn stops Logon from logging in a second time.
    /// </summary>
    private void OpenSession()
    {
      this.Connect();
      bool bannerRead = false;
      bool hostSent = false;
      bool explicitSsl = false;
      switch (GetSslStartMode())
      {
        case 0:
          if (GetRemotePort() == 21)
          {
            explicitSsl = true;
          }
          else
          {
            StartSsl();
          }
          break;

        case 1:
          StartSsl();
          break;

        case 2:
          explicitSsl = true;
          break;
      }

      if (explicitSsl)
      {
        ReadReply(false);
        bannerRead = true;
        SendCommand("AUTH", authSsl ? "SSL" : "TLS");
        StartSsl();
        if (!this.authSsl)
        {
          if (!ByteArrayCopier.IsNullOrEmpty(virtualHostName))
          {
            SendCommand("HOST", virtualHostName);
            hostSent = true;
          }
          Login();
          if (!this.clearDataChannel)
          {
            SendCommand("PBSZ 0");
            SendCommand("PROT P");
          }
        }
      }

      // On the immediate-SSL and unencrypted paths, the banner is read only now, and HOST is sent
      // before Logon's USER.
      if (!bannerRead)
      {
        ReadReply(false);
      }
      if (!hostSent && !ByteArrayCopier.IsNullOrEmpty(virtualHostName))
      {
        SendCommand("HOST", virtualHostName);
      }
    }

    /// <summary>
    /// Sends USER, PASS and ACCT as needed, then sets loggedIn whatever the replies were. The USER
    /// reply is read line by line here rather than through ReadReply. Empty lines are skipped, and
    /// so are lines without a leading digit when MultilineBanner is set.
    /// </summary>
    private void Login()
    {
      if (this.userName.Length > 0)
      {
        WriteCommand("USER", userName, false, false /*wait for response*/);
        do
        {
          this.ReadLine();
          this.SetReplyPending(false);
          this.Trace(1, lastReply);
        }
        while ((lastReply.Length == 0) || (this.multilineBanner && !char.IsDigit(lastReply[0])));
        // A "220-" line in reply to USER means the first USER went to an intermediate server, so
        // USER is sent again. The name is FTPProxyUser, or the part of the user name before '@':
        // "u@h" sends "u".
        if (lastReply.StartsWith("220-"))
        {
          string proxyLogin = this.proxyUser;
          if (proxyLogin.Length == 0)
          {
            int at = this.userName.IndexOf("@");
            if (at > -1)
            {
              proxyLogin = ByteArrayCopier.Slice(this.userName, 0, at);
            }
            else
            {
              proxyLogin = this.userName;
            }
          }
          WriteCommand("USER", proxyLogin, false, true /*wait for response*/);
        }
        else
        {
          // A fourth character of '-' marks a multiline reply, so ReadReply collects the rest; a
          // single line is already the complete reply.
          if (lastReply[3] == '-')
          {
            this.ReadReply(false);
          }
          else
          {
            this.responseReceived = true;
          }
        }
      }
      // PASS is sent whenever a password is set, and also with an empty password when the server
      // answered 331.
      if (((this.password.Length > 0)) || (lastReply.StartsWith("331")))
      {
        WriteCommand("PASS", password, false, true /*wait for response*/);
      }
      if (this.account.Length > 0)
      {
        WriteCommand("ACCT", account, false, true /*wait for response*/);
      }
      this.loggedIn = true;
    }
    /// <summary>
    /// True opens and authenticates a session only when not already connected. False closes the
    /// control connection and then the data connection.
    /// </summary>
    public void SetConnected(bool value)
    {
      if (value)
      {
        if (!this.IsConnected())
        {
          this.Trace(2, "Connecting to FTP server.");
          this.SetConnecting(true);
          OpenSession();
        }
      }
      else
      {
        SetBaseConnected(value);
        this.dataChannel.CloseConnection(false, false);
      }
    }
    /// <summary>
    /// Action 0 stops any running action without sending ABOR; with nothing running it does
    /// nothing.
    /// </summary>
    internal override void CancelOperation()
    {
      this.RunAction(0);
    }

    /// <summary>
    /// Runs one FTP action synchronously. Only one action runs at a time, and while one runs only
    /// cancel (0) or abort (1) are accepted. The action's commands run under syncRoot, and failures
    /// are collected instead of thrown. The data channel is then drained and closed, and streams
    /// opened here are closed. Any outstanding final reply is read, and one error, or null, goes to
    /// ReportError before FinishAction.
    /// </summary>
    private void RunAction(int action)
    {
      lock (this.syncRoot)
      {
        if (this.currentAction != 0)
        {
          if ((action != 1) && (action != 0))
          {
            throw new EngineException(143, "Busy performing current action.");
          }
          bool waitForIdle = (action == 1);
          bool abortSent = false;
          // Abort sends the interrupt bytes out of band and then ABOR without waiting. If sending
          // fails, an error event fires and the request falls back to a plain cancel.
          if (action == 1)
          {
            try
            {
              // Telnet IAC IP, IAC DM
              byte[] interrupt = { (byte)(Convert.ToByte(255)), (byte)(Convert.ToByte(244)), (byte)(Convert.ToByte(255)), (byte)(Convert.ToByte(242)) };
              this.SetOutOfBand(true);
              this.SendBytes(interrupt);
              WriteCommand("ABOR", null, false, false /*wait for response*/);
              abortSent = true;
            }
            catch (EngineException ex)
            {
              FireError(141, "Failed to send ABOR command: " + EngineException.Describe(ex));
              action = 0;
            }
          }
          if (action == 0)
          {
            base.CancelOperation();
            this.dataChannel.CloseConnection(false, false);
          }
          // Abort waits for the running action to finish. The deadline is timeoutSeconds *
          // timeoutFactor, or 10000 when no timeout is set. Past it, error 201 is thrown.
          if (waitForIdle)
          {
            SocketUtil.PulseAll(this.syncRoot);
            SessionIdGenerator deadline = (new SessionIdGenerator()).SetDeadline(timeoutSeconds > 0 ? timeoutSeconds * timeoutFactor : 10000);
            while (currentAction != 0)
            {
              if (deadline.Remaining(SessionIdGenerator.Now()) < 0)
              {
                throw new EngineException(201, "Timeout.");
              }
              SocketUtil.Wait(this.syncRoot, 20);
            }
          }
          // The reply to ABOR is read only after the interrupted action has ended and consumed its
          // own reply.
          if (abortSent)
          {
            this.ReadReply(false);
          }
          return;
        }
        // With no action running, cancel and abort return without doing anything.
        if ((action == 0) || (action == 1))
        {
          return;
        }
        this.ResetErrors();
      }
      // Every action other than Logon and Logoff logs on first when disconnected. For example,
      // StartList on a closed session runs RunAction(2) and then the listing.
      if (!this.IsConnected())
      {
        switch (action)
        {
          case 2:
          case 3:
            break;

          default:
            RunAction(2);
            break;
        }
      }
      this.currentAction = action;
      DataStream uploadSource = null;
      DataStream downloadTarget = null;
      ImageFile localFileRef = null;
      if (this.localFile.Length > 0)
      {
        localFileRef = new ImageFile(this.localFile);
      }
      // Starts from ownsStreams and is forced on whenever this method opens a file stream itself,
      // so caller streams stay open unless the class owns them.
      bool closeStreams = this.ownsStreams;
      long startPosition = 0;
      try
      {
        // An empty StartByte means 0 and "100" means 100. Text that is not a number fails with
        // error 202 before any command is sent.
        if ((this.startByte != null) && (this.startByte.Length > 0))
        {
          startPosition = Int64.Parse(this.startByte);
        }
      }
      catch (FormatException ex)
      {
        string message = "Invalid StartByte: " + EngineException.Describe(ex);
        throw new EngineException(202, message);
      }
      // The byte counter starts at the resume offset, so progress counts bytes already on the far
      // side.
      this.dataChannel.SetBytesTransferred(startPosition);

      EngineException error = null;
      try
      {
        lock (this.syncRoot)
        {
          bool changeDirectory = false;
          switch (action)
          {
            // loggedIn is cleared so Login runs here unless OpenSession already logged in on the
            // explicit TLS path. Afterwards the data protection, CCC, TYPE and MODE Z settings are
            // applied, and the stored working directory is entered.
            case 2/*Logon*/:
              {
                this.loggedIn = false;
                this.SetConnected(true);
                if (!this.loggedIn)
                {
                  Login();
                }

                if (this.clearDataChannel)
                {
                  SendCommand("PBSZ 0");
                  SendCommand("PROT C");
                }
                else if (this.useProtWhenImplicit && ((this.GetSslStartMode() == 1) || ((this.GetSslStartMode() == 0) && this.GetRemotePort() != 21)))
                {
                  SendCommand("PBSZ 0");
                  SendCommand("PROT P");
                }
                // CCC comes after login and PROT, so the password and protection level are sent
                // while the channel is still encrypted.
                if (this.clearCommandChannel)
                {
                  SendCommand("CCC");
                  this.StopSsl();
                }

                if (transferType == 1)
                {
                  this.SendCommand("TYPE", "A");
                }
                else if (transferType == 2)
                {
                  this.SendCommand("TYPE", "I");
                }
                if (this.modeZ)
                {
                  this.SendCommand("MODE", "Z");
                  this.SendCommand("OPTS MODE Z LEVEL", (this.modeZLevel + ""));
                }
                changeDirectory = (this.workingDirectory.Length != 0);
                break;
              }
            case 16/*ChangeDirectory*/:
              changeDirectory = true;
              break;

            // A failed QUIT is reported, not thrown, and the connection is closed in the finally
            // block either way. Code 301 is traced as a forced disconnection.
            case 3/*Logoff*/:
              {
                if (this.IsConnected())
                {
                  try
                  {
                    this.SendCommand("QUIT");
                  }
                  catch (EngineException ex)
                  {
                    if (ex.GetCode() == 301)
                    {
                      this.Trace(2, "Forcing disconnection from FTP server.");
                    }
                    ReportError(ex);
                  }
                  finally
                  {
                    if ((this.stopSslBeforeDisconnecting) && (this.sslState == 3))
                    {
                      this.StopSsl();
                    }
                    SetConnected(false);
                  }
                }
                break;
              }
            case 4/*Download*/:
              {
                // The checks run in this order: existing file with Overwrite off (148), missing
                // remote name (146), then a missing local file when resuming (145) or appending
                // (145). A local file is opened for appending when resuming or appending. Without
                // a local file the caller's downloadStream is used, and when it is null the
                // transfer state is 1 instead of 3.
                if ((!this.overwrite) && (localFileRef != null) && localFileRef.Exists() && (!this.appendToLocalFile))
                {
                  throw new EngineException(148, "LocalFile already exists and Overwrite is False.");
                }
                if ((remoteFile == null) || (remoteFile.Length == 0))
                {
                  throw new EngineException(146, "Please specify a remote file for download.");
                }
                if (localFileRef != null)
                {
                  if ((startPosition > 0) && (!localFileRef.Exists()))
                  {
                    throw new EngineException(145, "Local file does not exist and StartByte > 0");
                  }
                  if ((this.appendToLocalFile) && (!localFileRef.Exists()))
                  {
                    throw new EngineException(145, "Local file does not exist and AppendToLocalFile=True");
                  }
                  downloadTarget = new BufferedWriteStream(new ImageFileStream(localFileRef, ((startPosition > 0) || (this.appendToLocalFile))));
                  closeStreams = true;
                }
                else
                {
                  downloadTarget = this.downloadStream;
                }
                this.progress[1].Total = 0;
                // The total is the text after "213 ": "213 1048576" gives 1048576. An
                // EngineException from SIZE leaves the total at 0.
                if (this.calculatePercentDone)
                {
                  try
                  {
                    this.SendCommand("SIZE", remoteFile);
                    this.progress[1].Total = Int64.Parse(ByteArrayCopier.SliceFrom(this.lastReply, 4));
                  }
                  catch (EngineException)
                  {
                    /*ignore error from SIZE*/
                  }
                }
                // The transfer state is set before PrepareDataChannel. The target stream is
                // attached after negotiation but before RETR, so data arriving after RETR has
                // somewhere to go.
                this.dataChannel.SetTransferState(downloadTarget != null ? 3 : 1);
                this.PrepareDataChannel();
                this.dataChannel.SetTargetStream(downloadTarget);

                if ((startByte.Length > 0) && (!(startByte.Equals("0"))))
                {
                  this.SendCommand("REST", startByte);
                }
                this.SendCommand("RETR", this.remoteFile);
                // Events are pumped until the data channel's GetBindList() reports 0, which ends
                // the transfer wait.
                while (dataChannel.GetBindList() != 0)
                {
                  ((ITimeoutSettings)this).DoEvents();
                }
                break;
              }
            case 5/*Upload*/:
            case 12/*Append*/:
            case 13/*StoreUnique*/:
              {
                // STOU may run without a remote name; STOR and APPE need one. An upload stream
                // takes priority over the local file; SetLocalFile clears the stream when given a
                // name.
                if ((action != 13) && ((remoteFile == null) || (remoteFile.Length == 0)))
                {
                  throw new EngineException(146, "Please specify a remote file for upload.");
                }
                if (localFileRef == null && uploadStream == null)
                {
                  throw new EngineException(145, "Plese specify a local file for upload.");
                }
                uploadSource = uploadStream;
                this.progress[1].Total = 0;
                if (uploadSource == null)
                {
                  uploadSource = new BufferedReadStream(new ImageFileReader(localFileRef));
                  closeStreams = true;
                  if (calculatePercentDone)
                  {
                    this.progress[0].Total = localFileRef.GetLength();
                  }
                }
                else
                {
                  if (this.calculatePercentDone)//CalculatePercentDone
                  {
                    try
                    {
                      progress[0].Total = this.uploadStream.GetLength();
                    }
                    catch (IOException)
                    {
                      /*ignore exceptions*/;
                    }
                  }
                }
                // The local source is advanced to the same offset that REST tells the server to
                // resume from.
                if (startPosition != 0)
                {
                  uploadSource.SkipTo(startPosition);
                }
                dataChannel.SetTransferState(2);
                this.PrepareDataChannel();
                this.dataChannel.SetSourceStream(uploadSource);
                if ((startByte.Length > 0) && (!(startByte.Equals("0"))))
                {
                  this.SendCommand("REST", startByte);
                }
                switch (action)
                {
                  case 5/*Upload*/:
                    this.SendCommand("STOR", remoteFile);
                    break;

                  case 12/*Append*/:
                    this.SendCommand("APPE", remoteFile);
                    break;

                  case 13/*StoreUnique*/:
                    this.SendCommand("STOU", remoteFile);
                    break;
                }
                while (this.dataChannel.GetBindList() != 0)
                {
                  ((ITimeoutSettings)this).DoEvents();
                }
                break;
              }
            case 6/*DeleteFile*/:
              {
                this.SendCommand("DELE", remoteFile);
                break;
              }
            // RNTO is sent only if RNFR succeeds, because a failure reply throws from ReadReply.
            case 7/*RenameFile*/:
              {
                this.SendCommand("RNFR", remoteFile);
                this.SendCommand("RNTO", newRemoteFile);
                break;
              }
            case 8/*ListDirectory*/:
              {
                entries.Clear();
                // MLST returns one entry on the control connection. Its body line starts with a
                // space, which is dropped along with the trailing CRLF. For example, "
                // type=file;size=10; a.txt\r\n" is parsed as "type=file;size=10; a.txt" in format
                // 6.
                if (useMlst && !useMlsd)
                {
                  this.SendCommand("MLST", remoteFile);
                  if ((this.multilineReply.Length > (3)) && (this.multilineReply[0] == ' '))
                  {
                    this.ParseListEntry(ByteArrayCopier.Slice(this.multilineReply, 1, this.multilineReply.Length - ("\r\n".Length)), 6);
                  }
                }
                else
                {
                  // MLSD uses transfer state 6 and NLST uses state 4.
                  this.dataChannel.SetTransferState(useMlsd ? 6 : 4);
                  this.PrepareDataChannel();
                  this.SendCommand(useMlsd ? "MLSD" : "NLST", remoteFile);
                  while (dataChannel.GetBindList() != 0)
                  {
                    ((ITimeoutSettings)this).DoEvents();
                  }
                }
                break;
              }
            case 9/*ListDirectoryLong*/:
              {
                this.entries.Clear();
                if (useMlst && !useMlsd)
                {
                  this.SendCommand("MLST", remoteFile);
                  if ((this.multilineReply.Length > (3)) && (this.multilineReply[0] == ' '))
                  {
                    this.ParseListEntry(ByteArrayCopier.Slice(this.multilineReply, 1, this.multilineReply.Length - ("\r\n".Length)), 6);
                  }
                }
                else
                {
                  // The long listing uses LIST with transfer state 5, or MLSD with state 6.
                  this.dataChannel.SetTransferState(useMlsd ? 6 : 5);
                  this.PrepareDataChannel();
                  this.SendCommand(useMlsd ? "MLSD" : "LIST", remoteFile);
                  while (dataChannel.GetBindList() != 0)
                  {
                    ((ITimeoutSettings)this).DoEvents();
                  }
                }
                break;
              }
            case 10/*MakeDirectory*/:
              {
                this.SendCommand("MKD", remoteFile);
                break;
              }
            case 11/*RemoveDirectory*/:
              {
                this.SendCommand("RMD", remoteFile);
                break;
              }
            case 14/*TypeAscii*/:
              {
                this.SendCommand("TYPE", "A");
                this.transferType = 1;
                break;
              }
            case 15/*TypeBinary*/:
              {
                this.SendCommand("TYPE", "I");
                this.transferType = 2;
                break;
              }
            case 18/*FileSize*/:
              {
                this.SendCommand("SIZE", remoteFile);
                break;
              }
            case 19/*FileTime*/:
              {
                this.SendCommand("MDTM", remoteFile);
                break;
              }
            case 20/*ModeZ*/:
              {
                this.SendCommand("MODE", "Z");
                break;
              }
            case 21/*ModeStream*/:
              {
                this.SendCommand("MODE", "S");
                break;
              }
            case 22/*ModeZLevel*/:
              {
                this.SendCommand("OPTS MODE Z LEVEL", (this.modeZLevel + ""));
                break;
              }
            case 17/*Command*/:
              {
                // With no custom command set, this only reads a reply. With
                // SingleLineCommandResponse, a 1xx reply is enough to end reading.
                if ((this.customCommand != null) && (this.customCommand.Length > 0))
                {
                  this.SendCommand(this.customCommand, null, this.singleLineCommandResponse);
                }
                else
                {
                  this.ReadReply(this.singleLineCommandResponse);
                }
                break;
              }
          }
          // The directory change comes after the action, so Logon enters the stored directory once
          // the session settings are in place. Old entries are cleared because they belong to the
          // previous directory.
          if (changeDirectory)
          {
            if (workingDirectory.Equals(".."))
            {
              this.SendCommand("CDUP");
            }
            else
            {
              this.SendCommand("CWD", workingDirectory);
            }
            this.entries.Clear();
          }
        }
      }
      catch (IOException ex)
      {
        String message = "Could not open LocalFile: " + EngineException.Describe(ex);
        error = new EngineException(303, message);
      }
      catch (EngineException ex)
      {
        error = new EngineException(ex);
      }
      catch (Exception ex)
      {
        string message = "Unknown error: " + EngineException.Describe(ex);
        error = new EngineException(ex, 0, message);
      }

      // An error reported in the background is used only when the action itself threw nothing, and
      // ReportError(null) then clears it.
      if (error == null)
      {
        error = this.GetPendingError();
      }
      this.ReportError(null);
      try
      {
        lock (this.syncRoot)
        {
          // Data still buffered is delivered before the data connection is closed and its listener
          // stopped.
          while (dataChannel.HasPendingData())
          {
            ((ITimeoutSettings)this).DoEvents();
          }
          dataChannel.CloseConnection(false, false);
          ((ListenerBase)dataChannel).Stop();
          while (dataChannel.GetBindList() != 0)
          {
            ((ITimeoutSettings)this).DoEvents();
          }
        }
      }
      catch (Exception ex)
      {
        if (error == null)
        {
          error = new EngineException(ex);
        }
      }
      finally
      {
        // Streams are closed only when this method opened them or the class owns them.
        if ((downloadTarget != null) && (closeStreams))
        {
          try
          {
            downloadTarget.CloseStream();
          }
          catch (IOException)
          {
          }
          downloadTarget = null;
        }
        try
        {
          if ((uploadSource != null) && (closeStreams))
          {
            uploadSource.CloseStream();
          }
          uploadSource = null;
        }
        catch (Exception)
        {
        }
      }
      if (error != null)
      {
        // A failed download deletes the local file only when it is empty, so data kept from a
        // partial or resumed transfer stays.
        if (((action == 4) && (localFileRef != null)) && (localFileRef.GetLength() == 0))
        {
          localFileRef.Delete(); //delete local file if get failed.
        }
        // Code 301 is relabeled "Interrupted." while still connected, and "Timeout." once the
        // connection is gone.
        if (error.GetCode() == 301)
        {
          string message = IsConnected() ? "Interrupted." : "Timeout.";
          error = new EngineException(error, error.GetCode(), message);
        }
      }

      if (error == null)
      {
        error = this.GetPendingError();
      }
      this.ReportError(null);

      try
      {
        // Reads the completion reply of the transfer command, such as 226, if it has not arrived.
        // It throws only when there is no earlier error, so the first error wins.
        if (!this.responseReceived && this.IsConnected())
        {
          ReadReply(false, (error == null));
        }
      }
      catch (Exception ex)
      {
        if (error == null)
        {
          error = new EngineException(ex);
        }
      }
      finally
      {
        this.ClearReply();
        // IgnorableErrors applies to one action only and is emptied here.
        this.ignorableErrors = new string[0];
        this.dataChannel.SetTransferState(0);
        this.currentAction = 0;
      }
      // A failed Logon drops the connection, so the next action starts with a fresh session.
      if ((error != null) && (action == 2) && this.IsConnected())
      {
        SetConnected(false);
      }
      this.ReportError(error);
      this.FinishAction();
    }

    /// <summary>
    /// Turns one listing line into name, size, time and directory fields and passes them to
    /// AddListEntry. Lines with an ignored prefix and lines starting with "total" produce no entry.
    /// Format 4 takes the whole line as the name and format 6 reads MLSD facts. Any other format
    /// tries the DirEntryPattern regex, DirEntryFormat, then the Unix, Windows and IBM patterns,
    /// and the first match is used. Any exception, such as a size too large for Int64, records the
    /// raw line as the name with size 0.
    /// </summary>
    public void ParseListEntry(string line, int format)
    {
      for (int i = 0; i < this.ignoredEntries.Length; i++)
      {
        if (line.ToLower().StartsWith(this.ignoredEntries[i].ToLower()))
        {
          return;
        }
      }
      try
      {
        if (line.ToLower().StartsWith("total"))
        {
          return;
        }

        string fileName = "", fileTime = "";

        long fileSize = 0;
        bool isDirectory = false;
        RegexMatch match = null;
        // If no pattern matches, the entry is still added, with an empty name and size 0.
        if (format == 4)
        {//FileNameOnly
          fileName = line;
        }
        else if (format == 6)
        {//MLSD facts
          // Facts are "key=value;" pairs read until the part after the last ';' starts with a
          // space, which is the name. "type=dir;size=4096; docs" gives a directory "docs" of size
          // 4096. Keys and values are lowercased, so the modify time is stored in lowercase, and a
          // fact without '=' is skipped.
          string remaining = line;
          int separator = -1;
          do
          {
            separator = remaining.IndexOf(";");
            if ((separator < 0) || (remaining[0] == ' '))
            {
              fileName = ByteArrayCopier.SliceFrom(remaining, 1);
              break;
            }
            string fact = ByteArrayCopier.Slice(remaining, 0, separator);
            remaining = ByteArrayCopier.SliceFrom(remaining, separator + 1);
            int equals = fact.IndexOf("=");
            if (equals > 0)
            {
              string key, value;
              key = ByteArrayCopier.Slice(fact, 0, equals);
              value = ByteArrayCopier.SliceFrom(fact, equals + 1);
              key = key.ToLower();
              value = value.ToLower();
              if (key.Equals("type"))
              {
                isDirectory = value.Equals("dir");
              }
              else if (key.Equals("modify"))
              {
                fileTime = value;
              }
              else if (key.Equals("size"))
              {
                fileSize = Int64.Parse(value);
              }
            }
          }
          while (separator >= 0);
        }
        else
        {
          if ((dirEntryRegex != null) && ((match = dirEntryRegex.Match(line)).Success()))
          {
            if (dirFlagGroup != -1)
            {
              isDirectory = match.Group(dirFlagGroup).Equals(dirFlagValue);
            }
            if (sizeGroup != -1)
            {
              string sizeText = match.Group(sizeGroup);
              if ((sizeText != null) && (sizeText.Length > 0))
              {
                // Thousands separators are removed before parsing: "1,234" gives 1234.
                fileSize = Int64.Parse(RegexMatcher.Replace(sizeText, ",", ""));
              }
            }
            if (timeGroup != -1)
            {
              fileTime = match.Group(timeGroup);
            }
            if (nameGroup != -1)
            {
              fileName = match.Group(nameGroup);
            }
          }
          else if (dirEntryFormat != null)
          {
            dirEntryFormat.ParseFields(line);

            isDirectory = dirEntryFormat.IsParsed();
            fileSize = dirEntryFormat.GetFileSize();
            fileTime = dirEntryFormat.GetFileTime();
            fileName = dirEntryFormat.GetFileName();
          }
          else if ((match = unixListRegex.Match(line)).Success())
          {
            // Only a 'd' in the first column marks a directory; 'l' and '-' do not.
            isDirectory = ByteArrayCopier.EqualsIgnoreCase(match.Group(1), "d");
            fileSize = Int64.Parse(match.Group(2));
            fileTime = match.Group(3);
            fileName = match.Group(4);
          }
          else if ((match = windowsListRegex.Match(line)).Success())
          {
            fileTime = match.Group(1);
            // "<DIR>" marks a directory and leaves the size at 0; otherwise the column is the size
            // with commas removed.
            isDirectory = ByteArrayCopier.EqualsIgnoreCase(match.Group(2), "<DIR>");
            if (!isDirectory)
            {
              fileSize = Int64.Parse(RegexMatcher.Replace(match.Group(2), ",", ""));
            }
            fileName = match.Group(3);
          }
          else if ((match = ibmListRegex.Match(line)).Success())
          {
            fileName = match.Group(3);
            string sizeText = match.Group(1);
            if ((sizeText != null) && (sizeText.Length > 0))
            {
              fileSize = Int64.Parse(RegexMatcher.Replace(sizeText, ",", ""));
            }
            fileTime = match.Group(2);
            // Entries matched by the IBM pattern are never reported as directories.
            isDirectory = false;
          }
        }

        this.AddListEntry(line, fileName, isDirectory, fileSize, fileTime);
      }
      catch (Exception)
      {
        this.AddListEntry(line, line, false, 0, "");
      }
    }
    #endregion

    #region Default event override actions
    /// <summary>
    /// Forwards to OnLog without the extra argument and without moving to the event thread.
    /// </summary>
    public override void LogMessage(string message, int level, string source, string extra)
    {
      if (this.eventSink != null)
      {
        this.eventSink.OnLog(message, level, source);
      }
    }

    /// <summary>
    /// Called off the event thread with synchronization on, the start is queued and the caller
    /// blocks until it has been delivered. Otherwise OnStartTransfer is called directly.
    /// </summary>
    public override void RaiseStatus(int direction)
    {
      if (this.synchronizeEvents && (this.eventThread != null) && (SocketUtil.CurrentThread() != this.eventThread))
      {
        this.deferred.QueueIntOperation(direction);
        this.WaitForDeferred();
      }
      else if (this.eventSink != null)
      {
        this.eventSink.OnStartTransfer(direction);
      }
    }

    /// <summary>
    /// The percent is computed from progress[direction] only when CalculatePercentDone is on, and
    /// is 0 otherwise.
    /// </summary>
    public override void RaiseDataReceived(int direction, long bytesTransferred, byte[] text)
    {
      if (this.synchronizeEvents && (this.eventThread != null) && (SocketUtil.CurrentThread() != this.eventThread))
      {
        this.deferred.QueueDataOperation(direction, bytesTransferred, text);
        this.WaitForDeferred();
      }
      else if (this.eventSink != null)
      {
        this.eventSink.OnTransfer(direction, bytesTransferred, this.calculatePercentDone ? (progress[direction].GetPercent(bytesTransferred)) : 0, text);
      }
    }

    /// <summary>
    /// Follows the same thread-hop rule as RaiseStatus, ending in OnEndTransfer.
    /// </summary>
    public override void RaiseDataFinished(int direction)
    {
      if (this.synchronizeEvents && (this.eventThread != null) && (SocketUtil.CurrentThread() != this.eventThread))
      {
        this.deferred.QueueIndexOperation(direction);
        this.WaitForDeferred();
      }
      else if (this.eventSink != null)
      {
        this.eventSink.OnEndTransfer(direction);
      }
    }

    /// <summary>
    /// Errors go straight to OnError on the calling thread, even when SynchronizeDIEvents is on.
    /// </summary>
    public override void FireError(int code, string description)
    {
      if (this.eventSink != null)
      {
        this.eventSink.OnError(code, description);
      }
    }

    /// <summary>
    /// Each command and reply line is passed to OnPITrail on the calling thread; direction 0 is
    /// sent text and 1 is received text.
    /// </summary>
    public override void Trace(int direction, string message)
    {
      if (this.eventSink != null)
      {
        this.eventSink.OnPITrail(direction, message);
      }
    }

    /// <summary>
    /// Off the event thread with synchronization on, the entry is queued and handled there by the
    /// same method. On the event thread, it is stored subject to MaxDirEntries, and OnDirList fires
    /// even for entries beyond the cap.
    /// </summary>
    public virtual void AddListEntry(string rawLine, string fileName, bool isDirectory, long fileSize, string fileTime)
    {
      if ((this.synchronizeEvents) && (this.eventThread != null) && (SocketUtil.CurrentThread() != this.eventThread))
      {
        this.deferred.QueueStringOperation(rawLine, fileName, isDirectory, fileSize, fileTime);
        this.WaitForDeferred();
      }
      else
      {
        if (maxDirEntries == -1 || ((maxDirEntries > 0) && (entries.Count() < maxDirEntries)))
        {
          ListingEntry entry = new ListingEntry(rawLine, fileName, isDirectory, fileSize, fileTime);
          entries.Add(entry);
        }
        if (this.eventSink != null)
        {
          this.eventSink.OnDirList(rawLine, fileName, isDirectory, fileSize, fileTime);
        }
      }
    }
    #endregion
  }
}
