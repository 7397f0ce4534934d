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
	// files kept in memory by path, active (PORT) and passive (PASV, EPSV) data connections, and AUTH TLS / PROT P when it is
	// given a certificate (on the data connections the second one, when it is given two). It records the commands it got.
	// With PassiveUnanswered, the port PASV names has its one-place queue filled (by a connection never accepted), so a
	// connection to it is never answered.
	public sealed class FtpStandIn : IDisposable {
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread thread;
		private readonly X509Certificate2 certificate;
		private readonly X509Certificate2 dataCertificate;
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public readonly List<string> Commands = new List<string>();
		public const string User = "check21", Password = "s3cret";
		public bool PassiveUnanswered;
		private TcpClient queued;

		public FtpStandIn(X509Certificate2 certificate = null, X509Certificate2 dataCertificate = null) {
			this.certificate = certificate;
			this.dataCertificate = dataCertificate ?? certificate;
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true };
			thread.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		// a self-signed certificate for CN=127.0.0.1 (made for these tests with openssl, valid to 2126), PKCS#12, password "standin"
		public static X509Certificate2 TestCertificate() {
			return new X509Certificate2(Convert.FromBase64String(
			"MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEM"
			+ "AQMwDgQI51GoTldvzokCAggAgIIDaG9Yvz4goyHP+or1WGI8Z6ZFX4bG3P75ocN0OYVOhEChyNj452KgC+p2A8iOuZdE3KPGlNN1D2jWKOleMoUQx6y4"
			+ "emQ6ggfR/GYgSUeQUGO0cGZpJ94UShaJ9ksRUeyHO9bh6ncwXGmyx0IRN+AW8C/W/pCtJDh1C8k33yx4dOqPPBL3xPdKaL9PdTe+d2xIT2vHo29O09yJ"
			+ "3trdRsQnhpqLspQPfKVREKqNbfz2osjDTagDOSBpXyG2WmUWrNF+fr+mcYu066I8US3oJEJhZ5nTaZKsacmqOxK56FUIbLypB1Y68VZ83BbeIRZEvJYY"
			+ "aHokCG4Jg2P6MyEfaHdxpVy5XJWaiC4WV4xEyUnQdyuaD1mxtXfJp21lHmRbpg/WoG/CGodVC1l/wJQ4/tPnNvX8BOoC4t7GRUgp22Bf3W95VvgjsRBz"
			+ "AYajlkSBOe/YoY2ePoRfc4fNACYXGT7jF2UzmmTyjj3+wZvgOh0/4SjofqaDDB/ynSs4+dqZ9HgXWl7Mp9Srm2WNc5N4PZ5FzghYtEJT/qjGJP6BR2n1"
			+ "5hJKxuRQ9fTmROa5mMXeDPdoh91XbsYmISobZqbbl3K01qLej9j7cR67JnoA7dak/3Rkl+5xz17KyuzNlrKjfpPhSKq1S73Y12B9ShG96k4ZIO9Sr8ER"
			+ "+HEu9uZAJSJzw8K8u35X67UPC3mPfL9hNuXiXoU41bloDHbJfSwyNXgEXIV42OnPZEWr/F/ZxOEMPFdeaQgSQcXwXBmW7jXd3mJxaecRALilfG993Rb9"
			+ "+8yZkCi97ZtXh8qeyQTvx9u9TqjeeQqo98s4G9CSC5v2v5+3VigWmmYMPeCPUJm2XPAKtlxYDeStUvIcpnFuu5BQXLBuicNqHGqgwvoXgFXnpuwh4p9k"
			+ "TmFhiK/70x9lIlAnf3huKNvXKb6T/aavzGS66vd7+4zP3pslAz6dSdh91u/jyHaCjm6+aB+t+o4vd73qSqOkTBvgbJaL2Aakll5xNMCe7uqDcUrGexGa"
			+ "nUHofIUQ9KJNF5+ISS2MmrVLVCIl3oaUNl8XQJOUoxq0kkgaF08V157Fo2eDD6P0ofOwvd9/zZX7HPjZ1mebdl2vv+7jWy4408uefc25GbW/yOHFg7p/"
			+ "JkoNX6uUOeOOL2Ou4oOi9E/kVp304BWeMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0B"
			+ "DAEDMA4ECFNIG8uzW11TAgIIAASCBMgVn08Fevg06D1ZsCwuvQ4VfwO/JUwfU/bc46HHRu+fkPyKbpr5hPYqG8NbX3XZB9rio6iRtT+JOlgn/Wl8b9g3"
			+ "il3nDVJFnELA5kjz7AmkUWPhKrWry/nBxxBla51EpQ9tik/60rp/jrMehePyZnlWgTovJt34N8L8lGubirfIIJkYElFIyzMHrLUTkRjxP/TR+mX/a5AH"
			+ "JdqaoISMdKd9c+yvf3SPD4kkdVkLmI0bKw0k4l72anyDesE0L+3jYx5Iw/6OQauupJm3tbquZdmqJh/ceNYArcfneICQh+B7I3fzfgPfaKDy8ulgB9ZO"
			+ "R3hIASZkXFfbm7NOKd2Aa8LhKpVydr+QGFDiyIbQQxbv7KzNKF+6l5rVm2aYlQi8qp3S7ayM6LibK/BeYRxWLGbmUAYGvOZstybpNiWkY9syqJyiwuz+"
			+ "kJGYihSSzDBnTI0q+EI8SQUjP8HejDCt7AorYRitAquD3YTleo4m+7HMr0YqaEzy8i4FeXRmLAbjlP2ik0SztNNYED9V8rNgx5CgiC73pDYE8u3uTQR9"
			+ "uRePItB93KVkWhdexQ6+Zab1Q9BHUIJ5j1OS3a0S08KxnFXkML1Y23fVRt14o1jQI0Fd7YtFDNAcF8zffNo4B1kKpAO7h2Atq61Fsa5DjTB+K6oZTZZt"
			+ "OlpFVJ07/fXX3tI29SjHyA7xv1wbNFx+DC3cT+7AIXYCX3zagyHXmnj3L+Mcy5DIU4BU+E4ZPXfCIWdLKUxI447WkNiXwZh6cyd2fc8uhlbOMgobwTxO"
			+ "gU+6qmC27v0ddSd6aWyHtrBifyLtUaA8r/UARFUjIMbDflzIOlbJ4CjCVfsdZavI1uSFWMZlfCBddEzSGgZkIZyLLP11gDEiPJRwYKNNx35VC4o9YWu6"
			+ "Te+oBNnN7bqh7gJEDRoxI57xGiReKGZ6RwmfOhrwp527D9/n/ydZwPJA7fvNlA7N+zMbeNt6G5ViPoF9iLjn6/lnE+G7Je1umm9bO7jXtUR7KL4B+/gU"
			+ "Dwn9J/82ad3hfH5oBCe6d98XFsUmklZhzrohBNpqUonisPT6I7Gzb4Q18sxtGk7rUwsCsxKfOtzkwcFEyPXVEsMeCIkOZOTPAt4zI7TdVQpqcdDZ8nzS"
			+ "QAp27msJxqoR6sObh8xPpObQBr+6acRcLhXYqp1Y9RrtmM6C00TDXpBGdthSx/xfylh1Il6dr3raYsQJqeGAJ1XUpLAuloaQnQPRjAQ+J5bjD53Wkgvn"
			+ "30wxh5uZpzD6TCiflRuy15aDEkvbEX5kJXuBfGqKkiF/G3n3WWcsz1sjOFeh8wXMyJxmwwe5P/Ww6uy+kJa/atfAk5HmLSbrXQjIYvnyjDph3FqT9gwS"
			+ "Uhihzka3I9CJ1rtocARhyzY2uPQ0jg4OdmfIVHmXW5c5nNZ8i7kJx08Trv0kskvWeWf2CvMbhHB+mP4FMfEU1a5+gR9JcN9yqVYW/DGKEBBBs6+s963I"
			+ "03RZeNjBSgRdSABsz+1agI9FEQcV5o436fXUkG23LNc5IxONlv6TJRIpqzDECdALWLguEWKu2b8x/2IwLLU8vdbn+3hg+Btyr9D3XsG6NR2mRbwbR53Y"
			+ "agKCknkUql4IaVhyOkVe7DCAn4IAUyA296hQmd0xJTAjBgkqhkiG9w0BCRUxFgQUOkhmJtdgU3nl01DwzeJNGfc5ji0wMTAhMAkGBSsOAwIaBQAEFAG6"
			+ "2weO3uh1RafptUjzMGoZyYMLBAjxAoo3RD6WLgICCAA="), "standin");
		}

		// another self-signed certificate for CN=127.0.0.1 (made the same way), PKCS#12, password "standin"
		public static X509Certificate2 OtherCertificate() {
			return new X509Certificate2(Convert.FromBase64String(
			"MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMw"
			+ "DgQI4OWibao+M3cCAggAgIIDaMAbIKvTxoUXcp18SO8vaqLCePWICi/ImbOa8fFVHs7DsvX80pvvlIQ8j+RnLKUZtUlp8zW/4y9Xl4dOzfSiYyuoeoAX4m+C"
			+ "7M9yOPJiaRxkAiMebrJyomVrDdpHqEKkpqs8poDolB6djCvTWgTa886GzZgqBQ24XjDGxtJ/rd5//cE07sRg6izxrELeObYsOnyx+uhmDLiacZ7ksOzB46U+"
			+ "PoiD+xij0eAvkH2BYKZ0T+O+aqMKoaMnXRPe/M8LC1td/XiHd0xU7c2A9DqbOs2Wiv2VmbdwIywH21jx21jF0O8vSoy4ZoNtNlRdt9qipzeRZ90txjVk/grq"
			+ "wr4CnhIsNvjNkA8Oa9/qf0h+RbOWOEdPeYU9sqxOJbBii3VDMHHXSfhJJi6EpCYLWHcJXPO48gMLLrnn7Ctu9MsPSNJN/C5aGEs2RNI/3i3rqqdbDsrU3iGP"
			+ "12aMfBOKUPrmRPpqtjM8YJFkuQmMkQVWe4bfncpPPcsetvFAeKBb7dc47TW7rDjh7DH+pjPk5ZR1In/LOnLVVo57Fl9T5rP6ALFnQOn9NNq2PpLFOtxth4NF"
			+ "vhTApbjUwNfx8Z+ANw2WAWAXR+4UZy+Laz7BOpKdajc1ZBmgEKMRcq+x9+VMEP1RLed9luY128o1+ngT412j0FAkp7oxT8t2UC4Zws9YLDHJhqsIxDJW3DNX"
			+ "vZ0Tk8e4gIt9o4PaQU3V1BSpR0NtV/TJJWDUQin7vAUhOxESetuDaCOlSbIE1VdyrJ+U89p5dWFhW3+RpS0qOPEBWcEjn+Po/VbKK2RUCNoNPIj3dvJJa9EI"
			+ "sJa8mGP9vOBHcK2q0gdHDQnV+Y8IYu5G9HA9LmTadHkS1JOMPM40r2gbhNT+fuyKHJmjYszYRrVD020VY4lgz9QJMn5uqB2VHFW4A6jhErmCLLzRRC87e5LL"
			+ "/Xy+5B6s5MqYV1zxqeGN8u871jyeHDAO58femgcwFhlREcYg8Nb0yv8jTbNU+kF2YmetjD7bUL7nIIsdsLDfLmu5hTmGzdnJDRYBPVs2IWWLjPeuTVp/IR4Z"
			+ "7/GVQGVm96hatk7FC5UvT97DqyLFF76Zp+qWNJaC8yWplWUsBExREKM5oArkzLQKaC79RlaeAAa6LZHx/KowAArqFzvXkgK2hffJppJhw6vZMIIFQQYJKoZI"
			+ "hvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECC7YizFFeokCAgIIAASCBMjBfsLBgGoJZm8BZiwA"
			+ "eWxp/tIFxZSCMdYo8rD37cy9NTxZCPAwLhV9SoNrnXRpqMVZLtxKJCyXpZ1Are+LZZ9B8tJ6m7gQGJNZ3Wbe6ZfwfIe4e63t/5xtGljpIEVY061zrLgB0mf1"
			+ "0yFwFw5XqLyTVgFdxEA7Ukty4TjI1xLLU9UjNzc6jij+lBZqEngU0KwOvIM+igyipej2/4cz+2h7Os1dKMWs1jior33p7FA7zuLVN6fAHQcBZrmXbuPxEpB8"
			+ "TLo9R4cUyyu6YdTUgk58We9xOVmAzUU6ELv1p/KUa/SpRY04TYPiI0jmpleRCmplyd0sI8zYz6VLJw9w0/6K+dqtYEBnCwUClLq+ADQvjG05ksb/KvbiT9Ry"
			+ "4pwA1ikXzSmC4Hm0sdvfqmPByezKzxuj1iJEQGsCgPhpJ2ixPhTZe/cXh2DOd24NVKisOPZO8nKJQDD2NmQ6wLeO0nvlQKJRgg7c+GkMggPRvlRFCFhnPITt"
			+ "6PdaGn8DL78tsRbk+bFiKDqUiysljT7nBvWOEUVkb6+2hw5mFZedcVrL2aACGB2cDL3hf1hLbmDsbnDIlAUXRaudeBivkTsPLgFZOFe75hpZPI2z3URfLIv1"
			+ "rzpNU0NmFk7ngEXeKSt7RspgG2o9HRaJblFgkzzQevtLixRkEKAa1uZ/NuSZYerh/N+rNAHIMQ+HkoFkAyxiFWh7jO3cVarfexTxtXwcTJW9BhUX2t/TOUBv"
			+ "vZ9QlJhDpwd4mdzOx2DKvE7L0i2UJDbaulhFmTWpHfDF6PYsNAhuzS0ZjhqC2zPT/+tO2UBfQ6cn4UrFzauJrKDu4lsTTaUg+Es7gEnDseNffv1dgizajzs3"
			+ "AfQFWO1UgdLv1UT+Jk87HMggH0zcHQdyvEv/Z2phG7hAclkfqeJ4EZCC04SfLj3DDBwaf0J6vwjsXPTHr3FaT4oBlb9MB9kC6VgwPhEK88viSyndf4IDyxTS"
			+ "QU0LQEWbtDv9Ptw4eNBjI9j9LZP/t2SVNLLF4Rq3exquvuCj0d/RAbX2j9dKQ9hQCQBdxsLYin1Mq93moVgDWN1bDQnyo+/XJ4zmRcfD5/QfjX2vNAUwEZjq"
			+ "RTZz18vVFa9sxe6/SByRoCbFLelV1rHYAEeMwS0ZrLwHCzWFy98eiRkBwptu25PZ+hzpBqd6V3e412basY0P9bKjavi5dSFz6xdFQVl8TgX/2v7op0RgKd/2"
			+ "KJzbQcpyVh2bkRzajTrshjDpC5OqhZPAOx3K2LPtLneQt1PIfU0T3jeUb2Rh/mu0Y7HNh+5qg4uWPFhIJAr+GilJCkhX/Wcp6DdzrFmsnDfX1/GeZ+nZUKjg"
			+ "NLBgBBj/1ubBP7aa9zJSRzrM6XatfDsPH7gYECGidIVNMPnTLnSnZ6jN1w5SVZcuvJxJWLxtvtIbGqyAg3athvfyFC70OB8IIO+v7ZjZYCaPxF4JEiSYkGFJ"
			+ "UwbF48W+rpfyLYB5u+Hit/lZOwke6Yi1BJVnNvpCIPmF3JQX3KHxXz97NwIhX7Opoagu4Gg7G36E90qrNpmUoNxA9F5umS0aGhLKl/Au/cnYuNWRKwP2D1K6"
			+ "JhFu/EgV2G1mmBSsnrdRKG/qfj57Jrf+XWFj83NwrCFu1nuQmwBt2a8xJTAjBgkqhkiG9w0BCRUxFgQU1LZhytfg5PMCgTCxrxe2gfNJ6QYwMTAhMAkGBSsO"
			+ "AwIaBQAEFO8WhzZEeVmMcAJaOEZYobBCyEdEBAjIFHQy23JuHwICCAA="), "standin");
		}

		private void Serve() {
			try {
				for (;;) {
					using (TcpClient client = listener.AcceptTcpClient()) {
						try { Session(client); } catch (IOException) { } catch (SocketException) { } catch (ObjectDisposedException) { } catch (System.Security.Authentication.AuthenticationException) { }
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }   // stopped between two sessions, before the next accept
		}

		private void Session(TcpClient client) {
			Stream control = client.GetStream();
			StreamReader reader = new StreamReader(control, Encoding.ASCII);
			Action<string> reply = text => { byte[] bytes = Encoding.ASCII.GetBytes(text + "\r\n"); control.Write(bytes, 0, bytes.Length); control.Flush(); };
			reply("220 stand-in ready");
			string dir = "/", user = null;
			bool loggedIn = false, protect = false, modeZ = false;
			TcpListener passive = null;
			IPEndPoint active = null;
			Func<Stream> openData = () => {
				TcpClient data;
				if (passive != null) { data = passive.AcceptTcpClient(); passive.Stop(); passive = null; }
				else { data = new TcpClient(); data.Connect(active); }
				if (!protect) return data.GetStream();
				SslStream ssl = new SslStream(data.GetStream());
				ssl.AuthenticateAsServer(dataCertificate, false, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false);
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
					case "TYPE": case "OPTS": reply("200 OK."); break;
					case "MODE": modeZ = argument == "Z"; reply("200 Mode set."); break;
					case "CWD": dir = path; reply("250 Directory changed."); break;
					case "PWD": reply("257 \"" + dir + "\""); break;
					case "PASV":
						passive = new TcpListener(IPAddress.Loopback, 0);
						passive.Start(PassiveUnanswered ? 0 : int.MaxValue);
						if (PassiveUnanswered) { queued = new TcpClient(); queued.Connect((IPEndPoint)passive.LocalEndpoint); }
						int port = ((IPEndPoint)passive.LocalEndpoint).Port;
						reply("227 Entering Passive Mode (127,0,0,1," + (port / 256) + "," + (port % 256) + ")");
						break;
					case "EPSV":
						passive = new TcpListener(IPAddress.Loopback, 0);
						passive.Start();
						reply("229 Entering Extended Passive Mode (|||" + ((IPEndPoint)passive.LocalEndpoint).Port + "|)");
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
							lock (Files) Files[path] = modeZ ? Inflate(content.ToArray()) : content.ToArray();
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

		// MODE Z data: a zlib header, then deflate blocks (sync-flushed, so all of it inflates without the final block)
		private static byte[] Inflate(byte[] zlib) {
			using (System.IO.Compression.DeflateStream inflater = new System.IO.Compression.DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 2), System.IO.Compression.CompressionMode.Decompress))
			using (MemoryStream plain = new MemoryStream()) {
				inflater.CopyTo(plain);
				return plain.ToArray();
			}
		}

		public void Dispose() {
			listener.Stop();
			if (queued != null) queued.Close();
			thread.Join(2000);
		}
	}
}
