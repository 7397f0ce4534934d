// Stand-ins, on one 127.0.0.1 port, for the web services 002 FenneNix calls besides S3 and SMTP:
//  - PrintNode REST (api.printnode.com; PrintNodeHelper, its base URL from appSetting "PrintNodeApiUrl"): whoami, account
//    (create/delete, with development + production API keys), computers, computers/{id}/printers, printers/{id},
//    printjobs, download/client/{os}. An account is the API key of the request (HTTP Basic user name), or the child
//    account (of the user) the integrator's key names by X-Child-Account-By-Email; its one computer is this machine (host name, first IPv4 of its host entry)
//    with the printers given on the command line, as a PrintNode client running here would report them.
//  - OAuth 2.0 token endpoint (Google / Microsoft sign-in): POST /token with a refresh_token or code issues a bearer token.
//  - Gmail API send (POST /gmail/v1/users/{user}/messages/send, {"raw": base64url MIME}) and Outlook REST
//    (POST /api/v2.0/me/MailFolders/drafts/messages, .../messages/{id}/attachments, .../messages/{id}/send), both behind
//    a bearer token from /token; sent messages are written to the mail folder, as the SMTP stand-in does.
//  - Authorize.Net XML API for the SaaS billing of tenants (POST /xml/v1/request.api): ARB subscriptions create / update /
//    cancel, createTransaction, getSettledBatchList, getTransactionList. A billing stand-in: every charge is declined
//    (unpaid) unless a test's own call to SetPaid(invoiceNumber) marks that invoice paid.
//  - Growsumo / PartnerStack (POST /v1/customers/{key}/transactions): records the referral transaction.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Services
{
    public class WebStandIn : HttpStandIn
    {
        private class Account { public int Id; public string Email; public string Development; public string Production; public int ComputerId; }
        private class Subscription { public string Id; public string Invoice; public decimal Amount; public string Status = "active"; }
        private class Payment { public string TransId; public string Invoice; public decimal Amount; public string SubscriptionId; public int PayNum; public DateTime Settled; }

        private static readonly XNamespace Anet = "AnetApi/xml/v1/schema/AnetApiSchema.xsd";
        private readonly object _lock = new object();
        private readonly string[] _printers;
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, JObject> _drafts = new Dictionary<string, JObject>();
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        private readonly HashSet<string> _paidInvoices = new HashSet<string>();
        private readonly List<Payment> _payments = new List<Payment>();
        private readonly List<JObject> _printJobs = new List<JObject>();
        private int _next = 1000;

        public WebStandIn(int port, string mailFolder, string[] printers) : base(port)
        {
            MailFolder = mailFolder;
            Directory.CreateDirectory(mailFolder);
            _printers = printers;
        }

        public string MailFolder { get; private set; }

        /// <summary>Referral transactions received by the Growsumo stand-in, as "customerKey body" lines.</summary>
        public readonly List<string> Referrals = new List<string>();

        /// <summary>Billing: marks an invoice paid, so the next charge for it is approved. Only tests call this.</summary>
        public void SetPaid(string invoiceNumber) { lock (_lock) _paidInvoices.Add(invoiceNumber); }

        /// <summary>The print jobs received, as the JSON bodies posted.</summary>
        public List<JObject> PrintJobs { get { lock (_lock) return _printJobs.ToList(); } }

        protected override void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            byte[] raw = ReadBody(ctx.Request);
            if (ctx.Request.Headers["Content-Encoding"] == "gzip") // the Google API client sends its request bodies compressed
                using (var unzipped = new MemoryStream())
                {
                    using (var gzip = new System.IO.Compression.GZipStream(new MemoryStream(raw), System.IO.Compression.CompressionMode.Decompress)) gzip.CopyTo(unzipped);
                    raw = unzipped.ToArray();
                }
            string body = Encoding.UTF8.GetString(raw);
            lock (_lock)
            {
                if (path == "/token") Token(ctx, body);
                else if (path.StartsWith("/gmail/v1/") || path.StartsWith("/api/v2.0/me/")) { if (Bearer(ctx)) Mail(ctx, path, body); }
                else if (path == "/xml/v1/request.api") Billing(ctx, body);
                else if (path.StartsWith("/v1/customers/")) { Referrals.Add(path.Split('/')[3] + " " + body); Json(ctx, 200, new JObject { ["key"] = Guid.NewGuid().ToString("N") }); }
                else PrintNode(ctx, path, body);
            }
        }

        // ---- PrintNode ----
        private void PrintNode(HttpListenerContext ctx, string path, string body)
        {
            string apiKey = BasicUser(ctx.Request);
            if (apiKey == null) { ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"PrintNode\""); Json(ctx, 401, new JObject { ["code"] = "Unauthorized", ["message"] = "API Key not found" }); return; }
            string[] parts = path.Trim('/').Split('/');
            if (parts[0] == "download") { Json(ctx, 200, new JObject { ["url"] = "http://127.0.0.1:" + Port + "/download/PrintNode-" + parts.Last() + ".zip" }); return; }
            if (path == "/account" && ctx.Request.HttpMethod == "POST")
            {
                var person = JObject.Parse(body)["person"];
                var created = NewAccount((string)person["email"]);
                Json(ctx, 201, AccountJson(created));
                return;
            }
            Account account = AccountOf(apiKey, ctx.Request.Headers["X-Child-Account-By-Email"]);
            if (account == null) { Json(ctx, 401, new JObject { ["code"] = "Unauthorized", ["message"] = "API Key not found" }); return; }
            if (path == "/account" && ctx.Request.HttpMethod == "DELETE") { _accounts.Remove(account.Email); Json(ctx, 200, new JArray(account.Id)); return; }
            if (path == "/whoami") { Json(ctx, 200, AccountJson(account)); return; }
            if (path == "/computers") { Json(ctx, 200, new JArray(Computer(account))); return; }
            if (parts[0] == "computers" && parts.Length == 3 && parts[2] == "printers")
            {
                Json(ctx, 200, int.Parse(parts[1]) == account.ComputerId ? new JArray(Printers(account)) : new JArray());
                return;
            }
            if (parts[0] == "printers" && parts.Length == 2) { Json(ctx, 200, new JArray(Printers(account).Where(p => (int)p["id"] == int.Parse(parts[1])))); return; }
            if (path == "/printjobs" && ctx.Request.HttpMethod == "POST")
            {
                var job = JObject.Parse(body);
                if (!Printers(account).Any(p => (string)p["id"] == (string)job["printerId"])) { Json(ctx, 400, new JObject { ["code"] = "BadRequest", ["message"] = "printerId not found" }); return; }
                int id = ++_next;
                job["id"] = id;
                _printJobs.Add(job);
                SendText(ctx, 201, "application/json", id.ToString());
                return;
            }
            Json(ctx, 404, new JObject { ["code"] = "NotFound", ["message"] = "No such endpoint " + path });
        }

        private Account NewAccount(string email)
        {
            var a = new Account { Id = ++_next, Email = email, Development = Guid.NewGuid().ToString("N"), Production = Guid.NewGuid().ToString("N"), ComputerId = ++_next };
            _accounts[email] = a;
            return a;
        }

        /// <summary>The account of an API key; the integrator's own key (any key no account holds) names its child accounts by e-mail:
        /// each user of the program has his child account there (PrintNodeHelper asks whoami for its keys), made here on first use as
        /// an unknown API key's account is. A child account's own key names no children.</summary>
        private Account AccountOf(string apiKey, string childEmail)
        {
            var own = _accounts.Values.FirstOrDefault(a => a.Production == apiKey || a.Development == apiKey);
            if (childEmail == null) return own ?? (_accounts.ContainsKey(apiKey) ? _accounts[apiKey] : NewAccount(apiKey));
            Account child;
            return own != null ? null : _accounts.TryGetValue(childEmail, out child) ? child : NewAccount(childEmail);
        }

        private static JObject AccountJson(Account a)
        {
            return new JObject { ["id"] = a.Id, ["email"] = a.Email, ["ApiKeys"] = new JObject { ["development"] = a.Development, ["production"] = a.Production } };
        }

        private static JObject Computer(Account a)
        {
            var ip = Dns.GetHostEntry(string.Empty).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            return new JObject { ["id"] = a.ComputerId, ["name"] = Dns.GetHostName(), ["inet"] = ip == null ? "127.0.0.1" : ip.ToString(), ["state"] = "connected" };
        }

        private IEnumerable<JObject> Printers(Account a)
        {
            return _printers.Select((name, i) => new JObject
            {
                ["id"] = a.ComputerId * 100 + i + 1, ["name"] = name, ["computer"] = Computer(a), ["state"] = "online",
                ["capabilities"] = new JObject { ["papers"] = new JObject { ["Letter"] = new JArray(2159, 2794), ["A4"] = new JArray(2100, 2970), ["4x6"] = new JArray(1016, 1524) } }
            });
        }

        private static string BasicUser(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ")) return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            return pair.Substring(0, pair.IndexOf(':'));
        }

        // ---- OAuth, Gmail, Outlook ----
        private void Token(HttpListenerContext ctx, string body)
        {
            var form = System.Web.HttpUtility.ParseQueryString(body);
            string grant = form["grant_type"];
            if ((grant == "refresh_token" && string.IsNullOrEmpty(form["refresh_token"])) || (grant == "authorization_code" && string.IsNullOrEmpty(form["code"])) || (grant != "refresh_token" && grant != "authorization_code"))
            {
                Json(ctx, 400, new JObject { ["error"] = "invalid_grant" });
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            Json(ctx, 200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["refresh_token"] = form["refresh_token"] ?? Guid.NewGuid().ToString("N") });
        }

        private bool Bearer(HttpListenerContext ctx)
        {
            string auth = ctx.Request.Headers["Authorization"] ?? "";
            if (auth.StartsWith("Bearer ") && _tokens.Contains(auth.Substring(7))) return true;
            Json(ctx, 401, new JObject { ["error"] = new JObject { ["code"] = 401, ["message"] = "Invalid Credentials" } });
            return false;
        }

        private void Mail(HttpListenerContext ctx, string path, string body)
        {
            string[] parts = path.Trim('/').Split('/');
            if (path.StartsWith("/gmail/v1/users/") && path.EndsWith("/messages/send"))
            {
                string raw = ((string)JObject.Parse(body)["raw"]).Replace('-', '+').Replace('_', '/');
                raw = raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '=');
                string id = (++_next).ToString("x");
                File.WriteAllBytes(Path.Combine(MailFolder, "gmail-" + id + ".eml"), Convert.FromBase64String(raw));
                Json(ctx, 200, new JObject { ["id"] = id, ["threadId"] = id, ["labelIds"] = new JArray("SENT") });
                return;
            }
            if (path == "/api/v2.0/me/MailFolders/drafts/messages")
            {
                var msg = JObject.Parse(body);
                string id = "AAMk" + (++_next);
                msg["Id"] = id;
                msg["IsDraft"] = true;
                msg["Attachments"] = new JArray();
                _drafts[id] = msg;
                Json(ctx, 201, msg);
                return;
            }
            JObject draft;
            if (parts.Length == 6 && parts[3] == "messages" && _drafts.TryGetValue(parts[4], out draft))
            {
                if (parts[5] == "attachments")
                {
                    var att = JObject.Parse(body);
                    att["Id"] = "AAMkAtt" + (++_next);
                    ((JArray)draft["Attachments"]).Add(att);
                    Json(ctx, 201, att);
                    return;
                }
                if (parts[5] == "send")
                {
                    draft["IsDraft"] = false;
                    File.WriteAllText(Path.Combine(MailFolder, "outlook-" + parts[4] + ".json"), draft.ToString());
                    _drafts.Remove(parts[4]);
                    Send(ctx, 202, null, null);
                    return;
                }
            }
            Json(ctx, 404, new JObject { ["error"] = new JObject { ["code"] = "ErrorItemNotFound", ["message"] = "The specified object was not found in the store." } });
        }

        // ---- Authorize.Net (tenant billing) ----
        private void Billing(HttpListenerContext ctx, string body)
        {
            var req = XElement.Parse(body);
            string op = req.Name.LocalName;
            string responseName = op.Replace("Request", "Response");
            Func<string, string> val = name => req.Descendants(Anet + name).Select(e => e.Value).FirstOrDefault();
            var content = new List<XElement>();
            string error = null;
            if (string.IsNullOrEmpty(val("name")) || string.IsNullOrEmpty(val("transactionKey"))) error = "E00007|User authentication failed due to invalid authentication values.";
            else if (op == "ARBCreateSubscriptionRequest")
            {
                var s = new Subscription { Id = (++_next).ToString(), Invoice = val("invoiceNumber"), Amount = decimal.Parse(val("amount") ?? "0", System.Globalization.CultureInfo.InvariantCulture) };
                _subscriptions[s.Id] = s;
                content.Add(new XElement(Anet + "subscriptionId", s.Id));
            }
            else if (op == "ARBUpdateSubscriptionRequest" || op == "ARBCancelSubscriptionRequest")
            {
                Subscription s;
                if (!_subscriptions.TryGetValue(val("subscriptionId") ?? "", out s) || s.Status == "canceled") error = "E00035|The subscription cannot be found.";
                else if (op == "ARBCancelSubscriptionRequest") s.Status = "canceled";
                else if (val("amount") != null) s.Amount = decimal.Parse(val("amount"), System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (op == "createTransactionRequest")
            {
                string invoice = val("invoiceNumber") ?? "";
                bool paid = _paidInvoices.Remove(invoice);
                string transId = (++_next).ToString();
                if (paid)
                {
                    var sub = _subscriptions.Values.FirstOrDefault(x => x.Invoice == invoice);
                    _payments.Add(new Payment { TransId = transId, Invoice = invoice, Amount = decimal.Parse(val("amount"), System.Globalization.CultureInfo.InvariantCulture), SubscriptionId = sub == null ? null : sub.Id,
                        PayNum = _payments.Count(p => p.Invoice == invoice) + 1, Settled = DateTime.UtcNow });
                }
                else error = "E00027|The transaction was unsuccessful.";
                content.Add(new XElement(Anet + "transactionResponse", new XElement(Anet + "responseCode", paid ? "1" : "2"),
                    new XElement(Anet + "authCode", paid ? transId.Substring(transId.Length - 4).PadLeft(6, '0') : ""), new XElement(Anet + "transId", paid ? transId : "0")));
            }
            else if (op == "getSettledBatchListRequest")
            {
                DateTime from = DateTime.Parse(val("firstSettlementDate")).ToUniversalTime(), to = DateTime.Parse(val("lastSettlementDate")).ToUniversalTime();
                var days = _payments.Where(p => p.Settled >= from && p.Settled <= to).Select(p => p.Settled.Date).Distinct();
                content.Add(new XElement(Anet + "batchList", days.Select(d => new XElement(Anet + "batch", new XElement(Anet + "batchId", d.ToString("yyyyMMdd")), new XElement(Anet + "settlementTimeUTC", d.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"))))));
            }
            else if (op == "getTransactionListRequest")
            {
                var list = _payments.Where(p => p.Settled.Date.ToString("yyyyMMdd") == val("batchId"));
                content.Add(new XElement(Anet + "transactions", list.Select(p => new XElement(Anet + "transaction", new XElement(Anet + "transId", p.TransId), new XElement(Anet + "settleAmount", p.Amount),
                    p.SubscriptionId == null ? null : new XElement(Anet + "subscription", new XElement(Anet + "id", p.SubscriptionId), new XElement(Anet + "payNum", p.PayNum))))));
            }
            else { responseName = "ErrorResponse"; error = "E00003|The element '" + op + "' is not supported."; }

            string[] msg = (error ?? "I00001|Successful.").Split('|');
            var resp = new XElement(Anet + responseName, new XElement(Anet + "messages", new XElement(Anet + "resultCode", error == null ? "Ok" : "Error"),
                new XElement(Anet + "message", new XElement(Anet + "code", msg[0]), new XElement(Anet + "text", msg[1]))), content);
            SendText(ctx, 200, "application/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + resp.ToString(SaveOptions.DisableFormatting));
        }

        private static void Json(HttpListenerContext ctx, int status, JToken body)
        {
            SendText(ctx, status, "application/json", body.ToString(Formatting.None));
        }
    }
}
