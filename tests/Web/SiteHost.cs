using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;

namespace Tests.Web
{
    /// <summary>The answer to one request made to the site running in-process.</summary>
    [Serializable]
    public class SiteResponse
    {
        public int Status;
        public string Body;
        public string Location;
        public string Cookies;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Lives in the web application's AppDomain (made by ApplicationHost over a copy of 003_ELVODEX, the way
    /// fastcgi-mono-server4 hosts it): runs requests through HttpRuntime, so Global.asax, Web.config, routing, the
    /// controllers and the Razor views compiled by mcs all take part as in the running site.</summary>
    public class SiteHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public SiteResponse Send(string verb, string path, string query, string form, string cookies)
        {
            var output = new StringWriter();
            var request = new Request(verb, path.TrimStart('/'), query ?? "", form, cookies, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromSeconds(120));
            request.Response.Body = output.ToString();
            return request.Response;
        }

        /// <summary>The controller and action the application's routes give a URL, and the controller class the
        /// controller factory finds for it ("" when there is none).</summary>
        public string[] Route(string path)
        {
            var context = new HttpContextWrapper(new HttpContext(new SimpleWorkerRequest(path.TrimStart('/'), "", TextWriter.Null)));
            RouteData data = RouteTable.Routes.GetRouteData(context);
            if (data == null || data.RouteHandler is StopRoutingHandler) return null;
            string controller = data.GetRequiredString("controller");
            string type = "";
            try
            {
                IController instance = ControllerBuilder.Current.GetControllerFactory().CreateController(new RequestContext(context, data), controller);
                type = instance.GetType().FullName;
            }
            catch (HttpException)
            {
            }
            var values = new List<string> { controller, data.GetRequiredString("action"), type };
            foreach (var pair in data.Values)
                if (pair.Key != "controller" && pair.Key != "action") values.Add(pair.Key + "=" + pair.Value);
            return values.ToArray();
        }

        /// <summary>Compiles one view the way the site does on its first request (BuildManager, mcs); null when it
        /// compiles, else the compiler's errors.</summary>
        public string Compile(string virtualPath)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
            try
            {
                BuildManager.GetCompiledType(virtualPath);
                return null;
            }
            catch (Exception e)
            {
                for (Exception x = e; x != null; x = x.InnerException)
                {
                    // Mono reports a failed build as its own CompilationException; both carry the compiler's Results
                    var resultsProperty = x.GetType().GetProperty("Results");
                    var results = resultsProperty == null ? null : resultsProperty.GetValue(x, null) as System.CodeDom.Compiler.CompilerResults;
                    if (results != null)
                        return string.Join("\n", results.Errors.Cast<System.CodeDom.Compiler.CompilerError>()
                            .Where(r => !r.IsWarning).Select(r => "  " + Path.GetFileName(r.FileName) + "(" + r.Line + "): " + r.ErrorNumber + " " + r.ErrorText));
                }
                return "  " + e.GetType().Name + ": " + e.Message;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        private sealed class Request : SimpleWorkerRequest
        {
            private readonly string verb;
            private readonly byte[] body;
            private readonly string cookies;
            private readonly string multipart;
            public readonly SiteResponse Response = new SiteResponse { Status = 200 };
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

            public Request(string verb, string page, string query, string form, string cookies, TextWriter output)
                : base(page, query, output)
            {
                this.verb = verb;
                // a body starting with its boundary line is multipart/form-data (a file upload), its characters the bytes sent
                multipart = form != null && form.StartsWith("--") ? form.Substring(2, form.IndexOf('\r') - 2) : null;
                this.body = form == null ? new byte[0] : (multipart != null ? Encoding.GetEncoding(28591) : Encoding.UTF8).GetBytes(form);
                this.cookies = cookies;
            }

            public override string GetHttpVerbName() { return verb; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderContentType:  // a multipart body (a form with a file) starts with its boundary line, a JSON one with {
                        return body.Length == 0 ? null : multipart != null ? "multipart/form-data; boundary=" + multipart : body[0] == '{' ? "application/json" : "application/x-www-form-urlencoded";
                    case HeaderContentLength: return body.Length.ToString();
                    case HeaderCookie: return cookies;
                    case HeaderHost: return "127.0.0.1";
                    default: return base.GetKnownRequestHeader(index);
                }
            }

            public override void SendStatus(int statusCode, string statusDescription) { Response.Status = statusCode; }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderLocation) Response.Location = value;
                if (index == HeaderSetCookie) Response.Cookies = (Response.Cookies == null ? "" : Response.Cookies + "; ") + value.Split(';')[0];
                Response.Headers[GetKnownResponseHeaderName(index)] = value;
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                if (name.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
                    Response.Cookies = (Response.Cookies == null ? "" : Response.Cookies + "; ") + value.Split(';')[0];
                Response.Headers[name] = value;
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                Done.Set();
            }
        }
    }
}
