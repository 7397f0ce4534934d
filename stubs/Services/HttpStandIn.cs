// Base of the HTTP stand-ins in this folder: an HttpListener on 127.0.0.1:<port> that hands each request to Handle.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Services
{
    public abstract class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected HttpStandIn(int port)
        {
            Port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; private set; }
        public string Endpoint { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>A free port on 127.0.0.1, for tests that start their own stand-in.</summary>
        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                    Task.Run(() =>
                    {
                        try { Handle(ctx); }
                        catch (Exception e) { try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { } }
                    });
                }
            });
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        protected abstract void Handle(HttpListenerContext ctx);

        protected static byte[] ReadBody(HttpListenerRequest req)
        {
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); return ms.ToArray(); }
        }

        protected static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            if (contentType != null) ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body == null ? 0 : body.Length;
            if (body != null && body.Length > 0 && ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        protected static void SendText(HttpListenerContext ctx, int status, string contentType, string text)
        {
            Send(ctx, status, contentType, Encoding.UTF8.GetBytes(text));
        }
    }
}
