using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace ZALVARIA
{
    // The connector's window: the Config values, the log, and the sync. A sync runs the qbXML requests (the file at
    // LocalSyncRequestPath, else the default lists and documents, changed since LastRun) through QBDWrapper, pages
    // the queries named in ResponseSplitCSV (all when empty) by ResponseChunkSize into ResponseChunks/, zips them and
    // hands the zip to OTServices (which reads it and sends nothing). A timer starts it every RunEveryInMinutes.
    internal class frmMain : Form
    {
        private static readonly string[] DefaultRequests = { "CustomerQueryRq", "ItemQueryRq", "VendorQueryRq", "SalesOrderQueryRq", "InvoiceQueryRq" };
        private static readonly string[] ListRequests = { "CustomerQueryRq", "ItemQueryRq", "VendorQueryRq" };

        private readonly Logger _logger;
        private TextBox txtApiKey, txtEmail, txtQBFile, txtLog;
        private NumericUpDown numRunEvery;
        private CheckBox chkUseOpenFile;
        private Label lblStatus;
        private System.Windows.Forms.Timer tmrJobCheck;
        private bool _quitQueued;

        internal bool IsRunning { get; private set; }

        public frmMain()
        {
            _logger = new Logger(Common.ConfigPath);
            InitializeComponent();
            LoadConfig();
            FormClosing += frmMain_Closing;
            tmrJobCheck.Start();
        }

        private void InitializeComponent()
        {
            Text = "Order Time Connector";
            Icon = Properties.Resources.favicon_ot;
            ClientSize = new Size(560, 420);
            StartPosition = FormStartPosition.CenterScreen;

            txtApiKey = AddField("API key", 12);
            txtEmail = AddField("E-mail", 40);
            txtQBFile = AddField("QuickBooks file", 68);
            txtQBFile.Width = 300;
            AddButton("Browse...", 430, 66, 110, btnBrowse_Click);
            chkUseOpenFile = new CheckBox { Text = "Use the company file open in QuickBooks", Location = new Point(120, 94), Width = 300 };
            Controls.Add(chkUseOpenFile);
            Controls.Add(new Label { Text = "Run every (min)", Location = new Point(12, 124), Width = 105 });
            numRunEvery = new NumericUpDown { Location = new Point(120, 122), Width = 60, Minimum = 1, Maximum = 1440 };
            Controls.Add(numRunEvery);

            AddButton("Save", 120, 154, 100, btnSave_Click);
            AddButton("Verify connection", 226, 154, 140, btnVerify_Click);
            AddButton("Sync now", 372, 154, 100, btnSync_Click);
            lblStatus = new Label { Location = new Point(12, 188), Width = 530 };
            Controls.Add(lblStatus);

            txtLog = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                Location = new Point(12, 212), Size = new Size(536, 196),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            Controls.Add(txtLog);

            tmrJobCheck = new System.Windows.Forms.Timer { Interval = 60 * 1000 };
            tmrJobCheck.Tick += tmrJobCheck_Tick;
        }

        private TextBox AddField(string label, int top)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), Width = 105 });
            var box = new TextBox { Location = new Point(120, top), Width = 420 };
            Controls.Add(box);
            return box;
        }

        private void AddButton(string text, int left, int top, int width, EventHandler click)
        {
            var button = new Button { Text = text, Location = new Point(left, top), Width = width };
            button.Click += click;
            Controls.Add(button);
        }

        private void LoadConfig()
        {
            Config cfg = Common.QBConfig;
            txtApiKey.Text = cfg.ApiKey;
            txtEmail.Text = cfg.Email;
            txtQBFile.Text = cfg.QBFile;
            chkUseOpenFile.Checked = cfg.UseOpenQuickBooksFile;
            numRunEvery.Value = Math.Max(1, Math.Min(1440, cfg.RunFrequencyMinutes));
            if (_logger.IsLogFileAvailable())
                txtLog.Text = File.ReadAllText(_logger.GetLogFilePath());
            ShowStatus();
        }

        private void SaveConfig()
        {
            Config cfg = Common.QBConfig;
            cfg.ApiKey = txtApiKey.Text.Trim();
            cfg.Email = txtEmail.Text.Trim();
            cfg.QBFile = txtQBFile.Text.Trim();
            cfg.UseOpenQuickBooksFile = chkUseOpenFile.Checked;
            cfg.RunFrequencyMinutes = (int)numRunEvery.Value;
            cfg.Save();
        }

        private void ShowStatus()
        {
            Config cfg = Common.QBConfig;
            string lastRun = cfg.LastRun == DateTime.MinValue ? "never" : cfg.LastRun.ToString("g");
            lblStatus.Text = IsRunning ? "Sync running..." : string.Format("Last sync: {0} ({1}); connection {2}verified; next check in {3} min",
                lastRun, cfg.LastSyncStatus, cfg.IsConnectionVerified ? "" : "not ", Math.Max(0, cfg.RemainingCheckTime));
        }

        private void Log(string message)
        {
            _logger.LogLine(message);
            string line = string.Format("[{0}] \t {1}{2}", DateTime.UtcNow, message, Environment.NewLine);
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate { txtLog.AppendText(line); });
            else
                txtLog.AppendText(line);
        }

        // the tray menu's Clear Log: LogFile.txt and the window's log emptied
        internal void ClearLog()
        {
            _logger.ClearLog();
            txtLog.Clear();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "QuickBooks company files (*.qbw)|*.qbw|All files (*.*)|*.*", FileName = txtQBFile.Text })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtQBFile.Text = dlg.FileName;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveConfig();
            Log("Settings saved");
            ShowStatus();
        }

        private void btnVerify_Click(object sender, EventArgs e)
        {
            SaveConfig();
            Config cfg = Common.QBConfig;
            try
            {
                Guid apiKey = new Guid(cfg.ApiKey);
                if (!new OTServices().InitializeConnection(apiKey, cfg.QBFile))
                    throw new Exception("Order Time refused the API key.");
                var qb = new QBDWrapper(cfg.QBFile);
                qb.OpenCompany();
                qb.CloseCompany();
                cfg.IsConnectionVerified = true;
                Log("Connection verified: " + cfg.QBFile + ", qbXML " + qb.SDKVersion);
            }
            catch (Exception ex)
            {
                cfg.IsConnectionVerified = false;
                Log("Connection failed: " + ex.Message);
            }
            cfg.Save();
            ShowStatus();
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            SaveConfig();
            StartSync();
        }

        private void tmrJobCheck_Tick(object sender, EventArgs e)
        {
            Config cfg = Common.QBConfig;
            if (!IsRunning && cfg.ApiKey.Length > 0 && cfg.IsTimeToCheckForJob)
                StartSync();
            ShowStatus();
        }

        private void StartSync()
        {
            if (IsRunning)
                return;
            IsRunning = true;
            ShowStatus();
            var worker = new Thread(() =>
            {
                Sync();
                BeginInvoke((MethodInvoker)SyncEnded);
            });
            worker.SetApartmentState(ApartmentState.STA); // the QuickBooks request processor is a COM object
            worker.IsBackground = true;
            worker.Start();
        }

        private void SyncEnded()
        {
            IsRunning = false;
            ShowStatus();
            if (_quitQueued)
            {
                frmMain_Closing(null, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
                Application.Exit();
            }
        }

        private void Sync()
        {
            Config cfg = Common.QBConfig;
            string status = SyncStatus.Failed;
            DateTime started = DateTime.Now;
            Log("Sync started");
            try
            {
                Guid apiKey = new Guid(cfg.ApiKey);
                var ot = new OTServices();
                if (!ot.InitializeConnection(apiKey, cfg.QBFile))
                    throw new Exception("Order Time refused the API key.");

                var qb = new QBDWrapper(cfg.QBFile);
                qb.OpenCompany();
                try
                {
                    Directory.CreateDirectory(Common.ResponseChunkFolder);
                    foreach (string old in Directory.GetFiles(Common.ResponseChunkFolder))
                        File.Delete(old);

                    int chunk = 0;
                    foreach (XmlElement rq in Requests(cfg))
                    {
                        foreach (XmlDocument page in qb.ProcessQueryRq(rq.OwnerDocument.DocumentElement))
                        {
                            chunk++;
                            page.Save(Path.Combine(Common.ResponseChunkFolder, string.Format("{0:D4}_{1}.xml", chunk, rq.Name.Replace("Rq", "Rs"))));
                        }
                        Log(rq.Name + " done");
                    }

                    string zip = string.IsNullOrEmpty(cfg.LocalSyncResponsePath) ? Path.Combine(Common.ConfigPath, "SyncResponse.zip") : cfg.LocalSyncResponsePath;
                    File.Delete(zip);
                    ZipFile.CreateFromDirectory(Common.ResponseChunkFolder, zip);
                    ot.UploadZipFile(apiKey, zip);
                    Log(string.Format("{0} response chunk(s) zipped to {1}; not uploaded: OTServices names no Order Time service to send it to", chunk, zip));
                }
                finally
                {
                    qb.CloseCompany();
                }
                cfg.IsConnectionVerified = true;
                cfg.LastRun = started;
                status = SyncStatus.Success;
            }
            catch (Exception ex)
            {
                Log("Sync failed: " + ex.Message);
            }
            cfg.LastSyncStatus = status;
            cfg.LastJobCheck = DateTime.Now;
            cfg.Save();
            Log("Sync ended: " + status);
        }

        // Each request in a QBXML/QBXMLMsgsRq document of its own, as QBDWrapper.ProcessQueryRq takes it.
        private static XmlElement[] Requests(Config cfg)
        {
            string[] names = DefaultRequests;
            XmlDocument source = null;
            if (!string.IsNullOrEmpty(cfg.LocalSyncRequestPath) && File.Exists(cfg.LocalSyncRequestPath))
            {
                source = new XmlDocument();
                source.Load(cfg.LocalSyncRequestPath);
                names = source.SelectNodes("/QBXML/QBXMLMsgsRq/*").Cast<XmlElement>().Select(n => n.Name).ToArray();
            }
            string[] split = cfg.ResponseSplitCSV.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

            return names.Select((name, i) =>
            {
                var doc = new XmlDocument();
                XmlElement msgs = (XmlElement)doc.AppendChild(doc.CreateElement("QBXML")).AppendChild(doc.CreateElement("QBXMLMsgsRq"));
                msgs.SetAttribute("onError", "stopOnError");
                XmlElement rq;
                if (source != null)
                    rq = (XmlElement)msgs.AppendChild(doc.ImportNode(source.SelectNodes("/QBXML/QBXMLMsgsRq/*")[i], true));
                else
                {
                    rq = (XmlElement)msgs.AppendChild(doc.CreateElement(name));
                    if (cfg.LastRun != DateTime.MinValue)
                    {
                        XmlElement from = doc.CreateElement("FromModifiedDate");
                        from.InnerText = cfg.LastRun.ToString("yyyy-MM-ddTHH:mm:ss");
                        if (ListRequests.Contains(name))
                            rq.AppendChild(from);
                        else
                            rq.AppendChild(doc.CreateElement("ModifiedDateRangeFilter")).AppendChild(from);
                    }
                }
                if (name.EndsWith("QueryRq") && (split.Length == 0 || split.Contains(name)) && rq.GetAttribute("iterator").Length == 0)
                {
                    rq.SetAttribute("iterator", "Start");
                    if (rq["MaxReturned"] == null)
                        rq.PrependChild(doc.CreateElement("MaxReturned")).InnerText = cfg.ResponseChunkSize.ToString();
                }
                return rq;
            }).ToArray();
        }

        internal void QueueQuit()
        {
            _quitQueued = true;
            Log("Exit requested: the program closes when the running sync ends");
            if (!IsRunning)
                SyncEnded();
        }

        internal void frmMain_Closing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // closing the window leaves the connector running in the tray
                e.Cancel = true;
                Hide();
                return;
            }
            tmrJobCheck.Stop();
            Common.QBConfig.Save();
        }
    }
}
