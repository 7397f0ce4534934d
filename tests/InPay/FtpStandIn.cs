using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Tests.InPay {
	// Test helper: a small FTP server on 127.0.0.1 (a free port) for Check21's upload. One login (user/password),
	// files kept in memory by path, active (PORT) and passive (PASV) data connections, and AUTH TLS / PROT P when it is
	// given a certificate. It records the commands it got.
	public sealed class FtpStandIn : IDisposable {
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread thread;
		private readonly X509Certificate2 certificate;
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public readonly List<string> Commands = new List<string>();
		public const string User = "check21", Password = "s3cret";

		public FtpStandIn(X509Certificate2 certificate = null) {
			this.certificate = certificate;
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true };
			thread.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		private void Serve() {
			try {
				for (;;) {
					using (TcpClient client = listener.AcceptTcpClient()) {
						try { Session(client); } catch (IOException) { } catch (SocketException) { } catch (ObjectDisposedException) { }
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		private void Session(TcpClient client) {
			Stream control = client.GetStream();
			StreamReader reader = new StreamReader(control, Encoding.ASCII);
			Action<string> reply = text => { byte[] bytes = Encoding.ASCII.GetBytes(text + "\r\n"); control.Write(bytes, 0, bytes.Length); control.Flush(); };
			reply("220 stand-in ready");
			string dir = "/", user = null;
			bool loggedIn = false, protect = false;
			TcpListener passive = null;
			IPEndPoint active = null;
			Func<Stream> openData = () => {
				TcpClient data;
				if (passive != null) { data = passive.AcceptTcpClient(); passive.Stop(); passive = null; }
				else { data = new TcpClient(); data.Connect(active); }
				if (!protect) return data.GetStream();
				SslStream ssl = new SslStream(data.GetStream());
				ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false);
				return ssl;
			};
			for (;;) {
				string line = reader.ReadLine();
				if (line == null) return;
				int space = line.IndexOf(' ');
				string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
				string argument = space < 0 ? "" : line.Substring(space + 1);
				lock (Commands) Commands.Add(verb == "PASS" ? "PASS ****" : line);
				string path = argument.StartsWith("/") ? argument : dir.TrimEnd('/') + "/" + argument;
				if (!loggedIn && verb != "USER" && verb != "PASS" && verb != "AUTH" && verb != "QUIT") { reply("530 Please log in."); continue; }
				switch (verb) {
					case "AUTH":
						if (certificate == null) { reply("502 TLS not available."); break; }
						reply("234 Proceed with negotiation.");
						SslStream secure = new SslStream(control);
						secure.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false);
						control = secure;
						reader = new StreamReader(control, Encoding.ASCII);
						break;
					case "USER": user = argument; reply("331 Password required."); break;
					case "PASS":
						loggedIn = user == User && argument == Password;
						reply(loggedIn ? "230 Logged in." : "530 Login incorrect.");
						break;
					case "PBSZ": reply("200 PBSZ=0"); break;
					case "PROT": protect = argument == "P"; reply("200 Protection level set."); break;
					case "TYPE": case "MODE": reply("200 OK."); break;
					case "CWD": dir = path; reply("250 Directory changed."); break;
					case "PWD": reply("257 \"" + dir + "\""); break;
					case "PASV":
						passive = new TcpListener(IPAddress.Loopback, 0);
						passive.Start();
						int port = ((IPEndPoint)passive.LocalEndpoint).Port;
						reply("227 Entering Passive Mode (127,0,0,1," + (port / 256) + "," + (port % 256) + ")");
						break;
					case "PORT":
						string[] parts = argument.Split(',');
						active = new IPEndPoint(IPAddress.Parse(string.Join(".", parts, 0, 4)), int.Parse(parts[4]) * 256 + int.Parse(parts[5]));
						reply("200 PORT command successful.");
						break;
					case "NLST": case "LIST":
						reply("150 Opening data connection.");
						using (Stream data = openData()) {
							StringBuilder names = new StringBuilder();
							lock (Files) foreach (string name in Files.Keys) if (name == path || name.StartsWith(path.TrimEnd('/') + "/")) names.Append(name.Substring(name.LastIndexOf('/') + 1)).Append("\r\n");
							byte[] bytes = Encoding.ASCII.GetBytes(names.ToString());
							data.Write(bytes, 0, bytes.Length);
						}
						reply("226 Transfer complete.");
						break;
					case "STOR":
						reply("150 Ready to receive.");
						using (Stream data = openData())
						using (MemoryStream content = new MemoryStream()) {
							data.CopyTo(content);
							lock (Files) Files[path] = content.ToArray();
						}
						reply("226 Transfer complete.");
						break;
					case "RETR":
						byte[] file;
						lock (Files) Files.TryGetValue(path, out file);
						if (file == null) { reply("550 No such file."); break; }
						reply("150 Sending.");
						using (Stream data = openData()) data.Write(file, 0, file.Length);
						reply("226 Transfer complete.");
						break;
					case "QUIT": reply("221 Bye."); return;
					default: reply("502 Command not implemented."); break;
				}
			}
		}

		public void Dispose() {
			listener.Stop();
			thread.Join(2000);
		}
	}
}
