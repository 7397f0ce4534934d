using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MimeCore;
using Xunit;

namespace Tests.InShip
{
    // The HTTP client the Shiprequest sessions rest on: HttpConnection writing its own request over the socket transport
    // (TransportBase) and reading status line, headers and body back.
    public class HttpTransportTests
    {
        [Fact]
        public void Post_OverTheSocketTransport_SendsBodyAndReadsReply()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<Reply><Status>OK</Status></Reply>";
                var connection = new HttpConnection(null, new object());
                connection.SetContentType("text/xml");
                connection.SetPostData(Encoding.ASCII.GetBytes("<Request>ping</Request>"));

                connection.Post(server.Url + "submit");

                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/submit", server.LastPath);
                Assert.Equal("<Request>ping</Request>", server.LastBody);
                Assert.StartsWith("HTTP/1.1 200", connection.GetStatusLine());
                Assert.Equal(server.ReplyBody, Encoding.ASCII.GetString(connection.GetTransferredData()));
            }
        }

        [Fact]
        public void KeptAlivePost_ThroughAFirewallThatRefusesTheTunnel_FailsAndLeavesNoConnectionOpen()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            new Thread(() =>   // the firewall answers the CONNECT with 407 and keeps the connection open
            {
                try
                {
                    using (var peer = proxy.AcceptTcpClient())
                    {
                        peer.GetStream().Read(new byte[4096], 0, 4096);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nContent-Length: 0\r\n\r\n");
                        peer.GetStream().Write(reply, 0, reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                var connection = new HttpConnection(null, new object());
                connection.SetKeepAlive(true);
                connection.SetFirewall(new FirewallData { FirewallType = 1, Host = "127.0.0.1", Port = ((IPEndPoint)proxy.LocalEndpoint).Port });

                var error = Assert.Throws<EngineException>(() => connection.Post("http://127.0.0.1:9/submit"));

                Assert.Contains("407", error.Message);
                Assert.False(connection.GetConnected());
            }
            finally { proxy.Stop(); }
        }
    }
}
