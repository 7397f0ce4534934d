// Stand-in for an SMTP server (the host/port EmailSender reads from EmailSetting): accepts mail on 127.0.0.1:<port>
// (EHLO/HELO, AUTH LOGIN/PLAIN accepted, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT; no TLS) and stores each message
// as <n>.eml in a folder, with its envelope in the X-Envelope-From / X-Envelope-To lines first, so a sent e-mail can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Services
{
    public class SmtpStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private int _count;

        public SmtpStandIn(int port, string folder)
        {
            Port = port;
            Folder = folder;
            Directory.CreateDirectory(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; private set; }
        public string Folder { get; private set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                    Task.Run(() => { using (client) try { Session(client.GetStream()); } catch (IOException) { } });
                }
            });
        }

        public void Dispose() { _listener.Stop(); }

        private void Session(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 127.0.0.1 SMTP stand-in ready");
            string from = null;
            var to = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO": writer.WriteLine("250-127.0.0.1"); writer.WriteLine("250-AUTH LOGIN PLAIN"); writer.WriteLine("250 8BITMIME"); break;
                    case "HELO": writer.WriteLine("250 127.0.0.1"); break;
                    case "AUTH":
                        if (line.ToUpperInvariant().StartsWith("AUTH LOGIN") && line.Trim().Length == 10)
                        {
                            writer.WriteLine("334 VXNlcm5hbWU6"); reader.ReadLine();
                            writer.WriteLine("334 UGFzc3dvcmQ6"); reader.ReadLine();
                        }
                        else if (line.ToUpperInvariant().StartsWith("AUTH LOGIN")) { writer.WriteLine("334 UGFzc3dvcmQ6"); reader.ReadLine(); }
                        writer.WriteLine("235 2.7.0 Authentication successful");
                        break;
                    case "MAIL": from = Address(line); to.Clear(); writer.WriteLine("250 2.1.0 OK"); break;
                    case "RCPT":
                        if (from == null) { writer.WriteLine("503 5.5.1 MAIL first"); break; }
                        to.Add(Address(line)); writer.WriteLine("250 2.1.5 OK"); break;
                    case "DATA":
                        if (to.Count == 0) { writer.WriteLine("554 5.5.1 No valid recipients"); break; }
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        int n = Interlocked.Increment(ref _count);
                        while (File.Exists(Path.Combine(Folder, n.ToString("D4") + ".eml"))) n = Interlocked.Increment(ref _count); // kept from an earlier run
                        string eml = Path.Combine(Folder, n.ToString("D4") + ".eml");   // written whole, then named .eml: a reader never finds it half written
                        File.WriteAllText(eml + ".part", "X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n" + data, Encoding.ASCII);
                        File.Move(eml + ".part", eml);
                        from = null; to.Clear();
                        writer.WriteLine("250 2.0.0 OK queued as " + n);
                        break;
                    case "RSET": from = null; to.Clear(); writer.WriteLine("250 2.0.0 OK"); break;
                    case "NOOP": writer.WriteLine("250 2.0.0 OK"); break;
                    case "QUIT": writer.WriteLine("221 2.0.0 Bye"); return;
                    default: writer.WriteLine("502 5.5.2 Command not recognized"); break;
                }
            }
        }

        private static string Address(string line)
        {
            int a = line.IndexOf('<'), b = line.IndexOf('>');
            return a >= 0 && b > a ? line.Substring(a + 1, b - a - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
