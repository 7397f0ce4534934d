// Stand-in for Amazon S3 (REST, path-style addressing, as AWSSDK.S3 sends it to a service URL such as
// AWS_ENDPOINT_URL_S3=http://127.0.0.1:<port>): buckets (create, head, list, delete), objects (put incl. aws-chunked
// bodies, get, head, delete, copy, list with prefix), ACL grants, lifecycle configuration, and pre-signed GET URLs
// (signature V2 "Expires" or V4 "X-Amz-Date" + "X-Amz-Expires"; refused once passed). Keeps everything in memory; signatures are not checked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Stubs.Services
{
    public class S3StandIn : HttpStandIn
    {
        private static readonly XNamespace Ns = "http://s3.amazonaws.com/doc/2006-03-01/";

        private class S3Obj { public byte[] Data; public string ContentType; public string ETag; public DateTime Modified; public Dictionary<string, string> Meta = new Dictionary<string, string>(); public string Acl; }
        private class Bucket { public DateTime Created = DateTime.UtcNow; public string Acl; public string Lifecycle; public SortedDictionary<string, S3Obj> Objects = new SortedDictionary<string, S3Obj>(StringComparer.Ordinal); }

        private readonly Dictionary<string, Bucket> _buckets = new Dictionary<string, Bucket>();
        private readonly object _lock = new object();

        public S3StandIn(int port) : base(port) { }

        /// <summary>The lifecycle configuration XML stored for a bucket (null if none), as the client sent it.</summary>
        public string LifecycleOf(string bucket) { lock (_lock) { Bucket b; return _buckets.TryGetValue(bucket, out b) ? b.Lifecycle : null; } }

        protected override void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string raw = req.RawUrl;
            int q = raw.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimStart('/');
            var query = req.QueryString;
            bool has(string name) => query.AllKeys.Contains(name) || (q >= 0 && raw.Substring(q + 1).Split('&').Any(p => p.Split('=')[0] == name));
            int slash = path.IndexOf('/');
            string bucketName = slash < 0 ? path : path.Substring(0, slash);
            string key = slash < 0 ? "" : path.Substring(slash + 1);
            string method = req.HttpMethod;
            byte[] body = ReadBody(req);
            if (IsChunked(req)) body = DecodeChunks(body);

            lock (_lock)
            {
                if (bucketName == "")
                {
                    var list = new XElement(Ns + "ListAllMyBucketsResult", new XElement(Ns + "Owner", new XElement(Ns + "ID", "standin"), new XElement(Ns + "DisplayName", "standin")),
                        new XElement(Ns + "Buckets", _buckets.Select(b => new XElement(Ns + "Bucket", new XElement(Ns + "Name", b.Key), new XElement(Ns + "CreationDate", Iso(b.Value.Created))))));
                    Xml(ctx, 200, list);
                    return;
                }
                Bucket bucket;
                _buckets.TryGetValue(bucketName, out bucket);
                if (key == "")
                {
                    if (method == "PUT" && !has("acl") && !has("lifecycle"))
                    {
                        if (bucket == null) _buckets[bucketName] = new Bucket { Acl = AclFromHeaders(req) };
                        Send(ctx, 200, null, null);
                        return;
                    }
                    if (bucket == null) { Error(ctx, 404, "NoSuchBucket", "The specified bucket does not exist"); return; }
                    if (has("acl")) { if (method == "PUT") { bucket.Acl = body.Length > 0 ? Encoding.UTF8.GetString(body) : AclFromHeaders(req); Send(ctx, 200, null, null); } else Acl(ctx, bucket.Acl); return; }
                    if (has("lifecycle"))
                    {
                        if (method == "PUT") { bucket.Lifecycle = Encoding.UTF8.GetString(body); Send(ctx, 200, null, null); }
                        else if (method == "DELETE") { bucket.Lifecycle = null; Send(ctx, 204, null, null); }
                        else if (bucket.Lifecycle == null) Error(ctx, 404, "NoSuchLifecycleConfiguration", "The lifecycle configuration does not exist");
                        else SendText(ctx, 200, "application/xml", bucket.Lifecycle);
                        return;
                    }
                    if (has("location")) { Xml(ctx, 200, new XElement(Ns + "LocationConstraint")); return; }
                    if (method == "HEAD") { Send(ctx, 200, null, null); return; }
                    if (method == "DELETE")
                    {
                        if (bucket.Objects.Count > 0) { Error(ctx, 409, "BucketNotEmpty", "The bucket you tried to delete is not empty"); return; }
                        _buckets.Remove(bucketName);
                        Send(ctx, 204, null, null);
                        return;
                    }
                    string prefix = query["prefix"] ?? "";
                    bool v2 = query["list-type"] == "2";
                    var objs = bucket.Objects.Where(o => o.Key.StartsWith(prefix, StringComparison.Ordinal)).ToList();
                    var result = new XElement(Ns + "ListBucketResult", new XElement(Ns + "Name", bucketName), new XElement(Ns + "Prefix", prefix),
                        new XElement(Ns + (v2 ? "KeyCount" : "Marker"), v2 ? objs.Count.ToString() : ""), new XElement(Ns + "MaxKeys", 1000), new XElement(Ns + "IsTruncated", "false"),
                        objs.Select(o => new XElement(Ns + "Contents", new XElement(Ns + "Key", o.Key), new XElement(Ns + "LastModified", Iso(o.Value.Modified)),
                            new XElement(Ns + "ETag", o.Value.ETag), new XElement(Ns + "Size", o.Value.Data.Length), new XElement(Ns + "StorageClass", "STANDARD"))));
                    Xml(ctx, 200, result);
                    return;
                }
                if (bucket == null) { Error(ctx, 404, "NoSuchBucket", "The specified bucket does not exist"); return; }
                if (has("lifecycle")) { Error(ctx, 400, "InvalidRequest", "A lifecycle configuration belongs to a bucket, not to a key"); return; }
                S3Obj obj;
                bucket.Objects.TryGetValue(key, out obj);
                if (method == "PUT")
                {
                    if (has("acl")) { if (obj == null) { Error(ctx, 404, "NoSuchKey", "The specified key does not exist."); return; } obj.Acl = body.Length > 0 ? Encoding.UTF8.GetString(body) : AclFromHeaders(req); Send(ctx, 200, null, null); return; }
                    string copy = req.Headers["x-amz-copy-source"];
                    if (copy != null)
                    {
                        copy = Uri.UnescapeDataString(copy).TrimStart('/');
                        int s = copy.IndexOf('/');
                        Bucket src; S3Obj srcObj = null;
                        if (!_buckets.TryGetValue(copy.Substring(0, s), out src) || !src.Objects.TryGetValue(copy.Substring(s + 1), out srcObj)) { Error(ctx, 404, "NoSuchKey", "The specified key does not exist."); return; }
                        var c = new S3Obj { Data = srcObj.Data, ContentType = srcObj.ContentType, ETag = srcObj.ETag, Modified = DateTime.UtcNow, Meta = new Dictionary<string, string>(srcObj.Meta) };
                        bucket.Objects[key] = c;
                        Xml(ctx, 200, new XElement(Ns + "CopyObjectResult", new XElement(Ns + "LastModified", Iso(c.Modified)), new XElement(Ns + "ETag", c.ETag)));
                        return;
                    }
                    var o = new S3Obj { Data = body, ContentType = req.ContentType ?? "binary/octet-stream", Modified = DateTime.UtcNow, Acl = AclFromHeaders(req) };
                    using (var md5 = MD5.Create()) o.ETag = "\"" + BitConverter.ToString(md5.ComputeHash(body)).Replace("-", "").ToLowerInvariant() + "\"";
                    foreach (string h in req.Headers.AllKeys.Where(h => h.StartsWith("x-amz-meta-", StringComparison.OrdinalIgnoreCase)))
                        o.Meta[h.ToLowerInvariant()] = req.Headers[h];
                    bucket.Objects[key] = o;
                    ctx.Response.AddHeader("ETag", o.ETag);
                    Send(ctx, 200, null, null);
                    return;
                }
                if (method == "DELETE") { bucket.Objects.Remove(key); Send(ctx, 204, null, null); return; }
                if (Expired(query)) { Error(ctx, 403, "AccessDenied", "Request has expired"); return; }
                if (obj == null) { Error(ctx, 404, "NoSuchKey", "The specified key does not exist."); return; }
                if (has("acl")) { Acl(ctx, obj.Acl); return; }
                ctx.Response.AddHeader("ETag", obj.ETag);
                ctx.Response.AddHeader("Last-Modified", obj.Modified.ToString("R"));
                foreach (var m in obj.Meta) ctx.Response.AddHeader(m.Key, m.Value);
                Send(ctx, 200, obj.ContentType, obj.Data);
            }
        }

        private static bool IsChunked(HttpListenerRequest req)
        {
            string sha = req.Headers["x-amz-content-sha256"] ?? "";
            return sha.StartsWith("STREAMING-", StringComparison.Ordinal) || (req.Headers["Content-Encoding"] ?? "").Contains("aws-chunked");
        }

        /// <summary>Decodes an aws-chunked body: "hex-size[;chunk-signature=..]\r\n data \r\n" ... "0..\r\n" then optional trailers.</summary>
        private static byte[] DecodeChunks(byte[] body)
        {
            var output = new MemoryStream();
            int pos = 0;
            while (pos < body.Length)
            {
                int eol = IndexOfCrLf(body, pos);
                if (eol < 0) break;
                string header = Encoding.ASCII.GetString(body, pos, eol - pos);
                int size = int.Parse(header.Split(';')[0].Trim(), NumberStyles.HexNumber);
                pos = eol + 2;
                if (size == 0) break;
                output.Write(body, pos, size);
                pos += size + 2;
            }
            return output.ToArray();
        }

        private static int IndexOfCrLf(byte[] b, int from)
        {
            for (int i = from; i + 1 < b.Length; i++) if (b[i] == '\r' && b[i + 1] == '\n') return i;
            return -1;
        }

        private static bool Expired(System.Collections.Specialized.NameValueCollection query)
        {
            string date = query["X-Amz-Date"], expires = query["X-Amz-Expires"], epoch = query["Expires"];
            if (epoch != null) return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(epoch)) < DateTime.UtcNow;
            if (date == null || expires == null) return false;
            var signed = DateTime.ParseExact(date, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return signed.AddSeconds(int.Parse(expires)) < DateTime.UtcNow;
        }

        /// <summary>Grants from x-amz-acl / x-amz-grant-* headers, kept as "permission=grantees" lines.</summary>
        private static string AclFromHeaders(HttpListenerRequest req)
        {
            var lines = req.Headers.AllKeys.Where(h => h.StartsWith("x-amz-grant-", StringComparison.OrdinalIgnoreCase) || h.Equals("x-amz-acl", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.ToLowerInvariant() + "=" + req.Headers[h]);
            return string.Join("\n", lines);
        }

        private static void Acl(HttpListenerContext ctx, string acl)
        {
            if (acl != null && acl.TrimStart().StartsWith("<")) { SendText(ctx, 200, "application/xml", acl); return; }
            var grants = new List<XElement> { Grant("standin", "FULL_CONTROL") };
            foreach (var line in (acl ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("x-amz-grant-")))
            {
                string perm = line.Substring(12, line.IndexOf('=') - 12).Replace('-', '_').ToUpperInvariant();
                foreach (var g in line.Substring(line.IndexOf('=') + 1).Split(','))
                    grants.Add(Grant(g.Substring(g.IndexOf('=') + 1).Trim('"', ' '), perm));
            }
            Xml(ctx, 200, new XElement(Ns + "AccessControlPolicy", new XElement(Ns + "Owner", new XElement(Ns + "ID", "standin")), new XElement(Ns + "AccessControlList", grants)));
        }

        private static XElement Grant(string id, string permission)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            return new XElement(Ns + "Grant", new XElement(Ns + "Grantee", new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XAttribute(xsi + "type", "CanonicalUser"), new XElement(Ns + "ID", id)),
                new XElement(Ns + "Permission", permission));
        }

        private static string Iso(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture); }

        private static void Xml(HttpListenerContext ctx, int status, XElement x)
        {
            SendText(ctx, status, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + x.ToString(SaveOptions.DisableFormatting));
        }

        private static void Error(HttpListenerContext ctx, int status, string code, string message)
        {
            var x = new XElement("Error", new XElement("Code", code), new XElement("Message", message), new XElement("RequestId", Guid.NewGuid().ToString("N")));
            SendText(ctx, status, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + x.ToString(SaveOptions.DisableFormatting));
        }
    }
}
