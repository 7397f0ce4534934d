using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.InShip
{
    // Test helper: an HTTP endpoint on 127.0.0.1 (free port) that plays a carrier server for one test. It records
    // what the engine sent and answers with the reply document the test gives it.
    internal sealed class CarrierServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        public string Url { get; private set; }
        public string ReplyBody = "";
        public int ReplyStatus = 200;
        public string LastBody = "";
        public string LastContentType = "";
        public string LastMethod = "";
        public string LastPath = "";
        public string LastAuthorization = "";
        public string LastQuery = "";
        public string LastAccept = "";

        public CarrierServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) LastBody = r.ReadToEnd();
                LastContentType = ctx.Request.ContentType ?? "";
                LastMethod = ctx.Request.HttpMethod;
                LastPath = ctx.Request.Url.AbsolutePath;
                LastQuery = ctx.Request.Url.Query;
                LastAuthorization = ctx.Request.Headers["Authorization"] ?? "";
                LastAccept = ctx.Request.Headers["Accept"] ?? "";
                byte[] reply = Encoding.UTF8.GetBytes(ReplyBody);
                ctx.Response.StatusCode = ReplyStatus;
                ctx.Response.ContentType = "text/xml";
                ctx.Response.ContentLength64 = reply.Length;
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.OutputStream.Close();
            }
        }

        // the value of a form field of the last request (application/x-www-form-urlencoded)
        /// <summary>The FedEx test account (key, password, account and meter numbers) whose server is the given address.</summary>
        public static MimeCore.ShipmentRecord FedexAccount(string server)
        {
            var account = new MimeCore.ShipmentRecord();
            account.SetAddress1(server);
            account.SetCompany("DEVKEY1");
            account.SetEmail("secret");
            account.SetName("510087000");
            account.SetPhone("118000000");
            return account;
        }

        public string FormField(string name)
        {
            foreach (var pair in LastBody.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == name)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return null;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
