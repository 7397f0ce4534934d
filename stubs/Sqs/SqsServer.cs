// Stand-in for Amazon SQS: a small in-memory queue service on 127.0.0.1 that speaks the AWS JSON 1.0 protocol
// (POST with X-Amz-Target: AmazonSQS.<Operation>) as the AWSSDK.SQS client sends it. It keeps queues, messages,
// receipt handles and visibility timeouts, and answers with the MD5 digests the client checks.
// Operations: CreateQueue, GetQueueUrl, ListQueues, DeleteQueue, GetQueueAttributes, SetQueueAttributes, SendMessage,
// SendMessageBatch, ReceiveMessage (with long polling), DeleteMessage, PurgeQueue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Sqs
{
    public class SqsServer : IDisposable
    {
        private const string Account = "000000000000";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, SqsQueue> _queues = new Dictionary<string, SqsQueue>();
        private readonly object _lock = new object();

        public SqsServer(int port)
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
            Task.Run(() => AcceptLoop());
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            JObject result;
            try
            {
                string target = ctx.Request.Headers["X-Amz-Target"] ?? "";
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                var req = body.Length == 0 ? new JObject() : JObject.Parse(body);
                result = Dispatch(target.Substring(target.IndexOf('.') + 1), req);
            }
            catch (SqsError e)
            {
                status = 400;
                result = new JObject { { "__type", "com.amazonaws.sqs#" + e.Code }, { "message", e.Message } };
                ctx.Response.Headers["x-amzn-query-error"] = e.QueryCode + ";Sender";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(result.ToString(Formatting.None));
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/x-amz-json-1.0";
                ctx.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        private JObject Dispatch(string op, JObject req)
        {
            switch (op)
            {
                case "CreateQueue": return CreateQueue(req);
                case "GetQueueUrl":
                    return new JObject { { "QueueUrl", Find((string)req["QueueName"]).Url } };
                case "ListQueues":
                    lock (_lock)
                    {
                        string prefix = (string)req["QueueNamePrefix"] ?? "";
                        return new JObject { { "QueueUrls", new JArray(_queues.Values.Where(q => q.Name.StartsWith(prefix)).Select(q => q.Url)) } };
                    }
                case "DeleteQueue":
                    lock (_lock) _queues.Remove(ByUrl(req).Name);
                    return new JObject();
                case "GetQueueAttributes": return GetQueueAttributes(req);
                case "SetQueueAttributes":
                    {
                        var q = ByUrl(req);
                        lock (_lock) foreach (var p in (JObject)req["Attributes"] ?? new JObject()) q.Attributes[p.Key] = (string)p.Value;
                        return new JObject();
                    }
                case "SendMessage":
                    return Send(ByUrl(req), req);
                case "SendMessageBatch":
                    {
                        var q = ByUrl(req);
                        var ok = new JArray();
                        foreach (JObject entry in (JArray)req["Entries"])
                        {
                            var r = Send(q, entry);
                            r["Id"] = entry["Id"];
                            ok.Add(r);
                        }
                        return new JObject { { "Successful", ok }, { "Failed", new JArray() } };
                    }
                case "ReceiveMessage": return Receive(ByUrl(req), req);
                case "DeleteMessage":
                    {
                        var q = ByUrl(req);
                        string handle = (string)req["ReceiptHandle"];
                        lock (_lock)
                        {
                            if (q.Messages.RemoveAll(m => m.ReceiptHandle == handle) == 0)
                                throw new SqsError("ReceiptHandleIsInvalid", "ReceiptHandleIsInvalid", "The input receipt handle is invalid.");
                        }
                        return new JObject();
                    }
                case "PurgeQueue":
                    {
                        var q = ByUrl(req);
                        lock (_lock) q.Messages.Clear();
                        return new JObject();
                    }
                default:
                    throw new SqsError("InvalidAction", "InvalidAction", "The action " + op + " is not valid for this endpoint.");
            }
        }

        private JObject CreateQueue(JObject req)
        {
            string name = (string)req["QueueName"];
            lock (_lock)
            {
                SqsQueue q;
                if (!_queues.TryGetValue(name, out q))
                {
                    q = new SqsQueue { Name = name, Url = Endpoint + "/" + Account + "/" + name };
                    q.Attributes["VisibilityTimeout"] = "30";
                    q.Attributes["QueueArn"] = "arn:aws:sqs:us-east-1:" + Account + ":" + name;
                    q.Attributes["CreatedTimestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    _queues[name] = q;
                }
                foreach (var p in (JObject)req["Attributes"] ?? new JObject()) q.Attributes[p.Key] = (string)p.Value;
                return new JObject { { "QueueUrl", q.Url } };
            }
        }

        private JObject GetQueueAttributes(JObject req)
        {
            var q = ByUrl(req);
            var names = ((JArray)req["AttributeNames"] ?? new JArray()).Select(n => (string)n).ToList();
            var attrs = new JObject();
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                var all = new Dictionary<string, string>(q.Attributes);
                all["ApproximateNumberOfMessages"] = q.Messages.Count(m => m.InvisibleUntil <= now).ToString();
                all["ApproximateNumberOfMessagesNotVisible"] = q.Messages.Count(m => m.InvisibleUntil > now).ToString();
                all["ApproximateNumberOfMessagesDelayed"] = "0";
                foreach (var p in all)
                    if (names.Contains("All") || names.Contains(p.Key)) attrs[p.Key] = p.Value;
            }
            return new JObject { { "Attributes", attrs } };
        }

        private JObject Send(SqsQueue q, JObject req)
        {
            var m = new SqsMessage
            {
                MessageId = Guid.NewGuid().ToString(),
                Body = (string)req["MessageBody"],
                Attributes = (JObject)req["MessageAttributes"],
                InvisibleUntil = DateTime.UtcNow.AddSeconds((int?)req["DelaySeconds"] ?? 0)
            };
            lock (_lock) q.Messages.Add(m);
            Monitor.Enter(q); Monitor.PulseAll(q); Monitor.Exit(q);
            var res = new JObject { { "MessageId", m.MessageId }, { "MD5OfMessageBody", Md5Hex(Encoding.UTF8.GetBytes(m.Body)) } };
            if (m.Attributes != null && m.Attributes.Count > 0) res["MD5OfMessageAttributes"] = AttributesMd5(m.Attributes);
            return res;
        }

        private JObject Receive(SqsQueue q, JObject req)
        {
            int max = Math.Max(1, Math.Min(10, (int?)req["MaxNumberOfMessages"] ?? 1));
            int wait = (int?)req["WaitTimeSeconds"] ?? 0;
            int visibility = (int?)req["VisibilityTimeout"] ?? int.Parse(q.Attributes["VisibilityTimeout"]);
            var requested = ((JArray)req["MessageAttributeNames"] ?? new JArray()).Select(n => (string)n).ToList();
            DateTime deadline = DateTime.UtcNow.AddSeconds(wait);
            var list = new JArray();
            while (true)
            {
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    foreach (var m in q.Messages.Where(x => x.InvisibleUntil <= now).Take(max))
                    {
                        m.InvisibleUntil = now.AddSeconds(visibility);
                        m.ReceiptHandle = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + m.MessageId;
                        m.ReceiveCount++;
                        var o = new JObject
                        {
                            { "MessageId", m.MessageId }, { "ReceiptHandle", m.ReceiptHandle }, { "Body", m.Body },
                            { "MD5OfBody", Md5Hex(Encoding.UTF8.GetBytes(m.Body)) },
                            { "Attributes", new JObject { { "ApproximateReceiveCount", m.ReceiveCount.ToString() } } }
                        };
                        var picked = new JObject();
                        if (m.Attributes != null)
                            foreach (var p in m.Attributes)
                                if (requested.Contains("All") || requested.Contains(".*") || requested.Contains(p.Key)) picked[p.Key] = p.Value;
                        if (picked.Count > 0)
                        {
                            o["MessageAttributes"] = picked;
                            o["MD5OfMessageAttributes"] = AttributesMd5(picked);
                        }
                        list.Add(o);
                    }
                }
                var left = deadline - DateTime.UtcNow;
                if (list.Count > 0 || left <= TimeSpan.Zero) break;
                Monitor.Enter(q);
                Monitor.Wait(q, left < TimeSpan.FromMilliseconds(250) ? left : TimeSpan.FromMilliseconds(250));
                Monitor.Exit(q);
            }
            var res = new JObject();
            if (list.Count > 0) res["Messages"] = list;
            return res;
        }

        private SqsQueue ByUrl(JObject req)
        {
            string url = (string)req["QueueUrl"] ?? "";
            return Find(url.Substring(url.LastIndexOf('/') + 1));
        }

        private SqsQueue Find(string name)
        {
            lock (_lock)
            {
                SqsQueue q;
                if (name == null || !_queues.TryGetValue(name, out q))
                    throw new SqsError("QueueDoesNotExist", "AWS.SimpleQueueService.NonExistentQueue", "The specified queue does not exist.");
                return q;
            }
        }

        private static string Md5Hex(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        // SQS's digest of message attributes: for each attribute in name order, length-prefixed (4 bytes, big-endian)
        // name and data type, a transport byte (1 string/number, 2 binary) and the length-prefixed value.
        private static string AttributesMd5(JObject attributes)
        {
            var buf = new MemoryStream();
            foreach (var p in attributes.Properties().OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                string type = (string)p.Value["DataType"];
                Put(buf, Encoding.UTF8.GetBytes(p.Name));
                Put(buf, Encoding.UTF8.GetBytes(type));
                bool binary = type.StartsWith("Binary");
                buf.WriteByte(binary ? (byte)2 : (byte)1);
                Put(buf, binary ? Convert.FromBase64String((string)p.Value["BinaryValue"]) : Encoding.UTF8.GetBytes((string)p.Value["StringValue"]));
            }
            return Md5Hex(buf.ToArray());
        }

        private static void Put(Stream s, byte[] data)
        {
            int n = data.Length;
            s.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
            s.Write(data, 0, n);
        }

        private class SqsQueue
        {
            public string Name;
            public string Url;
            public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public readonly List<SqsMessage> Messages = new List<SqsMessage>();
        }

        private class SqsMessage
        {
            public string MessageId;
            public string Body;
            public JObject Attributes;
            public string ReceiptHandle;
            public DateTime InvisibleUntil;
            public int ReceiveCount;
        }

        private class SqsError : Exception
        {
            public SqsError(string code, string queryCode, string message) : base(message) { Code = code; QueryCode = queryCode; }
            public string Code { get; private set; }
            public string QueryCode { get; private set; }
        }
    }
}
