/*
 * Keeps the program's settings in one XML document whose root element is Config, stored as
 * Config.xml in Common.ConfigPath. The constructor either loads an existing file and adds any
 * missing setting elements with defaults, or builds a new document with the same elements and
 * defaults. Properties read and write those child elements in memory by XPath on each access.
 * Nothing reaches disk until Save is called. Most accessors assume their element exists, which the
 * constructor arranges for every element they read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml;

namespace ZALVARIA {
	internal class Config {
		private const string CONNECTORCONFIG = "Config.xml";
		/// <summary>
		/// Written only when the ConfigVersion element is absent, so a loaded file keeps whatever
		/// version it already holds.
		/// </summary>
		private const string CurrentConfigVersion = "1.1";

		/// <summary>
		/// Single in-memory copy of the settings; setters change it, and Save writes it back to the
		/// same path the constructor read.
		/// </summary>
		private XmlDocument _ropConfigXml = new XmlDocument();

		public Config() {
			var path = Common.ConfigPath + CONNECTORCONFIG;
			// Creating the folder here lets a later Save write the file, even on first start when
			// nothing exists yet.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (File.Exists(path)) {
				_ropConfigXml.Load(path);
				AddMissingConfigs();
			} else {
				// A new document exists only in memory until Save is called.
				InitializeConfig();
			}
		}

		/// <summary>
		/// Each element is checked on its own and, when absent, appended at the end of Config with
		/// the same default as InitializeConfig, so values already present are never changed.
		/// </summary>
		private void AddMissingConfigs() {
			// This is for users migrating from lower versions of the connector to a higher version. 
			// This function checks for this condition and adds those configurations 

			var cfgNode = _ropConfigXml.SelectSingleNode("Config");
			if (_ropConfigXml.SelectSingleNode("Config/ApiKey") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("ApiKey"));
            }
            if (_ropConfigXml.SelectSingleNode("Config/QBFile") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("QBFile"));
            }
            if (_ropConfigXml.SelectSingleNode("Config/Email") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("Email"));
            }
            if (_ropConfigXml.SelectSingleNode("Config/LastRun") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LastRun"));
            }
            if (_ropConfigXml.SelectSingleNode("Config/LastJobCheck") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LastJobCheck"));
            }
            if (_ropConfigXml.SelectSingleNode("Config/RunEveryInMinutes") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("RunEveryInMinutes")).InnerXml = "10";
            }
            if (_ropConfigXml.SelectSingleNode("Config/ConnectionVerified") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("ConnectionVerified")).InnerXml = "false";
            }
            if (_ropConfigXml.SelectSingleNode("Config/LastSyncStatus") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LastSyncStatus")).InnerXml = SyncStatus.None;
            }
            if (_ropConfigXml.SelectSingleNode("Config/LastJobId") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LastJobId")).InnerXml = "0";
            }
            if (_ropConfigXml.SelectSingleNode("Config/LocalSyncRequestPath") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalSyncRequestPath")).InnerXml = "";
            }
            if (_ropConfigXml.SelectSingleNode("Config/LocalSyncResponsePath") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalSyncResponsePath")).InnerXml = "";
            }
            if (_ropConfigXml.SelectSingleNode("Config/ResponseSplitCSV") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("ResponseSplitCSV")).InnerXml = "";
            }
            if (_ropConfigXml.SelectSingleNode("Config/ResponseChunkSize") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("ResponseChunkSize")).InnerXml = "10";
            }
            if (_ropConfigXml.SelectSingleNode("Config/LocalPreferenceResponsePath") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalPreferenceResponsePath")).InnerXml = "";
            }
            if (_ropConfigXml.SelectSingleNode("Config/PreferenceSplitCSV") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("PreferenceSplitCSV")).InnerXml = "";
            }
            if (_ropConfigXml.SelectSingleNode("Config/ConfigVersion") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("ConfigVersion")).InnerXml = CurrentConfigVersion;
            }
            if (_ropConfigXml.SelectSingleNode("Config/LastHostUserMode") == null) {
                cfgNode.AppendChild(_ropConfigXml.CreateElement("LastHostUserMode")).InnerXml = "";
            }
			if (_ropConfigXml.SelectSingleNode("Config/UseOpenQuickBooksFile") == null) {
			    cfgNode.AppendChild(_ropConfigXml.CreateElement("UseOpenQuickBooksFile")).InnerXml = "true";
			}
		}

		private void InitializeConfig() {

		    // Declares XML 1.0 with no encoding or standalone attribute.
		    _ropConfigXml.AppendChild(_ropConfigXml.CreateXmlDeclaration("1.0", null, null));
			XmlElement cfgNode = _ropConfigXml.CreateElement("Config");
			_ropConfigXml.AppendChild(cfgNode);

			cfgNode.AppendChild(_ropConfigXml.CreateElement("ApiKey"));
			cfgNode.AppendChild(_ropConfigXml.CreateElement("QBFile"));
			cfgNode.AppendChild(_ropConfigXml.CreateElement("Email"));
			cfgNode.AppendChild(_ropConfigXml.CreateElement("LastRun"));
			cfgNode.AppendChild(_ropConfigXml.CreateElement("LastJobCheck"));
            cfgNode.AppendChild(_ropConfigXml.CreateElement("RunEveryInMinutes")).InnerXml = "10";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("ConnectionVerified")).InnerXml = "false";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LastSyncStatus")).InnerXml = SyncStatus.None;
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LastJobId")).InnerXml = "0";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalSyncRequestPath")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalSyncResponsePath")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("ResponseSplitCSV")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("ResponseChunkSize")).InnerXml = "10";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LocalPreferenceResponsePath")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("PreferenceSplitCSV")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("ConfigVersion")).InnerXml = CurrentConfigVersion;
            cfgNode.AppendChild(_ropConfigXml.CreateElement("LastHostUserMode")).InnerXml = "";
            cfgNode.AppendChild(_ropConfigXml.CreateElement("UseOpenQuickBooksFile")).InnerXml = "true";
		}

		internal string LastHostUserMode {
			get { return _ropConfigXml.SelectSingleNode("Config/LastHostUserMode").InnerXml; }
			// Setting InnerXml parses the value as markup, so text with a bare & or < throws
			// XmlException; the path and file properties below use InnerText, which escapes such
			// characters.
			set { _ropConfigXml.SelectSingleNode("Config/LastHostUserMode").InnerXml = value; }
		}

		internal string PreferenceSplitCSV {
			get { return _ropConfigXml.SelectSingleNode("Config/PreferenceSplitCSV").InnerXml; }
			set { _ropConfigXml.SelectSingleNode("Config/PreferenceSplitCSV").InnerXml = value; }
		}

		/// <summary>
		/// This is the only accessor that tolerates a missing element, returning "" instead.
		/// </summary>
		internal string ConfigVersion {
			get {
				if (_ropConfigXml.SelectSingleNode("Config/ConfigVersion") != null) {
					return _ropConfigXml.SelectSingleNode("Config/ConfigVersion").InnerXml;
				}
                return "";
			}
		}

		internal string LocalPreferenceResponsePath {
			get { return _ropConfigXml.SelectSingleNode("Config/LocalPreferenceResponsePath").InnerXml; }
			set { _ropConfigXml.SelectSingleNode("Config/LocalPreferenceResponsePath").InnerXml = value; }
		}

		internal int ResponseChunkSize {
			// int.Parse throws FormatException if the stored text is empty or not a whole number.
			get { return int.Parse(_ropConfigXml.SelectSingleNode("Config/ResponseChunkSize").InnerXml); }
			set { _ropConfigXml.SelectSingleNode("Config/ResponseChunkSize").InnerXml = value.ToString(); }
		}

		internal string ResponseSplitCSV {
			get { return _ropConfigXml.SelectSingleNode("Config/ResponseSplitCSV").InnerXml; }
			set { _ropConfigXml.SelectSingleNode("Config/ResponseSplitCSV").InnerXml = value; }
		}

		internal string LocalSyncResponsePath {
			// InnerText returns unescaped text, so a stored "a&amp;b" reads back as "a&b".
			get { return _ropConfigXml.SelectSingleNode("Config/LocalSyncResponsePath").InnerText; }
			set { _ropConfigXml.SelectSingleNode("Config/LocalSyncResponsePath").InnerText = value; }
		}

		internal string LocalSyncRequestPath {
			get { return _ropConfigXml.SelectSingleNode("Config/LocalSyncRequestPath").InnerText; }
			set { _ropConfigXml.SelectSingleNode("Config/LocalSyncRequestPath").InnerText = value; }
		}

		internal int LastJobId {
			get {
				var currentJobId = 0;
				// When TryParse fails it leaves 0, so empty or non-numeric text reads as job id 0.
				int.TryParse(_ropConfigXml.SelectSingleNode("Config/LastJobId").InnerXml, out currentJobId);
				return currentJobId;
			}
			set { _ropConfigXml.SelectSingleNode("Config/LastJobId").InnerXml = value.ToString(); }
		}

		internal string LastSyncStatus {

			get {
				return _ropConfigXml.SelectSingleNode("Config/LastSyncStatus").InnerXml;
			}
			set { _ropConfigXml.SelectSingleNode("Config/LastSyncStatus").InnerXml = value; }
		}

		internal bool IsConnectionVerified {
			// bool.Parse ignores case, so the setter's "True"/"False" and the default "false" both
			// read back; empty text throws FormatException.
			get { return bool.Parse(_ropConfigXml.SelectSingleNode("Config/ConnectionVerified").InnerXml); }
			set { _ropConfigXml.SelectSingleNode("Config/ConnectionVerified").InnerXml = value.ToString(); }
		}

		internal int RunFrequencyMinutes {
			get { return int.Parse(_ropConfigXml.SelectSingleNode("Config/RunEveryInMinutes").InnerXml); }
			set { _ropConfigXml.SelectSingleNode("Config/RunEveryInMinutes").InnerXml = value.ToString(); }
		}

		internal string ApiKey {
			get { return _ropConfigXml.SelectSingleNode("Config/ApiKey").InnerXml; }
			set { _ropConfigXml.SelectSingleNode("Config/ApiKey").InnerXml = value; }
		}

		internal string QBFile {
			get { return _ropConfigXml.SelectSingleNode("Config/QBFile").InnerText; }
			set { _ropConfigXml.SelectSingleNode("Config/QBFile").InnerText = value; }
		}

		internal bool UseOpenQuickBooksFile {
			// Only the exact text "false" reads as false; "", "False" or any other text reads as
			// true. The setter lowercases, so it stores "true" or "false".
			get { return (_ropConfigXml.SelectSingleNode("Config/UseOpenQuickBooksFile").InnerXml == "false") ? false : true; }
			set { _ropConfigXml.SelectSingleNode("Config/UseOpenQuickBooksFile").InnerXml = value.ToString().ToLower(); }
		}

		internal string Email {
			get { return _ropConfigXml.SelectSingleNode("Config/Email").InnerXml; }
			set { _ropConfigXml.SelectSingleNode("Config/Email").InnerXml = value; }
		}

		internal DateTime LastRun {
			// Empty text means no run has happened yet and gives DateTime.MinValue; the setter
			// stores the round-trip "o" format, which DateTime.Parse reads back.
			get { return (_ropConfigXml.SelectSingleNode("Config/LastRun").InnerXml.Length == 0) ? DateTime.MinValue : DateTime.Parse(_ropConfigXml.SelectSingleNode("Config/LastRun").InnerXml); }
			set { _ropConfigXml.SelectSingleNode("Config/LastRun").InnerXml = value.ToString("o"); }
		}

		internal DateTime LastJobCheck {
			// An empty value gives DateTime.MinValue, so IsTimeToCheckForJob returns true on the
			// first check.
			get { return (_ropConfigXml.SelectSingleNode("Config/LastJobCheck").InnerXml.Length == 0) ? DateTime.MinValue : DateTime.Parse(_ropConfigXml.SelectSingleNode("Config/LastJobCheck").InnerXml); }
			set { _ropConfigXml.SelectSingleNode("Config/LastJobCheck").InnerXml = value.ToString("o"); }
		}

		/// <summary>
		/// Writes the whole in-memory document, overwriting the file.
		/// </summary>
		internal void Save() {
			var filename = Common.ConfigPath + CONNECTORCONFIG;
			_ropConfigXml.Save(filename);
		}

		/// <summary>
		/// True once LastJobCheck plus RunFrequencyMinutes lies strictly before now. For example,
		/// with a last check at 12:00 and 10 minutes, this is false at exactly 12:10 and true at
		/// 12:10:01.
		/// </summary>
		internal bool IsTimeToCheckForJob {
			get {
				DateTime lastCheck = LastJobCheck;
				int runOffset = RunFrequencyMinutes;

				// time of last check
				if (lastCheck.AddMinutes(runOffset) < DateTime.Now) { return true; }

				return false;
			}
		}

		/// <summary>
		/// Rounds the minutes left up. For example, 4.2 minutes left gives 5 and 0.1 gives 1, while
		/// being overdue by 2.5 minutes gives -2, since Math.Ceiling(-2.5) is -2.
		/// </summary>
		internal int RemainingCheckTime {
			get {
				TimeSpan remainingTime = LastJobCheck.AddMinutes(RunFrequencyMinutes) - DateTime.Now;
				return (int) Math.Ceiling(remainingTime.TotalMinutes);
			}
		}

		// the input string could be "null", in that case we have to provide a non-Null return value
		private string CleanTextForXml(string szXML) {
			if (szXML == null) { szXML = ""; } else {
				szXML = szXML.Replace("&", "&amp;");
				szXML = szXML.Replace("'", "&apos;");
				szXML = szXML.Replace(">", "&gt;");
				szXML = szXML.Replace("<", "&lt;");
				szXML = szXML.Replace("\"", "&quot;");
				szXML = szXML.Replace((char) 01, ' ');
				szXML = szXML.Replace('\0', ' ');
			}

			return szXML;
		}
	}
}
